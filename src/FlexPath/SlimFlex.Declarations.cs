/*
 * Declares part of the SlimFlex view class and a bracket-matching helper for XPath text. SlimFlex
 * holds enums for result kinds and XPath versions, static flags shared by every instance, and
 * helpers that build the sorted function-name list used when placing closing parentheses, append a
 * chosen folder to a path text box, manage variable groups, wrap editor text in XPath comment
 * markers, and send window messages to pause redraw or turn on double buffering. The group methods
 * read or change xpHandler's expression table and group list, then rebuild xForm's group menu and
 * selection. NestingController scans an XPath string once and records each '(' or '[' with its
 * matching closer, so callers can look up partners or find openers left unclosed.
 */
#pragma warning disable 0168
#pragma warning disable 0219
namespace FlexPath
{
    #region using statements...
    using XmlTester;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Data;
    using System.Net.Mail;
    using System.Resources;
    using System.Security.Cryptography.X509Certificates;
    using System.Net.Security;
    using System.Management;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
	using System.Xml;
	using System.Xml.XPath;
	using System.Xml.Xsl;
	using System.Xml.Schema;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    #endregion

    //***************************************************************************************************************//
	//***************************************************************************************************************//
    //                                                                                                               //          
    // SlimFlex :                                                                                                    //
    //           A lightweight Object representing the editor's "pane" or GUI side,                                  //
    //           in the so-called Model-View-Controller or MVC architecture.                                         // 
    //           SlimFlex encapsulates the XmlTesterForm.                                                            //
    //                                                                                                               //         
    //---------------------------------------------------------------------------------------------------------------//   
    #region SlimFlex code
    public partial class SlimFlex
    {

        //------------------------------------------------------------//
        public enum ResultType
        {
            //------------------------------------------//
            ResultTypeAttribute = 0,
            ResultTypeTextNode = 1,
            ResultTypeMixedTextNode = 2,
            ResultTypeComment = 3,
            ResultTypeRegularExpression = 4,
            ResultTypeXpExpressionValue = 5,
            ResultTypeNull = 6,
            ResultTypeElement = 7,
            ResultTypeProcessingInstruction = 8,
            ResultTypeIncomplete = 9,
            ResultTypeSchemaError = 10,
            ResultTypeXmlError = 11,
            ResultTypeXsltError = 12
        }

        //-------------------------------------------------------------//
        public enum XPathType
        {
            //----------------------------------------//
            version1 = 0,
            version2b = 1,
            version2a = 2,
            version3 = 3
        }

        /// <summary>
        /// Static, so this value is shared by every SlimFlex instance rather than held per pane.
        /// </summary>
        private static bool isSchemaValidated = false;
        private static bool isParsedInstanceTypeAware = false;
        /// <summary>
        /// Public and static; starts at -1 until some caller assigns a mode.
        /// </summary>
        public static int paneMode = -1;
        /// <summary>
        /// One list shared across all SlimFlex instances, created once with the type.
        /// </summary>
        private static List<SlimFlex> flexList = new List<SlimFlex>();

		//-----------------------------------------------------------------------------//
		// private void populateFunction2array()                                       //
		// Objective: function list used to finesse closing paren placement            //
		//                                                                             //
		//-----------------------------------------------------------------------------//		
        private void populateFunction2array()
        {
            // Only the non-1.0 branch fills this array.
            Object[] temp;
			
            // XPath 1.0 builds its list from objFunction; every other XPathType setting uses the
            // fixed list in the else branch.
            if (XPathSetting == XPathType.version1)
            {
                // ArrayList(ICollection) copies the elements, so the removal and additions below
                // change fnList only and leave objFunction as it was.
                fnList = new ArrayList(objFunction);
                // Drops the final element of the copied list before the node-test names are
                // appended.
                fnList.RemoveAt(fnList.Count - 1);
                // processing-instruction( is stored with only its opening parenthesis, while the
                // other three carry a complete ().
                fnList.AddRange(new object[] { "node()", "text()", "processing-instruction(", "comment()" }); // some are missing from formal list, so add them in...
                // Sorting places the four appended names among the objFunction entries instead of
                // leaving them at the end.
                fnList.Sort();
            }
            else
            {
                // Written already in alphabetical order ignoring case (QName sits between
                // processing-instruction( and remove) and, unlike the 1.0 branch, is not sorted
                // afterwards.
                temp = new object[] {    "abs", 
                                        "adjust-dateTime-to-timezone",
                                        "adjust-date-to-timezone",
                                        "adjust-time-to-timezone",
                                        "avg",
                                        "base-uri",
                                        "boolean",
                                        "ceiling",
                                        "codepoint-equal", 
                                        "codepoints-to-string", 
                                        "collection", 
                                        "comment()", 
                                        "compare", 
                                        "concat", 
                                        "contains", 
                                        "count", 
                                        "current-date", 
                                        "current-dateTime", 
                                        "current-time",
                                        "data", 
                                        "dateTime", 
                                        "day-from-date", 
                                        "day-from-dateTime", 
                                        "days-from-duration", 
                                        "deep-equal", 
                                        "default-collation", 
                                        "distinct-values", 
                                        "doc", 
                                        "doc-available", 
                                        "document-uri", 
                                        "empty", 
                                        "encode-for-uri", 
                                        "ends-with", 
                                        "error", 
                                        "escape-html-uri",
                                        "exactly-one",
                                        "exists",
                                        "false",
                                        "floor",
                                        "hours-from-dateTime",
                                        "hours-from-duration",
                                        "hours-from-time",
                                        "id",
                                        "idref",
                                        "implicit-timezone",
                                        "index-of",
                                        "in-scope-prefixes",
                                        "insert-before",
                                        "iri-to-uri",
                                        "lang",
                                        "last",
                                        "local-name",
                                        "local-name-from-QName",
                                        "lower-case",
                                        "matches",
                                        "max",
                                        "min",
                                        "minutes-from-dateTime",
                                        "minutes-from-duration",
                                        "minutes-from-time",
                                        "month-from-date",
                                        "month-from-dateTime",
                                        "months-from-duration",
                                        "name",
                                        "namespace-uri",
                                        "namespace-uri-for-prefix",
                                        "namespace-uri-from-QName",
                                        "nilled",
                                        "node()",
                                        "node-name",
                                        "normalize-space",
                                        "normalize-unicode",
                                        "not",
                                        "number",
                                        "one-or-more",
                                        "position",
                                        "prefix-from-QName",
                                        "processing-instruction(",
                                        "QName",
                                        "remove",
                                        "replace",
                                        "resolve-QName",
                                        "resolve-uri",
                                        "reverse",
                                        "root",
                                        "round",
                                        "round-half-to-even",
                                        "seconds-from-dateTime",
                                        "seconds-from-duration",
                                        "seconds-from-time", 
                                        "starts-with", 
                                        "static-base-uri", 
                                        "string", 
                                        "string-join", 
                                        "string-length", 
                                        "string-to-codepoints", 
                                        "subsequence", 
                                        "substring", 
                                        "substring-after", 
                                        "substring-before", 
                                        "sum", 
                                        "text()", 
                                        "timezone-from-date", 
                                        "timezone-from-dateTime", 
                                        "timezone-from-time",
                                        "tokenize",
                                        "trace",
                                        "translate",
                                        "true",
                                        "unordered",
                                        "upper-case",
                                        "year-from-date",
                                        "year-from-dateTime",
                                        "years-from-duration",
                                        "zero-or-one"
                                    };
                // fnList is replaced on every call, so calling again after XPathSetting changes
                // rebuilds it for the new version.
                fnList = new ArrayList(temp);
            }
        }//populateFunction2array
        
        /// <summary>
        /// Lets the user pick a folder and appends it to the box; Cancel or closing the dialog
        /// appends nothing.
        /// </summary>
        private void AppendPath(TextBox tb)
        {
            FolderBrowserDialog fl = new FolderBrowserDialog();
            fl.Description = "Select Folder to add to path";
            // No new-folder button, so only folders that already exist can be chosen.
            fl.ShowNewFolderButton = false;
            DialogResult dlgrslt = fl.ShowDialog();
            if (dlgrslt == DialogResult.OK)
            {
                string buf = tb.Text;
                string ap = fl.SelectedPath;
                // An empty box takes the path as it is, with no leading line break.
                if (buf == "")
                {
                    //do Nothing
                }
                else
                {
                    // A box not ending in ';' or '; ' gets the path on a new line: 'C:\a' then
                    // 'C:\b' gives 'C:\a' CRLF 'C:\b', while 'C:\a;' gives 'C:\a;C:\b'.
                    if (!(buf.EndsWith(";") || buf.EndsWith("; ")))
                    {
                        ap = "\r\n" + ap;
                    }
                }

                // AppendText adds at the end of the existing text whatever the caret position.
                tb.AppendText(ap);
            }

        }


        //******************************************************************//
        //                                                                  //
        //   Xml Schema Section                                             //
        //                                                                  //
        //******************************************************************//
        
        //--------------------------------------------//
        private bool IsXmlSchemaShown()
        {
            // Always reports the schema view as not shown.
            return false;

        }
        //--------------------------------------------//

        public void EmptyRecycleBin()
        {
            // Acts only when the selected group text is exactly 'Recycle Bin'; from any other
            // group nothing happens and no prompt appears.
            if (xForm.SelectedGroupText == "Recycle Bin")
            {
                //---------------------------------//
                try
                {
                    // Any exception from the prompt onward is caught and dropped, so a failure
                    // leaves the table in whatever state it had reached, with no message to the
                    // user.
                    DialogResult answer = MessageBox.Show("Empty Recycle Bin. Are You Sure?", "Empty Recycle Bin",
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                    if (answer == DialogResult.OK)
                    {
                        // Works on the handler's table itself, so the deleted rows disappear for
                        // every user of ExpressionTable.
                        DataTable dt = xpHandler.ExpressionTable;
                        // Commits pending edits before selecting, so the second AcceptChanges
                        // below commits just this purge on top of a settled table.
                        dt.AcceptChanges();
                        // Filter keeps rows whose isvariable column holds the string 'true' and
                        // whose group column is 'Recycle Bin'.
                        DataRow[] drs = dt.Select("isvariable = 'true' and group = 'Recycle Bin'");
                        for (int i = 0; i < drs.Length; i++)
                        {
                            DataRow dr = drs[i];
                            // Select returned an array, so marking rows deleted while looping does
                            // not shift the remaining entries.
                            dr.Delete();

                        }
                        // Committing turns the deletions final and removes those rows from the
                        // table.
                        dt.AcceptChanges();
                    }


                }
                catch { }
            }
        }

        //-----------------------------------------//

        public void PopulateGroupList2()
        {
            // Clears the old items first so the menu is rebuilt from the current group list on
            // every call.
            xForm.GroupContextMenu.Items.Clear();
            ArrayList cl = xpHandler.VariableGroupsList;
            // One slot per group name, filled in list order.
            ToolStripItem[] menuArray = new ToolStripItem[cl.Count];
            int cnt = 0;
            try
            {
                foreach (object ob in cl)
                {
                    // Each entry in VariableGroupsList is cast to string; any exception in the
                    // loop is caught and the loop stops there.
                    string opOb = (string)ob;
                    ToolStripMenuItem cBox = new ToolStripMenuItem();
                    // The group name serves as both the item's Name and its visible Text.
                    cBox.Name = opOb;
                    cBox.Text = opOb;
                    cBox.Size = new Size(142, 22);
                    cBox.ForeColor = Color.White;
                    menuArray[cnt] = cBox;
                    cnt++;
                }
            }catch(Exception){
                }

            // All items are added in one AddRange call after the loop.
            xForm.GroupContextMenu.Items.AddRange(menuArray);
        }

        public void AddVariableGroup(string newGroup)
        {
            // The handler gets the new name before the menu is rebuilt; the form then shows it as
            // selected before ChangeGroupSelection runs.
            xpHandler.NewGroupName = newGroup;
            PopulateGroupList2();
            xForm.SelectedGroupText = newGroup;
            ChangeGroupSelection();
        }

        /// <summary>
        /// Returns true only when existingGroup is already in VariableGroupsList; an unknown name
        /// changes nothing and returns false.
        /// </summary>
        public bool SelectExistingGroup(string existingGroup)
        {
            bool success = false;
            try
            {
                if (xpHandler.VariableGroupsList.Contains(existingGroup))
                {
                    xpHandler.NewGroupName = existingGroup;

                    xForm.SelectedGroupText = existingGroup;
                    // success is set before ChangeGroupSelection, so an exception thrown there is
                    // swallowed and the method still returns true.
                    success = true;
                    ChangeGroupSelection();
                }
            }
            catch { }
            return success;
        }

        //--------------------------------------//
        private void BindComboToUriStack() { }

        private string LoadFromSelectedUri()
        {
            // Always returns an empty string.
            return "";
        } 
        //--------------------------------------//

        private void addControl(Control.ControlCollection ctls, Control ctl)
        {
            // Nothing happens if ctl is already in the collection.
            if (ctls.Contains(ctl)) { }
            else
            {
                // Only the control at index 0 is removed, so a collection holding one control ends
                // up holding just ctl, while one holding more keeps the others.
                if (ctls.Count > 0) ctls.Remove(ctls[0]);
                ctls.Add(ctl);
            }
        }


        private void ShowXml(int mode)
        {


        }


        /// <summary>
        /// Wraps the selection in the XPath comment markers '(: ' and ' :)', e.g. selected 'abc'
        /// becomes '(: abc :)'.
        /// </summary>
        private void toolStripButton19_Click(object sender, EventArgs e)
        {
            // Length is saved first because the insertions below collapse the selection.
            int selLength = richXPathEditorBox1.SelectionLength;
            richXPathEditorBox1.Tag = "x";
            // A zero-length selection makes the SelectedText assignment an insert at the caret
            // rather than a replacement of the selected text.
            richXPathEditorBox1.SelectionLength = 0;
            richXPathEditorBox1.SelectedText = "(: ";
            // After '(: ' the caret is at start+3; adding the saved length moves it just past the
            // original text, where the closing marker goes.
            richXPathEditorBox1.SelectionStart = richXPathEditorBox1.SelectionStart + selLength;
            // Tag holds 'x' only while the opening marker is inserted and is empty again for the
            // closing one.
            richXPathEditorBox1.Tag = "";
            richXPathEditorBox1.SelectedText = " :)";
            if (selLength == 0)
            {
                // With nothing selected, steps back over ' :)' so the caret lands between the
                // markers, ready for typing.
                richXPathEditorBox1.SelectionStart = richXPathEditorBox1.SelectionStart - 3;
            }
        }
        /// <summary>
        /// Each value is a distinct power of two, so flags combine with |; DOUBLEBUFFER (65536) |
        /// BORDERSELECT (32768) gives 98304.
        /// </summary>
        public enum LVS_EX
        {
            LVS_EX_GRIDLINES = 1,
            LVS_EX_SUBITEMIMAGES = 2,
            LVS_EX_CHECKBOXES = 4,
            LVS_EX_TRACKSELECT = 8,
            LVS_EX_HEADERDRAGDROP = 16,
            LVS_EX_FULLROWSELECT = 32, // applies to report mode only
            LVS_EX_ONECLICKACTIVATE = 64,
            LVS_EX_TWOCLICKACTIVATE = 128,
            LVS_EX_FLATSB = 256,
            LVS_EX_REGIONAL = 512,
            LVS_EX_INFOTIP = 1024, // listview does InfoTips for you
            LVS_EX_UNDERLINEHOT = 2048,
            LVS_EX_UNDERLINECOLD = 4096,
            LVS_EX_MULTIWORKAREAS = 8192, // not used
            LVS_EX_LABELTIP = 16384, // listview unfolds partly hidden labels if it does not have infotip text
            LVS_EX_BORDERSELECT = 32768, // border selection style instead of highlight
            LVS_EX_DOUBLEBUFFER = 65536,
            LVS_EX_HIDELABELS = 131072,
            LVS_EX_SINGLEROW = 262144,
            LVS_EX_SNAPTOGRID = 524288, // Icons automatically snap to grid.
            LVS_EX_SIMPLESELECT = 1048576 // Also changes overlay rendering to top right for icon mode.
        }


        /// <summary>
        /// Message ids are offsets from LVM_FIRST (0x1000 = 4096): set is 4150 (0x1036), get is
        /// 4151 (0x1037).
        /// </summary>
        public enum LVM
        {
            LVM_FIRST = 0x1000,      // ListView messages
            LVM_SETEXTENDEDLISTVIEWSTYLE = (LVM_FIRST + 54),
            LVM_GETEXTENDEDLISTVIEWSTYLE = (LVM_FIRST + 55),
        }

        /// <summary>
        /// Sends WM_SETREDRAW with 0 so the control stops repainting; unFreezeControl sends 1 to
        /// resume, so calls belong in pairs.
        /// </summary>
        public static void freezeControl(Control tpg)
        {
            IntPtr eventMask = new IntPtr(0);
            // stop redrawing
            SendMessage(tpg.Handle, WM_SETREDRAW, 0, IntPtr.Zero);
            // read the current event mask

            eventMask = SendMessage(tpg.Handle, EM_GETEVENTMASK, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Read-modify-write: keeps the extended style bits the control already has and ORs in
        /// double buffering and border select.
        /// </summary>
        public static void doubleBufferControl(Control ctl)
        {
            // The LRESULT from SendMessage is cast straight to the flag enum.
            LVS_EX styles;
            // read current style
            styles = (LVS_EX)SendMessage(ctl.Handle,
                (int)LVM.LVM_GETEXTENDEDLISTVIEWSTYLE, 0, 0);

            // enable double buffer and border select
            styles |= LVS_EX.LVS_EX_DOUBLEBUFFER | LVS_EX.LVS_EX_BORDERSELECT;

            // write new style 
            SendMessage(ctl.Handle,
                (int)LVM.LVM_SETEXTENDEDLISTVIEWSTYLE, 0, (int)styles);
        }

        /// <summary>
        /// Reads the current event mask and writes that same value back before turning repainting
        /// on again.
        /// </summary>
        public static void unFreezeControl(Control tpg)
        {
            IntPtr eventMask = SendMessage(tpg.Handle, EM_GETEVENTMASK, 0, IntPtr.Zero);
            // set the event mask
            SendMessage(tpg.Handle, EM_SETEVENTMASK, 0, eventMask);
            // start redrawing
            SendMessage(tpg.Handle, WM_SETREDRAW, 1, IntPtr.Zero);
        }

        public void mDualContainer2(SlimFlex sourceF, SlimFlex targetF)
        {
            Control sxpTab;
            IntPtr eventMaskSource = new IntPtr(0);
            IntPtr eventMaskTarget = new IntPtr(0);
        }

        public void mDualContainer1(SlimFlex sourceF, SlimFlex targetF)
        {
        }

        //******************************************************************//
        //                                                                  //
        //   Xml Text Area Section                                          //
        //                                                                  //
        //******************************************************************//
        private static string currentXPathLibraryPath = "";

        private static string resourcePath = "";

        private static bool useXslt2ForXPathLoad = false;

		/// <summary>
		/// Public static URN string, shared by every instance and readable from outside the class.
		/// </summary>
		public static string collectionOutputUrn = "urn:files-example-com:coherentweb:output" ;

        /// <summary>
        /// Names the sources from which the controls can be populated.
        /// </summary>
        private enum PopulateControlsFrom { file, package, screen, commandFile, commandPackage }
        /// <summary>
        /// Public static flag, so one value is seen by all instances and by outside callers.
        /// </summary>
        public static bool LineCounterCancelled = false;


    }
    #region Nesting classes
    // those are the Brackets and Predicates..
    class NestingController
    {
        /// <summary>
        /// Every pair in the order its opener was seen; a pair's index here equals its position
        /// number, which CompleteNesting relies on.
        /// </summary>
        private ArrayList nestedPairs;
        private char startChar;
        private char endChar;
        /// <summary>
        /// Pairs opened but not yet closed; the top is the innermost open one.
        /// </summary>
        private Stack<NestingPair> nestStack;
        /// <summary>
        /// Starts at -1 so the first AddNesting gives position 0, matching its index in
        /// nestedPairs.
        /// </summary>
        private int pairCounter;
        private string xpathExpr;
        public NestingController(char startVal, char endVal, string expr)
        {
            this.startChar = startVal;
            this.endChar = endVal;
            this.nestedPairs = new ArrayList();
            this.nestStack = new Stack<NestingPair>();
            this.pairCounter = -1;
            this.xpathExpr = expr;
        }
        /// <summary>
        /// Builds one controller for ( ) and one for [ ] over the same expression and fills both in
        /// a single pass over the RegQuotedAreas matches.
        /// </summary>
        public static void CreateNestingControllers(string strXpath, XPathEditor xp, out NestingController brackets, out NestingController predicates)
        {
            brackets =new NestingController('(',')',strXpath);
            predicates=new NestingController('[',']',strXpath);
            MatchCollection rMatches = xp.RegQuotedAreas.Matches(strXpath);
            foreach (Match m in rMatches)
            {
                String s = m.ToString();
                // Matches that RegIsQuoted accepts are skipped, so no bracket inside them is
                // recorded.
                if (!xp.RegIsQuoted.IsMatch(s))
                { 
                    MatchCollection brMatches = xp.RegBrackets.Matches(m.Value);
                    foreach (Match n in brMatches)
                    {
                        // Positions are absolute: the bracket's index within the match plus the
                        // match's start, e.g. a '[' at offset 4 of a match at 10 is recorded as
                        // 14. Convert.ToChar needs each bracket match to be exactly one character.
                        FillNestingControllers(Convert.ToChar(n.Value), n.Index + m.Index, brackets, predicates);
                    }
                }
            }
        }
        public string Expression
        {
            get { return this.xpathExpr; }
        }
        /// <summary>
        /// Any character other than the four brackets is ignored.
        /// </summary>
        private static void FillNestingControllers(char separator, int separatorPosition, NestingController bracks, NestingController preds)
        {
                if (separator=='(')
                {
                    bracks.AddNesting(separatorPosition);
                }
                else if (separator=='[')
                {
                    preds.AddNesting(separatorPosition);
                }
                else if (separator==']')
                {
                    preds.CompleteNesting(separatorPosition);
                }
                else if (separator==')')
                {
                    bracks.CompleteNesting(separatorPosition);
                }
        }
        public void AddNesting(int startPos)
        {
            this.pairCounter ++;
            // The same object is pushed and appended, so setting End on the popped pair also
            // updates the list entry.
            NestingPair nep=new NestingPair(startPos, pairCounter);
            nestStack.Push(nep);
            nestedPairs.Add(nep);
        }
        /// <summary>
        /// Closes the innermost open pair; a surplus closer with an empty stack is ignored, so in
        /// 'a)' no pair is recorded.
        /// </summary>
        public void CompleteNesting(int endVal)
        {
            if (this.nestStack.Count>0)
            {
                NestingPair nep = this.nestStack.Pop();
                nep.End = endVal;
                // nep.position indexes nestedPairs directly, which holds because pairs are only
                // appended, in counter order, and none is removed for good.
                nestedPairs.RemoveAt(nep.position);
                nestedPairs.Insert(nep.position, nep);
            }
            else{//the number of closing tag exceeds the number of all opening tags;
            }

        }
        /// <summary>
        /// Linear search in opening order; returns -1 when no pair starts at startPos, and a pair
        /// still open returns its own End, which the unmatched checks treat as negative.
        /// </summary>
        public int GetMatchingEnd(int startPos)
        {
            int ret = -1;
            for (int i = 0; i < this.nestedPairs.Count; i++)
            {
                NestingPair nep=(NestingPair)this.nestedPairs[i];
                if (nep.Start== startPos)
                {
                    ret=nep.End;
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the start of the first pair closed at endPos, or -1 if none closes there.
        /// </summary>
        public int GetMatchingStart(int endPos)
        {
            int ret = -1;
            for (int i = 0; i < this.nestedPairs.Count; i++)
            {
                NestingPair nep=(NestingPair)this.nestedPairs[i];
                if (nep.End== endPos)
                {
                    ret=nep.Start;
                    break;
                }
            }
            return ret;
        }
        public int GetFirstUnmatchedStart()
        {
            return GetFirstUnmatchedStart(0);
        }
        /// <summary>
        /// Scans in opening order for the first pair whose End is negative. An upperLimit above
        /// zero stops the scan at the first pair closing at or past it, and zero or less means no
        /// limit; for '(a)(b', pairs 0 to 2 and 3 open, the call returns 3.
        /// </summary>
        public int GetFirstUnmatchedStart(int upperLimit){
            int ret = -1;
            for (int i = 0; i < this.nestedPairs.Count; i++)
            {
                NestingPair nep=(NestingPair)this.nestedPairs[i];
                if(upperLimit>0 && nep.End>=upperLimit){
                    break;
                }
                if (nep.End< 0) 
                {
                    ret=nep.Start;
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the live list, not a copy, so changes made through it alter later lookups.
        /// </summary>
        public ArrayList NestedPairList
        {
            get { return this.nestedPairs; }
        }

        public int GetLastUnmatchedStart()
        {
            return GetLastUnmatchedStart(0);
        }
        /// <summary>
        /// Scans from the most recently opened pair backwards. With upperLimit above zero it stops
        /// at a pair closing at or past the limit or starting after it; for '((a)' the call with 0
        /// skips the closed pair 1 to 3 and returns 0, while with 2 it stops at that pair and
        /// returns -1.
        /// </summary>
        public int GetLastUnmatchedStart(int upperLimit)
        {
            int ret = -1;
            for (int i = this.nestedPairs.Count-1; i >-1; i--)
            {
                NestingPair nep=(NestingPair)this.nestedPairs[i];
                if (upperLimit > 0) { 
                    if (nep.End >=upperLimit || nep.Start > upperLimit) 
                        break; 
                }
                if (nep.End< 0) 
                {
                    ret=nep.Start;
                    break;
                }
            }
            return ret;
        }
    }
    #endregion
    #endregion
}
