/*
 * Part of the SlimFlex form. It saves XPath expressions as named variables and refreshes their
 * stored results. It highlights the new variable row in this window and in every other window in
 * flexList. It also runs regex searches over the XML text and splits an XPath expression into
 * traceable sub-expressions for the trace trackbar. The rest keeps the XML editor scrolled, clears
 * the cached yellow highlight and binds the namespace grid and prefix cache. While code changes a
 * control, many methods set its Tag to "x" and put "" back afterwards.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using Microsoft.Ink;
using Microsoft.Win32;

namespace FlexPath
{
    public partial class SlimFlex
    {
        // Public methods ------------

        public void SaveExpression()
        {
            // buttonText stays empty unless the first result is an element or attribute. pos and
            // resultLength stay -1 when there are no result rows or the node lookup fails. All
            // three go to xpHandler.Add as they are.
            string buttonText = "";
            int pos = -1;
            int resultLength = -1;
            // exit for start errors
            if (richXPathEditorBox1.TextLength < 100)
            {
                // very small length
                if (richXPathEditorBox1.Text.Trim() == "")
                {
                    // An empty or whitespace-only expression saves nothing.
                    return;
                }
            }

            // Any failure during evaluation or saving is swallowed, so no variable row is added
            // and nothing is shown to the user.
            try
            {
                // DoExpression fills xpHandler.ResultTable and xpEditor.EvaluationResultText,
                // which the lines below read, so it has to run first.
                DoExpression(false); // save means we do not need to write results to bottom
                string resultText = xpEditor.EvaluationResultText;

                if (xpHandler.ResultTable.Rows.Count > 0)
                {
                    // Only the first result row is used. Its columns hold the node position (4),
                    // the path (0), the context (1) and the type text (2).
                    int rowPos = Convert.ToInt32(xpHandler.ResultTable.Rows[0].ItemArray[4]);
                    string rowPath = xpHandler.ResultTable.Rows[0].ItemArray[0].ToString();
                    string rowContext = xpHandler.ResultTable.Rows[0].ItemArray[1].ToString();
                    string rowType = xpHandler.ResultTable.Rows[0].ItemArray[2].ToString();
                    // The type text becomes a ResultType so GetNodeParams can locate the node in
                    // the XML editor text and report its start and length.
                    ResultType resultType = GetResultTypeFromString(rowType);
                    try {
                        // If node lookup fails, pos and resultLength stay at -1 and the variable
                        // is still saved.
                        GetNodeParams(rowPos, resultType, rowPath, out pos, out resultLength, richXmlEditorBox3.Text); 
                    } catch { ; }
                    // The label shorthand is used only when the first result names an element or
                    // attribute.
                    string stringType = GetStringTypeFromResult(xpHandler.ResultTable.Rows[0].ItemArray[2].ToString());
                    if (stringType == "Element" || stringType == "Attribute")
                    {
                        // shorthand
                        buttonText = xpHandler.ResultTable.Rows[0].ItemArray[0].ToString();
                        int pos1 = buttonText.IndexOf(":");
                        if (pos1 > -1)
                        {
                            buttonText = buttonText.Substring(pos1 + 1);
                        }
                        if (buttonText.Length > 15)
                            buttonText = buttonText.Remove(15);  // limit to 15 chars
                        buttonText += "-";
                    }
                }
                // Add returns the name it gave the new expression row. GroupName, read right
                // after, is that row's group, and the pair is used to find and highlight the row
                // in the grids.
                string addedName = xpHandler.Add(buttonText, richXPathEditorBox1.Text, resultText, xpEditor.XpathContext,  ActiveFileName, pos, resultLength, xpEditor.ResultCount );
                string addedGroup = xpHandler.GroupName;
                ManageNewVariableRowStyle(addedName, addedGroup);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds an expression row under an explicitly given group, with its position data, then
        /// highlights it and spreads it to the other windows just as a saved expression is.
        /// </summary>
        public void AddNonVarToVariableTable(string strGroup, string strExp, string strXpath, string strResult, string strContext, string filePath, int start, int length, int resultsCount)
        {
            string addedName = xpHandler.Add(strGroup, strExp, strXpath, strResult, strContext, filePath, start, length, resultsCount);
            ManageNewVariableRowStyle(addedName, strGroup);
        }
        /// <summary>
        /// The code takes the last row of ExpressionTable as the row just added. It highlights the
        /// row here, then highlights it and re-evaluates it in every other window that has a source
        /// file loaded.
        /// </summary>
        void ManageNewVariableRowStyle(string addedName, string addedNameGroupOwner)
        {
            int lastrow = xpHandler.ExpressionTable.Rows.Count -1;
            DataGridViewRowCollection ResultTable = dgvVariables3.Rows;
            // Tag holds "x" only while the rows are restyled and returns to "" afterwards.
            dgvVariables3.Tag = "x";
            dgvVariables3.Focus();
            string ans;
            try
            {
                // This overload matches rows on this handler's current GroupName. An exception is
                // caught and only its message is kept, so a failed restyle does not stop the other
                // windows from updating.
                RestyleNewVariableRow(addedName, ResultTable);

            }
            catch (Exception ex)
            {

                ans = ex.Message;
            }

            dgvVariables3.Tag = "";
            foreach (SlimFlex f in flexList)
            {
                // This runs for the window at flexListPos 3 even when that window is this one.
                if (f.flexListPos == 3)
                { // update the selector pulldown
                    f.xForm.InvalidateSyncParamsWithGroup();
                }
                // Each other window re-evaluates the same ExpressionTable row against its own
                // document. A failure in one window is swallowed, so the remaining windows are
                // still updated.
                if (f.flexListPos != this.flexListPos && f.SourceXmlFilePath != "")
                {
                    try
                    {
                        f.dgvVariables3.Tag = "x";

                        ResultTable = f.dgvVariables3.Rows;
                        f.RestyleNewVariableRow(addedName, addedNameGroupOwner, ResultTable);
                        f.refreshSingleVariable(xpHandler.ExpressionTable.Rows[lastrow]);
                        f.dgvVariables3.Tag = "";

                    }
                    catch (Exception ex)
                    {

                        ans = ex.Message;
                    }

                }
            }
        }

        public XPathEditor EditorInstance
        {
            get { return this.xpEditor; }
        }
        /// <summary>
        /// Selects the tree node for the first XPath result. Nothing is selected while the
        /// expression is empty or its last character is '/', ':' or '@', since the step is still
        /// being typed.
        /// </summary>
        void SelectTopResultNode()
        {
                if (this.richXPathEditorBox1.TextLength == 0)
                   {
                   }
                   else
                   {
                       char lastchar = richXPathEditorBox1.Text[richXPathEditorBox1.TextLength - 1];
                       // avoid result selection for some chars
                       if (lastchar == '/' | lastchar == ':' | lastchar == '@')
                           return;

                   if (this.dgvResults2.Rows.Count > 0)
                   {
                       // Column 6 of the bound result row holds the path of the document the
                       // result came from. The comparison ignores case.
                       DataRowView drView = (DataRowView)(this.dgvResults2.Rows[0].DataBoundItem);
                       string strDocPath = Convert.ToString( drView.Row.ItemArray[6]).ToLower();
                       // A result from another document, or one with no document path, must not
                       // drive the tree selection of the loaded file.
                       if (strDocPath == "" || strDocPath != xForm.LoadedFilePath.ToLower())
                           return;
                   }

                  this.richXmlEditorBox3.Tag = "x";
                this.richXmlEditorBox3.Tag = "";
                    ResultType resultType;
                    selectTreeNodeFromSelectedViewCell(dgvResults2, -1, out resultType);
            }
        }

        /// <summary>
        /// Selects the first regex match row, moves the tree and editor selection to it and gives
        /// the grid focus. Nothing happens when there are no matches.
        /// </summary>
        void SelectTopRegexResultNode()
        {
            if (this.dgvRegex7.Rows.Count == 0)
            {
                return;
            }
            dgvRegex7.Rows[0].Selected = true;
            selectTreeNodeFromSelectedViewCell(dgvRegex7);
            this.dgvRegex7.Focus();
        }

        /// <summary>
        /// The value returned is this.cachedImode unchanged when the mode is already Nodes,
        /// otherwise Nodes. The field itself is never written here.
        /// </summary>
        private XmlTester.XmlForm.IntelliMode ClearGridNodeList()
        {
            // empty the intelli pane and recache the Mode
            XmlTester.XmlForm.IntelliMode cacheImode = this.cachedImode;
            if (this.xForm.ActiveIntelliMode != XmlTester.XmlForm.IntelliMode.Nodes)
               {
                this.listIntelliView1.Items.Clear();
                cacheImode = XmlTester.XmlForm.IntelliMode.Nodes;
                this.xForm.ActiveIntelliMode = XmlTester.XmlForm.IntelliMode.Nodes;
           }
            return cacheImode;
        }
        /// <summary>
        /// Same character check as the parameterless version, but it selects from the given grid
        /// without checking the document path.
        /// </summary>
        void SelectTopResultNode(DataGridView dataGridView2)
        {
            if (this.richXPathEditorBox1.TextLength == 0)
            {
            }
            else
            {
                char lastchar = richXPathEditorBox1.Text[richXPathEditorBox1.TextLength-1];
                // avoid result selection for some chars
                if (lastchar == '/' | lastchar == ':' | lastchar == '@')
                    return;
               selectTreeNodeFromSelectedViewCell(dataGridView2);
            }
        }

        /// <summary>
        /// Matches rows against this handler's current group rather than a group passed in.
        /// </summary>
        public int RestyleNewVariableRow(string addedName, DataGridViewRowCollection dc)
        {
            return RestyleNewVariableRow(addedName, this.xpHandler.GroupName, dc);
        }
            
            
            /// <summary>
            /// The return value is the row index in the collection passed in. The same name and
            /// group are also highlighted in every other window's variable grid.
            /// </summary>
            public int RestyleAllFormsNewVariableRow(string addedName, string addedGroup, DataGridViewRowCollection dc)
        {
            int retVal = RestyleNewVariableRow(addedName, addedGroup, dc);
            foreach (SlimFlex f in flexList)
            {
                if (f.flexListPos != this.flexListPos)
                {
                    dc = f.dgvVariables3.Rows;
                    RestyleNewVariableRow(addedName, addedGroup, dc);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Gives the file-name part of SourceXmlFilePath. If Path.GetFileName throws, for example
        /// on invalid path characters, the whole stored path is returned instead.
        /// </summary>
        public string ActiveFileName
        {
            get
            {
                string sourceFileName = "";
                try
                {
                    sourceFileName = System.IO.Path.GetFileName(this.SourceXmlFilePath);
                }
                catch
                {
                    sourceFileName = this.SourceXmlFilePath;
                }
                return sourceFileName;
            }
        }
        /// <summary>
        /// Rows are matched on name (cell 1) and group (cell 2). Each matching row gets the
        /// blue-grey back color and every other row is reset to the window color. Returns -1 on an
        /// empty collection.
        /// </summary>
        public int RestyleNewVariableRow(string addedName, string addedGroup, DataGridViewRowCollection dc)
        {
            if (dc.Count == 0)
                return -1;

            int pos = 0;
            DataGridViewRow dr = dc[0];
            DataGridView dgv = dr.DataGridView;
            // The loop walks from the last row to the first, so pos ends on the topmost matching
            // row. With no match pos stays 0 and the first row is scrolled to and selected.
            for (int x = dc.Count-1 ; x > -1 ; x--)
            {
                dr = dc[x];
                if (dr.Cells[1].Value.ToString() == addedName && dr.Cells[2].Value.ToString() == addedGroup)
                {
                    dr.DefaultCellStyle.BackColor = Color.FromArgb(225, 230, 238);
                    pos = x;
                }
                else if (dr.Cells[2].Value.ToString() == "global")
                {
                    dr.DefaultCellStyle.BackColor = SystemColors.Window;
                }
                else
                    dr.DefaultCellStyle.BackColor = SystemColors.Window;
            }
            // The old selection is cleared before the grid scrolls to pos and selects its name
            // cell, so only that cell stays selected.
            dgv.ClearSelection();
            dgv.FirstDisplayedScrollingRowIndex = pos;
            dgv.Rows[pos].Cells[1].Selected = true;
            return pos;
        }

        /// <summary>
        /// Runs a regex over the whole XML editor text and lists each match in the regex grid, with
        /// the match count shown in toolStripLabel3.
        /// </summary>
        public void EvalRegExpression(string regValue, string replaceText, bool caseSensitive, ToolStripLabel toolStripLabel3)
        {
            if (dgvRegex7.ColumnCount == 0)
            {
                // The regex grid's columns are built on first use only.
                xpHandler.ChangeDataSet(dgvRegex7, ExpressionHandler.ResultListEnum.RegexResult);
            }
            this.ClearRegexResultsTable(toolStripLabel3);
            // An empty pattern or a lone "." leaves the cleared table empty, which avoids listing
            // every character.
            if (regValue == "" || regValue==".")
            { return; }
            DataTable resultTable = xpHandler.RegexResultTable;
            Regex r;
            MatchCollection matches;
            
            try
            {
                // The @ before regValue is only C#'s verbatim identifier prefix, so the pattern
                // text is used exactly as given. Case is ignored unless caseSensitive is set.
                if (caseSensitive)
                    r = new Regex(@regValue, RegexOptions.None);
                else
                     r = new Regex(@regValue, RegexOptions.IgnoreCase);
                matches = r.Matches(richXmlEditorBox3.Text);
                foreach (Match m in matches)
                {
                    // Each row holds the 1-based number, matched text, index, length and the
                    // replacement from Match.Result. For example, pattern "(\w+)@" on "a@b" with
                    // replaceText "$1" gives {1, "a@", 0, 2, "a"}.
                    resultTable.Rows.Add(new object[] { resultTable.Rows.Count + 1, m.Value, m.Index, m.Length, m.Result(replaceText) });
                }
                toolStripLabel3.Text = resultTable.Rows.Count.ToString();
                SelectTopRegexResultNode();
            }
            catch (Exception ex)
            {
                // An invalid pattern makes the Regex constructor throw. The message is then listed
                // as a single row with number 0 and the count shows "0".
                resultTable.Rows.Add(new object[] { 0, ex.Message, 0, 0 });
                toolStripLabel3.Text = "0";
            }

        }




        /// <summary>
        /// Builds xpathTraces, one object[] per traceable step of the expression: {number,
        /// expression, start, length} plus a context path for some functions. Each token found by
        /// RegWildVariableName is sorted by the editor's syntax highlight at the caret placed just
        /// after the token's first character.
        /// </summary>
        private void TraceXpath(ref RichTextBox inBox)
        {
            string inXPath = inBox.Text;
            List<int> xpathTraces2Pos = new List<int>();
            xpathTraces = new ArrayList();

            try
            {
                MatchCollection matches = xpEditor.RegWildVariableName.Matches(inXPath);
                // Tag holds "x" while the caret is moved around to read highlight formatting, and
                // is cleared on both the normal and the exception path.
                inBox.Tag = "x";

                foreach (Match aMatch in matches)
                {
                    int matchStart = aMatch.Index;
                    inBox.SelectionStart = aMatch.Index + 1;

                    // tests to validate regular expression matching
                    int selArgb = inBox.SelectionColor.ToArgb();
                    // A token qualifies when it is "*", bold, a blue "(" or shown in fuchsia,
                    // maroon, green or red. A "-" never qualifies.
                    if ((aMatch.Value == "*" || inBox.SelectionFont.Bold || (selArgb == Color.Blue.ToArgb() && aMatch.Value == "(")
                        || selArgb == Color.Fuchsia.ToArgb() || selArgb == Color.Maroon.ToArgb()
                        || selArgb == Color.Green.ToArgb() || selArgb == Color.Red.ToArgb())
                        && aMatch.Value != "-")
                    {
                        // A "*" is traced only as a name wildcard, not as multiplication.
                        if (!CheckWildCard(inXPath, aMatch))
                            continue;

                        bool isFunction = aMatch.Value == "(";
                        int fullLength = aMatch.Length;
                        int storePos = -1;
                        string fullXPath = "";

                        if (isFunction) // earlier we tested for blue in RichEditBox
                        {

                            // For a function bracket, the text from the start of the expression up
                            // to the matching ')' is taken, then cut to start at the '('. For
                            // example, "count(a)" with "(" at 5 becomes "(a)" with length 3 when
                            // the bracket controller pairs index 5 with 7.
                            string predicate = GetFullPredicate(inXPath, matchStart, true);

                            storePos=matchStart;

                            fullXPath = xpEditor.completeXpath(predicate);
                            if (predicate.Length > 0)
                            {
                                // strip the leading part before the match
                                predicate = predicate.Substring(matchStart);
                            }
                            
                            fullLength = predicate.Length;
                            xpathTraces.Add(new object[]{ xpathTraces.Count + 1, predicate,
                                    matchStart, predicate.Length});
                           
                            xpathTraces2Pos.Add(matchStart);

                        }
                        else if (selArgb == Color.Fuchsia.ToArgb())
                        {
                            // local variable.
                            xpathTraces.Add(new object[]{ xpathTraces.Count + 1, "$"+aMatch.Value,
                                     aMatch.Index-1, fullLength+1});
                            xpathTraces2Pos.Add(aMatch.Index-1);
                            storePos = matchStart - 1;
                            matchStart=0;
                            fullLength++;
                        }
                        else if (inBox.SelectionFont.Bold)
                        {
                            //  Local Variable is a defined value e.g.  AVariable="/*/child::node()"
                            if (xpEditor.LocalVariables.ContainsKey(aMatch.Value))
                            {
                                string newVar = "("+ xpEditor.LocalVariables[aMatch.Value] + ")";
                                fullXPath = inXPath.Substring(0, matchStart + fullLength) + newVar;

                                fullXPath = xpEditor.completeXpath(fullXPath);
                                if (!this.LocalVariableExpressions.ContainsKey(aMatch.Value))
                                {
                                    LocalVariableExpressions.Add(aMatch.Value, fullXPath);
                                }
                                xpathTraces.Add(new object[]{ xpathTraces.Count + 1, "$"+aMatch.Value,
                                    aMatch.Index-1, fullLength+1});
 
                                xpathTraces2Pos.Add(aMatch.Index);

                            }
                            storePos = matchStart;
                        }
                        else
                        {
                            // Any other step is traced as the completed expression up to and
                            // including this step. For "/a/b", the token "a" at 1 gives "/a" and
                            // "b" at 3 gives "/a/b".
                            fullXPath = inXPath.Substring(0, matchStart + fullLength);

                            fullXPath = xpEditor.completeXpath(fullXPath);
                            xpathTraces.Add(new object[]{ xpathTraces.Count + 1, fullXPath,
                                    aMatch.Index, fullLength});
                            xpathTraces2Pos.Add(aMatch.Index);
                            storePos = matchStart;
                        }
                        // Predicates that follow the step get their own trace entries, positioned
                        // at storePos.
                        AddPredicateItem(xpathTraces2Pos, matchStart, fullLength, storePos);
                    }
                    // this is bluish to select node tests and functions
                    else if (inBox.SelectionColor.ToArgb().ToString() == "-10079335")
                    {
                        if (aMatch.Index > -1)
                        {
                            // basePath is the completed expression before the function name.
                            // funcText is cut down to the function name and its bracketed
                            // arguments.
                            string basePath = inXPath.Substring(0, aMatch.Index);
                            basePath = xpEditor.completeXpath(basePath);
                            int funcEnd = aMatch.Index + aMatch.Length;
                            string funcText = GetFullPredicate(inXPath, funcEnd, true);
                            int funcLength = funcText.Length - aMatch.Index;
                            funcText = funcText.Substring(aMatch.Index);

                            // processing-instruction is checked on the token itself, since its
                            // bracket may hold an argument. Node tests are appended to the path,
                            // e.g. "/a/" plus "text()" gives "/a/text()".
                            if (funcText == "node()" || funcText == "comment()" || aMatch.Value == "processing-instruction" || funcText == "text()")
                            {
                                // node test appended to the path
                                xpathTraces.Add(new object[]{ xpathTraces.Count + 1, basePath + funcText,
                                    aMatch.Index, funcLength});
                                xpathTraces2Pos.Add(aMatch.Index);
                            }
                            else if (funcText == "normalize-space()" || funcText == "string-length()" || funcText == "string()" ||
                                funcText == "local-name()" || funcText == "namespace-uri()" || funcText == "name()" || funcText == "number()")
                            {
                                // function takes the path as its argument
                                if (basePath.EndsWith("/"))
                                {
                                    basePath = basePath.Remove(basePath.Length - 1);
                                }
                                funcLength = funcText.Length;
                                funcText = funcText.Insert(funcText.Length - 1, basePath);
                                xpathTraces.Add(new object[]{ xpathTraces.Count + 1, funcText,
                                    aMatch.Index, funcLength});
                                xpathTraces2Pos.Add(aMatch.Index);
                            }
                            else
                            {
                                // function evaluated with the path as context
                                xpathTraces.Add(new object[]{ xpathTraces.Count + 1, funcText,
                                    aMatch.Index, funcLength, basePath});
                                xpathTraces2Pos.Add(aMatch.Index);
                            }
                            AddPredicateItem(xpathTraces2Pos, matchStart, funcLength, matchStart);
                            xpathTraces2Pos.Add(matchStart);
                        }
                    }
                }
                // The trackbar gets one stop per trace entry, numbered from 0.
                this.trackBarTrace2.Maximum = xpathTraces.Count-1;
                trackBarTrace2.SetRange(0, xpathTraces.Count - 1);
                inBox.Tag = "";

            }
            catch (Exception er)
            {
                inBox.Tag = "";
            }
        }

        /// <summary>
        /// Returns pos when the character there is '['. Otherwise it returns the first '[' at or
        /// after pos that has whitespace before it, or -1. For "a [1]" with pos 1 it returns 2.
        /// Regex.Match with a start index can still look behind into text before pos.
        /// </summary>
        private static int CheckPredStart(int pos, string strTestXPath, Regex checkPred)
        {
            int startPos = -1;
            if (pos > strTestXPath.Length - 1)
            {; }
            else if (strTestXPath[pos] == '[')
            {
                startPos = pos;
            }
            else
            {
                Match tester = checkPred.Match(strTestXPath, pos);
                if (tester.Success)
                {
                    startPos = tester.Index;
                }
            }
            return startPos;
        }

        /// <summary>
        /// Adds one trace entry for each predicate that follows a step, chaining through
        /// consecutive predicates. It works on dbrackController.Expression rather than on the text
        /// box.
        /// </summary>
        private void AddPredicateItem(List<int> xpathTracePos, int regMatchIndex, int fullLength, int storePos)
        {
            int endPos = regMatchIndex + fullLength;
            int startPos;

            string strTestXPath = dbrackController.Expression;

            Regex RPredicateStart = new Regex(@"(?<=(\s+))\[");

            while (true)
            {
                startPos = CheckPredStart(endPos, strTestXPath, RPredicateStart);

                if (startPos < 0)
                {
                    break;
                }

                // Each entry is the completed expression from its start through this predicate's
                // closing bracket. Its length runs from the step's start to that bracket.
                string fullPredicate = GetFullPredicate(strTestXPath, startPos);
                int fullPredLength = fullPredicate.Length - regMatchIndex;

                // endPos moves past the predicate just found so the next search starts after it.
                // For "/a[1][2]" with step "a" at 1, when the predicate controller pairs the
                // brackets, the entries have lengths 4 and 7 and the loop stops at 8.
                endPos = regMatchIndex + fullPredLength;

                fullPredicate = xpEditor.completeXpath(fullPredicate);
                xpathTraces.Add(new object[]{ xpathTraces.Count + 1, fullPredicate,
                                    storePos, fullPredLength});
                    // this is the position used for postitioning

                    xpathTracePos.Add(storePos);
            }
        }


        private bool CheckWildCard(string fullXPath, Match regMatch)
        {
            bool retVal = false;

            // if the match is not a wildcard return true
            if (regMatch.Value != "*")
                return true;

            // grab the predecing string from the matching point ;
            string testStr = fullXPath.Remove(regMatch.Index);
            testStr = testStr.Trim();

            if (regMatch.Index > 0)
            {
                char lastChar = testStr[testStr.Length - 1];
                // asterisk as type is after an @ sign
                if (lastChar == '/') // easy case
                {
                    retVal = true;
                }
                else if (lastChar == '@')
                {
                    retVal = true;
                }
                else if (regMatch.Index > 1)
                {
                    if (testStr.Substring(testStr.Length - 2, 2) == "::")
                    {
                        // tests for an axes - /descendent::
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// True when the two characters just before the match are "::". In "child::a" the "a" at
        /// index 7 is checked against characters 5 and 6.
        /// </summary>
        private bool IsPostAxes(Match aMatch, string xPath)
        {
            int y = aMatch.Index - 2;
            bool retVal = false;
            if (y > -1)
            {
                retVal = (xPath.Substring(y, 2) == "::");
            }
            return retVal;
        }

        /// <summary>
        /// Uses the predicate bracket controller, for '[' ... ']'.
        /// </summary>
        public string GetFullPredicate(string strXpath, int startPos)
        {
            return GetFullPredicate(strXpath, startPos, false);
        }
        /// <summary>
        /// startPos is the index of the opening bracket. The result always runs from index 0 of
        /// strXpath through the matching closing bracket, so callers cut off the leading part
        /// themselves. When no match is found, the whole string is returned.
        /// </summary>
        public string GetFullPredicate(string strXpath, int startPos, bool isFunction)
        // returns the full expression enclosed in parantheses  e.g. [ ], ( )
        {
            startPos++; // skip preceding char start
            int endPos;
            string str = strXpath.Substring(startPos);
            if (isFunction)
            {
                endPos = dbrackController.GetMatchingEnd(startPos - 1);
            }
            else
            {
                endPos = dpredController.GetMatchingEnd(startPos - 1);
            }
            string predStr;
            if (endPos < 0)
                predStr = strXpath;
            else
            {
                 predStr = strXpath.Substring(0, endPos + 1);
            }
            return predStr;
        }
        /// <summary>
        /// Re-evaluates one variable row and writes its result back into that row. The editor's
        /// context path and navigator are saved first and restored afterwards if the context had to
        /// be switched.
        /// </summary>
        public void refreshSingleVariable(DataRow dr)
        {
            string expressionText, newExpressionPath;
            string tempSrcURI = "";
            string xResult;
            // save the orginal values for the source context (the active node in right pane)
            string startSourceContext = xpEditor.XpathContext;
            XPathNavigator startNav = null;
            startNav =  xpEditor.CurrentXPath1ContextNav;
            bool isChanged = false;
            if (dr.RowState != DataRowState.Deleted)
            {
                // Column 5 holds the row's context path and column 3 its expression text.
                newExpressionPath = dr.ItemArray[5].ToString();
                expressionText = dr.ItemArray[3].ToString();
                // tempSrcURI is always "" here, so the context changes for every row whose context
                // path is not empty.
                if (!tempSrcURI.Equals(newExpressionPath))
                {
                    isChanged = true;

                    xpEditor.ChangeContext(newExpressionPath);

                    tempSrcURI = newExpressionPath;
                }

              // refresh the "evalExpression with a single row"

                xpEditor.VariableDataRow = dr;
                // this next item's values will be written to the row
                xpEditor.evalXpath(null, null, out xResult, variableTable, variablePathTable, false, false);
                if (isChanged)
                {
                    // restore the values according to the source context
                    xpEditor.CurrentXPath1ContextNav =  startNav;
                    xpEditor.ChangeContext(startSourceContext);

                }
            }

        }
        /// <summary>
        /// Refreshes all rows of this handler's expression table.
        /// </summary>
        public void refreshVariables(string xText)
        {
            refreshVariables(this.xpHandler.ExpressionTable, xText);
        }
        /// <summary>
        /// Each read builds new settings from xhandler's validation settings for the current source
        /// file. DTD processing is allowed, and with XmlResolver set to null no external resources
        /// are fetched through a resolver.
        /// </summary>
        public XmlReaderSettings XReaderSettings{
            get
            {
                XmlReaderSettings xrs = xhandler.CreateValidationSettings(SourceXmlFilePath);
                xrs.ProhibitDtd = false;  // gives complete information
                xrs.XmlResolver = null;
                return xrs;
            }
        }


        public bool PreserveXPathResults
        {
            get { return preserveXPathResults; }
            set { this.preserveXPathResults = value; }
        }



        /// <summary>
        /// Resets each expression row's stored result through UpdateExpression with empty text,
        /// zeros and -1, then clears the variable grid selection.
        /// </summary>
        public void ClearVariables()
        {
            if (this.xpHandler.ExpressionTable != null)
            {
                DataTable exprTable = this.xpHandler.ExpressionTable;
                DataRowCollection rows = exprTable.Rows;
                foreach (DataRow dr in rows)
                {
                    xpHandler.UpdateExpression(dr, "", 0, 0, -1);
                }
                ClearDataGridSelection(dgvVariables3);

            }
        }
        /// <summary>
        /// Re-evaluates the selected variable rows in place, writing each result into its row. The
        /// source context is switched only when the context path changes between rows.
        /// </summary>
        public void refreshVariables(DataTable dt, string xText)
        {
            string expressionText, newExpressionPath;


            /* 
             * A Variable is screened for reevaluation if
             *      If we're in Recall mode
             *      If the Group matchs
             *      if the Context path is not "" or == '/'
             */

            string tempSrcURI = "";
            string xResult;
            bool focusX = richXmlEditorBox3.Focused;
            // save the orginal values for the source context (the active node in right pane)
            string startSourceContext = xpEditor == null ? "" : xpEditor.XpathContext;
            XPathNavigator startNav = null;
            startNav = xpEditor == null ? null : xpEditor.CurrentXPath1ContextNav;
            bool isChanged = false;

            DataRow[] drs;
            string filtStr;
            // In preserve mode only the current group is refreshed. Single quotes in the group
            // name are doubled for DataTable filter syntax, so it's becomes it''s.
            if( preserveXPathResults)
             {
                // only the current group
                filtStr = "group = '" + this.xpHandler.GroupName.Replace("'", "''") + "'";
                // Sorting by context, descending, keeps rows with the same context next to each
                // other, which keeps context switches few.
                drs = dt.Select(filtStr, "context DESC");
            }else {
                // do not recalc variables in Recycle Bin
                filtStr = "not(group = 'Recycle Bin')";
                drs = dt.Select(filtStr, "context DESC");
            }

            foreach (DataRow dr in drs)
            {
                if (dr.RowState != DataRowState.Deleted)
                {
                    expressionText = dr.ItemArray[3].ToString();

                    // skip expressions that load other documents
                    if (expressionText.Contains("doc(") || expressionText.Contains("collection(") ||
                        expressionText.Contains("zip:zip-file(") || expressionText.Contains("zip:update-entries(") ||
                        expressionText.Contains("zip:entries(") || 
                        (expressionText.Contains("zip:") && expressionText.Contains("entry(")) )
                        continue;

                    // Column 5 holds the context path and column 6 a target value that this method
                    // does not use further.
                    newExpressionPath = dr.ItemArray[5].ToString();
                    string tgt = dr.ItemArray[6].ToString();

                    // The editor is created from the first row's context when none exists yet. The
                    // saved start context then comes from the new editor.
                    if (this.xpEditor == null)
                    {
                        this.xpEditor = new XPathEditor(this, xText,
                        newExpressionPath, this.dsNamepsace,
                        this.variableTable, this.variablePathTable,
                        this.xpHandler.ResultTable,
                        this.xhandler.AppContextLoaded.UseExtensions);
                        startSourceContext = xpEditor.XpathContext;
                        startNav = xpEditor.CurrentXPath1ContextNav;
                    }


                    // "" and "/" count as the same root context, so moving between them does not
                    // trigger a context change.
                    bool isDefaultPath = (
                        ((newExpressionPath == "") && (tempSrcURI == "/")) ||
                             ((newExpressionPath == "/") && (tempSrcURI == ""))
                             );


                    if (!isDefaultPath && !tempSrcURI.Equals(newExpressionPath))
                        {
                            isChanged = true;

                            xpEditor.ChangeContext(newExpressionPath);

                            tempSrcURI = newExpressionPath;
                        }

                    // refresh the "evalExpression with a single row"

                    xpEditor.VariableDataRow = dr;
                    try
                    {
                        // this next item's values will be written to the row

                        xpEditor.evalXpath(null, null, out xResult, variableTable, variablePathTable, false, false);
                    }
                    catch (Exception err)
                    {
                        // The thrown exception carries only the expression text, and rows after
                        // the failing one are not refreshed.
                        throw (new Exception("RefreshVariables Error for expression: " + expressionText));
                    }

                }
            }
            // The starting context is restored once after all rows, not after each switch.
            if (isChanged)
                {
                    // restore the values according to the source context
                    xpEditor.CurrentXPath1ContextNav = startNav;
                    xpEditor.ChangeContext(startSourceContext);
                }
            // Focus goes back to the XML editor only if it had focus on entry.
            if (focusX)
                richXmlEditorBox3.Focus();
        }

        /// <summary>
        /// Moves the caret to 120 characters before selectStart, or to 0, and scrolls there, so the
        /// target ends up further down the view. For example, 500 gives 380 and 50 gives 0.
        /// cachedTempPos keeps that position.
        /// </summary>
        private void PreSelectScroll(int selectStart)
        {
            bool removeTag = false;
            // A pending inhibitScroll is used up by this one call, and no scrolling happens.
            if (inhibitScroll)
            {
                // stop Find() from scrolling thinks its at selection in box
                inhibitScroll = false;
            }
            else
            {
                // Tag is set only when it is exactly "", and only then cleared again, so an "x"
                // set by a caller is kept.
                if ((string)richXmlEditorBox3.Tag == "")
                {
                    richXmlEditorBox3.Tag = "x";
                    removeTag = true;
                }
                int scrollPos;

                if (selectStart > 120)
                {
                    scrollPos = selectStart - 120;
                }
                else
                {
                    scrollPos = 0;
                }

                {
                    richXmlEditorBox3.Select(scrollPos, 0);
                    richXmlEditorBox3.ScrollToCaret();
                    cachedTempPos = scrollPos;  // used in the readjust scroll to selectStart
                }
                if (removeTag)
                {
                    richXmlEditorBox3.Tag = "";
                }
            }
        }

        /// <summary>
        /// Records the selected tree node as the current element node, unless its image index is 9.
        /// </summary>
        public void CacheCurrentElementNode()
        {
            if (this.treeView1.SelectedNode != null)
                if (this.treeView1.SelectedNode.ImageIndex != 9)
                {
                    this.treeInstance.CurrentElementNode = this.treeView1.SelectedNode;
                    this.treeInstance.CurrentExpandedNodeisDtdExternal = false;
                }
        }

        public void DoScroll(int selectStart, int selectEnd)
        {
            DoScroll(selectStart, selectEnd, richXmlEditorBox3, true);
        }
        public void DoScrollNoFreeze(int selectStart, int selectEnd)
        {
            DoScroll(selectStart, selectEnd, richXmlEditorBox3, false);
        }
        /// <summary>
        /// Scrolls only when the character at selectStart is outside the view: below Height minus
        /// 20 pixels or above the top. For a 400-pixel box it scrolls when y is over 380 or below
        /// 0. Errors are swallowed.
        /// </summary>
        private void DoScroll(int selectStart, int selectEnd, RichTextBox rtb, bool doFreeze)
        {
            try
            {
                Point stPos = rtb.GetPositionFromCharIndex(selectStart);
                // note lower numeric y value is expected to go up textbox
                // note upper y vals go down textbox (but may be dodgy)
                int lowerCutoff = 20;
                int py = stPos.Y;
                bool doResetChange = false;
                if (py > rtb.Height - lowerCutoff)
                {
                    // With doFreeze the box is frozen while the caret moves, then unfrozen and
                    // xmlEditor.RichXmlBox is refreshed.
                    if (doFreeze)
                    {
                        freezeControl(rtb);
                        doResetChange = true;
                    }
                    rtb.SelectionStart = selectStart;
                    rtb.ScrollToCaret();  // get to as tested
                }
                else if (py < 0)
                {
                    if (doFreeze)
                    {
                        freezeControl(rtb);
                        doResetChange = true;
                    }
                    rtb.SelectionStart = selectStart;
                    rtb.ScrollToCaret();
                }
                if (doResetChange)
                {
                    unFreezeControl(rtb);
                    xmlEditor.RichXmlBox.Refresh();

                }

            }
            catch (Exception)
            {
            }
        }
        public void ClearYellowHighlighting()
        {
            try
            {
                ClearYellowHighlighting(richXmlEditorBox3);
            }
            catch { }
        }
        /// <summary>
        /// Clears the yellow highlight only when one is cached. The caret position is saved and put
        /// back, because clearing selects the highlighted span.
        /// </summary>
        public void ConditionalClearYellow(RichTextBox rtb)
        {
            if (this.cacheLength > 0)
            {
                freezeControl(rtb);
                int k = rtb.SelectionStart;
                ClearYellowHighlighting(rtb);
                rtb.SelectionStart = k;
                unFreezeControl(rtb);
                rtb.Refresh();
            }
        }
        /// <summary>
        /// Resets the back color of the span stored in cacheStart and cacheLength. It then sets
        /// cacheLength to 0, so a second call does nothing. The Modified flag is saved and restored
        /// so that clearing the highlight does not count as an edit.
        /// </summary>
        void ClearYellowHighlighting(RichTextBox rtb)
        {
            bool isModified = rtb.Modified;
            try
            {
                bool removeTag1 = false;
                bool removeTag2 = false;
                // A Tag is set only when it is exactly "". A null Tag or an "x" left by a caller
                // is not touched.
                if ((string)rtb.Tag == "")
                {
                    rtb.Tag = "x";
                    removeTag1 = true;
                }
                if ((string)dgvAttributes4.Tag == "")
                {
                    dgvAttributes4.Tag = "x";
                    removeTag2 = true;
                }



                if (cacheLength > 0)
                {
                    rtb.Select(cacheStart, cacheLength);
                    rtb.SelectionBackColor = SystemColors.Window;
                    cacheLength = 0;
                    rtb.SelectionLength = 0; // added to fix bug  2/13/11
                }
                if (rtb.Focused)
                {
                    // added to fix bug  2/13/11
                    // stops the strange side-effect that the first characters are
                    // clipped from the right side of the editable expression when it
                    // has focus.  This problem appears to arise from the ClearYellow
                    // operation (leaving the selection start at cacheStart, and this 
                    // odd change.  The title bar then shows the cursor as positioned
                    // immediately after the cliiped characters - which doesn't make sense.
                    rtb.SelectionLength = 0;
                }
                
                if (removeTag1)
                {
                    rtb.Tag = "";
                }
                if (removeTag2)
                {
                    dgvAttributes4.Tag = "";
                }
            }
            catch { ; }
            rtb.Modified = isModified;
        }
        private void ExpressionChange()
        {
        }
        /// <summary>
        /// Global variable rows get royal blue text and all others dark grey. The group is read
        /// from cell 2.
        /// </summary>
        private void StyleVariablesRows()
        {
            foreach (DataGridViewRow dc in dgvVariables3.Rows)
            {
                if(dc.Cells[2].Value.ToString() == "global")
                {
                    dc.DefaultCellStyle.ForeColor = Color.RoyalBlue;

                }

                else
                    dc.DefaultCellStyle.ForeColor = Color.FromArgb(60, 60, 60);
            }
        }
        /// <summary>
        /// Rebuilds newPrefix from the first namespace table, using only rows whose column 0 is
        /// true. The key comes from column 2 and the value from column 1. For duplicate keys the
        /// first row wins.
        /// </summary>
        private void CacheNamespaceSettings()
        {

            newPrefix.Clear();
             DataRowCollection rows = dsNamepsace.Tables[0].Rows;
             foreach (DataRow dr in rows)
             {
                 if ((bool)dr[0])
                 {
                     if (!newPrefix.ContainsKey(dr[2]))
                     {
                         newPrefix.Add(dr[2], dr[1]);
                     }
                 }
             }
        }

        /// <summary>
        /// Rebuilds newPrefix from every bound grid row, whether or not it is switched on. The
        /// grid's new-row placeholder has no bound item and is skipped. An exception stops the
        /// rebuild partway, and pos marks the row reached.
        /// </summary>
        private void StyleNamespaceGridRows()
        {
            newPrefix.Clear();
            int pos = -1;
            try
            {
                foreach (DataGridViewRow dc in dgvNamespace1.Rows)
                {
                    pos++;
                    DataRowView drv = (DataRowView)dc.DataBoundItem;
                    if (drv != null)
                    {
                        if (!newPrefix.ContainsKey(drv.Row.ItemArray[2]))
                        {
                            newPrefix.Add(drv.Row.ItemArray[2], drv.Row.ItemArray[1]);
                        }
                    }
                }
                dgvNamespace1.Tag = "x";
                ClearDataGridSelection(dgvNamespace1);
                dgvNamespace1.Tag = "";

             }
            catch (Exception ex)
            {
                string y = pos + ": " + ex.Message;
            }
            }
       
        private void BindAndShowNamespaceGrid()
        {
            dgvNamespace1.Tag = "x";

            // The namespace table has seven columns: on flag, prefix and URI shown, and four
            // hidden ones described below.
            this.dgvNamespace1.DataSource = dsNamepsace.Tables["namespace"];

            dgvNamespace1.Columns[0].Width = 23;
            dgvNamespace1.Columns[1].Width = 30;

            dgvNamespace1.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            dgvNamespace1.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            dgvNamespace1.Columns[3].Visible = false;  // hides whether or not the NS declaration is setup internally
            dgvNamespace1.Columns[4].Visible = false;  // col num of decl
            dgvNamespace1.Columns[5].Visible = false;  // line in file of decl
            dgvNamespace1.Columns[6].Visible = false;  // value to now create an xmlns attr dgvRow

            dgvNamespace1.Columns[0].HeaderText = "On";
            dgvNamespace1.Columns[1].HeaderText = "Pfx";


            dgvNamespace1.Columns[0].ReadOnly = false;
            dgvNamespace1.Columns[1].ReadOnly = false; // allow custom URI prefix
            dgvNamespace1.Columns[2].ReadOnly = false;


            // Loaded rows are accepted so they count as unchanged. An empty set gets a placeholder
            // row that is switched on with a blank prefix and URI. DataSet table lookup ignores
            // case when the name is unique, so "Namespace" finds the "namespace" table.
            if (dsNamepsace.Tables[0].Rows.Count > 0)
            {
                dgvNamespace1.Columns[2].HeaderText = "Namespace";
                dgvNamespace1.Columns[1].SortMode = DataGridViewColumnSortMode.NotSortable;
                dgvNamespace1.Columns[2].SortMode = DataGridViewColumnSortMode.NotSortable;
                dsNamepsace.AcceptChanges();
            }
            else
            {
                dgvNamespace1.Columns[2].HeaderText = "No Namespaces";
                DataTable dt = dsNamepsace.Tables["Namespace"];
                object[] r = new object[] { true, "", "" };
                dt.Rows.Add(r);
            }
            this.ClearDataGridSelection(dgvNamespace1);
            dgvNamespace1.Tag="";
            
        }

        public void SetStatusMessage(string statusText)
        {
            this.statusBox2.Text = statusText;
        }

        /// <summary>
        /// Reading this throws if the namespace DataSet has no "schema" table.
        /// </summary>
        public DataRowCollection schemaRows
        {
            get { return this.dsNamepsace.Tables["schema"].Rows; }
        }

        public DataTable SchemaDataTable
        {
            get
            {
                try
                {
                    return this.dsNamepsace.Tables["schema"];
                }
                catch
                {
                    return null;
                }
            }
        }

        private DataSet GetNamespaceDataSet()
        {
            return xmlEditor.XmlNamespaces.NamespaceDataSet;
        }
        /// <summary>
        /// Adds each 'XML Namespaces' expression row to the namespace table as a switched-on row.
        /// Column 1 is the prefix and column 3 holds the URI with one delimiter character at each
        /// end, so "'urn:a'" gives urn:a. Text shorter than two characters leaves the URI empty.
        /// </summary>
        private void UpdateExternalNamespaces(DataTable exprTable)
        {
            if (exprTable == null)
                return;
            DataSet ds = GetNamespaceDataSet();
            DataRow[] drs = exprTable.Select("group = 'XML Namespaces'");
            // ensure the context namespace is addded
            foreach (DataRow dr in drs)
            {
                string prefix = dr[1].ToString();
                string xmlns = dr[3].ToString();
                string Uri = "";
                try
                {
                    Uri = xmlns.Substring(1, xmlns.Length - 2);
                }
                catch { ; }
                // A row is added every time, even when the prefix is already listed. Only
                // newPrefix skips prefixes it already holds.
                ds.Tables["namespace"].Rows.Add(new object[] { true, prefix, Uri, false, -1, -1, -1 });
                if (!newPrefix.ContainsKey(prefix))
                {
                    newPrefix.Add(prefix, Uri);
                }
            }

        }
        /// <summary>
        /// Adds one prefix and URI pair with the same row layout as UpdateExternalNamespaces.
        /// newPrefix keeps the first URI seen for a prefix.
        /// </summary>
        public void AddExternalSelectedNamespace(KeyValuePair<string, string> prefixXmlnsPair)
        {
            DataSet ds = GetNamespaceDataSet();
            string prefix = prefixXmlnsPair.Key;
            string Uri = prefixXmlnsPair.Value;

            ds.Tables["namespace"].Rows.Add(new object[] { true, prefix, Uri, false, -1, -1, -1 });
            if (!newPrefix.ContainsKey(prefix))
            {
                newPrefix.Add(prefix, Uri);
            }
        }

        /// <summary>
        /// Holds the path list exactly as passed to UpdateSchemaFileLocations.
        /// </summary>
        private string schemaFileLocations = "";

        /// <summary>
        /// Sets the folders, separated by ';' or CR, in which this instance looks for schemas.
        /// </summary>
        public void UpdateSchemaFileLocations(string pathlist)
        {
            schemaFileLocations = pathlist;
        }

        /// <summary>
        /// Applies the path list to every open window. A failure in one window is ignored and the
        /// rest are still updated.
        /// </summary>
        public static void updateAllSchemaFileLocations(string pathlist)
        {
            foreach (SlimFlex f in flexList)
            {
                try
                {
                    f.UpdateSchemaFileLocations(pathlist);
                }
                catch
                {
                }
            }
        }

		}
}
