/*
 * Handles keystrokes in the XML rich text editor. richTextBox1_KeyDown first screens Control and
 * Alt combinations through ctrlKeyCombIsOk. It then drives the autocomplete lists with Up, Down
 * and Tab, and sets the colour for the character about to be typed from the node and attribute
 * under the caret. It also performs word-wise Ctrl+Delete and Ctrl+Backspace with undo entries,
 * and stops a held Backspace or Delete at tag delimiters and quotes. The other members re-run the
 * colorer over the whole text under a frozen form with the scroll position saved and restored
 * (toggleIndentMultipler, ReformatDoc), build ColorizeOptions from the format dialog's selected
 * list items, and restore caret focus on a 100 ms timer.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Xml.Schema;

using FlexPath;

namespace XmlTester
{
    public partial class XmlEditor
    {
        /// <summary>
        /// Flips between two layouts, indentationMultiple 300 with leftMargin 0 or
        /// indentationMultiple 0 with leftMargin 200, and then recolours the entire current text so
        /// the new values take effect.
        /// </summary>
        public void toggleIndentMultipler()
        {
            // The colorer's background updater is stopped so it does not run while the whole text
            // is being recoloured below.
            xmlColorer.DisableUpdaterTimer();
            int tempStart = richTextBox1.SelectionStart;
            int tempLength = richTextBox1.SelectionLength;
            if (indentationMultiple == 0)
            {
                indentationMultiple = 300;
                leftMargin = 0;
            }
            else
            {
                indentationMultiple = 0;
                leftMargin = 200;
            }
            // The scroll position is saved before the form is frozen and restored at the end,
            // before unfreezing, so the view does not jump when the text is rebuilt.
            rtbScroller.SaveScroll(this);
            FlexPath.SlimFlex.freezeControl(xForm);
            xmlPreserveWhitespace = true;

            // The entire text is passed back through the colorer, which rebuilds the box content
            // using the indentation values set above.
            int retval = xmlColorer.UpdateRichTextBox(richTextBox1.Text, false);

            xmlColorer.ShowTree(xForm.ElementTree, 2);
            rtbScroller.ResetScroll();
            FlexPath.SlimFlex.unFreezeControl(xForm);
            xForm.Refresh();
            // Focus returns through a timer rather than directly, passing the selection length
            // saved before the rebuild.
            initfocusTimer(FocusType.reFocus, tempLength);            
        }
        /// <summary>
        /// Creates the 100 ms focus timer on first use only, so the Tick handler is attached
        /// exactly once. Stop followed by Start restarts the countdown, so several calls within 100
        /// ms result in a single tick 100 ms after the last call.
        /// </summary>
        public void InitRichBoxSelectionTimer()
        {
            if (xmlEditorFocusTimer == null)
            {
                xmlEditorFocusTimer = new System.Windows.Forms.Timer();
                xmlEditorFocusTimer.Interval = 100;
                xmlEditorFocusTimer.Tick += new EventHandler(xmlEditorFocusTimer_Tick);
            }
            xmlEditorFocusTimer.Stop();
            xmlEditorFocusTimer.Start();
        }
        
        /// <summary>
        /// A one-shot handler that stops its own timer, gives the box focus and restores the caret
        /// to currentSelectionStart. The caret is moved only when that value lies strictly between
        /// 0 and TextLength. For example, 0, or a value equal to TextLength, leaves the caret
        /// wherever focusing put it.
        /// </summary>
        private void xmlEditorFocusTimer_Tick(object sender, EventArgs e)
        {
            xmlEditorFocusTimer.Stop();
            if (richTextBox1 != null)
            {
                richTextBox1.Focus();
                if (currentSelectionStart > 0 && currentSelectionStart < richTextBox1.TextLength)
                {
                    if (richTextBox1.SelectionStart != currentSelectionStart)
                    {
                        richTextBox1.SelectionStart = currentSelectionStart;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null after ReformatDoc has run until updateFormattingOptions builds a new set.
        /// </summary>
        public ColorizeOptions EditorFormattingOptions
        {
            get { return editorFormattingOptions; }
        }

        /// <summary>
        /// Builds a fresh ColorizeOptions on each call, so options from an earlier dialog use do
        /// not carry over. Each selected index of the dialog's list view is cast straight to
        /// XmlFormatting, so the list items must be in the same order as the enum values. Indices
        /// that match no case are ignored. For example, selecting the item at the
        /// CheckAllLinesForPadding index turns PreserveXmlWhitespace off.
        /// </summary>
        public void updateFormattingOptions(XmlFormatOptions xmlFo)
        {
            ListView lsv = xmlFo.listView;
            this.editorFormattingOptions = new ColorizeOptions(this, false);
            foreach (int i in lsv.SelectedIndices)
            {
                switch ((XmlFormatting)i)
                {
                    case XmlFormatting.NormalizeAttValues:
                        this.editorFormattingOptions.NormalizeAttValues = true;
                        break;
                    case XmlFormatting.NormalizeText:
                        this.editorFormattingOptions.NormalizeTextNodes = true;
                        break;
                    case XmlFormatting.AddBlockSpacing:
                        // The block spacing level is read from the dialog only when that item is
                        // selected; otherwise the new options keep their default.
                        this.editorFormattingOptions.LinePaddingLevel = xmlFo.GetBlockLevel();
                        break;
                    case XmlFormatting.None:
                        break;
                    case XmlFormatting.CheckAllLinesForPadding:
                        this.editorFormattingOptions.PreserveXmlWhitespace = false;
                        break;
                }
            }
            // The range is stored with an exclusive end. For example, a selection starting at 10
            // with length 5 gives SelectionStart 10 and SelectionEnd 15.
            if (xmlFo.UseDocumentSelection)
            {
                this.editorFormattingOptions.SelectionStart = richTextBox1.SelectionStart;
                this.editorFormattingOptions.SelectionEnd = richTextBox1.SelectionStart + richTextBox1.SelectionLength;
            }
        }

        /// <summary>
        /// Reformats the whole document. The complete Rtf is pushed as a refresh entry before
        /// anything changes, so a single undo can bring back the unformatted document.
        /// </summary>
        public void ReformatDoc()
        {
            ReadyForMove();
            ChangedText ct = new ChangedText(0, richTextBox1.Rtf, ChangedText.Action.refresh);
            this.undoStack.Push(ct);
            UpdateUndoButtons();

            this.rtbScroller.SaveScroll(this);
            FlexPath.SlimFlex.freezeControl(xForm);
            int currentStart = richTextBox1.SelectionStart;
            int currentLength = richTextBox1.SelectionLength;
            string xstr = richTextBox1.Text;
            // The colorer rebuilds the text using editorFormattingOptions, which is cleared
            // straight afterwards, so the dialog's choices apply to this one reformat only.
            int retval = this.xmlColorer.UpdateRichTextBox(xstr, false);
            this.editorFormattingOptions = null;
            this.xmlColorer.ShowTree(xForm.ElementTree, 2);
            // Reformatting can shorten the text. If the old selection would now run past the end,
            // only its length is dropped, and the caret is kept at the old start.
            if (currentStart + currentLength > richTextBox1.TextLength)
            {
                currentLength = 0;
            }
            // Any exception from Select is swallowed, leaving the caret wherever the rebuild put
            // it.
            try
            {
                richTextBox1.Select(currentStart, currentLength);
            }
            catch { }

            this.rtbScroller.ResetScroll();
            FlexPath.SlimFlex.unFreezeControl(this.xForm);
            xForm.Refresh();
            // Selection handling runs only after the form is unfrozen and refreshed.
            HandleSelectionChange(false);
        }

        /// <summary>
        /// Returns -1 when the tree is empty. Otherwise the result depends on the child count of
        /// the first root node: fewer than 7 children gives 3, and 7 or more gives 2. For example,
        /// a root with 5 children gives 3.
        /// </summary>
        public int GetBlockLevelFromTree()
        {
            int retval = -1;
            if (this.treeView1.Nodes.Count > 0 )
            {
                if (this.treeView1.Nodes[0].Nodes.Count < 7)
                {
                    retval = 3;
                }
                else
                {
                    retval = 2;
                }
            }
            return retval;
        }

        /// <summary>
        /// Decides whether a Ctrl+key combination may continue into the normal key handling.
        /// Editing and navigation keys return true. K also returns true, and its ctrlKpressed flag
        /// is cleared again at the end of richTextBox1_KeyDown, so it only holds for the rest of
        /// that call. Y and Z run the editor's own redo and undo and return false, so the caller
        /// swallows the key. Every other key, including the ones listed explicitly, falls through
        /// to false.
        /// </summary>
        private bool ctrlKeyCombIsOk(KeyEventArgs e)
        {
            bool retval = true;
            switch (e.KeyCode)
            {
                case (Keys.Back):
                case (Keys.Tab):
                case (Keys.Escape):
                case (Keys.Delete):
                case (Keys.A):
                case (Keys.C):
                case (Keys.F):
                case (Keys.P):
                case (Keys.U):
                case (Keys.V):
                case (Keys.X):
                case (Keys.Prior):
                case (Keys.Next):
                case (Keys.End):
                case (Keys.Home):
                case (Keys.Left):
                case (Keys.Up):
                case (Keys.Right):
                case (Keys.Down):
                case (Keys.Return):
                    break;
                case (Keys.K):
                    this.ctrlKpressed = true;
                    break;
                case (Keys.Y):
                    retval = false;
                    RedoXmlChange();
                    break;
                case (Keys.Z):
                    retval = false;
                    UndoXmlChange();
                    break;
                case (Keys.Q):
                case (Keys.W):
                case (Keys.E):
                case (Keys.R):
                case (Keys.T):
                case (Keys.B):
                case (Keys.S):
                case (Keys.D):
                case (Keys.G):
                case (Keys.H):
                case (Keys.J):
                case (Keys.L):
                case (Keys.N):
                case (Keys.M):
                case (Keys.Space):
                case (Keys.IMEConvert):
                case (Keys.IMENonconvert):
                case (Keys.IMEAccept):
                case (Keys.IMEModeChange):
                case (Keys.Alt):
                case (Keys.Shift):
                case (Keys.Control):
                case (Keys.ShiftKey):
                case (Keys.ControlKey):
                case (Keys.Menu):
                case (Keys.Apps):
                case (Keys.ShiftKey | Keys.Control):
                default:
                    retval = false;
                    break;
            }
            return (retval);
        }

        public void richTextBox1_KeyDown(object sender, KeyEventArgs e)
        {
            
            bool xmlPasted = false;
            bool selectionOnly = false;
            // Both line-counter cancel flags are cleared at the start of every key, so an earlier
            // cancellation does not affect this one.
            this.lineCounterCancelled = false;
            FlexPath.SlimFlex.LineCounterCancelled = false;
            // A lone Shift or Alt press skips all processing but still reaches the tail of the
            // method with selectionOnly false, so the selection timer is started.
            if (e.KeyCode == System.Windows.Forms.Keys.ShiftKey || e.KeyCode == System.Windows.Forms.Keys.Menu || e.Modifiers == Keys.Menu)
            {
                // do nothing
            }
            else
            {
                // Any key other than Backspace clears the Backspace repeat state, and any key
                // other than Delete clears the Delete repeat state. The counters therefore only
                // grow over an unbroken run of the same key, as in auto-repeat.
                if (e.KeyCode != Keys.Back)
                {
                    this.suspendBackspaceRepeat = false;
                    this.repeatBackKey = 0;
                }
                if (e.KeyCode != Keys.Delete)
                {
                    this.suspendDeleteRepeat = false;
                    this.repeatDelKey = 0;
                }
                if (e.Control)
                {
                    // Combinations rejected by ctrlKeyCombIsOk are marked handled and suppressed,
                    // so the RichTextBox never applies its own action for them.
                    if (!ctrlKeyCombIsOk(e))
                    {
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        return;
                    }
                }
                if (e.Alt)
                {
                    if (e.KeyCode == Keys.X)
                    {
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        return;
                    }
                }
                // Both builders are created together, so checking only the first one is enough.
                if (this.keyDownDeletedText == null)
                {
                    this.keyDownDeletedText = new StringBuilder();
                    this.keyDownBackSpacedText = new StringBuilder();
                }
                this.keyDownArgs = e;
                Keys mods = e.Modifiers;
                selectionOnly = false;
                // Only the first matching branch of this chain runs. Only the final else treats
                // the key as an edit; all the other branches leave selectionOnly false.
                if (e.Modifiers == Keys.Alt)
                {
                    //do nothing
                }
                else if (e.KeyCode == Keys.Insert)
                {
                    // Insert is swallowed completely and skips the tail of the method.
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }
                else if (e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.NumLock || e.KeyCode == Keys.Scroll)
                {
                    //nothing to do here
                }
                else if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
                {
                    ListView lsv;
                    lsv = GetAutoCompleteList();
                    if (lsv != null)
                    {
                        bool isIntelli = lsv == intForm.IntelliList;
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        // This relies on GetAutoCompleteList returning only a list that already
                        // has a selected item, so SelectedItems[0] exists.
                        int selIndex = lsv.SelectedItems[0].Index;
                        if (e.KeyCode == Keys.Up)
                        {
                            if (selIndex != 0)
                            {
                                lsv.Items[selIndex - 1].Selected = true;
                            }
                        }
                        else
                        {
                            // The upper bound for Down is taken from XsdListView's item count,
                            // whichever list is active.
                            if (selIndex + 1 < xForm.XsdListView.Items.Count)
                            {
                                lsv.Items[selIndex + 1].Selected = true;
                            }
                        }
                        // When the IntelliList is the active list, the same index is selected in
                        // XsdListView so both lists stay in step.
                        if (isIntelli)
                        {
                            int si = lsv.SelectedItems[0].Index;
                            xForm.XsdListView.Items[si].Selected = true;
                        }
                        lsv.SelectedItems[0].EnsureVisible();
                        return;
                    }
                }
                else if (e.KeyCode < Keys.D0 && (e.KeyCode != Keys.Delete && e.KeyCode != Keys.Space && e.KeyCode != Keys.Back && e.KeyCode != Keys.Tab && e.KeyCode != Keys.LineFeed && e.KeyCode != Keys.Return))
                {
                    //nothing to do here
                }
                else if (e.KeyCode > Keys.Divide && e.KeyCode < Keys.OemSemicolon) //these are the keycodes for punctuation
                {
                    //nothing to do here
                }
                else
                {
                    if (debugBuilder == null)
                    {
                        debugBuilder = new System.Text.StringBuilder();
                    }
                    // The stopwatch is read and then restarted on each editing key, so the logged
                    // value is the time since the previous editing key.
                    debugBuilderAppendLine("----------------------------------- KEYDOWN " + kdSW.ElapsedMilliseconds + " -----------------------------------------");
                    kdSW.Reset();
                    kdSW.Start();
                    HideBox();
                    HideErrorBox();
                    initmarkerTimer(1500);


                    // Both offsets are reset per keystroke. AutoCompleteOnTab, reached through Tab
                    // later in this call, may set autoTypeUndoOffset back to 1.
                    this.multiLineIndentOffset = 0;
                    this.autoTypeUndoOffset = 0;

                    // Ctrl+V and Ctrl+C use the editor's own paste and copy, and return early so
                    // none of the colour or undo logic below runs.
                    if (e.Control)
                    {
                        if (e.KeyCode == Keys.V)
                        {
                            xmlPasted = true;
                            ResetKeyDown(e);
                            DoPaste();
                            return;
                        }
                        else if (e.KeyCode == Keys.C)
                        {
                            ResetKeyDown(e);
                            Copy(richTextBox1);
                            return;
                        }
                    }
                    // The colour at the caret is looked up, with a flag telling the lookup whether
                    // the key is Backspace. Maroon marks the region where typing a quote may step
                    // over an existing one.
                    this.keyDownColor = GetKeyColor(e.KeyCode == Keys.Back);
                    if (keyDownColor == TextColor.maroon)
                    {
                        bool preventQuoteAfterConversion = false;
                        KeyDownQuote keyDownQuoteType;
                        char quoteChar;
                        keyDownQuoteType = KeyDownQuote.none;
                        quoteChar = '\0';
                        // The double quote is recognised as Shift+D2 and the single quote as
                        // unshifted Oemtilde. Other keys leave quoteChar as '\0' and are skipped.
                        if (((e.Modifiers == Keys.Shift) && (e.KeyCode == Keys.D2)))
                        {
                            keyDownQuoteType = KeyDownQuote.doubleQuote;
                            quoteChar = '\"';
                        }
                        else if ((e.KeyCode == Keys.Oemtilde) && (e.Modifiers == Keys.None))
                        {
                            keyDownQuoteType = KeyDownQuote.singleQuote;
                            quoteChar = '\'';
                        }
                        if (keyDownQuoteType != KeyDownQuote.none)
                        {
                            // The bounds check keeps Text[SelectionStart] in range. A caret at
                            // position 0 is not handled here.
                            if (richTextBox1.SelectionStart < richTextBox1.TextLength && richTextBox1.SelectionStart > 0)
                            {
                                // If the character after the caret is already the quote being
                                // typed, the keystroke is consumed. Unless the last key was '=',
                                // the caret steps over the existing quote instead of inserting a
                                // second one. After '=' the key is consumed and nothing else
                                // happens.
                                if (richTextBox1.Text[richTextBox1.SelectionStart] == quoteChar)
                                {
                                    ResetKeyDown(e);
                                    if (this.LastKeydownChar != KeydownCharType.attributeEquals)
                                    {
                                        richTextBox1.SelectionStart++;
                                        this.UpdateLastTypedData(richTextBox1.SelectionStart, "\"");
                                        richTextBox1.SelectionColor = Color.Red;
                                        initSelectionTimer(false, false, -1);
                                    }
                                    return;
                                }
                            }
                        }
                    }
                    try
                    {
                        // The colorer's background updater is kept off while this keystroke is
                        // being processed.
                        xmlColorer.DisableUpdaterTimer();
                        if (e.KeyCode == Keys.Back)
                        {
                            // While a held Backspace is suspended at a delimiter, each further
                            // repeat is swallowed and handed to the repeat-key timer instead.
                            if (this.suspendBackspaceRepeat)
                            {
                                e.Handled = true;
                                e.SuppressKeyPress = true;
                                initRepeatKeyTimer(RepeatKeyType.back);
                                initKeydownTimer();
                                return;
                            }
                            else
                            {
                                // A value of 2 or more means the key is being held. The suspension
                                // checks in the Backspace branch further down depend on that.
                                this.repeatBackKey++;
                                if (this.repeatBackKey == 1 && richTextBox1.SelectionStart > 0)
                                {
                                    char w = richTextBox1.Text[richTextBox1.SelectionStart - 1];
                                    if (w == '\n')
                                    {
                                        if (this.cachedDrawnBox.Vertical)
                                        {
                                        }
                                    }
                                }
                            }
                        }
                        else if (e.KeyCode == Keys.Delete)
                        {
                            // The same suspension applies to a held Delete.
                            if (this.suspendDeleteRepeat)
                            {
                                e.Handled = true;
                                e.SuppressKeyPress = true;
                                initRepeatKeyTimer(RepeatKeyType.delete);
                                initKeydownTimer();
                                return;
                            }
                            else
                            {
                                this.repeatDelKey++;
                            }
                        }
                        else
                        {
                            // Any other edit key ends both repeat runs.
                            this.repeatDelKey = 0;
                            this.repeatBackKey = 0;
                            KeydownCharType keyDownType;
                            keyDownType = CategorizeKeyDownType(e);
                            // The insertion colour is only predicted when the caret is inside a
                            // known node. Setting SelectionColor on an empty selection sets the
                            // colour of the next character inserted.
                            if (this.selectedNode != null)
                            {
                                bool colorNodeName = false;
                                // Element names are only coloured for element nodes outside
                                // comments, and only when the caret colour is not grey, piBlue or
                                // green.
                                colorNodeName = (selectedNode.Type == AllNodes.NodeType.Element
                                    && (!this.selectedNode.InsideComment)
                                    && (this.keyDownColor != TextColor.grey)
                                    && (this.keyDownColor != TextColor.piBlue)
                                    && keyDownColor != TextColor.green);
                                // True when the caret is exactly one position from where the
                                // previous key left it, meaning typing is continuous. False means
                                // the caret was moved since the last key.
                                bool selChanged = Math.Abs(richTextBox1.SelectionStart - this.LastKeydownSelection) == 1;
                                int keyDownValue = e.KeyValue;
                                bool foundMatch = false;
                                if (colorNodeName)
                                {
                                    if (keyDownType == KeydownCharType.letter)
                                    {
                                        ListView lsv;
                                        lsv = GetAutoCompleteList();
                                        if(lsv != null)
                                        {
                                            System.Windows.Forms.KeysConverter conv = new KeysConverter();
                                            string letter = conv.ConvertToString(e.KeyCode);
                                            int curSel = richTextBox1.SelectionStart;
                                            // The partial name already typed plus the new letter,
                                            // lowercased, is matched against the expected list.
                                            // KeysConverter gives the key's name, for example "A"
                                            // for Keys.A.
                                            string lookForName = (GetNameSelection(cachedExpectedType, curSel) + letter).ToLower();
                                            int bestMatchIndex = GetSelectionIndex(lookForName, this.cachedExpectedType);
                                            // When nothing matches, the list selection is cleared.
                                            // The Tab branch further down checks for a selection,
                                            // so it will then not autocomplete a stale item.
                                            if (bestMatchIndex > -1)
                                            {
                                                lsv.Items[bestMatchIndex].Selected = true;
                                            }
                                            else if (lsv.SelectedItems.Count > 0)
                                            {
                                                lsv.SelectedItems[0].Selected = false;
                                            }                                      
                                        }
                                    }
                                    // A letter typed inside a start tag after a caret jump, past
                                    // Start+3 and up to StartTagEnd, where the colour is blue, is
                                    // given red.
                                    if (!selChanged && (richTextBox1.SelectionStart > this.selectedNode.Start + 3 && richTextBox1.SelectionStart <= this.selectedNode.StartTagEnd)
                                        && this.keyDownColor == TextColor.blue)
                                    {
                                        if (keyDownType == KeydownCharType.letter)
                                        {
                                            // probably changed node name instead of adding to it
                                            richTextBox1.SelectionColor = Color.Red;
                                            this.LastKeydownChar = keyDownType;
                                            foundMatch = true;
                                        }
                                    }
                                    else if (keyDownType == KeydownCharType.startTag)
                                    {
                                        // type opening tag of a new element before another
                                        richTextBox1.SelectionColor = Color.Blue;
                                        this.LastKeydownChar = keyDownType;
                                        foundMatch = true;
                                    }
                                }
                                // Whitespace typed exactly at the end of a selected attribute
                                // whose name starts with '@' is given red.
                                if (keyDownType == KeydownCharType.whitespace)
                                {
                                    if (this.selectedAttribute != null && this.keyDownColor != TextColor.maroon)
                                    {
                                        if (richTextBox1.SelectionStart == this.selectedNode.Start + this.selectedAttribute.EndPosition)
                                        {
                                            if (this.selectedAttribute.Name[0] == '@')
                                            {
                                                richTextBox1.SelectionColor = Color.Red;
                                                this.LastKeydownChar = keyDownType;
                                                foundMatch = true;
                                            }
                                        }

                                    }
                                }
                                // These rules only apply when the caret is exactly one position
                                // ahead of the previous key, outside grey text and outside
                                // processing instructions. Each rule depends on LastKeydownChar
                                // from the previous keystroke.
                                if (richTextBox1.SelectionStart - this.LastKeydownSelection == 1 && this.keyDownColor != TextColor.grey && selectedNode.Type != AllNodes.NodeType.PI)
                                {
                                    if (keyDownType == KeydownCharType.endTag)
                                    {
                                        richTextBox1.SelectionColor = Color.Blue;
                                        this.LastKeydownChar = keyDownType;
                                        foundMatch = true;
                                    }
                                    else if (keyDownType == KeydownCharType.closeTagSlash && this.LastKeydownChar == KeydownCharType.startTag)
                                    {
                                        // this will be the slash of the close tag
                                        richTextBox1.SelectionColor = Color.Blue;
                                        this.LastKeydownChar = keyDownType;
                                        foundMatch = true;
                                    }
                                    if (keyDownType == KeydownCharType.letter && this.LastKeydownChar == KeydownCharType.startTag)
                                    {
                                        // the beginning of an element name
                                        richTextBox1.SelectionColor = Color.Maroon;
                                        this.LastKeydownChar = keyDownType;
                                        foundMatch = true;
                                    }
                                    else if ((keyDownType == KeydownCharType.whitespace && this.keyDownColor == TextColor.brown)
                                            || ((keyDownType == KeydownCharType.letter || keyDownType == KeydownCharType.whitespace)
                                            && this.keyDownColor == TextColor.blue))
                                    {
                                        //// an attribute name is being changed or a whitespace is added after an attribute name
                                        richTextBox1.SelectionColor = Color.Red;
                                        this.LastKeydownChar = keyDownType;
                                        foundMatch = true;
                                    }
                                }
                                // LastKeydownChar always records whitespace. It records '='
                                // (Oemplus) typed in red text as attributeEquals, which the quote
                                // step-over above checks. Anything else becomes unknown unless one
                                // of the rules above has already set it.
                                if (keyDownType == KeydownCharType.whitespace)
                                {
                                    this.LastKeydownChar = keyDownType;
                                    foundMatch = true;
                                }
                                else if (this.keyDownColor == TextColor.red && e.KeyCode == Keys.Oemplus)
                                {
                                    this.LastKeydownChar = KeydownCharType.attributeEquals;
                                    foundMatch = true;
                                }
                                else if (e.KeyCode != Keys.Shift && !foundMatch)
                                {
                                    this.LastKeydownChar = KeydownCharType.unknown;
                                }
                                // These checks run last, so they override any colour set above. A
                                // caret just after the element's '<' gives maroon; a caret at
                                // StartTagEnd in blue text gives black; whitespace in brown text
                                // gives red.
                                if (colorNodeName)
                                {
                                    if (richTextBox1.SelectionStart - this.selectedNode.Start == 1)
                                    {
                                        richTextBox1.SelectionColor = Color.Maroon;
                                    }
                                    else if (richTextBox1.SelectionStart == this.selectedNode.StartTagEnd && this.keyDownColor == TextColor.blue)
                                    {
                                        // second part of an xml tag should be black unless asnwered by statements above
                                        richTextBox1.SelectionColor = Color.Black;
                                    }
                                    else if (this.keyDownColor == TextColor.brown && keyDownType == KeydownCharType.whitespace)
                                    {
                                        richTextBox1.SelectionColor = Color.Red;
                                    }
                                }
                            }
                        }
                        
                        // From this point the keystroke counts as an edit. The tail of the method
                        // will inhibit painting and start the keydown timer instead of the
                        // selection timer.
                        selectionOnly = true;
                        bool addedDeleteCtrl = false;
                        // Ctrl+X copies the selection, then turns the keystroke into a Delete. The
                        // replacement args carry no modifiers, so the Delete branch below tracks
                        // the removed text the normal way. The selection itself is removed after
                        // the undo bookkeeping.
                        if (e.KeyCode == Keys.X && (e.Modifiers == Keys.Control))
                        {
                            addedDeleteCtrl = true;
                            e.Handled = true;
                            e.SuppressKeyPress = true;
                            Copy(richTextBox1);
                            int start = richTextBox1.SelectionStart;
                            int end = start + richTextBox1.SelectionLength;
                            int i;
                            bool cancelled;
                            // The node index is looked up from the last selected character. It is
                            // only used when the lookup was not cancelled and the index is not -1.
                            xmlColorer.GetIndexFromCharPosition(end - 1, out i, out cancelled);
                            if (!cancelled)
                            {
                                if (end + 1 < richTextBox1.TextLength && start > 0 && i > -1)
                                {
                                    AllNodes a = xmlColorer.ListAllNodes[i];
                                    // When the selection ends exactly where a node ends and that
                                    // node sits alone on its line, the selection is grown by one
                                    // to take the trailing newline too. For example, in
                                    // "a\n<x/>\nb" selecting positions 2–5 gives end 6, with '\n'
                                    // on both sides, so the length becomes 5.
                                    if (a.End == end && richTextBox1.Text[start - 1] == '\n' && richTextBox1.Text[end] == '\n')
                                    {
                                        richTextBox1.SelectionLength++;
                                    }
                                }
                            }
                            e = new KeyEventArgs(Keys.Delete);

                        }
                        // debugKey counts editing keys. It is used as an offset in the Delete
                        // repeat check, is passed to TrackBackspacedText, and is reset to 0 when
                        // Backspace is suspended.
                        this.debugKey++;
                        if (e.KeyCode == Keys.Delete)
                        {
                            // Ctrl+Delete removes one word forward. It skips a run of spaces or
                            // tabs if there is one, otherwise a run of letters or digits,
                            // otherwise a single character. The scan never consumes the final
                            // character of the text. If the caret is on or past the last
                            // character, the key is swallowed and nothing is deleted.
                            if (e.Control)
                            {
                                e.Handled = true;
                                e.SuppressKeyPress = true;
                                int liLen = richTextBox1.TextLength;
                                if (richTextBox1.SelectionStart + 1 < liLen)
                                {
                                    int charCount = richTextBox1.SelectionStart;
                                    bool foundWhitespace = false;
                                    bool foundText = false;
                                    char xChar = richTextBox1.Text[charCount];
                                    while (xChar == ' ' || xChar == '\t')
                                    {
                                        charCount++;
                                        foundWhitespace = true;
                                        if (!(charCount + 1 < liLen))
                                        {
                                            charCount--;
                                            break;

                                        }
                                        xChar = richTextBox1.Text[charCount];
                                    }
                                    if (charCount + 1 < liLen && !foundWhitespace)
                                    {
                                        // For example, with "ab  cd" and the caret at 0, this loop
                                        // stops at index 2 and "ab" is deleted. With the caret at
                                        // 2, the whitespace loop stops at 4 and the two spaces are
                                        // deleted.
                                        while (char.IsLetterOrDigit(richTextBox1.Text[charCount]))
                                        {
                                            charCount++;
                                            foundText = true;
                                            if (!(charCount + 1 < liLen))
                                            {
                                                charCount--;
                                                break;
                                            }
                                        }

                                    }
                                    if (!foundWhitespace && !foundText)
                                    {
                                        if (charCount + 1 < liLen)
                                        {
                                            charCount++;
                                        }
                                    }
                                    if (charCount > richTextBox1.SelectionStart)
                                    {
                                        SlimFlex.freezeControl(richTextBox1);
                                        // Any existing selection is replaced by the computed
                                        // range, starting at the caret.
                                        richTextBox1.SelectionLength = charCount - richTextBox1.SelectionStart;
                                        this.keyDownDeletedText.Append(richTextBox1.SelectedText);
                                        // The deletion is pushed to the undo stack with its start
                                        // position and text, and added to keyDownDeletedText.
                                        ChangedText ct = new ChangedText(richTextBox1.SelectionStart, richTextBox1.SelectedText, ChangedText.Action.delete);
                                        this.undoStack.Push(ct);
                                        richTextBox1.SelectedText = "";
                                        SlimFlex.unFreezeControl(richTextBox1);
                                        richTextBox1.Refresh();
                                    }
                                    // The usual post-edit steps and the keydown timer run here,
                                    // because the early return skips the tail of the method.
                                    this.TextChangedActions();
                                    initKeydownTimer();
                                }
                                return;
                            }
                            // For a held Delete, repeating stops when the next character is a
                            // structural delimiter. These are the '<' of an element's end tag, the
                            // '>' of its start tag, the '/' of an empty element, a '-' near a
                            // comment's end, or the closing quote of the selected attribute. The
                            // checked position is shifted by debugKey minus one. If End is the
                            // position just after the final '>', then for "<a>x</a>" with
                            // NameLength 1 the end-tag check is End−4 = 4, which is '<'.
                            if (this.repeatDelKey > 1)
                            {
                                int tempDebugKey = this.debugKey;
                                if (tempDebugKey > 0)
                                {
                                    tempDebugKey--;
                                }
                                int selSt = richTextBox1.SelectionStart + tempDebugKey;
                                if (selSt == (selectedNode.End - (selectedNode.NameLength + 3)) && selectedNode.Type == AllNodes.NodeType.Element)
                                {
                                    char tempChar = richTextBox1.Text[richTextBox1.SelectionStart];
                                    this.suspendDeleteRepeat = (tempChar == '<');
                                }
                                else if (selSt == (selectedNode.StartTagEnd - 1) && selectedNode.Type == AllNodes.NodeType.Element)
                                {
                                    char tempChar = richTextBox1.Text[richTextBox1.SelectionStart];
                                    this.suspendDeleteRepeat = (tempChar == '>');
                                }
                                else if (selSt == (selectedNode.End - 2) && selectedNode.Type == AllNodes.NodeType.EmptyElement)
                                {
                                    char tempChar = richTextBox1.Text[richTextBox1.SelectionStart];
                                    this.suspendDeleteRepeat = (tempChar == '/');
                                }
                                else if (selSt == (selectedNode.End - 4) && selectedNode.Type == AllNodes.NodeType.Comment)
                                {
                                    char tempChar = richTextBox1.Text[richTextBox1.SelectionStart];
                                    this.suspendDeleteRepeat = (tempChar == '-');
                                }
                                else if (this.selectedAttribute != null)
                                {
                                    if (selSt == selectedNode.Start + selectedAttribute.EndPosition - 1)
                                    {
                                        char tempChar = richTextBox1.Text[richTextBox1.SelectionStart];
                                        this.suspendDeleteRepeat = (tempChar == '\'' || tempChar == '\"');
                                    }
                                }

                            }
                            // Once suspended, the key is reset and the text-changed handler is run
                            // directly. TrackDeletedText is only reached by a Delete that is not
                            // stopped.
                            if (this.suspendDeleteRepeat)
                            {
                                ResetKeyDown(e);
                                richTextBox1_TextChanged();
                                return;
                            }
                            TrackDeletedText();
                        }
                        else if (e.KeyCode == Keys.Back)
                        {
                            // Ctrl+Backspace removes one word backward, from just after the
                            // stopping character up to the caret. For example, with "ab cd" and
                            // the caret at 5, the scan passes 'd' and 'c', stops on the space at
                            // 2, and deletes "cd". When the character before the caret is neither
                            // whitespace nor a letter or digit, only that one character is
                            // deleted. A caret at 0 or 1 deletes nothing.
                            if (e.Control)
                            {
                                e.Handled = true;
                                e.SuppressKeyPress = true;
                                int charCount = richTextBox1.SelectionStart - 1;
                                if (charCount > 0)
                                {
                                    char xChar = richTextBox1.Text[charCount];
                                    bool foundWhitespace = false;
                                    bool foundText = false;
                                    while (xChar == ' ' || xChar == '\t')
                                    {
                                        foundWhitespace = true;
                                        charCount--;
                                        if (charCount < 0)
                                        {
                                            charCount = 0;
                                            break;
                                        }
                                        xChar = richTextBox1.Text[charCount];
                                    }
                                    if (charCount > 0 && !foundWhitespace)
                                    {
                                        while (char.IsLetterOrDigit(richTextBox1.Text[charCount]))
                                        {
                                            foundText = true;
                                            charCount--;
                                            if (charCount < 0)
                                            {
                                                charCount = 0;
                                                break;
                                            }

                                        }

                                    }
                                    if (foundText || foundWhitespace)
                                    {
                                        charCount++;
                                    }
                                    if (charCount < richTextBox1.SelectionStart)
                                    {
                                        SlimFlex.freezeControl(richTextBox1);
                                        int len1 = richTextBox1.SelectionStart;
                                        int len2 = len1 - charCount;
                                        richTextBox1.Select(charCount, len2);
                                        this.keyDownBackSpacedText.Append(richTextBox1.SelectedText);
                                        // Unlike Ctrl+Delete, this undo entry records the caret
                                        // position before the deletion rather than the start of
                                        // the removed text.
                                        ChangedText ct = new ChangedText(len1, richTextBox1.SelectedText, ChangedText.Action.back);
                                        this.undoStack.Push(ct);
                                        richTextBox1.SelectedText = "";
                                        SlimFlex.unFreezeControl(richTextBox1);
                                        richTextBox1.Refresh();
                                    }
                                    this.TextChangedActions();
                                    initKeydownTimer();

                                }
                                return;
                            }
                            else if (this.repeatBackKey > 1 && richTextBox1.SelectionStart > 0)
                            {
                                if (richTextBox1.SelectionStart == this.selectedNode.StartTagEnd)
                                {
                                    char tempChar = richTextBox1.Text[richTextBox1.SelectionStart - 1];
                                    this.suspendBackspaceRepeat = (tempChar == '>');
                                }
                                else if (richTextBox1.SelectionStart == this.selectedNode.Start + 1)
                                {
                                    char tempChar = richTextBox1.Text[richTextBox1.SelectionStart - 1];
                                    this.suspendBackspaceRepeat = (tempChar == '<');
                                }
                                else if (richTextBox1.SelectionStart == (selectedNode.End - (selectedNode.NameLength + 1)))
                                {
                                    char tempChar = richTextBox1.Text[richTextBox1.SelectionStart - 1];
                                    this.suspendBackspaceRepeat = (tempChar == '/');
                                }
                                else if (richTextBox1.SelectionStart == (selectedNode.Start + 4) && selectedNode.Type == AllNodes.NodeType.Comment)
                                {
                                    char tempChar = richTextBox1.Text[richTextBox1.SelectionStart - 1];
                                    this.suspendBackspaceRepeat = (tempChar == '-');
                                }
                                else if (this.selectedAttribute != null)
                                {
                                    if ((richTextBox1.SelectionStart - 1) == this.selectedAttribute.StartValuePosition)
                                    {
                                        char tempChar = richTextBox1.Text[richTextBox1.SelectionStart - 1];
                                        this.suspendBackspaceRepeat = (tempChar == '\'' || tempChar == '\"');
                                    }
                                }

                            }
                            // A suspended Backspace is swallowed, debugKey starts over, and the
                            // text-changed handler runs directly.
                            if (this.suspendBackspaceRepeat)
                            {
                                e.Handled = true;
                                e.SuppressKeyPress = true;
                                debugKey = 0;
                                richTextBox1_TextChanged();
                                return;
                            }
                            TrackBackspacedText(this.debugKey);

                        }
                        // The previous position is cached before it is overwritten. The colour
                        // rules above read LastKeydownSelection from the previous key, so this
                        // update has to come after them.
                        this.cachedLastKeydownSelection = this.LastKeydownSelection;
                        this.LastKeydownSelection = richTextBox1.SelectionStart;

                        if (!this.suspendBackspaceRepeat)
                        {
                            ManageUndoStack(e);
                        }
                        // The Ctrl+X text is only removed here, after the undo stack has been
                        // updated for the synthetic Delete.
                        if (addedDeleteCtrl)
                        {
                            richTextBox1.SelectedText = "";
                        }

                        // Tab autocompletes when either list has a selected item; otherwise it
                        // goes to the normal tab handling. The XsdListView check here does not
                        // require the list to be visible.
                        if (e.KeyCode == System.Windows.Forms.Keys.Tab)
                        {
                            ResetKeyDown(e);
                            bool autoCompleted = xForm.XsdListView.SelectedItems.Count > 0;
                            if (!autoCompleted && intForm != null)
                            {
                                autoCompleted = intForm.Visible && intForm.IntelliList.SelectedItems.Count > 0;
                            }

                            if (autoCompleted)
                            {
                                this.AutoCompleteOnTab();
                            }
                            else
                            {
                                HandleTabKey(e);
                            }
                        }
                        // Any exception in this block is swallowed. The remaining steps are
                        // skipped, but the tail below still runs.
                        TextChangedActions();
                    }
                    catch
                    {
                        // nothing to do here
                    }
                }
            }
            // Both flags are true for keys that never reached the editing path.
            this.selectionChangeOnly = !selectionOnly;
            this.realSelectionChangeOnly = !selectionOnly;
            this.ctrlKpressed = false;
            if (!xmlPasted)
            {
                if (!selectionOnly)
                {
                    // During an active drag, Left and Right collapse the caret to the start or end
                    // of the drag target, consume the key, and handle the selection change at
                    // once.
                    if (this.cachedDragData.isActive && (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right))
                    {
                        if (e.KeyCode == Keys.Left)
                        {
                            richTextBox1.SelectionStart = this.cachedDragData.targetStart;
                            richTextBox1.SelectionLength = 0;
                        }
                        else
                        {
                            richTextBox1.SelectionStart = this.cachedDragData.targetEnd;
                            richTextBox1.SelectionLength = 0;
                        }
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        HandleSelectionChange(false, false, -1);
                        return;
                    }
                    initSelectionTimer(false, false, -1);
                }
                else
                {
                    // After an edit, painting is held off through the MyInkedit subclass, so
                    // richTextBox1 must be that type, and the keydown timer takes over.
                    MyInkedit ink = (MyInkedit)richTextBox1;
                    ink.InhibitPaint = true;
                    initKeydownTimer();
                }
            }
        }

        /// <summary>
        /// returns one of the two visible autocomplete listviews if either are visible.  Otherwise null
        /// </summary>
        private ListView GetAutoCompleteList()
        {
            // The IntelliList is preferred. XsdListView is only used when the IntelliList is
            // hidden or has nothing selected. intForm must not be null, because it is dereferenced
            // without a check.
            bool found = false;
            ListView lsv = null;
            if (intForm.IntelliList != null)
            {
                found = (intForm.IntelliList.SelectedItems.Count > 0 && intForm.Visible);
                if (found)
                {
                    lsv = intForm.IntelliList;
                }
            }
            if (!found)
            {
                if (xForm.XsdListView != null)
                {
                    found = (xForm.XsdListView.Visible && xForm.XsdListView.SelectedItems.Count > 0);
                    if (found)
                    {
                        lsv = xForm.XsdListView;
                    }
                }
            }
            return lsv;
        }

        /// <summary>
        /// Replaces the partly typed text before the caret with the chosen list item. XsdListView's
        /// selection is used first, otherwise the IntelliList's, so at least one of them must have
        /// a selected item.
        /// </summary>
        public void AutoCompleteOnTab()
        {
            string lbxStr;
            if (xForm.XsdListView.SelectedItems.Count > 0)
            {
                lbxStr = xForm.XsdListView.SelectedItems[0].Text;
            }
            else
            {
                lbxStr = intForm.IntelliList.SelectedItems[0].Text;
            }
            int curPos = richTextBox1.SelectionStart;
            int charCount = 0;
            // For names, the scan counts back from the caret until whitespace, '<' or 100
            // characters. For example, "<ro" with the caret at 3 counts 'o' and 'r' and stops at
            // index 0, so "ro" is replaced. Index 0 itself is never examined.
            if (this.cachedExpectedType == expectedListType.attribute || this.cachedExpectedType == expectedListType.element)
            {
                int startPos = curPos - 1;
                for (int i = startPos; i > 0; i--)
                {
                    if (charCount > 99)
                    {
                        break;
                    }
                    char myChar = richTextBox1.Text[i];
                    if (char.IsWhiteSpace(myChar) || myChar == '<')
                    {
                        break;
                    }
                    charCount++;
                }
            }
            else if (this.cachedExpectedType == expectedListType.attributeValue)
            {
                // For attribute values, everything after the opening quote up to the caret is
                // replaced. For element values, everything from the end of the holding start tag
                // is replaced. Any other expected type leaves the count at 0, so the item is
                // inserted at the caret.
                charCount = curPos - (this.selectedAttribute.StartValuePosition + 1);
            }
            else if (this.cachedExpectedType == expectedListType.elementValue)
            {
                charCount = curPos - (this.selectedHoldingElement.StartTagEnd);
            }

            SlimFlex.freezeControl(richTextBox1);
            richTextBox1.Select(curPos - charCount, charCount);
            bool endsWithColon = false;
            if (lbxStr.Length > 0)
            {
                endsWithColon = lbxStr[lbxStr.Length - 1] == ':';
            }
            // Attribute names get an empty quoted value appended, except names ending in ':',
            // which are inserted as typed. For example, choosing "id" after typing "i" gives
            // id="".
            if (this.cachedExpectedType == expectedListType.attribute && !endsWithColon)
            {
                lbxStr += "=\"\"";
            }
            richTextBox1.SelectedText = lbxStr;
            if (this.cachedExpectedType == expectedListType.attribute && !endsWithColon)
            {
                // The caret is moved back between the added quotes, and autoTypeUndoOffset records
                // the one auto-typed character. (Select: Mono's SelectionStart moves only the start.)
                richTextBox1.Select(richTextBox1.SelectionStart - 1, 0);
                this.autoTypeUndoOffset = 1;
            }
            else if (this.cachedExpectedType == expectedListType.attributeValue)
            {
                // After an attribute value is inserted, the caret is moved one character past the
                // end of the inserted text.
                richTextBox1.Select(richTextBox1.SelectionStart + 1, 0);
            }
            SlimFlex.unFreezeControl(richTextBox1);
            richTextBox1.Refresh();
        }
    }
}
