/*
 * Handles the XPath editor side of the form: it keeps the recent-file and XPath-library menus,
 * prefix-matches typed text against the intellisense list, finds where the last XPath step begins,
 * and edits the variables grid and its recycle bin. The listPath and listRecent lists are each
 * kept index for index with the menu items built beside them. findNode gathers typed characters
 * for AutoSelect, and the completion methods write the match back over the block that
 * GetReplaceBlockPosition marks. BackStep gives step boundaries to the completion, help and debug
 * code, and keeps deleted text on backStepStack for ForwardStep. Text changes made by code are
 * wrapped in richXPathEditorBox1.Tag = "x" and then "".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.Xml.Xsl;
using System.Data;
using System.Xml.Schema;
using System.IO;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Management;
using XmlTester;

namespace FlexPath
{
    public partial class SlimFlex
    {
        /// <summary>
        /// Shows fileName on the split button and, if it is new, adds it to listPath, the button's
        /// drop-down and the recent-library menu together, so the three stay aligned by position.
        /// </summary>
        private void UpdateXPathList(string fileName, System.Windows.Forms.ToolStripSplitButton xpathlist,
                                        ToolStripMenuItem recentXPathLibraryFilesToolStripMenuItem)
        {
            if (listPath.Count == 0)
            {
            }
            ToolStripItemCollection items = xpathlist.DropDownItems;
            string shortFileName = System.IO.Path.GetFileName(fileName);
            xpathlist.Text = shortFileName;
            xpathlist.ToolTipText = fileName;

            // A known file adds nothing; only the button's Tag is updated, and it gets the
            // zero-based list index.
            int pos = listPath.IndexOf(fileName);
            if (pos < 0)
            {
                // The oldest entry is dropped from all three collections only once the list holds
                // more than 12 entries, so it settles at 13: 13 entries, drop one to 12, add one
                // back to 13.
                if (listPath.Count > 12)
                {
                    listPath.RemoveAt(0);
                    recentXPathLibraryFilesToolStripMenuItem.DropDownItems.RemoveAt(0);
                    xpathlist.DropDownItems.RemoveAt(0);
                }
                listPath.Add(fileName);
                ToolStripMenuItem ddItem = new ToolStripMenuItem(shortFileName);
                ddItem.ToolTipText = fileName;
                // New drop-down items take a one-based position, the count before the add plus
                // one, as their Tag, and the button's Tag gets the same value.
                ddItem.Tag = items.Count + 1;
                xpathlist.Tag = items.Count + 1;
                items.Add(ddItem);

                ToolStripMenuItem ddRecentItem = new ToolStripMenuItem(shortFileName);
                ddRecentItem.ToolTipText = fileName;
                recentXPathLibraryFilesToolStripMenuItem.DropDownItems.Add(ddRecentItem);
            }
            else
            {
                xpathlist.Tag = pos;
            }
        }

        /// <summary>
        /// Moves fullpath to the end of listRecent and of the menu, adding it if absent, so the
        /// last entry is always the most recent. The list and the menu items are removed and added
        /// at the same indexes, which keeps them parallel.
        /// </summary>
        private void AddToRecentList(string fullpath, ToolStripMenuItem recentFilesToolStripMenuItem)
        {
            int idx = -1;
            // PopulateRecentList is called only while the list is empty.
            if (listRecent.Count == 0)
            {
                PopulateRecentList();
            }
            // Once more than 12 entries are held, a new path pushes out the oldest entry. A path
            // already in the list is moved instead and does not count toward the cap.
            if (listRecent.Count > 12)
            {
                if (!listRecent.Contains(fullpath))
                {
                    listRecent.RemoveAt(0);
                    recentFilesToolStripMenuItem.DropDownItems.RemoveAt(0);
                }
            }
            // idx stays -1 when the path is already last, since nothing needs to move. It is also
            // -1 when the path is absent, because IndexOf then returns -1. Example: [a,b,c] with b
            // gives idx 1, b is removed, and b is appended to give [a,c,b].
            if (listRecent.Count > 0)
            {
                if (listRecent.IndexOf(fullpath) != listRecent.Count - 1)
                {
                    idx = listRecent.IndexOf(fullpath);
                }
            }
            if (idx > -1)
            {
                listRecent.RemoveAt(idx);
                recentFilesToolStripMenuItem.DropDownItems.RemoveAt(idx);
            }
            // This test also stops a duplicate when the path was already last and so was never
            // removed.
            if (!listRecent.Contains(fullpath))
            {
                listRecent.Add(fullpath);
                ToolStripMenuItem ddItem = new ToolStripMenuItem(System.IO.Path.GetFileName(fullpath));
                ddItem.ToolTipText = fullpath;
                recentFilesToolStripMenuItem.DropDownItems.Add(ddItem);
            }
        }

        private void PopulateRecentList()
        {
        }

        /// <summary>
        /// Adds one library entry, named by its file name and showing the full path as its tooltip.
        /// Any exception while building the item is dropped, and that entry is skipped.
        /// </summary>
        private void PopulateLibraryList(string trimlocation, ToolStripMenuItem recentXPathLibraryFilesToolStripMenuItem)
        {
            try
            {
                ToolStripMenuItem ddItem = new ToolStripMenuItem(Path.GetFileName(trimlocation));
                ddItem.ToolTipText = trimlocation;
                recentXPathLibraryFilesToolStripMenuItem.DropDownItems.Add(ddItem);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads the saved library list into listPath and into the ts drop-down. It only does this
        /// while listPath is empty, so calling it again after loading does nothing.
        /// </summary>
        private void GetXPathListSettings(ToolStripMenuItem recentXPathLibraryFilesToolStripMenuItem, string filePathList, ToolStripMenuItem ts)
        {
            if (listPath.Count != 0)
            {
                return;
            }
            // The list is split on '\r' only. Trim then removes the '\n' and spaces of each CRLF
            // line, so "a.xml\r\nb.xml" yields "a.xml" and "b.xml".
            char[] splitter = new char[] { '\r' };
            string[] parts = filePathList.Split(splitter, StringSplitOptions.RemoveEmptyEntries);

            // Only the first item of the recent-library menu is removed here, and only if one
            // exists.
            if (recentXPathLibraryFilesToolStripMenuItem.DropDownItems.Count > 0)
            {
                recentXPathLibraryFilesToolStripMenuItem.DropDownItems.RemoveAt(0);
            }
            foreach (string pathName in parts)    
            {
                string ptrim = pathName.Trim();
                if (ptrim != "" && ptrim!= "\n")
                {
                    listPath.Add(ptrim);
                    PopulateXPathList(ptrim, ts);
                }
            }
        }

        /// <summary>
        /// Adds a drop-down item for fileName with a one-based Tag, matching the numbering used by
        /// UpdateXPathList. Any exception is dropped.
        /// </summary>
        private void PopulateXPathList(string fileName, ToolStripMenuItem xpathlist)
        {
            try
            {
                ToolStripItemCollection items = xpathlist.DropDownItems;
                string shortFileName = Path.GetFileName(fileName);
                ToolStripMenuItem ddItem = new ToolStripMenuItem(shortFileName);
                ddItem.ToolTipText = fileName;
                ddItem.Tag = items.Count + 1;
                items.Add(ddItem);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Expands nextNode and then recurses into each child with the depth reduced by one. A
        /// depth of 2 opens the node and its direct children. A depth of 1 or less opens only the
        /// node itself.
        /// </summary>
        private void ExpandNodes(int requiredNestedIncrease, TreeNode nextNode)
        {
            nextNode.Expand();
            if (requiredNestedIncrease - 1 > 0)
            {
                for (int i = 0; i < nextNode.Nodes.Count; i++)
                {
                    ExpandNodes((requiredNestedIncrease - 1), nextNode.Nodes[i]);
                }
            }
        }

        /// <summary>
        /// Walks requiredNestedDecrease levels down from nextNode and collapses the children found
        /// there. With 0 its direct children collapse, and with 1 its grandchildren collapse. A
        /// negative value never reaches 0, so it only recurses down to the leaves and collapses
        /// nothing.
        /// </summary>
        private void ContractNodes(int requiredNestedDecrease, TreeNode nextNode)
        {
                for (int i = 0; i < nextNode.Nodes.Count; i++)
                {
                    if (requiredNestedDecrease == 0)
                        nextNode.Nodes[i].Collapse();
                    else
                    ContractNodes((requiredNestedDecrease - 1), nextNode.Nodes[i]);
                }
        }

        /// <summary>
        /// Appends the typed character to findNode and searches again, so the search prefix grows
        /// one key at a time. Candidates are upper-cased before the prefix test, so letters only
        /// match when findNode holds them in upper case.
        /// </summary>
        private string AutoSelect(char c)
        {
            findNode += Convert.ToString(c);
            return AutoSelect();
        }
        /// <summary>
        /// Searches a copy of the current intellisense items and does not refill the grid.
        /// </summary>
        private string AutoSelect()
        {
            ListViewItem [] intelItems = new ListViewItem[listIntelliView1.Items.Count];
            listIntelliView1.Items.CopyTo(intelItems, 0);
            return AutoSelect(intelItems, false);
        }
        /// <summary>
        /// Finds the first item whose normalised name starts with findNode, selects and highlights
        /// it, and returns its text. It returns "" when inhibited, when the list is empty, or when
        /// nothing matches. A miss also resets findNode so the next key starts a new prefix. Any
        /// exception during the scan, such as a null Tag, is dropped, and whatever was found so far
        /// is kept.
        /// </summary>
        private string AutoSelect(ListViewItem[] intelItems, bool fillGridIfFound)
        {
            int found = -1;
            bool isURI = false;
            if (inhibitAutoSelect) return "";
            if (intelItems.Length == 0) return "";
            try
            {
                // Only the first item's Text decides the URI mode. In that mode every tag that is
                // not an AvailableNode loses its first three characters before matching.
                string itemTest = intelItems[0].Text;
                if (itemTest == "xs:anyURI")
                {
                    isURI = true;
                }
               
                for (int i = 0; i < intelItems.Length; i++)
                {
                    string foundnode;
                        object Itag = intelItems[i].Tag;
                        // AvailableNode tags are matched by LocalName, so a prefixed element is
                        // found by its local part.
                        if (Itag.GetType() == typeof(AvailableNode))
                        {
                            AvailableNode aN = (AvailableNode)intelItems[i].Tag;
                            foundnode = aN.LocalName.ToUpper();
                        }
                        else if (isURI)
                        {
                            foundnode = Itag.ToString().ToUpper().Substring(3);
                        }
                        else
                        {
                            foundnode = Itag.ToString().ToUpper();
                        }
                        // A leading quote is removed, so a quoted literal matches on its content.
                        if (foundnode.StartsWith("'"))
                        {
                            foundnode = foundnode.Substring(1);
                        }
                        else
                        {
                            // The text after the first colon is used only when the colon is past
                            // index 1, is not the last character and the name does not end in
                            // "::". So "XS:STRING" is matched as "STRING", while "FN:", "A:B" and
                            // "CHILD::" are kept whole.
                            int idx = foundnode.IndexOf(":");
                            if (idx > 1)
                            {
                                if (idx < foundnode.Length - 1)
                                {
                                    if (!foundnode.EndsWith("::"))
                                    {
                                        foundnode = foundnode.Substring(idx + 1);
                                    }
                                }
                            }
                        }
                        // The first match wins, so the order of the list decides between names
                        // that share a prefix.
                        if (foundnode.StartsWith(findNode))
                        {
                            found = i;
                            break;
                        }
                }
                // ClearListViewSelItem removes the old highlight, and clearing findNode makes the
                // next key start a new prefix.
                if (found < 0)
                {
                    ClearListViewSelItem(listIntelliView1);
                    findNode = "";
                }
                else
                {
                    if (fillGridIfFound)
                    {
                        FillGridNodeList(intelItems);
                    }
                    SelectListItem(listIntelliView1, found);
                }
            }
            catch
            {
            }
            // The returned text is read from listIntelliView1 at the found index, not from the
            // array that was searched.
            if (found > -1)
            {
                return (listIntelliView1.Items[found].Text);
            }
            else
                return "";
        }

        /// <summary>
        /// Clamps selIndex into 0..Count-1, removes the previous highlight, then selects, tints and
        /// scrolls to the item. With Up at the first item the index -1 becomes 0, so the selection
        /// stays put. Callers only use this when the list has items, because an empty list leaves
        /// no valid index.
        /// </summary>
        private void SelectListItem(ListView li, int selIndex)
        {
            // Out-of-range requests are pinned to the nearest end instead of wrapping around.
            if (selIndex > li.Items.Count - 1)
                selIndex = li.Items.Count - 1;
            else if (selIndex < 0)
                selIndex = 0;
            // The highlight is cleared on listIntelliView1 whatever list li is passed.
            ClearListViewSelItem(listIntelliView1);
            li.Items[selIndex].Selected = true;
            li.Items[selIndex].BackColor = Color.FromArgb(192, 225, 192);
            li.EnsureVisible(selIndex);
        }

        /// <summary>
        /// Replaces the text from the block start given by GetReplaceBlockPosition up to the end of
        /// the editor with str. After SelectAndColorText, assigning SelectedText replaces the
        /// current selection.
        /// </summary>
        private void CompleteFromNodeList(string str)
        {
            richXPathEditorBox1.Tag = "x";
            int pos = GetReplaceBlockPosition(richXPathEditorBox1.Text);
            int len = richXPathEditorBox1.TextLength - pos;
            SelectAndColorText(pos, len, true);
            richXPathEditorBox1.SelectedText = str;
            richXPathEditorBox1.Tag = "";
        }

        /// <summary>
        /// Like CompleteFromNodeList, but the text written is the selected intellisense entry
        /// passed through AdaptNodeName. It does nothing when no entry is selected.
        /// </summary>
        private void ReplaceLastBlock()
        {
            if (listIntelliView1.SelectedItems.Count > 0)
            {
                richXPathEditorBox1.Tag = "x";
                string str = listIntelliView1.SelectedItems[0].Text;
                string revised = AdaptNodeName(str, 1);
                int pos = GetReplaceBlockPosition(richXPathEditorBox1.Text);
                int len = richXPathEditorBox1.TextLength - pos;
                SelectAndColorText(pos, len, true);
                richXPathEditorBox1.SelectedText = revised;
                richXPathEditorBox1.Tag = "";
            }
        }

        /// <summary>
        /// Replaces the current block with the typed prefix in lower case, keeping what was typed
        /// so far while an entry is selected. Errors are dropped, and Tag is reset after the catch,
        /// so the bracketing closes even on failure.
        /// </summary>
        private void AutoCompleteHint()
        {
            if (listIntelliView1.SelectedItems.Count > 0)
            {
                richXPathEditorBox1.Tag = "x";
                try
                {
                    int pos = GetReplaceBlockPosition(richXPathEditorBox1.Text);
                    int len = richXPathEditorBox1.TextLength - pos;
                    SelectAndColorText(pos, len, true);
                    richXPathEditorBox1.SelectedText = findNode.ToLower();
                }
                catch
                {
                }
                // This runs after the catch, so a failed replacement still resets Tag.
                richXPathEditorBox1.Tag = "";
            }
        }

        /// <summary>
        /// Appends value at the end of the editor, leaves the caret there and focuses the box.
        /// </summary>
        private void AppendValue(string value)
        {
            // An "@" that would follow a name gets a "/" in front, so "a/b" becomes "a/b/@" while
            // "a/b[" becomes "a/b[@". Texts of two characters or fewer are left alone.
            if (richXPathEditorBox1.Text.Length > 2 && value == "@")
            {
                char c = richXPathEditorBox1.Text[richXPathEditorBox1.TextLength - 1];
                if (c != '/' && c != '[')
                    value = "/@";
            }

            // The caret is moved to the end before assigning SelectedText, so the value is added
            // at the end rather than at the caret. It is moved to the end again afterwards.
            richXPathEditorBox1.SelectionStart = richXPathEditorBox1.Text.Length;
            richXPathEditorBox1.SelectedText = value;

            richXPathEditorBox1.SelectionStart = richXPathEditorBox1.Text.Length;
            richXPathEditorBox1.Focus();
        }

        /// <summary>
        /// Returns the selected list entry with its last character removed, so "count(" gives
        /// "count". "position()" and "last()" are returned whole. A null selection makes ToString
        /// throw.
        /// </summary>
        private static string GetNodeString(ListBox currList)
        {
            string str = currList.SelectedItem.ToString();
            if (str == "position()" || str == "last()")
            {
            }
            else
            {
                str = str.Remove(str.Length - 1, 1);
            }
            return str;
        }

        /// <summary>
        /// Works on the editor text cut at the caret, and deletes the last step when withDelete is
        /// set.
        /// </summary>
        public int BackStep(bool withDelete)
        {
            return BackStep("", withDelete, -1);
        }
        /// <summary>
        /// Finds the step start in sXpath itself. Passing its full length as altStartPos cuts
        /// nothing and keeps the editor's caret out of it. An empty string returns 0.
        /// </summary>
        public int BackStepThreadSafe(string sXpath)
        {
            if (sXpath != "")
            {
                return BackStep(sXpath, false, sXpath.Length);
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// altStartPos cuts sXpath before the search. A value below 0 or past the end falls back to
        /// cutting at the editor's caret.
        /// </summary>
        public int BackStepThreadSafe(string sXpath, int altStartPos)
        {
            if (sXpath != "")
            {
                return BackStep(sXpath, false, altStartPos);
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// A non-empty sxpath is searched without a start cut. With withDelete the editor text is
        /// used instead.
        /// </summary>
        public int BackStep(string sxpath, bool withDelete)
        {
            return BackStep(sxpath, withDelete, -1);
        }

        /// <summary>
        /// Searches the editor text cut at altStartPos, with no deletion.
        /// </summary>
        public int BackStep(int altStartPos)
        {
           return BackStep("", false, altStartPos);
        }

        /// <summary>
        /// Appends the text most recently deleted by BackStep, which is the top of backStepStack,
        /// at the end of the editor, not where it was taken from.
        /// </summary>
        public void ForwardStep()
        {
            if (backStepStack.Count > 0)
            {
                this.richXPathEditorBox1.AppendText(backStepStack.Pop());
            }
        }
        /// <summary>
        /// Returns the index where the last XPath step or token of strTest begins. That index is
        /// the largest of the candidate boundaries: after '@', '/', ',', space, '[', '(' or "::".
        /// With withDelete it also deletes from that index to the end of the editor and pushes the
        /// removed text on backStepStack for ForwardStep. Texts shorter than two characters return
        /// 0.
        /// </summary>
        public int BackStep(string strTest, bool withDelete, int altStartPos)
        {
            int y, u, v, x;
            int w = 0;
            int retVal = 0;
            // withDelete always works on the live editor text, even if a string was passed,
            // because the selection it builds refers to the editor.
            if (withDelete || strTest == "")
            {
                        strTest = richXPathEditorBox1.Text;
            }
            // Swapping '\n' for a space is a one-for-one change, so indexes still match the
            // editor. A line break also counts as a separator through the space search.
            strTest = strTest.Replace('\n', ' ');
            if (strTest.Length < 2)return 0;
            // The cut comes first, in order: altStartPos, then one character less for delete, then
            // the editor caret. The search therefore only sees text before the chosen point.
            // Errors reading the caret are ignored.
            if (altStartPos > -1 && altStartPos <= strTest.Length)
            {
                strTest = strTest.Remove(altStartPos);
            }
            else if (withDelete)
            {
                strTest = strTest.Remove(strTest.Length - 1, 1);
            }
            else
            {
                try
                {
                    if (richXPathEditorBox1.SelectionStart < strTest.Length)
                    {
                        strTest = strTest.Remove(richXPathEditorBox1.SelectionStart);
                    }
                }
                catch
                { }
            }
            // Each single-character candidate is one past what GetLastCharPos reports for that
            // character. The largest candidate below wins, so the innermost boundary decides.
            int atch = xpEditor.GetLastCharPos(strTest, '@') + 1;
            retVal = xpEditor.GetLastCharPos(strTest, '/') + 1;
            int commach = xpEditor.GetLastCharPos(strTest, ',') + 1;
            y = xpEditor.GetLastCharPos(strTest, ' ') + 1;
            u = xpEditor.GetLastCharPos(strTest, '[') + 1;
            if (withDelete)
            {
                v = getLastNonRedBracket(strTest);
            }
            else
            {
                v = xpEditor.GetLastCharPos(strTest, '(') + 1;
            }
            // Colons are kept apart from the others: only an axis "::" counts as a boundary, so a
            // prefix such as "xs:" stays inside its step. If the last colon is single, the colon
            // before it is checked, and a "::" there still gives a boundary. Otherwise x becomes
            // -1.
            x = xpEditor.GetLastCharPos(strTest, ':');
            if (x > 0)
            {
                if (strTest[x - 1] == ':')
                {
                    x++;
                }
                else
                {
                    // xt is a leading part of strTest, so positions found in it index strTest as
                    // well.
                    string xt = strTest.Remove(x);
                    x = xpEditor.GetLastCharPos(xt, ':');
                    if (x > 0)
                    {
                        if (strTest[x - 1] == ':')
                        {
                            x++;
                        }
                        else
                        {
                            x = -1;
                        }
                    } 
                }
            }
            if (strTest.EndsWith("::"))
            {
                w = -1;
            }
            // Only larger candidates replace retVal. For example, if '/' gives 2 and '[' gives 4,
            // retVal is 4 and the block starts after the bracket.
            if (atch > retVal)
            {
                retVal = atch;
            }
            if (w > retVal)
            {
                retVal = w;
            }
            if (y > retVal)
            {
                retVal = y;
            }
            if (u > retVal)
            {
                retVal = u;
            }
            if (v > retVal)
            {
                retVal = v;
            }
            if (commach > retVal)
            {
                retVal = commach;
            }
            if (x > retVal)
            {
                retVal = x;
            }
            // strTest lost one character in the cut above, so the selection length strTest.Length
            // + 1 - retVal reaches the editor's real end. For retVal 2 on a four-character text
            // this is 3 + 1 - 2 = 2 characters.
            if (withDelete)
            {
                richXPathEditorBox1.SelectionStart = retVal;
                // Setting SelectedText to "" then deletes that range. Only non-empty deletions are
                // pushed, so ForwardStep never pops an empty entry.
                richXPathEditorBox1.SelectionLength = strTest.Length + 1 - retVal;
                if (richXPathEditorBox1.SelectionLength > 0)
                {
                    backStepStack.Push(richXPathEditorBox1.SelectedText);
                }
                richXPathEditorBox1.SelectedText = "";

                richXPathEditorBox1.Focus();
            }
            return retVal;
        }

        /// <summary>
        /// Maps the text from GetStringTypeFromResult to a ResultType. Any text that is not one of
        /// the seven listed names gives ResultTypeNull.
        /// </summary>
        public SlimFlex.ResultType GetResultTypeFromString(string strType)
        {
            SlimFlex.ResultType thisResultType = SlimFlex.ResultType.ResultTypeNull;
            strType = GetStringTypeFromResult(strType);

            switch (strType)
            {
                case "Attribute":
                    thisResultType = SlimFlex.ResultType.ResultTypeAttribute;
                    break;
                case "Comment":
                    thisResultType = SlimFlex.ResultType.ResultTypeComment;
                    break;
                case "Text":
                    thisResultType = SlimFlex.ResultType.ResultTypeTextNode;
                    break;
                case "MixedText":
                    thisResultType = SlimFlex.ResultType.ResultTypeMixedTextNode;
                    break;
                case "Element":
                    thisResultType = SlimFlex.ResultType.ResultTypeElement;
                    break;
                case "ProcessingInstruction":
                    thisResultType = SlimFlex.ResultType.ResultTypeProcessingInstruction;
                    break;
                case "Incomplete":
                    thisResultType = SlimFlex.ResultType.ResultTypeIncomplete;
                    break;
            }
            return thisResultType;
        }
        private void EvalSelectedStep(string strXpath)
        {
            EvalSelectedStep(strXpath, "");
        }
        /// <summary>
        /// Evaluates strXpath into the location box and falls back to altXpath only when the first
        /// evaluation fails and an alternative is given. If both fail, the first result string is
        /// still shown.
        /// </summary>
        private void EvalSelectedStep(string strXpath, string altXpath)
        {
            bool statusOk;
            string resultStr = "";
            bool hasAlt = false;
            string resultStrAlt = "";
            statusOk = xpEditor.evalXpath(richXPathEditorBox1, this.treeView1, out resultStr, variableTable, variablePathTable, strXpath);
            // The alternative result replaces the first one only when its own evaluation succeeds.
            if (!statusOk && altXpath != "")
            {
                statusOk = xpEditor.evalXpath(richXPathEditorBox1, this.treeView1, out resultStrAlt, variableTable, variablePathTable, altXpath);
                if (statusOk)
                {
                    hasAlt = true;
                }
            }
            if (!hasAlt)
            {
            }
            else
            {
                resultStr = resultStrAlt;
            }
            // The "\par\pard" sequence is removed from the RTF before it is assigned to the
            // location box.
            resultStr = resultStr.Replace("\\par\\pard", "");
            this.richXPathLocationBox5.Rtf = resultStr;
        }

        /// <summary>
        /// Reads XML from fs, runs it through the import-xpath.xsl stylesheet in the resource
        /// folder, and deserializes the output into a DataTable. The importedDt passed in is
        /// replaced by the result.
        /// </summary>
        private static DataTable StandardXPathImport(System.IO.Stream fs, System.Xml.Serialization.XmlSerializer dataTableSerializer, DataTable importedDt)
        {
            XslCompiledTransform importTransform = new XslCompiledTransform();
            string strTempNsPath = "";
            string xmlOutPath = "";

            // A failure to create the reader is ignored here, so the transform below runs with
            // whatever reader was made.
            XmlReader reader = null;
            try
            {
                reader = XmlReader.Create(fs);
            }
            catch
            {
            }
            XsltSettings settings = new XsltSettings();
            try
            {
                string importPath = XmlTester.Form1.ResourceFilePath + @"\xslt\import-xpath.xsl";
                importTransform.Load(importPath, null, null);

                MemoryStream outputStream = new MemoryStream();
                importTransform.Transform(reader, null, outputStream);
                outputStream.Seek(0, SeekOrigin.Begin);
                // The memory stream is rewound to the start first, because the transform leaves
                // its position at the end and the deserializer reads from the current position.
                importedDt = (DataTable)dataTableSerializer.Deserialize(outputStream);
            }
            catch (Exception ex)
            {
                // Load, transform and deserialize failures are rethrown as a plain Exception that
                // carries only the original message with a prefix.
                throw new Exception("Error in StandardXPathImport: " + ex.Message);
            }
            return importedDt;
        }

  
        /// <summary>
        /// Builds an unused file path for a stylesheet derived from a schema. The folder is "sch-"
        /// plus the schema's name beside the schema file, and the file is "svrl-schema-N.xsl", or
        /// "msg-schema-N.xsl" when forMessage is set, with N counting up from 1.
        /// </summary>
        private static string CreateDerivedXslPath(string schemaPath, bool forMessage)
        {
            // The folder is created if it does not exist, so the returned path can be written to
            // directly.
            string dirPath = System.IO.Path.GetDirectoryName(schemaPath) + @"\sch-" + System.IO.Path.GetFileNameWithoutExtension(schemaPath);

            if (!System.IO.Directory.Exists(dirPath))
            {
                System.IO.Directory.CreateDirectory(dirPath);
            }
            string svrl = "svrl";
            if (forMessage) svrl = "msg";
            // c holds the length of the last suffix added, so each loop swaps "1.xsl" (5
            // characters) for "2.xsl". When N reaches 10 the suffix "10.xsl" is 6 characters and c
            // follows it.
            int v = 0;
            int c = 0;
            dirPath = dirPath + "\\" + svrl + "-schema-";
            do
            {
                v++;
                string st = v.ToString() + ".xsl";
                if (c > 0)
                {
                    // The loop stops at the first N whose file does not exist, so existing derived
                    // files are never overwritten.
                    dirPath = dirPath.Remove(dirPath.Length - c) + st;
                }
                else
                {
                    dirPath += st;
                }
                c = st.Length;
            } while (System.IO.File.Exists(dirPath));
            return dirPath;
        }

        /// <summary>
        /// Leaves debug mode, loads the location box text into the editor with the caret at the
        /// end, and runs the expression. inhibitScroll is set only after DoExpression has run.
        /// </summary>
        public void XmlEditor_DoubleClick()
        {
            if (this.chkDebug.Checked)
            {
                this.chkDebug.Checked = false;
            }
            richXPathEditorBox1.Focus();
            richXPathEditorBox1.Tag = "x";
            richXPathEditorBox1.Text = richXPathLocationBox5.Text;
            richXPathEditorBox1.SelectionStart = richXPathEditorBox1.TextLength;
            richXPathEditorBox1.Tag = "";
            // DoExpression(false) runs after the editor text and caret are set, so it works on the
            // copied expression.
            DoExpression(false);
            inhibitScroll = true;

        }

        /// <summary>
        /// Builds an expression from the chosen attribute grid row, runs it, and mirrors the
        /// editor's RTF into the location box. The grid and the editor Tags are each set to "x"
        /// around their own updates. Any failure is dropped.
        /// </summary>
        public void attributesGrid4_DoubleClick(int rowIndex, bool includePredicates)
        {
            try
            {
                inhibitScroll = true;
                dgvAttributes4.Tag = "x";
                SelectedFromGrid(false, rowIndex, includePredicates);
                dgvAttributes4.Tag = "";
                this.richXPathEditorBox1.Focus();
                richXPathEditorBox1.Tag = "x";
                richXPathEditorBox1.SelectionStart = richXPathEditorBox1.Text.Length;
                // boxPos records the caret at the end of the new text before DoExpression(true)
                // runs.
                boxPos = richXPathEditorBox1.SelectionStart;
                richXPathEditorBox1.Tag = "";
                inhibitScroll = true;
                try
                {
                    DoExpression(true);

                }
                catch
                { }

                // The location box copies the editor's formatted text even when DoExpression
                // failed.
                richXPathLocationBox5.Rtf = richXPathEditorBox1.Rtf;
                dgvAttributes4.ClearSelection();
            }
            catch
            { }
        }

         /// <summary>
         /// Moves each distinct row under the selected variable cells into or out of the recycle
         /// bin, then refreshes the group view and commits the table. Rows in the "global" group
         /// are skipped unless the current group is "global" or "(All Groups)". Any exception stops
         /// the whole operation silently.
         /// </summary>
         public void MoveSelectedRows(bool isForRecycleBin)
        {
            int numSelCells = dgvVariables3.SelectedCells.Count;
            DataGridViewSelectedCellCollection selCells = dgvVariables3.SelectedCells;
            try
            {
                if (numSelCells > 0)
                {
                    System.Collections.ArrayList selIndex = new System.Collections.ArrayList();

                    // Column 2 of the grid holds a row's group, as in the recycle bin methods
                    // below.
                    bool useAllGroups = false;
                    if (xForm.SelectedGroupText == "global" || xForm.SelectedGroupText == "(All Groups)")
                        useAllGroups = true;
                    for (int i = 0; i < numSelCells; i++)
                    {
                        int rowIndex = selCells[i].RowIndex;
                        // Several selected cells can share a row, so rows are collected once each
                        // by index.
                        string dgv = dgvVariables3.Rows[rowIndex].Cells[2].Value.ToString();
                        if (dgv == "global" && !useAllGroups)
                        {
                        }
                        else
                        {
                            if (i == 0)
                            {
                                selIndex.Add(rowIndex);
                            }
                            else
                            {
                                if (!selIndex.Contains(rowIndex))
                                {
                                    selIndex.Add(rowIndex);
                                }
                            }
                        }
                    }
                    int test = 0;
                    // The indices are int values, so the ArrayList sorts them by number.
                    selIndex.Sort();
                    freezeControl(dgvVariables3);
                    for (int i = selIndex.Count - 1; i >= 0; i--)
                    {
                        // Indices are sorted ascending and taken from the last, so a row that
                        // leaves the grid shifts none of those still to move.
                        test = Convert.ToInt32(selIndex[i]);
                        if (isForRecycleBin)
                            MoveRowToRecycleBin(test);
                        else
                            MoveRowFromRecycleBin(test);
                    }
                    unFreezeControl(dgvVariables3);
                    dgvVariables3.Refresh();
                    ChangeGroupSelection();
                    xpHandler.ExpressionTable.AcceptChanges();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Deletes every data row of the variables grid, from the last row to the first, so each
        /// index still points at an undeleted row, then commits. numRows is read once before the
        /// loop.
        /// </summary>
        public void DeleteAllRows()
        {
            try
            {
                int numRows = dgvVariables3.Rows.Count;

                // lp starts at the last index and goes down, while i only counts the iterations.
                int lp = numRows - 1;
                xpHandler.ExpressionTable.BeginLoadData();
                for (int i = 0; i < numRows; i++)
                {
                    ((DataRowView)dgvVariables3.Rows[lp].DataBoundItem).Delete();
                    lp -= 1;
                }
                // AcceptChanges after EndLoadData commits the deletions, so the rows leave the
                // table instead of staying marked Deleted.
                xpHandler.ExpressionTable.EndLoadData();
                xpHandler.ExpressionTable.AcceptChanges();
            }
            catch
            { 
            }
        }

     /// <summary>
     /// Deletes the data rows behind the selected cells, one deletion per distinct row, then
     /// refreshes the group view and commits the table.
     /// </summary>
     public void DeleteSelectedRows()
        {
            int numSelCells = dgvVariables3.SelectedCells.Count;
            DataGridViewSelectedCellCollection selCells = dgvVariables3.SelectedCells;
            try
            {
                if (numSelCells > 0)
                {
                    // Repeated row indices from several cells in one row are removed so that no
                    // row is deleted twice.
                    List<int> selIndex = new List<int>(numSelCells);
                    for (int i = 0; i < numSelCells; i++)
                    {
                        int rowIndex = selCells[i].RowIndex;
                        if (!selIndex.Contains(rowIndex))
                        {
                            selIndex.Add(rowIndex);
                        }
                    }
                    int test = 0;
                    // ComparerForInt sets the order of deletion. That order matters when deleting
                    // a row moves the rows after it.
                    selIndex.Sort((IComparer<int>)new ComparerForInt());
                    freezeControl(dgvVariables3);
                    // A failing deletion ends the loop early, but unfreezing, refreshing and
                    // AcceptChanges still run for the rows already deleted.
                    try
                    {
                        foreach (int i in selIndex)
                        {
                            test = i;
                            ((DataRowView)dgvVariables3.Rows[test].DataBoundItem).Delete();

                        }
                    }
                    catch
                    { }
                    unFreezeControl(dgvVariables3);
                    dgvVariables3.Refresh();
                    ChangeGroupSelection();

                    // Committing makes the deletions final in ExpressionTable.
                    xpHandler.ExpressionTable.AcceptChanges();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Restores a recycled row: for a row in "Recycle Bin" group, the name is split at its
        /// first '.' into a group and a name. A name without '.' leaves the row unchanged.
        /// </summary>
        public void MoveRowFromRecycleBin(int rowIndex)
        {
            DataRowView drv = (DataRowView)dgvVariables3.Rows[rowIndex].DataBoundItem;
            drv.BeginEdit();

            string gp = drv[2].ToString();
            string nm = drv[1].ToString();
            // Column 2 is the group and column 1 is the name. This undoes the "group.name" form
            // that MoveRowToRecycleBin writes.
            if (gp == "Recycle Bin")
            {
                // The split is at the first '.', so a group that itself contains a dot does not
                // round-trip. Group "a.b" with name "c" is stored as "a.b.c" and comes back as
                // group "a", name "b.c".
                int postOfSplit = nm.IndexOf('.');
                if (postOfSplit > -1)
                {
                    gp = nm.Remove(postOfSplit);
                    nm = nm.Substring(postOfSplit + 1);
                    drv[2] = gp;
                    drv[1] = nm;
                }
            }
            // If committing the edit fails, for example on a key clash, the row keeps its recycled
            // group and name.
            try
            {
                drv.EndEdit();
            }
            catch
            {
                drv.CancelEdit();
            }
        }

        /// <summary>
        /// Moves a row into "Recycle Bin", storing its name as "group.name". Any bin row that
        /// already holds that name is deleted first. If the commit still fails, the name
        /// "group-name" is tried, and if that fails too the row stays as it was.
        /// </summary>
        public void MoveRowToRecycleBin(int rowIndex)
        {

            DataRowView drv = (DataRowView)dgvVariables3.Rows[rowIndex].DataBoundItem;
            drv.BeginEdit();

            string gp = drv[2].ToString();
            string nm = drv[1].ToString();
            // For example, group "math" and name "total" become "math.total" in the "Recycle Bin"
            // group.
            string recycledName = gp + "." + nm;
            if (gp != "Recycle Bin")
            {
                    // Find takes the name and then the group, in the order of the table's key.
                    // Deleting the match first prevents two bin rows with the same key.
                    DataRowCollection drc = xpHandler.ExpressionTable.Rows;
                    DataRow row = drc.Find(new object[] { recycledName, "Recycle Bin" });
                    if (row != null)
                    {
                        row.Delete();
                    }
                    drv[2] = "Recycle Bin";
                drv[1] = recycledName;
            }
            // A failed commit is cancelled before the second try, so the retry starts from the
            // row's original values.
            try
            {
                drv.EndEdit();
            }
            catch
            {
                drv.CancelEdit();
                // The "-" form contains no '.', so MoveRowFromRecycleBin cannot split it back
                // unless the original name had a dot.
                drv.BeginEdit();
                drv[1] = gp + "-" + nm;
                drv[2] = "Recycle Bin";
                try
                {
                    drv.EndEdit();
                }
                catch
                {
                    drv.CancelEdit();
                }
            }
        }

        /// <summary>
        /// After an OK/Cancel prompt, deletes every row whose group column is "Recycle Bin" and
        /// commits. Cancel and any error leave the table as it was after the first AcceptChanges.
        /// </summary>
        public void DeleteRecycleBin()
        {
            try
            {
                DialogResult dlg = MessageBox.Show("Empty Recycle Bin. Are You Sure?", "Empty Recycle Bin", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (dlg == DialogResult.OK)
                {
                    DataTable dt = xpHandler.ExpressionTable;
                    // Pending changes are committed before the filter is applied, so only the bin
                    // deletions are pending when the second AcceptChanges runs.
                    dt.AcceptChanges();
                    // Select returns an array, so deleting rows while looping over it does not
                    // change the collection being walked.
                    DataRow[] dr = dt.Select("group = 'Recycle Bin'");
                    for (int i = 0; i < dr.Length; i++)
                    {
                        DataRow drv = dr[i];
                        drv.Delete();
                    }
                    dt.AcceptChanges();
                }
            }
            catch
            {
            }
        }
     
        /// <summary>
        /// Passes the column flags to xpHandler to style the variables grid. It always returns
        /// true.
        /// </summary>
        public bool ChangeVarFieldsShown(XmlForm.ExpressionTableFlags colFlags)
        {
            xpHandler.StyleVariableGrid(this.dgvVariables3, colFlags);
            return true;
        }

        /// <summary>
        /// Shows or hides the chosen columns, always leaving out the group column when the loaded
        /// file came from XSLT output.
        /// </summary>
        public void ControlVariableColumnVisibility(DataGridView variableGrid, 
            XmlTester.XmlForm.ExpressionTableFlags columnFlags, bool makeVisible)
        {
            bool incGroup = true;
            if (xForm.isLoadedFileFromXsltOutput)
            {
                incGroup = false;
            }
            xpHandler.ControlVariableColumnVisibility(variableGrid, columnFlags, makeVisible, incGroup);
        }

        /// <summary>
        /// Handles keys for the XPath editor. The order of branches matters: while isTraceOn is
        /// true, any key other than an arrow ends tracing and is not handled further. So Tab,
        /// Ctrl+Z or Escape during tracing only ends tracing. Ctrl+Space and Return are left alone
        /// here.
        /// </summary>
        public void XPathEditorBox1_KeyDown(
            bool isTraceOn, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.Modifiers == System.Windows.Forms.Keys.Control && e.KeyCode == Keys.Space)
            {
            }
            else if (e.KeyCode != Keys.Left && e.KeyCode != Keys.Right && isTraceOn == true && e.KeyCode != Keys.Down
                                 &&  e.KeyCode != Keys.Up)
            {
                // isTraceOn is a by-value parameter, so clearing it affects only this call.
                // Unchecking chkDebug is what changes the form's state.
                isTraceOn = false;
                chkDebug.Checked = false;
            }
            else if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Tab)
            {
                // Shift-Tab keys pressed together
                e.SuppressKeyPress = true;
            	UnindenterTab();
	        	unindentTab = true;
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.Tab)
            {
                // Tab always suppresses its own key press. It inserts the selected intellisense
                // entry when there is one, and indents otherwise.
                e.SuppressKeyPress = true;
                e.Handled = true;
                if (listIntelliView1.SelectedItems.Count > 0)
                {
                    string s = listIntelliView1.SelectedItems[0].Text;
                    InsertFromIntellisense(s);
                }
                else
                {
                    IndenterTab();
                    indentTab = true;
                }
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Z)
            {
                e.Handled = true;
                this.ExpressionEditorUndo();
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Y)
            {
                e.Handled = true;
                this.ExpressionEditorRedo();
            }
            else
            {
                if (e.KeyCode == Keys.Return)
                {
                }
                else if (isTraceOn == true && e.KeyCode == Keys.Left)
                {
                    // The trace bar moves one step within 0..Maximum and the location at the new
                    // step is shown. At either end e.Handled stays false, so the key keeps its
                    // normal caret effect.
                    if (this.trackBarTrace2.Value > 0)
                    {
                        this.trackBarTrace2.Value = this.trackBarTrace2.Value - 1;
                        this.TraceXpathLocation(this.trackBarTrace2.Value);
                        e.Handled = true;
                    }

                }
                else if (isTraceOn == true && e.KeyCode == Keys.Right)
                {
                    if (this.trackBarTrace2.Value < this.trackBarTrace2.Maximum)
                    {
                        this.trackBarTrace2.Value = this.trackBarTrace2.Value + 1;
                        this.TraceXpathLocation(this.trackBarTrace2.Value);
                        e.Handled = true;
                    }
                }
                else if (e.KeyCode == Keys.Up && listIntelliView1.SelectedItems.Count > 0)
                {
                    // Up and Down move the intellisense selection only while an entry is selected,
                    // otherwise they move the caret. SelectListItem stops the index at either end
                    // of the list.
                    int cIndex = listIntelliView1.SelectedIndices[0];
                    SelectListItem(listIntelliView1, cIndex - 1);
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Down && listIntelliView1.SelectedItems.Count > 0)
                {
                    int cIndex = listIntelliView1.SelectedIndices[0];
                    SelectListItem(listIntelliView1, cIndex + 1);
                    e.Handled = true;
                }
                else if (isTraceOn == true && e.KeyCode == Keys.Escape)
                {
                    // This branch is reached only when isTraceOn is true on entry and the second
                    // branch above did not take the key first.
                    isTraceOn = false;
                    chkDebug.Checked = false;
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Space)
                {
                }
            }
        }
        private void InsertNodeName(System.Windows.Forms.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Starts tracing with the trace bar set from the caret position rather than kept at its
        /// own value.
        /// </summary>
        public void StartDebugMode(bool isNew)
        {
            StartDebugMode(isNew, false);
            
        }

        /// <summary>
        /// Returns the function name of the step at the caret, the text before its first '(', or ""
        /// when there is none or on error. It also resets the trace bar to 0.
        /// </summary>
        public string GetFunctionHelpName()
        {
            string nodeName = "";
            try
            {
                bool flag = true;
                bool refreshXpathBubble = false;
                // The trace bar is set to 0 here as a side effect even though no name lookup needs
                // it.
                trackBarTrace2.Value = 0;
                if (richXPathEditorBox1.Text != "")
                {
                    int bsPos;
                    bsPos = this.BackStep(false);
                    string test = "";
                    if (bsPos > 0)
                    {
                        test = this.richXPathEditorBox1.Text.Substring(bsPos);
                    }
                    else
                    {
                        test = this.richXPathEditorBox1.Text;
                    }
                    // BackStep cuts the text at the caret, but the tail taken here is from the
                    // full text. So it can include a '(' just after the caret: a tail of
                    // "count(x)" returns "count".
                    if (test.Contains("(") && test.Length > 2)
                    {
                        int idx = test.IndexOf('(');
                        return test.Substring(0, idx);
                    }
                }
            }
            catch
            {
            }
            return nodeName;
        }
        /// <summary>
        /// Starts or continues tracing. It finds the step start at the caret, rebuilds the coloured
        /// text, nesting controllers and trace entries when isNew is set, moves the trace bar to
        /// the matching entry, and shows that location. Errors are dropped.
        /// </summary>
        public void StartDebugMode(bool isNew, bool useTrackBar)
        {
            try
            {
                trackBarTrace2.Value = 0;
                if (richXPathEditorBox1.Text != "")
                {
                    int traceTargetStart = this.BackStep(false);
                    // When the caret sits on a '(' or '[', tracing targets that bracket itself
                    // instead of the start of the step.
                    if (richXPathEditorBox1.TextLength > richXPathEditorBox1.SelectionStart)
                    {
                        if (richXPathEditorBox1.Text[richXPathEditorBox1.SelectionStart] == '(' ||
                            richXPathEditorBox1.Text[richXPathEditorBox1.SelectionStart] == '[')
                        {
                            traceTargetStart = richXPathEditorBox1.SelectionStart;
                        }
                    }
                    // Only a new trace recolours the text and rebuilds the controllers and the
                    // trace. Otherwise the existing xpathTraces entries are reused.
                    if (isNew)
                    {
                        richXPathEditorBox1.Tag = "x";
                        richXPathEditorBox1.Rtf = xpEditor.ColorXpath(richXPathEditorBox1, variableTable, variablePathTable);
                        richXPathEditorBox1.Tag = "";
                        NestingController.CreateNestingControllers(richXPathEditorBox1.Text, xpEditor, out dbrackController, out dpredController);
                        TraceXpath(ref richXPathEditorBox1);
                       
                    }
                    // Element 2 of each trace entry holds a start position. The first entry equal
                    // to traceTargetStart sets the bar, and if none matches the bar stays at 0.
                    if (!useTrackBar)
                    {
                        for (int i = 0; i < xpathTraces.Count; i++)
                        {
                            object[] objItem = (object[])xpathTraces[i];
                            if (Convert.ToInt32(objItem[2]) == traceTargetStart)
                            {
                                trackBarTrace2.Value = i;
                                break;
                            }
                        }
                    }
                    // With useTrackBar set, the search is skipped and the location is shown at the
                    // bar's value after the reset above.
                    TraceXpathLocation(trackBarTrace2.Value);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ends tracing: it clears the background colour of the whole editor text, puts the caret
        /// back where it was, and sets cacheTrackBarPos to -1.
        /// </summary>
        public void LeaveDebugMode()
        {
            
            richXPathEditorBox1.Tag = "x";
            int xp = richXPathEditorBox1.SelectionStart;
            richXPathEditorBox1.HideSelection = true;
            richXPathEditorBox1.SelectionStart = 0;
            richXPathEditorBox1.SelectionLength = richXPathEditorBox1.Text.Length;
            // Every character is selected so a single assignment resets the background of the
            // whole text to the window colour.
            richXPathEditorBox1.SelectionBackColor = System.Drawing.SystemColors.Window;
            richXPathEditorBox1.SelectionStart = xp;
            richXPathEditorBox1.SelectionLength = 0;
            richXPathEditorBox1.Tag = "";
            // -1 is used as the "no cached position" value.
            cacheTrackBarPos = -1;
        }

        /// <summary>
        /// Empties the tree, both grids, the result and regex tables, the location box and the
        /// intellisense list, resets the labels and the schema detail, and reinitialises the prefix
        /// collections.
        /// </summary>
        public void ClearControls()
        {
            if (this.treeView1 != null)
            {
                this.treeView1.Nodes.Clear();
            }
            // A DataGridView's rows cannot be cleared while it is bound, so each grid is unbound
            // first and then any remaining rows are cleared.
            dgvNamespace1.DataSource = null;
            if (dgvNamespace1.Rows.Count > 0)
            {
                dgvNamespace1.Rows.Clear();
            }
            dgvAttributes4.DataSource = null;
            if (dgvAttributes4.Rows.Count > 0)
            {
                dgvAttributes4.Rows.Clear();
            }
            xpHandler.ResultTable.Clear();
            xForm.SetXPathCountLabel("0");
            xForm.SetXmlErrorButtonVisible(XmlForm.XmlErrorType.None);
            richXPathLocationBox5.Text = "";
            xpHandler.RegexResultTable.Clear();
            listIntelliView1.Items.Clear();
            xForm.ElementLabel.Text = "Element";
            xForm.AnnotationLabel.Text = "Schema Annotation";
            xForm.XmlEditorClass.ClearXsdDetail();
            this.InitialisePrefixCollections();
        }
    }
}
