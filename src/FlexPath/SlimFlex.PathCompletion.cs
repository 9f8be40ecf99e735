/*
 * Drives the XPath editor's completion and tracing: it inserts an intellisense pick at the current
 * path step, steps through recorded trace positions with the track bar, and reads result types
 * from the grids. AutoCompletePath finds where the current step starts through
 * GetLastPathPosition, which combines a separator regex with the bracket and "::" scanners. Those
 * scanners move the editor's SelectionStart to read text colour and skip DarkGray parts, so they
 * change the editor selection as a side effect. Trace entries in xpathTraces are object arrays
 * holding a flag, the step text, its start, its length and an optional alternate path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using XmlTester;

namespace FlexPath
{
    public partial class SlimFlex
    {
        
        /// <summary>
        /// With an empty box the pick becomes the whole expression. In trace mode it replaces the
        /// step the track bar points at and stores the new length back into that trace entry;
        /// otherwise it replaces from the start of the last step up to the caret. Either way the
        /// new text is coloured, selected and pushed onto the undo stack, and boxPos is left at the
        /// end of the selection.
        /// </summary>
        private void AutoCompletePath(string nodeName, bool isTrace)
        {
            int tbVal = trackBarTrace2.Value;
            richXPathEditorBox1.Tag = "x";
            string boxText = richXPathEditorBox1.Text;
            bool fromXpv = false;
            if (richXPathEditorBox1.Focused)
            {
                xmlEditor.xForm.SwitchFocusFocusFromXPathEditor();
                fromXpv = true;
            }
            
            if (xpEditor == null)
                return;

            if (nodeName == "")
                return;

            if (boxText != "")
            {
                
                nodeName = AdaptNodeName(nodeName, 1);

                
                int lastPos;
                int pathLength;
                if (isTrace)
                {
                    string str1;
                    GetTracePathPosition(out str1, out lastPos, out pathLength, tbVal);
                    string st1, st2;

                    // Splices the new name over the recorded span: for text "/root/item" with a
                    // trace at start 6, length 4 and the adapted name "node", st1 is "/root/", st2
                    // is empty and the result is "/root/node".
                    string s0 = richXPathEditorBox1.Text;
                    st1 = s0.Remove(lastPos);
                    if (lastPos < s0.Length - 1)   
                        st2 = s0.Substring(lastPos + pathLength);
                    else
                        st2 = "";
                    // Later calls read this length back through GetTracePathPosition, so the entry
                    // must reflect the inserted text.
                    SetTracePathLength(nodeName.Length, tbVal);
                    richXPathEditorBox1.Text = st1 + nodeName + st2;
                    // The whole box is recoloured through ColorXpath after the splice, before the
                    // new name is selected.
                    string rtf = xpEditor.ColorXpath(richXPathEditorBox1, variableTable, variablePathTable);
                    richXPathEditorBox1.Rtf = rtf;

                    SelectAndColorText(lastPos, nodeName.Length, true);
                }
                else
                {
                    // With the caret strictly inside the text, everything after it is ignored when
                    // finding the step, so only the step up to the caret is replaced and the rest
                    // stays. For "/a/bc/d" with the caret at 5, boxText is "/a/bc", the step
                    // starts at 3, and "bc" is selected and replaced, leaving "/d".
                    if (richXPathEditorBox1.SelectionStart < richXPathEditorBox1.TextLength && richXPathEditorBox1.SelectionStart > 0)
                    {
                        boxText = boxText.Remove(richXPathEditorBox1.SelectionStart);
                    }

                    // Pulls the start back over a preceding '@' so the pick overwrites it; see
                    // AdjustedPosForAttribute.
                    lastPos = AdjustedPosForAttribute(nodeName, boxText);
                    
                   
                    pathLength = boxText.Length - lastPos;
                    SelectAndColorText(lastPos, pathLength, true);
                    nodeName = ExtendedFunctionName(nodeName);
                    // Assigning SelectedText replaces the range chosen by SelectAndColorText.
                    richXPathEditorBox1.SelectedText = nodeName;
                    
                }
            }
            else
            {
                nodeName = ExtendedFunctionName(nodeName);
                richXPathEditorBox1.Text = nodeName;
                SelectAndColorText(0, nodeName.Length, true);
                richXPathEditorBox1.SelectionStart = nodeName.Length;
            }

            richXPathEditorBox1.Select();

            // Snapshots the edited text on cutStack unless this edit came from an undo.
            AddToXPathStack();
            

            richXPathEditorBox1.Tag = "";
            if (fromXpv)
                richXPathEditorBox1.Focus();
            boxPos = richXPathEditorBox1.SelectionStart + richXPathEditorBox1.SelectionLength;
        }


        private bool endsWithAttribute(string str)
        {
            if (str.EndsWith("@") || str.EndsWith("attribute::"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// forUndo is one-shot: an edit made while it is set is not pushed and the flag is cleared,
        /// so the next edit is recorded again.
        /// </summary>
        private void AddToXPathStack()
        {
            if (forUndo)
            {
                forUndo = false;
                return;
            }
            cutStack.Push(richXPathEditorBox1.Text);
        }


        private int AdjustedPosForAttribute(string nodeName, string strText)
        {
            int lastPos = GetLastPathPosition(strText);

            if (lastPos > 0)
            {
                
                if (strText[lastPos - 1] == '@')
                {
                    
                    if (strText[boxInsertPos - 1] == '@')
                    {
                        
                    }
                    else
                    {

                        lastPos = lastPos - 1;
                    }
                }
            }

            return lastPos;
        }
      
        
        /// <summary>
        /// Only column 1 adds a namespace prefix: for UnPrefixedNames and UnPrefixedAttributes the
        /// name becomes NamedPrefixValue + ":" + name, while PrefixedAttributes leaves it as is.
        /// Columns 3 and 4 turn an axis name into an axis step, so "child" becomes "child::". Any
        /// other column returns the name unchanged.
        /// </summary>
        private string AdaptNodeName(string nodeName, int col)
        {
            if (col == 1 && xpEditor.NameStatus == XPathEditor.NameReturnStatus.UnPrefixedNames)
                nodeName = xpEditor.NamedPrefixValue + ":" + nodeName;

            else if (col == 1 && xpEditor.NameStatus == XPathEditor.NameReturnStatus.PrefixedAttributes)
                return nodeName;

            else if (col == 1 && xpEditor.NameStatus == XPathEditor.NameReturnStatus.UnPrefixedAttributes)
                nodeName = xpEditor.NamedPrefixValue + ":" + nodeName;

            else if (col == 3 || col == 4)
                nodeName = nodeName + "::";

            return nodeName;
        }


        /// <summary>
        /// Focus moves to the location box while the range is set and comes back afterwards if the
        /// editor had it. doColor true paints the range DarkCyan; false only resets its background.
        /// Errors are swallowed.
        /// </summary>
        private void SelectAndColorText(int lastPos, int pathLength, bool doColor)
        {
            try
            {
                bool fromXpv = false;
                if (richXPathEditorBox1.Focused)
                {
                    richXPathLocationBox5.Focus();
                    fromXpv = true;
                }
                richXPathEditorBox1.SelectionStart = lastPos;
                richXPathEditorBox1.SelectionLength = pathLength;
                if (doColor)
                    richXPathEditorBox1.SelectionColor = Color.DarkCyan;
                else
                    richXPathEditorBox1.SelectionBackColor = SystemColors.Window;
                if (fromXpv)
                    richXPathEditorBox1.Focus();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Returns the largest position just after any of '/', ',', '[', '|', space, '$' or '@',
        /// after the last "::" not drawn in DarkGray, or after the last open bracket accepted by
        /// getAutoLastNonRedBracket.
        /// </summary>
        private int GetReplaceBlockPosition(string strText)
        {
            int sp1 = 0;
            int sp1p = 0;
            int sp1p1 = 0;
            int sp1p2 = 0;
            int sp1p3 = 0;
            int spoff = 0;
            sp1 = xpEditor.GetLastCharPos(strText, '/') + 1;
            int sp2 = xpEditor.GetLastCharPos(strText, ',') + 1;
            sp1p = xpEditor.GetLastCharPos(strText, '[') + 1;
            sp1p1 = xpEditor.GetLastCharPos(strText, '|') + 1;
            sp1p2 = xpEditor.GetLastCharPos(strText, ' ') + 1;
            int sp1p4 = xpEditor.GetLastCharPos(strText, '$') + 1;
            int sp1p5 = xpEditor.GetLastCharPos(strText, '@') + 1; ;
            spoff = getAutoLastNonRedBracket(strText);
            sp1p3 = getLastNonRedColons(strText);
            if (sp1p3 > sp1)
                sp1 = sp1p3;
            if (sp1p > sp1)
                sp1 = sp1p;
            if (sp1p1 > sp1)
                sp1 = sp1p1;
            if (sp1p2 > sp1)
                sp1 = sp1p2;
            if (spoff > sp1)
                sp1 = spoff;
            if (sp2 > sp1)
                sp1 = sp2;
            if (sp1p4 > sp1)
                sp1 = sp1p4;
            if (sp1p5 > sp1)
                sp1 = sp1p5;

            return sp1;
        }

        private int GetLastPathPosition(string strText)
        {
            return GetLastPathPosition(strText, false);
        }

        private int GetLastPathPosition(string strText, bool forAxes)
        {
            // RightToLeft makes Match return the last separator among '/', ',', '[', '|',
            // whitespace, '$', '=' and '+', and m.Index + 1 is the first character after it.
            // Trailing whitespace is trimmed first so a trailing space does not count as the
            // separator.
            Regex r = new Regex(@"\/|\,|\[|\||\s|\$|\=|\+", RegexOptions.RightToLeft);
            strText = strText.TrimEnd();
            Match m = r.Match(strText);
            int lastPos = -1;
            int lastPos0 = -1;
            int lastPos1 = -1;
            int lastPos2 = -1;

            if (m.Success)
            {
                lastPos = m.Index + 1;
            }

            // With forAxes set, '@' and "::" are ignored, so only separators and open brackets can
            // start the step.
            if (!forAxes)
                lastPos2 = xpEditor.GetLastCharPos(strText, '@') + 1;
            else
                lastPos2 = -1;

            lastPos1 = getAutoLastNonRedBracket(strText);

            if (!forAxes)
                lastPos0 = getLastNonRedColons(strText);

            // The latest of all candidate positions wins: for "count($v + item" the space at 10
            // gives 11, beating the '(' at 5, which can give at most 6.
            if (lastPos0 > lastPos)
                lastPos = lastPos0;

            if (lastPos1 > lastPos)
                lastPos = lastPos1;

            if (lastPos2 > lastPos)
                lastPos = lastPos2;

            return lastPos;
        }


        /// <summary>
        /// Despite its name, returns the open-bracket position of the whole editor text through
        /// getLastNonRedBracket.
        /// </summary>
        private int getLastNonRedColons()
        {
            return getLastNonRedBracket(richXPathEditorBox1.Text);
        }


        /// <summary>
        /// Searches backwards for "::" and checks the editor colour at its first character, so val
        /// must line up with the editor's text. A DarkGray occurrence is cut off along with
        /// everything after it and the search repeats; the first other one returns the index just
        /// past it, and -1 means none. For "a::b" not greyed the result is 3.
        /// </summary>
        private int getLastNonRedColons(string val)
        {
            int lastPos = -1;
            int movePos = 0;
            string s = val;
            while (true)
            {
                // movePos is 0 on the first pass, so the whole string is searched before any cut.
                s = s.Substring(0, s.Length - movePos);
                lastPos = s.LastIndexOf("::");

                if (lastPos < 0) break;

                richXPathEditorBox1.SelectionStart = lastPos;
                if (richXPathEditorBox1.SelectionColor.ToArgb() == System.Drawing.Color.DarkGray.ToArgb())
                    movePos = s.Length - lastPos;
                else
                {
                    lastPos = lastPos + 2;
                    break; //lastpos = the end of '::'
                }
            }

            return lastPos;
        }

        /// <summary>
        /// Returns the index just after the last open bracket that is neither DarkGray nor directly
        /// followed by ')', or -1. Unlike getLastNonRedBracket, a '(' at the very end counts,
        /// because IsClosedAutoFunction is false there while IsClosedFunction is true; so for
        /// "concat(" not greyed this returns 7, while getLastNonRedBracket skips that bracket.
        /// </summary>
        private int getAutoLastNonRedBracket(string richText)
        {
            int lastPos = -1;
            int movePos = 0;

            while (true)
            {

                richText = richText.Substring(0, richText.Length - movePos);

                lastPos = xpEditor.GetLastCharPos(richText, '(');

                if (lastPos < 0) //cannot find an open bracket
                    break;

                richXPathEditorBox1.SelectionStart = lastPos;

                if (richXPathEditorBox1.SelectionColor.ToArgb() == System.Drawing.Color.DarkGray.ToArgb()
                    || IsClosedAutoFunction(richText, lastPos))

                {
                    // Truncates at the rejected bracket so the next search finds an earlier one.
                    movePos = richText.Length - lastPos;
                    lastPos = -1;
                }
                else
                {

                    lastPos = lastPos + 1;
                    break; //lastpos = open char for bracket
                }
            }
            return lastPos;
        }
        private int getLastNonRedBracket(string richText)
        {
            int lastPos = -1;
            int movePos = 0;

            while (true)
            {

                richText = richText.Substring(0, richText.Length - movePos);

                lastPos = xpEditor.GetLastCharPos(richText, '(');

                if (lastPos < 0) //cannot find an open bracket
                    break;

                richXPathEditorBox1.SelectionStart = lastPos;

                if (richXPathEditorBox1.SelectionColor.ToArgb() == System.Drawing.Color.DarkGray.ToArgb() 
                    || IsClosedFunction(richText, lastPos))
                    
                {
                    movePos = richText.Length - lastPos;
                    lastPos = -1;
                }
                else
                {

                    lastPos = lastPos + 1;
                    break; //lastpos = open char for bracket
                }
            }
            return lastPos;
        }

        private bool IsClosedAutoFunction(string text, int pos)
        {
            bool isClosedFunction = false;
            try
            {
                // A '(' at the last index makes text[pos + 1] throw, and here that counts as open.
                if (text[pos + 1] == ')')
                {
                    isClosedFunction = true;
                }
            }
            catch
            {

                isClosedFunction = false;
            }
            return isClosedFunction;
        }


        private bool IsClosedFunction(string text, int pos)
        {
            bool isClosedFunction = false;
            try
            {
                // Here the same end-of-text case counts as closed, so a trailing '(' is skipped.
                if (text[pos + 1] == ')')
                {
                    isClosedFunction = true;
                }
            }
            catch
            {
               
                isClosedFunction = true;
            }
            return isClosedFunction;
        }

       
        /// <summary>
        /// Chooses the value column and result type by which table or view the grid is bound to,
        /// compared by reference. Errors use column 1; the expression table or variables view uses
        /// column 7 with text from column 4; results use column 4 with text from column 1 and a
        /// type read from the row; regex results use column 2. Other sources give -1,
        /// ResultTypeNull and "", and any exception returns "" with the out values set so far.
        /// </summary>
        private string GetSelectedRowDetails(DataGridView dgv, out int columnIndex, out ResultType typeOfResult)
        {
            return GetSelectedRowDetails(dgv, -1, out columnIndex, out typeOfResult);
        }


        private string GetSelectedRowDetails(DataGridView dgv, int rowIndex, out int columnIndex, out ResultType typeOfResult)
        {
            string s = "";
            columnIndex = -1;
            typeOfResult = ResultType.ResultTypeNull;
            try
            {
                if (dgv.DataSource == xpHandler.XmlErrorTable)
                {
                    columnIndex = 1;
                    typeOfResult = ResultType.ResultTypeXmlError;
                }
                else if (dgv.DataSource == xpHandler.ExpressionTable || dgv.DataSource == xpHandler.VariablesDataView)
                {
                    columnIndex = 7;
                    s = GetSelectedCellRow(dgv,4).ToString();
                    typeOfResult = ResultType.ResultTypeXpExpressionValue;

                }
                else if (dgv.DataSource == xpHandler.ResultTable)
                {
                    columnIndex = 4;
                    typeOfResult = GetSelectedRowType(dgv);
                    s = GetSelectedCellRow(dgv, 1).ToString();
                    
                }
                else if (dgv.DataSource == xpHandler.RegexResultTable)
                {
                    typeOfResult = ResultType.ResultTypeRegularExpression;
                    columnIndex = 2;
                }

                return s;
            }
            catch
            {
                return "";
            }
        }

        private ResultType GetSelectedRowType(DataGridView dgv)
        {
            return GetSelectedRowType(dgv, -1);
        }


        private ResultType GetSelectedRowType(DataGridView dgv, int rowIndex)
        {
            ResultType rType = ResultType.ResultTypeNull;
            string inString;
            // A negative row index means the selected row, or the first row when nothing is
            // selected.
            if (rowIndex < 0)
                inString = GetSelectedCellRow(dgv, 2).ToString();
            else
                inString = GetSpecificCellRow(dgv, 2, rowIndex).ToString();

            rType = GetXpResultTypeFromString(inString);
            return rType;
        }

        /// <summary>
        /// Maps the type word extracted by GetStringTypeFromResult to ResultType; both "Error" and
        /// "Warning" map to ResultTypeSchemaError, and any other word gives ResultTypeNull.
        /// </summary>
        private static ResultType GetXpResultTypeFromString(string inString)
        {
            string outString = GetStringTypeFromResult(inString);
            ResultType rType = ResultType.ResultTypeNull;
            switch (outString)
            {
                case "Attribute":
                    rType = ResultType.ResultTypeAttribute;
                    break;
                case "Comment":
                    rType = ResultType.ResultTypeComment;
                    break;
                case "Text":
                    rType = ResultType.ResultTypeTextNode;
                    break;
                case "MixedText":
                    rType = ResultType.ResultTypeMixedTextNode;
                    break;
                case "Element":
                    rType = ResultType.ResultTypeElement;
                    break;
                case "ProcessingInstruction":
                    rType = ResultType.ResultTypeProcessingInstruction;
                    break;
                case "Incomplete":
                    rType = ResultType.ResultTypeIncomplete;
                    break;
                case "Error":
                    rType = ResultType.ResultTypeSchemaError;
                    break;
                case "Warning":
                    rType = ResultType.ResultTypeSchemaError;
                    break;
            }
            return rType;
        }

        /// <summary>
        /// False when fnList is null; otherwise a membership test on the exact string.
        /// </summary>
        public bool IsStringFunction(string fnTest)
        {
            bool isFunctionString = false;
            if (fnList != null)
            {
                if (fnList.Contains(fnTest))
                    isFunctionString = true;
            }
            return isFunctionString;
            
        }

        private object GetSpecificCellRow(DataGridView dgv, int columnIndex, int rowIndex)
        {
            object oReturn = null;
            DataTable dt = (DataTable)dgv.DataSource;
            try
            {
                oReturn = dt.Rows[rowIndex].ItemArray[columnIndex];
            }
            catch
            {
            }
            return oReturn;
        }

        /// <summary>
        /// Uses the row of the first selected cell; with no selection it falls back to the first
        /// row, which yields null if the grid has no rows or the column is missing.
        /// </summary>
        private object GetSelectedCellRow(DataGridView dgv, int columnIndex)
        {
            if (dgv.SelectedCells.Count != 0)
                return (object)dgv.Rows[dgv.SelectedCells[0].RowIndex].Cells[columnIndex].Value;
            else
                return GetFirstCellRow(dgv, columnIndex);

        }

       

        private object GetFirstCellRow(DataGridView dgv, int columnIndex)
        {
            try
            {
                return (object)dgv.Rows[dgv.Rows[0].Cells[0].RowIndex].Cells[columnIndex].Value;
            }
            catch
            {
                return null;
            }
        }


        private bool isIntelliFunction
        {
            get
            {
                return xForm.ActiveIntelliMode == XmlTester.XmlForm.IntelliMode.Functions;
            }
        }



        /// <summary>
        /// Acts only in Functions mode and picks the help routine by XPath version, with version1
        /// using ShowFunctionHelp.
        /// </summary>
        public void DoFunctionHelpB(int rowIndex)
        {

            if (isIntelliFunction)
            {
                string functionName = listIntelliView1.Items[rowIndex].Text;

                if (XPathSetting != XPathType.version1)
                {
                    ShowFunctionHelp2(functionName);
                }
                else
                {
                    ShowFunctionHelp(functionName);
                }
            }
        }

        private void ShowFunctionHelp2(string functionName)
        {
        }
        
        private void ShowFunctionHelp(string funName)
        {
        }



        /// <summary>
        /// Inserts the first selected item and then re-evaluates the expression with
        /// DoExpression(false).
        /// </summary>
        public void IntellisenseList_Click(bool isTrace)
        {
            if (listIntelliView1.SelectedItems.Count < 1)
                return;
            string nodeName = listIntelliView1.SelectedItems[0].Text;

            AutoCompletePath(nodeName, isTrace);

            DoExpression(false);
        }

        /// <summary>
        /// Clears every background, highlights the trace step for tbValue in yellow, then evaluates
        /// that step and syncs the tree. The guard checks the track bar's own value, not tbValue.
        /// Tree drawing is suspended during evaluation, and EndUpdate is also called in the catch
        /// so a failure does not leave drawing suspended; outer failures are reported in a message
        /// box.
        /// </summary>
        public void TraceXpathLocation(int tbValue)
        {
            
            try
            {
                if (trackBarTrace2.Value >= xpathTraces.Count)
                    return;

                richXPathEditorBox1.Tag = "x";
                richXPathEditorBox1.HideSelection = true;
                int startPos;
                int tracePathLength;
                string pathString;
                string altPathString;


                GetTracePathPosition(out pathString, out startPos, out tracePathLength, out altPathString, tbValue);
                // The alternate path is used as a prefix of the step text.
                altPathString = altPathString + pathString;
                richXPathEditorBox1.SelectionStart = 0;
                richXPathEditorBox1.SelectionLength = richXPathEditorBox1.Text.Length;
                richXPathEditorBox1.SelectionBackColor = SystemColors.Window;
                richXPathEditorBox1.SelectionStart = startPos;
                richXPathEditorBox1.SelectionLength = tracePathLength;
                richXPathEditorBox1.SelectionBackColor = Color.Yellow;
                // Collapsing the selection keeps the yellow background while leaving the caret at
                // startPos.
                richXPathEditorBox1.SelectionLength = 0;
                richXPathEditorBox1.Tag = "";

                treeView1.BeginUpdate();
                try
                {

                    InsertPaths(startPos, ref pathString, ref altPathString, tbValue);

                    pathString = xpEditor.InsertVariables(pathString);
                    altPathString = xpEditor.InsertVariables(altPathString);
                    EvalSelectedStep(pathString, altPathString);
                    FillDebugNodeList(pathString);
                    treeInstance.SetContextNode(xpEditor.ContextElementIndex, treeView1.Nodes[0]);
                    treeView1.EndUpdate();
                    SelectTopResultNode();
                    xForm.SetXPathCountLabel(xpEditor.ResultCount.ToString());

                }
                catch
                {
                    treeView1.EndUpdate();
                }
               
            }
            catch (Exception e9)
            {
                MessageBox.Show("Error: " + e9.Message);
            }


        }



        /// <summary>
        /// Turns the step text into something that can be evaluated. Moving the track bar
        /// backwards, or the first call while cacheTrackBarPos is negative, collapses the tree. A
        /// bare axis gets a node test: child:: and self:: get node(), other axes get *. Steps
        /// ending in a node test are left as they are, and bracketed or function steps get the text
        /// of later trace entries spliced in at their offsets from startPos.
        /// </summary>
        private void InsertPaths(int startPos, ref string evalXpath, ref string altXpath, int trackBar2Value)
        {
            if (trackBar2Value < cacheTrackBarPos || cacheTrackBarPos < 0) 
                    treeView1.CollapseAll();
            
            
            cacheTrackBarPos = trackBar2Value;
          
            int lenDiff = 0;
            if (evalXpath.EndsWith("child::") || evalXpath.EndsWith("self::") )
                evalXpath = evalXpath + "node()";
           
            
            else if (evalXpath.EndsWith("::"))
                evalXpath = evalXpath + "*";
            else if (evalXpath.EndsWith("text()") || evalXpath.EndsWith("node()")
                || evalXpath.EndsWith("processing-instruction()")
                || evalXpath.EndsWith("comment()")
                || evalXpath.EndsWith("document-node()"))
            {
                return;
            }
            else if (trackBar2Value > 0 && evalXpath.EndsWith(")") 
                || evalXpath[0] == '(' && evalXpath[evalXpath.Length -1] == ']'
                || evalXpath[0] == '(' && evalXpath[evalXpath.Length - 1] == ')')
            {
                int thePos = startPos;
                object[] traceList;
                for (int i = trackBar2Value + 1; i < xpathTraces.Count; i++)
                {
                    traceList = (object[])xpathTraces[i];
                    // Positions are relative to startPos and shifted by lenDiff, the net growth
                    // from earlier splices. With startPos 10, a later entry at 15 gives relPos 5;
                    // replacing 3 characters there with "abcd" adds 1 to lenDiff, so the next
                    // entry lands one character further on.
                    int relPos = Convert.ToInt32(traceList[2].ToString()) - thePos;
                    relPos = relPos + lenDiff;
                    if (relPos > 0 && relPos < evalXpath.Length)
                    {
                        int selLen = Convert.ToInt32(traceList[3].ToString());
                        string newStr = traceList[1].ToString();
                        bool okForInsert = true;
                        // No splice where a new step starts: after '/' or '[', or after "/@", "[@"
                        // or "::". At relPos 1 this check is skipped and the splice always
                        // happens.
                        if (relPos > 1)
                        {
                            if (evalXpath[relPos - 1] == '/' || evalXpath[relPos - 1] == '['
                                || evalXpath.Substring(relPos - 2, 2) == "/@"
                                || evalXpath.Substring(relPos - 2, 2) == "[@"
                                || evalXpath.Substring(relPos - 2, 2) == "::")
                            {
                                okForInsert = false;
                            }
                            else
                            {
                                okForInsert = true;

                            }
                        }
                        if (okForInsert)
                        {
                            try
                            {
                                
                                lenDiff = lenDiff + newStr.Length - selLen;
                                // A lone '@' before the span is absorbed into it, so the
                                // replacement overwrites the '@' as well.
                                if (evalXpath[relPos - 1] == '@')
                                {
                                    relPos = relPos - 1;
                                    lenDiff = lenDiff - 1;
                                    selLen = selLen + 1;
                                }
                                evalXpath = evalXpath.Remove(relPos, selLen);
                                evalXpath = evalXpath.Insert(relPos, newStr);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        

        public void GetTracePathPosition(out string pathString, out int startPos, out int pathLength, int trackBar2Value)
        {
            string altPathString;
            GetTracePathPosition (out pathString, out startPos, out pathLength, out altPathString, trackBar2Value);
        }

        /// <summary>
        /// Reads entry trackBar2Value of xpathTraces: text at index 1, start at 2, length at 3 and
        /// an optional alternate path at 4. On any failure, such as an index out of range, the
        /// outputs stay empty or zero.
        /// </summary>
        private void GetTracePathPosition(out string pathString, out int startPos, out int pathLength, out string altPathString, int trackBar2Value)
        {
            startPos = 0;
            pathString = "";
            pathLength = 0;
            altPathString = "";
            
            try
            {
                
                object[] traceList = (object[])xpathTraces[trackBar2Value];
                pathString = traceList[1].ToString();
                startPos = Convert.ToInt32(traceList[2].ToString());
                pathLength = Convert.ToInt32(traceList[3].ToString());
                if (traceList.Length > 4)
                    altPathString =  traceList[4].ToString();
                else
                    altPathString =  "";

            }
            catch
            {

            }
        }

        public void ColorXPathLocationBox()
        {
            richXPathLocationBox5.Rtf = xpEditor.ColorXpath(richXPathLocationBox5, variableTable, variablePathTable);
        }

        /// <summary>
        /// True when element 0 of the entry is -1.
        /// </summary>
        private bool IsTraceBracketsEnclosed(int tbVal)
        {
            object[] traceList = (object[])xpathTraces[tbVal];
            int visited = Convert.ToInt32(traceList[0].ToString());
            if (visited == -1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Overwrites the stored length; a bad index is ignored.
        /// </summary>
        private void SetTracePathLength(int pathLength, int tbVal)
        {
            try
            {

                object[] traceList = (object[])xpathTraces[tbVal];
                traceList[3] = pathLength;
            }
            catch
            {
            }
        }

        private bool ResultElementSelected()
        {
            if (SelectedResultType() == "Element")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Empty when nothing is selected; otherwise the type word from column 2 of the row of the
        /// first selected cell.
        /// </summary>
        private string SelectedResultType()
        {
            if (dgvResults2.SelectedCells.Count == 0)
                return "";
            else
            {
                string s = "";
                s = dgvResults2.Rows[dgvResults2.SelectedCells[0].RowIndex].Cells[2].Value.ToString();
                s = GetStringTypeFromResult(s);
                return s;
            }
        }

        /// <summary>
        /// Takes the text between the first and second colons, trimmed: "Node: Element: a" becomes
        /// "Element". With no colon, IndexOf gives -1 and the whole string is kept; with one colon,
        /// everything after it is kept.
        /// </summary>
        private static string GetStringTypeFromResult(string elType)
        {
            elType = elType.Substring(elType.IndexOf(':') + 1);
            int i = elType.IndexOf(':');
            if (i > -1)
                elType = elType.Remove(i);
            return elType.Trim();

        }


        

        /// <summary>
        /// Maps the attribute row's columns 0 and 1, offsets within the selected line, to editor
        /// positions by adding selectedTextStartOfLinePos + 1: with line start 100 and cells 5 and
        /// 12 the span is 106 to 113. When an XML declaration is selected, rows after the first
        /// move back by row 0's end plus 3, so a row 0 ending at 20 shifts that span to 83 to 90.
        /// Inside the prolog, PrologPosOffset is subtracted instead.
        /// </summary>
        private void SelectedFromGrid(bool isElement, int rowIndex, bool includePredicates)
        {
            if (rowIndex < 0) return;
            int startPos = selectedTextStartOfLinePos + Convert.ToInt32(dgvAttributes4.Rows[rowIndex].Cells[0].Value) + 1;
            int endPos = selectedTextStartOfLinePos + Convert.ToInt32(dgvAttributes4.Rows[rowIndex].Cells[1].Value) + 1;
            if (xmlDeclarationSelected && rowIndex != 0)
            {
                
                int offset = Convert.ToInt32(dgvAttributes4.Rows[0].Cells[1].Value) + 3;
                startPos = startPos - offset;
                endPos = endPos - offset;
            }
            else
                if (attributes.IsInProlog)
                {
                    startPos = startPos - attributes.PrologPosOffset;
                    endPos = endPos - attributes.PrologPosOffset;
                }

            treeInstance.SelectedAttributeProperties = (AttributeProperties.XmlAttItem)dgvAttributes4.Rows[rowIndex].Cells[6].Value;

            // The editor, its highlight and the tree selection change only when the grid itself
            // has focus, and Tag "x" keeps XmlEditor_Enter and the attribute handler from reacting
            // meanwhile.
            if (dgvAttributes4.Focused)
            {
                
                richXmlEditorBox3.Tag = "x";
                ClearYellowHighlighting();
                if (treeInstance.CurrentExpandedNodeisDtdExternal)
                {
                    startPos = treeInstance.CurrentDtdExternalInsertPos;
                    // For an external DTD reference the span starts at its insert position and
                    // covers the reference plus two characters.
                    endPos = startPos + treeInstance.CurrentDtdExternalRef.Length + 2;
                }

                DoScroll(startPos, endPos);
                
                if (isElement)
                {
                    richXmlEditorBox3.Select(startPos, endPos - startPos);

                    HighlightWithYellow();

                   
                    // External entities select the tree node found by the row's relative path
                    // under the expanded DTD node or the current element; other rows select the
                    // current element node.
                    if (treeInstance.SelectedAttributeProperties.IsExternalDtdEntity || treeInstance.CurrentExpandedNodeisDtdExternal)
                    {
                        try
                        {
                            string relPath = (string)dgvAttributes4.Rows[rowIndex].Cells[2].Value;
                            TreeNode selectedNode;
                            if (treeInstance.CurrentExpandedNodeisDtdExternal)
                                selectedNode = treeInstance.CurrentExpandedDtdNode;
                            else
                                selectedNode = treeInstance.CurrentElementNode;
                            if (selectedNode != null)
                            {
                                TreeNode tn1 = treeInstance.GetTreeNodeFromRelPath(selectedNode, relPath);
                                if (tn1 != null)
                                    treeView1.SelectedNode = tn1;
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                        treeView1.SelectedNode = treeInstance.CurrentElementNode;
                    

                }
                richXmlEditorBox3.Tag = "";
            }
            string elemPath = treeInstance.ElementPath;
            if (!includePredicates)
            {
                // Removes numeric and empty predicates, so "/a[1]/b[2]" becomes "/a/b".
                if (elemPath != "")
                    elemPath = System.Text.RegularExpressions.Regex.Replace(elemPath, @"\[[0-9]*]", "");

            }
            if (isElement)
            {
                if (!chkDebug.Checked)
                {
                    // The location box is left alone while debugging is checked.
                    richXPathLocationBox5.Text = elemPath + treeInstance.PredicateText;
                }
            }
            else
            {
                string s = elemPath;
                // A root path "/" is dropped so the attribute text stands alone.
                if (s == "/") s = "";
                richXPathEditorBox1.Text = s + treeInstance.AttributeText;
            }
            if (xpEditor != null)
                if (isElement)
                {
                    richXPathLocationBox5.Rtf = xpEditor.ColorXpath(richXPathLocationBox5, variableTable, variablePathTable);
                }

            // Rewrites the status text from "Col" onward with the 1-based start of the selected
            // attribute, using attribute 0 when no row is selected; a StartPosition of 7 shows
            // "Col 8".
            int pos = statusBox2.Text.IndexOf("Col");
            if (pos > -1)
            {
                string s = statusBox2.Text.Remove(pos);
                int attIndex = 0;
                if (dgvAttributes4.SelectedRows.Count > 0)
                    attIndex = dgvAttributes4.SelectedRows[0].Index;
                statusBox2.Text = s + "Col " + (attributes[attIndex].StartPosition + 1).ToString();
            }
        }
        
        
    }
}
