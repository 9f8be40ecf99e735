using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Schema;
using FlexPath;

namespace XmlTester
{
    /// <summary>
    /// Core of the controller of one open document: its state, its controls and collaborators,
    /// the constructor and the per-load set-up, undo/redo, element selection and saving.
    /// </summary>
    public partial class XmlEditor
    {
        #region collaborators and controls

        public XmlForm xForm;                       // the hosting XmlForm; Form1 reads it directly
        private Form hostingForm;                   // top-level window that holds xForm
        private Form1 frmMainLocal;                 // main controller: schemas, file info, DTD list
        private Form1.EditorType editorType;
        private FlexPath.SlimFlex sFlex;            // XPath/attribute-grid controller of this editor
        private FlexPath.XmlColorer xmlColorer;     // colouriser and node index of the box
        private FlexPath.XmlColorer xmlColorer2;    // newest colouriser from InitiateRtfUpdate
        private XmlHandler xh;                      // parser/validator, made per load
        private MyInkedit richTextBox1;             // the editor box
        private Intellisense intForm;               // suggestion popup
        private ToolStripLabel statusBox;           // "Ln x Col y"
        private TreeView treeView1;                 // element tree (xForm.ElementTree)
        private RtbScroller rtbScroller;            // scroll kept around re-colouring

        // Font sizes of the XML and XPath boxes handed to the constructor, passed on to SlimFlex.
        private int xmlEditorFontSize;
        private int xPathEditorFontSize;

        // Timers are created on first use by their init method.
        private Timer focusTimer;
        private Timer keyDownTimer;
        private Timer markerTimer;
        private Timer populateAttsTimer;
        private Timer repeatKeyTimer;
        private Timer replaceTimer;
        private Timer selectionTimer;
        private Timer timerTestSelection;
        private Timer xmlEditorFocusTimer;
        private Timer saveTimer;

        #endregion

        #region state

        private const string xmlNamespaceConst = "http://www.w3.org/XML/1998/namespace";
        private static HashAlgorithm localHashAlg;  // recognises clipboard text copied here

        // file and document
        private string loadedFilePath;
        private string savePath;
        private bool initialising;
        private bool isLoadFileFromXsltOutput;
        private bool isLocked;
        private bool xmlIsSaved;
        private bool xmlIsRefreshed;
        private bool xmlPreserveWhitespace;
        private string newXmlText;
        private string checkEditRootNamespace = "";
        private int dtdListAddition;
        private Dictionary<string, string> dtdEntityResolver;
        private XmlNamespaces xmlNamespaces;
        private XmlParseError currentXmlParseError;
        private ColorizeOptions editorFormattingOptions;
        private int indentationMultiple = 300;      // (300, 0) indented or (0, 200) flat
        private int leftMargin = 0;
        private KeyValuePair<FlexPath.RtfFormatter.RtfFont, int> currentFont;
        private Font currentFontInstance;

        // selection
        private int currentSelectionStart;
        private int currentSelectionStartP;
        private string currentSelectionText = "";
        private string currentSelectionTextP;
        private int prevSelectionStart;
        private int prevSelectionStartP;
        private int focusSelectionLength;
        private int selectedLineCharPos;
        private int selectedLineCharPosEnd;
        private AllNodes selectedNode;
        private AllNodes selectedHoldingElement;
        private FlexPath.AttributeProperties.XmlAttItem selectedAttribute;
        private List<int> selectedNodePointers = new List<int>();
        private TreeNode currentTreeNode;
        private string currentXPathLocation;
        private SelectionStack selStack;
        private SelectionStack prevSelStack;
        private bool selectionChangeOnly;
        private bool realSelectionChangeOnly;
        private bool onSelectionTimer;

        // keys and text changes
        private bool onKeyDownTimer;
        private int textChangeKeyCount;
        private int handledTextChangeKeyCount;
        private bool textChangeWasCancelled;
        private int textChangedSelPos;
        private int attsTextChangeCounter;
        private int debugKey;
        private KeyEventArgs keyDownArgs;
        private TextColor keyDownColor;
        private StringBuilder keyDownDeletedText;
        private StringBuilder keyDownBackSpacedText;
        private KeydownCharType LastKeydownChar;
        private int LastKeydownSelection;
        private int cachedLastKeydownSelection;
        private KeyValuePair<int, char> lastTypedChar;
        private KeyValuePair<int, char> lastlastTypedChar;
        private int repeatBackKey;
        private int repeatDelKey;
        private bool suspendBackspaceRepeat;
        private bool suspendDeleteRepeat;
        private bool ctrlKpressed;
        private bool lineCounterCancelled;
        private int multiLineIndentOffset;
        private int autoTypeUndoOffset;
        private Stopwatch tcSw;
        private Stopwatch kdSW;

        // undo
        private Stack<ChangedText> undoStack;
        private Stack<ChangedText> redoStack;
        private int cachedCoupleId;
        private int lastCouplePos;
        private DragData cachedDragData;

        // drawn outline and error underline
        private bool drawnBoxCached;
        private BoxDimensions cachedDrawnBox;
        private bool errorBoxIsCached;
        private ErrorBoxData cachedErrorBox;

        // expected items and Intellisense
        internal expectedListType cachedExpectedType;
        private List<XmlSchemaObject> cachedExpectedList;
        private string cachedParentPrefix;
        private string cachedParentUri;
        private int cachedRequiredIndex;
        private List<string> autoNames = new List<string>();
        private ListViewItem[] cloneLviArray = new ListViewItem[0];
        private AutoExpectedType currentExpectedReason;
        private int intelliFormY;
        private bool suspendPopUdatetimer;
        private int suspendPopTimerCount;
        private List<string[]> prevElementPath;
        private expectedListType prevExpectedType;
        private List<string[]> prevAttributeList;
        private string prevSelectedAttribute;
        private List<string> elementAnnotations;
        private List<XmlSchemaObject> AllElementsLocal;
        private Dictionary<string, int> allElementPointersLocal;
        private List<XmlSchemaAttribute> AllAttributesLocal;
        private XmlSchemaAttribute[] xsltLiteralResultAttributes;

        // find and replace
        private bool findTextIsDirty;
        private bool findAndReplaceIsUpdating;
        private string[] replacedValues;
        private int replaceItem;
        private string replaceText;
        private string findText;

        #endregion

        #region constructor and set-up

        /// <summary>
        /// Builds the XmlForm of this editor inside hostPanel, with its editor box. The two sizes
        /// are the XML and XPath box font sizes and doWrap the box's initial word wrap. SlimFlex,
        /// the colourer and showing the form come with the first load (InitialiseEditor).
        /// </summary>
        public XmlEditor(OnlyXml.FrmOnlyXml parentForm, Form1 frmMain, Panel hostPanel, int xmlFontSize, int xpathFontSize, bool doWrap)
        {
            this.hostingForm = parentForm;
            this.frmMainLocal = frmMain;
            this.xmlEditorFontSize = xmlFontSize;
            this.xPathEditorFontSize = xpathFontSize;

            xForm = new XmlForm(this, frmMain);
            xForm.TopLevel = false;
            xForm.FormBorderStyle = FormBorderStyle.None;
            xForm.Dock = DockStyle.Fill;
            hostPanel.Controls.Add(xForm);

            undoStack = new Stack<ChangedText>();
            redoStack = new Stack<ChangedText>();
            tcSw = new Stopwatch();
            kdSW = new Stopwatch();
            rtbScroller = new RtbScroller();
            statusBox = xForm.SatusLabel;
            treeView1 = xForm.ElementTree;
            InitialiseIntellisense();

            richTextBox1 = new MyInkedit();
            SetRtbProperties(richTextBox1, doWrap);
            SetupRtbEventHandlers();
            richTextBox1.Name = "richTextBox1";
            InsertNewInkEdit(xForm);
        }

        /// <summary>
        /// Run at the start of every load (and on its retry). The SlimFlex of sflexNum is made and
        /// set up once, then reused; the colourer is made fresh for the new text. The form is
        /// shown on the first run, when all it reaches exists: XmlForm_Shown reads the options
        /// (before the load uses them) and asks this editor for the schemas.
        /// </summary>
        private void InitialiseEditor(XmlForm xForm, int sflexNum, FlexPath.SlimFlex.XPathType xpType)
        {
            bool firstRun = (sFlex == null);
            if (firstRun)
            {
                // An instance left by a closed window (another editor started in the same
                // process) leaves the shared list; only this window's own one is reused.
                FlexPath.SlimFlex oldFlex = FlexPath.SlimFlex.GetFlexItem(sflexNum);
                if (oldFlex != null && oldFlex.XForm == xForm)
                {
                    sFlex = oldFlex;
                }
                else
                {
                    FlexPath.SlimFlex.FlexList.Remove(oldFlex);
                    sFlex = new FlexPath.SlimFlex(sflexNum, xForm, richTextBox1, null);
                    sFlex.XmlEditorFontSize = xmlEditorFontSize;
                    sFlex.XPathEditorFontSize = xPathEditorFontSize;
                    sFlex.SetDataGrids(xForm.GridNamespace, xForm.GridResults, xForm.dataGridView3,
                        xForm.AttributesGrid, xForm.GridRegexResults);
                    sFlex.SetLabelControls(xForm.ElementLabel, xForm.AnnotationLabel);
                    sFlex.SetInitialXPathVersion(xpType);
                }
                xForm.flexController = sFlex;
            }

            // The old colourer's updater timer must not act on the new text.
            if (xmlColorer != null)
            {
                xmlColorer.DisableUpdaterTimer();
            }
            xmlColorer = new FlexPath.XmlColorer(richTextBox1, xForm.ElementTree, this, true);

            if (firstRun)
            {
                xForm.Show();
            }
        }

        /// <summary>
        /// Puts the editor box into the editor area of the form and hands it to the form.  The
        /// markers sharing that area stay in front of it; they are placed in the box's own
        /// coordinates, so nothing else is docked in that area.
        /// </summary>
        private void InsertNewInkEdit(XmlForm xForm)
        {
            xForm.richTextBox1 = richTextBox1;
            xForm.splitContainer9.Panel1.Controls.Add(richTextBox1);
            richTextBox1.Dock = DockStyle.Fill;
            richTextBox1.BringToFront();
            xForm.ElementMarker.BringToFront();
            xForm.ElementMarker2.BringToFront();
            xForm.ErrorMarker.BringToFront();
        }

        /// <summary>
        /// Subscribes the box's events; run for every new box.
        /// </summary>
        private void SetupRtbEventHandlers()
        {
            richTextBox1.KeyDown += new KeyEventHandler(richTextBox1_KeyDown);
            richTextBox1.Enter += new EventHandler(richTextBox1_Enter);
            richTextBox1.DoubleClick += new EventHandler(richTextBox1_DoubleClick);
            richTextBox1.DoubleClick += new EventHandler(xForm.richTextBox1_DoubleClick);
            richTextBox1.MouseUp += new MouseEventHandler(richTextBox1_MouseUp);
            richTextBox1.DragEnter += new DragEventHandler(richTextBox1_DragEnter);
            richTextBox1.DragDrop += new DragEventHandler(richTextBox1_DragDrop);
        }

        /// <summary>
        /// A click moves the caret without a key, so the selection is handled as for the arrow
        /// keys.
        /// </summary>
        private void richTextBox1_MouseUp(object sender, MouseEventArgs e)
        {
            realSelectionChangeOnly = true;
            // Each caret place clicked is a step of the selection history (Ctrl+, and Ctrl+.).
            int clicked = richTextBox1.SelectionStart;
            if (selStack != null && (selStack.Count == 0 || selStack.Peek().Start != clicked))
            {
                selStack.Push(new ChangedText(clicked, "", ChangedText.Action.none));
            }
            initSelectionTimer(false, false, -1);
        }

        /// <summary>
        /// A drag coming in records what it would move: the box's own selection when the dragged
        /// text is that selection, otherwise text from elsewhere.
        /// </summary>
        private void richTextBox1_DragEnter(object sender, DragEventArgs e)
        {
            string dragged = e.Data.GetData(DataFormats.UnicodeText) as string;
            cachedDragData = new DragData();
            cachedDragData.isInternal = richTextBox1.SelectionLength > 0 && dragged == richTextBox1.SelectedText;
            cachedDragData.start = richTextBox1.SelectionStart;
            cachedDragData.length = richTextBox1.SelectionLength;
            cachedDragData.text = dragged;
        }

        /// <summary>
        /// The drop is made here rather than by the box, so it is recoloured, checked and undone
        /// like any edit: a move inside the box, or a paste of the dropped text at the drop point.
        /// </summary>
        private void richTextBox1_DragDrop(object sender, DragEventArgs e)
        {
            if (cachedDragData.isInternal)
            {
                DoMove(e);
            }
            else
            {
                DoPaste(true, e);
            }
            e.Effect = DragDropEffects.None;
        }

        #endregion

        #region members used by other classes

        public XmlForm XForm
        {
            get { return xForm; }
        }

        public Form HostingForm
        {
            get { return hostingForm; }
        }

        public FlexPath.SlimFlex SFlex
        {
            get { return sFlex; }
        }

        public Form1 FrmMainLocal
        {
            get { return frmMainLocal; }
        }

        public Form1.EditorType EditorType
        {
            get { return editorType; }
            set { editorType = value; }
        }

        public string LoadedFilePath
        {
            get { return loadedFilePath; }
            set { loadedFilePath = value; }
        }

        public RtbScroller RtbScroller
        {
            get { return rtbScroller; }
        }

        public bool XmlPreserveWhitespace
        {
            get { return xmlPreserveWhitespace; }
            set { xmlPreserveWhitespace = value; }
        }

        public bool IsValue2VariableShown
        {
            get { return xForm.IsValue2VariableShown; }
        }

        /// <summary>
        /// Toggles the XPath 1.0 / 2.0 lists and button label and evaluates the current expression
        /// again (evaluation itself is always XPath 1.0).
        /// </summary>
        public void ChangeXPathType()
        {
            FlexPath.SlimFlex.XPathType newType = sFlex.GetNewXPathType();
            sFlex.SwithXPathSetting(newType, true);
            xForm.SetXPathVersionLabel(newType == FlexPath.SlimFlex.XPathType.version1 ? "1.0" : "2.0");
        }

        /// <summary>
        /// OnlyXml has one editor page, which already holds the Value 2 column of the variables
        /// grid, so there is no other page to go to.
        /// </summary>
        public void NavigateToValue2Page()
        {
        }

        #endregion

        #region element selection

        /// <summary>
        /// Selects the whole element holding the caret, tags included.
        /// </summary>
        public void SelectCurrentElement()
        {
            AllNodes al = selectedHoldingElement;
            if (al == null)
                return;
            richTextBox1.Select(al.Start, al.End - al.Start);
            richTextBox1.Focus();
        }

        /// <summary>
        /// Selects the content of the element holding the caret, from after its start tag to the
        /// start of its end tag. An empty element has none.
        /// </summary>
        public void SelectCurrentElementChildren()
        {
            AllNodes al = selectedHoldingElement;
            if (al == null || al.Type != AllNodes.NodeType.Element)
                return;
            // StartTagEnd is the position just after the start tag's ">".
            int contentStart = al.StartTagEnd;
            int contentEnd = richTextBox1.Text.LastIndexOf('<', al.End - 1);
            if (contentEnd < contentStart)
                return;
            richTextBox1.Select(contentStart, contentEnd - contentStart);
            richTextBox1.Focus();
        }

        #endregion

        #region undo / redo

        public void UndoXmlChange()
        {
            ApplyUndoEntry(undoStack, redoStack, ChangedText.CoupleType.second);
        }

        public void RedoXmlChange()
        {
            ApplyUndoEntry(redoStack, undoStack, ChangedText.CoupleType.first);
        }

        /// <summary>
        /// Applies the top entry of fromStack, which moves it, reversed, onto toStack. Undo meets a
        /// coupled pair second half first, redo first half first (leadHalf): the other half lies
        /// just below and goes with it. A refresh entry restores the whole RTF.
        /// </summary>
        private void ApplyUndoEntry(Stack<ChangedText> fromStack, Stack<ChangedText> toStack, ChangedText.CoupleType leadHalf)
        {
            if (fromStack.Count == 0)
                return;
            xmlColorer.DisableUpdaterTimer();
            ChangedText ct = fromStack.Pop();
            if (ct.ActionType == ChangedText.Action.refresh)
            {
                UndoXmlRefresh(ct, toStack);
                HandleSelectionChange(false);
                UpdateUndoButtons();
                return;
            }

            rtbScroller.SaveScroll(this);
            SlimFlex.freezeControl(xForm);
            sFlex.ClearYellowHighlighting();
            int selPos;
            string newText = ct.Undo(this, toStack, out selPos);
            ChangedText.CoupleType otherHalf = (leadHalf == ChangedText.CoupleType.second) ?
                ChangedText.CoupleType.first : ChangedText.CoupleType.second;
            if (ct.DoCouple == leadHalf && fromStack.Count > 0 && fromStack.Peek().DoCouple == otherHalf)
            {
                // The other half's positions refer to the text with this half applied.
                richTextBox1.Text = newText;
                newText = fromStack.Pop().Undo(this, toStack, out selPos);
            }

            xmlPreserveWhitespace = true;
            xmlColorer.UpdateRichTextBox(newText, false);
            xmlColorer.ShowTree(xForm.ElementTree, 2);
            if (selPos > richTextBox1.TextLength)
                selPos = richTextBox1.TextLength;
            richTextBox1.Select(selPos, 0);
            rtbScroller.ResetScroll();
            SlimFlex.unFreezeControl(xForm);
            xForm.Refresh();

            CheckEditedXml();
            HandleSelectionChange(false);
            frmMainLocal.IndicateXmlFileDirty(this);
            SetXmlIsSaved(false);
            XmlIsRefreshed = false;
            UpdateUndoButtons();
        }

        #endregion

        #region saving

        /// <summary>
        /// Writes the editor's text to path now, in the encoding its XML declaration names (UTF-8
        /// without a byte-order mark when it names none or one unknown here); lines end with the
        /// platform's newline. False, after telling the user, when the file could not be written.
        /// </summary>
        public bool DoFileSaveNoTimer(string path)
        {
            string text = richTextBox1.Text;
            string firstLine = text.Split('\n')[0];
            Encoding enc = new UTF8Encoding(false);
            if (firstLine.StartsWith("<?xml") && xh != null)
            {
                string encName = xh.ExtractEncodingStringFromDeclaration(firstLine);
                try
                {
                    if (string.Compare(encName, "UTF-8", true) != 0)
                        enc = Encoding.GetEncoding(encName);
                }
                catch (ArgumentException)
                {
                }
            }
            try
            {
                File.WriteAllText(path, text.Replace("\n", Environment.NewLine), enc);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to save " + path + ":\n" + ex.Message, "Save File",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            SetXmlIsSaved(true);
            frmMainLocal.IndicateXmlFileSaved(this);
            return true;
        }

        /// <summary>
        /// Saves to path 50 ms later, once pending keystrokes have been applied to the text.
        /// The flag is not read: the one caller passes false and nothing tells what true would ask.
        /// </summary>
        public void BeginFileSaveTimer(string path, bool flag)
        {
            savePath = path;
            if (saveTimer == null)
            {
                saveTimer = new Timer();
                saveTimer.Tick += new EventHandler(saveTimer_Tick);
                saveTimer.Interval = 50;
            }
            saveTimer.Stop();
            saveTimer.Start();
        }

        private void saveTimer_Tick(object sender, EventArgs e)
        {
            // Keeps ticking while key changes wait to be handled.
            if (onKeyDownTimer || unhandledKeyChangesRemain())
                return;
            saveTimer.Stop();
            if (DoFileSaveNoTimer(savePath))
            {
                xForm.ShowFileItemSaved(savePath);
            }
        }

        #endregion
    }
}
