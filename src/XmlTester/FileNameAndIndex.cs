/*
 * Holds the per-file record: name, index, group, size, timestamp, compression details, the input
 * and output validation states, and the names of result documents sorted into non-well-formed,
 * invalid and valid lists. Callers record results through the Add methods, which create each list
 * on first use. ResetResultDocsLists clears the results before the file is processed again.
 * CompareTo orders records by file index, or by group and then name when this record's index is
 * negative.
 */
using System;
using System.Collections.Generic;

namespace XmlTester
{
    /// <summary>
    /// Implementing IComparable lets a List of these records be sorted with Sort() and no explicit
    /// comparer.
    /// </summary>
    class FileNameAndIndex:
        System.IComparable<FileNameAndIndex>
    {
        private string fName;
        /// <summary>
        /// The -1 default never survives construction, because the constructor always overwrites
        /// it. A negative index still sends CompareTo into its group and name branch.
        /// </summary>
        private int fIndex = -1;

        public FileNameAndIndex(string name, int fileindex)
        {
            fName = name;
            fIndex = fileindex;
            // A new record starts with ErrorValue -1, but ResetResultDocsLists sets it to 0.
            ErrorValue = -1;
        }

        public string FileName
        {
            get { return fName; }
            set { fName = value; }
        }

        private int errorValue;

        public List<string> ResultDocsList
        {
            get { return resultDocsList; }
            set { resultDocsList = value; }
        }
        private List<string> resultDocsList = null;

        public string ExportPath
        {
            get { return exportPath; }
            set { exportPath = value; }
        }
        private string exportPath = "";

        public List<string> ExportResultDocsList
        {
            get { return exportResultDocsList; }
            set { exportResultDocsList = value; }
        }
        private List<string> exportResultDocsList = null;

        public string OutputPath
        {
            get { return outputPath; }
            set { outputPath = value; }
        }
        private string outputPath = "";

        public string ErrorMessage
        {
            get {
                // A null message comes back as an empty string, so callers can concatenate it or
                // test its length without a null check.
                if (errorMessage == null)
                {
                    return "";
                }
                else
                {
                    return errorMessage;
                }
            }
            set { errorMessage = value; }
        }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set { isReadOnly = value; }
        }

        private bool isReadOnly;

        public bool IsHidden
        {
            get { return isHidden; }
            set { isHidden = value; }
        }

        private string errorMessage;
        private bool isHidden;

        public int FileIndex
        {
            get { return fIndex; }
            set { fIndex = value; }
        }

        public int GroupIndex
        {
            get { return groupIndex; }
            set { groupIndex = value; }
        }
        private int groupIndex;

        public string NameOnly
        {
            get { return nameOnly; }
            set { nameOnly = value; }
        }
        private string nameOnly = "";

        public long FileSize
        {
            get { return fileSize; }
            set { fileSize = value; }
        }
        private long fileSize;

        public System.DateTime LastModified
        {
            get { return lastModified; }
            set { lastModified = value; }
        }
        private System.DateTime lastModified;

        public short CompressionMethod
        {
            get { return compressionMethod; }
            set { compressionMethod = value; }
        }
        private short compressionMethod;

        /// <summary>
        /// All five validation-state fields start as NotValidated until a check assigns Valid or
        /// Invalid.
        /// </summary>
        public enum xsdValidationState
        {
            NotValidated,
            Valid,
            Invalid
        }

        internal xsdValidationState IsInputWF
        {
            get { return isInputWF; }
            set { isInputWF = value; }
        }
        private xsdValidationState isInputWF = xsdValidationState.NotValidated;

        internal xsdValidationState IsOutputWF
        {
            get { return isOutputWF; }
            set { isOutputWF = value; }
        }
        private xsdValidationState isOutputWF = xsdValidationState.NotValidated;


        public xsdValidationState IsOutputValid
        {
            get { return isOutputValid; }
            set { isOutputValid = value; }
        }
        private xsdValidationState isOutputValid = xsdValidationState.NotValidated;

        public string InputXmlNs
        {
            get { return inputXmlNs; }
            set { inputXmlNs = value; }
        }
        private string inputXmlNs = "";

        /// <summary>
        /// Nothing happens unless resultDocsList holds at least one entry. When it is null or
        /// empty, the sub-lists, output states, error message and error value keep their old
        /// values. The input states, the export list and ExportPath are never touched here.
        /// </summary>
        public void ResetResultDocsLists()
        {
            if (resultDocsList != null)
            {
                if (resultDocsList.Count > 0)
                {
                    if (nonWellFormedResultDocs != null)
                    {
                        nonWellFormedResultDocs.Clear();
                    }
                    if (invalidResultDocs != null)
                    {
                        invalidResultDocs.Clear();
                    }
                    if (validResultDocs != null)
                    {
                        validResultDocs.Clear();
                    }
                    resultDocsList.Clear();
                    isOutputValid = xsdValidationState.NotValidated;
                    isOutputWF = xsdValidationState.NotValidated;
                    errorMessage = "";
                    errorValue = 0;
                }
            }
        }

        /// <summary>
        /// Creates the list on first use. Duplicate names are not filtered, so adding the same file
        /// twice records it twice.
        /// </summary>
        public void AddNonWellFormedResultDoc(string fName)
        {
            if (nonWellFormedResultDocs == null)
            {
                nonWellFormedResultDocs = new List<string>();
            }
            nonWellFormedResultDocs.Add(fName);
        }

        private List<string> nonWellFormedResultDocs = null;

        /// <summary>
        /// When nothing has been added yet, the getter returns a new empty list on each call. Items
        /// added to that returned list are not kept. Assigning null through the setter brings back
        /// that behaviour.
        /// </summary>
        public List<string> NonWellFormedResultDocs
        {
            get
            {
                if (nonWellFormedResultDocs == null)
                {
                    return new List<string>();
                }
                else
                {
                    return nonWellFormedResultDocs;
                }
            }
            set { nonWellFormedResultDocs = value; }
        }

        public xsdValidationState IsInputValid
        {
            get { return isInputValid; }
            set { isInputValid = value; }
        }
        private xsdValidationState isInputValid = xsdValidationState.NotValidated;

        /// <summary>
        /// An exception raised while adding is only written to debug output and is not rethrown, so
        /// the caller cannot tell that the add failed.
        /// </summary>
        public void AddInvalidResult(string fName)
        {
            try
            {
                if (invalidResultDocs == null) invalidResultDocs = new List<string>();
                invalidResultDocs.Add(fName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }
        private List<string> invalidResultDocs = null;
        /// <summary>
        /// There is no setter, so this list can only be filled through AddInvalidResult and emptied
        /// by ResetResultDocsLists.
        /// </summary>
        public List<string> InvalidResultDocs
        {
            get
            {
                if (invalidResultDocs == null)
                {
                    return new List<string>();
                }
                else
                {
                    return invalidResultDocs;
                }
            }
            
        }

        public void AddValidResult(string fName)
        {
            try
            {
                if (validResultDocs == null) validResultDocs = new List<string>();
                validResultDocs.Add(fName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }
        private List<string> validResultDocs = null;
        /// <summary>
        /// Like InvalidResultDocs, this returns a throwaway empty list until AddValidResult has run
        /// at least once.
        /// </summary>
        public List<string> ValidResultDocs
        {
            get
            {
                if (validResultDocs == null)
                {
                    return new List<string>();
                }
                else
                {
                    return validResultDocs;
                }
            }
        }

        public bool IsCompressed
        {
            get { return isCompressed; }
            set { isCompressed = value; }
        }
        private bool isCompressed;

        public int ZipFolderIndex
        {
            get { return zipFolderIndex; }
            set { zipFolderIndex = value; }
        }
        /// <summary>
        /// -1 is the starting value until a caller assigns a folder index.
        /// </summary>
        private int zipFolderIndex = -1;

        /// <summary>
        /// Which branch runs depends only on this instance's FileIndex. For example, A (index 3)
        /// compared with B (index -1) compares 3 with -1 and returns 1. B compared with A instead
        /// takes the group and name branch.
        /// </summary>
        public int CompareTo(FileNameAndIndex testFna)
        {
            if (testFna == null)
            {
                // A null argument counts as equal, not as smaller.
                return 0;
            }
            else
            {
                if (FileIndex < 0)
                {
                    // Example: both records are in group 2 with names "b" and "a". The comparison
                    // falls to "b".CompareTo("a"), which returns a positive value, so "b" sorts
                    // after "a". If the groups were 1 and 2, the group comparison would return a
                    // negative value instead.
                    if (testFna.GroupIndex == GroupIndex)
                    {
                        // NameOnly defaults to "", so this call only throws if a caller has set
                        // NameOnly to null. The string comparison is culture-sensitive.
                        return NameOnly.CompareTo(testFna.NameOnly);
                    }
                    else
                    {
                        return GroupIndex.CompareTo(testFna.GroupIndex);
                    }
                }
                else
                {
                    return FileIndex.CompareTo(testFna.FileIndex);
                }
            }
        }

        /// <summary>
        /// Holds -1 after construction and 0 after a reset that found results. Any other value
        /// comes from callers.
        /// </summary>
        public int ErrorValue
        {
            get
            { 
                return errorValue; }
            set { errorValue = value; }
        }


    }
}
