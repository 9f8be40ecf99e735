using System;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using FlexPath;

namespace XmlTester
{
    public partial class XmlEditor
    {
        #region undo/redo/paste methods

        /// <summary>
        /// Maps a key event to a KeydownCharType. The categories whitespace, startTag, endTag and
        /// closeTagSlash are the ones UpdateUndoStack tests through LastKeydownChar to decide where
        /// one undo run ends and the next begins.
        /// </summary>
        private static KeydownCharType CategorizeKeyDownType(KeyEventArgs e)
        {
            KeydownCharType type = KeydownCharType.unknown;
            if (e.KeyCode == Keys.Shift)
            {
                return KeydownCharType.SHIFT;
            }
            // For .Net, shift-comma gives '<', and shift-period gives '>'. 
            if (e.Shift)
            {
                // With Shift held, comma and period produce '<' and '>' and are reported as tag
                // delimiters. Any other shifted key leaves type unknown and falls through to the
                // unshifted tests below, so Shift+A is still classified as a letter.
                switch (e.KeyCode)
                {
                case Keys.Oemcomma:
                    type = KeydownCharType.startTag;
                    break;
                case Keys.OemPeriod:
                    type = KeydownCharType.endTag;
                    break;
                case Keys.OemMinus:
                    type = KeydownCharType.unknown;
                    break;
                default:
                    type = KeydownCharType.unknown;
                    break;
                }
                if (type != KeydownCharType.unknown)
                {
                    return type; 
                }
            }

            // Only an unmodified '/' counts as the closing-tag slash. Shift+'/' falls to the final
            // else and stays unknown, because OemQuestion lies above the letter range tested next.
            if (e.KeyCode == Keys.OemQuestion && e.Modifiers == Keys.None)
            {
                type = KeydownCharType.closeTagSlash;
            }
            else if (e.KeyCode > Keys.D9 && e.KeyCode < Keys.LWin) 
            {
                 // The range starts just above D9, so digits are excluded, and ends below LWin. It
                 // covers A through Z. Numeric keypad and OEM punctuation keys are not letters
                 // here.
                 type = KeydownCharType.letter;
            }
            else if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Tab || e.KeyCode == Keys.Enter)
            {
                type = KeydownCharType.whitespace;
            }
            else 
            {
                type = KeydownCharType.unknown;
            }

            return type; 
        }

        /// <summary>
        /// Stops the key-down timer and clears onKeyDownTimer. If the timer was never created, the
        /// flag is left as it is.
        /// </summary>
        private void KeyDownTimerStop()
        {
            if (keyDownTimer != null)
            {
                keyDownTimer.Stop();
                onKeyDownTimer = false;
            }
        }
        /// <summary>
        /// Marks the key as handled and suppresses the key press, so the text box does not also
        /// insert the character after the code has made its own change.
        /// </summary>
        private void ResetKeyDown(KeyEventArgs e)
        {
            e.Handled = true;
            e.SuppressKeyPress = true;
            debugKey = 0;
        }

        /// <summary>
        /// Any new edit empties the redo stack. The file is reported dirty to the main form only on
        /// the change from saved to unsaved, so repeated edits do not notify it again.
        /// </summary>
        private void TextChangedActions()
        {
            ClearRedoStack();
            if (xmlIsSaved)
            {
                frmMainLocal.IndicateXmlFileDirty(this);
                SetXmlIsSaved(false);
            }
            // Indicate we need to refresh the Xml if the user tries a controller function
            XmlIsRefreshed = false;
        }
        #endregion

        #region Block tabs and comments

        /// <summary>
        /// Indents or outdents to a 4-column grid, measured from the start of the line. The column
        /// is the distance from the previous '\n'. For example, a caret 6 characters past a newline
        /// has spOffset 2: Tab inserts 2 spaces to reach column 8, and Shift-Tab removes up to 2 to
        /// reach column 4. PrepareBlockSelection first trims newlines from the ends of the
        /// selection.
        /// </summary>
        public void HandleTabKey(KeyEventArgs e) 
        {
            // move to start of selection, and count spaces until next tab point
            // so tab moves to next multiple of 4 ; shift-tab moves to prev multiple of 4
            bool selChanged = false;
            int selPos = PrepareBlockSelection(ref selChanged);

            // The backward search for the line start is limited to 100 characters. Near the start
            // of the text the count is reduced so that the search window stays inside the string.
            int testCount = 100;
            if (selPos < testCount)
            {
                testCount = selPos - 1;
            }
            // If no newline is found in the window (on the first line, or on a line more than 100
            // characters long), prevNline is -1 and the key does nothing.
            int prevNline = selPos > 0 ? richTextBox1.Text.LastIndexOf('\n', selPos - 1, testCount) : -1;
            if (prevNline > -1)
            {
                prevNline++; // step past the (\n)
                // spOffset is the column modulo 4. Columns 5 and 9 both give 1.
                int spOffset = (selPos - prevNline) % 4;

                string selStr = richTextBox1.SelectedText;
                string[] selLines = selStr.Split('\n');

                // Outdent is attempted only past position 4. This also keeps every index that
                // ShiftLeftSingleLine reads, selPos minus 1 through 4, inside the text.
                if (e.Modifiers == Keys.Shift && selPos > 4)
                {
                    // At an exact tab stop the remainder is 0, so Shift-Tab removes a full 4
                    // spaces to reach the previous stop.
                    if (spOffset == 0)
                    {
                        spOffset = 4;
                    }
                    int delCount = 0;
                    // Discards the top undo entry before the outdent records its own. In the
                    // single-line case the entry beneath it then has its Text cleared.
                    undoStack.Pop();
                    if (selLines.Length == 1)
                    {
                        currentSelectionText = "";
                        undoStack.Peek().Text = "";
                        delCount = ShiftLeftSingleLine(selPos, spOffset, delCount);
                    }
                    else
                    {
                        // Multi-lines
                        ShiftLeftMultiLines(selPos, spOffset, selLines);
                    }
                   
                }
                else
                {
                    // Shift to next tab 
                    spOffset = 4 - spOffset;
                    // Tab pads with the spaces needed to reach the next stop. A column of 6 gives
                    // 2 spaces; a column of 8 gives a remainder of 0 and so 4 spaces.
                    string padString = new string(' ', spOffset);
                    if (selLines.Length == 1)
                    {
                        // The selection is collapsed so that a single-line Tab inserts at the
                        // caret instead of replacing the selected text. The undo entry's text and
                        // currentSelectionText are cleared to match.
                        richTextBox1.SelectionLength = 0;
                        undoStack.Peek().Text = "";
                        currentSelectionText = "";
                        richTextBox1.SelectedText = padString;
                    }
                    else
                    {
                        // Indent to next tabpoint for multiple lines. Dup first line of selection
                        ShiftRightMultiLines(selPos, selLines, padString);  
                    }

                }
            }
        }

        /// <summary>
        /// Prefixes every line of the selection with the same padString, which was computed from
        /// the first line's column, and writes the result back in place. The whole indented block
        /// is then reselected so that another Tab can act on it again. Example: "a\nb" with pad "
        /// " becomes "  a\n  b", and the new selection and multiLineIndentOffset are 7.
        /// </summary>
        private void ShiftRightMultiLines(int selPos, string[] selLines, string padString)
        {
            StringBuilder movedLines = new StringBuilder();
            int idx = 0;
            foreach (string li in selLines)
            {
                if (idx != 0)
                {
                    movedLines.Append('\n');
                }
                movedLines.Append(padString);
                movedLines.Append(li);
                idx++;
            }
            richTextBox1.SelectedText = movedLines.ToString();
            richTextBox1.SelectionStart = selPos;
            richTextBox1.SelectionLength = movedLines.Length;
            multiLineIndentOffset = movedLines.Length;
        }

        /// <summary>
        /// Pushes an undo entry holding the original selection, then strips up to spcCount leading
        /// spaces from each line and writes the block back reselected. Only spaces are removed,
        /// never other characters. With spcCount 4, "  x" becomes "x" and "      y" becomes "  y";
        /// a line with no leading space is kept unchanged.
        /// </summary>
        private void ShiftLeftMultiLines(int selPos, int spcCount, string[] selLines)
        {
            ChangedText change = new ChangedText(richTextBox1.SelectionStart,
                            richTextBox1.SelectedText, ChangedText.Action.type);
            change.Text = richTextBox1.SelectedText;
            undoStack.Push(change);

            StringBuilder movedLines = new StringBuilder();
            int idx = 0;
            foreach (string li in selLines)
            {
                int padCount = 0;
                // Multi lines. For lines that get shifted left beyond the first col, 
                // delete left.
                if (idx != 0)
                {
                    movedLines.Append('\n');
                }
                // Counting stops at the first non-space character, at spcCount, or at the end of
                // the line, whichever comes first.
                for (int i = 0; i < spcCount && i < li.Length; i++)
                {
                    if (li[i] == ' ')
                    {
                        padCount++;
                    }
                    else
                        break;
                }
                if (padCount == 0)
                {
                    movedLines.Append(li);
                }
                else
                {
                    movedLines.Append(li.Substring(padCount)); 
                }
                idx++;
            }
            richTextBox1.SelectedText = movedLines.ToString();
            richTextBox1.SelectionStart = selPos;
            richTextBox1.SelectionLength = movedLines.Length;
            richTextBox1.Focus();
            multiLineIndentOffset = movedLines.Length;
        }


        /// <summary>
        /// Deletes up to spcCount spaces directly left of selPos and returns how many were removed.
        /// Counting stops at the first non-space. Example: "ab   c" with the caret before 'c' and
        /// spcCount 4 finds 3 spaces. They are removed as a single backspace-type undo entry and
        /// also appended to keyDownBackSpacedText.
        /// </summary>
        private int ShiftLeftSingleLine(int selPos, int spcCount, int delCount) {
            // Count spaces beside current position up to spcCount
            for (int i = 1; i <= spcCount; i++)
            {
                if (richTextBox1.Text[selPos - i] == ' ')
                {
                    delCount++;
                }
                else
                {
                    break;
                }
            }
            if (delCount > 0)
            {
                // The box is frozen around the select-and-delete pair and refreshed afterwards, so
                // the interim selection is not drawn.
                SlimFlex.freezeControl(richTextBox1);
                string delStr = new string(' ', delCount);
                richTextBox1.SelectionLength = 0;
                ChangedText change = new ChangedText(richTextBox1.SelectionStart,
                    richTextBox1.SelectedText, ChangedText.Action.back);
                change.Text = delStr;
                undoStack.Push(change);
                keyDownBackSpacedText.Append(delStr);
                richTextBox1.Select(selPos - delCount, delCount);
                richTextBox1.SelectedText = "";
                SlimFlex.unFreezeControl(richTextBox1);
                richTextBox1.Refresh();
            }

            return delCount;
        }

        /// <summary>
        /// Trims one '\n' from the start and one from the end of a non-empty selection, so that
        /// splitting it into lines does not yield an empty first or last line.
        /// currentSelectionStart and currentSelectionText are kept in step, and selChanged is set
        /// when either end moves. The end is trimmed only when the selection stops before the end
        /// of the text.
        /// </summary>
        private int PrepareBlockSelection(ref bool selChanged)
        {
            if (richTextBox1.SelectionStart < richTextBox1.TextLength && richTextBox1.SelectionLength > 0)
            {
                if (richTextBox1.Text[richTextBox1.SelectionStart] == 10)
                {
                    richTextBox1.SelectionStart += 1;
                    currentSelectionStart = richTextBox1.SelectionStart;
                    richTextBox1.SelectionLength -= 1;
                    currentSelectionText = richTextBox1.SelectedText;
                    selChanged = true;
                }
            }
            // Read after the leading trim, so the returned position is the first character of the
            // first selected line.
            int selPos = richTextBox1.SelectionStart;
            if (selPos + richTextBox1.SelectionLength < richTextBox1.TextLength && richTextBox1.SelectionLength > 0)
            {
                if (richTextBox1.Text[selPos + richTextBox1.SelectionLength - 1] == 10)
                {
                    richTextBox1.SelectionLength -= 1;
                    currentSelectionText = richTextBox1.SelectedText;
                    selChanged = true;
                }
            }
            return selPos;
        }

        /// <summary>
        /// Removes the comment delimiters around the selected node, or around the comment that
        /// encloses it. The inner newlines that DoComment adds are dropped, and '-\-' is turned
        /// back into '--'. The full text is then re-rendered. If the node is neither a comment nor
        /// inside one, nothing changes.
        /// </summary>
        public void DoUnComment()
        {
            AllNodes commNode = null;
            int cachedStart = richTextBox1.SelectionStart;

            if (selectedNode.InsideComment)
            {
                // Walks backwards from the node just before the selected one to the nearest node
                // of type Comment in xmlColorer.ListAllNodes.
                int idx = selectedNode.SelfIndex - 1; 

                while (xmlColorer.ListAllNodes[idx].Type != AllNodes.NodeType.Comment && idx > -1)
                {
                    idx--;
                }
                if (idx < 0)
                {
                    return;
                }
                commNode = xmlColorer.ListAllNodes[idx];
            }
            else if (selectedNode.Type == AllNodes.NodeType.Comment)
            {
                // indicate comment node is selected
                commNode = selectedNode;
            }
            else
            {
                return;
            }
            int start = commNode.Start; 
            int length = commNode.End - commNode.Start;
            string origText = richTextBox1.Text;
            // "<!--" is 4 characters and "-->" is 3, so the inner text starts 4 in and is 7
            // shorter: "<!--x-->" has length 8 and gives "x". The newlines that Comment puts next to
            // the delimiters go with them.
            string commStr = origText.Substring(start + 4, length - 7) ;
            // Both newlines are stripped only when they are present at both ends, matching the
            // "<!--\n...\n-->" layout that DoComment writes. A comment written by hand on one line
            // keeps its inner text as is.
            if (commStr.Length > 1 && commStr.StartsWith("\n") && commStr.EndsWith("\n"))
            {
                commStr = commStr.Substring(1, commStr.Length - 2);
            }
            
            // The undo entry receives the whole original comment, delimiters included, starting at
            // the comment's position.
            ReadyForTextChange(start, origText.Substring(start, length));
            // uncomment the comment
            // it may have '--' replaced with '-\-', to preserve the '--' inside the comment
            string uncommStr = commStr.Replace(@"-\-", "--"); 
            
            // Changing a '-\-' back to a '--' may change str length
            int origSpaceCount = uncommStr.Length - commStr.Length; 
            // Places the change start at the end of the uncommented text.
            undoStack.Peek().ChangeStart = start + commStr.Length + origSpaceCount;
            // The comment's span from start to start plus length is replaced by the uncommented
            // text. Everything before and after it is kept.
            string textStr = origText.Substring(0, start) + uncommStr +
                             origText.Substring(start + length);
            // A block of (-1, -1) is passed, which DoPaste's comment describes as ignoring the
            // whitespace block.
            XmlColorer.WhiteSpaceBlock block = new XmlColorer.WhiteSpaceBlock(-1, -1);
            rtbScroller.SaveScroll(this);
            SlimFlex.freezeControl(xForm);
            int badSpcCount = xmlColorer.UpdateRichTextBox(textStr, false, block);
            
            xmlColorer.ShowTree(xForm.ElementTree, 2);
            // The caret moves back 4 characters for the removed "<!--". It is set again after
            // Focus so that this position is the one that remains.
            richTextBox1.SelectionStart = cachedStart - 4;
            rtbScroller.ResetScroll();
            SlimFlex.unFreezeControl(xForm);
            xForm.Refresh();
            richTextBox1.Focus();
            richTextBox1.SelectionStart = cachedStart - 4;
            CheckEditedXml();
            HandleSelectionChange(false);
        }

        /// <summary>
        /// Exactly one of the two buttons is enabled: Uncomment on or inside a comment, Comment
        /// everywhere else.
        /// </summary>
        public void UpdateCommentButtons()
        {
            bool shouldBeEnabled = selectedNode.Type == AllNodes.NodeType.Comment ||
                                    selectedNode.InsideComment;
            xForm.UnCommentStuffBtn.Enabled = shouldBeEnabled;
            xForm.CommentStuffBtn.Enabled = !shouldBeEnabled;
        }

        /// <summary>
        /// Wraps the selection as "&lt;!--\n" + text + "\n--&gt;". Each "--" is escaped to "-\-"
        /// because a double hyphen may not appear inside an XML comment. The caret ends just after
        /// the closing "--&gt;".
        /// </summary>
        public void DoComment()
        {
            ReadyForTextChange();
            int start = richTextBox1.SelectionStart;
            int length = richTextBox1.SelectionLength;
            string origText = richTextBox1.Text;
            string commStr = origText.Substring(start, length);
            // replace any '--' with '-\-'; thus preserving all '-' in place in the Xml
            string betterCommStr = commStr.Replace(@"--", @"-\-");
            // This counts the backslashes added by the escaping. "a--b" grows by 1, and "a----b"
            // becomes "a-\--\-b", which grows by 2.
            int origSpaceCount = betterCommStr.Length - commStr.Length;
                
            // as a comment is inserted, the next selection start gets updated to the
            // code before it is passed to UpdateRichTextBox.
            // need to modify, because the code which sorts changed text at the
            // end of UpdateRichTextBox will reset to where the changedText is.
            undoStack.Peek().ChangeStart = start + length + origSpaceCount;
            // The opening "<!--" plus '\n' adds 5 characters and '\n' plus "-->" adds 4, which is
            // where the +9 below comes from.
            string textStr = origText.Substring(0, start) + @"<!--" + '\n' + betterCommStr +
                '\n' + @"-->" + origText.Substring(start + length);
            XmlColorer.WhiteSpaceBlock block = new XmlColorer.WhiteSpaceBlock(-1, -1);
            rtbScroller.SaveScroll(this);
            SlimFlex.freezeControl(xForm);
            int badSpcCount = xmlColorer.UpdateRichTextBox(textStr, false, block);
            xmlColorer.ShowTree(xForm.ElementTree, 2);

            // as a comment is inserted, the next selection start gets updated.
            undoStack.Peek().ChangeStart = start + length + origSpaceCount + 9;
            // Example: start 10 and length 5 with one "--" give 10 + 5 + 1 + 9 = 25, the index
            // just after "-->". The prefix ends at 9, "<!--\n" fills 10–14, the 6 escaped
            // characters fill 15–20, '\n' is at 21 and "-->" fills 22–24.
            richTextBox1.SelectionStart = start + length + origSpaceCount + 9; 
            rtbScroller.ResetScroll();
            SlimFlex.unFreezeControl(xForm);
            xForm.Refresh();
            richTextBox1.Focus();
            richTextBox1.SelectionStart = start + length + origSpaceCount + 9; 
            CheckEditedXml();
            HandleSelectionChange(false);
        }
        #endregion

        /// <summary>
        /// Clipboard paste: the overload is called with forDragDrop false, so the drag arguments
        /// are never read.
        /// </summary>
        public void DoPaste()
        {
            DragEventArgs inDrag = null;
            DoPaste(false, inDrag);
        }

        /// <summary>
        /// Wraps the selection in a start and end tag, for example "x" with "b" becomes
        /// "&lt;b&gt;x&lt;/b&gt;". Nothing happens when cachedExpectedType is attribute. The change
        /// is written into the box directly and then passed to richTextBox1_TextChanged with a
        /// computed length, instead of going through UpdateRichTextBox.
        /// </summary>
        public void DoElementWrapper(string elementName)
        {
            if (cachedExpectedType == expectedListType.attribute) return;
            ReadyForTextChange();
            
            string sTxt = richTextBox1.SelectedText;
            int selNdex = richTextBox1.SelectionStart;
            string elStart = "<" + elementName + ">";
            string elEnd = "</" + elementName + ">";

            // Get LWS
            if (sTxt == string.Empty && richTextBox1.SelectionStart > 0)
            {
                // SelectionStart > 0 was checked, so the index is valid. When the caret directly
                // follows a '>', the new element is given its own lines.
                if (richTextBox1.Text[selNdex - 1] == '>')
                {
                    elStart = '\n' + elStart;
                    elEnd = elEnd + '\n';
                }
            }
            string revStr = elStart + sTxt + elEnd;
            int length = revStr.Length; 
            // Replace selection with the start tag
            richTextBox1.SelectedText = revStr;

            // Only when xmlColorer knows we are processing DirtyXml, does it
            // allow the newline to be inserted between tags. Fire textChanged 
            keyDownDeletedText = new StringBuilder(0);
            keyDownBackSpacedText = new StringBuilder(0);
            if (sTxt == string.Empty)
            {
                // With an empty selection the caret goes between the new tags. For "b" without
                // newlines, revStr "<b></b>" has length 7; subtracting elEnd.Length - 1 = 3 gives
                // 4, and the caret lands at selNdex + 3.
                length -= elEnd.Length - 1; // The new txt should be counted after the '>'
                richTextBox1.Select(selNdex + elStart.Length, 0); // Select: Mono's SelectionStart moves only the start
            }
            else
            {
                // With text wrapped, the caret goes to the start of the inserted element.
                richTextBox1.Select(selNdex, 0);
            }
            richTextBox1_TextChanged(length);
        }

        /// <summary>
        /// Inserts text from a drop or from the clipboard in place of the selection. Text copied
        /// inside this editor keeps its whitespace as is. External text is given a WhiteSpaceBlock
        /// covering the pasted range, and the form's preserve-whitespace option applies to it. The
        /// caret ends after the paste, less the count returned by UpdateRichTextBox.
        /// </summary>
        public void DoPaste(bool forDragDrop, DragEventArgs inDrag)
        {
            ReadyForTextChange();
            string textStr = richTextBox1.Text;
            int selNdex = richTextBox1.SelectionStart;
            XmlColorer.WhiteSpaceBlock block;
            string pasteStr;
            bool pasteIsLocal;
            // Any exception while reading the source or choosing the whitespace handling ends the
            // paste, and the text is not changed.
            try
            {
                if (forDragDrop)
                {
                    pasteStr = (string)inDrag.Data.GetData(DataFormats.UnicodeText);
                    pasteIsLocal = cachedDragData.isInternal;
                }
                else
                {
                    pasteStr = GetClipboardText();
                    pasteIsLocal = IsPasteLocal();
                }
                if (pasteIsLocal)
                {
                    xmlPreserveWhitespace = true;
                    block = new XmlColorer.WhiteSpaceBlock(-1, -1); // ignore block if we are preserving whitespace
                }
                else
                {
                    block = new XmlColorer.WhiteSpaceBlock(selNdex, selNdex + pasteStr.Length);
                    xmlPreserveWhitespace = xForm.PreserveWhiteSpaceOption;
                }
            }
            catch
            {
                return; // ignore paste request if the user is pasting wacko crap
            }
            // Carriage returns are removed so that pasted text uses the same bare '\n' line ends
            // that the rest of this code splits and searches on.
            pasteStr = pasteStr.Replace("\r", "");
            // The selected range is replaced. For example, with "abcdef", a selection of 2 at
            // index 2, and a paste of "XY", the result is "abXYef".
            string revStr = textStr.Substring(0, selNdex) + pasteStr +
                textStr.Substring(selNdex + richTextBox1.SelectionLength);

            // When a previous selection stack exists, both stacks shift their recorded positions
            // at or after selNdex by the pasted length, so they keep pointing at the same text.
            if (prevSelStack != null)
            {
                // Keep track of other versions of selection stack, so we can modify them without
                // doing the update of the main selectionstack.
                prevSelStack.Offset(selNdex, pasteStr.Length);
                selStack.Offset(selNdex, pasteStr.Length);
            }
            rtbScroller.SaveScroll(this);
            SlimFlex.freezeControl(xForm);
            int badSpcCount = xmlColorer.UpdateRichTextBox(revStr, true, block);
            xmlColorer.ShowTree(xForm.ElementTree, 2);
            // This is set after UpdateRichTextBox so the undo entry ends where the caret does. For
            // example, a paste of 20 characters at 100 with a count of 2 gives 118.
            undoStack.Peek().ChangeStart = selNdex + pasteStr.Length - badSpcCount;
            rtbScroller.ResetScroll();
            SlimFlex.unFreezeControl(xForm);
            xForm.Refresh();
            richTextBox1.Focus();
            richTextBox1.SelectionStart = selNdex + pasteStr.Length - badSpcCount; 
            CheckEditedXml();
            HandleSelectionChange(false);
        }

        /// <summary>
        /// Moves dragged text within the box. The range at cachedDragData.start and length is
        /// removed, and the dropped data is inserted at the caret. Newlines are added or absorbed
        /// so that a block that sat on its own lines keeps that layout. Two coupled undo entries
        /// (first and second) are recorded, the moved text is reselected, and its new range is
        /// stored in cachedDragData.
        /// </summary>
        public void DoMove(DragEventArgs inDrag)
        {
            string passedData = (string)inDrag.Data.GetData(DataFormats.UnicodeText);
            // An empty drop changes nothing.
            if (passedData == "") return;

            ReadyForMove();
            int selStartCached = richTextBox1.SelectionStart;
            string newLWS = "", newTWS = "";
            passedData = passedData.Replace("\r", "");
            int dragStart = cachedDragData.start;
            int dragEnd = cachedDragData.start + cachedDragData.length;
            int localLWSChangeSize = 0;
            int localTWSChangeSize = 0;
            // Line-layout adjustments are made only when neither the target nor the source is at
            // position 0 and the target is at least two characters before the end.
            if (selStartCached > 0 && dragStart > 0 && selStartCached + 1 < richTextBox1.TextLength)
            {
                // If the target is mid-line, the data does not start with '\n' and the source
                // followed a newline, a leading newline is added so the block starts on its own
                // line.
                if (richTextBox1.Text[selStartCached - 1] != '\n')
                {
                    if (passedData[0] != '\n' && richTextBox1.Text[dragStart - 1] == '\n')
                    {
                        newLWS = "\n" + newLWS;
                    }
                }
                // Likewise, a trailing newline is added when the target is not at a newline, the
                // data does not end with one, and the source was followed by one.
                if (richTextBox1.Text[selStartCached] != '\n')
                {
                    if (passedData[passedData.Length - 1] != '\n' && dragEnd < richTextBox1.TextLength && richTextBox1.Text[dragEnd] == '\n')
                    {
                        newTWS = newTWS + "\n";
                    }
                }
                // When the source sat between two newlines, the newline after it is removed with
                // it, so no blank line is left behind.
                if (richTextBox1.Text[dragStart - 1] == '\n' && 
                    dragEnd < richTextBox1.TextLength && richTextBox1.Text[dragEnd] == '\n' &&
                    passedData[passedData.Length - 1] != '\n')
                {
                    localLWSChangeSize = 1;
                }
                // When the data brings its own trailing newline and the target is a newline that
                // ends a non-empty line, the target's newline is skipped so that one replaces the
                // other.
                if (richTextBox1.Text[selStartCached] == '\n' && 
                    passedData[passedData.Length - 1] == '\n' &&
                    richTextBox1.Text[selStartCached - 1] != '\n')
                {
                    localTWSChangeSize = 1;
                }
            }
            // Now peform the move
            string revStr;
            // Moving forward, the source lies in the prefix before the target and is removed
            // there. Moving backward, it lies in the suffix, and the removal index is taken
            // relative to where the suffix starts. For example, a target of 10 and a source at 30
            // remove at index 20 of the suffix.
            bool movingForward = dragStart < selStartCached;
            if (movingForward)
            {
                revStr = 
                    richTextBox1.Text.Substring(0, selStartCached).Remove(dragStart, cachedDragData.length + localLWSChangeSize) +
                    newLWS +
                    passedData +
                    newTWS +
                    richTextBox1.Text.Substring(selStartCached + localTWSChangeSize);
            }
            else //movingBackward
            {
                revStr = richTextBox1.Text.Substring(0, selStartCached) +
                    newLWS +
                    passedData +
                    newTWS +
                    richTextBox1.Text.Substring(selStartCached + localTWSChangeSize).Remove(dragStart - (selStartCached + localTWSChangeSize), cachedDragData.length + localLWSChangeSize);
            }

            rtbScroller.SaveScroll(this);
            SlimFlex.freezeControl(xForm);
            // Prep the stack for the move
            int marginDiff = newLWS.Length + newTWS.Length;
            int dragTextLen = 0;
            if (marginDiff > 1)
            {
                dragTextLen = 1;
            }
            ChangedText chText;
            ChangedText chText2;
            if (movingForward)
            {
                if (localLWSChangeSize > 0)
                {
                    // The first coupled entry records the source position and the removed text,
                    // including the absorbed newline when there was one.
                    chText = new ChangedText(dragStart, passedData + '\n', ChangedText.Action.type);
                }
                else
                {
                    chText = new ChangedText(dragStart, passedData, ChangedText.Action.type);
                }
                chText.ChangeStart = dragStart;
                chText.DoCouple = ChangedText.CoupleType.first;
                undoStack.Push(chText);
                // The second entry is placed at the target, shifted left by the removed length
                // when moving forward, because the text before the target has shrunk.
                chText2 = new ChangedText(selStartCached - (passedData.Length + localLWSChangeSize), "", ChangedText.Action.type);
                chText2.ChangeStart = selStartCached +
                    (marginDiff - (localTWSChangeSize + localLWSChangeSize)); 
                chText2.DoCouple = ChangedText.CoupleType.second;
                undoStack.Push(chText2);
            }
            else
            {
                if (marginDiff > 1)
                {
                    dragTextLen = 1; 
                }
                if (localLWSChangeSize > 0)
                {
                    chText = new ChangedText(dragStart, passedData + '\n', ChangedText.Action.type);
                }
                else
                {
                    chText = new ChangedText(dragStart, passedData, ChangedText.Action.type);
                }
                chText.ChangeStart = dragStart;
                chText.DoCouple = ChangedText.CoupleType.first;
                undoStack.Push(chText);
                chText2 = new ChangedText(selStartCached, "", ChangedText.Action.type);
                chText2.ChangeStart = selStartCached +
                    (passedData.Length + marginDiff - localTWSChangeSize);
                chText2.DoCouple = ChangedText.CoupleType.second;
                undoStack.Push(chText2);
            }
            UpdateUndoButtons();
            
            // Whitespace is preserved, and the two-argument UpdateRichTextBox is used, with no
            // whitespace block.
            xmlPreserveWhitespace = true;
            int spaceOffset = xmlColorer.UpdateRichTextBox(revStr, false);
            xmlColorer.ShowTree(xForm.ElementTree, 2);
            rtbScroller.ResetScroll();
            SlimFlex.unFreezeControl(xForm);

            xForm.Refresh();
            richTextBox1.Focus();
            
            int moveEnd = passedData.Length;
            CheckEditedXml();
            if (movingForward)
            {
                // Moving forward, the prefix lost moveEnd + localLWSChangeSize characters.
                // Example: 3 characters dragged from 5 to a target of 20, with no newline changes,
                // are selected at 20 + 0 - 3 = 17, length 3.
                richTextBox1.SelectionStart = selStartCached + newLWS.Length - (moveEnd + localLWSChangeSize);
                richTextBox1.SelectionLength = moveEnd;

            }
            else // movingback
            {
                // Moving backward, the text before the target is unchanged, so the data starts
                // after the added leading newline, plus dragTextLen when both newlines were added.
                richTextBox1.Select(selStartCached + dragTextLen + newLWS.Length, moveEnd);

            }
            
            int stringStart = richTextBox1.SelectionStart;
            int stringEnd   = richTextBox1.SelectionStart + richTextBox1.SelectionLength;
            HandleSelectionChange(false);
            // The moved range is recorded in cachedDragData and marked active.
            cachedDragData.isActive = true;
            cachedDragData.targetStart = stringStart;
            cachedDragData.targetEnd   = stringEnd;
        }
        #region Keyboard interaction

        /// <summary>
        /// Returns Unicode text if the clipboard has it, otherwise plain text, otherwise an empty
        /// string. A clipboard exception also yields an empty string.
        /// </summary>
        public static string GetClipboardText()
        {
            string rStr = "";
            try
            {
                if (Clipboard.ContainsText(TextDataFormat.UnicodeText))
                {
                    rStr = Clipboard.GetText(TextDataFormat.UnicodeText);
                }
                else if (Clipboard.ContainsText(TextDataFormat.Text))
                {
                    rStr = Clipboard.GetText(TextDataFormat.Text);
                }
            }
            catch { }
            return rStr;
        }

        #region Undo/Redo

        /// <summary>
        /// For the Delete key: records the selection, or, with no selection, the single character
        /// right of the caret. Nothing is recorded at the end of the text.
        /// </summary>
        private void TrackDeletedText()
        {
            int selstart = richTextBox1.SelectionStart;
            if (richTextBox1.SelectedText.Length > 0)
            {
                keyDownDeletedText.Append(richTextBox1.SelectedText);
            }
            else if (selstart < richTextBox1.TextLength && richTextBox1.TextLength > 0 && selstart > -1)
            {
                keyDownDeletedText.Append(richTextBox1.Text[selstart]);
            }
        }

        /// <summary>
        /// Prepends the character left of the caret. Repeated backspaces move leftwards, so this
        /// keeps the buffer in reading order: backspacing "abc" from the end gives "c", then "bc".
        /// </summary>
        private void TrackBackspacedText(int dKey)
        {
            // No checking for out of range index - it is proven on XHTML files that we need 
            // the try/catch block
            try
            {
                int ndex = richTextBox1.SelectionStart - 1;
                if (richTextBox1.TextLength > 0 && ndex > -1)
                {
                    keyDownBackSpacedText.Insert(0, richTextBox1.Text[ndex]);
                }
            }
            catch { }
        }
        
        private void ManageUndoStack(KeyEventArgs e)
        {
            UpdateUndoStack(e);
        }
        /// <summary>
        /// Decides whether this keystroke extends the top undo entry or pushes a new one. It merges
        /// only when the caret moved as the key implies, the action matches the top entry's, and no
        /// delimiter or whitespace is involved. Typing "abc" at 10, 11 and 12 therefore builds one
        /// entry. Typing a space starts a new one, because the preceding whitespace key breaks the
        /// run.
        /// </summary>
        private void UpdateUndoStack(KeyEventArgs e)
        {
            ChangedText.Action action = ChangedText.Action.type;
            bool inverseChars = false;
            ChangedText newEvent = null;
            bool deleteText = false;
            ChangedText prevForCouple = null;
            ChangedText.Action prevActType = ChangedText.Action.none;
            bool incremental = false;
            char xChar = '\0'; // the char of interest in the deleting xml

            // The second half of a coupled pair is popped off, so the comparison uses the entry
            // beneath it. The popped half is later either folded into the merged entry or pushed
            // back.
            if (undoStack.Count > 0)
            {
                // For things like kill-line, CouplePart was already inserted into the stack
                // after checking wholeLine for couple action. 
                if (undoStack.Peek().DoCouple == ChangedText.CoupleType.second) // must be are full
                {
                    prevForCouple = undoStack.Pop();
                }

                prevActType = undoStack.Peek().ActionType;
            }

            // Record whether the an xml character delimiter, such as '<' or '/'
            // was involved
            if (e.KeyCode == Keys.Delete)
            {
                // Delete leaves the caret in place, so a run means the recorded key-down position
                // has not moved. Backspace must move it one left, and typing one right.
                incremental  = (cachedLastKeydownSelection == LastKeydownSelection);
                // For Delete, the character of interest is the one right of the caret, or '\0' at
                // the end of the text. For Backspace it is the one to the left.
                xChar = richTextBox1.SelectionStart < richTextBox1.TextLength ? richTextBox1.Text[richTextBox1.SelectionStart] : '\0';
                action = ChangedText.Action.delete;
                switch (xChar)
                { 
                    case '<':
                    case '>':
                    case '/':
                        inverseChars = true;
                        break;
                    default:
                        // Whitespace counts like '<', '>' and '/': deleting it breaks the run, so
                        // each such character starts its own undo step.
                        inverseChars = char.IsWhiteSpace(xChar);
                        break ;
                }

            }
            else if (e.KeyCode == Keys.Back)
            {
                incremental = ((cachedLastKeydownSelection - LastKeydownSelection) == 1);
                xChar = richTextBox1.SelectionStart > 0 ? richTextBox1.Text[richTextBox1.SelectionStart-1] : '\0';
                action = ChangedText.Action.back;
                switch (xChar)
                {
                    case '<':
                    case '>':
                    case '/':
                        inverseChars = true;
                        break;
                    default:
                        inverseChars = char.IsWhiteSpace(xChar);
                        break ;
                }
            }
            else
            {
                incremental = ((LastKeydownSelection - cachedLastKeydownSelection) == 1);
                action = ChangedText.Action.type;
                // After whitespace, startTag, or endTag, start a new undo
                if (LastKeydownChar == KeydownCharType.whitespace ||
                    LastKeydownChar == KeydownCharType.startTag   ||
                    LastKeydownChar == KeydownCharType.endTag     ||
                    LastKeydownChar == KeydownCharType.closeTagSlash)
                {
                    inverseChars = true;
                }
                else 
                {
                    inverseChars = false;
                }
            }
            // Despite its name, deleteText true means merge into the top entry rather than push a
            // new one. An empty stack always forces a push.
            deleteText = (incremental && 
                          action == prevActType && 
                          !inverseChars            && 
                          undoStack.Count > 0);

            // when incremental, the paired XML edit, does not have it's undo applied to the undo stack
            // until the whole key stroke completes, so we have to catch the pre-selection changed
            // from the selection change
            if (incremental && inverseChars)
            {
                // When a run is broken at a delimiter, the top entry's ChangeStart is moved to the
                // current caret before the new entry starts.
                undoStack.Peek().ChangeStart = richTextBox1.SelectionStart;
            }

            if (deleteText)
            {
                newEvent = undoStack.Peek();
                if (prevForCouple != null)
                {
                    // this is the last half of a double event. We don't need
                    // the change start at this point
                    newEvent.CoupledOriginalText = prevForCouple.Text;
                }
                switch(action)
                {
                    // A typed merge appends the current selection. Delete and backspace merges add
                    // their character below, as do new entries.
                    case ChangedText.Action.type:
                        newEvent.Text += richTextBox1.SelectedText;
                        break;
                    case ChangedText.Action.delete:
                        break;
                    case ChangedText.Action.back:
                        break;
                }
            }
            else
            {
                if (prevForCouple != null)
                {
                    undoStack.Push(prevForCouple); // put it back on it's own
                }
                newEvent = new ChangedText(richTextBox1.SelectionStart, richTextBox1.SelectedText, action);
            }
            // the selected text isn't captured yet, because the undoList 
            // gets updated (sometimes) before the selection with a key stroke
            if (e.KeyCode == Keys.Back && richTextBox1.SelectionLength == 0 &&
                richTextBox1.SelectionStart > 0)
            {
                // Backspace prepends the deleted character so the entry reads left to right.
                // Backspacing "xyz" from its end gives "z", then "yz", then "xyz".
                newEvent.Text = Convert.ToString(xChar) + newEvent.Text; 
            }
            else if (e.KeyCode == Keys.Delete && richTextBox1.SelectionLength == 0 &&
                richTextBox1.SelectionStart < richTextBox1.TextLength)
            {
                // Delete appends, because each further character removed lies to the right of the
                // ones already deleted.
                newEvent.Text = newEvent.Text + Convert.ToString(xChar); 
            }
            // A merged entry is already the top of the stack, so only a new entry is pushed.
            if (!deleteText)
            {
                undoStack.Push(newEvent);
            }
            UpdateUndoButtons();
        }
        private void UpdateUndoButtons()
        {
            xForm.EnableUndoButton(undoStack.Count > 0);
            xForm.EnableRedoButton(redoStack.Count > 0);
        }
#endregion Undo/Redo

#region Find and Replace
        /// <summary>
        /// Creates the 50 ms timer only once. Its tick handler stops it, so each Start yields a
        /// single tick.
        /// </summary>
        private void initTestSelectionTimer()
        {
            if (timerTestSelection == null)
            {
                timerTestSelection = new System.Windows.Forms.Timer();
                timerTestSelection.Interval = 50; // ms
                timerTestSelection.Tick += new EventHandler(timerTestSelection_Tick);
                timerTestSelection.Stop();
                timerTestSelection.Start();
            }
        }

        private void timerTestSelection_Tick(Object sender, EventArgs e)
        {
            timerTestSelection.Stop();
        }
        /// <summary>
        /// Write-only; it only stores the flag in realSelectionChangeOnly.
        /// </summary>
        public bool RealSelectionChangeOnly
        {
            set
            {
                realSelectionChangeOnly = value;
            }
        }

        private TextColor GetKeyColor(bool isBackSpace)
        {
            TextColor keyType = TextColor.other;
            Color clr = richTextBox1.SelectionColor;
            if (isBackSpace && richTextBox1.TextLength > 0)
            {
                // selectionColor is messed up on backspace because it gets the color from the
                // charachter to the left of the selection
                int selLen = richTextBox1.SelectionLength ;
                int selStart = richTextBox1.SelectionStart;
                // Moving the start one to the right shifts the selection one to the right, so the
                // color is read from there. Select then restores both the original start and
                // length.
                richTextBox1.SelectionStart = richTextBox1.SelectionStart + 1;
                clr = richTextBox1.SelectionColor;
                richTextBox1.Select(selStart, selLen);
            }
            // Color.Name is the known name for named colors and a hex ARGB string for others, so
            // each match depends on how the color was created. Unmatched colors give other.
            // FromOle gives the known color, as the Windows box does; Mono's box gives plain ARGB.
            clr = ColorTranslator.FromOle(ColorTranslator.ToOle(clr));
            if (clr.Name == "Black")
            {
                keyType = TextColor.black;
            }
            else if (clr.Name == "Gray")
            {
                keyType = TextColor.grey;
            }
            else if (clr.Name == "ff5071a7")
            {
                keyType = TextColor.piBlue;
            }
            else if (clr.Name == "ff48488e")
            {
                keyType = TextColor.maroon;
            }
            else if (clr.Name == "Olive")
            {
                keyType = TextColor.olive;
            }
            else if (clr.Name == "Green")
            {
                keyType = TextColor.green;
            }
            else if (clr.Name == "Blue")
            {
                keyType = TextColor.blue;
            }
            else if (clr.Name == "Maroon" || clr.Name == "Fuchsia")
            {
                keyType = TextColor.brown;
            }
            else if (clr.Name == "ff002d00")
            {
                keyType = TextColor.darkGreen;
            }
            else if (clr.Name == "Red")
            {
                keyType = TextColor.red;
            }
            else if (clr.Name == "Teal")
            {
                keyType = TextColor.entityRef;
            }
            return keyType;
        }

        // indicate that FindAndReplace() is modifying the table now so 
        // update table cell doesn't respond 
        public bool FindAndReplaceIsUpdating { get { return findAndReplaceIsUpdating; } }
        /// <summary>
        /// Write-only; it stores the array in replacedValues.
        /// </summary>
        public string[] ReplacedValues { set { replacedValues = value; } }

        // Currently 'findText' isn't used to do the replace; 'findText' 
        // is used to manage the result grid column of down-level match text
        // If you edit text in the table, that value is used for the new replace value
        // otherwise, the replaceText string provided to this function is the replace value
        // no other parameter values are currently used
        private void FindAndReplace(int itemNumber, string replaceText, string findText)
        {
            // Replaces matches listed in the regex results grid. An itemNumber of -1 replaces
            // every row in one pass, with the whole Rtf saved as a single refresh undo entry, and
            // then clears the grid. Any other in-range index replaces one row, updates the start
            // offsets of later rows and toggles the "[R]" mark on that row. Both paths then
            // re-render the full text.
            xmlColorer.DisableUpdaterTimer();
            int  startNdex = richTextBox1.SelectionStart;
            rtbScroller.SaveScroll(this);
            SlimFlex.freezeControl(xForm);
            // "[R]" followed by two spaces marks a grid cell whose match has already been
            // replaced. The single-replace path adds or removes it.
            string valWrapper = "[R]" + "  " ;
            // Do the replace all
            string origStr = RichXmlBox.Text;
            StringBuilder subStr = new StringBuilder();
            string repStr = replaceText;
            string textStr = "";
            int pos = 0;
            DataTable rdt = (DataTable)xForm.GridRegexResults.DataSource;
            DataRowCollection rows = rdt.Rows;
            // With no rows, or a read-only box, the form is unfrozen and the method returns
            // without changing the text.
            if (rows.Count < 1 || richTextBox1.ReadOnly)
            {
                SlimFlex.unFreezeControl(xForm);
                xForm.Refresh();
                return;
            }

            // With undo/redo, all this is kind of overkill, but it is the 
            // same amount of work as undo/redo
            ChangedText change;
            DataRow row;
            try 
            {
                if (itemNumber == -1)
                {
                    // "Replace All" was hit, but the replacement text is for multiple
                    // styles. Factor in multiple styles when repalcing here - which means
                    // we replace text for each row.
                    
                    sFlex.ClearYellowHighlighting();
                    // just copy the full text. We just use the richTextBox 
                    // undo, since there are too many changes. Copy the full text first
                    change = new ChangedText(0, richTextBox1.Rtf,
                            ChangedText.Action.refresh);
                    undoStack.Push(change);

                    // Text between matches is copied and each match is replaced in turn, which
                    // relies on the rows being in ascending start order. Example: matches at 5
                    // (length 2) and 12 (length 3), replaced with "XY", copy 0–4, "XY", 7–11,
                    // "XY", then the text from 15 on. If a row throws, it is skipped and its match
                    // stays in place.
                    foreach (Object item in rows)
                    {
                        row = (DataRow)item;
                        try
                        {
                            int start;
                            int length;
                            string revText;
                            GetDetails(row, out start, out length, out revText);
                            subStr.Append(origStr.Substring(pos, start - pos));
                            pos = start + length;
                            repStr = replaceText;
                            if (revText != String.Empty)
                            {
                                repStr = revText;
                            }
                            subStr.Append(repStr);

                        }
                        catch { }
                    }
                    subStr.Append(origStr.Substring(pos));
                    textStr = subStr.ToString();
                    findTextIsDirty = false;
                    rdt.Clear();
                }
                else if (itemNumber < rows.Count)
                {
                    row         = rows[itemNumber];
                    int start;
                    int length;
                    string revText;
                    GetDetails(row, out start, out length, out revText);
                    string cellText = (string)row.ItemArray[1];
                    // A cell already carrying the mark means the user edited it, so the cell text
                    // after the mark becomes the replacement. Otherwise the row's revised text is
                    // used, and failing that replaceText.
                    bool revWrapped = cellText.StartsWith(valWrapper);

                    // Find and Replace is a little more complicated now, we need to know
                    // if the user updated the value in the cell of the table, and use that
                    // value, otherwise, "replaceText" is used to replace
                    if (revWrapped)
                    {
                        repStr = cellText.Substring(valWrapper.Length);
                    }
                    else if (revText != "")
                    {
                        repStr = revText;
                    }
                    // The undo entry holds the replaced original text, and ChangeStart points just
                    // past the new text.
                    change = new ChangedText(start, richTextBox1.Text.Substring(start, length),
                                ChangedText.Action.type);
                    change.ChangeStart = start + repStr.Length;
                    undoStack.Push(change);
                    // change the text
                    pos = start + length;
                    textStr = origStr.Substring(0, start) + repStr + origStr.Substring(pos);
                    // We are going to change the grid; empty values after this item,
                    // and empty values that get revised [R],
                    // and update the start indices after the selected item
                    int strIncr = repStr.Length - length;
                    int saveRow = xForm.GridRegexResults.FirstDisplayedScrollingRowIndex;
                    findAndReplaceIsUpdating = true;
                    // Changing values fires the grid's change event, which jumps to the
                    // first item, so we manage the scroll ourselves
                    {
                        rdt.BeginLoadData();
                        for (int i = 0; i < rows.Count; i++)
                        {
                            row = rows[i];
                            int start2;
                            int length2;
                            string revText2;
                            GetDetails(row, out start2, out length2, out revText2);
                            // Grid columns used: 1 holds the cell text, 2 the start offset and 3
                            // the length. Rows after the replaced match get a new start; the
                            // replaced row gets its mark toggled and its new length.
                            if (start2 > start)
                            {
                                start2 += strIncr;
                                Object[] itemArray = row.ItemArray;
                                itemArray[2] = start2;
                                row.ItemArray = itemArray;
                            }
                            else if (start2 == start)
                            {
                                Object[] itemArray = row.ItemArray;
                                string cellVal = (string)itemArray[1];
                                int  textLength = Convert.ToInt32(itemArray[3]);
                                // Toggle the [R] marker
                                if (revWrapped)
                                {
                                    itemArray[1] = cellVal.Substring(valWrapper.Length);
                                }
                                else
                                {
                                    itemArray[1] = valWrapper + cellVal;
                                }
                                // Update the textLength column of the row
                                itemArray[3] = repStr.Length;
                                row.ItemArray = itemArray;
                            }
                        }
                        findAndReplaceIsUpdating = true;
                        findAndReplaceIsUpdating = false;
                        // The grid is restyled and scrolled back to the row that was first visible
                        // before the updates.
                        ExpressionHandler.StyleRegexResultGrid(xForm.GridRegexResults);
                        xForm.GridRegexResults.FirstDisplayedScrollingRowIndex = saveRow;
                        rdt.EndLoadData();
                    }
                }

            }
            catch
            {
                FlexPath.SlimFlex.unFreezeControl(xForm);
                xForm.Refresh();
                UpdateUndoButtons();
                findAndReplaceIsUpdating = false;
                return;

            }
            xmlPreserveWhitespace = true;
            int newSpc = xmlColorer.UpdateRichTextBox(textStr, false);
            xmlColorer.ShowTree(xForm.ElementTree, 2);
            int newSelAnchor = - 1;
            // After Replace All the caret returns to where it was before the replace.
            if (itemNumber < 0) // Replace all, start at current position
            {
                richTextBox1.SelectionStart = startNdex;
                rtbScroller.ResetScroll();
            }
            else
            {
                // advance the Result grid and call the TextChanged event
                int curRequest = itemNumber + 1;
                if (curRequest < xForm.GridRegexResults.Rows.Count)
                {
                    newSelAnchor = curRequest;
                    // Preempt timer event to preserve scroll position in the subsequent
                    // selection change
                    int highestRow = xForm.GridRegexResults.FirstDisplayedScrollingRowIndex;
                    // This is the index just past the last visible row. If the next row lies
                    // beyond it, the grid scrolls so that row is shown.
                    int lastSelAnchor = highestRow + xForm.GridRegexResults.DisplayedRowCount(false);
                    if (curRequest > lastSelAnchor)
                    {
                        xForm.GridRegexResults.FirstDisplayedScrollingRowIndex = curRequest - 1;
                    }
                   
                }
                else
                {
                    // After the last row has been replaced, the last row stays the selected one.
                    newSelAnchor = xForm.GridRegexResults.Rows.Count -1;
                    rtbScroller.ResetScroll();
                }
                sFlex.dgvResults2_SelectionChanged(true, false);
            }
            CheckEditedXml();
            HandleSelectionChange(false);
            FlexPath.SlimFlex.unFreezeControl(xForm);
            // After a single replace, select the next row
            if (newSelAnchor > -1)
            {
                xForm.GridRegexResults.Rows[newSelAnchor].Selected = true;
            }
            xForm.Refresh();
            try
            {
                // Marks the file unsaved and in need of a refresh. Any exception here is ignored.
                frmMainLocal.IndicateXmlFileDirty(this);
                SetXmlIsSaved(false);
                XmlIsRefreshed = false;
            }
            catch { }
        }
        #endregion
        #endregion

    }
}
