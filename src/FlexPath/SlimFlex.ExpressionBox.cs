/*
 * Supports the XPath expression box. It records what each edit deleted, recolours the expression
 * and picks a completion list by trying candidate lists in a fixed order. It also indents and
 * unindents lines, rebuilds the XPath editor and its context, and keeps the variable tables and
 * grid colours in step with the variables grid. Finally, it turns a selected result-grid row into
 * a character range and highlights that range in the XML editor. Setting richXPathEditorBox1.Tag
 * to "x" marks a change the code makes itself, so both editor handlers skip it.
 * XpathEditor_SelectionChanged caches the previous text; the text-change handler reads the
 * deletedText it computes. Defining DEBUG here keeps the Debug.Print call below compiled in.
 */
#define DEBUG

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml;
using System.Xml.XPath;
using XmlTester;

using System.Diagnostics;

namespace FlexPath
{
    public partial class SlimFlex
    {
        /// <summary>
        /// Caret offset recorded at the start of the last text change that XpathEditor_TextChanged
        /// fully processed.
        /// </summary>
        public int ExpressionBoxPos
        {
            get { return boxPos; }
        }
        /// <summary>
        /// Compares the current length with the cached length to find out whether the last edit
        /// removed text, and if so which text; the text-change handler uses deletedText for its
        /// fallback lookups.
        /// </summary>
        public void XpathEditor_SelectionChanged()
        {

            // A Tag of "x" means the box is being changed by code (recolouring, indenting), so
            // nothing is cached for that change; the cache is also skipped until an editor exists.
            if (richXPathEditorBox1.Tag.ToString() == "x" || xpEditor == null)
            {
            }
            else
            {
                if (richXPathEditorBox1.TextLength < cachedXpLength)
                {
                    // Worked example: cached text "abc/def" (length 7) becomes "abcdef" (length 6)
                    // with the caret at 3, so the difference is 1 and the deleted text is the
                    // cached substring at 3 of length 1, i.e. "/".
                    int xpLengthDifference = cachedXpLength - richXPathEditorBox1.TextLength;
                    // isXpShorter records whether the box just lost characters; the same flag is
                    // cleared in the else branch.
                    isXpShorter = true; try
                    {
                        // If the caret plus the difference runs past the cached text, Substring
                        // throws and the exception is ignored, so deletedText keeps its previous
                        // value.
                        deletedText = this.cachedXpath.Substring(richXPathEditorBox1.SelectionStart, xpLengthDifference);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    isXpShorter = false;
                    // Any edit that does not shorten the text clears deletedText, so
                    // deletion-based lookups only follow a deletion.
                    deletedText = "";
                }
                // The cache is refreshed on every handled selection change, so the next comparison
                // is against the text as it stands now.
                cachedXpLength = richXPathEditorBox1.TextLength;
                cachedXpPos = richXPathEditorBox1.SelectionStart;
                cachedXpath = richXPathEditorBox1.Text;
            }
        }
        /// <summary>
        /// Convenience overload for callers that do not need to know whether the caret is inside a
        /// string literal.
        /// </summary>
        public void XpathEditor_TextChanged()
        {
            bool dummy;
            XpathEditor_TextChanged(out dummy);
        }
        /// <summary>
        /// Main edit handler. It resets insertion state and handles empty text, a "$" variable
        /// prefix and an "as" type position. In auto mode it then recolours the box and finds a
        /// completion match, first in the node lists and then in operators, functions and axes.
        /// When nothing matches, it evaluates the expression. isWithinQuotes reports whether
        /// NewXpExpressionStep found the caret inside quotes.
        /// </summary>
        public void XpathEditor_TextChanged(out bool isWithinQuotes)
        {
            isWithinQuotes = false;

            // Code-driven changes (Tag "x") and a box without an editor are ignored entirely.
            if (richXPathEditorBox1.Tag.ToString() == "x" || xpEditor == null)
            {
            }
            else if (richXPathEditorBox1.Tag.ToString() == "y")
            {
                // A Tag of "y" swallows exactly one text change: the tag is cleared, so the
                // following change is processed normally.
                richXPathEditorBox1.Tag = "";
            }
            else
            {
                // cachedImode starts as the form's current mode; the branches below may overwrite
                // it, and it is written back to the form at the end or at the early "as" exit.
                cachedImode = xForm.ActiveIntelliMode;
                xpEditor.ResetInsertPos();
                boxInsertLen = -1;
                boxInsertPos = -1;

                boxPos = richXPathEditorBox1.SelectionStart;

                // All whitespace is removed, so text made only of spaces and newlines counts as
                // empty; for example "  \n " trims to "".
                Regex spaces = new Regex(@"\s+");
                string trimmedText = spaces.Replace(richXPathEditorBox1.Text, "");

                if (trimmedText == "")
                {
                    // An empty box resets the count label, switches to node mode and shows the
                    // nodes available from the current context.
                    xForm.SetXPathCountLabel("0");
                    listIntelliView1.Items.Clear();
                    xForm.ActiveIntelliMode = XmlTester.XmlForm.IntelliMode.Nodes;
                    FillFreshNodeList();
                }
                else
                {
                    // Each processed change pushes the full text onto cutStack, except one change
                    // flagged by forUndo; the flag is cleared so that only that one push is
                    // skipped.
                    if (forUndo)
                    {
                        forUndo = false;
                    }
                    else
                    {
                        cutStack.Push(richXPathEditorBox1.Text);
                    }
                    string textToBoxPos = "";
                    // textToBoxPos is the text before the caret; with the caret at 0 or at the
                    // very end the whole text is used instead. Example: "a/$b" with the caret at 3
                    // gives "a/$".
                    if (boxPos > 0 && boxPos < richXPathEditorBox1.Text.Length)
                    {
                        textToBoxPos = richXPathEditorBox1.Text.Remove(boxPos);
                    }
                    else
                    {
                        textToBoxPos = richXPathEditorBox1.Text;
                    }
                    //  check for for loop variables
                    if (textToBoxPos.EndsWith("$"))
                    {
                        ArrayList varsList = new ArrayList();
                        // For-loop variables are left out while a new one is being declared, i.e.
                        // when the text ends with "for $".
                        if (this.xpEditor.ForVariablesList.Count > 0 && (!trimmedText.EndsWith("for $")))
                        {
                            // A copy is sorted so that the editor's own ForVariablesList order is
                            // left unchanged.
                            ArrayList arrList = new ArrayList(xpEditor.ForVariablesList);
                            arrList.Sort();
                            varsList.AddRange(arrList);
                        }
                        for (int i = 0; i < dgvVariables3.Rows.Count; i++)
                        {
                            varsList.Add(dgvVariables3.Rows[i].Cells[1].Value.ToString());
                        }
                        FillGridNodeList(varsList);
                        isNamesResult = true;
                    }
                    else
                    {
                        // check if we are expecting an xs type   
                        if (boxPos > 8)
                        {
                            // Substring(boxPos - 8) runs from eight characters before the caret to
                            // the end of the text, so the pattern's "$" anchors at the text end.
                            // Example: "x cast as " with the caret at 10 yields "cast as ", which
                            // matches.
                            string upTo8Chars = richXPathEditorBox1.Text.Substring(boxPos - 8);
                            if (Regex.IsMatch(upTo8Chars, @"\s+as\s+$"))
                            {
                                this.FillGridNodeList(this.xsList);
                                cachedImode = XmlForm.IntelliMode.XsTypes;
                                this.xForm.ActiveIntelliMode = cachedImode;
                                // After switching to XSD-type completion the handler returns at
                                // once, so no recolouring or lookup happens for this change.
                                return;
                            }
                        }

                        listIntelliView1.ForeColor = Color.Blue;

                        string s = trimmedText.Trim();
                        // Auto mode recolours the expression and then tries to auto-select a
                        // completion for the step under the caret.
                        if ((this.AutoMode) && (richXPathEditorBox1.Text != String.Empty))
                        {
                            // save and highlight XPath expression               
                            freezeControl(richXPathEditorBox1);

                            // Tag "x" keeps the Rtf replacement below from being handled as a user
                            // edit; the caret is saved because replacing Rtf moves it.
                            richXPathEditorBox1.Tag = "x";
                            int savedPos = richXPathEditorBox1.SelectionStart;

                            // ColorXpath builds the coloured RTF, using the variable and
                            // variable-path tables built by UpdateVariableTable.
                            richXPathEditorBox1.Rtf = xpEditor.ColorXpath(richXPathEditorBox1, this.variableTable, this.variablePathTable);

                            richXPathEditorBox1.Tag = "";

                            // Inside a comment there is nothing to complete: the caret is restored
                            // and the handler returns without updating the form's mode.
                            if (xpEditor.IsWithinComments > 0)
                            {
                                richXPathEditorBox1.SelectionStart = savedPos;
                                unFreezeControl(richXPathEditorBox1);
                                return;
                            }

                            string newXPath = "";
                            inhibitAutoSelect = false;
                            // NewXpExpressionStep yields the step text being typed and sets
                            // isWithinQuotes; inhibitAutoSelect is cleared just before the call.
                            newXPath = NewXpExpressionStep(out isWithinQuotes);

                            // The box is unfrozen and repainted before the list lookups, which may
                            // change the visible selection lists.
                            unFreezeControl(richXPathEditorBox1);
                            richXPathEditorBox1.Refresh();


                            if (newXPath != String.Empty)
                            {
                                // A leading "=" is dropped when something follows it, so "=foo"
                                // searches for "foo", while a lone "=" is kept.
                                if (newXPath[0] == '=' && newXPath.Length > 1) newXPath = newXPath.Substring(1);
                                // findNode is the upper-cased key that AutoSelect matches against;
                                // it is set again before each lookup below.
                                findNode = newXPath.ToUpper();
                                string foundNode = "";
                                try
                                {
                                    // Exceptions from AutoSelect are ignored and leave foundNode
                                    // empty, so the fallback lookups still run.
                                    foundNode = AutoSelect();
                                }
                                catch
                                {
                                }

                                // Fallback order when the current list has no match and the caret
                                // is not inside quotes: deletion-based retry, then operators,
                                // functions and axes. The first list that matches decides
                                // cachedImode.
                                if (foundNode == "" && !isWithinQuotes)
                                {
                                    if (deletedText != "")
                                    {
                                        // A deleted "/", "+", "(" or ")" changes the expression's
                                        // structure, so the whole expression is evaluated again
                                        // instead of searching the old names.
                                        if (deletedText.IndexOfAny(new char[] { '/','+','(',')' }) > -1)
                                        {
                                            foundNode = RunTheWholeExpression(out cachedImode);
                                            if (labelResultsCount.Text != "0")
                                            {
                                                // "xxx" only serves as a non-empty marker after a
                                                // successful re-evaluation: it stops the later list
                                                // lookups and the DoExpression call at the end.
                                                foundNode = "xxx";
                                            }
                                        }
                                        else
                                        {
                                            findNode = newXPath.ToUpper();
                                            // Otherwise the deletion is matched against
                                            // prevCachedNodeNames, the names held before the
                                            // current list.
                                            foundNode = AutoSelect(PopulateNodeListViewArray(prevCachedNodeNames), true);
                                            if (foundNode != "")
                                            {
                                                cachedImode = XmlForm.IntelliMode.Nodes;
                                            }
                                        }
                                    }
                                    // if version 2.0 check operators first ('and','or','eq' etc)
                                    if (this.XPathSetting != XPathType.version1 && foundNode == "")
                                    {   // try operators first
                                        findNode = newXPath.ToUpper();
                                        foundNode = AutoSelect(PopulateNodeListViewArray(op2List), true);
                                        if (foundNode != "")
                                        {
                                            cachedImode = XmlForm.IntelliMode.Operators;
                                        }
                                    }
                                    else if (foundNode == "")
                                    {   // try operators first ('div','mod')
                                        findNode = newXPath.ToUpper();
                                        foundNode = AutoSelect(PopulateNodeListViewArray(op1List), true);
                                        if (foundNode != "")
                                        {
                                            cachedImode = XmlForm.IntelliMode.Operators;
                                        }
                                    }
                                    if (foundNode == "")
                                    {   // try functions                         
                                        findNode = newXPath.ToUpper();
                                        foundNode = AutoSelect(PopulateNodeListViewArray(fnList), true);
                                        if (foundNode != "")
                                        {
                                            cachedImode = XmlForm.IntelliMode.Functions;
                                        }
                                        if (foundNode == "")
                                        {
                                            findNode = newXPath.ToUpper();
                                            foundNode = AutoSelect(PopulateNodeListViewArray(axesList), true);
                                            if (foundNode != "")
                                            {
                                                cachedImode = XmlForm.IntelliMode.Axes;
                                            }
                                        }
                                    }
                                }
                                // The expression is evaluated when nothing matched or when the
                                // match equals the typed step exactly. This does not happen inside
                                // quotes or when cachedImode is Operators, which includes a form
                                // that was already in operator mode at the start.
                                if ((foundNode == String.Empty || foundNode == newXPath) && !isWithinQuotes && cachedImode != XmlForm.IntelliMode.Operators)
                                {
                                    cachedImode = this.DoExpression(false);
                                }
                            }
                            else
                            {
                                // An empty step evaluates the whole expression; the returned name
                                // is not used here.
                                RunTheWholeExpression(out cachedImode);
                            }
                            // Restores the caret saved before recolouring, since the lookups and
                            // evaluation may have moved the selection.
                            richXPathEditorBox1.SelectionStart = savedPos;
                        }
                        else if (!AutoMode && s != String.Empty)
                        {
                            // Outside auto mode the box is only recoloured, with Tag "x" around
                            // the change and the caret restored.
                            richXPathEditorBox1.Tag = "x";

                            int savedPos = richXPathEditorBox1.SelectionStart;
                            richXPathEditorBox1.Rtf = xpEditor.ColorXpath(richXPathEditorBox1, this.variableTable, this.variablePathTable);
                            richXPathEditorBox1.SelectionStart = savedPos;

                            richXPathEditorBox1.Tag = "";
                        }
                        else if (s == String.Empty && treeView1.Nodes.Count > 0)
                        {
                            treeInstance.ResetNodeColours(treeView1.Nodes[0]);
                        }
                        this.xForm.ActiveIntelliMode = cachedImode;
                    }
                }
            }
        }
        /// <summary>
        /// Picks the completion source for a mode: attributes and nodes share cachedNodeNames,
        /// operators depend on the XPath version. A mode with no case passes a null list on.
        /// </summary>
        public void FillIntelliModeList(XmlForm.IntelliMode im)
        {
            System.Collections.ArrayList listToFill = null;
            switch (im)
            {
                case XmlForm.IntelliMode.Attributes: //  attributes 
                    listToFill = cachedNodeNames;
                    break;
                case XmlForm.IntelliMode.Functions:
                    listToFill = this.fnList;
                    break;
                case XmlForm.IntelliMode.Nodes:
                    listToFill = cachedNodeNames;
                    break;
                case XmlForm.IntelliMode.Operators:
                    if (this.XPathSetting == XPathType.version1)
                    {
                        listToFill = this.op1List;
                    }
                    else
                    {
                        listToFill = this.op2List;
                    }
                    break;
                case XmlForm.IntelliMode.Axes:
                    listToFill = this.axesList;
                    break;
                case XmlForm.IntelliMode.XsTypes:
                    listToFill = this.xsList;
                    break;

            }
            this.ManFillGridNodeList(listToFill);
        }

        /// <summary>
        /// Evaluates the whole expression and, if the editor reported an insertion range, uses that
        /// text as the AutoSelect key. It returns the matched name, or "" when no range is
        /// reported.
        /// </summary>
        private string RunTheWholeExpression(out XmlForm.IntelliMode intMode)
        {
            intMode = this.DoExpression(false);

            if (xpEditor.InsertPos > -1)
            {
                string foundNode = "";
                try
                {
                    // If the range does not fit the current text, the exception is ignored and
                    // AutoSelect runs with an empty key.
                    foundNode = richXPathEditorBox1.Text.Substring(xpEditor.InsertPos, xpEditor.InsertLen);
                }
                catch
                {
                }
                findNode = foundNode.ToUpper();

                return this.AutoSelect();
            }
            return "";
        }

        /// <summary>
        /// Clears the regex results and sets the given label to "0"; if clearing throws, the label
        /// keeps its old text.
        /// </summary>
        private void ClearRegexResultsTable(ToolStripLabel lblCount)
        {
            try
            {
                xpHandler.RegexResultTable.Rows.Clear();
                lblCount.Text = "0";
            }
            catch
            { }
        }
        private void FillFunctionsGridNodes()
        {
            this.populateFunction2array();
            this.populateSaxonFunctionArray();
        }
        /// <summary>
        /// Wraps a single name in an AvailableNode so that the list-based FillGridNodeList can show
        /// it.
        /// </summary>
        private void FillGridNodeList(string node)
        {
            ArrayList nodeList = new ArrayList(1);
            nodeList.Add(new AvailableNode(node));
            this.FillGridNodeList(nodeList);
        }
        public void FillFreshNodeList()
        {
            if (xpEditor != null && treeView1.Nodes.Count > 0)
            {
                xpEditor.ClearResultsList();
                if (xpEditor.ContextElementIndex != 0)
                {
                    FillContextNodeList();
                }
                else
                {
                    ArrayList nodesList;
                    nodesList = new ArrayList();
                    xpEditor.GetNames(richXPathEditorBox1.Text + "*", ref nodesList, true, false);
                    FillGridNodeList(nodesList);
                }
            }
            else
            {
                ClearGridNodeList();
            }
        }
        /// <summary>
        /// Deletes the four characters before the caret only when they are all spaces. Example: "a
        /// " with the caret at 5 selects 1..5 and removes it, leaving the caret at 1. With the
        /// caret below 4 nothing happens.
        /// </summary>
        private void UnindenterTabx()
        {
            if (richXPathEditorBox1.SelectionStart < 4)
            {
                return;
            }

            // Tag "x" keeps this edit from being processed as typing; HideSelection hides the
            // temporary selection.
            richXPathEditorBox1.Tag = "x";
            richXPathEditorBox1.HideSelection = true;

            richXPathEditorBox1.SelectionStart = richXPathEditorBox1.SelectionStart - 4;
            richXPathEditorBox1.SelectionLength = 4;
            if (richXPathEditorBox1.SelectedText == "    ")
            {
                richXPathEditorBox1.SelectedText = "";
            }
            else { richXPathEditorBox1.SelectionLength = 0; }
            richXPathEditorBox1.Tag = ""; richXPathEditorBox1.Select();
        }
        /// <summary>
        /// Removes four leading spaces from each selected line. The range is extended back to the
        /// newline before the selection so that the first line is included; a line with no newline
        /// before it is not changed.
        /// </summary>
        public void UnindenterTab()
        {
            try
            {
                richXPathEditorBox1.Tag = "x";
                richXPathEditorBox1.HideSelection = true;

                string shifted = richXPathEditorBox1.SelectedText;
                int saveStart = richXPathEditorBox1.SelectionStart;
                int saveLength = richXPathEditorBox1.SelectionLength; int start = saveStart;
                string sel; int stri;
                if (start > 0)
                {
                    sel = richXPathEditorBox1.Text.Remove(start);
                    stri = sel.LastIndexOf("\n");
                    if (stri > -1)
                    {
                        // shifted starts at that newline and runs to the selection end, so each
                        // "\n    " match lies at m.Index relative to start.
                        shifted = richXPathEditorBox1.Text.Substring(stri, start - stri + richXPathEditorBox1.SelectionLength);
                        start = stri;
                    }
                }
                MatchCollection tabPositions = Regex.Matches(shifted, "\n    ");

                foreach (Match m in tabPositions)
                {
                    // Each deletion shifts later text four characters left, so start drops by 4
                    // per match. Example: newline at 10, matches at 0 and 8 delete at 11 and then
                    // at 8+1+10-4 = 15.
                    richXPathEditorBox1.SelectionStart = m.Index + 1 + start;
                    richXPathEditorBox1.SelectionLength = 4;
                    richXPathEditorBox1.SelectedText = "";
                    start -= 4;
                    // The selection length shrinks by four for each unindented line, so the
                    // restored selection still covers the same lines.
                    saveLength -= 4;
                }
                richXPathEditorBox1.SelectionStart = saveStart;
                richXPathEditorBox1.SelectionLength = saveLength;
                richXPathEditorBox1.Tag = ""; richXPathEditorBox1.Select();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Inserts four spaces after each newline in the selection, including the newline before
        /// its first line. Start and length grow by four per insertion, so each later match offset
        /// still lands on the original text.
        /// </summary>
        public void IndenterTab()
        {
            try
            {
                richXPathEditorBox1.Tag = "x";
                richXPathEditorBox1.HideSelection = true;

                string shifted = richXPathEditorBox1.SelectedText;




                int saveStart = richXPathEditorBox1.SelectionStart;
                int saveLength = richXPathEditorBox1.SelectionLength; int start = saveStart;
                string sel; int stri;
                if (start > 0)
                {
                    sel = richXPathEditorBox1.Text.Remove(start);
                    stri = sel.LastIndexOf('\n');
                    if (stri > -1)
                    {
                        shifted = richXPathEditorBox1.Text.Substring(stri, start - stri + richXPathEditorBox1.SelectionLength);
                        start = stri;
                    }
                }
                MatchCollection tabPositions = Regex.Matches(shifted, "\n");

                foreach (Match m in tabPositions)
                {
                    richXPathEditorBox1.SelectionStart = m.Index + 1 + start;
                    richXPathEditorBox1.SelectionLength = 0;
                    richXPathEditorBox1.SelectedText = "    ";
                    start += 4;
                    saveLength += 4;
                }
                richXPathEditorBox1.SelectionStart = saveStart;
                richXPathEditorBox1.SelectionLength = saveLength;
            }
            catch
            {
            }
            // Tag is cleared and focus restored even if an exception ended the indenting early.
            richXPathEditorBox1.Tag = ""; richXPathEditorBox1.Select();
        }
        /// <summary>
        /// Turns the results grid into a count string; a first cell of "{empty}" or "Error" counts
        /// as "0".
        /// </summary>
        private string ResultCount()
        {
            string resultCount;
            if (dgvResults2.Rows.Count == 0)
            {
                resultCount = "0";
            }
            else
            {
                string col0Text = "";
                col0Text = dgvResults2.Rows[0].Cells[0].Value.ToString();
                if ((((col0Text == "{empty}") || (col0Text == "Error"))))
                {
                    resultCount = "0";
                }
                else
                {
                    resultCount = dgvResults2.Rows.Count.ToString();
                }
            }
            return resultCount;
        }
        /// <summary>
        /// Fills the function, axis, operator and XSD type sources used by the completion lookups.
        /// </summary>
        private void populateStaticIntellisenseLists()
        {
            FillFunctionsGridNodes();

            populateAxesarray();
            populateOp1array();
            populateOp2array();
            populateXsdTypearray();
        }
        /// <summary>
        /// Rebinds the namespace grid; any exception is ignored.
        /// </summary>
        public void ResetNamespaces()
        {
            try
            {
                BindAndShowNamespaceGrid();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Moves the editor's context to path and mirrors it in xpathContext; the tree's context
        /// node is updated only when asked and when the tree has nodes.
        /// </summary>
        public void changeXPathContext(string path, bool updateTree)
        {
            xpEditor.ChangeContext(path);
            this.UpdateLocalContext();
            if (updateTree)
            {
                if (treeView1.Nodes.Count > 0)
                {
                    this.treeInstance.SetContextNode(xpEditor.ContextElementIndex, treeView1.Nodes[0]);
                }
            }
        }
        /// <summary>
        /// Builds an editor that has no document or context.
        /// </summary>
        public void CreateDummyXPathEditor()
        {
            xpEditor = new XPathEditor(this);
        }
        public void refreshXpathContext()
        {
            // Rebuilds the editor for the current context without rebinding the namespace grid.
            this.newXpathContext(xpathContext, false);
        }
        public void newXpathContext(string path, bool initGrid)
        {
            this.newXpathContext(path, initGrid, false);
        }

        /// <summary>
        /// Creates a new XPathEditor over the XML editor's text with the given context. Namespace
        /// settings are cached before the editor is built; exceptions reach the caller, which
        /// contextButton_Click relies on.
        /// </summary>
        public void newXpathContext(string path, bool initGrid, bool forError)
        {
            try
            {
                xmlEditor.XmlIsRefreshed = true;
                if (initGrid) BindAndShowNamespaceGrid();

                this.CacheNamespaceSettings();
                string tempRef = this.xForm.MainAppContext.XsdReferences;

                if (richXmlEditorBox3.Text == "")
                {
                    // An empty XML box is replaced by "<a></a>" so that the editor always has a
                    // document to parse.
                    xpEditor = new XPathEditor(this, "<a></a>", path, dsNamepsace, variableTable, variablePathTable, xpHandler.ResultTable, xhandler.AppContextLoaded.UseExtensions);
                }
                else
                    xpEditor = new XPathEditor(this, richXmlEditorBox3.Text, path, dsNamepsace, variableTable, variablePathTable, xpHandler.ResultTable, xhandler.AppContextLoaded.UseExtensions);

                this.UpdateLocalContext(); if (treeView1.Nodes.Count > 0)
                {
                    treeInstance.SetContextNode(xpEditor.ContextElementIndex, treeView1.Nodes[0]);
                }
            }
            catch (System.Xml.XPath.XPathException xpex)
            {
                throw xpex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Copies the editor's context into xpathContext, using "/" when the editor has none.
        /// </summary>
        private void UpdateLocalContext()
        {
            if (xpEditor.XpathContext != null)
            {
                xpathContext = xpEditor.XpathContext;
            }
            else
            {
                xpathContext = "/";
            }

        }
        public void contextButton_Click()
        {
            // A context can only be set from an expression whose result count label is not "0".
            if (this.labelResultsCount.Text == "0")
            {
                System.Windows.Forms.MessageBox.Show("Unable to set XPath context. Please ensure expression has been evaluated and returns a result.", "Set XPath Context", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            string tryPath = richXPathEditorBox1.Text;
            try
            {
                // The whole box text becomes the new context; an invalid path makes
                // newXpathContext throw, and a message is shown.
                this.newXpathContext(tryPath, false);
                FillContextNodeList();
            }
            catch (Exception exc)
            {
                System.Windows.Forms.MessageBox.Show(String.Format("Unable to change Context Node. \nXPath invalid: {0} \nError: {1} \nSource: {2}", richXPathEditorBox1.Text, exc.Message, exc.Source), "Error: New Context", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        public void FillContextNodeList()
        {
            ArrayList nodesList = new ArrayList(20);
            if (richXPathEditorBox1.Text == "")
            {
                xpEditor.GetNames("./*", ref nodesList, true, false);
                FillGridNodeList(nodesList);
            }
        }
        private void FillDebugNodeList(string strPath)
        {
            int step = this.BackStep(strPath, false);
            strPath = strPath.Remove(step);
            strPath += "*";

            ArrayList nodesList = new ArrayList(20);
            xpEditor.GetNames(strPath, ref nodesList, true, false);
            FillGridNodeList(nodesList);
        }
        private void toolStripButton9_Click(object sender, EventArgs e)
        {
            try
            {
                // Resets the context to the root and, with an empty box, shows the root-level
                // names; any exception is ignored.
                this.newXpathContext("/", false);
                if (richXPathEditorBox1.Text == "")
                {
                    FillFreshNodeList();
                }
            }
            catch { }
        }
        /// <summary>
        /// Open XPath list from file &amp; display
        /// </summary>
        public static string OpenXPathLibraryDialog(string fPath, string fileConverter)
        {
            OpenFileDialog cwbxOpenDlg = new OpenFileDialog();

            cwbxOpenDlg.Title = "Open XPath Expression List";
            // "Standard" offers *.cwbx files first; any other converter accepts all files.
            if (fileConverter == "Standard")
            {
                cwbxOpenDlg.Filter = "XPath List (*.cwbx)|*.cwbx| All Files (*.*)| *.*";
            }
            else
            {
                cwbxOpenDlg.Filter = "Custom XPath (*.*)| *.*";
            }
            try
            {
                // An fPath with no usable directory is ignored, and the dialog keeps its default
                // folder.
                cwbxOpenDlg.InitialDirectory = Path.GetDirectoryName(fPath);
            }
            catch { }
            if (cwbxOpenDlg.ShowDialog() == DialogResult.OK)
            {
                // An open library is saved as "Standard" before the new file is loaded.
                if (XPathFileHandler.XpathLibraryIsOpen)
                {
                    XmlTester.XPathFileHandler.SaveCurrentLibrary("Standard");
                }
                XmlTester.XPathFileHandler.LoadXPathFile(cwbxOpenDlg.FileName, fileConverter);
                fPath = cwbxOpenDlg.FileName;
            }
            // Returns the chosen file, or the fPath passed in when the dialog is cancelled.
            return fPath;
        }
        /// <summary>
        /// Rebuilds the name-to-value (column 4) and name-to-path (column 3) tables from the
        /// variables grid and colours each row. The first row with a name wins and later duplicates
        /// are greyed. An exception ends the pass, leaving only the rows read so far in the tables.
        /// </summary>
        public void UpdateVariableTable()
        {
            variableTable = new Hashtable(20);
            variablePathTable = new Hashtable(20);
            try
            {
                string varName;
                foreach (DataGridViewRow dr in dgvVariables3.Rows)
                {
                    varName = dr.Cells[1].Value.ToString();
                    if (!(variableTable.ContainsKey(varName)))
                    {
                        variableTable.Add(dr.Cells[1].Value, dr.Cells[4].Value);
                        // Column 0 is the enabled flag: enabled globals are blue, other enabled
                        // rows dark grey, disabled rows red.
                        if ((bool)(dr.Cells[0].Value))
                        {
                            if (dr.Cells[2].Value.ToString() == "global")
                            {
                                dr.DefaultCellStyle.ForeColor = Color.RoyalBlue;
                            }
                            else
                            {
                                dr.DefaultCellStyle.ForeColor = Color.FromArgb(60, 60, 60);
                            }
                        }
                        else
                        {
                            dr.DefaultCellStyle.ForeColor = Color.Red;
                        }
                    }
                    else
                    {
                        // Duplicate names stay grey when enabled and turn pale violet-red when
                        // disabled.
                        dr.DefaultCellStyle.SelectionForeColor = SystemColors.ControlText;
                        dr.DefaultCellStyle.ForeColor = SystemColors.GrayText;
                        if ((bool)(dr.Cells[0].Value))
                        {
                            dr.DefaultCellStyle.ForeColor = SystemColors.GrayText;
                        }
                        else
                        {
                            dr.DefaultCellStyle.ForeColor = Color.PaleVioletRed;
                        }
                    }
                    varName = dr.Cells[1].Value.ToString();
                    if (!(variablePathTable.ContainsKey(varName)))
                    {
                        variablePathTable.Add(dr.Cells[1].Value, dr.Cells[3].Value);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Shows only variable rows outside the "Recycle Bin" group; BeginInit/EndInit apply the
        /// filter as one change while the grid's Tag is "x".
        /// </summary>
        private void initVariableGroupFilter()
        {
            string filterstr = "isvariable = 'true' and group <> 'Recycle Bin'";
            dgvVariables3.Tag = "x";
            this.xpHandler.VariablesDataView.BeginInit();
            this.xpHandler.VariablesDataView.RowFilter = filterstr;
            this.xpHandler.VariablesDataView.EndInit();
            dgvVariables3.Tag = "";
        }

        /// <summary>
        /// Counts lines as one plus the number of "\n" characters, so "" gives 1 and "a\nb\n" gives
        /// 3.
        /// </summary>
        public static int GetAbsLineNumber(string str)
        {
            int res;
            string tmp = str;
            int len = tmp.Length;
            int lines = 1;
            char chr = '\n';
            for (int n = len - 1; n > -1; n--)
            {
                if (tmp[n] == chr)
                {
                    lines++;
                }
            }
            tmp = null;
            res = lines;

            return res;
        }

        /// <summary>
        /// Finds where an element's content begins and its length. The search starts after
        /// "&lt;name " (or at End for mixed text) and uses that offset when the char before it is
        /// "&gt;", allowing for one newline. Example: "&lt;ab&gt;text&lt;/ab&gt;" with Start 0 and
        /// NameLength 2 gives 4.
        /// </summary>
        private void getNodePosition(int elementIndex, out int nodeStart, out int nodeLength, ResultType typeOfResult, string xText)
        {
            AllNodes sns = xmlEditor.GetNodeFromMainNodeIndex(elementIndex);
            int snEnd;
            if (typeOfResult == ResultType.ResultTypeMixedTextNode)
            {
                snEnd = sns.End;
            }
            else
            {
                snEnd = sns.Start + sns.NameLength + 2;
            }
            string zz = xText.Substring(snEnd, Math.Min(10, xText.Length - snEnd));
            int extra = 1;
            if (xText[snEnd - 1] == '\n')
            {
                extra++;
            }
            if (xText[snEnd - extra] == '>')
            {
                nodeStart = snEnd;
            }
            else
            {
                // Otherwise the content starts just after the next ">" found from two characters
                // on.
                nodeStart = xText.IndexOf('>', snEnd + 2) + 1;
            }
            nodeLength = xpEditor.GetNodeEnd(xText, nodeStart);
        }
        /// <summary>
        /// Highlights the currently selected row; -1 makes the overload read the selection instead
        /// of a given row.
        /// </summary>
        private bool selectTreeNodeFromSelectedViewCell(DataGridView dgv)
        {
            ResultType dummy;
            return this.selectTreeNodeFromSelectedViewCell(dgv, -1, out dummy);
        }
        /// <summary>
        /// Maps a result row to a character range in the XML box and selects and highlights it. It
        /// returns false only for an expression value with no recorded start.
        /// </summary>
        private bool selectTreeNodeFromSelectedViewCell(DataGridView dgv, int rowIndex, out ResultType typeOfResult)
        {
            bool isNode = true;
            string attName = "";

            int cPos = -1, cLen = 0;

            typeOfResult = ResultType.ResultTypeNull;

            int nPos;
            attName = GetSelectedRowDetails(dgv, rowIndex, out nPos, out typeOfResult);

            int snPos;
            if (typeOfResult != ResultType.ResultTypeXpExpressionValue)
            {
                if (rowIndex < 0)
                {
                    // For every type except expression values, column nPos holds the node index,
                    // or the start offset for regex and error rows.
                    snPos = Convert.ToInt32(GetSelectedCellRow(dgv, nPos));
                }
                else
                {
                    snPos = Convert.ToInt32(GetSpecificCellRow(dgv, nPos, rowIndex));
                }
            }
            else
            {
                snPos = -1;
            }
            try
            {
                if (typeOfResult == ResultType.ResultTypeRegularExpression)
                {
                    int lineLength;
                    if (rowIndex < 0)
                    {
                        // Regex rows store start and length in adjacent columns, so the range is
                        // used as is.
                        lineLength = Convert.ToInt32(GetSelectedCellRow(dgv, nPos + 1));
                    }
                    else
                    {
                        lineLength = Convert.ToInt32(GetSpecificCellRow(dgv, nPos + 1, rowIndex));
                    }
                    cPos = snPos;
                    cLen = lineLength;
                }
                else if (typeOfResult == ResultType.ResultTypeXmlError)
                {
                    int lineLength;
                    if (rowIndex < 0) lineLength = Convert.ToInt32(GetSelectedCellRow(dgv, nPos + 1));
                    else lineLength = Convert.ToInt32(GetSpecificCellRow(dgv, nPos + 1, rowIndex));
                    if (lineLength < 1) lineLength = 1;

                    XmlParseError result = XmlEditor.GetParseError(richXmlEditorBox3.Text, snPos, lineLength);
                    int errCharPos = result.CharPos; int chrs = result.WordLen;
                    // Short error words are widened to five characters when that fits: WordLen 2
                    // at 100 in a 500-char text gives 5.
                    if (chrs < 5 && errCharPos + chrs < this.richXmlEditorBox3.TextLength) chrs = 5;

                    cPos = errCharPos;
                    cLen = chrs;
                }
                else if (typeOfResult == ResultType.ResultTypeXpExpressionValue)
                {
                    // Expression values keep start and length in a column pair chosen by
                    // flexListPos: 0 uses columns 13 and 14, 1 uses 15 and 16.
                    int startPos = 13 + (flexListPos * 2);
                    int lenPos = 14 + (flexListPos * 2);
                    int xpStart = (int)GetSelectedCellRow(dgv, startPos);
                    int xpLen = (int)GetSelectedCellRow(dgv, lenPos);
                    if (xpStart > -1)
                    {
                        cPos = xpStart;
                        cLen = xpLen;
                    }
                    else
                    {
                        isNode = false;
                    }
                }
                else
                {
                    string attName_ = "";
                    if (typeOfResult == ResultType.ResultTypeAttribute)
                    {
                        // For attributes, column 0 of the selected row holds the attribute name.
                        attName_ = GetSelectedCellRow(dgv, 0).ToString();
                    }
                    bool isEntityNode = false;
                    if (snPos < this.xmlEditor.MainNodeCount - 1)
                    {
                        AllNodes sns = xmlEditor.GetNodeFromMainNodeIndex(snPos);
                        isEntityNode = sns.IsExternalDtdElement;
                    }
                    int textNodeStart; int textNodeLength;
                    // The row details from GetSelectedRowDetails are passed as strValue, which the
                    // mixed-text case compares with the node's text.
                    GetNodeParams(snPos, typeOfResult, attName_, out textNodeStart, out textNodeLength, this.richXmlEditorBox3.Text, attName);

                    cPos = textNodeStart;
                    cLen = textNodeLength;
                }
                // update xml editor with new node positions/values      
                MyInkedit mi = (MyInkedit)xmlEditor.RichXmlBox;
                // Painting is held off and the box frozen while the old yellow highlight is
                // cleared and the new one is drawn.
                mi.InhibitPaint = true;
                freezeControl(richXmlEditorBox3);
                this.ClearYellowHighlighting();

                // Only a non-empty range is scrolled into view, selected and highlighted.
                if (cLen > 0)
                {
                    this.DoScroll(cPos, cPos + cLen, richXmlEditorBox3, false);
                    richXmlEditorBox3.Select(cPos, cLen);
                    this.HighlightWithYellow();
                }
                // The attribute panel is refreshed for element and expression-value results only.
                bool updateAtts = ((typeOfResult == ResultType.ResultTypeElement));
                if (!updateAtts)
                {
                    updateAtts = (typeOfResult == ResultType.ResultTypeXpExpressionValue);
                }

                xmlEditor.HandleSelectionChange(updateAtts, true, -1, false);

                unFreezeControl(richXmlEditorBox3);
                mi.InhibitPaint = false; richXmlEditorBox3.Refresh();

                // Calls the attribute timer handler directly so that the attributes grid is filled
                // at once.
                this.xmlEditor.populateAttsTimer_Tick(null, null);
            }
            catch (Exception e)
            {
                // Any failure is only written to debug output; isNode keeps its value.
                System.Diagnostics.Debug.Print("Exception: {0}", e.Message);
            }
            return isNode;
        }

        /// <summary>
        /// Builds the attribute properties for holdingElement and returns the attribute at
        /// selectedCharPos. It returns null if none is there, if the build was cancelled or if it
        /// threw. The tree's selected attribute follows the same result.
        /// </summary>
        public AttributeProperties.XmlAttItem PopulateColorAttrGrid(int selectedCharPos, AllNodes holdingElement, List<AllNodes> nodesList, out bool cancelled)
        {
            AttributeProperties.XmlAttItem xai = null;
            cancelled = false;
            try
            {
                freezeControl(dgvAttributes4.Parent);
                attributes = new AttributeProperties(dtdEntityResolver, true, holdingElement, richXmlEditorBox3.Text, ref xpHandler, dgvAttributes4, this.dtdEntityResolver, nodesList, this.xmlEditor, out cancelled);

                if (cancelled) { unFreezeControl(dgvAttributes4.Parent); return null; }

                this.UpdateElementLabel();
                int attributePropsIndex;
                attributes.GetAttributePropsFromTextPos(selectedCharPos, out attributePropsIndex);
                // When no attribute covers the position, -1 is passed on to the row highlight and
                // the tree selection is cleared.
                if (attributePropsIndex > -1)
                {
                    this.treeInstance.SelectedAttributeProperties = attributes[attributePropsIndex];
                    xai = attributes[attributePropsIndex];
                }
                else
                {
                    treeInstance.SelectedAttributeProperties = null;
                }
                this.HighlightAttributesGridRow(attributePropsIndex);

                unFreezeControl(dgvAttributes4.Parent);
                dgvAttributes4.Parent.Refresh();
            }
            catch
            {
            }

            return xai;
        }
        /// <summary>
        /// Finds an attribute's absolute start (name) and end (after its value) in the start tag.
        /// Even splitQuotes matches hold name= text and the next odd match the value. Both stay -1
        /// until the name is found.
        /// </summary>
        public void GetAttributeLimits(AllNodes inElement, string attName, out int start, out int end)
        {
            start = -1; end = -1;
            // Start + NameLength + 2 skips "<", the name and one more character, so the scan
            // starts after the element name.
            int namePos = inElement.Start + inElement.NameLength + 2;
            string part = richXmlEditorBox3.Text.Substring(namePos, inElement.StartTagEnd - namePos);
            MatchCollection mc = splitQuotes.Matches(part);

            int n = 0, correctMatch = -1;
            int len;
            string fetched;
            int eq;
            string attTrim;
            int adjust;
            char c;
            foreach (Match m in mc)
            {
                if ((n % 2) == 0)
                {

                    start = m.Index;
                    len = m.Length;
                    fetched = part.Substring(start, len);
                    eq = fetched.IndexOf('=');
                    fetched = fetched.Remove(eq);
                    attTrim = fetched.Trim();
                    adjust = 0;
                    if (attTrim == attName)
                    {
                        // Leading whitespace before the name is skipped; e.g. a fetched " bb"
                        // moves start by 1.
                        foreach (char c2 in fetched)
                        {
                            c = c2; if (!Char.IsWhiteSpace(c)) break; adjust++;
                        }
                        start += adjust;
                        correctMatch = n + 1;
                    }
                }
                else
                {
                    if (n == correctMatch)
                    {
                        // The value match fixes end, and both offsets are made absolute by adding
                        // namePos.
                        end = m.Index + m.Length;
                        start += namePos;
                        end += namePos;
                        break;
                    }
                }
                n++;
            }
        }
        /// <summary>
        /// Overload with no text value to check, used when mixed text needs no comparison.
        /// </summary>
        public void GetNodeParams(int i, ResultType typeOfResult, string attName, out int textNodeStart, out int textNodeLength, string xText)
        {
            GetNodeParams(i, typeOfResult, attName, out textNodeStart, out textNodeLength, xText, "");
        }
        /// <summary>
        /// Turns a node index and result type into a start and length in xText. Attributes span
        /// name to value, elements and comments span Start..End, and text nodes are located from
        /// the owning element. Other types leave -1 and 0.
        /// </summary>
        public void GetNodeParams(int i, ResultType typeOfResult, string attName, out int textNodeStart, out int textNodeLength, string xText, string strValue)
        {
            textNodeStart = -1; textNodeLength = 0;
            int count = xmlEditor.MainNodeCount;
            if (typeOfResult == ResultType.ResultTypeAttribute)
            {
                AllNodes n = xmlEditor.GetNodeFromMainNodeIndex(i);

                int textEnd;
                GetAttributeLimits(n, attName, out textNodeStart, out textEnd);

                textNodeLength = textEnd - textNodeStart;
            }
            else if (typeOfResult == ResultType.ResultTypeElement)
            {
                AllNodes n = xmlEditor.GetNodeFromMainNodeIndex(i);
                textNodeLength = n.End - n.Start; textNodeStart = n.Start;


            }
            else if (typeOfResult == ResultType.ResultTypeTextNode)
            {

                // A text node's owning element is one index lower, so for result index 6 the
                // content of element 5 is measured.
                i--;
                getNodePosition(i, out textNodeStart, out textNodeLength, typeOfResult, xText);

            }
            else if (typeOfResult == ResultType.ResultTypeMixedTextNode)
            {
                i -= 2;
                // After stepping back two, i + 1 == count means the text follows the last node: it
                // runs from that node's End to the next "<".
                if (i + 1 == count)
                {
                    AllNodes n = xmlEditor.ListAllNodesXmlC[count - 1];
                    textNodeStart = n.End;
                    int j = xText.IndexOf('<', textNodeStart);
                    textNodeLength = j - textNodeStart;
                    string nodeText = xText.Substring(textNodeStart, textNodeLength);
                    // If that text differs from strValue, the parent's End is used instead, unless
                    // the parent's SelfIndex is 0.
                    if (nodeText != strValue)
                    {
                        AllNodes n2 = xmlEditor.ListAllNodesXmlC[n.ParentIndex];
                        if (n2.SelfIndex > 0)
                        {
                            n = n2;
                            textNodeStart = n.End;
                            j = xText.IndexOf('<', textNodeStart);
                            textNodeLength = j - textNodeStart;
                        }

                    }
                }
                else getNodePosition(i + 1, out textNodeStart, out textNodeLength, typeOfResult, xText);

            }
            else if (typeOfResult == ResultType.ResultTypeComment || typeOfResult == ResultType.ResultTypeProcessingInstruction)
            {
                // Comments and processing instructions are highlighted over their full stored
                // span.
                AllNodes n = xmlEditor.GetNodeFromMainNodeIndex(i);
                textNodeStart = n.Start;
                textNodeLength = n.End - n.Start;
            }
        }
    }
}
