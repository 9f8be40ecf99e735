/*
 * Loads and saves an expression library held in ExpressionHandler's static table, and keeps the
 * open library's path in shared static state. Loading opens the file, transforms it with
 * import-xpath.xsl from the resource folder, deserializes the output as a DataTable and passes it
 * to ExpressionHandler.ImportExpression. It then re-initialises each SlimFlex in FlexList. Saving
 * serializes that table and transforms it with export-xpath.xsl, optionally followed by a second
 * stylesheet named by the caller. currentXPathLibraryPath is set by successful loads and saves,
 * and the save methods read it, falling back to the default library path when none is recorded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.IO;
using System.Windows.Forms;
using FlexPath;

namespace XmlTester
{
    class XPathFileHandler
    {
        /// <summary>
        /// File name of the default library inside the xpath-files folder, used both by
        /// defaultXPathFilePath and by the fallback in SaveCurrentLibrary.
        /// </summary>
        private static string defaultLibraryName = "unfiled.cwbx";

        /// <summary>
        /// Guards LoadDefaultXPathFile so that it acts once per process, whatever the outcome of
        /// the first attempt.
        /// </summary>
        private static bool defaultXPathFileLoaded = false;
        /// <summary>
        /// Path of the library last loaded or saved; it stays null until one of those succeeds.
        /// </summary>
        private static string currentXPathLibraryPath;

        /// <summary>
        /// Returns true only when the file both opened and imported; every failure shows a warning
        /// box and returns false. fileConverter is passed through to ImportXPathFile.
        /// </summary>
        public static bool LoadXPathFile(string fileName, string fileConverter)
        {
            DataTable dt = null;

            XmlSerializer dataTableSerializer = new XmlSerializer(typeof(DataTable));

            bool openOk = true;
            try
            {
                // Opening the file here first keeps two failures apart: a file that cannot be
                // opened is reported by the outer catch as "Unable to open file", and content that
                // fails to import is reported by the inner catch.
                using (FileStream fs = File.OpenRead(fileName))
                {
                    try
                    {
                        dt = ImportXPathFile(fileName, dataTableSerializer, fileConverter);

                        // The current path and the SlimFlex instances are updated only after the
                        // import succeeds, so a failed load leaves the previous library recorded
                        // as open.
                        ExpressionHandler.ImportExpression(dt);
                        currentXPathLibraryPath = fileName;
                        // Each registered SlimFlex is re-initialised with the new library path, in
                        // list order.
                        foreach (SlimFlex sf in SlimFlex.FlexList)
                        {
                            sf.InitialiseLibrary(fileName);
                        }

                    }
                    catch(Exception ex)
                    {
                        string sa = "Unable to transform input XPath file: " + fileName;
                        MessageBox.Show(sa + "\r\nError:" + ex.Message, "Open XPath Library", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }

            }
            catch
            {
                MessageBox.Show("Unable to open file: " + fileName, "Open XPath File", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                openOk = false;
            }
            return openOk;
        }
        /// <summary>
        /// Opens its own stream on filePath and returns the table produced by StandardXPathImport;
        /// any exception propagates to LoadXPathFile's inner catch.
        /// </summary>
        private static DataTable ImportXPathFile(string filePath, XmlSerializer dataTableSerializer, string fileConverter)
        {
            DataTable importedDt = null;

            string fileExtension = Path.GetExtension(filePath).ToLower();

            using (FileStream fs = File.OpenRead(filePath))
            {
                importedDt = StandardXPathImport(fs, dataTableSerializer, importedDt);
            }
            return importedDt;
        }
        /// <summary>
        /// Shows a save dialog pre-filled with the current library path and writes the library with
        /// the standard export. Returns the path written, or an empty string when the dialog is
        /// cancelled or the save fails.
        /// </summary>
        public static string SaveXPathLibraryAs()
        {

            XmlSerializer dataTableSerializer = new XmlSerializer(typeof(DataTable));
            SaveFileDialog sFile = new SaveFileDialog();
            sFile.Filter = "XPath Library|*.cwbx";
            sFile.Title = "Save XPath List As";
            string savedAsPath = "";
            sFile.FileName = currentXPathLibraryPath;

            if (sFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    string fName = sFile.FileName;
                    // Example: "mylib" is saved as "mylib.cwbx", while a name already ending in
                    // ".cwbx" is kept as it is.
                    if (!fName.EndsWith(".cwbx")) fName += ".cwbx";
                    SaveXPathLibrary(dataTableSerializer, fName, "Standard");
                    // The current path moves to the new file only after SaveXPathLibrary returns
                    // without throwing.
                    currentXPathLibraryPath = fName;
                    savedAsPath = fName;

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unable to save file: " + sFile.FileName + "\r\n\r\n" + ex.Message);
                }

            }
            return savedAsPath;
        }

        /// <summary>
        /// Transforms the XML read from fs with import-xpath.xsl into memory, then deserializes
        /// that output as a DataTable; the importedDt argument is simply overwritten. Any failure
        /// in loading, transforming or deserializing is rethrown as a plain Exception carrying the
        /// original message behind a prefix.
        /// </summary>
        private static DataTable StandardXPathImport(Stream fs, XmlSerializer dataTableSerializer, DataTable importedDt)
        {
            XslCompiledTransform xslt = new XslCompiledTransform();
            XmlReader xrdTemp = null;
            try
            {
                xrdTemp = XmlReader.Create(fs);
            }
            catch { }

            XsltSettings xSettings = new XsltSettings();

            try
            {
                string fPath = Form1.ResourceFilePath + @"\xslt\import-xpath.xsl";
                xslt.Load(fPath, null, null);
                MemoryStream ms = new MemoryStream();
                xslt.Transform(xrdTemp, null, ms);

                // The transform leaves the stream positioned at its end, so it is rewound before
                // the serializer reads it.
                ms.Seek(0, SeekOrigin.Begin);
                importedDt = (DataTable)dataTableSerializer.Deserialize(ms);
            }
            catch (Exception ex)
            {
                throw new Exception("Error in StandardXPathImport: " + ex.Message);

            }

            return importedDt;
        }
        /// <summary>
        /// The adjusted app-data directory, then xpath-files, then unfiled.cwbx; this is the same
        /// path SaveCurrentLibrary builds when no library is open.
        /// </summary>
        public static string defaultXPathFilePath
        { 
            get{
                return Form1.GetAdjustedAppDataDirectory() + @"\xpath-files\" + defaultLibraryName;
            }
        }

        /// <summary>
        /// True only when a library path is recorded, meaning it is neither null nor empty.
        /// </summary>
        public static bool XpathLibraryIsOpen
        {
            get
            {
                if (currentXPathLibraryPath == null)
                {
                    return false;
                }
                else if (currentXPathLibraryPath == string.Empty)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Loads the default library if that file exists. The flag is set even when the file is
        /// missing or loading fails, so later calls never retry.
        /// </summary>
        public static void LoadDefaultXPathFile()
        {
            if (!defaultXPathFileLoaded)
            {
                string dfltXPathlibPath = defaultXPathFilePath;
                if (File.Exists(dfltXPathlibPath)) {
                    LoadXPathFile(dfltXPathlibPath, "Standard");
                }
                defaultXPathFileLoaded = true;
                
            }

        }
        /// <summary>
        /// With no current library, the default path is used, and its folder is created if needed.
        /// Errors are reported to the user, and the current path is restored.
        /// </summary>
        public static void SaveCurrentLibrary(string fileConverter)
        {
            XmlSerializer dataTableSerializer = new XmlSerializer(typeof(DataTable));
            string previousLibraryPath = currentXPathLibraryPath;

            try
            {
                bool useDefaultPath = false;
                if (currentXPathLibraryPath == null)
                {
                    useDefaultPath = true;
                }
                else if (currentXPathLibraryPath == string.Empty)
                {
                    useDefaultPath = true;
                }
                string fileName;
                if (!useDefaultPath)
                {
                    fileName = currentXPathLibraryPath;
                }
                else
                {
                    fileName = Form1.GetAdjustedAppDataDirectory() + @"\xpath-files";
                    if (!Directory.Exists(fileName))
                    {
                        Directory.CreateDirectory(fileName);
                    }
                    fileName = fileName + @"\" + defaultLibraryName;
                    // The default path becomes current before saving; if the save throws, the
                    // catch puts previousLibraryPath back.
                    currentXPathLibraryPath = fileName;
                }

                // A standard save needs a .cwbx file, so any other name gets a numbered .cwbx
                // suffix that does not yet exist. Example: "C:\x\lib.xml" drops its last four
                // characters and becomes "C:\x\lib.1.cwbx". If that exists, the seven-character
                // ".1.cwbx" is removed and "C:\x\lib.2.cwbx" is tried.
                if (fileConverter == "Standard" && Path.GetExtension(fileName).ToLower() != ".cwbx")
                {
                    //rename
                    int verNo = 0;
                    int sSize = 4;
                    string newExt;
                    do
                    {
                        verNo++;
                        newExt = @"." + verNo + @".cwbx";
                        fileName = fileName.Remove(fileName.Length - sSize) + newExt;
                        // sSize holds the length of the suffix just added, so the next pass strips
                        // exactly that suffix. This holds even when the number gains a digit, as
                        // when ".9.cwbx" (7 characters) gives way to ".10.cwbx".
                        sSize = newExt.Length;
                    }

                    while (File.Exists(fileName));

                    currentXPathLibraryPath = fileName;
                }
                else if (Path.GetExtension(fileName).ToLower() == ".cwbx")
                {
                    // A .cwbx name is always written with the standard export, whatever converter
                    // was asked for.
                    fileConverter = "Standard";
                }

                // With any other converter and a name not ending in .cwbx, the name is kept and
                // fileConverter is used as the path of a second stylesheet.
                SaveXPathLibrary(dataTableSerializer, fileName, fileConverter);


            }
            catch (Exception ex)
            {
                currentXPathLibraryPath = previousLibraryPath;
                MessageBox.Show("Unable to save XPath library.\r\n\r\n" + ex.Message, "Save XPath Library", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// A null expression table writes nothing and creates no file. The file is created before
        /// the transform runs; a transform error is passed to the caller, and the file keeps whatever was
        /// written.
        /// </summary>
        private static void SaveXPathLibrary(XmlSerializer dataTableSerializer, string fileName, string fileConverter)
        {
            if (ExpressionHandler.StaticExpressionTable == null)
                return;
            
            using (FileStream fs = File.Create(fileName))
            {
                MemoryStream ms = new MemoryStream();
                dataTableSerializer.Serialize(ms, ExpressionHandler.StaticExpressionTable);
                ms.Seek(0, SeekOrigin.Begin);

                string tfr = Form1.ResourceFilePath + @"\xslt\export-xpath.xsl";

                XslCompiledTransform xslt = new XslCompiledTransform();

                string paramVal = "";
                string mssUri = "";
                
                XsltSettings xSettings = new XsltSettings();


                XsltArgumentList xsltList = new XsltArgumentList();
                // Both transforms receive the same two parameters, each set to an empty string.
                xsltList.AddParam("xsl-param-group", "", paramVal);
                xsltList.AddParam("xsl-param-source", "", mssUri);

                Stream fromStream = null;
                string xsltPath;

                // Standard: export-xpath.xsl is applied directly to the serialized table.
                // Otherwise export-xpath.xsl runs first into ms2, and the stylesheet at the path
                // fileConverter names is then applied to that result. The converter therefore sees
                // the exported format, not the raw DataTable XML.
                if (fileConverter == "Standard")
                {
                    fromStream = ms;
                    xsltPath = tfr;
                }
                else
                {
                    xsltPath = fileConverter;
                    xslt.Load(tfr, null, null);


                    XmlReader xTemp = XmlReader.Create(ms);
                    MemoryStream ms2 = new MemoryStream();
                    xslt.Transform(xTemp, xsltList, ms2);

                    ms2.Seek(0, SeekOrigin.Begin);
                    fromStream = ms2;
                }

                // Load replaces any stylesheet loaded earlier on the same XslCompiledTransform, so
                // in the converter case this object first ran export-xpath.xsl and now holds the
                // converter.
                xslt.Load(xsltPath, null, null);
                
                XmlReader xrdTemp2 = XmlReader.Create(fromStream);

                try { xslt.Transform(xrdTemp2, xsltList, fs); }
                catch (Exception)
                {
                    throw;
                }
            }
        }
    }
}
