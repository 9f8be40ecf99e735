/*
 * Prepares XmlReaderSettings and readers for XML documents, validates them against the
 * application's schema set or their DTDs, runs the application's compiled XSLT over them, and
 * reads documents from disk, from HTTP or FTP addresses, or from inside zip archives addressed
 * with a "\/" separator. Each resolver built here is a NetResolver that searches the document's
 * own folder before the configured locations. It looks DTDs up in a public-identifier table loaded
 * from the application's DTD references at construction. Validation callbacks collect problems
 * into error lists that schema and DTD settings builds clear, so results are read only after the
 * reader has been consumed. A separate node walk, CheckXmlReader with HandleNode, records the
 * replacement text of entity references and stamps namespace ids onto the colorer's element list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using FlexPath;
using ionic.utils.zip;

namespace XmlTester
{
    /***************************************************************/
    /************************ XmlHandler class *********************/
	public class XmlHandler
	{
        #region Constants
        /// <summary>
        /// Namespace URIs compared with the first element's namespace in HandleNode to set the
        /// CheckEditRootNamespace, CheckEditRootIsXslt and CheckEditRootIsXsd flags.
        /// </summary>
        private const string xsltNamespace = "http://www.w3.org/1999/XSL/Transform";
        private const string xsdNamespace = "http://www.w3.org/2001/XMLSchema";
        private const string xsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";
        #endregion
        #region Members

        #region General Members
        AppContext m_app;
		/// <summary>
		/// Static, so it is shared by every handler instance. Each settings build resets it to
		/// zero, and Transform1 reports success only while it is still zero after the transform.
		/// </summary>
		static int validationErrorCount = 0;

		/// <summary>
		/// Maps a DTD public identifier to the DTD file name, taken from the "file | identifier"
		/// pairs in DtdReferences. It is handed by ref to each NetResolver, and
		/// handleMissingDtdException adds new pairs to it at run time.
		/// </summary>
		Dictionary<string,string> dtdList;
        /// <summary>
        /// DTD file contents keyed by lowercased full path; filled only when the application's
        /// in-memory DTD option is on, and passed by ref to every resolver.
        /// </summary>
        Dictionary<string, byte[]> cachedDtds;
        string dtdFilePath;
        /// <summary>
        /// Private copy of the configured search folders; resolvers search these after the folder
        /// of the document being read.
        /// </summary>
        List<string> locationList;
        #endregion

        #region Entity Members

        /// <summary>
        /// Outcome of checking a node against its parent's schema definition; noParent covers both
        /// an empty open-element stack and a top entry that carries no schema element.
        /// </summary>
        enum ChildCheckType
        {
            none,
            valid,
            invalid,
            noParent
        }

        //resolver
        string dtdCurrentTopEntity = "";
        /// <summary>
        /// Accumulates the text and element markup produced while an entity is expanded; a new
        /// buffer is started each time an outermost entity expansion begins.
        /// </summary>
        StringBuilder sbEntityResolver;
        /// <summary>
        /// Entity nesting depth: -1 means the reader is not inside any entity expansion, 0 inside a
        /// top-level one, and each nested ResolveEntity adds one.
        /// </summary>
        int resolveEntityNestLevel = -1;

		/// <summary>
		/// Read loops in CheckXsdFile and CheckXmlReader stop as soon as this is false, so it must
		/// be set through EnableChecker before either runs; CancelXmlCheckReader clears it.
		/// </summary>
		bool enableChecker = false;        
        /// <summary>
        /// localElementIndex counts elements read outside entity expansions, with 0 as the root,
        /// and indexes xmlColorer.ListAllElements. extElementIndex counts elements met inside
        /// expansions. Both restart at -1 for each CheckXmlReader run.
        /// </summary>
        int localElementIndex = -1, extElementIndex = -1;


		XmlNamespaces namespaces = null;
        FlexPath.XmlColorer xmlColorer = null;
		Dictionary<string,List<string>> expectedAttributes = null;
		Dictionary<string,List<string>> expectedElements = null;
        XmlEditor localXmlEditor;
        XsdSchemaItemResolver xsdResolver;
        #endregion
        #region Check Xsd File Members

        string CheckXsdFileElementNs = string.Empty;
        
        #endregion
        #region Check Xslt File Members

        System.Xml.Schema.XmlSchemaValidator validatorXslt = null;

        ValidationEventArgs currentValidationEvent = null;

        /// <summary>
        /// One-entry cache of the last namespace lookup in HandleNode, so consecutive elements in
        /// the same namespace skip the dictionary lookup; reset at the start of every
        /// CheckXmlReader run.
        /// </summary>
        int lastNamespaceId = -1;
        string lastNamespaceUri = "";

        /// <summary>
        /// Each entry is read by GetStackDetails as [0] element name, [1] namespace URI and [2] the
        /// XmlSchemaElement describing it, which may be absent.
        /// </summary>
        Stack<object[]> stackOpenElement = new Stack<object[]>();
        /// <summary>
        /// Parallel XSLT context per open element; IsChildInvalid reads only the top entry to
        /// decide whether any schema element, not just declared children, is acceptable.
        /// </summary>
        Stack<XsltValidationContext> stackAllElementsXslt = new Stack<XsltValidationContext>();

        /// <summary>
        /// Namespace URI of the root element from the last CheckXmlReader run; set only when that
        /// namespace is non-empty.
        /// </summary>
        public string CheckEditRootNamespace = "";

        bool checkEditRootIsXslt = false;

        struct XsltValidationContext
        {
            public bool IsXslt;
            public bool IsElementConstructoreDesc;
            public XsltValidationContext(bool isXslt, bool isElementConstructor)
            {
                IsXslt = isXslt;
                IsElementConstructoreDesc = isElementConstructor;
            }
        }

        /// <summary>
        /// When true, ValidationCallBack drops the "cannot contain white space" content-model
        /// message instead of recording it.
        /// </summary>
        bool CheckEditRootIsXsd = false;
        XmlSchemaElement withinCallBackElement;

        #endregion
        /// <summary>
        /// Resolver created by the quick-reader methods and GetEncodingFromPath; FileResolver and
        /// GetCurrentXmlResolverError expose it, and each of those calls replaces it.
        /// </summary>
        NetResolver nnr;

        /// <summary>
        /// Collects xsl:message output during Transform1; always written under the _sync lock.
        /// </summary>
        SyncString syncString = new SyncString(); 
        /// <summary>
        /// Filled by ValidationCallBack; NewXsdValidationErrorList creates or clears it together
        /// with xsdValidationMessages.
        /// </summary>
        List<ValidationEventArgs> xsdValidationErrors;
        Dictionary<int, string> xsdValidationMessages;
        List<ValidationEventArgs> dtdValidationErrors;
		string SourceXmlFilePath;
        private readonly Object _sync = new Object();
        private string outEncoding = "";

        private delegate string multicallCopy(string strText);
        
        #endregion
        #region Constructors
        /// <summary>
        /// Reader
        /// </summary>
        /// <param name="app">Application Context</param>
        /// <param name="pathsList">The list of pre-configured locations used by resolver</param>
        public XmlHandler(AppContext app, List<string> pathsList)
		{
			// Builds the handler: copies the search folders, then loads the DTD lookup table from
			// the folder given by the application context.
			m_app = app;

			dtdList = null;
            cachedDtds = null;
            this.dtdFilePath = app.DtdFilePath;

			// Copies pathsList, so later changes to the caller's list do not affect resolvers
			// built here; a null pathsList throws at the Count access.
			locationList = new List<string>(pathsList.Count);
			locationList.AddRange(pathsList);
			
            // Must come after dtdFilePath is set, because LoadDtds reads DTD files from that
            // folder.
            LoadDtds(this.dtdFilePath);
        }

        
        #endregion

        #region Properties

        public AppContext AppContextLoaded
        {
            get { return this.m_app; }
            set { this.m_app = value; }
        }
        public string DtdFilePath
        {
            get { return this.dtdFilePath; }
        }
        public List<string> LocationList
        {
            get { return this.locationList; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a memory stream given an encoding and string
        /// </summary>
        /// <param name="enc"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public Stream GetStreamFromString(Encoding enc, string str)
        {
            // Encoding.GetBytes writes no byte-order mark, so the stream holds only the encoded
            // text; for example, "é" in UTF-8 yields two bytes.
            byte[] bytes = enc.GetBytes(str);
            MemoryStream ms = new MemoryStream(bytes.Length);
            ms.Write(bytes, 0, bytes.Length);
            // Rewinds after writing; without this a reader would start at the end and see an empty
            // stream.
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// Returns an xmlreader when path is known
        /// </summary>
        /// <param name="path"></param>
        public XmlReader GetXmlReaderFromPath(string path)
        {
            NetResolver netResolver;
            // No validation, DTDs allowed, and a resolver that searches the folder of path first.
            XmlReaderSettings settings = CreateValidationSettings(ValidationType.None, path, out netResolver, true);
            XmlReader readerTrans = XmlReader.Create(path, settings);
            return readerTrans;
        }



        #region XSD Methods

        public string GetXsdData(int realIndex, Stream xmlStream, string fileName, bool isDtd)
        {
            string transName = fileName;

            XmlReaderSettings vSettings = null;
            NetResolver netResolver;
            bool doYouOwn = true;

            // Schema settings clear xsdValidationErrors before reading, so the count checked below
            // covers only this document; isDtd decides whether a DOCTYPE is allowed.
            vSettings = CreateValidationSettings(ValidationType.Schema, transName, out netResolver, isDtd);
            string xsdResult = "";
            XmlReader transformReader = null;
            try
            {
                // The empty Read loop drives validation to the end of the document;
                // ValidationCallBack fills the error list as a side effect.
                transformReader = CreateXmlReader(xmlStream, vSettings, transName);
                while (transformReader.Read());
            }
            catch (Exception xe)
            {
                if (xe.InnerException != null)
                {
                    xsdResult = "Error|" + xe.InnerException.Message;
                }
                else
                {
                    xsdResult = "Error|" + xe.Message;
                }
                return xsdResult;
            }
            bool validated = (xsdValidationErrors.Count == 0);
            if (validated)
            {
                return "XSDPass|";
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                char cMarker = (char)7;
                string strM = cMarker.ToString();
                for (int i = 0; i < xsdValidationErrors.Count; i++)
                {
                    ValidationEventArgs val = this.xsdValidationErrors[i];

                    sb.Append(val.Severity + strM + val.Message + strM + val.Exception.LineNumber + strM + val.Exception.LinePosition + "!");
                }

                return "XSDFail|" + sb.ToString() + strM;
            }
        }

        public bool EnableChecker
        {
            get { return enableChecker; }
            set { enableChecker = value; }
        }
        public void CancelXmlCheckReader()
        {
            enableChecker = false;
        }

        /// <summary>
        /// Builds a standalone XmlSchemaValidator over the xsdResolver's schema set. The text
        /// reader supplies line numbers for reported errors, and Initialize is called before the
        /// validator is returned, so callers can begin validating elements immediately.
        /// </summary>
        private XmlSchemaValidator GetValidator(System.Xml.Schema.ValidationEventHandler eventHandler, NameTable nt, XmlTextReader xtr)
        {
            // Create an XmlNamespaceManager for resolving namespaces.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
            XmlSchemaValidator validator = new XmlSchemaValidator(nt, this.xsdResolver.XmlSchemaSet, nsmgr, XmlSchemaValidationFlags.None);
            validator.ValidationEventHandler +=eventHandler;
            validator.LineInfoProvider = xtr;
            validator.Initialize();
            return validator;
        }


        /// <summary>
        /// Delegates the check to IsChildInvalid and returns its result unchanged; the child name
        /// is prefixed with its namespace URI and a colon when it has one.
        /// </summary>
        private ChildCheckType ValidateIfChild(XmlTextReader xr) {
            
            string parentName;
            ChildCheckType dbg_childCheckType = IsChildInvalid(xr, out parentName);
            if (dbg_childCheckType == ChildCheckType.invalid)
            {
                string strErr = "";
                string dbg_childName = xr.LocalName;
                 if (xr.NamespaceURI != string.Empty)
                {
                    dbg_childName = xr.NamespaceURI + ":" + dbg_childName;
                }
                if (xr.NodeType == XmlNodeType.Attribute)
                {
                    strErr = "Element: " + parentName + " has an invalid attribute: " + dbg_childName;
                }
                else if (xr.NodeType == XmlNodeType.Element)
                {
                    strErr = "Element: " + parentName + " has an invalid child element: " + dbg_childName;
                }
                else if (xr.NodeType == XmlNodeType.Text)
                {
                    strErr = "Element: " + parentName + " has an invalid value: " + xr.Value;
                }
            }

            return dbg_childCheckType;
        }
        /// <summary>
        /// Checks the reader's current node against the schema element on top of stackOpenElement.
        /// Elements are matched against the parent's expected child elements, or against all
        /// elements when the top XSLT context is inside an element constructor; attributes are
        /// matched against its expected attributes. A match needs both local name and namespace URI
        /// to agree. Any other node type, such as text, stays invalid.
        /// </summary>
        private ChildCheckType IsChildInvalid(XmlTextReader xr, out string parentElement)
        {
            parentElement = "";
            if (stackOpenElement.Count < 1)
            {
                return ChildCheckType.noParent;
            }
            ChildCheckType returnType = ChildCheckType.invalid;
            XmlSchemaElement xse;
            string oName, oNamespaceURI;

            GetStackDetails(xr, out xse, out oName, out oNamespaceURI);

            // A parent without schema information cannot be judged, so it is reported as noParent
            // rather than invalid.
            if (xse == null) return ChildCheckType.noParent;

            xsdResolver.InitRecursionTracker();
            if (xr.NodeType == XmlNodeType.Element)
            {

                XmlEditor.ContainedSchemaNeed schemaNeed = XmlEditor.ContainedSchemaNeed.childElements;
                // Peek throws InvalidOperationException on an empty stack, so stackAllElementsXslt
                // must hold an entry whenever stackOpenElement does.
                if (stackAllElementsXslt.Peek().IsElementConstructoreDesc)
                {
                    schemaNeed = XmlEditor.ContainedSchemaNeed.allElements;
                }

                List<XmlSchemaObject> schemaObjects = xsdResolver.GetExpectedSchemaObjectsForElement(
                    xse, schemaNeed);

                // The foreach casts each returned object to XmlSchemaElement, so the resolver must
                // return only elements for this need; any other type throws InvalidCastException.
                foreach (XmlSchemaElement xsoE in schemaObjects)
                {
                    if ((oName == xsoE.QualifiedName.Name) && (oNamespaceURI == xsoE.QualifiedName.Namespace))
                    {
                        returnType = ChildCheckType.valid;
                        break;
                    }
                }
            }
            else if (xr.NodeType == XmlNodeType.Attribute)
            {

                List<XmlSchemaObject> schemaObjects = xsdResolver.GetExpectedSchemaObjectsForElement(
                    xse, XmlEditor.ContainedSchemaNeed.childAttributes);
                
                foreach (XmlSchemaAttribute xsoA in schemaObjects)
                {

                    if ((oName == xsoA.QualifiedName.Name) && (oNamespaceURI == xsoA.QualifiedName.Namespace))
                    {
                        returnType = ChildCheckType.valid;
                        break;
                    }
                }
            }

            if (returnType == ChildCheckType.invalid)
            {
                
                // The parent is named as "namespaceURI:localName" and set only when the node was
                // judged invalid.
                parentElement = xse.QualifiedName.Namespace + ":" + xse.QualifiedName.Name;
            }

            return returnType;
        }

        /// <summary>
        /// Peeks at the top open element without popping it and pairs it with the reader's current
        /// local name and namespace URI.
        /// </summary>
        private void GetStackDetails(XmlReader xr, out XmlSchemaElement xse, out string oName, out string oNamespaceURI)
        {
            object[] details = stackOpenElement.Peek();

            string eName = (string)details[0];
            string eNamespaceURI = (string)details[1];
            xse = details[2] as XmlSchemaElement;

            oName = xr.LocalName;
            oNamespaceURI = xr.NamespaceURI;
        }


        /// <summary>
        /// Drains the reader so that the validation callbacks attached to its settings fire.
        /// Application.DoEvents keeps the UI responsive during long reads, and any exception thrown
        /// while reading is swallowed, which simply ends the pass.
        /// </summary>
        public void CheckXsdFile(XmlReader xr)
        {
            int ctr = 0;
            try
            {
                while (xr.Read() && enableChecker)
                {
                    if (ctr % 100 == 0)
                    {
                        Application.DoEvents();
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Walks every node of inReader through HandleNode, collecting entity replacement text into
        /// checkEntityList and assigning namespace ids to the colorer's elements. All per-run state
        /// is reset first, including the entity depth, element counters and the namespace cache, so
        /// the same handler can check documents one after another.
        /// </summary>
        public void CheckXmlReader(XmlReader inReader, Dictionary<string, string> checkEntityList, bool doInterrupt, XmlNamespaces inNamespaces, FlexPath.XmlColorer inColorer)
        {
            xmlColorer = inColorer;
            namespaces = inNamespaces;

            dtdCurrentTopEntity = "";
            localElementIndex = -1;
            extElementIndex = -1;
            resolveEntityNestLevel = -1;

            inNamespaces.ClearDataTable();
            namespaces.InitNamespaceUriList(inColorer.ParentEditor);
            lastNamespaceUri = "";
            lastNamespaceId = -1;
            try
            {

                int rctr = 0;
                while (inReader.Read() && enableChecker)
                {
                    // Nodes are passed to HandleNode only while the reader is not in the Error
                    // state.
                    if (inReader.ReadState != ReadState.Error)
                    {
                        HandleNode(inReader, checkEntityList);
                    }
                    rctr++;
                    // With doInterrupt set, UI messages are pumped every 100 nodes, for example at
                    // nodes 100, 200 and 300.
                    if ((rctr % 100 == 0) && (rctr > 2) && doInterrupt)
                    {
                        Application.DoEvents();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public bool CheckEditRootIsXslt
        {
            get
            {
                return checkEditRootIsXslt;
            }
        }

        void HandleNode(XmlReader inReader, Dictionary<string, string> entityList)
        {

            // Elements outside any entity expansion are counted and stamped with a namespace id;
            // elements inside an expansion are copied into the entity buffer instead.
            if (inReader.NodeType == XmlNodeType.Element)
            {
                if (resolveEntityNestLevel < 0)
                {
                    localElementIndex++;
                    // Name and namespace are captured before the attribute loop, because moving to
                    // an attribute changes what the reader reports.
                    string dname = inReader.Name;
                    string dnamespaceURI = inReader.NamespaceURI;

                    // Attributes are visited first so that xmlns declarations are registered, and
                    // each attribute's value nodes are visited too, so entity references inside
                    // attribute values are expanded and recorded as well.
                    while (inReader.MoveToNextAttribute())
                    {
                        HandleNode(inReader, entityList);
                        while (inReader.ReadAttributeValue())
                        {
                            HandleNode(inReader, entityList);
                        }
                    }

                    string nsUri = dnamespaceURI;
                    int resultId = -1;
                    // Id -1 marks no namespace. A URI equal to the previous one reuses the cached
                    // id, and anything else is looked up in the namespace table and becomes the
                    // new cached entry.
                    if (nsUri == string.Empty)
                    {
                        resultId = -1;
                    }
                    else if (lastNamespaceUri == nsUri)
                    {
                        resultId = lastNamespaceId;
                    }
                    else
                    {
                        try
                        {
                            resultId = namespaces.NamespaceUris[nsUri].Id;
                            lastNamespaceId = resultId;
                            lastNamespaceUri = nsUri;

                            // Because lastNamespaceUri is reset to empty for each run, a root
                            // element with a non-empty namespace always reaches this lookup
                            // branch, which is where the root flags are set.
                            if (localElementIndex == 0)
                            {

                                CheckEditRootNamespace = nsUri;
                                checkEditRootIsXslt = (nsUri == xsltNamespace);
                                CheckEditRootIsXsd = (nsUri == xsdNamespace);
                            }
                        }
                        catch { } // nsUri not found for some reason but is not empty.  Should never happen
                    }

                    try
                    {
                        // localElementIndex picks the element's entry in ListAllElements, which
                        // holds the node index into ListAllNodes; an index outside either list is
                        // swallowed and the element keeps its previous id.
                        xmlColorer.ListAllNodes[xmlColorer.ListAllElements[localElementIndex]].NamespaceId = resultId;
                    }
                    catch
                    {
                        string dbgCatch = String.Format("HandleNode() error when processing namespace id for localElementIndex: {0}", localElementIndex);
                    }
                }
                else
                {
                    // Inside an expansion the whole element subtree is copied as markup;
                    // ReadOuterXml consumes it and leaves the reader on the following node.
                    extElementIndex++;
                    sbEntityResolver.Append(inReader.ReadOuterXml());
                    // ReadOuterXml leaves the reader on the next node, which the read loop would pass over.
                    HandleNode(inReader, entityList);

                    // The recursive call may have handled the closing EndEntity and brought the
                    // depth back to -1; in that case the buffer is stored under the top entity's
                    // name unless an entry already exists.
                    if (resolveEntityNestLevel < 0 && !entityList.ContainsKey(dtdCurrentTopEntity))
                    {
                        entityList.Add(dtdCurrentTopEntity, sbEntityResolver.ToString());
                    }
                }
            }
            else if (inReader.NodeType == XmlNodeType.Attribute)
            {

                // Attribute nodes are passed on so that namespace declarations are recorded
                // against the current element's index.
                namespaces.HandleXmlnsAttribute(inReader, localElementIndex);
            }
            else if (inReader.NodeType == XmlNodeType.EntityReference)
            {
                // Names starting with "#" are not expanded here.
                if ((inReader.Name[0] != '#'))
                {
                    // Entities already in the list are not expanded again. A first reference at
                    // the outermost level starts a new buffer and records its name, and
                    // ResolveEntity makes the following reads return the entity's content, ended
                    // by an EndEntity node.
                    if (!entityList.ContainsKey(inReader.Name))
                    {
                        if (resolveEntityNestLevel < 0)
                        {
                            sbEntityResolver = new StringBuilder();
                            dtdCurrentTopEntity = inReader.Name;
                        }
                        resolveEntityNestLevel++;
                        inReader.ResolveEntity();
                    }
                }
            }
            else if (inReader.NodeType == XmlNodeType.EndEntity)
            {
                // Example: &a; whose content contains &b; raises the depth from -1 to 0 at a and
                // to 1 at b. The EndEntity for b returns it to 0, and the EndEntity for a returns
                // it to -1, so the combined text is stored only under "a".
                resolveEntityNestLevel--;
                if (resolveEntityNestLevel < 0)
                {
                    if (!entityList.ContainsKey(inReader.Name))
                    {
                        entityList.Add(inReader.Name, sbEntityResolver.ToString());
                    }
                }
            }
            else if (inReader.NodeType == XmlNodeType.Text)
            {
                // Text is kept only while inside an expansion; ordinary document text is ignored.
                if (resolveEntityNestLevel > -1)
                {
                    sbEntityResolver.Append(inReader.Value);
                }
            }
        }

        #endregion

        #region XML Methods

        /// <summary>
        /// Opens the stream with schema validation when the application asks for it and passes the
        /// reader to DoDataCheck. A reader that cannot be created yields "Error|Error: Failed to
        /// load XML: message". A check result beginning with "!" becomes "Error|!...", and anything
        /// else, including an empty result, becomes "Data|" followed by that result.
        /// </summary>
        public string GetXmlData(int realIndex, Stream xmlStream, string fileName, bool isDtd)
        {
            string transName = fileName;

            XmlReaderSettings vSettings = null;
            NetResolver netResolver;

            vSettings = CreateValidationSettings(m_app.DoXsdValidation, transName, out netResolver, isDtd);
            
            string xmlError = "";
            XmlReader transformReader = null;
            try
            {
                transformReader = CreateXmlReader(xmlStream, vSettings, transName);
            }
            catch (System.Exception xe)
            {
                if (xe.InnerException != null)
                {
                    xmlError = "Error|Error: Failed to load XML: " + xe.InnerException.Message;
                }
                else
                {
                    xmlError = "Error|Error: Failed to load XML: " + xe.Message;
                }
            }



            if (xmlError != "")
            {
                return xmlError;
            }





            string checkResult = DoDataCheck(realIndex, transformReader, netResolver);

            if (checkResult != "")
            {
                if (checkResult[0] == '!')
                {
                    return "Error|" + checkResult;
                }
            }

            return "Data|" + checkResult;
        }
        /// <summary>
        /// Runs NodeReaderLight over the reader. A leading "!" marks failure: it is followed by the
        /// reported message when the reader records an error, and stands alone when the constructor
        /// throws. On success the schema data string is returned unchanged.
        /// </summary>
        private string DoDataCheck(int realIndex, XmlReader transformReader, XmlResolver xResolver)
        {
            string result = "!";
            try
            {
                NodeReaderLight nr = new NodeReaderLight(realIndex, transformReader);
                if (nr.ErrorFound)
                {
                    result = "!" + nr.ErrMessage;
                }
                else
                {
                    result = nr.SchemaData;
                }
            }
            catch 
            {
                result = "!";
            }
            return result;
        }

        /// <summary>
        /// Transforms one input file with the application's XSLT engine and reports
        /// "Copy|result|inputPath", where the result comes from Transform1. A load failure yields
        /// "|Error: Failed to load XML: message||inputPath".
        /// </summary>
        public string PublishXml(int realIndex, Stream xmlStream, string fileName, Encoding enc, bool isDtd)
        {
            string transName = fileName;
            
			// Work-file name is retry count, ".", index, "-", file name; for example, retry 2,
			// index 5 and "C:\in\a.xml" give "2.5-a.xml".
			string xmlWorkFile = Form1.TransformRetryCount.ToString() + "." + realIndex.ToString() + "-" + System.IO.Path.GetFileName(fileName);
 
            string xmlFileCopied = CopyAsFileToWorkingArea(xmlWorkFile);
          
            string destPath = "";
			// With OverWrite set the output replaces the input file; otherwise the work-file name
			// is appended directly to XmlOutputPath, which therefore needs its own trailing
			// separator.
			if (m_app.OverWrite)
            {
                destPath = transName;
            }
            else
            {
				destPath = m_app.XmlOutputPath + xmlWorkFile;
				
            }

            bool resetReaderSelfDestruct = false;
			XmlReaderSettings vSettings = null;
            NetResolver netResolver;

            // Resolver and validation settings are built from the input path, so relative DTD and
            // schema references resolve against the input's folder first.
            vSettings = CreateValidationSettings(m_app.DoXsdValidation, transName, out netResolver, isDtd);

            string xmlError = "";
            XmlReader transformReader = null;
            try
            {
                if (m_app.UseExtensions || m_app.IsXslt1)
                {
                    transformReader = CreateXmlReader(xmlStream, vSettings, transName);
                }
                else
                {

                }
            }
            catch (System.Exception xe)
            {
                if (xe.InnerException != null)
                {
                    xmlError = "|Error: Failed to load XML: " + xe.InnerException.Message + "||" + transName;
                }
                else
                {
                    xmlError = "|Error: Failed to load XML: " + xe.Message + "||" + transName;
                }
            }



            if (xmlError != "")
            {
                return xmlError;
            }

           
            string strTimeTransform1 = Transform1(realIndex, transformReader, destPath, netResolver);

            return "Copy|" + strTimeTransform1 + "|" + transName;
        }
        /// <summary>
        /// Replaces the entity reference "&amp;name;" found at a 1-based position in strLine with
        /// its value from entList, and adds the change in length to offsetForLine. If the character
        /// at linePos - 1 is not "&amp;", the position is taken to be one further along and the
        /// start is moved back by one. For example, "ab&amp;ent;c" with linePos 3 and value "hello
        /// world" becomes "abhello worldc", and the offset grows by 11 - 5 = 6. An unknown name
        /// throws an exception that gives the line and position.
        /// </summary>
        private string DoReplace(Dictionary<string, string> entList, ref int offsetForLine, string entName, int lineNum, int linePos, string strLine)
        {
            int newLen = linePos - 1;
            if (strLine[newLen] != '&')
            {
                newLen--;
            }

            strLine = strLine.Remove(newLen, entName.Length + 2);
            string replaceValue;
            try
            {
                replaceValue = entList[entName];
            }
            catch
            {
                string ex1 = "Failed to resolve entity: " + entName + " at line: " + lineNum + " position " + linePos;
                Exception ex2 = new Exception(ex1);
                throw ex2;
            }
            offsetForLine = offsetForLine + (replaceValue.Length - (entName.Length + 2));

            return strLine.Insert(newLen, entList[entName]);
        }

        /// <summary>
        /// Builds the working-area path by appending the given name directly to XmlWorkingPath.
        /// </summary>
        private string CopyAsFileToWorkingArea(string xmlPath)
        {
            string destinationFileName;
            while (true)
            {
                destinationFileName = m_app.XmlWorkingPath + xmlPath;
                try
                {
                    return destinationFileName;
                }
                catch (IOException ex)
                {
                    if (ex.Message.EndsWith("being used by another process."))
                    {
                        continue;
                    }
                    return "Working File Write Error: " + ex.Message.ToString();
                }
                catch (Exception ex)
                {
                    return "Working File Write Error: " + ex.Message;
                }
            }
        }

        #endregion
        #endregion
        #region Private methods
        /// <summary>
        /// Null until one of the quick-reader methods or GetEncodingFromPath has created the shared
        /// resolver.
        /// </summary>
        public XmlResolver FileResolver
        {
            get
            {
                return nnr;
            }
        }        
        /// <summary>
        /// Reads nodes until the reader reports an encoding and falls back to UTF-8 when none is
        /// found; the finally block closes the file even when parsing throws.
        /// </summary>
        private System.Text.Encoding GetEncodingFromXMLDecl(string href)
        {
            XmlTextReader reader = new XmlTextReader(href);
            reader.ProhibitDtd = false;

            reader.WhitespaceHandling = WhitespaceHandling.None;
            try
            {
                while (reader.Read() && reader.Encoding == null) ;
                Encoding enc = reader.Encoding;
                return enc == null ? Encoding.UTF8 : enc;
            }
            finally
            {
                reader.Close();
            }
        }
        /// <summary>
        /// Reads the file as text to get the encoding named in the XML declaration and to decide
        /// whether a DOCTYPE is present; the answer is copied into the application's doDTDresolving
        /// flag. After the first line, at most 8 lines that are neither blank nor start with
        /// "&lt;!" are examined, so a DOCTYPE after comments is still found. An empty file sets
        /// xmlError, returns "error" and has no DTD. Any exception sets xmlError in the form
        /// "index|Error: Accessing File|File Access|path|path" and returns "".
        /// </summary>
        public string CheckXmlForDtdAndEncoding(int fileIndex, string fullInputFilePath, bool autoDetect, ref string xmlError, out bool isDTD)
        {
            isDTD = true;
            string encString;
            try
            {
                using (StreamReader sr = GetStreamReader(fullInputFilePath, "", Encoding.UTF8, autoDetect))
                {
                    string line1 = sr.ReadLine(); // <?xml
                    encString = ExtractEncodingStringFromDeclaration(line1);
                    int numLines = 0;
                    if (line1 == null)
                    {
                        xmlError = fileIndex + "|Error: Reading first line in file|Empty File|" + fullInputFilePath + "|" + fullInputFilePath;
                    }
                    else
                    {
                        // A first line of 500 characters or more, such as a whole document on one
                        // line, is searched only within its first 500 characters.
                        if (line1.Length < 500)
                        {
                            do
                            {
                                if (line1.Contains("<!DOCTYPE")) { isDTD = true; break; }
                                line1 = sr.ReadLine();
                                if (sr.EndOfStream || line1 == null) { isDTD = false; break; }
                                string dbg_line = line1.TrimStart();
                                if (!(dbg_line == "" || dbg_line.StartsWith("<!")))
                                {
                                    numLines++;
                                }
                            } while ((numLines < 8) && (!sr.EndOfStream));
                        }
                        else
                        {
                            if (line1.Remove(500).Contains("<!DOCTYPE")) { isDTD = true; }
                            else { isDTD = false; }
                        }
                    }
                    m_app.doDTDresolving = isDTD;
                }
                return encString;
            }
            catch
            {
                xmlError = fileIndex + "|Error: Accessing File|File Access|" + fullInputFilePath + "|" + fullInputFilePath;
            }
            return "";
        }


        #region Create ValidationSettings
        /// <summary>
        /// Builds settings with no validation, allowing DTDs according to doDTDresolving, so
        /// CheckXmlForDtdAndEncoding should run first for the current file.
        /// </summary>
        public XmlReaderSettings CreateValidationSettings(string path)
        {
            NetResolver netResolver;
            ValidationType valType = ValidationType.None;
            return CreateValidationSettings(valType, path, out netResolver, m_app.doDTDresolving);
        }
        /// <summary>
        /// Maps the application's XSD switch to ValidationType.Schema or None and delegates to the
        /// full overload.
        /// </summary>
        private XmlReaderSettings CreateValidationSettings(bool doXsdValidation, string currentPath, out NetResolver netResolver, bool useDtd)
        {

            ValidationType valType = ValidationType.None;
            if (doXsdValidation)
            {
                valType = ValidationType.Schema;
            }
            return CreateValidationSettings(valType, currentPath, out netResolver, useDtd);
        }
        /// <summary>
        /// Settings that validate against the given schema set rather than the application's bulk
        /// set. The XSD error list is cleared, DTDs are allowed, and errors go to
        /// ValidationCallBack.
        /// </summary>
        public XmlReaderSettings CreateXsdSchemaSetSettings(XmlSchemaSet schemaSet, string currentPath)
        {
            XmlReaderSettings vSettings = new XmlReaderSettings();
            NetResolver tResolver = SetupNewXmlResolver(currentPath);
            vSettings.XmlResolver = tResolver;

            NewXsdValidationErrorList();
            vSettings.ValidationType = ValidationType.Schema;
            vSettings.ProhibitDtd = false;
            vSettings.Schemas.Add(schemaSet);
            ModifyXsdSettings(ref vSettings);
            vSettings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);

            vSettings.ProhibitDtd = false;
            XmlHandler.validationErrorCount = 0;
            return vSettings;
        }

        /// <summary>
        /// Central settings builder. It creates a new resolver rooted at currentPath and returns it
        /// through netResolver. For Schema it clears the XSD error list, uses the application's
        /// bulk schema set and routes errors to ValidationCallBack. For DTD it clears the DTD list
        /// and routes errors to ValidationDtdCallBack. Any other value disables validation.
        /// </summary>
        private XmlReaderSettings CreateValidationSettings(ValidationType inValidatationType, string currentPath, out NetResolver netResolver, bool useDtd)
        {
            XmlReaderSettings vSettings = new XmlReaderSettings();
            netResolver = SetupNewXmlResolver(currentPath);
            vSettings.XmlResolver = netResolver;

            XmlReaderSettings pSettings = new XmlReaderSettings();
            pSettings.XmlResolver = netResolver;
            pSettings.ValidationType = ValidationType.None;

            if (inValidatationType == ValidationType.Schema)
            {
                NewXsdValidationErrorList();

				vSettings.ValidationType = ValidationType.Schema;
				vSettings.ProhibitDtd = false;

				vSettings.Schemas = m_app.BulkSchemaSet;
                ModifyXsdSettings(ref vSettings);
                vSettings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
            }
            else if (inValidatationType == ValidationType.DTD)
            {
                vSettings.ValidationType = ValidationType.DTD;
                NewDtdValidationErrorList();
                vSettings.ValidationEventHandler += new ValidationEventHandler(ValidationDtdCallBack);
            }
            else
            {
                vSettings.ValidationType = ValidationType.None;
            }

            // Applied after the validation branches, so useDtd alone decides ProhibitDtd, even for
            // the schema branch, which also sets it.
            if (useDtd)
            {
                vSettings.ProhibitDtd = false;
            }
            else
            {
                vSettings.ProhibitDtd = true;
            }
			
            validationErrorCount = 0;
            return vSettings;
        }
        /// <summary>
        /// AllowXmlAttributes and identity-constraint processing are always enabled; schemaLocation
        /// hints, inline schemas and warnings follow the application's options.
        /// </summary>
        private void ModifyXsdSettings(ref XmlReaderSettings settings)
        {
            settings.ValidationFlags |= XmlSchemaValidationFlags.AllowXmlAttributes;
            if (m_app.XsdUseSchemaLocation)
            {
                settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
            }
            if (m_app.XsdUseInlineSchemas)
            {
                settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
            }
            if (m_app.XsdShowWarnings)
            {
                settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            }

            settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessIdentityConstraints;
        }

        /// <summary>
        /// Builds a resolver whose search order is the folder of currentPath followed by the
        /// configured locations; an empty path searches only the configured locations. For example,
        /// "C:\docs\a.xml" with locations [L1, L2] searches C:\docs, L1, L2. The DTD tables are
        /// passed by ref, so any replacement LoadLocationData makes becomes the handler's own
        /// table.
        /// </summary>
        private NetResolver SetupNewXmlResolver(string currentPath)
        {
            NetResolver netResolver = new NetResolver();
            
			if (currentPath != "")
			{
				List<string> pathList = new List<string>();
			
				pathList.AddRange(locationList);
				pathList.Insert(0, Path.GetDirectoryName(currentPath));

				netResolver.LoadLocationData(pathList, ref dtdList, ref cachedDtds, "", m_app.UseInMemoryDtds);
			}
			else
			{
				netResolver.LoadLocationData(locationList, ref dtdList, ref cachedDtds, "", m_app.UseInMemoryDtds);
			}
			
            netResolver.DtdFileLocation = this.dtdFilePath;
			
            return netResolver;
        }
        /// <summary>
        /// Static variant that uses the caller's lists as given and a fresh, empty DTD cache with
        /// in-memory DTDs off. Passing pubSysDict by ref here rebinds only the parameter, so the
        /// caller's variable is not replaced.
        /// </summary>
        public static NetResolver SetupNewXmlResolverStatic(List<string> inList, Dictionary<string, string> pubSysDict, string inDtdFileLocation)
        {
            NetResolver netResolver = new NetResolver();
            bool UseInMemoryDtds = false; ;
            Dictionary<string, byte[]> cachedDtds = new Dictionary<string, byte[]>();
            netResolver.LoadLocationData(inList, ref pubSysDict, ref cachedDtds, "", UseInMemoryDtds);
            netResolver.DtdFileLocation = inDtdFileLocation;
            return netResolver;
        }

        /// <summary>
        /// Each given folder is inserted at the front, so they end up in reverse order ahead of the
        /// configured locations: [P1, P2] with [L1] searches P2, P1, L1. An empty list searches
        /// only the configured locations.
        /// </summary>
        public NetResolver SetupNewXmlResolver(List<string> currentPath)
        {

            NetResolver netResolver = new NetResolver();
            
			if (currentPath.Count > 0)
			{
				List<string> pathList = new List<string>();
			
				pathList.AddRange(locationList);				
				foreach (string xV in currentPath)
				{
					pathList.Insert(0, xV);
				}

				netResolver.LoadLocationData(pathList, ref dtdList, ref cachedDtds, "", m_app.UseInMemoryDtds);
			}
			else
			{
				netResolver.LoadLocationData(locationList, ref dtdList, ref cachedDtds, "", m_app.UseInMemoryDtds);
			
			}
			
            netResolver.DtdFileLocation = this.dtdFilePath;
            return netResolver;
        }
        #endregion

        /// <summary>
        /// Parses a document held in a string with schema validation against the application's bulk
        /// schema set. XSD search locations come from the application, with currentPath, when
        /// given, searched first. Errors go through ValidationCallBack into xsdValidationErrors,
        /// which this method neither creates nor clears, so NewXsdValidationErrorList must run
        /// first.
        /// </summary>
        public System.Xml.XmlReader ValidatingXMLReader(string strRawTextXMLDoc, string currentPath, List<string[]> uriXsdList)
        {

            List<string> pathList = m_app.GetXsdLocationData();
            if (currentPath != "")
            {
                pathList.Insert(0, currentPath);
            }
            // Define NameTable and NamespaceManager for use by the XmlParserContext.
            System.Xml.NameTable nt = new System.Xml.NameTable();
            System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(nt);

            // Create the XmlParserContext.
            System.Xml.XmlParserContext context = new System.Xml.XmlParserContext(null, nsmgr, null, System.Xml.XmlSpace.None);

            // Create the reader.
            XmlReaderSettings xsd = new XmlReaderSettings();
            xsd.ConformanceLevel = ConformanceLevel.Document;

            xsd.ProhibitDtd = false;

            NetResolver netResolver = new NetResolver();
            netResolver.LoadLocationData(pathList, ref dtdList, ref cachedDtds, "", m_app.UseInMemoryDtds);
            netResolver.DtdFileLocation = this.dtdFilePath;

            xsd.XmlResolver = netResolver;
            xsd.ValidationType = ValidationType.Schema;

            ModifyXsdSettings(ref xsd);
            xsd.Schemas = m_app.BulkSchemaSet;
            xsd.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);

            System.Xml.XmlReader r = System.Xml.XmlReader.Create(new System.IO.StringReader(strRawTextXMLDoc), xsd, context);
            return r;
        }
        public Dictionary<int, string> XsdValidationMessages
        {
            get { return this.xsdValidationMessages; }
        }

        public List<ValidationEventArgs> XsdValidationErrors
        {
            get { return this.xsdValidationErrors; }
        }
        /// <summary>
        /// Creates both collections on first use and afterwards clears them in place, so a list
        /// obtained earlier through XsdValidationErrors shows the cleared contents.
        /// </summary>
        public void NewXsdValidationErrorList()
        {

            if (this.xsdValidationErrors == null)
            {
                this.xsdValidationErrors = new List<ValidationEventArgs>();
                this.xsdValidationMessages = new Dictionary<int, string>();
            }
            else
            {
                xsdValidationErrors.Clear();
                xsdValidationMessages.Clear();
            }
        }

        /// <summary>
        /// Records every XSD validation event except one: when the edited root is an XSD, the exact
        /// framework message about white space in an empty content model is dropped. The comparison
        /// is on the exact text, so a differently worded message is recorded.
        /// </summary>
        private void ValidationCallBack(object sender, ValidationEventArgs e)
        {
            bool useOutput = true;
            if (CheckEditRootIsXsd)
            {
                if (e.Exception.Message == "The element cannot contain white space. Content model is empty.")
                {
                    useOutput = false;
                }
            }
            if (useOutput)
            {
                xsdValidationErrors.Add(e);
            }
        }
        /// <summary>
        /// Appends every DTD event; NewDtdValidationErrorList must have created the list before any
        /// DTD-validating read.
        /// </summary>
        private void ValidationDtdCallBack(object sender, ValidationEventArgs e)
        {
            dtdValidationErrors.Add(e);
        }
        public List<ValidationEventArgs> DtdValidationErrors{
            get { return dtdValidationErrors; }
        }
		/// <summary>
		/// Creates the DTD error list on first use and clears it in place afterwards, so earlier
		/// references see the cleared list.
		/// </summary>
		public void NewDtdValidationErrorList(){

			if (dtdValidationErrors == null)
			{
				dtdValidationErrors = new List<ValidationEventArgs>();
			}
			else
			{
				dtdValidationErrors.Clear();
			}
		}
        /// <summary>
        /// Fills dtdList from the application's DTD reference text. With in-memory DTDs on, every
        /// file in appPath is also read into cachedDtds; a file that cannot be read, or whose key
        /// was already added, raises inside the inner try and is skipped. Any other failure is
        /// shown in a message box and leaves the tables as far as they got.
        /// </summary>
        private void LoadDtds(string appPath)
        {
            try
            {
                string dtdRawReferences = m_app.DtdReferences;
                bool useCachedDtds = m_app.UseInMemoryDtds;

                dtdList = new Dictionary<string, string>();
                cachedDtds = null;
                dtdList = ConvertStringToDictionary(appPath, dtdRawReferences, useCachedDtds, out cachedDtds);
                if (m_app.UseInMemoryDtds)
                {
                    string pathroo = appPath + "\\";
                    string[] fileList =  System.IO.Directory.GetFiles(pathroo);
    
                    foreach (string roo in fileList)
                    {
                        try
                        {
                            string justFile = System.IO.Path.GetFileName(roo);
                            if (System.IO.Path.GetExtension(roo).ToLower() != "dtd")
                            {
                                byte[] loadedCache = System.IO.File.ReadAllBytes(roo);
                                cachedDtds.Add(roo.ToLower(), loadedCache); 
                            }
                        }
                        catch { }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                string justFile = "notfound";
                try
                {

                    justFile = m_app.DtdReferences;
                }
                catch { }
                MessageBox.Show("Error in LoadDtds at: " + justFile + "msg: " + ex.Message);
            }
        }
        /// <summary>
        /// Parses "file | publicId" pairs separated by "|" and newlines. Odd tokens set the current
        /// file name, and each even token becomes a key mapped to it. For example, "a.dtd |
        /// idA\nb.dtd | idB" gives idA → a.dtd and idB → b.dtd. Tokens are trimmed, so a trailing
        /// carriage return is removed. A line missing its "|" shifts the pairing for every later
        /// line. With in-memory caching, each new pair's file is read from appPath into memDtds.
        /// </summary>
        public static Dictionary<string, string> ConvertStringToDictionary(string appPath, string data, bool cachedDtdsInMem, out Dictionary<string, byte[]> memDtds)
        {
			
            char[] delims = new char[] { '|', '\n' };
            string[] lines = data.Split(delims);
            int c = 0;
            string currentName = "";

            Dictionary<string, string> newList = new Dictionary<string, string>();
            memDtds = new Dictionary<string, byte[]>();

            foreach (string line in lines)
            {
                try
                {
                    // The counter is advanced before anything that can throw, so a failed file
                    // read does not upset the odd and even alternation.
                    c++;
                    string trimmedLine = line.Trim();

                    if ((c % 2) == 0)
                    {
                        // The first mapping for a public identifier wins; later duplicates are
                        // ignored.
                        if (!newList.ContainsKey(trimmedLine))
                        {
                            newList.Add(trimmedLine, currentName);
                            if (cachedDtdsInMem)
                            {
								string path = appPath + "\\" + Path.GetFileName(currentName);
								byte[] loadedCache = File.ReadAllBytes(path);

                                memDtds.Add (path.ToLower(), loadedCache);
                            } 
                        }
                    }
                    else
                    {
                        currentName = trimmedLine;
                    }
                }
                catch (Exception)
                {
                }
            }
            return newList;
        }

        private XmlReader CreateXmlReader(Stream sourceXml, XmlReaderSettings vSettings, string baseUri)
        {
            // baseUri lets relative DTD, entity and schema references in the stream resolve
            // against the source file's location.
            XmlReader xr = XmlReader.Create(sourceXml, vSettings, baseUri);
            return xr;
        }
        /// <summary>
        /// Runs the application's compiled transform from the reader into a new file at filePath,
        /// using the engine's own output settings, and returns a status string. The forms are
        /// "OK|path", optionally preceded by collected xsl:message output wrapped in msg-output,
        /// "Error: Validation on Tx|path" when validationErrorCount is non-zero, and "XSLT Error",
        /// "Tx XML Error" or "Tx Non-XML Error" messages ending in "|path". Writer failures return
        /// "Tx Write Error" messages, and a file-in-use error returns one without the path.
        /// </summary>
        private string Transform1(int realIndex, XmlReader transformReader, string filePath, XmlResolver xResolver)
        {
            string destinationPath = filePath;

            XmlWriterSettings xws;

            try
            {
                xws = m_app.TransformEngine.OutputSettings;

                using (XmlWriter XslTfmwriter = XmlWriter.Create(destinationPath, xws))
                {

                    XslCompiledTransform xTransformer = m_app.TransformEngine;
                    XsltArgumentList xslArgs = new XsltArgumentList();

                    // The message buffer is reset and filled under _sync. Monitor locks are
                    // reentrant, so the inner lock and MessageCallBack, which the transform raises
                    // on this same thread, do not block.
                    lock (_sync)
                    {
                        syncString.Message = "";
                        xslArgs.XsltMessageEncountered += new XsltMessageEncounteredEventHandler(MessageCallBack);
                        // Stylesheet parameters call-counter and coherent-report are passed in the
                        // empty namespace.
                        xslArgs.AddParam("call-counter", "", realIndex);
						xslArgs.AddParam("coherent-report", "", Form1.ExportPathLatest);
					

                        try
                        {
                            xTransformer.Transform(transformReader, xslArgs, XslTfmwriter, xResolver);
                            if (validationErrorCount == 0)
                            {
                                string messageOut;
                                lock (_sync)
                                {
                                    if (syncString.Message == "")
                                    {
                                        messageOut = "";

                                    }
                                    else
                                    {
                                        messageOut = "<msg-output>\r\n" + syncString.Message + "\r\n</msg-output>";
                                    }
                                    return messageOut + "OK|" + destinationPath;
                                }
                            }
                            else
                            {
                                return "Error: Validation on Tx|" + destinationPath;
                            }
                        }
                        catch (XsltException xsx)
                        {
                            string messageOut = "";
                            if (syncString.Message != "")
                            {
                                messageOut = "<msg-output>\r\n" + syncString.Message + "\r\n</msg-output>";
                            }
                            return messageOut + "XSLT Error: " + xsx.Message + "|" + destinationPath;
                        }
                        catch (XmlException xmx)
                        {
                            return "Tx XML Error: " + xmx.Message + "|" + destinationPath;
                        }
                        catch (Exception tx)
                        {
                            return "Tx Non-XML Error: " + tx.Message + "\r\n\r\nInner Exception: " + tx.InnerException + "|" + destinationPath;
                        }
                        finally
                        {
                            // The source reader is closed once the transform is finished, whatever
                            // the outcome.
                            if (transformReader != null)
                            {
                                transformReader.Close();
                            }
                        }
                    }
                }
            }
            catch (IOException izx)
            {
                if (izx.Message.EndsWith("being used by another process."))
                {
                    return "Tx Write Error: " + izx.Message;
                }
                return "Tx Write Error: " + izx.Message.ToString() + "|" + filePath;
            }
            catch (Exception zx)
            {
                return "Tx Write Error: " + zx.Message + "|" + filePath;
            }
        }
        /// <summary>
        /// Wraps each xsl:message text in a message element marked terminate="no" and appends it,
        /// followed by a line break, to the shared buffer under _sync.
        /// </summary>
        private void MessageCallBack(object sender, XsltMessageEncounteredEventArgs e)
        {
            string msg;
            lock (_sync)
            {
                msg = "<message terminate=\"no\">\r\n" + e.Message + "\r\n</message>\r\n";
                syncString.Message += msg;
            }
        }
        /// <summary>
        /// Turns an XPath result into display text and a type label. A node set is cloned, so the
        /// caller's iterator position is unchanged. The first node supplies the value, and the type
        /// reads "name as NodeType", followed by "{count}" when there are several nodes. For
        /// example, three item elements give "item as Element{3}". Unnamed nodes such as text show
        /// only the node type, and an empty set gives "empty". Other values use ToString with a
        /// type of "string", "boolean" or "number", or an empty type for anything else.
        /// </summary>
        public static void GetValandTypeFromValue1(object xVal, out string valValue, out string valType)
        {
            valValue = "";
            valType = "";
            bool valIterator = false;
            XPathNodeIterator nI = null;
            try
            {
                // A value that is not a node iterator throws InvalidCastException here, and the
                // catch leaves valIterator false.
                nI = (XPathNodeIterator)xVal;
                nI = nI.Clone();
                valIterator = true;
            }
            catch
            { }

            if (valIterator)
            {
                bool nV = nI.MoveNext();
                if (nV)
                {
                    XPathNavigator nn = nI.Current.Clone();
                    valType = nn.NodeType.ToString();
                    string name = nn.Name;

                    if (name != "")
                    {
                        valType = name + " as " + valType;

                        // Count is the total size of the node set, independent of the MoveNext
                        // already made.
                        if (nI.Count > 1)
                        {
                            valType = valType + "{" + nI.Count + "}";
                        }
                    }
                    valValue = nn.Value;
                }
                else
                {
                    valType = "empty";
                }
            }
            else
            {
                valValue = xVal.ToString();

                if (xVal.GetType() == typeof(string))
                {
                    valType = "string";
                }
                else if (xVal.GetType() == typeof(bool))
                {
                    valType = "boolean";
                }
                else if (xVal.GetType() == typeof(double))
                {
                    valType = "number";
                } 
            }
        }
        /// <summary>
        /// Builds a unique output path for a secondary result document and records it in
        /// addedFiles. Slashes in the key become "#" in the file name, while newName keeps
        /// backslashes. For example, base "out\r.xml" and key "sub/a.xml" give
        /// "out\r.xml.sub#a.xml" and "sub\a.xml". If that path is taken, a counter is inserted:
        /// "out\r.xml.1.sub#a.xml" and "1.sub\a.xml". An empty key becomes "no-name".
        /// </summary>
        private string getResultDocUniqueName(string basePath, string keyVal, List<string> addedFiles, out string newName)
        {
            newName = "";
			
            string retName = keyVal;

            if (retName == "")
            {
                retName = "no-name";
            }

            bool localName = false;
            
            if (retName.Contains("/") || retName.Contains("\\"))
            {
                localName = true;
                retName = retName.Replace('/', '\\');
            }
             
            newName = retName;
             
            retName = retName.Replace('\\', '#');
            
            string outputPath = basePath + "." + retName;
            
            int ctr = 0;
            while (addedFiles.Contains(outputPath))
            {
                ctr++;
                outputPath = basePath + "." + ctr + "." + retName;
            }

            if (ctr > 0)
            {
                newName = ctr + "." + newName;
            }

            addedFiles.Add(outputPath);
            
            return outputPath;
        }
        /// <summary>
        /// Expects a NetResolver; any other resolver type becomes null here.
        /// </summary>
        private void ClearXmlResolverLog(XmlResolver xr)
        {
            NetResolver nr = xr as NetResolver;
            nr.ClearErrorLog();
        }
        /// <summary>
        /// Returns the resolver's error log under an "XmlResolver Error:" heading, or "" when the
        /// log is empty.
        /// </summary>
        private string GetXmlResolverError(XmlResolver xr)
        {
            NetResolver nr = xr as NetResolver;
            string outReturn = "";

            outReturn = nr.ErrorLog;
            if (outReturn != "")
            {
                outReturn = "XmlResolver Error:\r\n" + outReturn + "\r\n";
            }
            return outReturn;
        }
        /// <summary>
        /// Empty when no shared resolver exists yet or it has no log.
        /// </summary>
        public string GetCurrentXmlResolverError()
        {
            string outReturn = "";
            if (nnr != null)
            {
                if (nnr.ErrorLog != null)
                {
                    outReturn = nnr.ErrorLog;
                }
            }
            return outReturn;
        }
        private string GetNewFileId()
        {
            string newGuid = System.Guid.NewGuid().ToString();
            return newGuid;
        }
        /// <summary>
        /// Splits "archive\/inner/path" at the "\/" marker. For example, "C:\a\b.zip\/dir/x.xml"
        /// gives "C:\a\b.zip" and "dir/x.xml". Without the marker IndexOf yields -1, Remove throws,
        /// and both outputs stay empty.
        /// </summary>
        private void GetZipPaths(string fullPath, out string zipFileName, out string innerPath)
        {
            zipFileName = "";
            innerPath = "";
			try{
				int indexOfBackSlashFwdSlash = fullPath.IndexOf("\\/") + 1;
				zipFileName = fullPath.Remove(indexOfBackSlashFwdSlash - 1);
				innerPath = fullPath.Substring(indexOfBackSlashFwdSlash + 1);
			}
			catch { }
        }
        /// <summary>
        /// Extracts one archive entry into a MemoryStream rewound to the start; ZipHandler splits
        /// fullPath into archive and entry. For HTTP and FTP addresses the archive is downloaded
        /// into memory first; otherwise it is read from disk. The caller owns the returned stream,
        /// and failures are rethrown.
        /// </summary>
        public Stream OpenCompFile(string fullPath, out string zipFileName, out string innerPath)
        {
            Stream stream = null;
            zipFileName = "";
            innerPath = "";
            try
            {
                if ((fullPath.StartsWith("http://") || (fullPath.StartsWith("ftp://"))))
                {
                    WebClient client = new WebClient();
                    string fileName = Path.GetFileName(fullPath);
                    byte[] bytes = null;
                    try
                    {
                        ZipHandler.GetZipFileDetails(fullPath, ref zipFileName, ref innerPath);
                        bytes = client.DownloadData(zipFileName);

                        using (ionic.utils.zip.ZipFile zip = ionic.utils.zip.ZipFile.Read(new MemoryStream(bytes)))
                        {
                            stream = new MemoryStream();
                            zip.Extract(innerPath, stream);
                            stream.Seek(0, SeekOrigin.Begin);
                        }
                    }
                    catch (Exception ecx)
                    {
                        throw ecx;
                    }
                }
                else
                {
                    ZipHandler.GetZipFileDetails(fullPath, ref zipFileName, ref innerPath);
                    try
                    {
                        using (ionic.utils.zip.ZipFile zip = ionic.utils.zip.ZipFile.Read(zipFileName))
                        {
                            stream = new MemoryStream();
                            zip.Extract(innerPath, stream);
                            stream.Seek(0, SeekOrigin.Begin);
                        }
                    }
                    catch (Exception ecx)
                    {
                        throw ecx;
                    }
                }   
            }
            catch (Exception ex)
            {
                throw ex;
            }
          
            return stream;
        }

        /// <summary>
        /// A local path containing the "\/" marker counts as inside an archive. For HTTP and FTP
        /// paths the result is true only when both the download and the archive open succeed, and
        /// false otherwise.
        /// </summary>
        private bool DoesPathContainZipFile(string fullPath)
        {
            int indexFromBackSlash = fullPath.IndexOf("\\/");
            int indexFromFrontSlash = fullPath.IndexOf("\\");
            bool isWebFile = (fullPath.StartsWith("ftp:") || fullPath.StartsWith("http:"));

            if (indexFromBackSlash > -1 && !isWebFile)
            {
                return true;
            }
            else
            {
                if (isWebFile)
                {
                    try
                    {
                        WebClient client = new WebClient();
                        string fileName = Path.GetFileName(fullPath);
                        byte[] bytes = null;
                        bytes = client.DownloadData(fullPath);
                        using (ionic.utils.zip.ZipFile zip = ionic.utils.zip.ZipFile.Read(fullPath))
                        {
                        }
                        return true;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    return false;
                }

                return false;
            }
        }
        /// <summary>
        /// Chooses between the archive and plain-file readers according to DoesPathContainZipFile.
        /// </summary>
        public string GetQuickStringFromFile(string path, Form1 parentForm, out Exception encodingException)
        {
            if (DoesPathContainZipFile(path))
            {
                return GetQuickStringFromZipFile(path, parentForm, out encodingException);
            }
            else
            {
                return GetQuickStringFromNonZipFile(path, parentForm, out encodingException);
            }
            
        }
        /// <summary>
        /// Reads the first node of the archive entry to learn its declared encoding, falling back
        /// to UTF-8 and reporting the exception through encException. The text is then read through
        /// GetStringFromFile, whose stream reader recognises the "\/" marker in path.
        /// </summary>
        public string GetQuickStringFromZipFile(string path, Form1 parentForm, out Exception encException)
        {
            encException = null;
            string zipFileName;
            string innerPath;
            Stream aStream = OpenCompFile(path, out zipFileName, out innerPath);
            
            Encoding enc;
            XmlTextReader reader;
            try
            {
                reader = new XmlTextReader(aStream);
                reader.ProhibitDtd = false;

                reader.Read();
                enc = reader.Encoding;
             }
            catch (Exception ex)
            {
                enc = Encoding.UTF8;
                encException = ex;
            }
			bool NoError = false;
			string strReturn = "";
            GetStringFromFile(path, ref enc, ref strReturn, ref NoError);
           
            return strReturn;
        }
        /// <summary>
        /// Detects the encoding with GetEncodingFromPath, which falls back to UTF-8, then reads the
        /// whole file as text.
        /// </summary>
        public string GetQuickStringFromNonZipFile(string path, Form1 parentForm, out Exception encException)
        {

            string strReturn = "";
            encException = null;
            Encoding enc;
			GetEncodingFromPath(path, parentForm, out enc);
            bool NoErrors = false;
            GetStringFromFile(path, ref enc, ref strReturn, ref NoErrors);
           
            return strReturn;
        }
        /// <summary>
        /// Opens the archive entry once to learn its encoding, then returns a fresh XmlTextReader
        /// over the decoded text, positioned before the first node. The new shared resolver, rooted
        /// at path, is attached to that reader, and path is kept as the source file path.
        /// </summary>
        public XmlTextReader GetQuickReaderFromZipFile(string path, Form1 parentForm)
        {
            string zipFileName;
            string innerPath;
            Stream aStream = OpenCompFile(path, out zipFileName, out innerPath);
            
            XmlTextReader reader = null;
            reader = new XmlTextReader(aStream);

            nnr = SetupNewXmlResolver(path);
            nnr.MainForm = parentForm;
            reader.XmlResolver = nnr;
            reader.ProhibitDtd = false;

            reader.Read();
            Encoding enc = reader.Encoding;
            if (enc == null)
            {
                enc = System.Text.Encoding.UTF8; //fall back
            }
		 
            reader = GetReaderWithNoCharRefs(path, enc);

            reader.XmlResolver = nnr;
            reader.ProhibitDtd = false;
            SourceXmlFilePath = path;
            return reader;
        }
        /// <summary>
        /// Schema-validating reader over in-memory text against the given schema set; building the
        /// settings clears the XSD error list, and path serves as the base URI.
        /// </summary>
        public System.Xml.XmlReader GetXsdValidatingReaderFromString(string path, Form1 parentForm, string contents, XmlSchemaSet schemaSet)
        {
            XmlReaderSettings xmlSettings = CreateXsdSchemaSetSettings(schemaSet, path);
            xmlSettings.IgnoreWhitespace = true;
            TextReader sr = new StringReader(contents); 
            XmlReader xr = XmlReader.Create(sr, xmlSettings, path);
            return xr;
            
        }
        /// <summary>
        /// Non-validating reader over in-memory text with DTDs allowed, using path as the base URI.
        /// </summary>
        public System.Xml.XmlReader GetPlainXmlReaderFromString(string path, string contents)
        {
            NetResolver nr;
            XmlReaderSettings xmlSettings = CreateValidationSettings(ValidationType.None, path, out nr, true);
            TextReader sr = new StringReader(contents);
            XmlReader xr = XmlReader.Create(sr, xmlSettings, path);
            return xr;
        }
        /// <summary>
        /// Replaces the shared resolver with one rooted at path and returns a legacy validating
        /// reader over contents, optionally validating against the DTD.
        /// </summary>
        public XmlReader GetQuickReaderFromString(string path, Form1 parentForm, string contents, bool doDtdValidation)
        {
            XmlValidatingReader reader = null;
            nnr = SetupNewXmlResolver(path);
            nnr.MainForm = parentForm;

            reader = GetXmlValidatingReader(path, contents, doDtdValidation, nnr);
            reader.XmlResolver = nnr;
            SourceXmlFilePath = path;
            return reader;
        }
        /// <summary>
        /// Reads only the first node to learn the declared encoding, downloading HTTP and FTP
        /// addresses into memory first. An exception is returned rather than thrown, and a missing
        /// encoding falls back to UTF-8. The shared resolver is replaced as a side effect.
        /// </summary>
        private Exception GetEncodingFromPath(string path, Form1 parentForm, out Encoding enc)
        {
            XmlTextReader reader = null;
            Exception xeLocal = null;
			enc = null;
            try
            {
                if (path.StartsWith("ftp:/") || path.StartsWith("http:/"))
                {
                    WebClient web = new WebClient();
                    byte[] bytes = web.DownloadData(path);
                    MemoryStream memstream = new MemoryStream(bytes);
                    reader = new XmlTextReader(memstream);                       
                }
                else
                {
                    reader = new XmlTextReader(path);
                }
                nnr = SetupNewXmlResolver(path);
                nnr.MainForm = parentForm;
                reader.XmlResolver = nnr;
                reader.ProhibitDtd = false;

                reader.Read();

                enc = reader.Encoding;
            }
            catch (Exception xe)
            {
                xeLocal = xe;
            }

            if (enc == null)
            {
                enc = System.Text.Encoding.UTF8; //fall back
            }
            if (reader != null)
            {
                reader.Close();
            }

            return xeLocal;
        }
   
        private XmlTextReader GetReaderWithNoCharRefs(string path, Encoding enc)
        {
           return GetReaderWithNoCharRefs(path, enc, false, "");
        }
		private XmlTextReader GetReaderWithNoCharRefs(string contents)
		{
			return GetReaderWithNoCharRefs("", null, true, contents);
		}
		/// <summary>
		/// With withContents false the file is read into test through GetStringFromFile. If both
		/// decoding attempts fail, the reader parses the file directly from path; otherwise it
		/// parses the text in test.
		/// </summary>
		private XmlTextReader GetReaderWithNoCharRefs(string path, Encoding enc, bool withContents, string test)
        {
            XmlTextReader stringReader = null;
            bool backupNeeded = false;
            if (!withContents)
            {
                GetStringFromFile(path, ref enc, ref test, ref backupNeeded);
            }

            if (backupNeeded)
            {
                stringReader = new System.Xml.XmlTextReader(path);
            }
            else
            {
                stringReader = new XmlTextReader(new StringReader(test));
            }
            return stringReader;
            
        }
        /// <summary>
        /// Wraps contents in a text reader that uses path as its base URI, so DTD and entity
        /// references resolve relative to it. ExpandCharEntities leaves general entities as
        /// EntityReference nodes, which HandleNode expands and records.
        /// </summary>
        private XmlValidatingReader GetXmlValidatingReader(string path, string content, bool forDtd, XmlResolver inResolver)
        {
            XmlValidatingReader validator = null;
            XmlTextReader initialReader = new XmlTextReader(path, new StringReader(content), new NameTable());
            initialReader.ProhibitDtd = false;
            initialReader.XmlResolver = inResolver;

            validator = new System.Xml.XmlValidatingReader(initialReader);
            if (forDtd)
            {
                this.NewDtdValidationErrorList();
                validator.ValidationType = ValidationType.DTD; 
                validator.ValidationEventHandler += new ValidationEventHandler(ValidationDtdCallBack);
                validator.EntityHandling = EntityHandling.ExpandCharEntities;
            }
            else
            { 
                validator.ValidationType = ValidationType.None;
            }
            return validator;
        }
        /// <summary>
        /// Reads the whole file with enc, letting a byte-order mark override it. If reading throws,
        /// it retries with code page 1252 (Windows Western European), stores that encoding in enc,
        /// and leaves failed set only if the retry also fails. An error opening the file is not
        /// caught here and reaches the caller.
        /// </summary>
        private void GetStringFromFile(string path, ref Encoding enc, ref string test, ref bool failed)
        {
            StreamReader s = GetStreamReader(path, "", enc, true);
            using (s)
            {
                try
                {
                    test = s.ReadToEnd();
                }
                catch
                {
                    failed = true;
                }
            }

            if (failed)
            {
                enc = Encoding.GetEncoding(1252);
                s = GetStreamReader(path, "", enc, true);
                using (s)
                {
                    try
                    {
                        test = s.ReadToEnd();
                        failed = false;
                    }
                    catch
                    {
                        failed = true;
                    }
                }
            }
        }

        string newDtdLine;
        /// <summary>
        /// Returns the most recent "file | publicId" line from handleMissingDtdException, preceded
        /// by a line break, ready to append to the DTD reference text.
        /// </summary>
        public string AppendedDtdLine()
        {
            return "\r\n" + newDtdLine;
        }
        /// <summary>
        /// Handles an XmlException whose message mentions "dtd". The public identifier is taken
        /// between the first pair of single quotes and the file name between the last pair; for
        /// example, "...'idA'...'C:\d\a.dtd'." gives idA and C:\d\a.dtd. A new identifier is added
        /// to dtdList, so resolvers built afterwards can find it, and the method returns true. A
        /// known identifier, or a message with fewer than two quotes, returns false.
        /// </summary>
        public bool handleMissingDtdException(XmlException xe)
        {
            bool isEx = xe.Message.ToLower().Contains("dtd");
            newDtdLine = "";

            if (!isEx)
            {
                return false;
            }

            try
            {
                int lastSingleQuote = xe.Message.LastIndexOf ("'");
                        
                int lastSepQuote = xe.Message.Remove(lastSingleQuote).LastIndexOf("'") + 1;
                        
                string fileName = xe.Message.Substring (lastSepQuote);
                        
                fileName = fileName.Remove (fileName.IndexOf('\'')); 

                string pubLocal = xe.Message.Substring (xe.Message.IndexOf ("'") + 1); 
                pubLocal = pubLocal.Remove (pubLocal.IndexOf('\''));
                
                if (dtdList.ContainsKey(pubLocal))
                {
                    isEx = false;
                }
                else
                {
                    dtdList.Add(pubLocal, fileName);
                    newDtdLine = fileName + " | " + pubLocal;
                }
            }
            catch  
            {
                isEx = false;
            }
            return isEx;
        }
        /// <summary>
        /// Opens text from HTTP or FTP addresses by downloading the bytes into memory, from an
        /// archive entry when the local path contains "\/", or from a plain file otherwise. For
        /// archive paths the compressedPath argument is replaced by the entry part of fileLocation.
        /// </summary>
        public StreamReader GetStreamReader(string fileLocation, string compressedPath, Encoding enc, bool autoDetectBom)
        {
            try
            {
                StreamReader d;
                if ((fileLocation.StartsWith("ftp:/") || (fileLocation.StartsWith("http:/"))))
                {

                    WebClient client = new WebClient();
                    byte[] bytes = client.DownloadData(fileLocation);
                    MemoryStream stream = new MemoryStream(bytes);
                
                    if (fileLocation.Contains("//"))
                    {
                        d = new StreamReader(stream, enc, autoDetectBom);
                    }
                    else
                    {
                        d = GetZipWebStreamReader(bytes, compressedPath, enc, autoDetectBom);
                    }
                }
                else
                {
                    if (!fileLocation.Contains("\\/"))
                    {
                        d = new StreamReader(fileLocation, enc, autoDetectBom);
                    }
                    else
                    {
                        GetZipPaths(fileLocation, out fileLocation, out compressedPath);

                        d = GetZipStreamReader(fileLocation, compressedPath, enc, autoDetectBom);
                    }
                }
                return d;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Extracts the entry fully into memory before the archive is disposed, so the returned
        /// reader does not depend on the archive. An empty entry returns null.
        /// </summary>
        private StreamReader GetZipStreamReader(string fileLocation, string unCompressedFilePath, Encoding enc, bool autoDetectBom)
        {
            StreamReader sr = null;
            try
            {
                using (ionic.utils.zip.ZipFile zip = ionic.utils.zip.ZipFile.Read(fileLocation))
                {
                    MemoryStream stream = new MemoryStream();
                    zip.Extract(unCompressedFilePath, stream);
                    stream.Seek(0, SeekOrigin.Begin);

                    if (stream.Length == 0)
                    {
                        return null;
                    }

                    sr = new StreamReader(stream, enc, autoDetectBom);
                
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return sr;
        }
        private StreamReader GetZipWebStreamReader(byte[] bytes, string unCompressedFilePath, Encoding enc, bool autoDetectBom)
        {
            return null;
        } 
#endregion
        /// <summary>
        /// Returns the encoding value from an XML declaration line, "UTF-8" when none is given, or
        /// "error" for a null line. Splitting on quotes makes even tokens the text between quoted
        /// values. For example, `&lt;?xml version="1.0" encoding="ISO-8859-1"?&gt;` splits into
        /// "&lt;?xml version=", "1.0", " encoding=", "ISO-8859-1", so token 2 matches and token 3
        /// is returned. Spaces around "=" prevent a match and leave the default.
        /// </summary>
        public string ExtractEncodingStringFromDeclaration(string strLine)
        {
            //<?xml version="1.0" encoding="UTF-8"?>
            string encString = "UTF-8";
            if (strLine == null)
            {
                encString = "error";
                return encString;
            }
            char[] delims = new char[] { '"', '\'' };
            // Only text before "?>" is examined, so attributes of later markup on the same line
            // are not mistaken for the declaration's.
            string[] workingArray = strLine.Split(new string[] { "?>" }, StringSplitOptions.None)[0].Split(delims);
            for (int i = 2; i + 1 < workingArray.Length; i += 2)
            {

                try 
                {
                    if (workingArray[i].ToLower().EndsWith(" encoding="))
                    {
                        encString = workingArray[i + 1].ToString(); ;
                    }
                }
                catch { }
            }
            return encString;
        }
    }
}//end namespace
