/*
 * Collects the namespace declarations met while reading a document, and offers schema-driven
 * lookups of what may come next at a position. Instance state is a one-table DataSet with a row
 * per declaration, a prefix-to-URI map holding each prefix's first declaration, and a
 * URI-to-PrefixAndId map with a URI list in first-seen order. InitNamespaceUriList must run before
 * HandleXmlnsAttribute or AddNamespace, because it creates the URI collections and stores the
 * editor they use. The static methods replay an element path through an XmlSchemaValidator,
 * sharing one static error flag with the validation handler.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Data;

namespace XmlTester
{
    public class XmlNamespaces
    {
        /// <summary>
        /// Fixed W3C namespace URIs; xmlSchemaNamespace is the one GetSchemaAnnotation checks
        /// before adding the "xs:" prefix.
        /// </summary>
        public const string xsiNamespace = @"http://www.w3.org/2001/XMLSchema-instance";
        public const string xmlSchemaNamespace = @"http://www.w3.org/2001/XMLSchema";
        /// <summary>
        /// The namespace bound to the reserved xml prefix.
        /// </summary>
        public const string xmlNmNamespace = @"http://www.w3.org/XML/1998/namespace";

        DataSet dsNamespace;

        /// <summary>
        /// Set by InitNamespaceUriList: true when no prefixes were recorded before the reset.
        /// </summary>
        bool isNew = true;
        /// <summary>
        /// Incremented for each default "xmlns" declaration handled.
        /// </summary>
        int defaultNamespaceCount;

        string preName;
        DataTable dtNamespace = null;
        /// <summary>
        /// URIs in first-seen order; a URI's index here equals its PrefixAndId.Id.
        /// </summary>
        List<string> uriLookupList;

        /// <summary>
        /// Keyed by URI; holds the prefix and id from that URI's first declaration.
        /// </summary>
        Dictionary<string, PrefixAndId> namespaceUris;

        public DataSet NamespaceDataSet { get { return dsNamespace;}}
        public List<string> UriLookupList { get { return uriLookupList; } set{ uriLookupList = value; }}
        public Dictionary<string, PrefixAndId> NamespaceUris { get { return namespaceUris; } set { namespaceUris = value; } }

        /// <summary>
        /// When non-empty, InsertUndeclaredRootNamespace adds it as a declaration row.
        /// </summary>
        string externalRootNamespace = "";

        /// <summary>
        /// Maps each prefix to the URI of its first declaration; the empty string is the key for
        /// the default namespace.
        /// </summary>
        Dictionary<string, string> xmlnsPrefixes = new Dictionary<string,string>(10);

        XmlEditor xmlEditor;

        public XmlNamespaces()
        {
            InitialiseNamespaceDataTable();
        }
        /// <summary>
        /// Removes the rows but keeps the seven columns; any exception is ignored.
        /// </summary>
        public void ClearDataTable()
        {
            try { dtNamespace.Clear(); }            
            catch { }
        }
        /// <summary>
        /// Starts the per-document state: new URI collections, a stored editor and a cleared prefix
        /// map. The namespace table is emptied separately, by ClearDataTable.
        /// </summary>
        public void InitNamespaceUriList(XmlEditor inEditor)
        {
            xmlEditor = inEditor;
            namespaceUris = new Dictionary<string, PrefixAndId>();
            uriLookupList = new List<string>();

            isNew = (xmlnsPrefixes.Count == 0);

            xmlnsPrefixes.Clear();

        }
        /// <summary>
        /// Writes the name of each global element to the debug output. Elements is only filled once
        /// the schema has been compiled, and each value is cast to XmlSchemaElement.
        /// </summary>
        public static void ResolveXsdSchemaOrig(XmlSchema inXsd) {
            
            XmlSchemaType st;
            foreach (XmlSchemaObject tom in inXsd.Elements.Values)
            {
                System.Diagnostics.Debug.Print("Element Name: {0}", ((XmlSchemaElement)tom).Name);
                st = ((XmlSchemaElement)tom).SchemaType;
            }

        }
        /// <summary>
        /// Replays nameUriList (triples of local name, namespace URI and a marker) through a fresh
        /// validator. It then validates the attributes already present in attNameUriList on the
        /// last element and returns the attributes still allowed. An empty result after a reported
        /// validation error sets expectedType to unresolvedAttribute; any exception returns the
        /// empty array.
        /// </summary>
        public static XmlSchemaAttribute[] XsdExpectedAttributes(XmlSchemaSet schemaSet, List<string[]> nameUriList, List<string[]> attNameUriList, out XmlEditor.expectedListType expectedType)
        {
            
            XmlSchemaAttribute[] attExpectedList = new XmlSchemaAttribute[0];
            expectedType = XmlEditor.expectedListType.attribute;
            
            try {
                NameTable nt = new NameTable();
                XmlNamespaceManager nsm = new XmlNamespaceManager(nt);

                XmlSchemaValidator validator = new XmlSchemaValidator(nt, schemaSet, nsm, XmlSchemaValidationFlags.None);
                validator.ValidationEventHandler += new ValidationEventHandler(validator_ValidationEventHandler);
                validator.Initialize();

                int n = 0;
                XmlSchemaInfo info = null;
                foreach (string[] nUri in nameUriList)
                {
                    n++;

                    validator.ValidateElement(nUri[0], nUri[1], info);
                    // A null marker closes the element, so the next entry is its sibling;
                    // otherwise every entry but the last enters content, making the next entry its
                    // child. Example: for [root, item], both marked, root enters content, and item
                    // is validated as its child and stays at the attribute stage.
                    if (nUri[2] == null)
                    {
                        validator.SkipToEndElement(null);
                    }
                    else
                    {
                        if (n < nameUriList.Count)
                        {
                            validator.ValidateEndOfAttributes(null);
                        }
                    }
                }
                // Each present attribute is validated with an empty value, which removes it from
                // the expected set.
                foreach (string[] auUri in attNameUriList)
                {
                    validator.ValidateAttribute(auUri[0], auUri[1], "", null);
                }

                attExpectedList = validator.GetExpectedAttributes();
                if (attExpectedList.Length == 0 && validationErrorFound)
                {
                    expectedType = XmlEditor.expectedListType.unresolvedAttribute;
                }

            }
            
            catch { }

            return attExpectedList;
        }

        /// <summary>
        /// Adds xse when qName is null or equals xse's qualified name; returns true only on a
        /// match, so a null qName adds the element without reporting a match.
        /// </summary>
        private static bool elementNamesAdd(List<XmlSchemaObject> xsoList, XmlSchemaElement xse, XmlQualifiedName qName)
        {
            if (qName == null) { xsoList.Add(xse); return false; }
            if (xse.QualifiedName == qName) { xsoList.Add(xse); return true; }

            return false;
        }
        /// <summary>
        /// Replays elementPath (triples of local name, namespace URI and marker) through a fresh
        /// validator and returns the declarations allowed at the end of the path. expectedType
        /// selects the mode on entry and reports on return: unresolvedElement if the path does not
        /// resolve, elementValue when the last element takes text, and otherwise unchanged. An
        /// empty path returns an empty list at once; any exception returns whatever was gathered so
        /// far.
        /// </summary>
        public static List<XmlSchemaObject> XsdExpectedElements
                (XmlSchemaSet schemaSet
                , List<string[]> elementPath
                , int siblingPosition
                , Dictionary<XmlQualifiedName
                , List<XmlSchemaElement>> subGroupList
                , ref XmlEditor.expectedListType expectedType
                , out bool literalResultElementWanted)
        {
            List<XmlSchemaObject> elementExpectedList = new List<XmlSchemaObject>();
            
            literalResultElementWanted = false;
            
            if (elementPath.Count == 0)
            {
                return elementExpectedList;
            }
            
            try
            {
                System.Xml.Schema.XmlSchemaInfo info;
                string[] aTriple;
                XmlQualifiedName attQName = null;
                if (expectedType == XmlEditor.expectedListType.attributeValue)
                {
                    
                    // In attributeValue mode the last triple names the attribute. It is removed
                    // from the caller's own elementPath list, which stays shorter after the call.
                    aTriple = elementPath[elementPath.Count - 1];

                    elementPath.RemoveAt(elementPath.Count - 1);
                    attQName = new XmlQualifiedName(aTriple[0], aTriple[1]);
                }

                NameTable nt = new NameTable();
                XmlNamespaceManager nsm = new XmlNamespaceManager(nt);

                XmlSchemaValidator validator = new XmlSchemaValidator(nt, schemaSet, nsm, XmlSchemaValidationFlags.None);
                validator.ValidationEventHandler += new ValidationEventHandler(validator_ValidationEventHandler);
                validator.Initialize();

                string xslUri = Form1.xsltNamespace;
                // The XSLT context is decided by the first element's namespace alone. If the path
                // held only the attribute triple, it is now empty, so this index throws and the
                // catch returns the empty list.
                bool inXslContext = (elementPath[0][1] == xslUri);

                // Reset here so that only errors from this walk count.
                validationErrorFound = false;
                info = new XmlSchemaInfo();
                int pathIndex = -1;
                foreach (string[] elemTriple in elementPath)
                {
                    validator.ValidateElement(elemTriple[0], elemTriple[1], info);

                    // The walk stops at the first element that raises an error or has no
                    // declaration; info then describes that element.
                    if (validationErrorFound) {
                        break;
                    }
                    if (info.SchemaElement == null) {
                        break;
                    }

                    pathIndex++;
                    
                    // the present element stays open when its attribute value is wanted
                    if (pathIndex + 1 < elementPath.Count || expectedType != XmlEditor.expectedListType.attributeValue)
                    {
                        // && binds before ||. The element is closed, as a finished sibling, when
                        // its marker is null, or from siblingPosition on when siblingPosition is
                        // not -1; otherwise its content is entered. Example: for path [a, b, c]
                        // with siblingPosition 2, a and b are entered and c is closed, so the
                        // expected particles are those that may follow c inside b. With
                        // siblingPosition -1 and every marker set, they are c's children.
                        if (pathIndex >= siblingPosition && siblingPosition > -1 || elemTriple[2] == null) {
                            validator.SkipToEndElement(null);
                        } else {
                            validator.ValidateEndOfAttributes(null);
                        }
                    }
                    // Clearing the flag here means errors raised while closing or entering an
                    // element never stop the walk; only ValidateElement errors do.
                    validationErrorFound = false;

                }

                if (info.SchemaElement == null)
                {
                    expectedType = XmlEditor.expectedListType.unresolvedElement;
                    return elementExpectedList;
                }

                // The last element was left at its attribute stage, so validating the attribute
                // against it yields the attribute's declaration, which is returned alone for value
                // lookup. An undeclared attribute gives an empty list.
                if (expectedType == XmlEditor.expectedListType.attributeValue)
                {
                    XmlSchemaInfo infoAtt = new XmlSchemaInfo();
                    validator.ValidateAttribute(attQName.Name, attQName.Namespace, "", infoAtt);

                    if (infoAtt.SchemaAttribute != null)
                    {
                        elementExpectedList.Add(infoAtt.SchemaAttribute);
                    }
                    return elementExpectedList;
                }

                bool doAdvance = false;

                XmlSchemaParticle[] schParticles = validator.GetExpectedParticles();

                // Nothing may follow. A last element with a null marker gives an empty list, while
                // an element of simple type or text-only complex content is returned itself, with
                // expectedType set to elementValue. Any other content type gives an empty list.
                if (schParticles.Length == 0)
                {
                    doAdvance = true;
                    if (elementPath[elementPath.Count-1][2] == null) {
                        doAdvance = true;
                    } else if (info.SchemaType is XmlSchemaSimpleType) {
                        doAdvance = false;
                    } else {
                        XmlSchemaComplexType ct = info.SchemaType as XmlSchemaComplexType;
                        XmlSchemaContentType cType = ct.ContentType; 

                        if (cType == XmlSchemaContentType.TextOnly) {
                            doAdvance = false;
                        }
                    }
                    
                    if (doAdvance == false)
                    {
                        expectedType = XmlEditor.expectedListType.elementValue;
                        
                        if (info.SchemaElement != null)
                        {
                            elementExpectedList.Add(info.SchemaElement);
                        }
                    }
                    return elementExpectedList;
                }

                // perform element substitution
                foreach (XmlSchemaObject schPart in schParticles)
                {
                    if (schPart is XmlSchemaElement)
                    {
                        
                        XmlSchemaElement xse = (XmlSchemaElement)schPart;
                        // A substitution group head is not added itself; only the members listed
                        // for it in subGroupList are.
                        if (subGroupList.ContainsKey(xse.QualifiedName))
                        {
                            List<XmlSchemaElement> gList = subGroupList[xse.QualifiedName];
                            foreach (XmlSchemaElement xse2 in gList)
                            {
                                elementExpectedList.Add(xse2);
                            }
                        }
                        else if (inXslContext)
                        {
                            // In the XSLT namespace, a particle named literal-result-element is
                            // left out of the list and sets literalResultElementWanted instead;
                            // the match is on the local name only.
                            if (xse.QualifiedName.Name == "literal-result-element")
                            {
                                literalResultElementWanted = true;
                            }
                            else
                            {
                                elementExpectedList.Add(xse);
                            }
                        }
                        else
                        {
                            elementExpectedList.Add(xse);
                        }
                    }
                    else if (schPart is XmlSchemaAny)
                    {
                        // A wildcard adds every global element of each schema whose target
                        // namespace equals the wildcard's Namespace text, compared as plain
                        // strings.
                        XmlSchemaAny xsa = (XmlSchemaAny)schPart;
                        foreach (XmlSchema xs in schemaSet.Schemas())
                        {
                            if (xs.TargetNamespace == xsa.Namespace)
                            {
                                foreach (XmlSchemaObject xso3 in xs.Elements.Values)
                                {
                                    elementExpectedList.Add(xso3);
                                }
                            }
                        }
                    }
                }

            }
            
            catch { }
            
            return elementExpectedList;
        }
        /// <summary>
        /// Shared by both static lookups; the handler only ever sets it, and XsdExpectedElements
        /// resets it.
        /// </summary>
        static bool validationErrorFound = false;
        static void validator_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            validationErrorFound = true;
        }

        /// <summary>
        /// Column order matters: the Rows.Add calls in this class pass values by position as
        /// incontext, prefix, namespace, essential, startpos, length and id.
        /// </summary>
        private void InitialiseNamespaceDataTable()
        {
            dsNamespace = new DataSet();
            dtNamespace = dsNamespace.Tables.Add("namespace");


            DataColumn dc = dtNamespace.Columns.Add();

            dc.ColumnName = "incontext";
            dc.DataType = typeof(bool);
            dc.Caption = "Set";

            dc = dtNamespace.Columns.Add();
            dc.ColumnName = "prefix";
            dc.Caption = "Pre";
            dc.DataType = typeof(string);

            dc = dtNamespace.Columns.Add();
            dc.ColumnName = "namespace";
            dc.Caption = "Namespace URI";
            dc.DataType = typeof(string);

            dc = dtNamespace.Columns.Add();
            dc.ColumnName = "essential";
            dc.Caption = "";
            dc.DataType = typeof(bool);

            dc = dtNamespace.Columns.Add();
            dc.ColumnName = "startpos";
            dc.Caption = "";
            dc.DataType = typeof(int);

            dc = dtNamespace.Columns.Add();
            dc.ColumnName = "length";
            dc.Caption = "";
            dc.DataType = typeof(int);

            dc = dtNamespace.Columns.Add();
            dc.ColumnName = "id";
            dc.Caption = "";
            dc.DataType = typeof(int);
        }

        public string ExternalRootNamespace { set { externalRootNamespace = value; } }
        public Dictionary<string, string> XmlnsPrefixes { get { return xmlnsPrefixes; } }

        /// <summary>
        /// When that prefix has no mapping yet, adds a row for externalRootNamespace under
        /// strPrefix and records the prefix. The row is marked in context and not essential, with
        /// -1 positions and id 0.
        /// </summary>
        private void InsertUndeclaredRootNamespace(string strPrefix)
        {
            if (externalRootNamespace != "")
            {
                string strPre = "";
                if (strPrefix != "")
                {
                    strPre = strPrefix;
                }
                if (!xmlnsPrefixes.ContainsKey(strPre))
                {
                    dtNamespace.Rows.Add(true, strPre, externalRootNamespace, false, -1, -1, 0);
                    xmlnsPrefixes.Add(strPre, externalRootNamespace);
                }
            }
        }

        /// <summary>
        /// Requires InitNamespaceUriList first. The id is the URI count before insertion, so URIs
        /// get 0, 1, 2 and so on in first-seen order, and a repeated URI keeps its first entry.
        /// Every call adds a table row, but incontext is true only for the first declaration of a
        /// prefix; later declarations with the same prefix leave the prefix map unchanged.
        /// </summary>
        public void AddNamespace(string strPrefix, string uriVal, int elementIndex, int linePos)
        {
            int newId = namespaceUris.Count;
            if (!namespaceUris.ContainsKey(uriVal))
            {
                namespaceUris.Add(uriVal, new PrefixAndId(strPrefix, newId));
                uriLookupList.Add(uriVal);
                // When a new URI is found in the editor's DataGridNamespaces, the mapped prefix
                // replaces strPrefix for the prefix map and the row. The PrefixAndId already
                // stored keeps the declared prefix.
                if (xmlEditor.SFlex.DataGridNamespaces.ContainsKey(uriVal))
                {
                    strPrefix = (string)xmlEditor.SFlex.DataGridNamespaces[uriVal];
                }
            }

            bool inContext = !xmlnsPrefixes.ContainsKey(strPrefix);
            if (inContext) xmlnsPrefixes.Add(strPrefix, uriVal);
            // elementIndex goes into the startpos column and linePos into length; essential is
            // false and id is 0.
            dtNamespace.Rows.Add(inContext, strPrefix, uriVal, false, elementIndex, linePos, 0);

        }

        /// <summary>
        /// Acts only on "xmlns" and "xmlns:p" attributes at the reader's current position; all
        /// other attributes are ignored.
        /// </summary>
        public void HandleXmlnsAttribute(XmlReader inReader, int elementIndex)
        {
            string xName = inReader.Name;
            if (xName.StartsWith("xmlns:") || xName == "xmlns")
            {
                string strPrefix;
                // A length of 5 can only be plain "xmlns", the default namespace, which is
                // recorded under the empty prefix; "xmlns:p" yields "p" from index 6.
                if (xName.Length == 5)
                {
                    strPrefix = "";
                    defaultNamespaceCount++;
                }
                else
                {
                    strPrefix = xName.Substring(6, xName.Length - 6);
                }

                // -1 is passed as the line position.
                AddNamespace(strPrefix, inReader.Value, elementIndex, (int)-1);
                
            }
        }
        /// <summary>
        /// Formats the type of the reader's current element from its post-validation schema info.
        /// Example: a named type PriceType derived from decimal gives "PriceType : xs:decimal", an
        /// anonymous type gives "xs:decimal", and a type with the same name as its base gives the
        /// name alone. Without schema info it returns an empty string.
        /// </summary>
        public static string GetSchemaAnnotation(XmlReader xReader)
        {
            string lName = "";
            string uri = "";
            string preN = "";
            string baseType = "";

            if (xReader.SchemaInfo != null)
            {
                // An exception partway keeps whatever was already set. For example, a type with no
                // base yields the bare type name without the "xs:" prefix, because preN is set
                // last.
                try
                {
                    lName = xReader.SchemaInfo.SchemaElement.ElementSchemaType.QualifiedName.Name;
                    uri = xReader.SchemaInfo.SchemaElement.ElementSchemaType.QualifiedName.Namespace;



                    baseType = xReader.SchemaInfo.SchemaElement.ElementSchemaType.BaseXmlSchemaType.QualifiedName.Name;
                    if (lName == baseType)
                    {
                        baseType = "";
                    }
                    else if (lName != "")
                    {
                        // The base type is shown with "xs:" whatever its namespace.
                        baseType = " : xs:" + baseType;
                    }
                    else
                    {
                        baseType = "xs:" + baseType;
                    }

                    if (uri == xmlSchemaNamespace)
                    {
                        preN = "xs:";
                    }
                }
                catch { }
            }

            return preN + lName + baseType;
        }
        /// <summary>
        /// Id is the order of the URI's first appearance and its index in UriLookupList as filled
        /// by AddNamespace; Prefix is the prefix from that first declaration.
        /// </summary>
        public class PrefixAndId
        {
            public int Id;
            public string Prefix;
            public PrefixAndId(string prefix, int id)
            {
                Id = id;
                Prefix = prefix;
            }

        }
    }
}
