/*
 * Keeps the rich-text XML editor in step with its schemas and its element tree. It restores
 * snapshots for undo and redo, works out which IntelliSense list fits the caret, expands tree
 * nodes along a path of child positions, maps main-node and element indexes to cached nodes, and
 * validates the text against a DTD and then an XSD, filling the shared error table.
 * UpdateExpectedElements keeps the previous element path, list type, attribute list and attribute
 * name in fields, so it can tell its caller when nothing has changed. CheckEditedXml runs the
 * DTD-level parse first and calls CheckValidationErrors(true). Only if that leaves
 * currentXmlParseError null does it run the XSD reader and call CheckValidationErrors(false).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using FlexPath;
using XmlAttItem = FlexPath.AttributeProperties.XmlAttItem;
using System.Xml;
using System.Xml.Schema;

using XmlTester;

namespace XmlTester
{
    public partial class XmlEditor
    {

        /// <summary>
        /// Restores the RTF held in ct. Before replacing the text, it pushes the current RTF onto
        /// otherStack as a refresh entry, so the opposite command can bring it back. It then
        /// reapplies the caret and scroll position, recolors the text, redraws the tree and marks
        /// the file as edited.
        /// </summary>
        private void UndoXmlRefresh(ChangedText ct, Stack<ChangedText> otherStack)
        {
            // Add the undone change to other stack, usually the undo stack
            // It will be identical to the 'ct' text parameter

            xmlColorer.DisableUpdaterTimer();
            // Assigning Rtf replaces the whole content, so the caret and scroll position are read
            // first and put back after the new text is in.
            int currentPos = richTextBox1.SelectionStart;
            Point pt = RtbCalls.GetScrollPosition(richTextBox1);
            // Paired with unFreezeControl further down; the form is repainted with Refresh only
            // after it has been unfrozen.
            SlimFlex.freezeControl(xForm);

            // Clear yelow highlighting as this may have now changed after refresh
            sFlex.ClearYellowHighlighting();

            // The snapshot must be taken before Rtf is overwritten; taken later, it would hold the
            // restored text instead of the text being undone.
            ChangedText ctmp = new ChangedText(0, richTextBox1.Rtf, ChangedText.Action.refresh);
            otherStack.Push(ctmp);

            // Highlight bounds come from the stored change's own start positions, so the clear
            // that follows acts on the region that change covered.
            sFlex.SetHighlightValues(ct.Start, ct.ChangeStart);
            sFlex.ClearYellowHighlighting();
            
            // Undo the text
            richTextBox1.Rtf = ct.Text;
            // Only a positive caret position is reapplied; at 0 the caret stays wherever the Rtf
            // assignment left it.
            if (currentPos > 0)
            {
                richTextBox1.SelectionStart = currentPos;
            }
            // Scroll is restored by reference through RtbCalls, using the point saved before the
            // text changed.
            RtbCalls.SetScrollPosition(richTextBox1, ref pt);
            SlimFlex.unFreezeControl(xForm);
            xForm.Refresh();

            // Don't add to undo/redo stack here - we're either running undo or redo command
            xmlColorer.Colorize(richTextBox1, "", false, false, -1, -1, -1);
            // The tree is redrawn after Colorize, so it is built from the text that has just been
            // restored.
            xmlColorer.ShowTree(xForm.ElementTree, 2);

            // A restored snapshot counts as an edit: the file is flagged dirty and unsaved, and
            // XmlIsRefreshed is cleared.
            frmMainLocal.IndicateXmlFileDirty(this);
            SetXmlIsSaved(false);
            XmlIsRefreshed = false;
        }

        /// <summary>
        /// Exposes sFlex's handler; CheckValidationErrors and AddXsdCompileErrors write their error
        /// rows through its XmlErrorTable.
        /// </summary>
        public ExpressionHandler ExprHandler
        {
            get { return sFlex.ExprHandler; }
        }

        /// <summary>
        /// Write-only; the value is stored in newXmlText for other members of the class.
        /// </summary>
        public string NewXmlText
        {
            set { newXmlText = value; }
        }
        /// <summary>
        /// Filled by TestNodes with one annotation string per element read from the first base URI.
        /// </summary>
        public List<string> ElementAnnotations
        {
            get { return elementAnnotations; }
        }

        #region 'update expected element/attribute list' methods

        // This runs on main GUI thread
        public List<XmlSchemaObject> UpdateExpectedElements(out expectedListType expectedType,
                                                            out expectedListType xsltExpectedType,
                                                            out string elementUri,
                                                            out string elementPrefix,
                                                            out bool hasChanged)
        {
            // Works out the list kind from where currentSelectionStart sits inside the selected
            // holding element, then compares the resulting schema path with the cached one. A null
            // return with hasChanged false tells the caller to keep its current list; a null
            // return with hasChanged true means no list. Any exception is swallowed, and whatever
            // xsos holds at that point is returned.
            List<XmlSchemaObject> xsos = null;
            expectedType = expectedListType.none;
            xsltExpectedType = expectedListType.none;
            List<string[]> elementPath;
            bool showElementList = false;
            elementUri = "";
            elementPrefix = "";
            hasChanged = true; // true: refresh list; false: don't refresh

            try
            {
                // With an unclosed start tag, the caret only has to be past the name and one more
                // character. Example: Start 10 and NameLength 3 give 14, so caret 15 or more shows
                // attributes.
                if (selectedHoldingElement.ErrorType == AllNodes.NodeErrorType.StartTagOpen)
                {
                    showElementList = currentSelectionStart > selectedHoldingElement.Start + selectedHoldingElement.NameLength + 1;
                }
                else
                {
                    // With a closed start tag, the caret must also lie before StartTagEnd; a caret
                    // in the name, the content or the end tag falls through to the element list.
                    showElementList = currentSelectionStart < selectedHoldingElement.StartTagEnd &&
                        currentSelectionStart > selectedHoldingElement.Start + selectedHoldingElement.NameLength + 1;
                }

                if (showElementList)
                {
                    // Inside the start tag with no attribute selected, the list offers attribute
                    // names.
                    if (selectedAttribute == null)
                    {
                        expectedType = expectedListType.attribute;
                    }
                    else
                    {
                        // EndPosition is relative to the node, hence the added selectedNode.Start;
                        // a caret exactly at the attribute's end gets no list.
                        if (currentSelectionStart == selectedAttribute.EndPosition + selectedNode.Start)
                        {
                            expectedType = expectedListType.none;
                        }
                        else if (currentSelectionStart > selectedAttribute.StartValuePosition)
                        {
                            // Values of attributes whose names begin with "@xmlns" get the
                            // namespace URI list. This returns at once, skipping the path compare,
                            // but still records the type so the next call sees the switch.
                            if(selectedAttribute.Name.StartsWith("@xmlns"))
                            {
                                expectedType = expectedListType.namespaceUri;

                                GetExpectedNamespaces(expectedType, ref xsos);
                                prevExpectedType = expectedType;
                                return xsos;
                            }

                            // Any other attribute value is resolved later through the schema path,
                            // with the attribute name appended.
                            expectedType = expectedListType.attributeValue;
                        }
                        else
                        {
                            // A caret still within the attribute's name gets attribute names;
                            // between the name and the value start (for example on '=') it gets no
                            // list.
                            if (currentSelectionStart < selectedNode.Start + selectedAttribute.StartPosition + selectedAttribute.Name.Length)
                            {
                                expectedType = expectedListType.attribute;
                            }
                            else
                            {
                                expectedType = expectedListType.none;
                            }
                        }
                    }
                }
                else
                {
                    // Outside the attribute area of the start tag, child elements are expected.
                    expectedType = expectedListType.element;
                }

                // Clearing prevElementPath here means the next call that does need a list cannot
                // match a stale path and must recompute.
                if (expectedType == expectedListType.none)
                {
                    prevElementPath = null;
                    prevExpectedType = expectedType;
                    return null;
                }

                // Copied before the element branch can rewrite expectedType through its ref
                // argument; the xslt lookup uses this copy as its own ref value.
                xsltExpectedType = expectedType;

                Dictionary<XmlQualifiedName, List<XmlSchemaElement>> substitutionGroups;
                List<XmlSchemaObject> allElements;
                Dictionary<string, int> allElementPointers;

                // The schema set and its lookup tables are fetched on every call; the element
                // list, element pointers and attribute list are also kept on the instance for use
                // by other members.
                XmlSchemaSet xss = GetXmlSchemaSetFromMainForm(out substitutionGroups, out allElements, out allElementPointers, out AllAttributesLocal);
                allElementPointersLocal = allElementPointers;
                AllElementsLocal = allElements;

                // Without a schema set there is nothing to offer, and hasChanged stays true.
                if (xss == null)
                {
                    return null;
                }

                int sIndex = selectedHoldingElement.SelfIndex;
                int selectionStart1 = richTextBox1.SelectionStart;
                bool selectionChanged = false;
                // cachedAllNodes1 is the colorer's cached record of the holding element, looked up
                // by its SelfIndex.
                AllNodes cachedAllNodes1 = xmlColorer.ListAllNodes[sIndex];

                // Matches an element list for an element in error, or a caret within a non-root
                // start tag name. That runs from just after '<' to one character past the name:
                // Start 20 with NameLength 4 matches carets 21 to 25.
                if ((expectedType == expectedListType.element && selectedHoldingElement.Error) ||
                    (selectionStart1 > cachedAllNodes1.Start && selectionStart1 <= cachedAllNodes1.Start + cachedAllNodes1.NameLength + 1 && cachedAllNodes1.ParentIndex > -1))
                {
                    // Inserting a new tag/element before the selected node
                    // We need to move 'up' a level to the previous sibling (or to the parent level), as if the cursor was somewhere before the start tag

                    int ptr = selectedHoldingElement.NodePointer;
                    AllNodes toShowWith;

                    // With a previous sibling, the tree node's Name holds the sibling's index in
                    // ListAllNodes. The lookup position becomes one past the sibling's '<', and
                    // the last entry in selectedNodePointers is replaced by the sibling's pointer.
                    if (ptr > 0)
                    {
                        selectionChanged = true;
                        TreeNode tNode = currentTreeNode.Parent.Nodes[ptr - 1];
                        int nodeIndex = Convert.ToInt32(tNode.Name);
                        toShowWith = xmlColorer.ListAllNodes[nodeIndex];

                        // Set the cached start tag start + 1, as if the cursor was 1 char after the '<' in the start tag of the prev sibling
                        selectionStart1 = toShowWith.Start + 1;

                        selectedNodePointers[selectedNodePointers.Count - 1] = toShowWith.NodePointer;
                    }
                    else
                    {
                        // The first child has no previous sibling, so the parent's start-tag end
                        // is used instead and the last pointer is dropped, making the path one
                        // level shorter.
                        toShowWith = xmlColorer.ListAllNodes[selectedHoldingElement.ParentIndex];
                        selectionStart1 = toShowWith.StartTagEnd;

                        selectedNodePointers.RemoveAt(selectedNodePointers.Count - 1);
                    }
                    // sIndex follows the substituted node so that the path lookup starts from it.
                    sIndex = toShowWith.SelfIndex;
                }

                // Get the current xml text in the xml editor window
                string currentRtfXml = richTextBox1.Text;
                // Each path entry is a string array: slot 0 is the local name and slot 1 the
                // namespace URI, as the dummy entry appended in the attribute-value branch shows.
                // Slot 2 is compared and can be cleared.
                int xsdParentElement;
                xmlColorer.GetXsdNodePathFromPos(xss, selectionStart1, sIndex, currentRtfXml,
                                                                    out xsdParentElement, out elementPath, out elementUri, out elementPrefix);

                bool compareSuccess = false;
                string xsltNamespace = Form1.xsltNamespace;
                // The first flag tests whether the first path entry is in the XSLT namespace; the
                // second tests the last entry, that is, whether the innermost node is an XSLT
                // node.
                bool holdingElementIsNamespaceAttribute = elementPath[0][1] == xsltNamespace;
                bool isNamespaceAttribute = elementPath[elementPath.Count - 1][1] == xsltNamespace;

                // After moving to a sibling or parent, the third slot of the last entry is nulled,
                // so only the hierarchy above it takes part in the compare.
                if (selectionChanged && elementPath.Count > 0)
                {
                    // New elements found so remove hunt for the last element - only need to compare the hierarchy before the parent element
                    elementPath[elementPath.Count - 1][2] = null;
                }

                // First, try quick compare to see if we have the same list, quick way
                if (prevElementPath != null)
                {
                    // The quick compare needs the same depth and list type, then checks all three
                    // slots of every entry; string inequality here compares values, not
                    // references.
                    if (prevElementPath.Count == elementPath.Count && prevExpectedType == expectedType)
                    {
                        compareSuccess = true;
                        for (int i = 0; i < prevElementPath.Count; i++)
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                if (prevElementPath[i][j] != elementPath[i][j])
                                {
                                    compareSuccess = false;
                                    break;
                                }
                            }

                            if (!compareSuccess)
                            {
                                break;
                            }
                        }
                    }
                }

                // Just compare the starting node for elements (simple compare)
                if (compareSuccess && (expectedType == expectedListType.element || expectedType == expectedListType.elementValue))
                {
                    hasChanged = false;
                    return null;
                }

                // For attribute values the path must match and the attribute name must equal the
                // one recorded on the previous call.
                if (compareSuccess && expectedType == expectedListType.attributeValue)
                {
                    // Just compare the hierarchy

                    if (prevSelectedAttribute == selectedAttribute.Name)
                    {
                        hasChanged = false;
                        return null;
                    }
                }


                // The cache holds the full path, XSLT entries included. When the document is not
                // XSLT, the attribute-value branch appends to this same list, so the cached path
                // grows by one entry.
                prevElementPath = elementPath;
                List<string[]> xsltElementPath = new List<string[]>();
                bool isNamespaceNode = false;

                // In XSLT documents the path is split: XSLT-namespace entries go to
                // xsltElementPath and all others replace elementPath, order kept.
                if (holdingElementIsNamespaceAttribute)
                {
                    // This is an xslt element (or xslt attribute)
                    List<string[]> elementPathClone = new List<string[]>();

                    foreach (string[] nameUri in elementPath)
                    {
                        // Hunt for all items that were not xslt namespace
                        if (nameUri[1] == xsltNamespace)
                        {
                            xsltElementPath.Add(nameUri);
                        }
                        else
                        {
                            elementPathClone.Add(nameUri);
                        }
                    }

                    // See if the last xml node was an xlst element
                    if (elementPath.Count > 0)
                    {
                        // Tests the last entry of the unsplit path, since elementPath is replaced
                        // only on the next line.
                        isNamespaceNode = elementPath[elementPath.Count - 1][1] == xsltNamespace;
                    }
                    elementPath = elementPathClone;
                }

                if (expectedType == expectedListType.attribute)
                {
                    // Compare attribute lists
                    // First get a list of all attributes
                    List<string[]> attList = new List<string[]>();
                    // Collects names from the head of sFlex's attribute list and stops at the
                    // first name without a leading '@'. The '@' is stripped and the URI slot left
                    // empty, so "@id" becomes {"id", ""}.
                    foreach (XmlAttItem xa in sFlex.Attributes.XmlAttributeList)
                    {
                        if (xa.Name[0] != '@')
                        {
                            break;
                        }

                        attList.Add(new string[] { xa.Name.Substring(1), "" });
                    }

                    // The attribute compare only applies when the previous call also produced an
                    // attribute list.
                    if (prevExpectedType == expectedType)
                    {
                        compareSuccess = CompareAttList(attList);
                        if (compareSuccess)
                        {
                            hasChanged = false;
                            return null;
                        }
                    }

                    // The cached attribute list and selected name are updated before the schema
                    // lookup, so they are in place even if the lookup throws.
                    prevAttributeList = attList;
                    if (selectedAttribute != null)
                    {
                        prevSelectedAttribute = selectedAttribute.Name;
                    }
                    else
                    {
                        prevSelectedAttribute = "";
                    }

                    // When the innermost node is an XSLT node, its attributes come from the
                    // XSLT-only path.
                    if (isNamespaceAttribute)
                    {
                        elementPath = xsltElementPath;
                    }

                    expectedListType xsaExpectedType;
                    // The current attributes are passed in as attList, and the kind of result
                    // comes back through xsaExpectedType.
                    XmlSchemaAttribute[] xsas = XmlNamespaces.XsdExpectedAttributes(xss, elementPath, attList, out xsaExpectedType);
                    xsos = new List<XmlSchemaObject>();

                    // An unresolved result is retried with a lookup key of URI, '#' and local
                    // name, such as "urn:a#item". The attributes of that element are then
                    // collected through XsdSchemaItemResolver.
                    if (xsaExpectedType == expectedListType.unresolvedAttribute)
                    {
                        // Try to resolve element
                        string[] lastNode = elementPath[elementPath.Count - 1];
                        string searchString = lastNode[1] + '#' + lastNode[0];

                        try
                        {
                            XmlSchemaElement xse = AllElementsLocal[allElementPointers[searchString]] as XmlSchemaElement;
                            List<XmlSchemaObject> allXsos = new List<XmlSchemaObject>();
                            ICollection xsdSchemasCollection = xss.Schemas(xse.QualifiedName.Namespace);

                            XsdSchemaItemResolver xsior = new XsdSchemaItemResolver(xsdSchemasCollection, substitutionGroups,
                                                                AllElementsLocal, allElementPointers, AllAttributesLocal);
                            xsior.InitRecursionTracker();
                            xsior.GetContainedElements(xse, allXsos, ContainedSchemaNeed.childAttributes);

                            // Results are added only after the resolver finishes, so a failure
                            // caught below leaves xsos empty.
                            xsos.AddRange(allXsos);
                        }
                        catch
                        {
                            // Ignore error here
                            // Not safe to assume that the element was resolved successfully, in this try/catch code
                        }
                    }
                    else
                    {
                        foreach (XmlSchemaAttribute xsa in xsas)
                        {
                            xsos.Add(xsa);
                        }
                    }

                    // For a non-XSLT innermost node inside an XSLT document, the literal-result
                    // attributes are appended when that list exists.
                    if (holdingElementIsNamespaceAttribute && elementPath.Count > 0)
                    {
                        bool endsInXsltNamespace = elementPath[elementPath.Count - 1][1] == Form1.xsltNamespace;
                        if (!endsInXsltNamespace)
                        {
                            if (xsltLiteralResultAttributes != null)
                            {
                                xsos.AddRange(xsltLiteralResultAttributes);
                            }
                        }
                    }
                }
                else if (expectedType == expectedListType.element)
                {
                    bool elementNodeFound;
                    // expectedType is passed by reference and can come back as unresolvedElement,
                    // which triggers the same key lookup for child elements.
                    xsos = XmlNamespaces.XsdExpectedElements(xss, elementPath, xsdParentElement, substitutionGroups, ref expectedType, out elementNodeFound);
                    if (expectedType == expectedListType.unresolvedElement)
                    {
                        // Try to resolve element

                        string[] lastNode = elementPath[elementPath.Count - 1];

                        try
                        {
                            string searchString = lastNode[1] + '#' + lastNode[0];
                            XmlSchemaElement xse = AllElementsLocal[allElementPointers[searchString]] as XmlSchemaElement;
                            List<XmlSchemaObject> allXsos = new List<XmlSchemaObject>();
                            ICollection xsdSchemasCollection = xss.Schemas(xse.QualifiedName.Namespace); 
                            
                            XsdSchemaItemResolver xsior = new XsdSchemaItemResolver(xsdSchemasCollection, substitutionGroups,
                                                    AllElementsLocal, allElementPointers, AllAttributesLocal);
                            xsior.InitRecursionTracker();
                            xsior.GetContainedElements(xse, allXsos, ContainedSchemaNeed.childElements);
                            xsos.AddRange(allXsos);
                        }
                        catch
                        {
                            // Ignore error here
                            // Not safe to assume that the element was resolved successfully, in this try/catch code
                        }
                    }

                    // Mapped back to element so that the caller and the cached type see an
                    // ordinary element list.
                    if (expectedType == expectedListType.unresolvedElement)
                    {
                        expectedType = expectedListType.element;
                    }

                    // Saved before the XSLT lookup, which may change its own ref argument rather
                    // than this one.
                    expectedListType elementExpectedType = expectedType;

                    if (holdingElementIsNamespaceAttribute)
                    {
                        // Add xslt elements or hints on what xslt elements are expected
                        bool xsltNodeFound;
                        // XSLT children are looked up on the XSLT-only path. If XSLT found a node,
                        // the schema list is empty and the innermost node is XSLT, then every
                        // known element is offered as a possible literal result, with the XSLT
                        // list appended after.
                        List<XmlSchemaObject> xsltXsos = XmlNamespaces.XsdExpectedElements(xss, xsltElementPath, xsdParentElement, substitutionGroups, ref xsltExpectedType, out xsltNodeFound);
                        if (xsltNodeFound && xsos.Count == 0 && elementExpectedType == expectedListType.element)
                        {
                            if (isNamespaceNode)
                            {
                                xsos.AddRange(AllElementsLocal);
                            }
                        }
                        xsos.AddRange(xsltXsos);

                    }
                }
                else if (expectedType == expectedListType.attributeValue)
                {
                    // Use the current state of the current element path, and perform IntelliSense on the 
                    // current attribute value, where value is an xml item, i.e. attribute set

                    if (selectedAttribute != null)
                    {
                        prevSelectedAttribute = selectedAttribute.Name;
                    }
                    else
                    {
                        prevSelectedAttribute = "";
                    }

                    // The attribute-value list reuses the element lookup: the attribute's local
                    // name is appended to the path as a child entry with an empty URI. In an XSLT
                    // document the XSLT-only path is used.
                    List<string[]> wkElementPath1;
                    if (holdingElementIsNamespaceAttribute)
                    {
                        wkElementPath1 = xsltElementPath;
                    }
                    else
                    {
                        wkElementPath1 = elementPath;
                    }


                    // Substring(1) drops the leading '@'; any prefix returned by
                    // GetLocalNameFromPrefixedName is not used.
                    string attribName = selectedAttribute.Name.Substring(1);
                    string prefix;
                    string localName = FlexPath.XmlColorer.GetLocalNameFromPrefixedName(attribName, out prefix);
                    wkElementPath1.Add(new string[] { localName, "" }); // "" == dummy element uri

                    bool valueNodeFound;
                    xsos = XmlNamespaces.XsdExpectedElements(xss, wkElementPath1, xsdParentElement, substitutionGroups, ref expectedType, out valueNodeFound);
                }

                // Reached by every branch that did not return early, so the next call compares
                // against this call's type.
                prevExpectedType = expectedType;
            }
            catch (Exception)
            {
            }
            return xsos;
        }

        private void GetExpectedNamespaces(expectedListType expectedType, ref List<XmlSchemaObject> expectedElements)
        {
            // This list does not change often (namespaces do not change unless user alters them)
            // Ok to used cached list
            if (expectedType == cachedExpectedType)
            {
                // Changing between attribute values and namespaces doesn't change the expected list!
            }
            else
            {
                // Builds one XmlSchemaElement per non-empty key in the main form's loaded URIs.
                // Each element has the URI as its Name and as the local part of RefName, with a
                // fixed namespace string. When the type matches cachedExpectedType, the list
                // passed in is returned as it came, and UpdateExpectedElements passes null.
                expectedElements = new List<XmlSchemaObject>();
                string xmlns = "xmleditor.example";
                foreach (KeyValuePair<string, byte> ns in frmMainLocal.AllLoadedUris)
                {
                    XmlSchemaElement xse = new XmlSchemaElement();
                    string uri = ns.Key;
                    // Empty keys are skipped, so no entry is offered for a blank URI.
                    if (uri.Length > 0)
                    {
                        xse.Name = uri;
                        xse.RefName = new XmlQualifiedName(uri, xmlns);
                        expectedElements.Add(xse);
                    }
                }
            }
        }

        private bool CompareAttList(List<string[]> attNameUriList)
        {
            // A quick comparison to see if we need to reset the schema items 'count to zero'
            bool compareSuccess = false;
            // With no cached list, the compare fails and the caller rebuilds the list.
            if (prevAttributeList == null)
            {
                return false;
            }

            // The compare is order-sensitive: {"a","b"} against {"b","a"} fails because entries
            // are matched by index.
            if (attNameUriList.Count == prevAttributeList.Count)
            {
                compareSuccess = true;
                int i = 0;
                foreach (string[] nameUri in attNameUriList)
                {
                    string[] prevNameUri = prevAttributeList[i];
                    if (nameUri[0] != prevNameUri[0] || nameUri[1] != prevNameUri[1])
                    {
                        compareSuccess = false;
                        break;
                    }
                    i++;
                }
            }

            return compareSuccess;
        }

        #endregion 'update expected element/attribute list' methods

        public void TestNodes(XmlReader xr)
        {
            // Get schema annotations from read nodes, for each element node

            elementAnnotations = new List<string>();

            // Annotations are gathered only for elements whose BaseURI equals the first element's,
            // so elements read from a different base URI are skipped.
            string prevUri = "";
            bool firstRead = false;

            while (xr.Read())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    // The first element read fixes the reference base URI.
                    if (!firstRead)
                    {
                        firstRead = true;
                        prevUri = xr.BaseURI;
                    }

                    if (prevUri == xr.BaseURI || !firstRead)
                    {
                        elementAnnotations.Add(XmlNamespaces.GetSchemaAnnotation(xr));
                    }

                    while (xr.MoveToNextAttribute())
                    {
                        // We don't need them, but we do need 
                        // to get past any other nodes embedded 
                        // "in" the attributes
                    }
                }
            }
        }

        public TreeNode GetEditTreeNode(List<int> nodePositions, TreeNode tNode, out bool addedNodes)
        {
            addedNodes = false;
            TreeNode startNode = tNode;

            try
            {
                // An empty position list returns the starting node itself.
                if (nodePositions.Count < 0)
                {
                    return null;
                }
                if (nodePositions.Count == 0)
                {
                    return tNode;
                }

                int count = 0;

                // Each entry is a child index at the next depth. Before the method descends, the
                // current node's children are added to the tree if the colorer reports they are
                // not all present, so only nodes along the path are built.
                foreach (int childCount in nodePositions)
                {
                    // Add any tree nodes, each time - otherwise we'd need to add them for the entire tree
                    // which is very slow
                    if (count % 5 == 0)
                    {
                        Application.DoEvents();
                    }
                    count++;

                    int tempSelfIndex = Convert.ToInt32(startNode.Name);
                    AllNodes parentNode = parentNode = xmlColorer.ListAllNodes[tempSelfIndex];

                    if (!xmlColorer.AllChildNodesAdded(tempSelfIndex))
                    {
                        // BeginTreeUpdate is called once, at the first addition; addedNodes tells
                        // the caller that the tree was changed.
                        if (!addedNodes)
                        {
                            addedNodes = true; // set true here to add notification
                            xmlColorer.BeginTreeUpdate(xForm.ElementTree);
                        }
                        xmlColorer.addTreeNode(startNode, parentNode, parentNode.Level + 2);
                    }

                    // An out-of-range child index throws, and the catch returns the deepest node
                    // reached so far.
                    startNode = startNode.Nodes[childCount];
                }

                // Last call - for final node children
                int finalTempSelfIndex = Convert.ToInt32(startNode.Name);
                AllNodes cachedParentNode = xmlColorer.ListAllNodes[finalTempSelfIndex];
                if (cachedParentNode.Children != null && !xmlColorer.AllChildNodesAdded(finalTempSelfIndex))
                {
                    if (!addedNodes)
                    {
                        addedNodes = true; // set true here to add notification
                        xmlColorer.BeginTreeUpdate(xForm.ElementTree);
                    }
                    xmlColorer.addTreeNode(startNode, cachedParentNode, cachedParentNode.Level + 2);
                }

                return startNode;
            }
            catch
            {
                // addedNodes may already be true here if nodes were added before the failure.
                return startNode;
            }
        }

        public XmlNamespaces XmlNamespaces
        {
            get { return xmlNamespaces; }
        }

        /// <summary>
        /// Maps a position in ListAllMainNodes to the cached node it points to, and returns null
        /// when the node list is absent or the index is out of range.
        /// </summary>
        public AllNodes GetNodeFromMainNodeIndex(int i)
        {
            if (xmlColorer.ListAllNodes == null)
            {
                return null;
            }

            // Example: with 3 main nodes, i of 3 or -1 gives null.
            if (i < 0 || i >= xmlColorer.ListAllMainNodes.Count)
            {
                return null;
            }

            return xmlColorer.ListAllNodes[xmlColorer.ListAllMainNodes[i]];
        }

        /// <summary>
        /// Same mapping as the node lookup above, but returns the ListAllNodes index, with -1 as
        /// the not-found value.
        /// </summary>
        public int GetNodeIndexFromMainNodeIndex(int i)
        {
            if (xmlColorer.ListAllNodes == null)
            {
                return -1;
            }

            if (i < 0 || i >= xmlColorer.ListAllMainNodes.Count)
            {
                return -1;
            }

            return xmlColorer.ListAllMainNodes[i];
        }


        /// <summary>
        /// The number of entries in the colorer's main-node index list.
        /// </summary>
        public int MainNodeCount
        {
            get { return xmlColorer.ListAllMainNodes.Count; }
        }

        /// <summary>
        /// Maps an element position through ListAllElements into ListAllNodes; returns null when
        /// the list is empty or inVal is past its end.
        /// </summary>
        public AllNodes GetNodeFromElementIndex(int inVal)
        {
            AllNodes an = null;
            if (xmlColorer.ListAllElements.Count > 0 && inVal < xmlColorer.ListAllElements.Count)
            {
                an = xmlColorer.ListAllNodes[xmlColorer.ListAllElements[inVal]];
            }
            return an;
        }

        /// <summary>
        /// Copied from the checker on every successful quick-reader pass in CheckEditedXml.
        /// </summary>
        public string CheckEditRootNamespace
        {
            get { return checkEditRootNamespace; }
        }

        private XmlParseError CheckEditedXml()
        {
            XmlReader xr;
            string errors = "";
            // Counts consecutive missing-DTD recoveries; a parse error of any other kind resets it
            // to zero.
            int retryCount = 0;

            xh.EnableChecker = true;
            XmlParseError xpe = null;
            
            // The loop runs once unless a missing DTD is handled. In that case the reference list
            // is extended and the text parsed again, up to 19 retries; on the 20th the error is
            // reported.
            while (true)
            {
                try
                {
                    // Cleared on each attempt so that only errors from this pass decide whether
                    // XSD validation runs.
                    currentXmlParseError = null;

                    xh.XsdValidationErrors.Clear();
                    xh.DtdValidationErrors.Clear();

                    xr = xh.GetQuickReaderFromString(loadedFilePath, frmMainLocal, richTextBox1.Text, xForm.DtdValidateOption);

                    // A fresh resolver is filled by CheckXmlReader and then handed to SFlex.
                    dtdEntityResolver = new Dictionary<string, string>();
                    xh.CheckXmlReader(xr, dtdEntityResolver, true, xmlNamespaces, xmlColorer);
                    checkEditRootNamespace = xh.CheckEditRootNamespace;

                    this.SFlex.DtdEntityResolver = dtdEntityResolver;

                    // Processes the DTD-level errors; any error sets currentXmlParseError and so
                    // skips the XSD pass.
                    CheckValidationErrors(true);

                    if (xForm.GridNamespace.DataSource == null)
                    {
                        // Ensure grid is refreshed. If no namespaces are available, set the datasource to null
                        // to avoid 'flutter' in the namespace IntelliSense displays,
                        // when grid namespaces are empty, but attributes are not empty

                        sFlex.ResetNamespaces();
                    }

                    // The XSD pass runs only when the DTD pass left no error and schema validation
                    // is switched on in the form.
                    if (currentXmlParseError == null && xForm.XmlSchemaValidateOption)
                    {
                        // Perform XSD validation here
                        // If no xsd file is loaded, use XmlSchemaSet containing all loaded
                        // xsd schema files and xsd 'xsi references'

                        XmlSchemaSet xss = GetXmlSchemaSetFromMainForm();
                        if (xss != null)
                        {
                            // A second reader validates the same editor text against the schema
                            // set.
                            xr = xh.GetXsdValidatingReaderFromString(loadedFilePath, frmMainLocal, richTextBox1.Text, xss);
                            xh.CheckXsdFile(xr);

                            CheckValidationErrors(false);
                        }
                    }

                    // Only a pass with no errors hides and clears the error grid.
                    if (currentXmlParseError == null)
                    {
                        xForm.SetXmlErrorButtonVisible(XmlForm.XmlErrorType.None);
                        xForm.HideErrorGrid();
                        xForm.ClearXmlErrorGrid();
                    }
                }
                catch (XmlException e)
                {
                    errors += e.Message;
                    int lineNum = e.LineNumber;
                    int linePos = e.LinePosition;

                    // Holds the current DTD reference text, trimmed, ready for an appended line if
                    // the exception is a missing DTD.
                    StringBuilder sb = new StringBuilder(frmMainLocal.DtdRefText.TrimEnd());
                    if (xh.handleMissingDtdException(e))
                    {
                        retryCount += 1;

                        // The appended DTD line goes into the main form's reference list before
                        // the retry parses the text again.
                        sb.Append(xh.AppendedDtdLine());
                        frmMainLocal.UpdateReferenceList(sb.ToString());
                    }
                    else
                    {
                        retryCount = 0;
                    }

                    if (retryCount > 0 && retryCount < 20)
                    {
                        errors = "";
                        continue;
                    }

                    // The error location comes from the exception's line and position; only this
                    // path sets the returned xpe. The other catches report through
                    // currentXmlParseError.
                    if (errors != "")
                    {
                        xpe = GetErrorPosDetails(lineNum, linePos);

                        xpe.Message = errors;
                        currentXmlParseError = xpe;
                        AddXmlError(currentXmlParseError);
                        xForm.SetXmlErrorButtonVisible(XmlForm.XmlErrorType.XML);
                    }
                }
                catch (XmlSchemaException e)
                {
                    // Schema exceptions are recorded by RecordXmlTypeException.
                    RecordXmlTypeException(e);
                }
                catch (Exception e)
                {
                    // Any other failure gets -1 positions and is shown as a file error.
                    currentXmlParseError = new XmlParseError(-1, -1, -1, -1);
                    currentXmlParseError.Message = e.Message;
                    AddXmlError(currentXmlParseError);
                    xForm.SetXmlErrorButtonVisible(XmlForm.XmlErrorType.File);
                }

                break;
            }

            return xpe;
        }

        private string CheckValidationErrors(bool forDtd)
        {
            ValidationEventArgs currentEvent = null;
            string errors = "";

            XmlForm.XmlErrorType xet;
            List<ValidationEventArgs> valErrors = null;
            Dictionary<int, string> altErrorMessages;

            if (forDtd)
            {
                // DTD errors display warnings and errors
                // XSD errors display errors only - all issues are errors because they've validated against an xml schema document definition
                xet = XmlForm.XmlErrorType.DTD;
                valErrors = xh.DtdValidationErrors;
                // DTD errors have no friendlier messages, so an empty map makes every lookup fall
                // back to the exception text.
                altErrorMessages = new Dictionary<int, string>(0);
            }
            else
            {
                // A null XSD list counts as no error: currentXmlParseError is cleared and an empty
                // string is returned.
                if (xh.XsdValidationErrors == null)
                {
                    currentXmlParseError = null;
                    return "";
                }

                valErrors = xh.XsdValidationErrors;
                xet = XmlForm.XmlErrorType.XSD;
                altErrorMessages = xh.XsdValidationMessages;
            }

            if (valErrors.Count > 0)
            {
                currentEvent = valErrors[0];

                // Only the first event is checked for "no dtd found." (case-insensitive); it
                // clears the list and reports no error.
                if (forDtd && currentEvent.Message.ToLower() == "no dtd found.")
                {
                    // Weird but true: when using an XmlValidatingReader for DTD and XSD validation
                    // this is returned from the reader when no DTD exists

                    // Clear out any old validation errors, if any exist
                    valErrors.Clear();

                    currentXmlParseError = null;
                    return "";
                }

                // All rows are replaced inside BeginLoadData and EndLoadData.
                ExprHandler.XmlErrorTable.BeginLoadData();
                ExprHandler.XmlErrorTable.Rows.Clear(); // Clear all errors

                int i = 0;

                foreach (ValidationEventArgs vea in valErrors)
                {
                    XmlSchemaException eventException = vea.Exception;
                    string errMsg = eventException.Message;

                    // Friendlier messages are keyed by each event's position in the list, so index
                    // i selects the one for event i.
                    if (altErrorMessages.ContainsKey(i))
                    {
                        // For DTD or XSD errors, write out more user-friendly error messages if we can
                        errMsg = altErrorMessages[i];
                    }

                    // Row columns: message, line, position, full source URI and its file name.
                    ExprHandler.XmlErrorTable.Rows.Add(new object[] { errMsg, eventException.LineNumber, eventException.LinePosition, 
                eventException.SourceUri, Path.GetFileName(eventException.SourceUri) });

                    i++;
                }

                // The first event gives the position that GetErrorPosDetails turns into the
                // reported error.
                if (forDtd)
                {
                    currentEvent = xh.DtdValidationErrors[0];
                }
                else
                {
                    currentEvent = xh.XsdValidationErrors[0];
                }

                int lineNum = currentEvent.Exception.LineNumber;
                int linePos = currentEvent.Exception.LinePosition;

                XmlParseError xpe = GetErrorPosDetails(lineNum, linePos);
                xpe.ErrorType = xet;

                string msg = currentEvent.Message;

                if (altErrorMessages.ContainsKey(0))
                {
                    // For DTD or XSD errors, write out more user-friendly error messages if we can
                    msg = altErrorMessages[0];
                }

                // xpe carries the friendlier message, while the method returns the raw message of
                // the first event.
                xpe.Message = msg;
                errors = currentEvent.Message;

                // Setting this stops CheckEditedXml from running the XSD pass after DTD errors and
                // keeps the error UI visible.
                currentXmlParseError = xpe;

                xForm.SetXmlErrorButtonVisible(xet);
                ExprHandler.XmlErrorTable.EndLoadData();
                xForm.ResetErrorGridForXml();
            }
            else
            {
                if (forDtd)
                {
                    // With no DTD errors, the resolver built during the check is handed to SFlex
                    // again.
                    SFlex.DtdEntityResolver = dtdEntityResolver;
                }
            }
            return errors;
        }

        public void AddXsdCompileErrors(List<XmlSchemaException> xseList)
        {
            // Add duplicate xsd elements to the error grid when the compiler has completed
            ExprHandler.XmlErrorTable.BeginLoadData();
            // Every compile error replaces the table's previous rows, using the same column layout
            // as the validation errors.
            ExprHandler.XmlErrorTable.Rows.Clear(); // Clear all errors

            // Choose any file to show the line position, message only is important
            foreach (XmlSchemaException xse in xseList)
            {
                string msg = xse.Message;
                ExprHandler.XmlErrorTable.Rows.Add(new object[] { msg, xse.LineNumber, xse.LinePosition, 
                xse.SourceUri, Path.GetFileName(xse.SourceUri) });
            }

            ExprHandler.XmlErrorTable.EndLoadData();
            xForm.ResetErrorGridForXml();
        }
        public void CancelXmlChecker()
        {
            // Sets the cancel flag on this editor and on SlimFlex, and asks the main form to
            // cancel its compile.
            lineCounterCancelled = true;
            frmMainLocal.CancelCompile();
            SlimFlex.LineCounterCancelled = true;

            // xh may not exist yet; when it does, its reader check is cancelled too.
            if (xh != null)
            {
                xh.CancelXmlCheckReader();
            }

            // Clears the pending expected-list reason so that no list is offered after cancelling.
            currentExpectedReason = AutoExpectedType.none;
        }
    }
}
