/*
 * Hosts an XML editor and the services around it: recent-file lists kept on disk, compiled schema
 * sets for input documents and XSLT output, transform report documents, and path and painting
 * helpers. Recent entries flow from the editor into AddToList or AddToRecentFiles, are saved
 * through StoreList or SaveRecentFilesArray, and come back through LoadList or LoadRecentFiles,
 * while a watcher reloads recentfiles.txt when it changes. Schema requests go through
 * InvokeGetSchemaSet, which runs GetSchemaSet on a pool thread and keeps per-side caches in fields
 * that updateCaches fills. Static counters and result collections are shared with asynchronous
 * callbacks and guarded by Interlocked and locks. The constructor only loads settings, so
 * InitializeFormComponents and NewXmlEditor must run before members that touch controls or
 * xmlEditor1.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Text;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using FlexPath;
using ionic.utils.zip;
using System.Management;
using net.xmlcatalog;
using System.Drawing.Printing;

namespace XmlTester
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Namespace of every element the report builders create. It is bound to the cwb prefix, so
        /// readers of a report must match on this URI rather than on the prefix.
        /// </summary>
        private const string reportNamespace = @"http://www.talmetor.com/2010/XSLTreport";
        /// <summary>
        /// Marker substring that identifies temporary navigation files. Any path containing it is
        /// looked up in tempFileLookupList to recover the recorded path before it is compared or
        /// stacked.
        /// </summary>
        private const string TEMPCWPATH = "cw-tmp-dir-";
        /// <summary>
        /// CallbackMethod increments this from worker threads through Interlocked.
        /// callbackErrorCounter counts the subset whose result text contains "Error:".
        /// </summary>
        private static int callbackCounter = 0;
        private static int callbackErrorCounter = 0;
        /// <summary>
        /// Counterparts used by CallbackMethodAll. The error count rises when a result carries
        /// XSDFail after its first pipe or when EndInvoke throws.
        /// </summary>
        private static int callbackCounterXml = 0;
        private static int callbackErrorCounterXml = 0;
        private static int xmlEditorFontSize = 18;
        private static RtfFormatter.RtfFont xmlEditorFontType = RtfFormatter.RtfFont.Consolas;
        private static bool progressInterruptedXml = false;
        private static int progressCounterXml = 0;
        private static int progressCachedCallBackNumberXml = 0;
        /// <summary>
        /// WriteOutputReportXmlToFile uses this as the numeric prefix of the report file name. Each
        /// distinct value writes its own report, and a repeated value replaces the earlier file.
        /// </summary>
        public static int TransformRetryCount = 0;
        /// <summary>
        /// Maps a temporary file path, one containing TEMPCWPATH, to the path recorded for it.
        /// isNewWebBrowserPath translates through it when the key exists. pushNonTempFilesOnStack
        /// translates without a guard, so any temporary path pushed must already be a key.
        /// </summary>
        private static Dictionary<string, string> tempFileLookupList = new Dictionary<string, string>();
        private static Dictionary<string, string> permFileLookupList = new Dictionary<string, string>();
        /// <summary>
        /// When true, GetSchemaSet adds the XAML presentation schema from the resource xsds folder
        /// on its next rebuild. Changing the flag does not itself make the cached sets count as
        /// stale.
        /// </summary>
        public static bool IncludeXamlSchema = false;
        private static XmlForm currentXmlEditor = null;

        /// <summary>
        /// GetSchemaSet does not compile schemas with this target namespace one by one. Finding
        /// such a schema sets XsltLiteralResultElement.
        /// </summary>
        public static string xsltNamespace = @"http://www.w3.org/1999/XSL/Transform";
        private System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
        private System.Diagnostics.Stopwatch delayWatch = new System.Diagnostics.Stopwatch();
        private AsyncContext _myTaskContext = null;
        private AsyncContext _myTaskContextAll = null;
        private System.Windows.Forms.Timer timerXmlTester = new System.Windows.Forms.Timer();
        private bool forcedClose = false;
        private List<string> primaryKeyChecker = new List<string>(10);
        private static int itemCounter;
        private Dictionary<string, int> OutputFileIndexs = new Dictionary<string, int>();
        private static int filePositionIndex;
        private string currentReportPath = "";
        private bool alreadyLoadedFileList = false;
        private bool doublebufferingSet = false;
        private string recentFileDataName = "\\recentInput3.dat";
        private string recentXsltDataName = "\\recentXslt4.dat";
        private string recentXPathDataName = "\\recentXpath5.dat";
        private int total5count = 0;
        private int groupCount = 0;
        private int compressedGroupCount = 0;
        private bool useCustomSearch = false;
        private double totalFileSize = 0;
        private int groupColorIndex = -1;
        private Color groupColor = Color.DarkSlateBlue;
        private string licenseEmail = "";
        private string licenseKey = "";
        private string licenseType = "";
        private string licenseExpiry = "";
        private Color myNearBlack = Color.FromArgb(20, 20, 20);

        private string tempLeftWebBrowserNavFile = "";
        private string tempRightWebBrowserNavFile = "";

        private bool refreshSchemaDirty = false; 

        public bool XsltIsVersion1 = true;

        private int listView3selectedRecolor = -1;

        /// <summary>
        /// Back and forward histories for the two browser panes. pushNonTempFilesOnStack stores
        /// recorded paths and skips a push equal to the top, and ManageTempZipFiles reads the depth
        /// of the back stacks.
        /// </summary>
        private Stack<string> stack1urlFWD = new Stack<string>();
        private Stack<string> stack1urlBACK = new Stack<string>();
        private Stack<string> stack2urlFWD = new Stack<string>();
        private Stack<string> stack2urlBACK = new Stack<string>(); //two web browser control back/fwd navigation

        private Stack<string> stackXsltUrlFWD = new Stack<string>();
        private Stack<string> stackXsltUrlBACK = new Stack<string>(); //for one web browser control back/fwd navigation

        private bool inhibitPreview = false;

        private ListViewItem currentOnlyRecentFile = null;

        private string lv1Cache = "x";
        private string lv2Cache = "x";
        private string lvP6Cache = "x";

        private Dictionary<string, int> exportedInputFileIndexes = new Dictionary<string, int>();
        private Dictionary<string, int> exportedResultDocFileIndexes = new Dictionary<string, int>();

        private string cachedGroupKey = "";

        private TreeNode currentNode = null;

        /// <summary>
        /// Namespace and path pairs that the input and output schema sets were last built from.
        /// GetSchemaSet compares the current validator table against them row by row to decide
        /// whether a rebuild is needed.
        /// </summary>
        private List<String[]> cachedInUriList = null;
        private List<String[]> cachedOutUriList = null;

        /// <summary>
        /// Compiled schema sets for the input side and for the XSLT output side. InvokeGetSchemaSet
        /// reuses them until a recompile is forced; each is null until its first successful build.
        /// </summary>
        private XmlSchemaSet xmlSchemasIn = null;
        private XmlSchemaSet xmlSchemasOut = null;

        /// <summary>
        /// Maps each substitution-group head to the global elements that name it. GetSchemaSet
        /// collects the map while walking the schemas and rebuilds it together with the schema set.
        /// </summary>
        private Dictionary<XmlQualifiedName, List<XmlSchemaElement>> xmlSubGroupIn = null;
        private Dictionary<XmlQualifiedName, List<XmlSchemaElement>> xmlSubGroupOut = null;

        /// <summary>
        /// The validator tables share the five-column row layout read by AddUriPaths and
        /// GetSchemaUriList: found flag, prefix, namespace URI, file name, full path. Only columns
        /// 2 and 4 feed schema loading.
        /// </summary>
        private DataTable inputValidatorTable = null;
        private DataTable resourceXsdTable = null;
        private DataTable outputValidatorTable = null;

        private DataTable inputXsdLocationTable = null;
        private DataTable outputXsdLocationTable = null;

        /// <summary>
        /// updateCaches clears the matching flag when that side has just been rebuilt.
        /// </summary>
        private bool inputSchemaSetDirty = true;
        private bool outputSchemaDirty = true;
        /// <summary>
        /// A non-empty value makes GetSchemaSet return null at once for that side unless a
        /// recompile is forced, so a failing schema set is not rebuilt on every request.
        /// HandleSchemaCompileError and the general catch in GetSchemaSet set it.
        /// </summary>
        private string schemaSetCompileErrorIn = "";
        private string schemaSetCompileErrorOut = "";
        /// <summary>
        /// Records whether each side was built under the XSLT 1 setting. GetSchemaSet rebuilds that
        /// side when storedSettings.IsXsltVersion1 no longer matches.
        /// </summary>
        private bool schemaInIsXslt1Based = false;
        private bool schemaOutIsXslt1Based = false;
        /// <summary>
        /// Line, position and source URI of the first compile error on each side, built by
        /// HandleSchemaCompileError.
        /// </summary>
        private XmlParseError schemaSetParseErrIn = null;
        private XmlParseError schemaSetParseErrOut = null;

        /// <summary>
        /// Deduplicated global and nested elements of each side, in discovery order.
        /// schemaElementInPointers and schemaElementOutPointers map namespace#name keys to indexes
        /// in these lists.
        /// </summary>
        private List<XmlSchemaObject> xseListIn = null;
        private List<XmlSchemaObject> xseListOut = null;
        private List<XmlSchemaAttribute> xsaListIn = null;
        private List<XmlSchemaAttribute> xsaListOut = null;

        private bool xsltLiteralResultElement = false;

        /// <summary>
        /// Catalog state read by GetSchemaSet. xsdCatalogUris maps a root namespace to a catalog
        /// path, and a rebuild follows when the editor's root namespace differs from a non-empty
        /// xsdCatalogLoadedNamespace.
        /// </summary>
        private string xsdCatalogLoadedNamespace = "";
        private Dictionary<string, string> xsdCatalogUris = null;

        private AsyncContext _schemaSyncContext = null;

        /// <summary>
        /// cachedSchemas_ValidationEventHandler fills this during XmlSchemaSet.Compile. It is
        /// replaced by a new list before each compile, and only its first entry is recorded as the
        /// side's error.
        /// </summary>
        private List<XmlSchemaException> SchemaCompileErrorList = null;

        private XmlTestType currentXmlTestType = XmlTestType.NotSet;

        public enum XmlTestType
        {
            SchemaLocationInput,
            SchemaLocationOutput,
            SchemaLocationResource,
            XSDinput,
            XSDoutput,
            DTD,
            WellFormed,
            NotSet
        }

        private bool isShortcutHelp = false;

        public enum ViewerSelection
        {
            HTML = 0,
            XML = 1,
            XPath1 = 2,
            Xpath2B = 3,
            Xpath2SA = 4
        }

        private MainPanelType currentMainPanel = MainPanelType.Configuration;

        private CheckAllState currentCheckAllState = CheckAllState.notSet;

        public enum MainPanelType
        {
            Configuration,
            Editor,
            Logs,
            None
        }

        private enum ClearItemState
        {
            Yes = 0,
            No = 1
        }

        public enum NavigatePage
        {
            Left,
            Right,
            Both
        }

        private enum RecentFilesType
        {
            None = 0,
            XSLT = 1,
            XPath = 2,
            Input = 3
        }

        public enum EditorType
        {
            NotKnown = 0,
            Editor1 = 1,
            Editor2 = 2,
            XsltEditor = 3,
            ParamsEditor = 4
        }

        public enum FolderTreeNodeType
        {
            RootFolder = 0,
            FullFolder = 1,
            EmptyFolder = 2,
            ZipFolder = 3,
            ZipSubFolder = 4,
            EmptyZipSubFolder = 5,
            ErrorFolder = 6,
            XPathGroupFolder = 7,
            ProcessedFolder = 8
        }

        private enum CheckAllState
        {
            notSet,
            all,
            none
        }

        private int folderTreeExpansion = 0;
        private XmlEditor xsltEditor;
        private XmlEditor xmlEditor1;
        private XmlEditor xmlEditor2;
        private XmlEditor paramsEditor;
        private XmlFormHost paramsForm;
        private XmlFormHost extXsltForm;

        private System.Windows.Forms.Timer timerInitControls;
        private PanelManagement panelManager;
        public System.Windows.Forms.ListView listViewP5;
        public System.Windows.Forms.ListView listViewP6;
        private System.Windows.Forms.Panel xsltPanel1;
        private System.Data.DataSet xsltParamDataSet;
        private RunArguments runtimeArgs;
        private bool continueApp;
        private System.ComponentModel.ComponentResourceManager formResources;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Timer invokeTimer;
        private System.Windows.Forms.Button button6;
        private System.Windows.Forms.Control printPreviewPage;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.TextBox textBox16;
        private System.Windows.Forms.TextBox textBox17;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.TextBox textBox18;
        private System.Windows.Forms.TabPage tabPage6;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.TextBox textBox30;
        public XmlFileInfo OpenedFileInfo;
        private static DataGridView gridToClear = null;
        private static System.Windows.Forms.Timer clearGridTimer = null;
        private ImageList imageList2;
        private System.Windows.Forms.Timer timer2;
        private int progressCounter = 0;
        private int progressCachedCallBackNumber = 0;
        private bool progressInterrupted = false;
        private BackgroundWorker backgroundWorker1;
        private BackgroundWorker backgroundWorker2;
        /// <summary>
        /// RegisterXmlForm sets this and UnRegisterXmlForm clears it.
        /// CloneCurrentDocWithRegisteredForm does nothing while it is null.
        /// </summary>
        private static FlexPath.SlimFlex registeredSlimflex = null;
        /// <summary>
        /// Rebuilt from the reference text each time UpdateReferenceList runs and exposed through
        /// DtdListStatic; null until the first run.
        /// </summary>
        private static Dictionary<string, string> dtdListStatic = null;
        /// <summary>
        /// UpdateAllLoadedUris merges these keys into allLoadedUris first.
        /// </summary>
        private Dictionary<string, byte> inputLoadedUris = null;
        /// <summary>
        /// URIs that AddToTargetTable has already placed in a table. The list must exist before
        /// that method runs, because with a null list every add ends in its catch and no row is
        /// written.
        /// </summary>
        private List<string> addedTableUris = null;
        //For two-folder section
        private string strTransactionFreq;
        private string strTransactionTime;
        private string strTransactionDate;
        private DateTime dateOfLastTransaction;
        private FileNameAndIndex[] errorTreeFilesList = null;
        /// <summary>
        /// Last documents made by CreateReportDocElement and by CreateXsdReportDocElement.
        /// </summary>
        private XmlDocument cachedReportDoc = null;
        private XmlDocument cachedXsdReportDoc = null;
        /// <summary>
        /// Each report-document creation replaces this, so it holds the cwb binding for whichever
        /// report was started last.
        /// </summary>
        private XmlNamespaceManager reportDocNamespaces = null;
        /// <summary>
        /// Persisted recent-entry lists. Every entry is a one-character marker ('*' pinned, '!'
        /// XPath group, '-' ordinary) followed by the path, and the adding methods choose a list by
        /// the ListView's Name.
        /// </summary>
        private List<string> recentFilesToSave = null;
        private List<string> recentFilesLoaded = null;
        private List<string> recentXsltToSave = null;
        private List<string> recentXsltLoaded = null;
        private List<string> recentXPathToSave = null;
        private List<string> recentXPathLoaded = null;
        private ListViewItem[] lvArray;
        private List<FileNameAndIndex> allLoadedFilesList = null;
        private List<string>[] cachedSearches = null;
        private List<string>[] cachedCompressedSearches = null;
        private int loadedFileIndex;
        private Font fileListItalicFont = null;
        private DateTime dateOfBatch = DateTime.MinValue;
        private int elapsedTime;
        private System.Windows.Forms.Timer compileTimer;
        private bool compileCancelled = false;
        private System.Windows.Forms.Timer timer4;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.ImageList imageList3;
        private System.Windows.Forms.ImageList imageList4;
        private System.Windows.Forms.ImageList imageList5;
        private System.Windows.Forms.ImageList imageList6;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem6;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
        private AppContext cachedApp;
        private SubmitStateInterpreter stateInterpreter;
        private static int itemCounterXml;
        private static int itemSum;
        private static int fileSum;
        /// <summary>
        /// The async callbacks append result strings under a lock on SyncRoot, because the
        /// callbacks finish on thread-pool threads.
        /// </summary>
        private static StringCollection callbackResults;
        private static StringCollection callbackResultsXml;
        public static StringCollection extXslFunctionOutput;
        private Dictionary<string, FileNameAndIndex> fileIndexList;
        private int totalElapsedtime;
        private PropertiesClass storedSettings;
        private UserOptions userOptions;
        private string dataPathO;
        private System.Windows.Forms.Panel xmlPanel1;
        private System.Windows.Forms.Panel xmlPanel2;
        /// <summary>
        /// In-memory mirror of recentfiles.txt. LoadList rebuilds it, AddToList and AddToListMulti
        /// cap it at 30 entries, and StoreList writes it back as one FileValue line per entry.
        /// </summary>
        private List<RecentFile> onlyRecentFiles;
        /// <summary>
        /// Watches recentfiles.txt so that changes to the file reload the list, batched through
        /// watcherChangedTimer.
        /// </summary>
        private FileSystemWatcher fileWatcher;
        private System.Windows.Forms.Timer watcherChangedTimer;
        private System.Windows.Forms.Timer fileWatchTimer;
        private FormPrintPreview formPrintPreview;
        public static string ExportPathLatest;
        private List<int> ZipContainerGroupIndexes;
        private System.Windows.Forms.Timer treeSelectTimer;
        private Dictionary<string, int> schemaElementInPointers;
        private Dictionary<string, int> schemaElementOutPointers;
        /// <summary>
        /// Target namespaces seen in the last build of each side. UpdateAllLoadedUris merges them
        /// into allLoadedUris.
        /// </summary>
        private Dictionary<string, byte> schemaInLoadedUris;
        private Dictionary<string, byte> schemaOutLoadedUris;
        private Dictionary<string, byte> allLoadedUris;
        private System.Windows.Forms.Label cachedHighlightTabLabel;
        private OnlyXml.FrmOnlyXml topLevelForm;

        /// <summary>
        /// Only prepares resources, the file info and the settings; args is not read here. The
        /// controls are built later through InitializeFormComponents.
        /// </summary>
        public Form1(string[] args)
        {
            formResources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            OpenedFileInfo = new XmlFileInfo();
            InitialiseForm();
            ExportPathLatest = "";
            fileListItalicFont = null;
        }
       
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.invokeTimer = new System.Windows.Forms.Timer(this.components);
            this.button6 = new System.Windows.Forms.Button();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.textBox16 = new System.Windows.Forms.TextBox();
            this.textBox17 = new System.Windows.Forms.TextBox();
            this.label20 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.textBox18 = new System.Windows.Forms.TextBox();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.textBox30 = new System.Windows.Forms.TextBox();
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.imageList6 = new System.Windows.Forms.ImageList(this.components);
            this.imageList5 = new System.Windows.Forms.ImageList(this.components);
            this.imageList4 = new System.Windows.Forms.ImageList(this.components);
            this.imageList3 = new System.Windows.Forms.ImageList(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorker2 = new System.ComponentModel.BackgroundWorker();
            this.timer4 = new System.Windows.Forms.Timer(this.components);
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "white-square.png");
            // 
            // invokeTimer
            // 
            this.invokeTimer.Interval = 1;
            // 
            // button6
            // 
            this.button6.Location = new System.Drawing.Point(922, 484);
            this.button6.Name = "button6";
            this.button6.Size = new System.Drawing.Size(112, 35);
            this.button6.TabIndex = 11;
            this.button6.Text = "Start";
            this.button6.UseVisualStyleBackColor = true;
            this.button6.Click += new System.EventHandler(this.button2_Click);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.textBox16);
            this.groupBox5.Controls.Add(this.textBox17);
            this.groupBox5.Controls.Add(this.label20);
            this.groupBox5.Controls.Add(this.label21);
            this.groupBox5.Controls.Add(this.label22);
            this.groupBox5.Controls.Add(this.textBox18);
            this.groupBox5.Location = new System.Drawing.Point(872, 57);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(165, 120);
            this.groupBox5.TabIndex = 39;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Results";
            // 
            // textBox16
            // 
            this.textBox16.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox16.ForeColor = System.Drawing.Color.OliveDrab;
            this.textBox16.Location = new System.Drawing.Point(70, 24);
            this.textBox16.Name = "textBox16";
            this.textBox16.Size = new System.Drawing.Size(46, 13);
            this.textBox16.TabIndex = 20;
            // 
            // textBox17
            // 
            this.textBox17.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox17.ForeColor = System.Drawing.Color.Firebrick;
            this.textBox17.Location = new System.Drawing.Point(68, 43);
            this.textBox17.Name = "textBox17";
            this.textBox17.Size = new System.Drawing.Size(47, 13);
            this.textBox17.TabIndex = 19;
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(13, 22);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(51, 13);
            this.label20.TabIndex = 18;
            this.label20.Text = "Success:";
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(17, 43);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(26, 13);
            this.label21.TabIndex = 17;
            this.label21.Text = "Fail:";
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(30, 69);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(85, 13);
            this.label22.TabIndex = 16;
            this.label22.Text = "Items Processed";
            // 
            // textBox18
            // 
            this.textBox18.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox18.Location = new System.Drawing.Point(33, 85);
            this.textBox18.Name = "textBox18";
            this.textBox18.Size = new System.Drawing.Size(82, 13);
            this.textBox18.TabIndex = 14;
            // 
            // tabPage6
            // 
            this.tabPage6.Location = new System.Drawing.Point(0, 0);
            this.tabPage6.Name = "tabPage6";
            this.tabPage6.Size = new System.Drawing.Size(200, 100);
            this.tabPage6.TabIndex = 0;
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 2;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 2;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel4.Size = new System.Drawing.Size(200, 100);
            this.tableLayoutPanel4.TabIndex = 0;
            // 
            // textBox30
            // 
            this.textBox30.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox30.Font = new System.Drawing.Font("Lucida Console", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox30.Location = new System.Drawing.Point(3, 3);
            this.textBox30.Multiline = true;
            this.textBox30.Name = "textBox30";
            this.textBox30.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox30.Size = new System.Drawing.Size(547, 446);
            this.textBox30.TabIndex = 1;
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList2.Images.SetKeyName(0, "doc-export-ok2.png");
            // 
            // imageList6
            // 
            this.imageList6.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList6.ImageStream")));
            this.imageList6.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList6.Images.SetKeyName(0, "down.png");
            // 
            // imageList5
            // 
            this.imageList5.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList5.ImageStream")));
            this.imageList5.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList5.Images.SetKeyName(0, "1-leftarrow4.png");
            // 
            // imageList4
            // 
            this.imageList4.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList4.ImageStream")));
            this.imageList4.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList4.Images.SetKeyName(0, "1-error.png");
            // 
            // imageList3
            // 
            this.imageList3.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList3.ImageStream")));
            this.imageList3.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList3.Images.SetKeyName(0, "left3.png");
            // 
            // timer2
            // 
            this.timer2.Interval = 3000;
            // 
            // timer4
            // 
            this.timer4.Interval = 10;
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox1.Location = new System.Drawing.Point(0, 0);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(388, 25);
            this.richTextBox1.TabIndex = 0;
            this.richTextBox1.Text = "";
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            this.toolStripMenuItem6.Padding = new System.Windows.Forms.Padding(0);
            this.toolStripMenuItem6.Size = new System.Drawing.Size(258, 20);
            this.toolStripMenuItem6.Text = "HP LaserJet CP150n 12345-678";
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            this.toolStripMenuItem7.Size = new System.Drawing.Size(258, 22);
            this.toolStripMenuItem7.Text = "Laser Printer 222 \\\\newest 123.4589";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LightSteelBlue;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(1350, 772);
            this.ForeColor = System.Drawing.Color.White;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(680, 400);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Print Preview";
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);
        }
        #region Method Definitions

        public AppContext CachedAppContext
        {
            get
            {
                return cachedApp;
            }
        }


        public PropertiesClass FormProperties
        {
            get
            {
                return storedSettings;
            }
        }

        public OnlyXml.FrmOnlyXml TopLevelForm
        {
            get
            {
                return topLevelForm;
            }
            set
            {
                topLevelForm = value;
            }
        }

        /// <summary>
        /// Probes for the ink editing component by building a tiny MyInkedit. A failure in
        /// construction, or its Error flag, sets inkError. On failure msg gets an explanation
        /// chosen from Environment.OSVersion; on success the probe control is disposed and msg
        /// stays empty.
        /// </summary>
        public static void TestInkEdit(out bool inkError, out string stackMsg, out string msg)
        {
            msg = "";
            stackMsg = "";
            inkError = false;
            MyInkedit tempInkEdit = null;
            try
            {
                tempInkEdit = new MyInkedit();
                tempInkEdit.Size = new System.Drawing.Size(10, 6);
                tempInkEdit.Text = "Checking Environment...";
                tempInkEdit.HideSelection = false;
                inkError = tempInkEdit.Error;
            }
            catch (Exception catchEx)
            {
                inkError = true;
                stackMsg = catchEx.StackTrace;
            }
            if (inkError)
            {
                msg = "Error accessing Tablet PC Component: inked.dll\r\n\r\n";
                OperatingSystem os = Environment.OSVersion;
                Version ver = os.Version;
                string windowsVer = "Windows ";
                // Major 5 with minor 0 is reported as unsupported, and any other 5.x gets the
                // download hint. For 6.x both branches add the same instructions, so version 6.1
                // tells the user to tick Tablet PC Components and restart. Any other major leaves
                // only the first line of msg.
                switch (ver.Major)
                {
                    case 3:
                        windowsVer = windowsVer + "NT 3.51";
                        msg += "Sorry. Operating system: " + windowsVer + " not supported.";
                        break;
                    case 4:
                        windowsVer = windowsVer + "NT 4.0";
                        msg += "Sorry. Operating system: " + windowsVer + " not supported.";
                        break;
                    case 5:
                        if (ver.Minor == 0)
                        {
                            windowsVer = windowsVer + "2000";
                            msg += "Sorry. Operating system: " + windowsVer + " not supported.";
                        }
                        else
                        {   //xp
                            windowsVer = windowsVer + "XP";
                            msg += "Sorry, unable to find components that XMLQuire needs for WindowsXP\r\n\r\nPlease make sure you downloaded and installed the WindowsXP msi file for XMLQuire";
                        }
                        break;
                    case 6:
                        if (ver.Minor == 0)
                        {
                            windowsVer = windowsVer + "Vista";

                        }
                        else
                        {
                            windowsVer = windowsVer + "7";
                        }
                        msg += "Please use Control Panel > Turn features on or off\r\nand tick the Tablet PC Components check-box.\r\n\r\nThen, restart Windows and run " + Application.ProductName + " again\r\n";
                        break;
                    default:
                        windowsVer = windowsVer + "Unknown";
                        break;
                }
            }
            else tempInkEdit.Dispose();
        }
        public System.ComponentModel.ComponentResourceManager FormResources
        {
            get { return formResources; }
        }

        /// <summary>
        /// Builds the designer controls. It is the only route to InitializeComponent, so callers
        /// must invoke it after construction and before using any control.
        /// </summary>
        public void InitializeFormComponents()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Builds a parallelogram slanted by 6 pixels. For r = (0,0,50,20) the points are (0,0),
        /// (44,0), (50,20) and (6,20). Point type 0 starts the figure and type 1 draws a line to
        /// each following point, as GDI+ path point types define.
        /// </summary>
        private static System.Drawing.Drawing2D.GraphicsPath AdjustButtonRegions(System.Drawing.Rectangle r)
        {
            //A closed parallelogram.
            // A polygon of four edges, defined by four points
            byte[] b = new byte[4];
            b[0] = 0;
            b[1] = 1;
            b[2] = 1;
            b[3] = 1;

            //   'Location of the points
            System.Drawing.Point[] p = new System.Drawing.Point[4];
            p[0] = new System.Drawing.Point(r.Left, r.Top);
            p[1] = new System.Drawing.Point(r.Left + r.Width - 6, r.Top);
            p[2] = new System.Drawing.Point(r.Left + r.Width, r.Top + r.Height);
            p[3] = new System.Drawing.Point(r.Left + 6, r.Top + r.Height);
            System.Drawing.Drawing2D.GraphicsPath newRegion = new System.Drawing.Drawing2D.GraphicsPath(p, b);
            //  'Assign region.
            return newRegion;
        }
        public static string GetAdjustedAppDataPath()
        {
            // The path is lower-cased, and stripAppDataFromPath compares against this form. Only
            // where case is ignored: elsewhere the lower-cased path is a second folder.
            string ap = Application.UserAppDataPath;
            if (Path.DirectorySeparatorChar == '\\') ap = ap.ToLower();
            return ap;
        }
        /// <summary>
        /// Parent folder of the lower-cased per-version data path. The settings folder, the
        /// resources folder and the skpx library sit under it.
        /// </summary>
        public static string GetAdjustedAppDataDirectory()
        {
            string ap = GetAdjustedAppDataPath();
            ap = Path.GetDirectoryName(ap);
            return ap;
        }


        /// <summary>
        /// Sets dataPathO, which SaveUserOptions writes to, so this must run first. A missing file
        /// gives default options; an unreadable one shows a warning and then falls back to
        /// defaults.
        /// </summary>
        private void LoadUserOptions()
        {
            String bufferedDataPathO = GetAdjustedAppDataDirectory() + @"\settings";
            dataPathO = bufferedDataPathO + @"\cw-options.dat";
            if (File.Exists(dataPathO) == true)
            {
                BinaryFormatter binForm = new BinaryFormatter();
                using (Stream stream = File.OpenRead(dataPathO))
                {
                    try
                    {
                        userOptions = (UserOptions)binForm.Deserialize(stream);
                    }
                    catch (Exception ex)
                    {
                        string msg = "Unable to open: " + dataPathO + "\r\n" + ex.Message;
                        MessageBox.Show(msg, "Get User Options", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        userOptions = new UserOptions();
                    }
                }
            }
            else
            {
                userOptions = new UserOptions();
            }
        }

        /// <summary>
        /// If dataPathO is unset or the settings folder does not exist, the FileStream throws and
        /// the save is silently skipped. In this class only SaveRecentFilesArray creates that
        /// folder.
        /// </summary>
        private void SaveUserOptions()
        {
            try
            {
                BinaryFormatter binForm = new BinaryFormatter();
                Stream stream = new FileStream(dataPathO, FileMode.Create, FileAccess.Write, FileShare.None);
                binForm.Serialize(stream, userOptions);
                stream.Close();
            }
            catch
            {
            }
        }



        /// <summary>
        /// Points SlimFlex at the adjusted data path and builds a fresh settings object and an
        /// AppContext from it. InitialiseXmlHanderClass later replaces cachedApp.
        /// </summary>
        private void InitialiseForm()
        {
            SlimFlex.ResourcePath = GetAdjustedAppDataPath();
            storedSettings = new PropertiesClass();
            cachedApp = new AppContext(storedSettings, false);
        }

        public void setXsdSchemaLocationSettings(Boolean inValue)
        {
            cachedApp.XsdUseSchemaLocation = inValue;

        }

        /// <summary>
        /// Keeps the context's DTD text and the static dictionary in step; updateDtdListStatic
        /// parses the same text.
        /// </summary>
        public void UpdateReferenceList(string strText)
        {
            cachedApp.DtdReferences = strText;
            updateDtdListStatic(strText);
        }

        /// <summary>
        /// Every editor load in this class asks for XPath version 1.
        /// </summary>
        private SlimFlex.XPathType GetDefaultXpathVersion()
        {
            return SlimFlex.XPathType.version1;
        }

        /// <summary>
        /// Writes settings.dat in the parent of UserAppDataPath, which is neither lower-cased nor
        /// in the settings subfolder, then rewrites recentfiles.txt through StoreList. Any failure
        /// is swallowed, including StoreList throwing because onlyRecentFiles has not been loaded
        /// yet.
        /// </summary>
        public void SaveSettingsToFile()
        {
            string dataPath = GetSettingsPath();
            try
            {
                BinaryFormatter binForm = new BinaryFormatter();
                Stream stream = new FileStream(dataPath, FileMode.Create, FileAccess.Write, FileShare.None);
                binForm.Serialize(stream, storedSettings);
                stream.Close();
                StoreList();
            }
            catch
            {
            }
        }

        private static string GetSettingsPath()
        {
            String localDataPath = Path.GetDirectoryName(Application.UserAppDataPath) + @"\settings.dat";
            return localDataPath;
        }

        private void GetInstallPath()
        {
        }

        /// <summary>
        /// Returns an empty string when every path exists, otherwise one message per missing item,
        /// each followed by a blank line. The output folder is checked only when OverWrite is off.
        /// </summary>
        private string checkFilePaths()
        {
            string missingFileStr = "";
            string filePath = storedSettings.XsltFilenameProp;
            if (!System.IO.Directory.Exists(storedSettings.ResInputPathProp))
            {
                missingFileStr += "Input Path Not Found: " + storedSettings.ResInputPathProp + "\r\n\r\n";
            }
            if (!System.IO.File.Exists(filePath))
            {
                missingFileStr += "XSLT File Not Found: " + filePath + "\r\n\r\n";
            }
            if (!cachedApp.OverWrite)
            {
                if (!System.IO.Directory.Exists(storedSettings.ResOutputPathProp))
                {
                    missingFileStr += "Output Path Not Found: " + storedSettings.ResOutputPathProp + "\r\n\r\n";
                }
            }
            return missingFileStr;
        }

        /// <summary>
        /// Rebuilds cachedApp from the current storedSettings on every call, so the new handler
        /// sees the latest settings. Anything still holding the previous context keeps the old
        /// values.
        /// </summary>
        private XmlHandler InitialiseXmlHanderClass()
        {
            cachedApp = new AppContext(storedSettings, false);
            XmlHandler handlerAndProcessor = new XmlHandler(cachedApp, storedSettings.GetLocationData());
            return handlerAndProcessor;
        }
        #endregion

        public void button2_Click(object sender, System.EventArgs e)
        {
        }

        public void ShowErrorInStatusBar(string labelText, string msgText)
        {
        }

        public void ResetErrorStatusBar()
        {
        }

        public void ShowInfoInStatusBar(string labelText, string msgText)
        {
        }

        /// <summary>
        /// Deletes from the last entry to the first and skips any file that fails. At indexes
        /// divisible by 30 (60, 30, then 0) it calls Sleep(0) to yield the thread's time slice.
        /// </summary>
        private void RemovesFilesFromDir(FileInfo[] fis)
        {
            int fisCount = fis.Length;
            for (int counter = fisCount - 1; counter > -1; counter--)
            {
                try
                {
                    File.Delete(fis[counter].FullName);
                    if ((counter % 30) == 0)
                    {
                        System.Threading.Thread.Sleep(0);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Completion callback for a multicallAll delegate; AsyncState must be the delegate itself.
        /// A result counts as an error when the seven characters after the first pipe read XSDFail
        /// and at least one more character follows. For example "12|XSDFail|msg" counts, but
        /// "12|XSDFail" does not, because its length is not above the pipe index plus 8.
        /// </summary>
        private static void CallbackMethodAll(IAsyncResult ar)
        {
            Interlocked.Increment(ref callbackCounterXml);
            multicallAll caller = (multicallAll)ar.AsyncState;
            string returnValue = "XsltError|Compile Result Callback: Error Processing XSLT-XML-Output Mapping";
            bool isError = false;
            try
            {
                returnValue = caller.EndInvoke(ar);
                int indexOfPipe = returnValue.IndexOf('|');
                if ((indexOfPipe > 0) && (returnValue.Length > (indexOfPipe + 8)))
                {

                    string typeName = returnValue.Substring(indexOfPipe + 1, 7);
                    if (typeName == "XSDFail") isError = true;
                }
            }
            catch
            {
                isError = true;
                returnValue = "Error|Failed EndInvoke on thread in CallBackMethod||";
            }
            if (isError) Interlocked.Increment(ref callbackErrorCounterXml);
            // Locking SyncRoot serialises adds from concurrent callbacks; anything that reads
            // callbackResultsXml while callbacks run needs the same lock.
            lock (callbackResultsXml.SyncRoot)
            {
                callbackResultsXml.Add(returnValue);
            }



        }
        /// <summary>
        /// Counterpart for multicall delegates. A result containing "Error:" anywhere raises
        /// callbackErrorCounter, and that includes the fallback text used when EndInvoke throws.
        /// </summary>
        private static void CallbackMethod(IAsyncResult ar)
        {
            Interlocked.Increment(ref callbackCounter);
            multicall caller = (multicall)ar.AsyncState;
            string returnValue;
            try
            {
                returnValue = caller.EndInvoke(ar);
            }
            catch
            {
                returnValue = "|Error: Failed EndInvoke on thread in CallBackMethod||";
            }
            if (returnValue.Contains("Error:")) Interlocked.Increment(ref callbackErrorCounter);
            lock (callbackResults.SyncRoot)
            {
                callbackResults.Add(returnValue);
            }
        }

        public static void RegisterXmlForm(SlimFlex regSlimFlex)
        {
            registeredSlimflex = regSlimFlex;
        }
        public static void UnRegisterXmlForm()
        {
            registeredSlimflex = null;
        }

        public static Dictionary<string, string> DtdListStatic
        {
            get
            {
                return dtdListStatic;
            }
        }

        /// <summary>
        /// Parses the reference text with an empty key and without internal entries. The byte-array
        /// dictionary that ConvertStringToDictionary also returns is discarded.
        /// </summary>
        private void updateDtdListStatic(string data)
        {
            Dictionary<string, byte[]> mainDtdList = null;
            bool includeToInternal = false;
            string keyString = "";

            dtdListStatic = XmlHandler.ConvertStringToDictionary(keyString, data, includeToInternal, out mainDtdList);

        }



        /// <summary>
        /// Parses the same way as handleRunArgs and prints its own usage text. It has no null
        /// check, so args must not be null.
        /// </summary>
        private void handleSketchPathRunArgs(string[] args)
        {
            runtimeArgs = new RunArguments();
            string tempIn = null;
            string tempOut = null;

            for (int argCounter = 0; argCounter < args.Length; argCounter++)
            {
                string arg = args[argCounter];
                if ((arg[0] == '-') || (arg[0] == '/'))
                {
                    switch (arg.Substring(1))
                    {
                        case "t":
                            runtimeArgs.XsltFile = args[++argCounter];
                            break;
                        case "p":
                            runtimeArgs.XPathFile = args[++argCounter];
                            break;

                        default:
                            Console.WriteLine("Usage: sketchpath <options> [InputFolder]");
                            Console.WriteLine("-p             Startup XPath filename");

                            return;
                    }
                }
                else
                {
                    if (tempIn == null)
                    {
                        tempIn = arg;
                        runtimeArgs.InputFolder = tempIn;
                    }
                    else if (tempOut == null)
                    {
                        tempOut = arg;
                        runtimeArgs.OutputFolder = tempOut;
                    }
                }
            }
        }
        /// <summary>
        /// -t and -p, or /t and /p, take the next argument as the XSLT or XPath file. The first
        /// bare argument becomes InputFolder and the second OutputFolder; later ones are ignored.
        /// An unknown switch prints usage and stops, keeping what was parsed so far. Every argument
        /// must be non-empty and each switch needs a value after it, since arg[0] and
        /// args[++argCounter] are read unchecked. Example: "-t a.xsl in out" sets XsltFile a.xsl,
        /// InputFolder in and OutputFolder out.
        /// </summary>
        private void handleRunArgs(string[] args)
        {
            if (args == null)
            {
                return;
            }

            runtimeArgs = new RunArguments();
            string tempIn = null;
            string tempOut = null;

            for (int argCounter = 0; argCounter < args.Length; argCounter++)
            {
                string arg = args[argCounter];
                if ((arg[0] == '-') || (arg[0] == '/'))
                {
                    switch (arg.Substring(1))
                    {
                        case "t":
                            runtimeArgs.XsltFile = args[++argCounter];
                            break;
                        case "p":
                            runtimeArgs.XPathFile = args[++argCounter];
                            break;

                        default:
                            Console.WriteLine("Usage: CoherentWeb <options> [InputFolder] [OutputFolder]");
                            Console.WriteLine("-t             Startup XSLT filename");
                            Console.WriteLine("-p             Startup XPath filename");

                            return;
                    }
                }
                else
                {
                    if (tempIn == null)
                    {
                        tempIn = arg;
                        runtimeArgs.InputFolder = tempIn;
                    }
                    else if (tempOut == null)
                    {
                        tempOut = arg;
                        runtimeArgs.OutputFolder = tempOut;
                    }
                }
            }
        }


        /// <summary>
        /// Base64-decodes the input and passes the bytes, with two fixed byte arrays, to
        /// Tester.decryptStringFromBytes_AES. Input that is not valid base64 makes
        /// Convert.FromBase64String throw FormatException to the caller.
        /// </summary>
        private string Decrypt(string encryptedStr)
        {
            byte[] EncryptionKey1 = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");
            byte[] EncryptionKey2 = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAA==");

            // Convert encrypted string to a byte array
            byte[] encStrBytes = Convert.FromBase64String(encryptedStr);

            string decrypted = Tester.decryptStringFromBytes_AES(encStrBytes, EncryptionKey1, EncryptionKey2);

            return decrypted;
        }
        /// <summary>
        /// We keep a static reference to the main app slimflex instance so we can clone the latest
        /// working doc file
        /// </summary>
        public static void CloneCurrentDocWithRegisteredForm(XmlDocument xDocument)
        {
            // Does nothing until RegisterXmlForm has supplied an instance, and again after
            // UnRegisterXmlForm.
            if (registeredSlimflex != null)
            {
                registeredSlimflex.CloneZipEntriesDocument(xDocument);
            }
        }

        public static int XmlEditorFontSize
        {
            get
            {
                return xmlEditorFontSize;
            }
            set
            {
                xmlEditorFontSize = value;
            }
        }

        public static RtfFormatter.RtfFont XmlEditorFontType
        {
            get
            {
                return xmlEditorFontType;
            }
            set
            {
                xmlEditorFontType = value;
            }
        }

        private void fillFontMenu()
        {
        }

        private void setFontType(RtfFormatter.RtfFont newType)
        {
        }

        private string getXsdFilePath(string inFilePath, string basePath)
        {
            string filePath = "";
            try
            {

                if ((inFilePath.StartsWith("http://")) || (inFilePath.StartsWith("ftp://")))
                {
                    int fileStart = inFilePath.LastIndexOf('/');
                    inFilePath = inFilePath.Substring(fileStart + 1);
                }
                else if (inFilePath.StartsWith("file://"))
                {
                    Uri tempUri = new Uri(inFilePath);
                    inFilePath = tempUri.AbsolutePath;
                }
                if (System.IO.File.Exists(inFilePath))
                {
                    return inFilePath;
                }
                string relPath = basePath + @"\" + Path.GetFileName(inFilePath);
                if (System.IO.File.Exists(relPath)) return relPath;
                // Only the bare name is kept for the reference-folder search. An exception above
                // also falls through to that search with whatever inFilePath holds at that point.
                inFilePath = Path.GetFileName(inFilePath);
            }
            catch
            {
            }

            // XsdReferences holds folders separated by ';' or by line breaks. Splitting on '\r'
            // leaves a leading '\n', which Trim removes.
            char[] fileSeparator = new char[] { ';', '\r' };
            string[] parts = cachedApp.XsdReferences.Split(fileSeparator);
            foreach (string eachPartValue in parts)
            {
                string cleanedPart = eachPartValue.Trim();
                if (cleanedPart != "")
                {
                    string allPath = cleanedPart + @"\" + inFilePath;
                    try
                    {
                        if (System.IO.File.Exists(allPath))
                        {
                            filePath = allPath;
                            break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return filePath;

        }


        /// <summary>
        /// Scales containerWidth by count/total. For example count 1, total 3 and width 100 give
        /// 33.33, rounded to 33. A total below 1 returns 0 instead of dividing by zero.
        /// </summary>
        private int GetLabelWidth(int count, int total, int containerWidth)
        {
            int labelWidth = 0;
            if (total < 1) return labelWidth;

            double widthFactor = (double)count / (double)total;
            double currentWidth = widthFactor * containerWidth;
            labelWidth = Convert.ToInt32(Math.Round(currentWidth)); //0.5 rounds to 0

            return labelWidth;
        }



        /// <summary>
        /// Strips the item's OutputPath and the 5 characters after it, then turns the '#'
        /// separators of a flattened result-document name back into backslashes. rdFilePath must
        /// start with that OutputPath and be long enough, or Substring throws.
        /// </summary>
        private string GetShortResultDocPath(int resultFileIndex, string rdFilePath)
        {
            string shortPath = rdFilePath.Substring(allLoadedFilesList[resultFileIndex].OutputPath.Length + 5);
            shortPath = shortPath.Replace('#', '\\');
            return shortPath;
        }

        /// <summary>
        /// Adds a file as a top-level includer only if it is not already an includee and not
        /// already listed. When a name is repeated, the first XsdFile given for it is kept.
        /// </summary>
        private void AddToIncluderList(Dictionary<string, XsdFile> tgtIncluder, Dictionary<string, XsdFile> includeeList, string file, XsdFile schemaFile)
        {
            if (includeeList.ContainsKey(file)) return;
            if (tgtIncluder.ContainsKey(file)) return;
            tgtIncluder.Add(file, schemaFile);
        }

        /// <summary>
        /// Records includeeFileName as included by includerFile. If that name was listed as a
        /// top-level includer, it is demoted: removed from includerList and replaced there by the
        /// includer's file name, unless that name is already present. Repeat calls for the same
        /// includee change nothing.
        /// </summary>
        private void AddToIncludeeList(Dictionary<string, XsdFile> tgtIncludeeList, Dictionary<string, XsdFile> includerList,
            string includeeFileName, XsdFile includerFile)
        {
            if (!tgtIncludeeList.ContainsKey(includeeFileName))
            {
                if (includerList.ContainsKey(includeeFileName))
                {   //push it down in list in the tree
                    includerList.Remove(includeeFileName);
                    string key = Path.GetFileName(includerFile.FilePath);
                    if (!includerList.ContainsKey(key))
                    {
                        includerList.Add(key, includerFile);
                    }
                }

                if (!tgtIncludeeList.ContainsKey(includeeFileName))
                {
                    tgtIncludeeList.Add(includeeFileName, includerFile);
                }
            }
        }

        /// <summary>
        /// Parses the string and applies the integer overload; text that is not a number throws
        /// FormatException.
        /// </summary>
        private int correctResultIndex(string foundIndexString, out bool isResultDoc)
        {
            int foundIndex = Convert.ToInt32(foundIndexString);
            return correctResultIndex(foundIndex, out isResultDoc);

        }

        /// <summary>
        /// Negative indexes mark result documents: -10000 maps to 0 and any other negative number
        /// to its absolute value, so -3 gives 3 with isResultDoc true. Zero and positive indexes
        /// pass through unchanged as ordinary items.
        /// </summary>
        private int correctResultIndex(int foundIndex, out bool isResultDoc)
        {
            int returnIndex = -1;
            isResultDoc = false;
            if (foundIndex < 0)
            {
                isResultDoc = true;
                //one based array
                if (foundIndex == -10000)
                {
                    returnIndex = 0;
                }
                else returnIndex = Math.Abs(foundIndex);

            }
            else returnIndex = foundIndex;

            return returnIndex;
        }

        /// <summary>
        /// Adds the five-column row [alreadyAdded, "pfx", uri, name, path] for a found file, or
        /// [alreadyAdded, "pfx", uri, fullPath, ""] for a missing one. primaryKeyChecker, keyed by
        /// uri!name or uri!path, stops a second row for the same pair. The first column flags a URI
        /// that earlier calls have already used. Any exception, such as a constraint clash in tbl,
        /// drops the row silently.
        /// </summary>
        private void AddToTargetTable(DataTable tbl, string uriValue, string fullPath, bool isFound)
        {
            try
            {
                bool alreadyAdded = addedTableUris.Contains(uriValue);
                string fileName = Path.GetFileName(fullPath);
                if (!alreadyAdded)
                {
                    addedTableUris.Add(uriValue);
                }

                if (isFound)
                {
                    string exception = uriValue + "!" + fileName;
                    if (!primaryKeyChecker.Contains(exception))
                    {
                        primaryKeyChecker.Add(exception);
                        tbl.Rows.Add(new object[5] { alreadyAdded, "pfx", uriValue, fileName, fullPath });
                    }
                }
                else
                {
                    string exception = uriValue + "!" + fullPath;
                    if (!primaryKeyChecker.Contains(exception))
                    {
                        primaryKeyChecker.Add(exception);
                        tbl.Rows.Add(new object[5] { alreadyAdded, "pfx", uriValue, fullPath, "" }); //version "" for missing file
                    }
                }
            }
            catch
            {
            }
        }




        /// <summary>
        /// Starts a fresh report: a new document whose root is cwb:report with a batch attribute.
        /// The document is cached for later writing, and reportDocNamespaces is replaced so that
        /// cwb queries bind to the report namespace.
        /// </summary>
        private XmlElement CreateReportDocElement(int batchNumber)
        {
            XmlDocument reportDoc = new XmlDocument();
            NameTable nt = new NameTable();
            reportDocNamespaces = new XmlNamespaceManager(nt);
            reportDocNamespaces.AddNamespace("cwb", reportNamespace);
            XmlElement reportElement = reportDoc.CreateElement("cwb", "report", reportNamespace);
            AddAttributeToElement(reportElement, "batch", Convert.ToString(batchNumber));
            reportDoc.AppendChild(reportElement);
            cachedReportDoc = reportDoc;
            return reportElement;

        }

        /// <summary>
        /// Builds the schema-validation report the same way and caches it separately in
        /// cachedXsdReportDoc. Both builders share reportDocNamespaces.
        /// </summary>
        private XmlElement CreateXsdReportDocElement(int batchNumber)
        {
            XmlDocument reportDoc = new XmlDocument();
            NameTable nt = new NameTable();
            reportDocNamespaces = new XmlNamespaceManager(nt);
            reportDocNamespaces.AddNamespace("cwb", reportNamespace);
            XmlElement reportElement = reportDoc.CreateElement("cwb", "report", reportNamespace);
            AddAttributeToElement(reportElement, "batch", Convert.ToString(batchNumber));
            reportDoc.AppendChild(reportElement);
            cachedXsdReportDoc = reportDoc;
            return reportElement;

        }

        /// <summary>
        /// Attributes are created without a namespace, unlike the elements made by
        /// AddElementToElement.
        /// </summary>
        private XmlAttribute AddAttributeToElement(XmlElement hostElement, string attName, string attValue)
        {
            XmlDocument ownerDoc = hostElement.OwnerDocument;
            XmlAttribute newAttribute = ownerDoc.CreateAttribute(attName);
            newAttribute.Value = attValue;
            hostElement.Attributes.Append(newAttribute);
            return newAttribute;
        }

        /// <summary>
        /// Every element goes into the report namespace under the cwb prefix. A null value leaves
        /// the element empty, while an empty string adds an empty text node.
        /// </summary>
        private XmlElement AddElementToElement(XmlElement hostElement, string elementName, string elementValue)
        {
            XmlDocument ownerDoc = hostElement.OwnerDocument;
            XmlElement NewHostElement = (XmlElement)hostElement.AppendChild(ownerDoc.CreateElement("cwb", elementName, reportNamespace));
            if (elementValue != null)
            {
                NewHostElement.AppendChild(ownerDoc.CreateTextNode(elementValue));
            }
            return NewHostElement;
        }

        private string getReportsPath()
        {
            string rootOfReportPath = storedSettings.ResOutputPathProp + @"\cwb-reports";
            return rootOfReportPath;
        }

        /// <summary>
        /// Fills a message element with the file name, a one-based item number, the input path
        /// relative to the input folder (as input or zip-input), the output path relative to the
        /// output folder, and one result-doc child per extra document. Both paths must start with
        /// their configured folder, because the folder length plus one separator is cut off.
        /// </summary>
        private void AddXmlElements(string path1, string path2, int fileIndex, List<string> resultDocList, XmlElement msgElement)
        {
            AddAttributeToElement(msgElement, "name", Path.GetFileName(path2));
            AddAttributeToElement(msgElement, "item", Convert.ToString(fileIndex + 1));
            string inputPath = path2.Substring(storedSettings.ResInputPathProp.Length + 1);
            CreatePathElement(msgElement, inputPath, true);

            string outputPath = path1.Substring(storedSettings.ResOutputPathProp.Length + 1);
            AddElementToElement(msgElement, "output", outputPath);
            //namespace root is cwb:
            if (resultDocList != null)
            {
                foreach (string resUri in resultDocList)
                {
                    string resultDocPOSIX = resUri.Replace('/', '\\');
                    string resultDocPath = resultDocPOSIX;
                    // Relative result-document hrefs are flattened into one file name beside the
                    // main output. For output "sub\page.html" and href "parts/a.xml" the stored
                    // output is "sub\page.html.parts#a.xml". Rooted hrefs keep their backslashed
                    // form.
                    if (!Path.IsPathRooted(resultDocPath))
                    {
                        resultDocPath = resultDocPath.Replace('\\', '#');
                        resultDocPath = outputPath + "." + resultDocPath;
                    }
                    XmlElement resultDocElement = AddElementToElement(msgElement, "result-doc", null);
                    AddElementToElement(resultDocElement, "output", resultDocPath);
                    AddAttributeToElement(resultDocElement, "href", resUri);
                }

            }
        }

        /// <summary>
        /// will create a zip format element for handling both zip and non-zip docs
        /// </summary>
        /// <param name="msgElement">the doc element that the second param will be added to</param>
        /// <param name="inputPath">The input path - containing a \/ for Zip references</param>
        private XmlElement CreatePathElement(XmlElement msgElement, string inputPath, bool forInput)
        {
            // A "\/" pair separates the zip file path from the entry path. "data\z.zip\/dir/a.xml"
            // yields an element with text "data\z.zip" and entry="dir/a.xml". Without the pair,
            // the whole path becomes the text of an input or export element.
            int posOfZipMarker = inputPath.IndexOf("\\/");
            XmlElement returnElement;
            if (posOfZipMarker < 0)
            {
                if (forInput)
                {
                    returnElement = AddElementToElement(msgElement, "input", inputPath);
                }
                else
                {
                    returnElement = AddElementToElement(msgElement, "export", inputPath);
                }
            }
            else
            {
                string zipPath = inputPath.Remove(posOfZipMarker);
                string zipEntry = inputPath.Substring(posOfZipMarker + 2);

                if (forInput)
                {
                    returnElement = AddElementToElement(msgElement, "zip-input", zipPath);
                }
                else
                {
                    returnElement = AddElementToElement(msgElement, "zip-export", zipPath);
                }
                AddAttributeToElement(returnElement, "entry", zipEntry);
            }
            return returnElement;
        }

        /// <summary>
        /// Writes the report as cwb-reports\&lt;TransformRetryCount&gt;.xslt-output-report.xml
        /// under the output folder, creating the folder and deleting an older file of that name
        /// first. currentReportPath is set before the writer closes, and every failure is
        /// swallowed.
        /// </summary>
        private void WriteOutputReportXmlToFile(XmlDocument reportDoc)
        {
            try
            {
                string rootOfReportPath = getReportsPath();

                if (!Directory.Exists(rootOfReportPath))
                {
                    Directory.CreateDirectory(rootOfReportPath);
                }

                string reportPath = rootOfReportPath + @"\" + TransformRetryCount + @".xslt-output-report.xml";
                if (File.Exists(reportPath))
                {
                    File.Delete(reportPath);
                }

                XmlWriter writer = XmlWriter.Create(reportPath);
                reportDoc.WriteTo(writer);
                currentReportPath = reportPath;
                writer.Close();
            }
            catch
            {
            }
        }

        private void ClearExportProperties(int fileIndex)
        {
            if (allLoadedFilesList[fileIndex].ExportResultDocsList != null)
            {
                allLoadedFilesList[fileIndex].ExportResultDocsList = null;
            }
            allLoadedFilesList[fileIndex].ExportPath = "";

        }
        /// <summary>
        /// Same parse, discarding the result-document list.
        /// </summary>
        private static bool GetCallbackFields(string callbackStr, out string path1, out string path2, out bool isCopy, out bool isCancel, out bool isOk, out int fileIndex, out string reqType, out string response)
        {
            List<string> dummy;
            return GetCallbackFields(callbackStr, out path1, out path2, out isCopy, out isCancel, out isOk, out fileIndex,
                out reqType, out response, out dummy);
        }

        /// <summary>
        /// Parses a pipe-delimited worker result: [0] item index, [1] request type (Copy and Cancel
        /// set their flags), [2] response, [3] path1, [4] path2. Returns true when every field was
        /// read and false when any step throws, for example with fewer than five fields or an index
        /// that is not a number.
        /// </summary>
        private static bool GetCallbackFields(string callbackStr, out string path1, out string path2, out bool isCopy, out bool isCancel, out bool isOk, out int fileIndex, out string reqType, out string response, out List<string> resultDocs)
        {
            bool isErr = true;
            isCopy = false;
            isCopy = false;
            isOk = false;
            isCancel = false;
            fileIndex = -1;
            reqType = "";
            response = "";
            path1 = "";
            path2 = "";
            reqType = "";
            response = "";
            resultDocs = null;

            char[] splitter = new char[] { '|' };
            string[] callBackAr = callbackStr.Split(splitter);
            try
            {
                fileIndex = Convert.ToInt32(callBackAr[0]);
                reqType = callBackAr[1];
                isCopy = callBackAr[1] == "Copy";
                isCancel = callBackAr[1] == "Cancel";
                path1 = callBackAr[3];
                path2 = callBackAr[4];

                // A result counts as OK only when its response ends in "OK" and neither path
                // contains "Error:".
                isOk = (callBackAr[2].EndsWith("OK")) && (!path1.Contains("Error:") && (!path2.Contains("Error:")));
                response = callBackAr[2];
                // For an OK result the trailing "OK" is removed, and any text before a '\x80'
                // character is a comma-separated list of result documents. For example, response
                // "a.xml,b/c.xml\x80doneOK" gives resultDocs [a.xml, b/c.xml] and response "done".
                // A bare "OK" leaves the response empty.
                if (isOk && response.Length > 2)
                {
                    response = response.Remove(response.Length - 2);
                    char[] files = new char[] { '\x80' };
                    int posOf = response.IndexOf(files[0]);
                    if (posOf > -1)
                    {
                        string strVal = response.Remove(posOf);
                        response = response.Substring(posOf + 1);
                        string[] splitVals = strVal.Split(new char[] { ',' });
                        resultDocs = new List<string>();
                        resultDocs.AddRange(splitVals);
                    }
                }
                else if (isOk)
                {
                    response = "";
                }
            }
            catch
            {
                isErr = false;
            }
            return isErr;
        }

        /// <summary>
        /// Reads a serialised List&lt;string&gt; from the settings folder into listToLoad and shows
        /// it in lvTarget; listToSave always starts empty. A missing file changes nothing else. An
        /// unreadable file is reported and the view is left unfilled.
        /// </summary>
        private void LoadRecentFilesArray(ref List<string> listToLoad, ref List<string> listToSave, System.Windows.Forms.ListView lvTarget, string strDataFileName)
        {
            string localDataPath = GetAdjustedAppDataDirectory() + @"\settings";
            string dataPath = localDataPath + strDataFileName;
            listToSave = new List<string>();
            if (File.Exists(dataPath) == true)
            {
                BinaryFormatter binForm = new BinaryFormatter();
                using (Stream stream = File.OpenRead(dataPath))
                {
                    try
                    {
                        listToLoad = (List<string>)binForm.Deserialize(stream);
                    }
                    catch (Exception ex)
                    {
                        string msg = "Unable to deserialize: " + dataPath + "\r\n" + ex.Message;
                        MessageBox.Show(msg, "Open Settings File", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
                LoadRecentFiles(listToLoad, lvTarget);
            }
        }

        /// <summary>
        /// Entries carry a one-character group marker, so the comparison skips the first character.
        /// Returns the first matching index, or -1.
        /// </summary>
        private int getListIndexFromContents(string strKey, List<string> sourceList)
        {
            int returnIndex = -1;
            int counter2 = -1;
            foreach (string oldFile in sourceList)
            {
                counter2++;
                if (oldFile.Substring(1) == strKey)
                {
                    returnIndex = counter2;
                    break;
                }
            }
            return returnIndex;
        }

        /// <summary>
        /// Rewrites each entry in place with its project-settings prefix from addFieldsToString
        /// before serialising, so afterwards the caller's list holds the expanded form. Write
        /// failures are swallowed.
        /// </summary>
        private void SaveRecentFilesArray(ref List<string> savedList, string targetFileName)
        {
            string localDataPath = GetAdjustedAppDataDirectory() + @"\settings";
            if (!Directory.Exists(localDataPath))
            {
                Directory.CreateDirectory(localDataPath);
            }
            string dataPath = localDataPath + targetFileName;
            for (int counter = 0; counter < savedList.Count; counter++)
            {
                string currFile = savedList[counter];
                savedList[counter] = addFieldsToString(currFile);
            }
            try
            {
                BinaryFormatter binForm = new BinaryFormatter();
                Stream stream = new FileStream(dataPath, FileMode.Create, FileAccess.Write, FileShare.None);
                binForm.Serialize(stream, savedList);
                stream.Close();
            }
            catch
            {
            }
        }





        /// <summary>
        /// Walks the stored list from last to first, because AddToRecentFiles inserts each item at
        /// the top; the view therefore ends in stored order. The marker picks the group: '*' gives
        /// group 0, '!' gives group 2, and anything else gives group 1 with the marker stored back
        /// as '-'.
        /// </summary>
        private void LoadRecentFiles(List<string> storedList, System.Windows.Forms.ListView lv)
        {
            int stopPoint = storedList.Count - 1;
            FlexPath.SlimFlex.freezeControl(lv);
            lv.BeginUpdate();
            for (int counter = stopPoint; counter > -1; counter--)
            {
                int groupIndex, imageIndex;
                // Each entry must be non-empty after extraction, since its first character is read
                // as the marker.
                string storedEntry = extractFieldsFromString(storedList[counter]);
                char groupMarker = ' ';
                if (storedEntry[0] == '*')
                {
                    groupIndex = 0;
                    imageIndex = 10;
                    groupMarker = '*';
                }
                else if (storedEntry[0] == '!')
                {
                    groupIndex = 2;
                    imageIndex = 10;
                    groupMarker = '!';
                }
                else
                {
                    groupIndex = 1;
                    imageIndex = 10;
                    groupMarker = '-';
                }
                storedEntry = storedEntry.Substring(1);
                AddToRecentFiles(storedEntry, groupIndex, imageIndex, groupMarker, lv);
            }
            lv.EndUpdate();
            if (lv.Items.Count > 0)
            {
                lv.TopItem = lv.Items[0];
            }
            FlexPath.SlimFlex.unFreezeControl(lv);
            lv.Refresh();
        }

        /// <summary>
        /// Undoes addFieldsToString. Text without (char)255 is returned as is. Exactly five fields
        /// restore a ProjectSettings into CachedProject and return the marked entry; any other
        /// field count returns the last field. For "*.xml\xFF1\xFF0\xFF1\xFF*C:\data" the pattern
        /// is *.xml with hidden folders and compressed files on and subfolders off, keyed by
        /// C:\data, and "*C:\data" is returned. A key already present is ignored.
        /// </summary>
        private string extractFieldsFromString(string str)
        {
            if (str == "")
            {
                return "";
            }
            else
            {
                char[] fileSeparator = new char[] { (char)255 }; //we need an ascii char as our join char that no one uses
                string strSeparator = Convert.ToString((char)255);
                string[] strFields = str.Split(fileSeparator);

                if (str.Contains(strSeparator) == false)
                {
                    return str;
                }
                if (strFields.Length != 5)
                {
                    return strFields[strFields.Length - 1];
                }
                ProjectSettings projValue = new ProjectSettings();
                projValue.FilePattern = strFields[0];
                projValue.IncludeHiddenFolder = strFields[1] == "1";
                projValue.IncludeSubFolder = strFields[2] == "1";
                projValue.IncludeCompressedFiles = strFields[3] == "1";
                string properData = strFields[4];
                try
                {
                    storedSettings.CachedProject.Add(properData.Substring(1), projValue);
                }
                catch
                {
                }
                return properData;
            }
        }

        /// <summary>
        /// Inverse of extractFieldsFromString. When CachedProject has settings for the path (marker
        /// removed), the entry becomes the pattern, three 0/1 flags and the original marked entry,
        /// joined by (char)255; otherwise it is returned unchanged. The input must be non-empty
        /// because of Substring(1).
        /// </summary>
        private string addFieldsToString(string str)
        {
            StringBuilder returnString = new StringBuilder();
            string strKey = str.Substring(1);
            if (!storedSettings.CachedProject.ContainsKey(strKey))
            {
                return str;
            }
            char delimiter = (char)255;
            string dS = Convert.ToString(delimiter);
            ProjectSettings ps = storedSettings.CachedProject[strKey];
            returnString.Append(ps.FilePattern + dS);
            if (ps.IncludeHiddenFolder)
            {
                returnString.Append("1");
            }
            else
            {
                returnString.Append("0");
            }
            returnString.Append(delimiter);
            if (ps.IncludeSubFolder)
            {
                returnString.Append("1"); //= true
            }
            else
            {
                returnString.Append("0");  //= false
            }
            returnString.Append(delimiter);
            if (ps.IncludeCompressedFiles)
            {
                returnString.Append("1"); //= true
            }
            else
            {
                returnString.Append("0");  //= false
            }
            returnString.Append(delimiter);
            returnString.Append(str);
            return returnString.ToString();
        }

        /// <summary>
        /// Uses the '?' marker, which the full overload treats as a direct add: it is stored as '-'
        /// and the item is highlighted.
        /// </summary>
        private void AddToRecentFiles(string fullPath, System.Windows.Forms.ListView lv)
        {
            AddToRecentFiles(fullPath, 1, 10, '?', lv);
        }



        /// <summary>
        /// Removes only the entry with exactly this marker, so the same path under another marker
        /// stays. The list is chosen by the ListView's Name, as in AddToRecentFiles.
        /// </summary>
        private void RemoveFromRecentFiles(string fullPath, System.Windows.Forms.ListView lv, char groupMarker)
        {
            List<string> currentList = null;

            if (lv.Name == "listView1")
            {
                currentList = recentFilesToSave;
            }
            else if (lv.Name == "listViewP6")
            {
                currentList = recentXPathToSave;
            }
            else
            {
                currentList = recentXsltToSave;

            }
            if (currentList.Contains(groupMarker + fullPath))
            {
                currentList.Remove(groupMarker + fullPath);
            }
        }

        /// <summary>
        /// Inserts fullPath at the top of lv in the given group and at the front of the matching
        /// save list with its marker. lv.Name chooses the list: listView1 uses recentFilesToSave,
        /// listViewP6 uses recentXPathToSave, and any other name uses recentXsltToSave. A null lv
        /// returns at once and other exceptions are swallowed.
        /// </summary>
        private void AddToRecentFiles(string fullPath, int groupIndex, int imageIndex, char groupMarker, System.Windows.Forms.ListView lv)
        {

            if (lv == null) return;

            try
            {
                List<string> currentList = null;

                if (lv.Name == "listView1")
                {
                    currentList = recentFilesToSave;
                }
                else if (lv.Name == "listViewP6")
                {
                    currentList = recentXPathToSave;
                }
                else
                {
                    currentList = recentXsltToSave;

                }



                bool refreshItem = false;
                if (groupMarker == '?')
                {
                    groupMarker = '-';
                    refreshItem = true;
                }

                // A path already shown is never added again, so the save list gets no duplicate; a
                // '?' add still recolours it as current.
                if (lv.Items.ContainsKey(fullPath))
                {
                    if (refreshItem)
                    {
                        ColorizeCurrentItem(fullPath, lv);
                    }
                    return;
                }
                // listView1 items are labelled through CreateRecentFileItem; every other list uses
                // CreateRecentXsltItem, whose tooltip also carries the last write time.
                ListViewItem lsItem = (lv.Name == "listView1") ? CreateRecentFileItem(fullPath, false) : CreateRecentXsltItem(fullPath, false);
                lsItem.Name = fullPath;
                lsItem.Group = lv.Groups[groupIndex];
                lsItem.ImageIndex = imageIndex;
                lsItem.StateImageIndex = 0;
                lsItem.IndentCount = 1;

                lv.Items.Insert(0, lsItem);
                lv.EnsureVisible(lsItem.Index);
                if (refreshItem)
                {
                    ColorizeCurrentItem(fullPath, lv);
                }

                currentList.Insert(0, groupMarker + fullPath);
                // Only the ordinary group (index 1) is capped. Once it passes 30 items, its first
                // item is removed from the view and its '-' entry from the save list. Pinned and
                // XPath entries are never trimmed here.
                ListView.ListViewItemCollection lvArray = lv.Groups[1].Items;
                int max = 30;
                if (lvArray.Count > max)
                {
                    ListViewItem firstItem = lvArray[0];
                    firstItem.Remove();
                    string first = firstItem.Name;
                    int posOfFirst = currentList.IndexOf('-' + first);
                    if (posOfFirst > -1)
                    {
                        currentList.RemoveAt(posOfFirst);
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Highlights the item keyed by fullPath and restores the previously highlighted one, whose
        /// key lv.Tag holds. With a missing key the indexer returns null, and the catch leaves both
        /// items untouched.
        /// </summary>
        private static void ColorizeCurrentItem(string fullPath, System.Windows.Forms.ListView lv)
        {
            try
            {
                ListViewItem lsItem = lv.Items[fullPath];
                lsItem.ForeColor = Color.Chartreuse;
                lsItem.BackColor = Color.Gray;

                ShadeOutPrevItem(lv, lsItem);
                lv.Tag = lsItem.Name;
            }
            catch
            {
            }
        }

        private static void ShadeOutPrevItem(ListView lv, ListViewItem cLi)
        {
            if (lv.Tag != null)
            {
                string prevKey = Convert.ToString(lv.Tag);
                if (prevKey != cLi.Name)
                {
                    if (lv.Items.ContainsKey(prevKey))
                    {
                        lv.Items[prevKey].BackColor = Color.Gainsboro;
                        lv.Items[prevKey].ForeColor = SystemColors.WindowText;
                    }
                }
            }
        }

        /// <summary>
        /// With withParent the label is parent\name, the full path when the parent is the drive
        /// root, or just the name when there is no parent; CropText then falls back to the name.
        /// Without withParent, names over 32 characters keep their last 32 behind "~", so a
        /// 40-character name becomes "~" plus characters 9 to 40. Returns null if building the item
        /// throws.
        /// </summary>
        private static ListViewItem CreateRecentFileItem(string fullPath, bool withParent)
        {
            ListViewItem li = null;
            try
            {
                DirectoryInfo dir = new DirectoryInfo(fullPath);
                string itemText = "";
                if (withParent)
                {

                    if (dir.Parent == null)
                    {
                        itemText = dir.Name;
                    }
                    else if (dir.Parent.Name == dir.Root.Name)
                    {
                        itemText = fullPath;
                    }
                    else
                    {
                        itemText = dir.Parent.Name + @"\" + dir.Name;
                    }
                    itemText = CropText(itemText, dir.Name);
                }
                else
                {
                    itemText = dir.Name;
                    if (itemText.Length > 32)
                    {
                        int a = itemText.Length - 32;
                        itemText = "~" + itemText.Substring(a);
                    }
                }
                li = new ListViewItem(itemText);
                li.ToolTipText = fullPath;
            }
            catch
            {
            }
            return li;
        }

        /// <summary>
        /// Text of up to 32 characters is kept. Longer text is replaced by shorter, which is itself
        /// cut to "~" plus its last 32 characters when still too long.
        /// </summary>
        private static string CropText(string itemText, string shorter)
        {
            if (itemText.Length > 32)
            {
                itemText = shorter;
                if (itemText.Length > 32)
                {
                    int a = itemText.Length - 32;
                    itemText = "~" + itemText.Substring(a);
                }
            }
            return itemText;
        }
        /// <summary>
        /// Works like CreateRecentFileItem but for files: the optional prefix is the containing
        /// folder, and the tooltip adds the file's last write date and time on a second line.
        /// </summary>
        private static ListViewItem CreateRecentXsltItem(string fullPath, bool withParent)
        {
            ListViewItem li = null;
            try
            {
                FileInfo f = new FileInfo(fullPath);
                string dirShort = f.Directory.Name;
                string fileShort = f.Name;
                DateTime d = f.LastWriteTime;
                string moreInfo = "\r\n" + d.ToShortDateString() + " - " + d.ToShortTimeString();

                string itemText = "";
                if (withParent)
                {
                    itemText = dirShort + @"\" + fileShort;
                    itemText = CropText(itemText, fileShort);

                }
                else
                {
                    itemText = Path.GetFileName(fullPath);
                    if (itemText.Length > 32)
                    {
                        int a = itemText.Length - 32;
                        itemText = "~" + itemText.Substring(a);
                    }
                }
                li = new ListViewItem(itemText);
                li.ToolTipText = fullPath + moreInfo;
            }
            catch
            {
            }
            return li;
        }

        /// <summary>
        /// Relabels every item from its Name. With withParent the folder is taken from between the
        /// last two backslashes: "C:\a\b\f.xml" gives "b\f.xml", while "C:\f.xml" has no earlier
        /// backslash and gives "f.xml".
        /// </summary>
        private static void UpdateListViewLabels(System.Windows.Forms.ListView lv, bool withParent)
        {
            if (withParent)
            {
                foreach (ListViewItem li in lv.Items)
                {
                    string fullPath = li.Name;
                    string fName = Path.GetFileName(li.Name);
                    string itemText = "";
                    int statLen = fullPath.LastIndexOf('\\');
                    int dirLen = -1;
                    if (statLen > 1)
                    {
                        dirLen = fullPath.LastIndexOf('\\', statLen - 1);
                    }

                    if (dirLen > 0)
                    {
                        dirLen += 1;
                        string dirName = fullPath.Substring(dirLen, statLen - dirLen);
                        itemText = dirName + @"\" + fName;
                        itemText = CropText(itemText, fName);
                    }
                    else
                    {
                        itemText = fName;
                    }

                    li.Text = itemText;
                }
            }
            else
            {
                foreach (ListViewItem li in lv.Items)
                {
                    string itemText = Path.GetFileName(li.Name);
                    if (itemText.Length > 32)
                    {
                        int a = itemText.Length - 32;
                        itemText = "~" + itemText.Substring(a);
                    }
                    li.Text = itemText;
                }
            }
        }

        /// <summary>
        /// A child of a node whose name ends in "/" gets the parent's name as a prefix, so under
        /// "dir/" a node named "f.xml" becomes "dir/f.xml". Other nodes keep their own name.
        /// </summary>
        private string NameNewNode(TreeNode tn)
        {
            if (tn.Parent != null)
            {
                if (tn.Parent.Name.EndsWith("/"))
                {
                    tn.Name = tn.Parent.Name + tn.Name;
                }
            }
            return tn.Name;
        }

        /// <summary>
        /// Tag must hold a FolderTreeNodeData, or the cast throws.
        /// </summary>
        private Form1.FolderTreeNodeType GetTreeNodeType(TreeNode tn)
        {
            FolderTreeNodeData ftnd = (FolderTreeNodeData)tn.Tag;
            return ftnd.NodeType;
        }

        private int GetTreeNodeGroupIndex(TreeNode tn)
        {
            FolderTreeNodeData ftnd = (FolderTreeNodeData)tn.Tag;
            return ftnd.GroupIndex;
        }

        /// <summary>
        /// Writing the value back to Tag matters if FolderTreeNodeData is a struct, because the
        /// cast would then change only a copy.
        /// </summary>
        private void SetTreeNodeType(TreeNode tn, Form1.FolderTreeNodeType folderType)
        {
            FolderTreeNodeData ftnd = (FolderTreeNodeData)tn.Tag;
            ftnd.NodeType = folderType;
            tn.Tag = ftnd;
        }

        private FileNameAndIndex CreateNewFna(string path, bool isReadonly, bool isCompressed, long fileByteSize, DateTime lastMod, short compressionMethod)
        {
            FileNameAndIndex fna = new FileNameAndIndex(path, -1);
            fna.IsReadOnly = isReadonly;
            fna.IsCompressed = isCompressed;
            fna.LastModified = lastMod;
            fna.FileSize = fileByteSize;
            fna.CompressionMethod = compressionMethod;
            return fna;
        }

        /// <summary>
        /// Creates the folder if needed, overwrites the file with the bytes, and returns the path,
        /// or "" if any step failed.
        /// </summary>
        public static string WriteResourcetoFile(byte[] dtdZip, string targetPath)
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(targetPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                }
                using (FileStream fs = File.Create(targetPath))
                {
                    fs.Write(dtdZip, 0, dtdZip.Length);
                }
            }
            catch
            {
                targetPath = "";
            }
            return targetPath;
        }

        /// <summary>
        /// zipPath is appended directly to ResourceFilePath, so it must begin with a separator.
        /// After the write, the file and the resource folder are passed to ZipHandler.OpenPackage;
        /// any failure returns "".
        /// </summary>
        public string ExportToZip(byte[] dtdZip, string zipPath)
        {
            string fullZipPath = ResourceFilePath + zipPath;
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(fullZipPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fullZipPath));
                }
                using (FileStream fs = File.Create(fullZipPath))
                {
                    fs.Write(dtdZip, 0, dtdZip.Length);
                }
                ZipHandler.OpenPackage(fullZipPath, ResourceFilePath);
            }
            catch
            {
                fullZipPath = "";
            }
            return fullZipPath;
        }

        /// <summary>
        /// Recursively mirrors source into target, overwriting files of the same name and copying
        /// file and folder attributes.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            if (!Directory.Exists(target.FullName))
            {
                Directory.CreateDirectory(target.FullName);
            }
            foreach (FileInfo fi in source.GetFiles())
            {
                string targetFile = Path.Combine(target.ToString(), fi.Name);
                fi.CopyTo(targetFile, true);
                File.SetAttributes(targetFile, fi.Attributes);
            }
            foreach (DirectoryInfo sourceSubDir in source.GetDirectories())
            {
                DirectoryInfo targetSubDir = target.CreateSubdirectory(sourceSubDir.Name);
                targetSubDir.Attributes = sourceSubDir.Attributes;
                CopyAll(sourceSubDir, targetSubDir);
            }
        }

        /// <summary>
        /// Counts as saved when no editor exists.
        /// </summary>
        public bool IsXmlEditorSaved
        {
            get
            {
                if (xmlEditor1 == null)
                {
                    return true;
                }
                return xmlEditor1.XmlIsSaved;
            }
        }

        private void button12_Click(object sender, EventArgs e)
        {
            showDirectory(storedSettings.ResOutputPathProp);
        }

        /// <summary>
        /// Failures to start Explorer are ignored.
        /// </summary>
        private void showDirectory(string path)
        {
            try
            {
                string args = "select," + path;
                Process.Start("explorer.exe", args);
            }
            catch
            {
            }
        }

        /// <summary>
        /// path is overwritten with the dialog's SelectedPath whatever the result, so after Cancel
        /// it normally holds the folder the dialog started with.
        /// </summary>
        private static DialogResult GetLegacyDirectoryPath(ref string path, string msg)
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            folderDialog.ShowNewFolderButton = true;
            folderDialog.SelectedPath = path;
            folderDialog.Description = msg;
            DialogResult result = folderDialog.ShowDialog();
            path = folderDialog.SelectedPath;
            return result;
        }

        private void LoadNewImportFolder(string newPath, string matchPattern)
        {
        }

        public void CancelCompile()
        {
            compileCancelled = true;
        }

        private static string FileModifiedString(FileInfo fi)
        {
            DateTime modified = fi.LastWriteTime;
            string modifiedText = modified.ToShortDateString() + " - " + modified.ToShortTimeString();
            return modifiedText;
        }

        /// <summary>
        /// Kilobytes with two decimals in the invariant culture: 1536 bytes gives "1.50".
        /// </summary>
        private static string FileSizeString(long fileSize)
        {
            string sizeText = Convert.ToDecimal(fileSize / 1024d).ToString("F", CultureInfo.InvariantCulture);
            return sizeText;
        }

        /// <summary>
        /// Must run before any member that uses xmlEditor1, such as the recent list, the watcher or
        /// schema builds. It builds the editor in the host panel and records its form as the static
        /// CurrentXmlEditor. It then opens path, or a fresh temporary file when path is "".
        /// </summary>
        public void NewXmlEditor(OnlyXml.FrmOnlyXml parentForm, System.Windows.Forms.Panel hostPanel, string path)
        {
            xmlPanel1 = hostPanel;
            xmlEditor1 = new XmlEditor(parentForm, this, xmlPanel1, 18, 18, false);
            xmlEditor1.EditorType = Form1.EditorType.Editor1;
            CurrentXmlEditor = xmlEditor1.XForm;
            if (path == "")
            {
                LoadNewEmptyFile();
            }
            else
            {
                LoadNewExistingFile(path);
            }
        }

        public DialogResult CheckFileSaving()
        {
            return xmlEditor1.xForm.DoSaveFileBeforeAction("Closing Down");
        }

        /// <summary>
        /// Opens the file as new, then adds it to the recent list, which highlights and saves it.
        /// </summary>
        public void LoadNewExistingFile(string newFilePath)
        {
            xmlEditor1.LoadXmlFile(newFilePath, cachedApp, storedSettings.GetLocationData(), 1, GetDefaultXpathVersion(), XmlEditor.LoadXmlType.NewFile);
            AddToList(newFilePath);
        }

        /// <summary>
        /// The empty file is not added to the recent list.
        /// </summary>
        public void LoadNewEmptyFile()
        {
            string newFilePath = GetNewFileName();
            xmlEditor1.LoadXmlFile(newFilePath, cachedApp, storedSettings.GetLocationData(), 1, GetDefaultXpathVersion(), XmlEditor.LoadXmlType.NewFile);
            xmlEditor1.xForm.SetNewFileNonErrorMessage(" New File");
        }

        /// <summary>
        /// Always uses new-file.xml in the temp folder, deleting any earlier copy and writing only
        /// a UTF-8 XML declaration, so a second call discards whatever the first one produced.
        /// </summary>
        public static string GetNewFileName()
        {
            string newFilePath = Path.GetTempPath();
            newFilePath = Path.Combine(newFilePath, "new-file.xml");
            if (File.Exists(newFilePath))
            {
                File.Delete(newFilePath);
            }
            byte[] declaration = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
            using (FileStream fs = File.Create(newFilePath))
            {
                fs.Write(declaration, 0, declaration.Length);
                fs.Flush();
            }
            return newFilePath;
        }

        public void IndicateXmlFileSaved(XmlEditor xe)
        {
            xmlEditor1.xForm.SaveButton.Enabled = false;
        }

        public void ResetParamsEditor()
        {
            paramsForm = null;
        }

        private bool IsViewerPanelShown
        {
            get
            {
                return currentMainPanel == MainPanelType.Editor;
            }
        }

        public List<string> StoredLocationData
        {
            get
            {
                return storedSettings.GetLocationData();
            }
        }

        public void OpenNewXmlFile(string path)
        {
            xmlEditor1.LoadXmlFile(path, cachedApp, storedSettings.GetLocationData(), 1, GetDefaultXpathVersion());
            AddToList(path);
        }

        public bool IsPathTheSelectedXSLTOutputFile(string strPath)
        {
            return false;
        }

        /// <summary>
        /// Compares the browser's current local path with fPath, ignoring case. A temporary path is
        /// first translated through tempFileLookupList when it is a key there. A browser with no
        /// URL counts as new.
        /// </summary>
        private bool isNewWebBrowserPath(WebBrowser wb, string fPath)
        {
            bool isNew = true;
            if (wb.Url != null)
            {
                string localPath = wb.Url.LocalPath;
                if (localPath.Contains(TEMPCWPATH))
                {
                    try
                    {
                        localPath = tempFileLookupList[localPath];
                    }
                    catch
                    {
                    }
                }
                isNew = localPath.ToLower() != fPath.ToLower();
            }
            return isNew;
        }

        /// <summary>
        /// For result documents the label starts as the file name with '#' turned back into '\'.
        /// Unless the item's image index is 27, the first 45 characters are dropped, and then the
        /// last path segment is taken. Other items use their own text.
        /// </summary>
        private string GetPathLabel(string path, bool isResultDoc, ListViewItem li)
        {
            string label;
            if (isResultDoc)
            {
                label = Path.GetFileName(path);
                label = label.Replace('#', '\\');
                if (li.ImageIndex != 27)
                {
                    label = label.Substring(45);
                }
                label = Path.GetFileName(label);
            }
            else
            {
                label = li.Text;
            }
            return label;
        }

        private bool IsXmlEditor1Value2Shown
        {
            get
            {
                bool isShown = false;
                if (xmlEditor1 != null)
                {
                    isShown = xmlEditor1.IsValue2VariableShown;
                }
                return isShown;
            }
        }

        public static string ResourceFilePath
        {
            get
            {
                return GetAdjustedAppDataDirectory() + @"\resources-117";
            }
        }

        public static string ResourceFileDtdPath
        {
            get
            {
                return ResourceFilePath + @"\dtds";
            }
        }

        public string SketchPathLibraryPath
        {
            get
            {
                return GetAdjustedAppDataDirectory() + @"\cweb.skpx";
            }
        }

        /// <summary>
        /// Names that are not valid absolute URIs are skipped silently.
        /// </summary>
        private void AddFileNameToUriCollectionList(string fName, List<Uri> allLoadedFilesSimpleList)
        {
            try
            {
                allLoadedFilesSimpleList.Add(new Uri(fName));
            }
            catch
            {
            }
        }

        private void ClearNavigationStacks()
        {
            stack1urlBACK.Clear();
            stack1urlFWD.Clear();
            stack2urlBACK.Clear();
            stack2urlFWD.Clear();
        }

        /// <summary>
        /// Translates a temporary path back through tempFileLookupList; the key must exist, or
        /// KeyNotFoundException escapes. The path is pushed unless it equals the current top, so
        /// repeated visits to one page make a single history entry.
        /// </summary>
        private void pushNonTempFilesOnStack(Stack<string> mStack, string fPath)
        {
            if (fPath.Contains(TEMPCWPATH))
            {
                fPath = tempFileLookupList[fPath];
            }
            if (mStack.Count < 1)
            {
                mStack.Push(fPath);
            }
            else if (mStack.Peek() != fPath)
            {
                mStack.Push(fPath);
            }
        }

        /// <summary>
        /// Once a pane's back stack holds more than one entry, deletes the temp folder of that
        /// pane's previous temporary file, taken as the first folder under the system temp path.
        /// With temp path C:\T\ and file C:\T\cw-tmp-dir-7\a\b.xml it removes C:\T\cw-tmp-dir-7. A
        /// new temporary path is then remembered for the next call. Failures, including an empty
        /// previous path, are ignored.
        /// </summary>
        private void ManageTempZipFiles(bool isLeft, string path)
        {
            Stack<string> backStack = null;
            string tempNavFile = "";
            if (isLeft)
            {
                backStack = stack1urlBACK;
                tempNavFile = tempLeftWebBrowserNavFile;
            }
            else
            {
                backStack = stack2urlBACK;
                tempNavFile = tempRightWebBrowserNavFile;
            }
            if (backStack.Count > 1)
            {
                try
                {
                    string tempPath = Path.GetTempPath();
                    int endOfTempDir = tempNavFile.IndexOf('\\', tempPath.Length);
                    string tempDir = tempNavFile.Remove(endOfTempDir);
                    if (Directory.Exists(tempDir))
                    {
                        Directory.Delete(tempDir, true);
                    }
                }
                catch
                {
                }
            }
            if (path.Contains(TEMPCWPATH))
            {
                if (isLeft)
                {
                    tempLeftWebBrowserNavFile = path;
                }
                else
                {
                    tempRightWebBrowserNavFile = path;
                }
            }
        }

        private void button26_Click(object sender, EventArgs e)
        {
            ShowHelpDocs();
        }

        public bool IsHelpFormVisible()
        {
            return false;
        }

        public void UpdateAnyExistingXPathHelp(string functionName)
        {
            if (IsHelpFormVisible())
            {
            }
        }

        public static string ResourceHelpPath()
        {
            return GetAdjustedAppDataPath() + @"\help\XMLQuire.pdf";
        }

        /// <summary>
        /// Opens the local help PDF through Explorer when it exists, otherwise the online copy; a
        /// failure to start either is ignored.
        /// </summary>
        public void ShowHelpDocs()
        {
            try
            {
                string helpPath = ResourceHelpPath();
                if (File.Exists(helpPath))
                {
                    // Quoted: Mono reads an unquoted argument string as a shell would, dropping backslashes.
                    Process.Start("explorer.exe", "\"" + helpPath + "\"");
                }
                else
                {
                    Process.Start("http://talmetor.com//coherentweb/resources/xmlquire.pdf");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// recentfiles.txt sits in the parent of UserAppDataPath, without the lower-casing that
        /// GetAdjustedAppDataPath applies.
        /// </summary>
        private string GetRecentFilesName()
        {
            string recentPath = Path.GetDirectoryName(Application.UserAppDataPath);
            recentPath += @"\recentfiles.txt";
            return recentPath;
        }

        /// <summary>
        /// Removes the first entry with exactly this name; the ListView item is left as it is.
        /// </summary>
        public void RemoveRecentFileFromList(string path)
        {
            int counter = 0;
            int foundIndex = -1;
            foreach (RecentFile recent in onlyRecentFiles)
            {
                if (recent.Name == path)
                {
                    foundIndex = counter;
                    break;
                }
                counter++;
            }
            if (foundIndex > -1)
            {
                onlyRecentFiles.RemoveAt(foundIndex);
            }
        }

        /// <summary>
        /// Refreshes only the first entry with this name.
        /// </summary>
        public void RefreshRecentFileFromList(string path)
        {
            foreach (RecentFile recent in onlyRecentFiles)
            {
                if (recent.Name == path)
                {
                    recent.Refresh();
                    break;
                }
            }
        }

        /// <summary>
        /// Watches only recentfiles.txt in its folder. SynchronizingObject makes Changed run on the
        /// editor form's thread, so the handler can touch controls. xmlEditor1 must already exist.
        /// </summary>
        public void InitFileWatcher()
        {
            string recentPath = GetRecentFilesName();
            fileWatcher = new FileSystemWatcher(Path.GetDirectoryName(recentPath), Path.GetFileName(recentPath));
            fileWatcher.Changed += new FileSystemEventHandler(fileWatcher_Changed);
            fileWatcher.SynchronizingObject = xmlEditor1.xForm;
            fileWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Several Changed events can arrive for one save. Starting a timer that is already running
        /// does not reset it, so a burst leads to one reload about 100 ms after the first event.
        /// </summary>
        private void fileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            initWatcherChangedTimer();
        }

        /// <summary>
        /// Reloads the list and re-highlights the previously current entry by name, since LoadList
        /// replaces every item.
        /// </summary>
        private void UpdateFileListFromFile()
        {
            string currentName = "";
            if (currentOnlyRecentFile != null)
            {
                currentName = currentOnlyRecentFile.Name;
            }
            LoadList();
            if (currentName != "")
            {
                if (xmlEditor1.xForm.RecentFilesList.Items.ContainsKey(currentName))
                {
                    currentOnlyRecentFile = xmlEditor1.xForm.RecentFilesList.Items[currentName];
                    currentOnlyRecentFile.BackColor = Color.White;
                }
            }
        }

        private void initWatcherChangedTimer()
        {
            if (watcherChangedTimer == null)
            {
                watcherChangedTimer = new System.Windows.Forms.Timer();
                watcherChangedTimer.Interval = 100;
                watcherChangedTimer.Tick += new EventHandler(watcherChangedTimer_Tick);
            }
            watcherChangedTimer.Start();
        }

        /// <summary>
        /// Stops first, so each burst of changes gives one reload.
        /// </summary>
        private void watcherChangedTimer_Tick(object sender, EventArgs e)
        {
            watcherChangedTimer.Stop();
            UpdateFileListFromFile();
        }

        /// <summary>
        /// Creates, without starting, the one-second timer whose tick stops itself and turns
        /// watcher events back on.
        /// </summary>
        private void initFileWatchTimer()
        {
            fileWatchTimer = new System.Windows.Forms.Timer();
            fileWatchTimer.Interval = 1000;
            fileWatchTimer.Tick += new EventHandler(fileWatchTimer_Tick);
        }

        private void fileWatchTimer_Tick(object sender, EventArgs e)
        {
            fileWatchTimer.Stop();
            fileWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Resets the current entry to the normal grey and deselects it; currentOnlyRecentFile
        /// itself is kept.
        /// </summary>
        public void UnhighlightCurrentFile()
        {
            if (currentOnlyRecentFile != null)
            {
                currentOnlyRecentFile.BackColor = Color.Gainsboro;
                if (currentOnlyRecentFile.Selected)
                {
                    currentOnlyRecentFile.Selected = false;
                }
            }
        }

        /// <summary>
        /// For a new path the list is sorted by age, index 0 is evicted once 30 entries exist, and
        /// the view is re-sorted. A known path is only made current, and its image index goes from
        /// 12 (as loaded) to 7. Either way the item turns white and the list is saved, which
        /// rewrites the watched file and can trigger a reload.
        /// </summary>
        public void AddToList(string path)
        {
            if (currentOnlyRecentFile != null)
            {
                currentOnlyRecentFile.BackColor = Color.Gainsboro;
            }
            // A file given at start-up is added before FrmOnlyXml has loaded the list.
            if (onlyRecentFiles == null) LoadList();
            ListView recentList = xmlEditor1.xForm.RecentFilesList;
            if (!recentList.Items.ContainsKey(path))
            {
                int maxFiles = 30;
                onlyRecentFiles.Sort(RecentFile.CreateAgeComparer());
                if (onlyRecentFiles.Count >= maxFiles)
                {
                    RecentFile oldest = onlyRecentFiles[0];
                    recentList.Items.RemoveByKey(oldest.Name);
                    onlyRecentFiles.RemoveAt(0);
                }
                RecentFile newRecent = new RecentFile(path);
                onlyRecentFiles.Add(newRecent);
                ListViewItem item = new ListViewItem();
                item.Name = path;
                item.ToolTipText = path;
                item.Text = Path.GetFileName(path);
                item.ImageIndex = 7;
                currentOnlyRecentFile = item;
                recentList.Items.Add(item);
                recentList.Sorting = SortOrder.Ascending;
                recentList.Sort();
            }
            else
            {
                currentOnlyRecentFile = recentList.Items[path];
                if (currentOnlyRecentFile.ImageIndex == 12)
                {
                    currentOnlyRecentFile.ImageIndex = 7;
                }
            }
            currentOnlyRecentFile.BackColor = Color.White;
            StoreList();
        }

        /// <summary>
        /// Batch add: call PreAddToListMulti once, AddToListMulti for each path, then
        /// PostAddToListMulti, so the sorting and the save happen once instead of once per file.
        /// </summary>
        public void PreAddToListMulti()
        {
            onlyRecentFiles.Sort(RecentFile.CreateAgeComparer());
        }

        public void PostAddToListMulti()
        {
            ListView recentList = xmlEditor1.xForm.RecentFilesList;
            recentList.Sorting = SortOrder.Ascending;
            recentList.Sort();
            StoreList();
        }

        /// <summary>
        /// Skips paths already listed or missing on disk. At the 30-entry cap it evicts index 0,
        /// relying on the sort done by PreAddToListMulti. New items keep image 12 and none becomes
        /// current.
        /// </summary>
        public void AddToListMulti(string path)
        {
            ListView recentList = xmlEditor1.xForm.RecentFilesList;
            if (!recentList.Items.ContainsKey(path) && File.Exists(path))
            {
                int maxFiles = 30;
                if (onlyRecentFiles.Count >= maxFiles)
                {
                    RecentFile oldest = onlyRecentFiles[0];
                    recentList.Items.RemoveByKey(oldest.Name);
                    onlyRecentFiles.RemoveAt(0);
                }
                RecentFile newRecent = new RecentFile(path);
                onlyRecentFiles.Add(newRecent);
                ListViewItem item = new ListViewItem();
                item.Name = path;
                item.ToolTipText = path;
                item.Text = Path.GetFileName(path);
                item.ImageIndex = 12;
                recentList.Items.Add(item);
            }
        }

        /// <summary>
        /// Write failures are ignored and leave the previous file in place.
        /// </summary>
        public void StoreList()
        {
            string recentPath = GetRecentFilesName();
            string[] lines = new string[onlyRecentFiles.Count];
            int counter = 0;
            foreach (RecentFile recent in onlyRecentFiles)
            {
                lines[counter] = recent.FileValue();
                counter++;
            }
            try
            {
                File.WriteAllLines(recentPath, lines);
            }
            catch
            {
            }
        }

        public XmlForm XmlEditorForm
        {
            get
            {
                return xmlEditor1.xForm;
            }
        }

        /// <summary>
        /// Rebuilds both the view and onlyRecentFiles from recentfiles.txt. A line that
        /// RecentFile.CreateFromLine rejects becomes a numbered placeholder such as "1.
        /// --------------", so the entry count matches the line count. View items are sorted with
        /// FileListComparer and the list by age, so the two orders can differ.
        /// </summary>
        public void LoadList()
        {
            try
            {
                string recentPath = GetRecentFilesName();
                ListView recentList = xmlEditor1.xForm.RecentFilesList;
                if (recentList.Items.Count > 0)
                {
                    recentList.Items.Clear();
                }
                onlyRecentFiles = new List<RecentFile>();
                if (File.Exists(recentPath))
                {
                    string[] lines = File.ReadAllLines(recentPath);
                    ListViewItem[] items = new ListViewItem[lines.Length];
                    int itemIndex = 0;
                    int invalidCount = 0;
                    foreach (string line in lines)
                    {
                        RecentFile recent = RecentFile.CreateFromLine(line);
                        if (recent == null)
                        {
                            invalidCount++;
                            recent = new RecentFile(invalidCount.ToString() + ". --------------");
                        }
                        onlyRecentFiles.Add(recent);
                        ListViewItem item = new ListViewItem();
                        item.ToolTipText = recent.Name;
                        item.Name = recent.Name;
                        item.Text = Path.GetFileName(recent.Name);
                        item.ImageIndex = 12;
                        items[itemIndex] = item;
                        itemIndex++;
                    }
                    Array.Sort(items, new FileListComparer());
                    onlyRecentFiles.Sort(RecentFile.CreateAgeComparer());
                    recentList.Items.AddRange(items);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reuses one preview form; any failure is reported as a possibly missing printer.
        /// </summary>
        public void ShowPrintPreview()
        {
            try
            {
                if (formPrintPreview == null)
                {
                    formPrintPreview = new FormPrintPreview(this);
                }
                formPrintPreview.Show();
                formPrintPreview.Activate();
                formPrintPreview.showPreviewPage();
            }
            catch
            {
                MessageBox.Show("Error when preparing preview, please check you have a printer installed", "Print Preview", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        public static XmlForm CurrentXmlEditor
        {
            get
            {
                return currentXmlEditor;
            }
            set
            {
                currentXmlEditor = value;
            }
        }

        /// <summary>
        /// Moves checked items that are not in the "pinned" group into group 0 and switches their
        /// save-list marker to '*', matching how LoadRecentFiles restores group 0.
        /// </summary>
        private void PinCheckedListItems(ListView lv)
        {
            try
            {
                foreach (ListViewItem li in lv.CheckedItems)
                {
                    if (li.Group.Name != "pinned")
                    {
                        li.Group = lv.Groups[0];
                        li.ImageIndex = 10;
                        if (lv.Name == "listView1")
                        {
                            AddPinMarkerToSaveList(li, recentFilesToSave);
                        }
                        else if (lv.Name == "listViewP6")
                        {
                            AddPinMarkerToSaveList(li, recentXPathToSave);
                        }
                        else
                        {
                            AddPinMarkerToSaveList(li, recentXsltToSave);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Does the same for group 2 ("xpath") with the '!' marker.
        /// </summary>
        private void PinXPathCheckedListItems(ListView lv)
        {
            try
            {
                foreach (ListViewItem li in lv.CheckedItems)
                {
                    if (li.Group.Name != "xpath")
                    {
                        li.Group = lv.Groups[2];
                        li.ImageIndex = 10;
                        if (lv.Name == "listView1")
                        {
                            AddXPathMarkerToSaveList(li, recentFilesToSave);
                        }
                        else if (lv.Name == "listViewP6")
                        {
                            AddXPathMarkerToSaveList(li, recentXPathToSave);
                        }
                        else
                        {
                            AddXPathMarkerToSaveList(li, recentXsltToSave);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rewrites the first entry whose path, with the marker skipped, equals the item's Name.
        /// </summary>
        private void AddPinMarkerToSaveList(ListViewItem li, List<string> saveList)
        {
            string key = li.Name;
            for (int counter = 0; counter < saveList.Count; counter++)
            {
                string savedKey = saveList[counter].Substring(1);
                if (savedKey == key)
                {
                    saveList[counter] = '*' + li.Name;
                    return;
                }
            }
        }

        private void AddXPathMarkerToSaveList(ListViewItem li, List<string> saveList)
        {
            string key = li.Name;
            for (int counter = 0; counter < saveList.Count; counter++)
            {
                string savedKey = saveList[counter].Substring(1);
                if (savedKey == key)
                {
                    saveList[counter] = '!' + li.Name;
                    return;
                }
            }
        }

        private void HighLightItem(ListViewItemMouseHoverEventArgs e)
        {
        }

        private void UnHighlightItem(ListView lv, string key)
        {
        }

        /// <summary>
        /// Replaces the adjusted data-path prefix with {application-data}\. For example
        /// "&lt;data&gt;\dtds\a.dtd" becomes "{application-data}\dtds\a.dtd", and "&lt;data&gt;" on
        /// its own becomes the bare token.
        /// </summary>
        private string stripAppDataFromPath(string newPath)
        {
            string strippedPath = newPath;
            string appDataToken = "{application-data}\\";
            string appPathToken = "{application-path}\\";
            try
            {
                if (strippedPath == GetAdjustedAppDataPath())
                {
                    strippedPath = appDataToken;
                }
                else if (strippedPath.StartsWith(GetAdjustedAppDataPath()))
                {
                    strippedPath = appDataToken + strippedPath.Substring(GetAdjustedAppDataPath().Length + 1);
                }
                else if (strippedPath == Application.ExecutablePath)
                {
                    strippedPath = appPathToken;
                }
                else if (strippedPath.StartsWith(Application.ExecutablePath))
                {
                    strippedPath = appDataToken + strippedPath.Substring(Application.ExecutablePath.Length + 1);
                }
            }
            catch (Exception)
            {
            }
            return strippedPath;
        }

        private void button14_TextChanged(object sender, EventArgs e)
        {
        }

        private void linkLabel8_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start("http://www.talmetor.com");
            }
            catch
            {
            }
        }

        private void button17_Click_1(object sender, EventArgs e)
        {
            showDirectory(storedSettings.ResInputPathProp);
        }

        private void Form1_Paint(object sender, PaintEventArgs e)
        {
        }

        /// <summary>
        /// Finds the first free numbered name: for "C:\out\", "result" and "xml" it tries
        /// C:\out\result-1.xml, then -2, and so on. The trailing backslash is removed first so none
        /// is doubled; newPath must be non-empty.
        /// </summary>
        public static string GetNewFilenameForCurrentPath(string newPath, string fName, string fExtension)
        {
            if (newPath[newPath.Length - 1] == '\\')
            {
                newPath = newPath.Remove(newPath.Length - 1);
            }
            int fileNumber = 1;
            string newFilePath = newPath + "\\" + fName + "-" + fileNumber + "." + fExtension;
            while (File.Exists(newFilePath))
            {
                fileNumber++;
                newFilePath = newPath + "\\" + fName + "-" + fileNumber + "." + fExtension;
            }
            return newFilePath;
        }

        /// <summary>
        /// Turns the zip marker form into all backslashes: "C:\z.zip\/d/f.xml" becomes
        /// "C:\z.zip\\d\f.xml", the marker becoming a double backslash. Paths without the marker
        /// are returned unchanged.
        /// </summary>
        public static string GetAllBackSlashPath(string uriValue)
        {
            if (uriValue != "" && uriValue.Contains("\\/"))
            {
                int markerPos = uriValue.IndexOf("\\/") + 1;
                string zipPart = uriValue.Remove(markerPos);
                string entryPart = uriValue.Substring(markerPos).Replace('/', '\\');
                uriValue = zipPart + entryPart;
            }
            return uriValue;
        }

        /// <summary>
        /// Reverses GetAllBackSlashPath. The last double backslash becomes "\/" and the backslashes
        /// after it become '/'; a double backslash at position 0, such as a UNC prefix, is not
        /// touched. A value containing "//" that is not an ftp or http URL is read as a URI, and
        /// its local path is converted the same way, or returned as is when it has no double
        /// backslash.
        /// </summary>
        public static string GetPartFwdSlashPath(string uriValue)
        {
            int markerPos;
            string firstPart, lastPart;
            if (uriValue != "" && uriValue.LastIndexOf("\\\\") > 0)
            {
                markerPos = uriValue.LastIndexOf("\\\\") + 1;
                firstPart = uriValue.Remove(markerPos);
                lastPart = uriValue.Substring(markerPos).Replace('\\', '/');
                uriValue = firstPart + lastPart;
            }
            if (uriValue != "" && uriValue.Contains("//") && (!uriValue.StartsWith("ftp:/") && !uriValue.StartsWith("http:/")))
            {
                Uri fileUri = new Uri(uriValue);
                string localPath = fileUri.LocalPath;
                if (localPath.LastIndexOf("\\\\") > 0)
                {
                    markerPos = localPath.LastIndexOf("\\\\") + 1;
                    try
                    {
                        firstPart = localPath.Remove(markerPos);
                        lastPart = localPath.Substring(markerPos).Replace('\\', '/');
                        uriValue = firstPart + lastPart;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    uriValue = localPath;
                }
            }
            return uriValue;
        }

        /// <summary>
        /// Zip entries, whose names contain '/', take their folder from the group header.
        /// </summary>
        private string GetDirname(ListViewItem lit)
        {
            string dirName = lit.Name;
            if (dirName.Contains("/"))
            {
                dirName = lit.Group.Header;
            }
            return dirName;
        }

        private void UpdateCommonLabels(string strDate, ListViewItem li)
        {
        }

        private void UpdateFileViewer()
        {
        }

        private void ChangeToCheckedListItems()
        {
        }

        /// <summary>
        /// Splits the target into a zip file and an entry, collapses "../" steps in the entry, and
        /// returns the two joined by the "\/" marker.
        /// </summary>
        private static string OverwriteZipEntry(string outputPath, string targetPath)
        {
            string zipPath = "";
            string entryPath = "";
            ZipHandler.GetZipFileDetails(targetPath, ref zipPath, ref entryPath);
            entryPath = ResolveDoubleDots(entryPath);
            using (ionic.utils.zip.ZipFile zip = ionic.utils.zip.ZipFile.Read(zipPath))
            {
                zip.Save();
            }
            return zipPath + "\\/" + entryPath;
        }

        /// <summary>
        /// Collapses one "../" at a time against the folder before it, then recurses.
        /// "a/b/../c.xml" becomes "a/c.xml" and "b/../c.xml" becomes "c.xml". A "../" at the very
        /// start is left as is, which also ends the recursion.
        /// </summary>
        private static string ResolveDoubleDots(string innerPath)
        {
            MatchCollection matches = Regex.Matches(innerPath, "\\.\\./");
            if (matches.Count > 0)
            {
                if (matches[0].Index > 0)
                {
                    string basePart = innerPath.Remove(matches[0].Index - 1);
                    string remainder = innerPath.Substring(matches[0].Index + 3);
                    int lastSlash = basePart.LastIndexOf('/');
                    basePart = (lastSlash > -1) ? basePart.Remove(lastSlash) : "";
                    if (basePart != "")
                    {
                        innerPath = basePart + "/" + remainder;
                    }
                    else
                    {
                        innerPath = remainder;
                    }
                    innerPath = ResolveDoubleDots(innerPath);
                }
            }
            return innerPath;
        }

        /// <summary>
        /// Checks the first two columns of ExportExtensionMapping, with row 0 as the source and row
        /// 1 as the target extension, both without dots. An empty source is skipped and matching is
        /// case-sensitive. With "htm" mapped to "html", out\a.htm becomes out\a.html; the first
        /// match wins.
        /// </summary>
        private string MapPathExtensions(string targetPath)
        {
            string extension = Path.GetExtension(targetPath);
            string mappedPath = targetPath;
            if (storedSettings.ExportExtensionMapping != null)
            {
                for (int counter = 0; counter < 2; counter++)
                {
                    string fromExtension = "." + storedSettings.ExportExtensionMapping[0, counter];
                    if (fromExtension != ".")
                    {
                        if (fromExtension == extension)
                        {
                            string toExtension = storedSettings.ExportExtensionMapping[1, counter];
                            mappedPath = mappedPath.Remove(mappedPath.Length - extension.Length);
                            mappedPath = mappedPath + "." + toExtension;
                            break;
                        }
                    }
                }
            }
            return mappedPath;
        }

        private void ToggleTreeViewVisibility()
        {
            this.Cursor = Cursors.WaitCursor;
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Expands nextNode and its descendants down to requiredNestedIncrease levels: 1 expands
        /// just this node, and 2 its children as well. Nodes showing image 59 or 61 are not
        /// expanded, and their subtrees are not visited.
        /// </summary>
        private void ExpandTreeNodes(int requiredNestedIncrease, TreeNode nextNode)
        {
            int imageIndex = nextNode.ImageIndex;
            if (imageIndex != 59 && imageIndex != 61)
            {
                nextNode.Expand();
                if (requiredNestedIncrease - 1 > 0)
                {
                    for (int counter = 0; counter < nextNode.Nodes.Count; counter++)
                    {
                        ExpandTreeNodes(requiredNestedIncrease - 1, nextNode.Nodes[counter]);
                    }
                }
            }
        }

        public void IndicateXmlFileDirty(XmlEditor xe)
        {
            xmlEditor1.xForm.SaveButton.Enabled = true;
        }

        /// <summary>
        /// A count of 1 uses the singular label; every other count, including 0, uses the plural.
        /// </summary>
        private string GetFolderViewText(int listviewCount)
        {
            string prefix = " Items: ";
            if (listviewCount == 1)
            {
                prefix = " Item: ";
            }
            string viewText = prefix + listviewCount;
            return viewText;
        }

        /// <summary>
        /// Both points are client coordinates: the mouse relative to this form and the button
        /// relative to its own form, so the test holds when the button sits on this form. Points on
        /// the right and bottom edges count as outside.
        /// </summary>
        public void GetButtonDetails(object sender, out System.Windows.Forms.Control btn, out bool isMouseOverButton)
        {
            btn = (Control)sender;
            Point mouseControlArea = PointToClient(Control.MousePosition);
            Point btnPos = btn.FindForm().PointToClient(
                btn.Parent.PointToScreen(btn.Location));
            isMouseOverButton = (mouseControlArea.X >= btnPos.X) && (mouseControlArea.Y >= btnPos.Y) &&
                            (mouseControlArea.X < btnPos.X + btn.Width) && (mouseControlArea.Y < btnPos.Y + btn.Height);
        }
        public static void GradientBrush(object sender, PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                Control ctrl = (Control)sender;
                Rectangle r = ctrl.ClientRectangle;
                System.Drawing.Drawing2D.LinearGradientBrush lgb = new System.Drawing.Drawing2D.LinearGradientBrush(r, Color.FromArgb(40, 73, 127), Color.FromArgb(80, 113, 167), System.Drawing.Drawing2D.LinearGradientMode.Vertical);
                g.FillRectangle(lgb, r);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills the clip rectangle shrunk by border on every side, so a 100 x 20 clip with border
        /// 2 becomes 96 x 16, starting 2 pixels in. A result with no width or height draws nothing.
        /// The brush runs from stopColor to startColor along brushDirection.
        /// </summary>
        public static void GradientBrushColor(object sender, PaintEventArgs e, Color startColor, Color stopColor, System.Drawing.Drawing2D.LinearGradientMode brushDirection, int border)
        {
            try
            {
                Graphics g = e.Graphics;
                Control ctrl = (Control)sender;
                Rectangle r = e.ClipRectangle;
                r.Location = new Point(r.Left + border, r.Top + border);
                r.Height -= 2 * border;
                r.Width -= 2 * border;
                if (r.Height < 1 || r.Width < 1)
                {
                    return;
                }

                System.Drawing.Drawing2D.LinearGradientBrush lgb = new System.Drawing.Drawing2D.LinearGradientBrush(r, stopColor, startColor, brushDirection);
                g.FillRectangle(lgb, r);
            }
            catch
            {
            }
        }

        public Dictionary<string, byte> AllLoadedUris
        {
            get
            {
                return allLoadedUris;
            }
        }

        /// <summary>
        /// Reads xsds\xsd-loader.txt, one "namespace,file" pair per line, into rows [found, "",
        /// namespace, name, path]. Lines that start with "targetnamespace" before the first row is
        /// added are treated as headers, and lines with fewer than two fields are skipped. A
        /// missing loader file leaves the table untouched, and other failures are swallowed.
        /// </summary>
        private static void LoadXsdSettings(ref DataTable inputXsd)
        {
            XmlSerializer reader = new XmlSerializer(typeof(DataTable));
            try
            {
                string preLoadedResources = ResourceFilePath + @"\xsds\";
                string testFilePath = preLoadedResources + "xsd-loader.txt";
                if (!File.Exists(testFilePath))
                {
                    return;
                }
                string[] strLines = File.ReadAllLines(testFilePath);
                int lineCounter = 0;
                inputXsd.BeginLoadData();
                foreach (string line in strLines)
                {
                    if (lineCounter == 0)
                    {
                        if (line.Trim().ToLower().StartsWith("targetnamespace"))
                        {
                            //we have a header record - discard
                            continue;
                        }
                    }
                    string[] nsAndFile = line.Split(new char[] { ',' });
                    if (nsAndFile.Length < 2) continue;
                    else
                    {
                        string ns = nsAndFile[0].Trim();
                        string fileOrPath = nsAndFile[1].Trim();
                        string path = "";
                        string name = "";
                        bool isFound = false;
                        // A UNC path, one containing ':' or a rooted '/' path (Linux) is used as given; anything else is
                        // taken relative to the xsds folder. Missing files are still added, with
                        // the first column false.
                        if (fileOrPath.StartsWith("\\\\") || fileOrPath.IndexOf(':') > -1 || (Path.DirectorySeparatorChar == '/' && fileOrPath.StartsWith("/")))
                        {
                            path = fileOrPath;
                            name = Path.GetFileName(path);
                        }
                        else
                        {
                            name = fileOrPath;
                            path = preLoadedResources + fileOrPath;
                        }
                        isFound = File.Exists(path);
                        inputXsd.Rows.Add(new object[5] { isFound, "", ns, name, path });
                        lineCounter++;
                    }



                }
                inputXsd.EndLoadData();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs once, guarded by inputXsdLocationTable. The input validator table is preloaded from
        /// the loader file and the output table starts empty; each is recreated if it ends up
        /// without columns.
        /// </summary>
        private void InitialiseXsdSchemaTables()
        {
            if ((inputXsdLocationTable == null))
            {
                try
                {
                    inputXsdLocationTable = ExpressionHandler.InitialiseSchemaValidatorTable(); //these don't get modified
                    outputXsdLocationTable = null;
                    resourceXsdTable = ExpressionHandler.InitialiseSchemaValidatorTable(); //these don't get modified
                    inputValidatorTable = ExpressionHandler.InitialiseSchemaValidatorTable(false);
                    LoadXsdSettings(ref inputValidatorTable);
                    if ((inputValidatorTable == null) || (inputValidatorTable.Columns.Count == 0))
                    {
                        inputValidatorTable = ExpressionHandler.InitialiseSchemaValidatorTable(false);
                    }
                    if ((outputValidatorTable == null) || (outputValidatorTable.Columns.Count == 0))
                    {
                        outputValidatorTable = ExpressionHandler.InitialiseSchemaValidatorTable(false);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Copies the cached state of the chosen side into the caller's variables: false selects
        /// the input side and true the XSLT output side. The tables are created first if needed.
        /// </summary>
        private void updateCachedReferences(bool isForXsltOutput, ref DataTable dt, ref XmlSchemaSet cachedSchemas, ref List<String[]> cachedUriList, ref Dictionary<XmlQualifiedName, List<XmlSchemaElement>> cachedSubGroup, ref bool isXslt1)
        {
            InitialiseXsdSchemaTables();
            if (!isForXsltOutput)
            {
                dt = inputValidatorTable;
                cachedSchemas = xmlSchemasIn;
                cachedUriList = cachedInUriList;
                cachedSubGroup = xmlSubGroupIn;
                isXslt1 = schemaInIsXslt1Based;
            }
            else
            {
                dt = outputValidatorTable;
                cachedSchemas = xmlSchemasOut;
                cachedUriList = cachedOutUriList;
                cachedSubGroup = xmlSubGroupOut;
                isXslt1 = schemaOutIsXslt1Based;
            }

        }

        /// <summary>
        /// Stores a finished build into the chosen side's fields and clears that side's dirty flag.
        /// This is where the set that InvokeGetSchemaSet later reuses gets recorded.
        /// </summary>
        private void updateCaches(bool isForXsltOutput, ref XmlSchemaSet cachedSchemas, ref List<String[]> cachedUriList, ref Dictionary<XmlQualifiedName, List<XmlSchemaElement>> cachedSubGroup, bool schemaIsXslt1, List<XmlSchemaObject> xseList, Dictionary<string, int> schemaElementPointers, List<XmlSchemaAttribute> attList)
        {
            if (!isForXsltOutput)
            {
                xmlSchemasIn = cachedSchemas;
                cachedInUriList = cachedUriList;
                inputSchemaSetDirty = false;
                xmlSubGroupIn = cachedSubGroup;
                schemaInIsXslt1Based = schemaIsXslt1;
                xseListIn = xseList;
                xsaListIn = attList;
                schemaElementInPointers = schemaElementPointers;
            }
            else
            {
                xmlSchemasOut = cachedSchemas;
                cachedOutUriList = cachedUriList;
                outputSchemaDirty = false;
                xmlSubGroupOut = cachedSubGroup;
                schemaOutIsXslt1Based = schemaIsXslt1;
                xseListOut = xseList;
                xsaListOut = attList;
                schemaElementOutPointers = schemaElementPointers;
            }
        }

        public List<XmlSchemaObject> GetXseList(bool isForXsltOutput)
        {
            if (isForXsltOutput)
            {
                return xseListOut;
            }
            else
            {
                return xseListIn;
            }
        }

        public List<XmlSchemaAttribute> GetXsaList(bool isForXsltOutput)
        {
            if (isForXsltOutput)
            {
                return xsaListOut;
            }
            else
            {
                return xsaListIn;
            }
        }

        public Dictionary<string, int> GetAllElementPointers(bool isForXsltOutput)
        {
            if (isForXsltOutput)
            {
                return schemaElementOutPointers;
            }
            else
            {
                return schemaElementInPointers;
            }
        }

        public bool XsltLiteralResultElement
        {
            get
            {
                return xsltLiteralResultElement;
            }
        }

        /// <summary>
        /// Returns the side's cached set unless forceReCompile is set. Otherwise it runs
        /// GetSchemaSet through BeginInvoke on a pool thread and pumps the message loop every 10
        /// ms, so the window stays responsive while the schemas compile. An exception from
        /// EndInvoke is swallowed, and the fields of the freshly constructed result are returned.
        /// </summary>
        public XmlSchemaSet InvokeGetSchemaSet(bool isForXsltOutput, bool forceReCompile, out Dictionary<XmlQualifiedName, List<XmlSchemaElement>> cachedSubGroup)
        {
            XmlSchemaSet sideSchemas = isForXsltOutput ? xmlSchemasOut : xmlSchemasIn;
            if (sideSchemas != null && (!forceReCompile))
            {
                cachedSubGroup = isForXsltOutput ? xmlSubGroupOut : xmlSubGroupIn;
                return sideSchemas;
            }
            SchemaSetResults rawResults = new SchemaSetResults();
            cachedSubGroup = null;
            multiGetSchemaSet caller = new multiGetSchemaSet(GetSchemaSet);
            IAsyncResult asyncResultFrag = caller.BeginInvoke(_schemaSyncContext, isForXsltOutput, forceReCompile, null, null);
            while (!asyncResultFrag.AsyncWaitHandle.WaitOne(10, false))
            {
                Application.DoEvents();
            }
            try
            {
                rawResults = caller.EndInvoke(asyncResultFrag);
            }
            catch (Exception)
            {
            }
            // GetSchemaSet gives null while an earlier compile error stands.
            if (rawResults == null) return null;
            cachedSubGroup = rawResults.SubstitutionGroups;
            return rawResults.SchemaSet;
        }

        /// <summary>
        /// Builds or reuses the schema set for one side. isRecompile stays true while the cache
        /// still matches. It turns false, meaning rebuild, when no list was cached, the table's row
        /// count or any row changed, a recompile is forced, the XSLT version setting changed, or
        /// the editor's root namespace differs from the loaded catalog namespace or newly appears
        /// in the catalog. A rebuild loads the base schemas and every table row, gathers elements,
        /// attributes and substitution groups, compiles the set, and stores everything through
        /// updateCaches.
        /// </summary>
        public SchemaSetResults GetSchemaSet(AsyncContext aContext, bool isForXsltOutput, bool forceReCompile)
        {
            List<String[]> schemaSource = new List<String[]>();
            XmlSchemaSet cachedSchemas = null;
            bool cachedIsXslt1 = false;
            SchemaSetResults returnSchemaSetAndErrors = new SchemaSetResults();
            List<String[]> cachedUriList = null;

            Dictionary<XmlQualifiedName, List<XmlSchemaElement>> cachedSubGroup = null;
            returnSchemaSetAndErrors.SubstitutionGroups = cachedSubGroup;

            DataTable dt = null;

            List<XmlSchemaObject> xsdElementList;
            List<XmlSchemaAttribute> xsdAttribList;
            Dictionary<string, byte> unorderedLoadedUris = null;
            string xsdLocation = "";
            bool isRecompile = true;


            try
            {
                if (isForXsltOutput)
                {
                    if (!forceReCompile && schemaSetCompileErrorOut != "") return null; //skip - already had an error here
                    schemaSetCompileErrorOut = "";
                }
                else
                {
                    if (!forceReCompile && schemaSetCompileErrorIn != "") return null; //skip - already had an error here
                    schemaSetCompileErrorIn = "";
                }

                unorderedLoadedUris = new Dictionary<string, byte>();
                updateCachedReferences(isForXsltOutput, ref dt, ref cachedSchemas, ref cachedUriList, ref cachedSubGroup, ref cachedIsXslt1);
                isRecompile = true;
                if (cachedUriList == null)
                {
                    isRecompile = false;
                }
                else if (dt.Rows.Count != cachedUriList.Count)
                {
                    isRecompile = false;
                }
                else if (forceReCompile)
                {
                    isRecompile = false;
                }
                else if (cachedIsXslt1 != storedSettings.IsXsltVersion1)
                {
                    isRecompile = false;
                }
                else if (xsdCatalogUris != null)
                {
                    if (xmlEditor1.CheckEditRootNamespace != xsdCatalogLoadedNamespace && xsdCatalogLoadedNamespace != "")
                    {
                        isRecompile = false;
                    }
                    else if (xsdCatalogLoadedNamespace == "")
                    {
                        if (xsdCatalogUris.ContainsKey(xmlEditor1.CheckEditRootNamespace))
                        {
                            isRecompile = false;
                        }
                    }
                }

                // Also fills schemaSource with the table's namespace and path pairs, and clears
                // isRecompile when any row differs from the cache.
                List<string> testsList = AddUriPaths(schemaSource, cachedUriList, dt, ref isRecompile);

                if (!isRecompile)
                {
                    cachedUriList = schemaSource;
                    cachedSchemas = new XmlSchemaSet();

                    XmlHandler locHandler = new XmlHandler(cachedApp, storedSettings.GetLocationData());

                    XmlResolver bufferedResolver = null;
                    if (xsdCatalogUris == null)
                    {
                        xsdCatalogUris = new Dictionary<string, string>();
                    }
                    // A root namespace listed in the catalog lookup resolves includes and imports
                    // through that catalog; otherwise the handler's resolver is given the table's
                    // paths.
                    if (xsdCatalogUris.ContainsKey(xmlEditor1.CheckEditRootNamespace))
                    {
                        bufferedResolver = new XmlCatalogResolver(xsdCatalogUris[xmlEditor1.CheckEditRootNamespace]);
                    }
                    else
                    {
                        bufferedResolver = locHandler.SetupNewXmlResolver(testsList);
                    }
                    cachedSchemas.XmlResolver = bufferedResolver;
                    // Unique particle attribution violations are not reported, so content models
                    // that break that rule still compile.
                    cachedSchemas.CompilationSettings.EnableUpaCheck = false;

                    // The schema for schemas, the xml-namespace schema and the zip extension
                    // schema are always added ahead of the table's schemas.
                    string intialXmlSchemaPath = ResourceFilePath + @"\xsds\" + "xmlschema.xsd";
                    string xsdXmlPath = ResourceFilePath + @"\xsds\" + "xml.xsd";
                    XmlReader main_xsd = locHandler.GetXmlReaderFromPath(intialXmlSchemaPath);
                    cachedSchemas.Add("http://www.w3.org/2001/XMLSchema", main_xsd);
                    XmlReader main_xml = locHandler.GetXmlReaderFromPath(xsdXmlPath);
                    cachedSchemas.Add("http://www.w3.org/XML/1998/namespace", main_xml);
                    string xsdZipPath = ResourceFilePath + @"\xsds\" + "expath-zip.xsd";
                    string nsZip = "http://expath.org/ns/zip";

                    cachedIsXslt1 = storedSettings.IsXsltVersion1;
                    XmlReader xsltZip = locHandler.GetXmlReaderFromPath(xsdZipPath);
                    cachedSchemas.Add(nsZip, xsltZip);
                    if (IncludeXamlSchema)
                    {
                        string xsdXamlPath = ResourceFilePath + @"\xsds\" + "XamlPresentation2006.xsd";
                        string nsXamlPresentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
                        XmlReader xamlPresentation = locHandler.GetXmlReaderFromPath(xsdXamlPath);
                        cachedSchemas.Add(nsXamlPresentation, xamlPresentation);
                    }

                    foreach (String[] nsAndUriArray in schemaSource)
                    {
                        XmlReader sxr = locHandler.GetXmlReaderFromPath(nsAndUriArray[1]);
                        cachedSchemas.Add(nsAndUriArray[0], sxr);
                    }
                    List<XmlSchema> updatedSchemas = new List<XmlSchema>();
                    List<string> fileNameList = new List<string>();
                    cachedSubGroup = new Dictionary<XmlQualifiedName, List<XmlSchemaElement>>();
                    bool sourceTreeIsXslt = false;
                    xsdElementList = new List<XmlSchemaObject>();
                    xsdAttribList = new List<XmlSchemaAttribute>();
                    Byte schemaPtr = 0;
                    // Schemas with an empty SourceUri, and repeats of a lower-cased
                    // targetnamespace!filename key, are set aside for removal. Each remaining
                    // schema adds its substitution groups, elements, namespace and attributes.
                    foreach (XmlSchema schema in cachedSchemas.Schemas())
                    {
                        XmlSchema schema2 = schema;
                        if (schema2.SourceUri == string.Empty) //this is the dud schema we created as parent group
                        {
                            updatedSchemas.Add(schema2);
                        }
                        else
                        {
                            if (schema2.SourceUri != null)
                                xsdLocation = schema2.SourceUri.ToLower();

                            string testFileName = Path.GetFileName(xsdLocation);
                            if (schema2.TargetNamespace != null)
                            {
                                testFileName = schema2.TargetNamespace.ToLower() + '!' + testFileName;
                            }
                            if (fileNameList.Contains(testFileName))
                            {
                                //duplicate must be skipped
                                updatedSchemas.Add(schema2);
                            }
                            else
                            {
                                fileNameList.Add(testFileName);
                                if (!sourceTreeIsXslt)
                                {
                                    sourceTreeIsXslt = schema2.TargetNamespace == xsltNamespace;
                                }
                                foreach (XmlSchemaElement elm in schema2.Elements.Values)
                                {
                                    if (!elm.SubstitutionGroup.IsEmpty)
                                    {
                                        if (!cachedSubGroup.ContainsKey(elm.SubstitutionGroup))
                                        {
                                            cachedSubGroup.Add(elm.SubstitutionGroup, new List<XmlSchemaElement>());
                                        }
                                        cachedSubGroup[elm.SubstitutionGroup].Add(elm);

                                    }
                                }
                                string strTargetNs = schema2.TargetNamespace;
                                // Schemas for XSLT, XML Schema and the xml namespace are not
                                // compiled one by one or walked for elements, but their attributes
                                // are still collected.
                                if ((strTargetNs != xsltNamespace) && (strTargetNs != "http://www.w3.org/2001/XMLSchema") && (strTargetNs != "http://www.w3.org/XML/1998/namespace"))

                                {
                                    schema2.Compile(null, bufferedResolver);

                                    // XsdSchemaItemResolver adds the elements nested inside each
                                    // global element; InitRecursionTracker resets its tracking for
                                    // each one.
                                    XsdSchemaItemResolver xho = new XsdSchemaItemResolver();
                                    foreach (XmlSchemaObject item in schema2.Elements.Values)
                                    {
                                        XmlSchemaElement element = (XmlSchemaElement)item;
                                        xho.InitRecursionTracker();
                                        if (!xsdElementList.Contains(element))
                                        {
                                            xsdElementList.Add(element);
                                        }
                                        xho.GetContainedElements(element, xsdElementList, XmlEditor.ContainedSchemaNeed.allElements);
                                    }
                                }
                                // schemaPtr stays 0, so this dictionary only records which
                                // namespaces were seen.
                                if (strTargetNs != null && !unorderedLoadedUris.ContainsKey(strTargetNs))
                                {
                                    unorderedLoadedUris.Add(strTargetNs, schemaPtr);
                                }

                                foreach (XmlSchemaObject obj in schema2.Attributes.Values)
                                {
                                    AddAttributeToList(xsdAttribList, (XmlSchemaAttribute)obj);
                                }
                                foreach (XmlSchemaAttributeGroup xag in schema2.AttributeGroups.Values)
                                {
                                    AddAttributeGroupToList(xag, xsdAttribList);
                                }




                            }

                        }
                    }

                    if (isForXsltOutput)
                    {
                        schemaOutLoadedUris = unorderedLoadedUris;
                    }
                    else
                    {
                        schemaInLoadedUris = unorderedLoadedUris;
                    }
                    UpdateAllLoadedUris();

                    XsdElementComparer xec = new XsdElementComparer();
                    foreach (XmlSchema schema in updatedSchemas)
                    {
                        cachedSchemas.Remove(schema); //This stops it complaining for schemas with xsd:include but no namespace attribute
                    }
                    // Deduplicates by namespace#name. If {urn:a}item is declared in two schemas,
                    // only the first is kept, and tempElementIndexes maps "urn:a#item" to its
                    // index in the unique list.
                    List<XmlSchemaObject> xsdElementListUnique = new List<XmlSchemaObject>();
                    Dictionary<string, int> tempElementIndexes = new Dictionary<string, int>();
                    int tempCounter = 0;
                    foreach (XmlSchemaObject obj in xsdElementList)
                    {
                        XmlSchemaElement xe = (XmlSchemaElement)obj;
                        string tempKey = xe.QualifiedName.Namespace + '#' + xe.QualifiedName.Name;
                        if (!tempElementIndexes.ContainsKey(tempKey))
                        {
                            xsdElementListUnique.Add(xe);
                            tempElementIndexes.Add(tempKey, tempCounter);
                            tempCounter++;
                        }
                    }
                    // The handler is attached to this newly created set only, so it is never
                    // subscribed twice. Errors collect in SchemaCompileErrorList, and only the
                    // first is recorded for the side.
                    cachedSchemas.ValidationEventHandler += new ValidationEventHandler(cachedSchemas_ValidationEventHandler);
                    SchemaCompileErrorList = new List<XmlSchemaException>();
                    cachedSchemas.Compile();
                    if (SchemaCompileErrorList.Count > 0)
                    {
                        HandleSchemaCompileError(isForXsltOutput, SchemaCompileErrorList[0]);
                    }
                    xsltLiteralResultElement = sourceTreeIsXslt; //even if we got a compile error we might have found the xslt ns
                    updateCaches(isForXsltOutput, ref cachedSchemas, ref cachedUriList, ref cachedSubGroup, cachedIsXslt1, xsdElementListUnique, tempElementIndexes, xsdAttribList);
                }

            }
            catch (XmlSchemaException xexcp)
            {
                // Records the error for the side, which blocks later unforced builds, and shows
                // the last schema location with the message in the XPath location box.
                HandleSchemaCompileError(isForXsltOutput, xexcp);
                SetXPathLocationText(xsdLocation + "\r\n" + xexcp.Message);
            }
            catch (Exception exx) //temporary catch all
            {
                // Any other failure stores the location and message as the side's error string,
                // which blocks later unforced builds in the same way.
                string err = xsdLocation + "\r\n" + exx.Message;
                SetXPathLocationText(err);
                if (isForXsltOutput)
                {
                    schemaSetCompileErrorOut = err;
                }
                else
                {
                    schemaSetCompileErrorIn = err;
                }
            }
            // Whatever was built so far is returned, even after an error.
            returnSchemaSetAndErrors.SubstitutionGroups = cachedSubGroup;
            returnSchemaSetAndErrors.SchemaSet = cachedSchemas;
            return returnSchemaSetAndErrors;
        }


        /// <summary>
        /// Reads xsds\catalog.xml in the OASIS XML catalog namespace and maps each delegatePublic's
        /// publicIdStartString to its catalog attribute; a missing attribute gives "". A repeated
        /// publicIdStartString makes Add throw, so only the entries gathered before it are
        /// returned.
        /// </summary>
        private static Dictionary<string, string> PopulateCatalogXsdLookup(XmlHandler instanceXmlHandler)
        {
            Dictionary<string, string> returnCatalogList = new Dictionary<string, string>();
            string catalogPath = ResourceFilePath + @"\xsds\catalog.xml";
            if (File.Exists(catalogPath))
            {
                try
                {
                    System.Xml.XmlReader dtdReaderZipped = instanceXmlHandler.GetXmlReaderFromPath(catalogPath);
                    System.Xml.XPath.XPathDocument mainXsdCatalogDoc = new System.Xml.XPath.XPathDocument(dtdReaderZipped);
                    System.Xml.XPath.XPathNavigator navCmd = mainXsdCatalogDoc.CreateNavigator();
                    string expr = "/cat:catalog/*";
                    System.Xml.XPath.XPathExpression exprFn = navCmd.Compile(expr);
                    navCmd = mainXsdCatalogDoc.CreateNavigator();
                    XmlNamespaceManager namespaceManager = new XmlNamespaceManager(navCmd.NameTable);
                    namespaceManager.AddNamespace("cat", "urn:oasis:names:tc:entity:xmlns:xml:catalog");

                    exprFn.SetContext(namespaceManager);
                    XPathNodeIterator navIt = (XPathNodeIterator)navCmd.Evaluate(exprFn);
                    while (navIt.MoveNext())
                    {
                        XPathNavigator navCmd2 = navIt.Current.Clone();
                        if (navCmd2.NodeType == XPathNodeType.Element)
                        {
                            if (navCmd2.Name == "delegatePublic")
                            {
                                string pubId = "";
                                string dirRef = "";
                                // MoveToFirstAttribute has already moved onto the first attribute,
                                // so that one is checked before the loop walks the rest in
                                // document order.
                                navCmd2.MoveToFirstAttribute();
                                if (navCmd2.Name == "catalog")
                                    dirRef = navCmd2.Value;
                                else if (navCmd2.Name == "publicIdStartString")
                                    pubId = navCmd2.Value;
                                while (navCmd2.MoveToNextAttribute())
                                {
                                    if (navCmd2.Name == "catalog")
                                        dirRef = navCmd2.Value;
                                    else if (navCmd2.Name == "publicIdStartString")
                                        pubId = navCmd2.Value;
                                }
                                returnCatalogList.Add(pubId, dirRef);
                            }
                        }

                    }
                    dtdReaderZipped.Close();
                }
                catch
                {
                }
            }
            return returnCatalogList;
        }


        /// <summary>
        /// Reads columns 2 (namespace) and 4 (path) of each row into uriList and returns the paths.
        /// While matchesCache is true, each row is compared with the cached pair at the same
        /// position. A row that cannot be read is skipped but still uses up a position.
        /// </summary>
        private static List<string> AddUriPaths(List<String[]> uriList, List<String[]> cachedUriList, DataTable dt, ref bool matchesCache)
        {
            List<string> schemaPaths = new List<string>();
            int counter = -1;
            foreach (DataRow dr in dt.Rows)
            {
                counter++;
                try
                {
                    string uriValue = System.Convert.ToString(dr.ItemArray[2]);
                    string fullPath = System.Convert.ToString(dr.ItemArray[4]);
                    uriList.Add(new string[] { uriValue, fullPath });
                    schemaPaths.Add(fullPath);
                    if (matchesCache)
                    {
                        if ((uriValue != cachedUriList[counter][0]) | (fullPath != cachedUriList[counter][1]))
                        {
                            matchesCache = false;
                        }
                    }
                }
                catch
                {
                }
            }
            return schemaPaths;
        }

        /// <summary>
        /// Rebuilds the union of the namespaces seen in the input documents and in both schema
        /// sides, then adds the XML Schema instance namespace. The values are dummies, because only
        /// the keys are used.
        /// </summary>
        private void UpdateAllLoadedUris()
        {
            allLoadedUris = new Dictionary<string, byte>();
            byte dummyValue = 0;

            if (inputLoadedUris != null)
            {
                foreach (KeyValuePair<string, Byte> loadedUri in inputLoadedUris)
                {
                    allLoadedUris.Add(loadedUri.Key, dummyValue);
                }
            }
            if (schemaOutLoadedUris != null)
            {
                foreach (KeyValuePair<string, Byte> loadedUri in schemaOutLoadedUris)
                {
                    string key = loadedUri.Key;
                    if (!allLoadedUris.ContainsKey(key))
                    {
                        allLoadedUris.Add(key, dummyValue);
                    }
                }
            }
            if (schemaInLoadedUris != null)
            {
                foreach (KeyValuePair<string, Byte> loadedUri in schemaInLoadedUris)
                {
                    string key = loadedUri.Key;
                    if (!allLoadedUris.ContainsKey(key))
                    {
                        allLoadedUris.Add(key, dummyValue);
                    }
                }
            }
            allLoadedUris.Add("http://www.w3.org/2001/XMLSchema-instance", dummyValue);
        }

        /// <summary>
        /// Flattens an attribute group's attributes into the list, following nested attribute
        /// groups recursively.
        /// </summary>
        private static void AddAttributeGroupToList(XmlSchemaAttributeGroup xsag, List<XmlSchemaAttribute> xsaList)
        {
            foreach (XmlSchemaObject obj in xsag.Attributes)
            {
                if (obj is XmlSchemaAttribute)
                    AddAttributeToList(xsaList, (XmlSchemaAttribute)obj);
                else if (obj is XmlSchemaAttributeGroup)
                    AddAttributeGroupToList((XmlSchemaAttributeGroup)obj, xsaList);

            }
        }

        private static void AddAttributeToList(List<XmlSchemaAttribute> xsaList, XmlSchemaAttribute xsa)
        {
            if (!xsaList.Contains(xsa))
            {
                xsaList.Add(xsa);
            }
        }

        /// <summary>
        /// Formats the message, source URI, line and position into both the side's error string and
        /// an XmlParseError. The non-empty error string makes later unforced GetSchemaSet calls for
        /// that side return null.
        /// </summary>
        private void HandleSchemaCompileError(bool isForXsltOutput, XmlSchemaException xsdErr)
        {
            string msg = xsdErr.Message + "\r\n" + xsdErr.SourceUri + " - Line: " + xsdErr.LineNumber + " Pos: " + xsdErr.LinePosition;
            XmlParseError xpe = new XmlParseError(-1, -1, xsdErr.LineNumber, xsdErr.LinePosition);
            xpe.ErrorSourceUri = xsdErr.SourceUri;
            xpe.Message = msg;
            if (isForXsltOutput)
            {
                schemaSetParseErrOut = xpe;
                schemaSetCompileErrorOut = msg;
            }
            else
            {
                schemaSetParseErrIn = xpe;
                schemaSetCompileErrorIn = msg;
            }
        }

        /// <summary>
        /// Through InvokeGetSchemaSet, GetSchemaSet runs on a pool thread, so from there the text
        /// is marshalled to the form's thread with BeginInvoke; on the form's own thread it is set
        /// directly.
        /// </summary>
        private void SetXPathLocationText(string text)
        {
            if (xmlEditor1.xForm.InvokeRequired)
            {
                xmlEditor1.xForm.BeginInvoke(new MethodInvoker(delegate { xmlEditor1.xForm.XPathLocationBox.Text = text; }));
            }
            else
            {
                xmlEditor1.xForm.XPathLocationBox.Text = text;
            }
        }

        /// <summary>
        /// Zero-sized controls are skipped, since LinearGradientBrush rejects an empty rectangle.
        /// </summary>
        public static void GradientBrushGreyColorToolbar(object sender, PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                Control ctrl = (Control)sender;
                Rectangle r = ctrl.ClientRectangle;
                if (r.Height > 0 && r.Width > 0)
                {
                    System.Drawing.Drawing2D.LinearGradientBrush lgb = new System.Drawing.Drawing2D.LinearGradientBrush(r, Color.FromArgb(95, 105, 125), Color.FromArgb(35, 45, 65), System.Drawing.Drawing2D.LinearGradientMode.Vertical);
                    g.FillRectangle(lgb, r);
                }
            }
            catch
            {
            }
        }

        public static void GradientBrushGreyColorToolbarLight(object sender, PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                Control ctrl = (Control)sender;
                Rectangle r = ctrl.ClientRectangle;
                if (r.Height > 0 && r.Width > 0)
                {
                    System.Drawing.Drawing2D.LinearGradientBrush lgb = new System.Drawing.Drawing2D.LinearGradientBrush(r, Color.FromArgb(125, 135, 155), Color.FromArgb(65, 75, 85), System.Drawing.Drawing2D.LinearGradientMode.Vertical);
                    g.FillRectangle(lgb, r);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Paints an 8-pixel-wide horizontal gradient, from dark grey to white smoke, at the left
        /// edge of the clip rectangle.
        /// </summary>
        public static void GradientBrushVertWhite(object sender, PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                Control ctrl = (Control)sender;
                Rectangle r = e.ClipRectangle;
                if ((r.Height == 0) || (r.Width == 0))
                {
                    return;
                }
                r.Width = 8;
                System.Drawing.Drawing2D.LinearGradientBrush lgb = new System.Drawing.Drawing2D.LinearGradientBrush(r, Color.DarkGray, Color.WhiteSmoke, System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
                g.FillRectangle(lgb, r);
            }
            catch
            {
            }
        }

        public static void DrawButtonFill(object sender, PaintEventArgs e, Control btn, ref Color lightColor, ref Color darkColor)
        {
            DrawButtonFill(sender, e, btn, ref lightColor, ref darkColor, 0);
        }

        /// <summary>
        /// Centres the text with y = (height - 1 - font height) / 2 and x = (width - 1 - text
        /// width) / 2, using 2 when x is negative. For a 100 x 30 button with a 13-pixel font and
        /// 40-pixel text, the text starts at (29.5, 8). The gradient is drawn first so the text
        /// lands on top.
        /// </summary>
        public static void DrawButtonFill(object sender, PaintEventArgs e, Control btn, ref Color lightColor, ref Color darkColor, int border)
        {
            float yPos1 = btn.Height - 1 - btn.Font.GetHeight();
            yPos1 /= 2;
            float xPos1 = (btn.Width - 1) - (e.Graphics.MeasureString(btn.Text, btn.Font).ToPointF().X);
            xPos1 /= 2;
            if (xPos1 < 0)
            {
                xPos1 = 2; 
            }
            GradientBrushColor(sender, e, lightColor, darkColor, System.Drawing.Drawing2D.LinearGradientMode.Vertical, border);
            Brush br = new SolidBrush(btn.ForeColor);
            e.Graphics.DrawString(btn.Text, btn.Font, br, new PointF(xPos1, yPos1));

        }

        /// <summary>
        /// Same layout, with a horizontal gradient.
        /// </summary>
        public static void DrawButtonFillH(object sender, PaintEventArgs e, Control btn, ref Color lightColor, ref Color darkColor, int border)
        {
            float yPos1 = btn.Height - 1 - btn.Font.GetHeight();
            yPos1 /= 2;
            float xPos1 = (btn.Width - 1) - (e.Graphics.MeasureString(btn.Text, btn.Font).ToPointF().X);
            xPos1 /= 2;
            if (xPos1 < 0)
            {
                xPos1 = 2; 
            }
            GradientBrushColor(sender, e, lightColor, darkColor, System.Drawing.Drawing2D.LinearGradientMode.Horizontal, border);
            Brush br = new SolidBrush(btn.ForeColor);
            e.Graphics.DrawString(btn.Text, btn.Font, br, new PointF(xPos1, yPos1));

        }

        /// <summary>
        /// Draws only a one-pixel line along the top of the clip rectangle.
        /// </summary>
        public static void GradientBrushColorFind(object sender, PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                Control ctrl = (Control)sender;
                Rectangle r = e.ClipRectangle;
                if (r.Height > 0 && r.Width > 0)
                {
                    Pen p1 = new Pen(Color.FromArgb(80, 113, 167));
                    e.Graphics.DrawLine(p1, new Point(r.Left, r.Top), new Point(r.Left + r.Width, r.Top));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Warnings are ignored; only errors are collected.
        /// </summary>
        private void cachedSchemas_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            if (e.Severity == XmlSeverityType.Error)
            {
                SchemaCompileErrorList.Add(e.Exception);
            }
        }

        /// <summary>
        /// Reads the current validator table rather than the cached list, so the result can differ
        /// from what the last build used. A missing table gives an empty list.
        /// </summary>
        public List<String[]> GetSchemaUriList(bool isForXsltOutput)
        {
            List<String[]> returnList = new List<string[]>();
            try
            {
                DataTable dt;
                if (!isForXsltOutput)
                {
                    dt = inputValidatorTable;
                }
                else
                {
                    dt = outputValidatorTable;
                }

                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        string uriValue = System.Convert.ToString(dr.ItemArray[2]);
                        string fullPath = System.Convert.ToString(dr.ItemArray[4]);
                        returnList.Add(new string[] { uriValue, fullPath });
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return returnList;
        }


        public string DtdRefText
        {
            get
            {
                return storedSettings.DtdRefs;
            }
        }

        /// <summary>
        /// Splits the clip rectangle into two halves with mirrored gradients and draws a
        /// start-colour line at the split. For a width of 101 the left half is 50 wide (stop to
        /// start) and the right half 51 wide (start to stop), beginning at x + 50.
        /// </summary>
        public void GradientHalfBrushColor(object sender, PaintEventArgs e, Color startColor, Color stopColor, System.Drawing.Drawing2D.LinearGradientMode brushDirection)
        {
            try
            {
                Graphics g = e.Graphics;
                Control ctrl = (Control)sender;
                Rectangle r = e.ClipRectangle;
                if ((r.Height == 0) || (r.Width == 0))
                {
                    return;
                }
                Rectangle r1, r2;
                int division = 2;
                r1 = new Rectangle(r.Location, new Size(r.Width / division, r.Height));
                r2 = new Rectangle(new Point(r.Location.X + r1.Width, r1.Location.Y), new Size(r.Width - r1.Width, r.Height));
                System.Drawing.Drawing2D.LinearGradientBrush lgb = new System.Drawing.Drawing2D.LinearGradientBrush(r2, startColor, stopColor, brushDirection);
                g.FillRectangle(lgb, r2);
                lgb = new System.Drawing.Drawing2D.LinearGradientBrush(r1, stopColor, startColor, brushDirection);
                g.FillRectangle(lgb, r1);
                Pen p = new Pen(startColor);
                Point p1 = r2.Location;
                Point p2 = new Point(r2.Left, r2.Top + r2.Height);
                g.DrawLine(p, p1, p2);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Centres the text as DrawButtonFill does, over the mirrored half gradient.
        /// </summary>
        public void DrawToolLabelFill(object sender, PaintEventArgs e, Control btn, Color lightColor, Color darkColor, System.Drawing.Drawing2D.LinearGradientMode gradient)
        {
            float yPos1 = btn.Height - 1 - btn.Font.GetHeight();
            yPos1 /= 2;
            float xPos1 = (btn.Width - 1) - (e.Graphics.MeasureString(btn.Text, btn.Font).ToPointF().X);
            xPos1 /= 2;
            if (xPos1 < 0)
            {
                xPos1 = 2; //2 margin from left etc
            }
            GradientHalfBrushColor(sender, e, lightColor, darkColor, gradient);
            Brush br = new SolidBrush(btn.ForeColor);
            e.Graphics.DrawString(btn.Text, btn.Font, br, new PointF(xPos1, yPos1));

        }

        /// <summary>
        /// Overload without a border; here too the brush runs from stopColor to startColor.
        /// </summary>
        public static void GradientBrushColor(object sender, PaintEventArgs e, Color startColor, Color stopColor, System.Drawing.Drawing2D.LinearGradientMode brushDirection)
        {
            try
            {
                Graphics g = e.Graphics;
                Control ctrl = (Control)sender;
                Rectangle r = e.ClipRectangle;
                if ((r.Height == 0) || (r.Width == 0))
                {
                    return;
                }

                System.Drawing.Drawing2D.LinearGradientBrush lgb = new System.Drawing.Drawing2D.LinearGradientBrush(r, stopColor, startColor, brushDirection);
                g.FillRectangle(lgb, r);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills the clip rectangle with a backward-diagonal gradient and skips zero-sized
        /// rectangles.
        /// </summary>
        public static void GradientBrushColorTab(object sender, PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                Control ctrl = (Control)sender;
                Rectangle r = e.ClipRectangle;
                if ((r.Height == 0) || (r.Width == 0))
                {
                    return;
                }

                System.Drawing.Drawing2D.LinearGradientBrush lgb = new System.Drawing.Drawing2D.LinearGradientBrush(r, Color.FromArgb(80, 113, 167), Color.LightSteelBlue, System.Drawing.Drawing2D.LinearGradientMode.BackwardDiagonal);
                g.FillRectangle(lgb, r);
            }
            catch
            {
            }
        }
        private void UnSelectTabLabelColor(System.Windows.Forms.Label lbl)
        {
            lbl.ForeColor = Color.White;
            lbl.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Highlight and unhighlight change only the back colour; UnSelectTabLabelColor also resets
        /// the text colour to white.
        /// </summary>
        private static void TabLabelHighlight(System.Windows.Forms.Label lbl)
        {
            lbl.BackColor = Color.FromArgb(120, 153, 207);
        }

        private static void TabLabelUnhighlight(System.Windows.Forms.Label lbl)
        {
            lbl.BackColor = Color.Transparent;
        }

    }
}
