/*
 * Keeps view state for each file under a string key: the selection start, two SelectionStack
 * histories and a scroll position. The dictionary gives lookup by key, while filePathKeys records
 * each key once, in the order Add first saw it, because Dictionary enumeration order is not
 * guaranteed.
 */
using System.Collections.Generic;
using System.Drawing;

namespace XmlTester
{
    public class XmlFileInfo
    {
        private Dictionary<string , FileData> infoList;
        private List<string> filePathKeys;

        public Dictionary<string , FileData> InfoList { get{ return infoList;}}

        public XmlFileInfo()
        {
            infoList = new Dictionary<string, FileData>();
            filePathKeys = new List<string>();
        }
        /// <summary>
        /// Returns null for an unknown key instead of throwing KeyNotFoundException.
        /// </summary>
        public FileData this[string indexKey]
        {
            get
            {
                if (infoList.ContainsKey(indexKey))
                {
                    return (FileData)infoList[indexKey];
                }
                else
                {
                    return null;
                }
            }
        }
        public List<string> FilePathKeys { get { return filePathKeys; } }

        /// <summary>
        /// Get-or-create: a repeated key returns the existing FileData and is not appended to
        /// FilePathKeys again.
        /// </summary>
        public FileData Add(string newKey)
        {
            FileData fd;
            if (!infoList.ContainsKey(newKey))
            {
                fd = new FileData();
                infoList.Add(newKey, fd);
                filePathKeys.Add(newKey);
            }
            else
            {
                fd = infoList[newKey];
            }
            return fd;
        }

        /// <summary>
        /// A new instance starts with selection 0, null stacks and Point.Empty until its properties
        /// are set.
        /// </summary>
        public class FileData
        {
            int selectionStart;
            SelectionStack previousSelections;
            SelectionStack nextSelections;
            Point scrollPosition;

            public int SelectionStart { get { return selectionStart; } set { selectionStart = value; } }
            public SelectionStack PreviousSelections { get { return previousSelections; } set { previousSelections = value; } }
            public SelectionStack NextSelections { get { return nextSelections; } set { nextSelections = value; } }
            public Point ScrollPosition { get { return scrollPosition; } set { scrollPosition = value; } }

        }

    }
}
