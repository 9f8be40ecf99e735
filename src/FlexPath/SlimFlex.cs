namespace FlexPath 
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Windows.Forms;
    using System.Xml;
    using System.Text.RegularExpressions;
    using System.Drawing;
    using System.Collections.Specialized;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Threading;
    using System.Runtime.InteropServices;
    using System.Xml.Xsl;
    using System.Xml.Schema;
    using System.Management;


    /// <summary>
    /// FlexPath' XPath extentions to .Net v2.
    /// </summary>
    public partial class SlimFlex
    {
        #region Local variables
        private XmlTester.XmlHandler xhandler;
        private Dictionary<string, String> dtdEntityResolver;
        private XPathEditor xpEditor;		//	Manages XPath expression evaluation
        private XMLerrorHandler xmlError;
        private XmlTester.XmlForm xForm;
        private DataSet dsNamepsace;						//	Data Set to handle relationships in ...
        //additionalNamespaces GridView
        private ExpressionHandler xpHandler;                //  Manages xpath results presentation and validation layout etc;
        private Hashtable variableTable;					//  Holds variable table built from variable GridView
        private Hashtable variablePathTable;                //  Holds variable/path table built from variable GridView
        private Hashtable originalPrefix;					//  Holds the original hash value for temporary use in 
                                                            // namespace functions
        private Hashtable newPrefix;                        //  Holds a localised hash of namespace info for local 
                                                            //  manipulation - uses hashtable instead of localised arraylist
        private ArrayList listPath;                         //  Array to hold the ordered path tree values from XMLListView 
                                                            //  for X-Path building using selected node
        ArrayList listRecent;                               //  ArrayList for holding recent expressions;
        private ArrayList xpathTraces;						//  ArratList for holding call descriptors when evaluating xpath8in selected path level.
        private UriStack uStack;                            // Holds included uropen over-ride uri
        private Dictionary<string, String> dtdList;
        private string outEncoding;							//  String for output encoding value
        private int documentElementIndex;					//  Holds the position of the documentElement
        private int selectedTextStartOfLinePos;             //  Holds the startOf line pos on a text selection
        private int cachedTextSelectionStartPos;            //  Holds the begining text selection start
        private int cachedTextSelectionLength;              //  Holds the length of text  selection start
        private int expandedNodeLevel;						//  Holds the expanded level of the tree view
        private bool isNamesResult;							//  Is a Node name (element or attribute) answer
        private int errorRtfLength;
        private DataGridViewColumn dgc2, dgc3, dgc4, dgc5;
        private Color cellColor;
        private Regex splitQuotes;                          //  Used for text selection and shift padding when in quotes
        public int XmlEditorFontSize;
        public int XPathEditorFontSize;
        private RichTextBox richXPathEditorBox1;            //  Editable XPath expression box
        private ToolStripLabel statusBox2;                  //  Status label
        private RichTextBox richXmlEditorBox3;              //  Xml source document
        private RichTextBox richXPathLocationBox5;          //  XPath location box
        private ListView listIntelliView1;                  //  Intellisense list
        private DataGridView dgvNamespace1;
        private DataGridView dgvResults2;
        private DataGridView dgvVariables3;
        private DataGridView dgvAttributes4;
        private DataGridView dgvRegex7;
        private Label labelResultsCount;                    //  Result count label
        private bool schemaAwareInstall;
        private TreeView treeView1;                         //  Element tree
        private XmlDocument zipEntriesCurrentDocument;
        private XmlSchemaSet netSchemaSet;
        private int boxInsertPos;
        private int boxInsertLen;
        private NestingController dbrackController;
        private NestingController dpredController;
        #endregion

        #region Imports
        /// <summary>
        /// Two SendMessage signatures of the same user32 export: this one passes lParam as a
        /// pointer, and the one below passes it as an int.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, // For masking events
        IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr handle, int messg, int wparam, int lparam);

        /// <summary>
        /// Only one window can be locked at a time; passing IntPtr.Zero unlocks it.
        /// </summary>
        [DllImport("user32")]
        public static extern bool LockWindowUpdate(IntPtr hWndLock);

        #endregion

        #region Properties
        public const string defaultLibraryName = "unfiled.cwbx";    // Default variable file name
        /// <summary>
        /// Sent with wParam 0 to stop a control repainting and with 1 to resume it.
        /// </summary>
        private const int WM_SETREDRAW = 0xB;
        private const int WM_USER = 0x400;
        /// <summary>
        /// Rich edit event mask messages: 0x400 + 59 = 0x43B to read the mask and 0x400 + 69 =
        /// 0x445 to set it.
        /// </summary>
        private const int EM_GETEVENTMASK = (WM_USER + 59);
        private const int EM_SETEVENTMASK = (WM_USER + 69);
        private string compressedFilePath = "", unCompressedFilePath = "";
        private int cacheTrackBarPos = -1;	        //  Holds the cached position/value of trackbar
        /// <summary>
        /// Evaluation starts from the document root until a new context is set.
        /// </summary>
        private string xpathContext = "/";			//  Holds the contect path for the current evaluation
        private string strNodePath = "";			//  Holds current selected treeview node namespace path
        private string findNode;					//  Holds the pattern/path of the findNode function
        private SlimFlex.XPathType xpathTypeSetting;    //  The current setting for the XPath expressions
        private string cachedXPathRtf = "";			//  Cached XPath Editor RTF content
        private string cachedRegexRtf = "";			//  Cached RegEx Editor RTF content
        private bool isSelectNameEvent = false;		//  Is a SelectName event call from 
                                                    //  xpHandler.SelectName used to stop loop back
                                                    //  when from another event from xpHandler.ValidationComplete
        private string errorRtfBuffer = "";         //  Holds the schema and dtd errors
        private XmlTester.XmlEditor xmlEditor;      //  Manages editor underlaying tags etc
        private TreeViewController treeInstance;    //  Manages treeview imege at position
        private ArrayList fnList;                   //  Holds the current (context) contact nodeset of function left list
        private ArrayList xsList;                   //  Holds the current (context) contact nodeset of XSLT left list
        private ArrayList sxnList;                  //  Holds the current (context) formation elements of staticXslList
        private ArrayList op2List;					//  Holds the current (context) contact nodeset of  operator left list
        private ArrayList axesList;                 //  Holds the current (context) contact nodeset of  Axes left list  
        private ArrayList op1List;                  //  Holds the current (context) contact nodeset of  operator1 left list
                                                    //  used mainly to reset the lists post selection
        private ArrayList cachedSourceNamespaceAl = new ArrayList();	//  Holds cached namespaces if no XML editor such as Notepad
        private int flexListPos;        //  The allocation to FlexPath when instantiated.
        private CheckBox chkDebug;      //  Debug checkbox reference
        private Control ctlElement;		//  Holds the inforamtion for intellisense expansion in images below
        private Control ctlAnnotation;  //  Holds the inforamtion for intellisense expansion in images below
        private TrackBar trackBarTrace2;//  Trace result trackbar
        private bool btn2Collapsed = false;                             //  Left panel button 2 collapsed image
        private bool btn3Collapsed = false;                             //  Left panel button 3 collapsed image
        private bool btn4Collapsed = false;                             //  Left panel button 4 collapsed image
        /// <summary>
        /// 20 is only the initial capacity; the stacks grow beyond it.
        /// </summary>
        private Stack<string> backStepStack = new Stack<string>(20);    //  History stack
        private Stack<string> cutStack = new Stack<string>(20);         //  Cut stack
        private Stack<string> redoStack = new Stack<string>(20);        //  Redo stack
        private ArrayList httpList = new ArrayList();                   //  Holds over-ride list when evaluating a context node set
        private int cacheStart = 0;                                     //  Start of notepad highlighting in XML notepad value
        private int cacheLength = 0;                                    //  Length of notepad highlighting in XML notepad value
        private bool useXmlEntities;			                        //  Use XML entities if XmlEditor is use
        private int cachedTempPos = 0;	                                //  Caches the selection position after going error traces
        private bool inhibitScroll = false;                             //  When set to true doesn't allow scrolled RTF Errors
        private int pressCounter = 0;	                                //  Used to set the status label' green light
        private int highlightedValueRow = -1;
        private bool populateError = false;
        private bool forUndo = false;
        private Dictionary<string, string> LocalVariableExpressions = new Dictionary<string, string>();
        public bool inhibitAutoSelect = false;                          //  Dummy fill of variable grid
        public string SourceXmlFilePath = "";
        private AttributeProperties attributes;	                        //  New doc filtered atrribute collection
        private object[] objFunction = new object[] {"last", "position", "count", "id",
            "local-name", "namespace-uri", "name", "string", "concat", "starts-with", "contains", 
            "substring-before", "substring-after", "substring", "string-length", "normalize-space", 
            "translate", "boolean", "not", "true", "false", "lang", "number", "sum", "floor", "ceiling", 
            "round", ""};

        //  Signatures in code when refering to functions in childListBoxes etc
        private object[] objFnSignatures = new object[] {"last|ns|number|last()|returns a number equal to the context size",
            "position|ns|number|position()|returns a number equal to the context position", 
            "count|ns|number|count(node-set)|returns the number of nodes in the argument node-set",
            "id|ns|node-set|id(object)|selects elements by their unique ID, determined by the argument object type",
            "local-name|ns|string|local-name(node-set?)|returns the local part of the expanded-name of the first node in the argument node-set",
            "namespace-uri|ns|string|namespace-uri(node-set?)|returns the namespace URI of the expanded name of the first node in the argumet node-set",
            "name|ns|string|name(node-set?)|returns a string containing a QName representing the expanded-name of the first node in the argument node-set",
            "string|st|string|string(object?)|converts the argument object to a string, determined by the object type",
            "concat|st|string|concat(string, string, string*)|returns the concatanation of the argument strings",
            "starts-with|st|boolean|starts-with(string1,string2)|returns true if argument string1 starts with argument string2, otherwise returns false",
            "contains|st|boolean|contains(string1,string2)|returns true if argument string1 contains argument string2, otherwise returns false",
            "substring-before|st|string|substring-before(string1, string2)|returns the substring of argument string1 that *precedes* the first occurence of argument string2 within string1",
            "substring-after|st|string|substring-after(string1, string2)|returns the substring of argument string1 that *follows* the first occurence of the argument string2 within string1",
            "substring|st|string|substring(string, position, length)|returns the substring of argument string starting at argument position with length specified in argument length",
            "string-length|st|number|string-length(string?)|returns the number of character in the argument string or, alternatively, the context node if the argument is omitted",
            "normalize-space|st|string|normalize-space(string?)|returns the argument string with whitespace trimmed or replaced by a single space",
            "translate|st|string|translate(string, find-chars, replace-chars)|returns argument string with occurrences of characters in argument find-chars replaced by the character at the corresponding position in argument replace-chars",
            "boolean|bl|boolean|boolean(object)|converts the argument object to a boolean according to the object type", 
            "not|bl|boolean|not(boolean)|returns true if argument boolean is false, and false otherwise",
            "true|bl|boolean|true()|returns true", 
            "false|bl|boolean|false()|returns false", 
            "lang|bl|boolean|lan(language)|returns boolean value determined by whether argument language is the same (or a sublanguage) as the xml:lang attributes of the context node",
            "number|nm|number|number(object?)|converts argument object to a number according to the object type", 
            "sum|nm|number|sum(node-set)|returns the sum for each node in the argument node-set, after converting the string value of each node to a number", 
            "floor|nm|number|floor(number)|returns the largest number that is not *greater* that the argument number and that is an integer", 
            "ceiling|nm|number|ceiling(number)|returns the smallest number that is not *less* than the argument number and that is an integer", 
            "round|nm|number|round(number)|returns the number that is closest to the argument number and that is an integer, if there are 2 candidates then the one of greatest value is returned" 
        };

        //  Listed in the order of tag/wizard format 
        private object[] objFunction2 = new object[] {"if (", "then ", "else ", "for $", "some $", 
            "every $", "in ", "return ", "satisfies ", "in ", "to ", "union ", "intersect ", "except ", 
            "div ", "idiv ", "mod ", "+ ", "- ", "and ", "or ", "=", "!=", "<", "<=", ">", ">=", "<<", ">>", "eq ", 
            "ne ", "lt ", "le ", "gt ", "ge ", "is ", "element(", "attribute(", "cast as ", "castable as ", "instance of ", 
            "treat as ", "schema-element("};

        private object[] objRevAxes = new object[] {"ancestor", "ancestor-or-self", "parent", "preceding", "preceding-sibling", "self", "1. Node Set"};
        // current axes and nodeTest
        private object[] objNodeTest = new object[] {"node()", "text()", "*", "comment()", "processing-instruction()", "", "<< Function-Page"};
        private object[] obj2FwdAxes = new object[] { "child::", "descendant::", "descendant-or-self::", "following::", "following-sibling::", "attribute::" };
        private object[] obj2RevAxes = new object[] { "ancestor::", "ancestor-or-self::", "parent::", "preceding::", "preceding-sibling::", "self::" };
        private object[] obj2NodeTest = new object[] { "node()", "text()", "comment()", "processing-instruction(" };

        string[] ops1 = new string[] { "and", "or", "div", "mod", "-", "+", "=", "!=", "<", "<=", ">", ">=" };
        string[] ops2 = new string[] { "<<", ">>", "is", "eq", "ne", "lt", "le", "gt", "ge", "idiv", "to", "union", "intersect", "except", "in", "then", "else", "return", "satisfies", "is" };
        string[] opsSpecial = new string[] { "if", "some", "every", "for" };
        string[] ops3 = new string[] { "for $", "some $", "every $" };
        string[] ops4 = new string[] { "instance", "cast", "castable", "treat" };
        string[] ops5 = new string[] { "last", "position", "true", "false" };
        public StringCollection operatorCollection1 = new StringCollection();
        public StringCollection operatorCollection2 = new StringCollection();
        public StringCollection operatorCollectionSpc = new StringCollection();
        public StringCollection operatorSpecial = new StringCollection();
        public StringCollection noArguments = new StringCollection();


        private bool varGridInitialized = false;    //  Determins if the variable xml file has been loaded or worksessioned.
        private bool currentStretchState = false;   //  Holds the current grid state = stretchToFit or window width
        private ArrayList cachedNodeNames = new ArrayList();        //  Holds the third column cached name values in the intellisense window
        private ArrayList prevCachedNodeNames = new ArrayList();    //  Holds the previous cachedNodeNames value

        private bool DoReloadNamespaces = false;    //  Used to reset namespaces  
        private XmlTester.XmlForm.IntelliMode cachedImode = XmlTester.XmlForm.IntelliMode.Nodes;   // Holds the cached intellMode
        private string previousCachedExpression = "";
        private System.Windows.Forms.Timer timerDoExpression = null;	// Used to evaluate the current expression to prevent children evaluation
        private bool timerUpdateExpressionList = false;
        private bool preserveXPathResults = false;//  Set if Show XPath XML Results > to permanenty for screenshot purposes
        /// <summary>
        /// -1 means no cached caret; DoExpression then leaves the caret where the new Rtf puts it.
        /// </summary>
        private int boxPos = -1;                        //  Used when changing from xptpath tab to
                                                        //  other tabs, gets value from SelectionChanged () & CursorChanged ()
        private bool AutoMode = true;		    //  Used for automatic restructure of left hand button 2, 3 and 4 panels
        //  so that user doesn't have to collapse and expand unecessarily
        private int cachedXpLength = 0, cachedXpPos = 0;
        private string cachedXpath = "";
        private bool isXpShorter = false;	    //  Editor backspace deletion of expression

        private string deletedText = "";        //  Used to check if editor text has been deleted

        public bool InhibitVariableGridSelection = false;   //  Prevents intellisense if a variable is clicked
                                                    // Would be better if it was a variable which had been added as a function
        private int selectedStartOfLinePos = 0;        //  Holds the startOf line pos on a text selection  Needed 
                                                        // for fully selected pre-existing line scenario
        private bool xmlDeclarationSelected = false;        // Needed for override of highlighted <?xml ... ?>
                                                            // rule in SelectionHandler
        private bool stackOverflowSkip = false;             // If StackOverflow due to Expand-Node then skip re-evalution

        private bool indentTab = false, unindentTab = false;    //  Increase or decrease block indent using tab selection
        //  or just next to nodes available in treeview;
        private int closingFormIndex = 0;                   //  Set if it's the last instance of FlexPath to close
        private ResultType resultTypeFromGrid = ResultType.ResultTypeNull;  //  Identifies whether the result
                                                                            // is from Intellisense or XPath editor, 
                                                                            // since it does't follow CRUD model see
                                                                            // treeviewpositions.pdf
        private string tempResultFilePath = "";             //  A temp storage to keep xml results inside
                                                            // of XmlEditor
        #endregion

        #region Constructor

        public SlimFlex(int sflexNum, XmlTester.XmlForm xmlForm, RichTextBox xmlTextBox, object saxProc)
        {
            this.xForm = xmlForm;
            // Splits text into runs: a double-quoted string, a single-quoted string, a stretch
            // with no quotes, or a lone quote with no partner. Lazy matching stops each quoted run
            // at the next matching quote, and Singleline lets a quoted run span lines. For
            // example, a='x' "y gives a=, 'x', a space, a lone " and y.
            this.splitQuotes = new System.Text.RegularExpressions.Regex(@"(?:"".*?""|'.*?'|[^'""]+|['""])",
                                                            RegexOptions.Singleline);

            this.chkDebug = xForm.ChkIsTrace;	// Holds only label of trace checkbox
            this.labelResultsCount = xForm.XPathCountLabel;
            // Cleared until the first evaluation sets a count.
            xForm.SetXPathCountLabel("");

            this.richXmlEditorBox3 = xmlTextBox; // Xml Source Document
            this.statusBox2 = xForm.SatusLabel;  // status label holds the results in Xml tab as well when run on the form
            this.richXPathLocationBox5 = xForm.XPathLocationBox;
            // Holds the xPath results, holds xPath results on form
            this.richXPathEditorBox1 = xForm.XPathEditorBox;
            // Has the editable X-Path Expression box, holds X-Path Expression in view on form
            this.listIntelliView1 = xForm.IntelliList;
            this.treeView1 = xForm.ElementTree;
            this.trackBarTrace2 = xForm.TraceTrackBar;
            this.xpHandler = new ExpressionHandler(this);
            this.xpHandler.NewGroupName = "global";
            // Initial capacity only; the tables grow as variables are added.
            variablePathTable = new Hashtable(20);
            variableTable = new Hashtable(20);
            InitialisePrefixCollections();
            InitialiseCollections();
            // flexListPos is the key used by InstanceExists and GetFlexItem; it is not the
            // position in the shared list.
            flexListPos = sflexNum; // Index to FlexPath instance holder list
            // The shared list is static, so every instance is visible to all others from here on.
            flexList.Add(this);
        }
        #endregion

        #region Thread access
        public void SetFocusOnXPath()
        {
            richXPathEditorBox1.Focus();
        }

        public void SetInitialXPathVersion(XPathType xpType)
        {
            xpathTypeSetting = xpType;
            // The lists are rebuilt for the version just set.
            populateStaticIntellisenseLists();
        }

        /// <summary>
        /// Linear search by instance key; false when no instance has that key.
        /// </summary>
        public static bool InstanceExists(int slIndex)
        {
            bool inList = false;
            foreach (SlimFlex s in flexList)
                if (s.flexListPos == slIndex)
                {
                    inList = true;
                    break;
                }
            return inList;
        }

        /// <summary>
        /// Returns the first instance with the key, or null when none matches.
        /// </summary>
        public static SlimFlex GetFlexItem(int slIndex)
        {
            SlimFlex sfItem = null;
            foreach (SlimFlex s in flexList)
                if (s.flexListPos == slIndex)
                {
                    sfItem = s;
                    break;
                }
            return sfItem;
        }

        public TreeView ElementTree
        {
            get { return this.treeView1; }
        }

        /// <summary>
        /// Only the instance with key 2 is placed in the right panel.
        /// </summary>
        public bool IsViewerInLeftPanel()   // for X-Path -> Map
        {
            bool left = true;
            if (flexListPos == 2)
            {
                left = false;
            }
            return left;
        }


        /// <summary>
        /// Initializes the XPathEditor with an XPath Context and a Deferencing Namespace
        /// Hashtable.
        /// </summary>
        /// <param name="inEditor">The XML editor holding the source document</param>
        /// <param name="namespaceList"></param>
        public void InitializeContext(XmlTester.XmlEditor inEditor, string namespaceList)
        {
            this.xmlEditor = inEditor;
            dsNamepsace = GetNamespaceDataSet();

            treeInstance = new TreeViewController(xmlEditor);

            // TestUris also rewrites the namespace data set and refills the cached namespace list,
            // so it must run before the namespaces are passed on.
            bool test = TestUris(this.dsNamepsace);
            if (test)
            {
                // The reset button is shown only when TestUris changed a namespace value, and
                // hidden otherwise.
                if (!xForm.IsNamespaceResetButtonVisible)
                    xForm.ShowNamespaceResetBtn();
            }
            else
            {
                if (xForm.IsNamespaceResetButtonVisible)
                    xForm.HideNamespaceResetBtn();
            }

            UpdateExternalNamespaces(xpHandler.ExpressionTable);
            // Evaluation is reset to the document root after the namespaces are in place.
            newXpathContext("/", true);

            if (treeView1.Nodes.Count > 0)
            {
                // Marks the root tree node with state image 1.
                treeView1.Nodes[0].StateImageIndex = 1;
            }
        }
        #endregion

        #region Initializations
        public void InitializeVariablesGrid()
        {
            // Runs once per instance. The flag is set last, so a failure before it lets the next
            // call try again.
            if (!varGridInitialized)
            {
                xpHandler.SetupVariablesDataSet();
                xpHandler.ChangeDataSet(dgvVariables3, ExpressionHandler.ResultListEnum.VariableList);
                xpHandler.StyleVariableGrid(dgvVariables3, XmlTester.XmlForm.ExpressionTableFlags.Value);
                // Assumes the group list holds at least one entry; entry 0 is the default group.
                xForm.SelectedGroupText = (string)xpHandler.VariableGroupsList[0]; //  Set the combo box to global as default
                ChangeGroupSelection();

                // A library is opened at start only when no library path is set yet.
                if (currentXPathLibraryPath == "")
                {
                    OpenLaunchStageLibrary();
                }
                varGridInitialized = true;
            }
        }
        #endregion

        #region Initialize grids and styles
        private void InitializeGrids()
        {
            this.xpHandler.ChangeDataSet(this.dgvResults2, ExpressionHandler.ResultListEnum.XPathResult);
            this.xpHandler.ChangeDataSet(this.dgvVariables3, ExpressionHandler.ResultListEnum.VariableList);
            ExpressionHandler.StyleDataGridHeaders(this.dgvNamespace1);
        }
        #endregion

        #region Change grid colour scheme ...
        /// <summary>
        /// Updates the column styles to suit window state - maximized or restored down(normal)
        /// </summary>
        ///<param name="isStretch"> true when maximized/stretch to fit state and restores to 
        ///grid default style </param>
        public void StyleResultsGrid(bool isStretch)
        {
            // Restyles only on a state change. If there is no handler the state is not recorded,
            // so the next call tries again.
            if (isStretch != currentStretchState)
            {
                if (xpHandler == null)
                {
                    return;
                }
                xpHandler.StyleResultsGridNew(this.dgvResults2, isStretch);
                currentStretchState = isStretch;
            }
        }
        #endregion

        #region Data Grids processing ...
        /// <summary>
        /// Sets the controls for intellisense left expansion below grid.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="annotation"></param> 
        public void SetLabelControls(Control element, Control annotation)
        {
            this.ctlElement = element;
            this.ctlAnnotation = annotation;
        }

        /// <summary>
        /// Sets the data grid view object references along with some default styling.  dgvResults2
        /// is the output node sets, dgvVariables are the variable expressions are evaluated
        /// in the pseudo P, (like prolog for the local variable declarations) and dgvAttributes is the grid which
        /// maps a set of attribute names to the same namespace.
        /// </summary>
        /// <param name="dgResults"></param>
        /// <param name="dgNamespace"></param>
        /// <param name="dgVariables"></param>
        /// <param name="dgAttributes"></param>
        /// <param name="dgRegexResults"></param>
        public void SetDataGrids(DataGridView dgNamespace, DataGridView dgResults, DataGridView dgVariables,
                                    DataGridView dgAttributes, DataGridView dgRegexResults)
        {
            this.dgvNamespace1 = dgNamespace;
            this.dgvResults2 = dgResults;
            this.dgvVariables3 = dgVariables;
            this.dgvAttributes4 = dgAttributes;
            this.dgvRegex7 = dgRegexResults;
            this.dgvResults2.Tag = "";
            InitializeGrids();
        }
        #endregion

        #region Initialise Instance, properties & collections
        private void InitialiseCollections()
        {
            // operatorCollection2 holds the 1.0 operators followed by the 2.0 ones, so every 1.0
            // operator is also a 2.0 operator.
            operatorCollection1.AddRange(ops1);
            operatorCollection2.AddRange(ops1);
            operatorCollection2.AddRange(ops2);
            operatorCollectionSpc.AddRange(ops4);
            operatorSpecial.AddRange(opsSpecial);
            noArguments.AddRange(ops5);
        }

        private void InitialisePrefixCollections()
        {
            originalPrefix = new Hashtable();
            newPrefix = new Hashtable();
        }

        public XmlTester.XmlHandler Xhandler1
        {
            get { return xhandler; }
            set { xhandler = value; }
        }

        public Dictionary<string, string> DtdEntityResolver
        {
            get { return dtdEntityResolver; }
            set { dtdEntityResolver = value; }
        }

        public XmlTester.XmlForm XForm
        {
            get { return xForm; }
        }

        public ExpressionHandler ExprHandler
        {
            get { return xpHandler; }
        }

        public int HighlightCacheStart
        {
            get { return cacheStart; }
        }

        public int HighlightCacheEnd
        {
            // Derived from the stored start and length. SetHighlightValues(10, 25) stores a length
            // of 15, and this returns 25.
            get { return cacheStart + cacheLength; }
        }

        public void SetHighlightValues(int start, int end)
        {
            cacheStart = start;
            // Stored as a length; an end before the start gives a negative length.
            cacheLength = end - start;
        }

        public RichTextBox RichXmlEditorBox3
        {
            get { return richXmlEditorBox3; }
            set { richXmlEditorBox3 = value; }
        }

        /// <summary>
        /// Static, so the list is shared by all instances.
        /// </summary>
        public static List<SlimFlex> FlexList
        {
            get { return flexList; }
        }

        public bool UseXmlEntities
        {
            get { return useXmlEntities; }
            set { useXmlEntities = value; }
        }

        public int InstancePosition
        {
            get { return flexListPos; }
        }

        public AttributeProperties Attributes
        {
            get { return attributes; }
        }

        public string PreviousCachedExpression
        {
            set { previousCachedExpression = value; }
        }

        public XmlDocument ZipEntriesCurrentDocument
        {
            get { return zipEntriesCurrentDocument; }
        }

        /// <summary>
        /// Keeps a copy of the given zip entries document, or clears it when null
        /// </summary>
        /// <param name="xDoc"></param>
        public void CloneZipEntriesDocument(XmlDocument xDoc)
        {
            // XmlDocument.Clone copies the whole tree, so later changes to the document passed in
            // do not affect the copy.
            if (xDoc == null)
            {
                zipEntriesCurrentDocument = null;
            }
            else
            {
                zipEntriesCurrentDocument = (XmlDocument)xDoc.Clone();
            }
        }

        /// <summary>
        /// Updates the variableGridSource label for all FlexPath instances
        /// </summary>
        public static void AllUpdateLibraryLabels()
        {
            foreach (SlimFlex slimFlex in flexList)
            {
                slimFlex.xForm.UpdateXPathLibraryLabels(currentXPathLibraryPath);
            }
        }

        /// <summary>
        ///  Prevents the mask setting taking in a vetoable Schema validation
        ///  after selecttion of a valid node set
        /// </summary>
        public static bool SchemaValidated
        {
            get { return isSchemaValidated; }
        }

        /// <summary>
        /// Returns the actual namespace URI hash used in FlexPath. The XmlNamespaceManager
        /// functions will re-curse the 'xmlns' definitions to their original starting points
        /// and resolve the URI that way. This leaves 'stale' and used prefixes and this 
        /// hashtable holds the true & clean set.
        /// </summary>
        public Hashtable DataGridNamespaces
        {
            // The table itself is returned, so changes by callers affect this instance.
            get { return newPrefix; }
        }

        #endregion

        #region Match to appropriate Namespace Set and Compress a File to First Set of Content Details
        /// <summary>
        /// Returns the path of the main content part inside a compressed
        /// Office file package, chosen by the file extension.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string checkCompressedFile(string str)
        {
            int i = str.LastIndexOf(".") + 1;
            string innerPath = "";
            if (i > -1)
            {
                string ext = str.Substring(i, str.Length - i);
                // Case-sensitive match, so only lower-case extensions map to a part; any other
                // extension gives an empty path.
                switch (ext)
                {
                    case "docx": innerPath = "word/document.xml";
                        break;
                    // Only the first worksheet or slide is used.
                    case "xlsx": innerPath = "xl/worksheets/sheet1.xml";
                        break;
                    case "pptx": innerPath = "ppt/slides/slide1.xml";
                        break;
                    default: innerPath = ""; break;
                }
            }
            return innerPath;
        }
        #endregion

        #region XPath Evaluations & ToolBar requests

        /// <summary>
        /// Toggles the version: version1 becomes version2b, and any other setting becomes version1.
        /// </summary>
        public XPathType GetNewXPathType()
        {
            XPathType xpt;
            if (XPathSetting == XPathType.version1)
            {
                xpt = XPathType.version2b;
            }
            else
            {
                xpt = XPathType.version1;
            }
            return xpt;
        }

        public void SwithXPathSetting(XPathType newType, bool reEval)
        {
            // The setting is stored before the lists are rebuilt, so they are built for the new
            // version.
            this.xpathTypeSetting = newType;
            this.populateStaticIntellisenseLists();

            this.XForm.SwithXPathSettingForActiveIntelliMode();
            try
            {
                this.newXpathContext(this.xpathContext, false);
                if (reEval)
                {
                    // An empty editor shows the fresh node list instead of evaluating.
                    if (this.richXPathEditorBox1.Text.Trim() == "")
                        this.FillFreshNodeList();
                    else
                        this.DoExpression(false);
                }
                else
                    this.FillFreshNodeList();
            }
            catch { }
        }

        public void RefreshXPathEvaluator(bool reEval)
        {
            try
            {
                this.newXpathContext(this.xpathContext, false);
                if (reEval)
                {
                    if (this.richXPathEditorBox1.Text.Trim() == "")
                        this.FillFreshNodeList();
                    else
                        this.DoExpression(false);
                }
                else
                    this.FillFreshNodeList();
            }
            catch { }
        }

        public void IntellisenseButton(string str)
        {
            // Replaces the current selection, or inserts at the caret when nothing is selected.
            this.richXPathEditorBox1.SelectedText = str;
            this.richXPathEditorBox1.Focus();
        }

        /// <summary>
        /// Defers evaluation of the current expression to a short timer tick
        /// </summary>
        /// <param name="updateExpressionList"></param>
        public void InitDoExpressionTimer(bool updateExpressionList)
        {
            // Calls made before the tick fire only one evaluation, which uses the latest flag
            // value. The timer and its handler are created once.
            timerUpdateExpressionList = updateExpressionList;
            if (timerDoExpression == null)
            {
                timerDoExpression = new System.Windows.Forms.Timer();
                timerDoExpression.Interval = 10;
                timerDoExpression.Tick += new EventHandler(timerDoExpression_Tick);
            }
            timerDoExpression.Start();
        }

        private void timerDoExpression_Tick(object sender, EventArgs e)
        {
            // Stopped first so each start gives exactly one evaluation.
            timerDoExpression.Stop();
            DoExpression(timerUpdateExpressionList);
        }

        /// <summary>
        /// Evaluates the expression in the XPath editor, updates the results, the count label
        /// and the intellisense node list.  Returns the resulting intellisense mode.
        /// </summary>
        /// <param name="updateExpressionList">true to save the expression after a successful evaluation</param>
        /// <returns></returns>
        public XmlTester.XmlForm.IntelliMode DoExpression(bool updateExpressionList)
        {
            // The results grid is bound on first use when it has no columns yet.
            if (dgvResults2.ColumnCount == 0)
            {
                xpHandler.ChangeDataSet(dgvResults2, ExpressionHandler.ResultListEnum.XPathResult);
            }
            // The context is rebuilt once after the XML source changes; the flag stops it being
            // rebuilt on every evaluation.
            if (!xmlEditor.XmlIsRefreshed)
            {
                newXpathContext(xpathContext, false);
                xmlEditor.XmlIsRefreshed = true;
            }
            XmlTester.XmlForm.IntelliMode mode = cachedImode;
            // The previous temporary result file is removed before each evaluation. A failed
            // delete is ignored and the path is cleared anyway.
            if (tempResultFilePath != "")
            {
                try
                {
                    if (File.Exists(tempResultFilePath))
                    {
                        File.Delete(tempResultFilePath);
                    }
                }
                catch { }
                tempResultFilePath = "";
            }
            try
            {
                if (treeView1.Nodes.Count > 0)
                {
                    // AcceptChanges clears HasChanges, so namespaces reload only after the next
                    // edit or an explicit reload request.
                    if (dsNamepsace.HasChanges() || DoReloadNamespaces)
                    {
                        DoReloadNamespaces = false;
                        xpEditor.ReloadNamespaces();
                        dsNamepsace.AcceptChanges();
                        CacheNamespaceSettings();
                    }
                    string resultRtf = "";
                    ArrayList names = null;
                    // Marks the editor as being rewritten by this method. Only the normal path
                    // resets it to empty.
                    richXPathEditorBox1.Tag = "x";
                    // Replacing the Rtf below resets the caret, so the cached position is restored
                    // afterwards when it is not -1.
                    int caretPos = boxPos;
                    // Paired with EndUpdate in both the success and the catch branch so the tree
                    // always repaints.
                    treeView1.BeginUpdate();
                    bool isResult = false;
                    try
                    {
                        xpEditor.ClearCsvResultsList();
                        zipEntriesCurrentDocument = null;
                        XmlTester.Form1.RegisterXmlForm(this);
                        isResult = xpEditor.evalXpath(richXPathEditorBox1, treeView1, out resultRtf, variableTable,
                                                        variablePathTable, true, out names);
                        xmlEditor.XForm.FormatResultsGridCells();
                        XmlTester.Form1.UnRegisterXmlForm();
                        previousCachedExpression = richXPathEditorBox1.Text;
                        treeView1.EndUpdate();
                    }
                    catch (Exception ex)
                    {
                        treeView1.EndUpdate();
                        XmlTester.Form1.UnRegisterXmlForm();
                        richXPathEditorBox1.Tag = "";
                        statusBox2.Text = ex.Message;
                        return mode;
                    }
                    richXPathEditorBox1.Rtf = resultRtf;
                    if (caretPos > -1)
                    {
                        richXPathEditorBox1.SelectionStart = caretPos;
                    }
                    richXPathEditorBox1.Tag = "";

                    // A node-name answer switches intellisense to node mode and is not counted as
                    // a result, so the count label shows 0.
                    if (names.Count > 0)
                    {
                        //  The expression returned node names for intellisense
                        mode = XmlTester.XmlForm.IntelliMode.Nodes;
                        isResult = false;
                        isNamesResult = true;
                        FillGridNodeList(names);
                        // The first non-empty name list becomes the previous list. After that, the
                        // previous list is replaced only when nothing was deleted, both lists
                        // differ in count and first item, and the character before the caret is
                        // not '@'.
                        if (prevCachedNodeNames.Count == 0)
                        {
                            prevCachedNodeNames = cachedNodeNames;
                        }
                        else if (cachedNodeNames.Count > 0 && deletedText == "")
                        {
                            if (prevCachedNodeNames.Count != cachedNodeNames.Count && prevCachedNodeNames[0] != cachedNodeNames[0])
                            {
                                if (cachedNodeNames.Count > 0 && names.Count > 0)
                                {
                                    if (cachedNodeNames.Count != names.Count && cachedNodeNames[0] != names[0])
                                    {
                                        if (boxPos > 0 && richXPathEditorBox1.Text[boxPos - 1] != '@')
                                        {
                                            prevCachedNodeNames = cachedNodeNames;
                                        }
                                    }
                                }
                            }
                        }
                        cachedNodeNames = names;
                    }
                    else
                    {
                        // names now refers to the same list object as cachedNodeNames, not a copy,
                        // so clearing names below also clears that list.
                        names = cachedNodeNames;
                        if (richXPathEditorBox1.TextLength > 0)
                        {
                            DataTable resultTable = xpHandler.ResultTable;
                            string exprText = richXPathEditorBox1.Text;
                            // Keeps only the text up to and including the caret, so characters
                            // typed after it do not count. With "/a/b/c" and the caret at 3 this
                            // gives "/a/b". A caret of -1 leaves an empty string.
                            if (caretPos + 1 < richXPathEditorBox1.TextLength)
                            {
                                exprText = richXPathEditorBox1.Text.Remove(caretPos + 1);
                            }
                            exprText = exprText.TrimEnd();
                            bool endsWithStep = false;     //  Expression ends with a bare '/'
                            if (exprText != "")
                            {
                                // True only when the last non-blank character is '/' and the one
                                // before it is not a letter, digit, hyphen, ']', ')' or non-ASCII
                                // character. So "/" and "//" count as a bare step, but "a/" does
                                // not.
                                endsWithStep = exprText[exprText.Length - 1] == '/';
                                if (exprText.Length > 1)
                                {
                                    string prevChar = exprText[exprText.Length - 2].ToString();
                                    if (Regex.IsMatch(prevChar, @"[a-zA-Z0-9-\]\)]|[^\x00-\x7F]"))
                                    {
                                        endsWithStep = false;
                                    }
                                }
                            }

                            if (resultTable.Rows.Count > 0)
                            {
                                // Column 2 of the first result row holds the node description; a
                                // document node there, or a bare step, means the child names of
                                // the current path should be offered.
                                string firstResult = resultTable.Rows[0].ItemArray[2].ToString();
                                if (firstResult.Contains(": Document") || endsWithStep)
                                {
                                    if (treeView1.Nodes.Count > 0)
                                    {
                                        names.Clear();
                                        ArrayList childNames = new ArrayList();
                                        // Appending "*" asks for the child node names of the
                                        // current path; only the first entry returned is kept.
                                        xpEditor.GetNames(richXPathEditorBox1.Text + "*", ref childNames, true, false);
                                        names.Add(childNames[0]);
                                        prevCachedNodeNames = cachedNodeNames;
                                        cachedNodeNames = names;
                                        FillGridNodeList(names);
                                        mode = XmlTester.XmlForm.IntelliMode.Nodes;
                                    }
                                    else
                                    {
                                        mode = ClearGridNodeList();
                                        isNamesResult = false;
                                    }
                                }
                                else
                                {
                                    mode = ClearGridNodeList();
                                    isNamesResult = false;
                                }
                            }
                            else
                            {
                                // With no result rows, the full editor text is checked rather than
                                // the text cut at the caret.
                                char lastChar = richXPathEditorBox1.Text[richXPathEditorBox1.TextLength - 1];
                                if (lastChar == '/' || lastChar == '[')
                                {
                                    mode = ClearGridNodeList();
                                    isNamesResult = false;
                                }
                            }
                        }
                    }

                    if (!isResult)
                    {
                        xForm.SetXPathCountLabel("0");
                    }
                    else
                    {
                        xForm.SetXPathCountLabel(xpEditor.ResultCount.ToString());
                        // The expression is saved only when it produced a result and the caller
                        // asked for it.
                        if (updateExpressionList)
                        {
                            SaveExpression();
                        }
                    }
                    treeInstance.SetContextNode(xpEditor.ContextElementIndex, treeView1.Nodes[0]);
                    SelectTopResultNode();
                }
            }
            catch { }
            return mode;
        }

        /// <summary>
        /// Compares the prefixes in the namespace data set with those in the current
        /// XPath Editor setup.  Where all prefixes are known, changed namespace values
        /// are taken from the current setup.  Returns true if any value was changed.
        /// </summary>
        /// <param name="dsNew"></param>
        /// <returns></returns>
        private bool TestUris(DataSet dsNew)
        {
            // okay stays true only when the row count equals the prefix table count and every row
            // key (column 2) is in it. diff becomes true only when a row value (column 1) is
            // overwritten.
            bool diff = false;
            bool okay = true;
            DataTable dt = dsNew.Tables[0];
            cachedSourceNamespaceAl.Clear();
            int defaultIndex = -1;
            if (newPrefix.Count != dt.Rows.Count)
            {
                okay = false;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string prefixKey = dt.Rows[i].ItemArray[2].ToString();
                string prefixValue = dt.Rows[i].ItemArray[1].ToString();

                // The first row with an empty value is the default namespace; its value becomes
                // "dft", and so does its cached original unless "dft" is already a cached prefix.
                if (defaultIndex < 0)
                {
                    if (prefixValue == string.Empty)
                    {
                        defaultIndex = i;
                    }
                }
                cachedSourceNamespaceAl.Add(prefixValue);

                if (!newPrefix.Contains(prefixKey))
                {
                    okay = false;
                }
            }

            if (defaultIndex > -1)
            {
                dt.Rows[defaultIndex][1] = "dft";
                if (!cachedSourceNamespaceAl.Contains("dft"))
                {
                    cachedSourceNamespaceAl[defaultIndex] = "dft";
                }
            }

            if (okay)
            {
                try
                {
                    // Each row value that differs from the prefix table is replaced by the table
                    // value, including a row just set to "dft". Lookup failures are ignored.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string prefixKey = dt.Rows[i].ItemArray[2].ToString();
                        string prefixValue = dt.Rows[i].ItemArray[1].ToString();
                        if (newPrefix[prefixKey].ToString() != prefixValue)
                        {      //  Skips set up for new instances
                            dt.Rows[i][1] = newPrefix[prefixKey].ToString();    //  and sets new
                            diff = true;
                        }
                    }
                }
                catch { }
            }
            return diff;
        }

        #endregion

        #region Populate and update Node List in source intellisense

        /// <summary>
        /// Removes the selected element index
        /// </summary>
        /// <param name="dataGridView"></param>
        private void ClearNodeGridSelection(DataGridView dataGridView)
        {
            // Selecting cell 0,0 and then clearing leaves no highlighted row. This needs at least
            // one row, and the grid is left in programmatic edit mode.
            dataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
            dataGridView.Rows[0].Cells[0].Selected = true;
            dataGridView.ClearSelection();
        }

        private void ClearDataGridSelection(DataGridView dgv)
        {
            // A grid with no rows throws here; this is ignored, and the edit mode is then not
            // restored.
            try
            {
                dgv.EditMode = DataGridViewEditMode.EditProgrammatically;
                dgv.Rows[0].Cells[0].Selected = true;
                dgv.ClearSelection();
                dgv.Refresh();
                // Returns the grid to normal keystroke or F2 editing once the selection is
                // cleared.
                dgv.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
                dgv.ClearSelection();
            }
            catch { }
        }

        #endregion

        #region UI processing routines
        private static string GetShortCompFileName(string fileName)
        {
            // Keeps the text after the last '/'. "word/document.xml" gives "document.xml"; a name
            // with no '/' comes back unchanged.
            string shortName = fileName.Remove(0, (fileName.LastIndexOf("/") + 1));
            return shortName;
        }

        /// <summary>
        /// Returns an ListViewItem array to use in the shortcuts editor
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private ListViewItem[] PopulateNodeListViewArray(ArrayList nodes)
        {
            ListViewItem[] items = new ListViewItem[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
            {
                // The text comes from ToString, and the Tag keeps the original object for use on
                // selection.
                ListViewItem item = new ListViewItem(nodes[i].ToString());
                item.Tag = nodes[i];    //  Stores the path element index
                items[i] = item;
            }
            return items;
        }

        /// <summary>
        /// Same as FillGridNodeList, but leaves the intellisense mode unchanged.
        /// </summary>
        private void ManFillGridNodeList(ArrayList nodes)
        {
            ListViewItem[] items = PopulateNodeListViewArray(nodes);
            this.listIntelliView1.ForeColor = SystemColors.ControlText;
            if (listIntelliView1.Items.Count > 0)
            {
                listIntelliView1.Items.Clear();
            }
            listIntelliView1.Items.AddRange(items);
        }

        /// <summary>
        /// Clears the intellisense list, fills it with the given
        /// node names and sets the intellisense mode to nodes
        /// </summary>
        private void FillGridNodeList(ArrayList nodes)
        {
            ListViewItem[] items = PopulateNodeListViewArray(nodes);
            this.listIntelliView1.ForeColor = SystemColors.ControlText;
            if (listIntelliView1.Items.Count > 0)
            {
                listIntelliView1.Items.Clear();
            }
            listIntelliView1.Items.AddRange(items);
            // Filling the list always switches intellisense to node mode.
            xForm.ActiveIntelliMode = XmlTester.XmlForm.IntelliMode.Nodes;
        }

        /// <summary>
        /// Used by ObjectList display of pre-existing items 
        /// populated by resolving function invocations etc.
        /// </summary>
        /// <param name="lis"></param>
        private void FillGridNodeList(ListViewItem[] lis)
        {
            this.listIntelliView1.ForeColor = SystemColors.ControlText;
            if (listIntelliView1.Items.Count > 0)
            {
                listIntelliView1.Items.Clear();
            }
            listIntelliView1.Items.AddRange(lis);
            xForm.ActiveIntelliMode = XmlTester.XmlForm.IntelliMode.Nodes;
        }

        #endregion
    }
}
