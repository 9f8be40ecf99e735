/*
 * Edits the XML text in a RichTextBox, records undo entries for those edits, and keeps the cached
 * node positions and colouring in step with the text. ReadyForTextChange pushes an undo entry
 * before an edit. After the edit, the coupling methods rename the matching start or end tag. They
 * mark the top undo entry as the first of a pair and push a second entry for the other tag.
 * AdjustLight shifts the colorer's cached node offsets by the edit length, and InitiateRtfUpdate
 * builds a fresh colorer to recolour and re-check the text. These methods share undoStack,
 * selectedNode and the node lists held by xmlColorer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace XmlTester
{
    public partial class XmlEditor
    {
        /// <summary>
        /// Static fields are shared by every XmlEditor instance, so a copy or drag started in one
        /// editor is visible to the others.
        /// </summary>
        private static string copiedTextLocalKey = "";
        /// <summary>
        /// Holds the start, length, text and target range of a copy or drag, as laid out in
        /// DragData below.
        /// </summary>
        static DragData cachedCopyData = new DragData();
        /// <summary>
        /// Shared text buffer that ClearControls empties by setting its length to zero.
        /// </summary>
        static System.Text.StringBuilder debugBuilder = new StringBuilder();

        /// <summary>
        /// Selects which text DoAutoComplete inserts. coupleTag and totalCloseTagNL have no case
        /// there, so they fall to the default branch and nothing is written.
        /// </summary>
        public enum CompleteType
        {
            none = 0,
            root = 1,
            afterText = 2,
            afterNewLine = 3,
            closeTag = 4,
            closeComment = 5,
            closePi = 6,
            indentSpaces = 7,
            emptyElementChange = 8,
            closeEmptyElement = 9,
            newElementNode = 10,
            totalCloseTag = 11,
            middelNewLine = 12,
            closeCdata = 13,
            closeCdataPart = 14,
            closeRootTag = 15,
            attValueQuotes = 16,
            coupleTag = 17,
            totalCloseTagNL = 18
        }

        /// <summary>
        /// Cancels the sync context of the colorer built by the last InitiateRtfUpdate call. It
        /// does nothing when that colorer or its context is null.
        /// </summary>
        public void CancelColorize()
        {
            if (this.xmlColorer2 != null)
            {
                if (this.xmlColorer2.SyncContext != null)
                {
                    this.xmlColorer2.SyncContext.Cancel();
                }
            }
        }
        public enum AutoExpectedType
        {
            none = 0,
            update = 1,
            clear = 2
        }
        enum TextChangeType
        {
            typing = 0,
            delete = 1,
            backspace = 2,
            paste = 3,
            other = 4
        }

        public enum expectedListType
        {
            none = 0,
            element,
            attribute,
            attributeValue,
            elementValue,
            unresolvedElement,
            unresolvedAttribute,
            namespaceUri,
        }

        public enum LoadXmlType
        {
            AfterSave = 0,
            NewFile
        }

        public enum FocusType
        {
            unIndent = 0,
            indent,
            toggleAllIndents,
            reFocus,
            cut,
            elementMarker,
            normalize
        }

        public enum XmlFormatting
        {
            CheckAllLinesForPadding = 0,
            NormalizeText = 1,
            NormalizeAttValues = 2,
            AddBlockSpacing = 3,
            None = 4
        }

        enum ErrorBoxColor
        {
            hide = 0,
            show,
            hideButShowelementMarker
        }
        public enum ContainedSchemaNeed
        {
            none = 0,
            childElements = 1,
            allElements = 2,
            childAttributes = 3,
            childElementsAndAttributes = 4,
        }

        public enum SaveEncoding
        {
            utf8 = 0,
            utf16,
            userdefined
        }

        enum TextNodeType
        {
            text = 0,
            pi,
            comment,
            attribute,
            tagstart,
            tagstop,
            none
        }

        enum KeyDownQuote
        {
            none = 0,
            singleQuote,
            doubleQuote
        }

        public enum IntelliIcons
        {
            XsltElement = 4,
            XmlElement = 5,
            XmlNsAttribute = 0,
            NoNsAttribute = 1,
            None = -1,
            NotANode = 8,
            RequiredXmlNsAttribute = 2,
            RequiredNoNsAttribute = 3,
            RequiredXmlElement = 6,
            RequiredXsltElement = 7,
            XsltAttribute = 9,
            RequiredXsltAttribute = 10
        }

        /// <summary>
        /// Sets the entry's ChangeStart to the new caret position plus autoTypeUndoOffset. It
        /// pushes the entry onto the undo stack and returns the entry's action type.
        /// ReadyForTextChange and ReadyForMove reset that offset to zero, so it adds nothing until
        /// something else raises it.
        /// </summary>
        private ChangedText.Action AdjustUndoStack(int newSelStart, ChangedText ct)
        {
            ChangedText.Action doingAction = ChangedText.Action.none;
            ct.ChangeStart = newSelStart + this.autoTypeUndoOffset;
            debugBuilderAppendLine(string.Format("*AdjustUndo Start: {0} ChangeStart: {1} Couple: {2}",
                ct.Start, ct.ChangeStart, ct.DoCouple.ToString()) );
            doingAction = ct.ActionType;
            undoStack.Push(ct);
            return doingAction;
        }

        /// <summary>
        /// Picks the text and position shifts for an edit of a given kind. For back with
        /// backSpacedText "ab" and replacedText "", offset and adjusterOffset become -2. For a
        /// typed "xyz" replacing "a", both become 2. A delete leaves offset at 0 and shifts by
        /// minus the deleted length.
        /// </summary>
        private static void ConvertForAction(string replacedText, string newText, string deletedText, string backSpacedText, 
            ChangedText.Action ct, ref int adjusterOffset, ref int offset, ref string actionText)
        {
            switch (ct)
            {
                case ChangedText.Action.delete:
                    actionText = deletedText;
                    offset = 0;
                    adjusterOffset = -deletedText.Length;
                    break;

                case ChangedText.Action.back:
                    actionText = backSpacedText;
                    offset = -(backSpacedText.Length - replacedText.Length);
                    adjusterOffset = offset;
                    break;

                default:
                    actionText = newText;
                    offset = newText.Length - replacedText.Length;
                    adjusterOffset = offset;
                    break;
            }
        }

        /// <summary>
        /// Recolours the text from a start point that may be moved back to earlier tags. It returns
        /// the colorer's result. The method replaces the active colorer only when the update ran to
        /// the end without being cancelled.
        /// </summary>
        private int InitiateRtfUpdate(bool doUpdate, bool doTree, int updateLineCount, int textOffset, bool doPrevLine, int selectionStart)
        {
            int retVal = 0;
            
            int selectionOffset = selectionStart;
            // Moves the start back to the last newline before the caret, then to the '<' before
            // that newline. The tag-counting start goes back one '<' further. Any line that opens
            // earlier is then recoloured as well.
            if (doPrevLine)
            {
                int pos = 0;
                if (selectionOffset > 1)
                {
                    //find last newline BEFORE current node
                    pos = richTextBox1.Text.LastIndexOf('\n', selectionOffset - 1);
                    // An updateLineCount of -1 turns off line counting here, so the count only
                    // grows when it started at zero or above.
                    if (updateLineCount > -1)
                    {
                        updateLineCount++;
                    }
                    if (pos > -1)
                    {
                        int pos2 = richTextBox1.Text.LastIndexOf('<', pos);
                        // If there is no '<' before the newline, the newline itself is the start
                        // point, and the line-count scan begins there.
                        if (pos2 < 0) pos2 = pos;
                        if (pos2 > 0)
                        {
                            pos = pos2;
                            int pos3 = richTextBox1.Text.LastIndexOf('<', pos2 - 1);
                            if (pos3 > -1)
                            {
                                pos2 = pos3;
                            }
                        }

                        if (updateLineCount > -1)
                        {
                            //find all newlines between updated node and changed node
                            string newlineChecker = richTextBox1.Text.Substring(pos2, selectionOffset - pos2);
                            foreach (char c in newlineChecker)
                            {
                                if (c == '\n')
                                {
                                    updateLineCount++;
                                }
                            }
                        }
                        selectionOffset = pos;
                    }
                }
            }
            xmlPreserveWhitespace = true;
            // A new colorer is built for each update, so a cancelled run leaves xmlColorer and its
            // node lists as they were.
            xmlColorer2 = new FlexPath.XmlColorer(richTextBox1, xForm.ElementTree, this, true);
            // Saves the tree node states of the current colorer. When the tree is not rebuilt, the
            // new colorer receives them below, and the expand and select states are kept.
            TreeNodeState[] pvNodeStates = xmlColorer.ListNodeState;
            if (!doTree && xmlColorer.UpdateOfTreeDisabled)
            {
                xmlColorer.UpdateOfTreeDisabled = false;
                //we're updating thanks to a user action (ie: visible text actually changed)
                //so we can now make the tree update
                doTree = true;
            }
            // A start at or past the end of the text is pulled back five characters and clamped to
            // zero. Line counting is then switched off.
            if (selectionOffset >= richTextBox1.TextLength && selectionOffset > 0)
            {
                selectionOffset = richTextBox1.TextLength - 5;
                if (selectionOffset < 0) selectionOffset = 0;
                updateLineCount = -1;
            }

            bool wasCancelled;
            retVal = xmlColorer2.UpdateRichTextBox(doUpdate, doTree, selectionOffset, updateLineCount, -1, textOffset, out wasCancelled);
            if (!wasCancelled)
            {
                // The new colorer replaces the current one only when the update was not cancelled.
                xmlColorer = xmlColorer2;
                if (!doTree)
                {
                    xmlColorer.ListNodeState = pvNodeStates;
                }
            }
            // Runs whether or not the update was cancelled, so the next keystroke is always
            // released.
            readyForNextKeydown(wasCancelled, textOffset);

            bool doAutomaticUpdate = false;
            if (wasCancelled == false)
            {
                XmlParseError xpe = CheckEditedXml();
                // With the checker on, the selection is handled again. If the colorer holds a
                // next-tag index, its timer is started with 500 so that the rest of the text is
                // updated later.
                if (xh.EnableChecker)
                {
                    this.HandleSelectionChange(-1);
                    if (xmlColorer.CachedNextTagIndex > -1)
                    {
                        xmlColorer.CachedNextTagIndex = 0;
                        xmlColorer.InitUpdaterTimer(500);
                        doAutomaticUpdate = true;
                    }
                }
            }
            // If a next-tag index is still pending and no timer run was set up, the colorer is
            // flagged as having a skipped update. When the run was cancelled, this is the previous
            // colorer.
            if (xmlColorer.CachedNextTagIndex > -1 && !doAutomaticUpdate)
            {
                xmlColorer.UpdateWasDisabled = true;
            }
            return retVal;
        }

        /// <summary>
        /// Keeps the cached node list in step with an edit of adjusterOffset characters at
        /// adjusterStart. For elements, it first grows the selected node's name and start-tag
        /// lengths. It then shifts the limits of the later nodes through the colorer. An exception
        /// at any step ends the method quietly, and the adjustments already made stay in place.
        /// </summary>
        private void AdjustLight(AllNodes.SubType subType, int adjusterOffset, CoupleType coupleType, int adjusterStart)
        {
            List<AllNodes> locAll = xmlColorer.ListAllNodes;
            try
            {
                if (selectedNode.Type == AllNodes.NodeType.Element || selectedNode.Type == AllNodes.NodeType.EmptyElement)
                {
                    if (subType == AllNodes.SubType.Start || (subType == AllNodes.SubType.End && coupleType != CoupleType.none))
                    {
                        //we need the element prefix,if any, to be factored in our offset
                        int countToNamecharEnd = 0;
                        // Counts the inserted characters up to the first whitespace after the old
                        // name end. For example, typing "c x" after "<ab" adds 1 to NameLength,
                        // because the space ends the name.
                        for (int i = 0; i < adjusterOffset; i++)
                        {
                            if (Char.IsWhiteSpace(richTextBox1.Text[selectedNode.NameLength + selectedNode.Start + 1 + i]))
                            {
                                break;
                            }
                            countToNamecharEnd++;
                        }

                        locAll[selectedNode.SelfIndex].NameLength += countToNamecharEnd;
                    }
                    // The start-tag length grows by the whole offset for edits in the start tag or
                    // its attribute block. It also grows when a change in the end tag was coupled
                    // back to the start tag.
                    if (subType == AllNodes.SubType.Start || subType == AllNodes.SubType.AttBlock ||
                        (subType == AllNodes.SubType.End && coupleType == CoupleType.end) )
                    {
                        locAll[selectedNode.SelfIndex].StartTagLength += adjusterOffset;
                    }
                }
                // For coupled edits, both tags move. A start-tag edit shifts from adjusterStart,
                // and an end-tag edit shifts from just after the '<' of the selected node.
                if (coupleType == CoupleType.start)
                {
                    xmlColorer.AdjustNodeLimitsCouple(adjusterStart, selectedNode, adjusterOffset, locAll);
                }
                else if(coupleType == CoupleType.end)
                {
                    xmlColorer.AdjustNodeLimitsCouple(selectedNode.Start + 1, selectedNode, adjusterOffset, locAll);
                }
                else if (coupleType == CoupleType.none)
                {
                    debugBuilderAppendLine("*---AdjustLight: " + adjusterStart + " Offset: " + adjusterOffset);
                    xmlColorer.AdjustNodeLimits(adjusterStart, adjusterOffset, locAll);
                }
            }
            catch { }
        }

        public bool XmlCheckEnabled
        {
            get
            {
                return xh.EnableChecker;
            }
        }

        /// <summary>
        /// Returns true, after resetting all editor state, only when the text box is empty.
        /// </summary>
        public bool ClearControlsIfNoText()
        {
            if (richTextBox1.TextLength == 0)
            {
                ClearControls();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resets selection tracking, the element marker, both grids, the XPath box and the
        /// colorer's node lists. The tree is cleared only when the node list exists.
        /// refreshLocalTextCopy runs after the lists are emptied.
        /// </summary>
        private void ClearControls()
        {
            debugBuilder.Length = 0;
            textChangeKeyCount = 0;
            handledTextChangeKeyCount = 0;
            selectedLineCharPos = 0;
            this.selectedHoldingElement = null;
            this.selectedNode = null;
            this.currentSelectionStart = 0;
            this.prevSelectionStart = 0;
            this.currentSelectionText = "";
            this.currentTreeNode = null;
            this.selectedLineCharPosEnd = 0;
            xForm.ElementMarkerVisible = false;
            xForm.HideElementMarker();

            xForm.GridResults.DataSource = null;
            xForm.AttributesGrid.DataSource = null;

            if(this.sFlex != null)
            {
                sFlex.ClearVariables();
            }
            xForm.XPathLocationBox.Text = "";

            if (xmlColorer.ListAllNodes != null)
            {
                xmlColorer.ListAllNodes.Clear();
                xmlColorer.ListAllMainNodes.Clear();
                xmlColorer.ListAllElements.Clear();
                xmlColorer.refreshLocalTextCopy();
                if (xForm.ElementTree.Nodes.Count > 0)
                {
                    xForm.ElementTree.Nodes.Clear();
                }

            }
        }

        /// <summary>
        /// Renames the current tree node to the element name now in the text. It does this only
        /// when the tree selection and the element index are both the same as before the edit, so a
        /// typed name change shows in the tree without a rebuild.
        /// </summary>
        private void MinorTreeUpdates(TreeNode prevTn, AllNodes prevNode)
        {
            if (this.selectedNode != null)
            {
                if (currentTreeNode != null && (object)currentTreeNode == (object)prevTn && selectedNode.ElementIndex == prevNode.ElementIndex)
                {
                    int start = this.selectedNode.Start + 1;
                    int length = this.selectedNode.NameLength;
                    // The name must lie wholly inside the text and be non-empty before it is
                    // copied. This guards the Substring call.
                    if (start + length < richTextBox1.TextLength && length > 0)
                    {
                        xForm.ElementTree.BeginUpdate();
                        currentTreeNode.Text = richTextBox1.Text.Substring(start, length);
                        xForm.ElementTree.EndUpdate();
                    }
                }
            }
        }

        void richTextBox1_Enter(object sender, EventArgs e)
        {
            sFlex.XmlEditor_Enter();
        }

        void richTextBox1_DoubleClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Copies the selected element's start-tag name over its end-tag name while redraw is
        /// frozen and the scroll position is saved. It then records a pair of linked undo entries
        /// for the two changes. Any exception skips the rest, but the scroll position is still
        /// restored and the control is still unfrozen.
        /// </summary>
        private void NewCoupleTags(int origStartPos, string newText, int adjusterOffset, ChangedText.Action actionType)
        {
            FlexPath.SlimFlex.freezeControl(richTextBox1);
            rtbScroller.SaveScroll(this);
            lastCouplePos = richTextBox1.SelectionStart;
            try
            {
                int endTagSelStart = 0;
                string replacementText = "";
                int lengthOfEndTagText = 0;
                GetAdjustedTagData(adjusterOffset, out endTagSelStart, out lengthOfEndTagText, out replacementText);

                int curStart = richTextBox1.SelectionStart;
                // The end-tag name is given maroon and written over with the start-tag name. The
                // caret then returns to where the user was typing.
                richTextBox1.Select(endTagSelStart, lengthOfEndTagText);
                string replacedText = richTextBox1.SelectedText;

                richTextBox1.SelectionColor = Color.Maroon;
                richTextBox1.SelectedText = replacementText;
                richTextBox1.SelectionStart = curStart;

                //*************Create undo entries for both tags
                ChangedText secondChange = new ChangedText(endTagSelStart, replacedText, ChangedText.Action.type);
                debugBuilderAppendLine(string.Format("* Do Couple: ChangeStack"));

                // The second entry's ChangeStart is the end of the new end-tag name, while its
                // Text keeps the replaced old name.
                secondChange.ChangeStart = (int)endTagSelStart + replacementText.Length;
                int diff = curStart - (selectedNode.Start + 1);

                // Links the top undo entry and the second entry by CoupleId before both are marked
                // as a couple.
                ChangeUndoData(adjusterOffset, replacedText, diff, secondChange);

                undoStack.Peek().DoCouple = ChangedText.CoupleType.first;

                secondChange.DoCouple = ChangedText.CoupleType.second;
                secondChange.CoupleId = undoStack.Peek().CoupleId;
                undoStack.Push(secondChange);
            }
            catch { }

            rtbScroller.ResetScroll(richTextBox1.Handle);
            FlexPath.SlimFlex.unFreezeControl(richTextBox1);
            richTextBox1.Refresh();
        }
        /// <summary>
        /// Finds the start-tag name and the span of the end-tag name. For "&lt;abc&gt;x&lt;/ab&gt;"
        /// with Start 0, End 10 and adjusterOffset 1, the name runs from 1 up to '&gt;' at 4,
        /// giving "abc". The last '&lt;' at or before 9 is at 6, so the end name starts at 8 and
        /// runs to '&gt;' at 10, a length of 2.
        /// </summary>
        private void GetAdjustedTagData(int adjusterOffset,
            out int endTagSelStart, out int lengthOfEndTagText, out string replacementText)
        {
            endTagSelStart = 0;
            lengthOfEndTagText = 0;
            replacementText = "";
            try
            {
                //get adjusted tag length
                int nodeEndPos =
                    richTextBox1.Text.IndexOfAny(new char[] { '>', ' ', '\n', '\t' }, selectedNode.Start + 1);

                int lengthSelectedMinusAtts = nodeEndPos - (selectedNode.Start + 1);
                replacementText = richTextBox1.Text.Substring(selectedNode.Start + 1, lengthSelectedMinusAtts);
                // Searches backward from End minus 2 plus the offset, so that a tag which grew or
                // shrank is still found. The +2 then skips past "</".
                endTagSelStart = richTextBox1.Text.LastIndexOf('<', selectedNode.End - 2 + adjusterOffset);
                endTagSelStart = (int)endTagSelStart + 2;
                int endTagEndPos =
                    richTextBox1.Text.IndexOfAny(new char[] { '>', '\n', ' ', '\t' }, endTagSelStart);
                lengthOfEndTagText = endTagEndPos - endTagSelStart;
            }
            catch { }

            debugBuilderAppendLine(string.Format("* --- adjusted tag data -----"));
            debugBuilderAppendLine(string.Format("* endTagSelStart " + endTagSelStart));
            debugBuilderAppendLine(string.Format("* lengthOfEndTagText " + lengthOfEndTagText));
            debugBuilderAppendLine(string.Format("* replacementText " + replacementText));
        }

        public enum CoupleType
        {
            none = 0,
            start,
            end
        }

        /// <summary>
        /// If the text moved forward and the character at the new caret is '&lt;', the method
        /// returns CoupleType.none at once.
        /// </summary>
        private CoupleType CoupleTags(
            int newTextPosShift, int newSelStart, string newText, ChangedText.Action actionType)
        {
            CoupleType ai = CoupleType.none;
            try
            {
                if (newTextPosShift > 0)
                {
                    char c = richTextBox1.Text[newSelStart];
                    if (c == '<') return ai;
                }

                AllNodes an = this.selectedNode;
                FlexPath.SlimFlex.freezeControl(richTextBox1);

                try
                {
                    if (ai != CoupleType.none)
                    {
                        richTextBox1.SelectionStart = newSelStart; ;
                    }
                }
                catch { }
                finally
                {
                    FlexPath.SlimFlex.unFreezeControl(richTextBox1);
                    richTextBox1.Refresh();
                }
            }
            catch { }
            return ai;
        }

        /// <summary>
        /// Reads the element name straight from the text as NameLength characters after the '&lt;'.
        /// It returns "" for a null node or when the range falls outside the text.
        /// </summary>
        private string GetDisplayedElementName(AllNodes inNode)
        {
            string name = "";
            try
            {
                if (inNode != null)
                {
                    name = richTextBox1.Text.Substring(inNode.Start + 1, inNode.NameLength);
                }
            }
            catch { }
            return name;
        }

        /// <summary>
        /// Returns null when the selected node has no parent index or the index is outside the node
        /// list.
        /// </summary>
        private AllNodes GetParentElement()
        {
            AllNodes parNode = null;
            if (selectedNode.ParentIndex > -1 && selectedNode.ParentIndex < xmlColorer.ListAllNodes.Count)
            {
                try
                {
                    parNode = xmlColorer.ListAllNodes[selectedNode.ParentIndex];
                }
                catch { }
            }
            return parNode;
        }

        /// <summary>
        /// Turns a completion type into the text to insert and the caret shift. DoAutoWrite then
        /// writes the text and records the undo entry. A shift of -1 leaves the caret after the
        /// inserted text. Any other shift puts the caret that many characters past the insertion
        /// point.
        /// </summary>
        public void DoAutoComplete(string elName, CompleteType compType)
        {
            int shiftSelect = 0;
            bool okToGo = true;
            string selectedText = "";
            bool selectedEmptyElement = false;

            switch (compType)
            {
                case CompleteType.none:
                    okToGo = false;
                    break;

                // Removes the character before the caret and selects elName.Length characters from
                // the caret. DoAutoWrite overwrites that selection with "/>" and puts the caret
                // after it. The freeze here is undone at the end of the method.
                case CompleteType.emptyElementChange:
                    FlexPath.SlimFlex.freezeControl(richTextBox1);
                    selectedEmptyElement = true;
                    richTextBox1.Select(richTextBox1.SelectionStart - 1, 1);
                    richTextBox1.SelectedText = "";
                    richTextBox1.SelectionLength = elName.Length;
                    selectedText = "/>";
                    shiftSelect = 2;
                    break;

                case CompleteType.closeEmptyElement:
                    selectedText = ">";
                    shiftSelect = 1;
                    break;

                case CompleteType.middelNewLine:
                    selectedText = "\n";
                    break;

                // For root, the caret lands one character in, which is on the blank line between
                // the start tag and the new end tag.
                case CompleteType.root:
                    shiftSelect = 1;
                    selectedText = "\n\n</" + elName + ">";
                    break;

                case CompleteType.afterText:
                    selectedText = "</" + elName + ">";
                    break;

                case CompleteType.afterNewLine:
                    selectedText = "\n</" + elName + ">";
                    break;

                case CompleteType.closeTag:
                    selectedText = elName + ">";
                    shiftSelect = -1;
                    break;

                // Takes the name of the first entry in the element list from the text and
                // completes "</" with that name.
                case CompleteType.closeRootTag:
                    int rootElementIndex = xmlColorer.ListAllElements[0];
                    AllNodes rootNode = xmlColorer.ListAllNodes[(int)rootElementIndex];
                    string rootName = richTextBox1.Text.Substring(rootNode.Start + 1, rootNode.NameLength);
                    selectedText = rootName + ">";
                    shiftSelect = -1;
                    break;

                case CompleteType.totalCloseTag:
                    selectedText = "</" + elName + ">";
                    break;

                case CompleteType.attValueQuotes:
                    shiftSelect = 1;
                    selectedText = elName;
                    break;

                case CompleteType.closeComment:
                    shiftSelect = 1;
                    selectedText = "  -->";
                    break;

                case CompleteType.closePi:
                    selectedText = " ?>";
                    break;

                // okToGo stays true with empty text, so DoAutoWrite still pushes an undo entry but
                // writes nothing.
                case CompleteType.newElementNode:
                    break;

                case CompleteType.closeCdata:
                    selectedText = "]]>";
                    break;

                // Completes "<![" into a CDATA section. The caret moves 6 characters in, which is
                // between the brackets where the content goes.
                case CompleteType.closeCdataPart:
                    selectedText = "CDATA[]]>";
                    shiftSelect = 6;
                    break;

                case CompleteType.indentSpaces:
                    selectedText = elName;
                    shiftSelect = selectedText.Length;
                    break;

                default:
                    okToGo = false;
                    break;
            }

            if (okToGo)
            {
                DoAutoWrite(selectedText, shiftSelect);
            }
            if (selectedEmptyElement)
            {
                FlexPath.SlimFlex.unFreezeControl(richTextBox1);
                richTextBox1.Refresh();
            }
        }

        public void SetXmlIsSaved(bool val)
        {
            this.xmlIsSaved = val;
        }

        public bool XmlIsSaved
        {
            get
            {
                return this.xmlIsSaved;
            }
        }

        /// <summary>
        /// Acts only on a real change of value. Setting it to false highlights the XPath refresh
        /// button, and setting it to true clears the highlight.
        /// </summary>
        public bool XmlIsRefreshed
        {
            get
            {
                return this.xmlIsRefreshed;
            }
            set
            {
                if (this.xmlIsRefreshed == !value)
                {
                    this.xmlIsRefreshed = value;
                    xForm.HighlightXPathRefreshButton(!this.xmlIsRefreshed);
                }
            }
        }

        /// <summary>
        /// Pushes an undo entry that holds the selected text about to be overwritten and the end of
        /// the insertion. This entry comes first, so undo can restore the replaced text.
        /// </summary>
        private void DoAutoWrite(string elName, int shiftSelect)
        {
            int curStart = richTextBox1.SelectionStart;
            ChangedText ctx = new ChangedText(curStart, "", ChangedText.Action.type);

            ctx.Text = this.richTextBox1.SelectedText;
            ctx.ChangeStart = curStart + elName.Length;
            this.LastKeydownSelection = ctx.ChangeStart;
            undoStack.Push(ctx);
            // The end tag is written in three pieces. Setting SelectionColor on an empty selection
            // colours the next insertion, so the name comes out maroon, ">" comes out blue, and
            // "</" keeps the current colour. Substring(2, Length - 3) assumes the text ends with
            // ">".
            if (elName.StartsWith("</"))
            {
                richTextBox1.SelectedText = "</";
                richTextBox1.SelectionColor = Color.Maroon;
                richTextBox1.SelectedText = elName.Substring(2, elName.Length - 3);
                richTextBox1.SelectionColor = Color.Blue;
                richTextBox1.SelectedText = ">";
            }
            else
            {
                richTextBox1.SelectedText = elName;
            }
            if (shiftSelect > -1)
            {
                richTextBox1.SelectionStart = curStart + shiftSelect;
            }
        }

        /// <summary>
        /// Sets the insertion colour before writing, so the quote character takes inColor. The
        /// caret then moves to one character before the insertion point.
        /// </summary>
        private void DoAutoWriteColorQuote(string quoteChar, Color inColor)
        {
            int curStart = richTextBox1.SelectionStart;
            richTextBox1.SelectionColor = inColor;

            ChangedText ctx = new ChangedText(curStart, "", ChangedText.Action.type);
            ctx.ChangeStart = curStart + quoteChar.Length;
            undoStack.Push(ctx);

            richTextBox1.SelectedText = quoteChar;
            richTextBox1.SelectionStart = curStart - 1;
        }

        /// <summary>
        /// Compares the selected element's start-tag name with its end-tag name after an edit of
        /// offset characters and, when they differ, copies the edited one over the other. The code
        /// reads End as the index just past the element's final '&gt;'. It returns start or end to
        /// say which tag was edited, or none when nothing was coupled.
        /// </summary>
        private CoupleType OldAutoCompleteEndTag(AllNodes an, int offset, AllNodes.SubType subType)
        {
            CoupleType didWork = CoupleType.none;
            try
            {
                int endPos = an.End + offset;
                debugBuilderAppendLine(string.Format("* Start substring: {0} offset: {1}",
                    richTextBox1.Text.Substring(an.Start + 1, an.NameLength + offset), offset));

                // Gives up when the caret is outside the element's span. For an end-tag edit, it
                // also gives up when the caret is not inside the element's last tag.
                if (richTextBox1.SelectionStart < selectedNode.Start || richTextBox1.SelectionStart > endPos)
                {
                    debugBuilderAppendLine(string.Format("* sanity check fail"));
                    return didWork;
                }

                int position = richTextBox1.Text.LastIndexOf('<', endPos - 1);
                int position2;

                if (subType == AllNodes.SubType.End)
                {
                    position2 = richTextBox1.Text.LastIndexOf('<', richTextBox1.SelectionStart);
                    if (position2 != position)
                    {
                        debugBuilderAppendLine(string.Format("* sanity check2 fail"));
                        return didWork;
                    }
                }

                int rtbLength = richTextBox1.Text.IndexOfAny(new char[] { '>', ' ', '\n', '\t' }, an.Start + 1);
                if (position > -1 && rtbLength > -1)
                {
                    // Example: in "<abc>x</ab>" with End 10 and offset 1, endPos is 11 and the
                    // last '<' is at 6. The end name is read from 8 with length 2, giving "ab".
                    // The start name runs from 1 to the ' ' or '>' at 4, giving "abc".
                    position = position + 2; //skip "</"
                    string rtbEndVal2 = richTextBox1.Text.Substring(position, endPos - 1 - position);

                    string rtbEndValLimited =
                       richTextBox1.Text.Substring(an.Start + 1, rtbLength - (an.Start + 1));

                    // The character just before the end name must be '/', as at index 7 in the
                    // example. Otherwise this is not a closing tag and nothing is coupled.
                    char c = richTextBox1.Text[(int)endPos - 2 - rtbEndVal2.Length];
                    if (c != '/' && rtbEndVal2 != "") return didWork;

                    if (rtbEndVal2 != rtbEndValLimited)
                    {
                        bool okToGo = false;
                        // An empty name on either side is always copied across. Otherwise the copy
                        // is made only if the side being overwritten does not begin with
                        // whitespace.
                        if (rtbEndVal2 == "" || rtbEndValLimited == "")
                        {
                            okToGo = true;
                        }
                        else
                        {
                            if (subType == AllNodes.SubType.Start)
                            {
                                okToGo = !Char.IsWhiteSpace(rtbEndVal2[0]);
                            }
                            else
                            {
                                okToGo = !Char.IsWhiteSpace(rtbEndValLimited[0]);
                            }
                        }

                        if (okToGo)
                        {
                            int pos; int rtbTextMatchLength;
                            string coupledText;
                            int diff; 
                            // For a start-tag edit, the end name at pos is overwritten with the
                            // start name, turning the example into "<abc>x</abc>". For an end-tag
                            // edit, the start name is overwritten with the end name.
                            if (subType == AllNodes.SubType.Start)
                            {
                                diff = richTextBox1.SelectionStart - (an.Start + 1);
                                didWork = CoupleType.start;
                                pos = position; rtbTextMatchLength = rtbEndVal2.Length;
                                coupledText = rtbEndValLimited;
                            }
                            else
                            {
                                diff = richTextBox1.SelectionStart - position;
                                didWork = CoupleType.end;
                                pos = (int)an.Start + 1; rtbTextMatchLength = rtbEndValLimited.Length;
                                coupledText = rtbEndVal2;
                            }
                            string newText = GetOffsetText(offset, coupledText, diff);

                            //***************replace end tag text with matched attributes version
                            string rtbTextMatch = "";
                            try
                            {
                                richTextBox1.Select(pos, rtbTextMatchLength);
                                rtbTextMatch = richTextBox1.SelectedText;
                                debugBuilderAppendLine(string.Format("* Start tag: {0}, End tag: {1}",
                                    rtbEndValLimited, rtbEndVal2));
                                // Text copied into or out of an empty name is written in brown.
                                if (rtbEndVal2 == "" || rtbEndValLimited == "")
                                {
                                    richTextBox1.SelectionColor = Color.Brown;
                                }
                                richTextBox1.SelectedText = coupledText;
                            }
                            catch { }

                            //*************Create undo entries for both tags
                            ChangedText secondChange = new ChangedText(pos, rtbTextMatch, ChangedText.Action.type);
                            debugBuilderAppendLine(string.Format("* Do Couple: ChangeStack"));
                            undoStack.Peek().DoCouple = ChangedText.CoupleType.first;

                            secondChange.ChangeStart = pos + coupledText.Length;
                            if (newText != string.Empty)
                            {
                                secondChange.Text = newText;
                            }
                            secondChange.DoCouple = ChangedText.CoupleType.second;
                            undoStack.Push(secondChange);
                        }
                        else
                        {
                            debugBuilderAppendLine(string.Format("* not oktogo"));
                        }
                    }
                }
            }
            catch { }
            return didWork;
        }
        /// <summary>
        /// If the top entry is already the first of a couple, and its id is the current
        /// cachedCoupleId, its CoupledOriginalText is moved into the second entry. Otherwise a new
        /// couple id is issued and stamped on the top entry.
        /// </summary>
        private void ChangeUndoData(int offset, string newText, int diff, ChangedText secondChange)
        {
            if (undoStack.Peek().DoCouple == ChangedText.CoupleType.first)
            {
                try
                {
                    ChangedText ct = undoStack.Peek();
                    ChangedText.Action actionType = ct.ActionType;
                    if (ct.CoupleId != cachedCoupleId) return;
                    secondChange.Text = ct.CoupledOriginalText;
                }
                catch { }
                return;
            }
            cachedCoupleId++;
            undoStack.Peek().CoupleId = cachedCoupleId;
        }

        /// <summary>
        /// Rebuilds the text the second undo entry should hold when the top entry is already marked
        /// first. Typing of one character or less gives the typed span when the caret sits at its
        /// ChangeStart. A delete or backspace of more than one character inserts the removed text
        /// at diff. For example, "abc", diff 1 and "xy" give "axybc".
        /// </summary>
        private string GetOffsetText(int offset, string newText, int diff)
        {
            string newTextChanged = "";
            if (undoStack.Peek().DoCouple != ChangedText.CoupleType.first) return "";

            try
            {
                ChangedText ct = undoStack.Peek();
                ChangedText.Action actionType = ct.ActionType;
                switch (actionType)
                {
                    case ChangedText.Action.type:
                        if (offset > 1)
                        {
                            return "";
                        }

                        if (richTextBox1.SelectionStart == ct.ChangeStart)
                        {
                            int addLength = ct.ChangeStart - ct.Start;
                            newTextChanged = richTextBox1.Text.Substring(ct.Start, addLength);
                        }
                        break;

                    case ChangedText.Action.delete:
                        if (offset < -1)
                        {
                            string deletedText = undoStack.Peek().Text;
                            if (diff == newText.Length)
                            {
                                newTextChanged = newText + deletedText;
                            }
                            else
                            {
                                newTextChanged = newText.Remove(diff) + deletedText + newText.Substring(diff);
                            }
                        }
                        break;

                    case ChangedText.Action.back:
                        if (offset < -1)
                        {
                            string backSpacedText = ct.Text;
                            if (diff == newText.Length)
                            {
                                newTextChanged = newText + backSpacedText;
                            }
                            else
                            {
                                newTextChanged = newText.Remove(diff) + backSpacedText + newText.Substring(diff);
                            }
                        }
                        break;

                    default:
                        return "";
                }
            }
            catch { }
            return newTextChanged;
        }

        public KeyValuePair<int, char> LastTypedChar
        {
            get
            {
                return this.lastTypedChar;
            }
        }

        /// <summary>
        /// Keeps the previous last typed character and records the new one. The new one is the
        /// final character of the inserted text with its caret position. Empty text changes
        /// nothing.
        /// </summary>
        private void UpdateLastTypedData(int newSelStart, string newText)
        {
            if (newText != "")
            {
                this.lastlastTypedChar = this.lastTypedChar;
                this.lastTypedChar = new KeyValuePair<int, char>(newSelStart, newText[newText.Length - 1]);
            }
        }

        public void ReadyForTextChange()
        {
            this.ReadyForTextChange(-1, "");
        }

        /// <summary>
        /// Runs before every text edit. It marks the file dirty once, flags the XPath results as
        /// stale, and pushes an undo entry holding the current selection, or the given start and
        /// text when start is not -1. It also stops the colorer's timer and clears the redo stack,
        /// since a new edit ends any redo chain.
        /// </summary>
        public void ReadyForTextChange(int start, string txt)
        {
            this.multiLineIndentOffset = 0;
            this.autoTypeUndoOffset = 0;
            this.findTextIsDirty = true;

            if (xmlIsSaved == true)
            {
                frmMainLocal.IndicateXmlFileDirty(this);
                SetXmlIsSaved(false);
            }
            this.XmlIsRefreshed = false;

            ChangedText ct;
            if (start == -1)
            {
                ct = new ChangedText(this.richTextBox1.SelectionStart, 
                    this.richTextBox1.SelectedText, ChangedText.Action.type);
            }
            else
            {
                ct = new ChangedText(start, txt, ChangedText.Action.type);
            }
            undoStack.Push(ct);

            xmlColorer.DisableUpdaterTimer();
            ClearRedoStack();
        }

        /// <summary>
        /// Same bookkeeping as ReadyForTextChange but without pushing an undo entry.
        /// </summary>
        public void ReadyForMove()
        {
            this.multiLineIndentOffset = 0;
            this.autoTypeUndoOffset = 0;
            this.findTextIsDirty = true;
            if (xmlIsSaved == true)
            {
                frmMainLocal.IndicateXmlFileDirty(this);
                SetXmlIsSaved(false);
            }

            this.XmlIsRefreshed = false;
            xmlColorer.DisableUpdaterTimer();
            ClearRedoStack();
        }

        /// <summary>
        /// Clears the error grid and hides the error button when there is no error, or when the
        /// current error is of the given type. An error of any other type stays shown.
        /// </summary>
        public void CancelSchemaError(XmlForm.XmlErrorType inType)
        {
            if (this.currentXmlParseError == null)
            {
                xForm.ClearXmlErrorGrid();
                xForm.SetXmlErrorButtonVisible(XmlForm.XmlErrorType.None);
            }
            else if (this.currentXmlParseError.ErrorType == inType)
            {
                this.currentXmlParseError = null;
                xForm.ClearXmlErrorGrid();
                xForm.SetXmlErrorButtonVisible(XmlForm.XmlErrorType.None);
            }

        }

        /// <summary>
        /// Refreshes the undo and redo buttons even when there is no redo stack.
        /// </summary>
        public void ClearRedoStack()
        {
            if (redoStack != null)
            {
                redoStack.Clear();
            }
            this.UpdateUndoButtons();
        }

        public enum TextColor
        {
            other,
            maroon,
            grey,
            green,
            black,
            olive,
            blue,
            brown,
            red,
            piBlue,
            darkGreen,
            entityRef
        }

        enum TextChangeInfo
        {
            delete = 0,
            backSpace = 1,
            add = 2,
            tagAdded = 3,
            tagDeleted = 4,
            addLastEnterInNodeChain = 5,
            deleteLastEnterInNodeChain = 6,
            moveInsert = 7,
            undo = 8,
            redo = 9
        }

        enum KeydownCharType
        {
            unknown = 0,
            startTag,
            endTag,
            letter,
            whitespace,
            tokenChar,
            closeTagSlash,
            SHIFT,
            attributeEquals
        }

        public enum RepeatKeyType
        {
            none = 0,
            back,
            delete,
            sQuote,
            dQuote
        }

        /// <summary>
        /// Describes a pending copy or drag: the source range, whether it came from inside the
        /// editor, the text, and the target range.
        /// </summary>
        struct DragData
        {
            public int start;
            public int length;
            public bool isInternal;
            public string text;
            public bool isActive;
            public int targetStart;
            public int targetEnd;
        }

        public enum InkEditStatus
        {
            yes = 0,
            no = 1,
            unknown = 2
        }

        public enum expectedNodes
        {
            none = 0,
            attributeContentMover,
            attributeContentChanger,
            elementLimitMover,
            commentLimitMover,
            piLimitMover,
        }

        private struct BoxDimensions
        {
            /// <summary>
            /// BottomMissing starts false, BottomExtended starts at -1 and InitialTop starts at 0.
            /// Every other field comes from the arguments.
            /// </summary>
            public BoxDimensions(int inLeft, int inTop, int inHeight, int inWidth, bool inIsVertical, Point inScrollPos, Color inColor)
            {
                this.Top = inTop;
                this.Left = inLeft;
                this.Height = inHeight;
                this.Width = inWidth;
                this.Vertical = inIsVertical;
                this.BoxColor = inColor;
                this.BottomMissing = false;
                this.BottomExtended = -1;
                this.InitialTop = 0;
                this.ScrollPosition = inScrollPos;
            }
            public string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Left: " + Left);
                sb.AppendLine("Top: " + Top);
                sb.AppendLine("Height" + Height);
                sb.AppendLine("Width: " + Width);
                sb.AppendLine("Vertical: " + Vertical.ToString());
                sb.AppendLine("BottomMissing: " + BottomMissing);
                sb.AppendLine("BottomExtended: " + BottomExtended);
                sb.AppendLine("Scroll Pos: " + ScrollPosition.ToString());
                return sb.ToString();
            }
            public int InitialTop;
            public int Top;
            public int Left;
            public int Height;
            public int Width;
            public bool Vertical;
            public bool BottomMissing;
            public int BottomExtended;
            public Point ScrollPosition;
            public System.Drawing.Color BoxColor;
        }
        /// <summary>
        /// Position and width of an error box, together with the scroll position they were measured
        /// at.
        /// </summary>
        private struct ErrorBoxData
        {
            public int Top;
            public int Left;
            public int Width;
            public Point ScrollPosition;

            public ErrorBoxData(int inLeft, int inTop, int inWidth, Point inScrollPos)
            {
                this.Top = inTop;
                this.Left = inLeft;
                this.Width = inWidth;
                this.ScrollPosition = inScrollPos;
            }
        }

    }
}
