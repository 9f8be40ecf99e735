using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FlexPath;

namespace XmlTester
{
    /// <summary>
    /// Constructor, plain fields, accessors and the error-grid and results-tab helpers of the
    /// editor window. The controls are declared in XmlForm.Designer.cs.
    /// </summary>
    public partial class XmlForm : Form
    {
        #region fields

        private XmlEditor xmlEditor;
        private Form1 mainForm;
        // Set by XmlEditor.InitialiseEditor once the controls exist; the same instance as xmlEditor.SFlex.
        internal SlimFlex flexController;
        // Created in XmlForm_Shown; FrmOnlyXml saves it on closing.
        internal EditorOptions editorOptions;
        // Read by SlimFlex: files loaded from XSLT output show no group column.
        internal bool isLoadedFileFromXsltOutput;

        private IntelliMode activeIntelliMode;
        private string cachedXPathTarget;
        private Color cachedXsdColor;
        private bool contextMenuEntered;
        private ContextMenuStrip currentContextMenu;
        private int[] dataGridView1SelectionOnLeave;
        private bool disableGrids;
        private bool disableVarGrid;
        private int elementTreeExpansion;
        private bool expandingTreeNodes;
        private bool filterGlobals;
        private List<string> findItems;
        private List<string> replaceItems;
        private XmlFormHost FindHost;
        private XmlTester.GotoLineNumber formGotoLineNumber;
        private LineCounter lineCounter;
        private XPathHelperTool xpathHelperTool;
        private bool functionTabLocked;
        private bool ignoreAttributeGridSelChange;
        private bool ignoreFindTextIsDirty;
        private bool inhibitTreeBeforeExpand;
        private bool isCaseSensitive;
        private bool isKeyDownActionBusy;
        private bool isXsltParamInSync;
        private DataGridView keydownGrid;
        private List<Label> labels;
        private bool mouseDown;
        private int navigateToOtherPaneRowIndex;
        private bool panelHasMouse;
        private string prevErrorMessage;
        private string prevSelectedGroupText;
        private bool replaceToolbarVisible;
        private int resetSelectionIndex;
        private bool skipNamespaceGridChange;
        private bool timer1Activated;
        private string timer2GrpName;
        private string timer2VarName;
        private FindFocus txtFindFocus;
        private bool varDeletePressed;
        // One entry per panel the toggle helpers manage.
        private PanelManagement.PanelState[] xmlPanelState;

        // Created on first use.
        private System.Windows.Forms.Timer eprnTimer;
        private System.Windows.Forms.Timer gridTimer;
        private System.Windows.Forms.Timer namespaceGridTimer;
        private System.Windows.Forms.Timer regexTimer;
        private System.Windows.Forms.Timer sc4timer;
        private System.Windows.Forms.Timer selectionTimer;

        #endregion

        public XmlForm(XmlEditor xmlEditor, Form1 mainForm)
        {
            this.xmlEditor = xmlEditor;
            this.mainForm = mainForm;
            InitializeComponent();
            initLabels();
            // Mono regenerates a bound grid's columns when its handle is created, which would undo
            // the namespace grid's column set-up; the grid is shown only later, on its tab.
            IntPtr namespaceGridHandle = dataGridView1.Handle;
            // The selection handlers act only on an empty Tag ("x" marks changes made by code).
            dataGridView5.Tag = "";
            dataGridView7.Tag = "";
            richTextBox3.Tag = "";
            dataGridView1SelectionOnLeave = new int[0];
            navigateToOtherPaneRowIndex = -1;
            xmlPanelState = new PanelManagement.PanelState[4];
            // splitContainer9.Panel2 (toolStripButton4) starts hidden.
            xmlPanelState[1] = PanelManagement.PanelState.Panel2;
            // The results view, with its count, is the first one shown.
            EnsureXPathResultsShown(true);
        }

        #region accessors

        public XmlEditor XmlEditorClass
        {
            get { return xmlEditor; }
        }

        public AppContext MainAppContext
        {
            get { return mainForm.CachedAppContext; }
        }

        public RichTextBox XPathLocationBox
        {
            get { return richTextBox2; }
        }

        public RichTextBox XPathEditorBox
        {
            get { return richTextBox3; }
        }

        public TreeView ElementTree
        {
            get { return treeView1; }
        }

        public ListView IntelliList
        {
            get { return listView5; }
        }

        public TrackBar TraceTrackBar
        {
            get { return trackBar1; }
        }

        public ToolStripLabel SatusLabel
        {
            get { return toolStripLabel3; }
        }

        public Label ElementLabel
        {
            get { return label1; }
        }

        public Label AnnotationLabel
        {
            get { return label2; }
        }

        public DataGridView GridNamespace
        {
            get { return dataGridView1; }
        }

        public DataGridView GridResults
        {
            get { return dataGridView2; }
        }

        public DataGridView AttributesGrid
        {
            get { return dataGridView4; }
        }

        public DataGridView GridRegexResults
        {
            get { return dataGridView5; }
        }

        #endregion

        #region results tabs

        private void EnsureXPathResultsShown()
        {
            EnsureXPathResultsShown(false);
        }

        /// <summary>
        /// Puts the XPath results grid into panel2 in place of the find, namespace or help view.
        /// Results already shown in the text view (panel11) stay there unless intoPanel2 is true.
        /// </summary>
        private void EnsureXPathResultsShown(bool intoPanel2)
        {
            if (panel2.Contains(dataGridView2) || (!intoPanel2 && panel11.Contains(dataGridView2)))
            {
                return;
            }
            SlimFlex.freezeControl(panel2);
            ShowPanel2View(dataGridView2, label23);
            label19.Visible = true;
            toolStripButton42.Visible = true;
            SlimFlex.unFreezeControl(panel2);
            panel2.Refresh();
        }

        /// <summary>
        /// Shows the XPath help view (dataGridView8) in panel2.
        /// </summary>
        private void EnsureXPathHelpTabShown()
        {
            if (panel2.Contains(dataGridView8))
            {
                return;
            }
            SlimFlex.freezeControl(panel2);
            ShowPanel2View(dataGridView8, label26);
            label19.Visible = false;
            toolStripButton42.Visible = true;
            SlimFlex.unFreezeControl(panel2);
            panel2.Refresh();
        }

        /// <summary>
        /// Swaps view into panel2 for whichever of the find, results and help views is there, hides
        /// the namespace view (it stays in panel2, where its grid is bound), hides the find and
        /// replace controls and marks tabLabel as the active tab.
        /// </summary>
        private void ShowPanel2View(Control view, Label tabLabel)
        {
            foreach (Control c in new Control[] { panel1, dataGridView2, dataGridView8 })
            {
                if (c != view && panel2.Controls.Contains(c))
                {
                    panel2.Controls.Remove(c);
                }
            }
            panel12.Visible = false;
            panel2.Controls.Add(view);
            view.Dock = DockStyle.Fill;
            view.Visible = true;
            view.BringToFront();
            label18.Visible = false;
            label30.Visible = false;
            ckbShowReplace.Visible = false;
            label20.Visible = true;
            makeReplaceBarVisible(false);
            showXmlnsButtons(false);
            HideFindControls();
            foreach (Label tab in new Label[] { label23, label24, label25, label26 })
            {
                if (tab == tabLabel)
                {
                    tab.BackColor = Color.LightSteelBlue;
                    tab.ForeColor = Color.FromArgb(30, 63, 117);
                }
                else
                {
                    tab.BackColor = Color.FromArgb(80, 113, 167);
                    tab.ForeColor = Color.FromArgb(230, 225, 255);
                }
            }
        }

        /// <summary>
        /// The function-help pop-up button belongs to the results and help views; the find and
        /// namespace views hide it.
        /// </summary>
        private void hideFunctionPopupBtn()
        {
            toolStripButton42.Visible = false;
        }

        #endregion

        #region namespace grid

        /// <summary>
        /// Hands an edit of the namespace grid to the controller once the grid has finished
        /// committing it. The controller's AcceptChanges rebinds the grid, which under Mono
        /// re-enters the commit, or, on Enter, the move to the next row.
        /// </summary>
        private void DeferNamespaceGridChange(object sender, DataGridViewCellEventArgs e)
        {
            if (namespaceGridTimer == null)
            {
                namespaceGridTimer = new System.Windows.Forms.Timer();
                namespaceGridTimer.Interval = 200;
                namespaceGridTimer.Tick += delegate
                {
                    namespaceGridTimer.Stop();
                    object[] change = (object[])namespaceGridTimer.Tag;
                    flexController.DgvNamespace1_CellValueChanged(change[0], (DataGridViewCellEventArgs)change[1]);
                };
            }
            namespaceGridTimer.Stop();
            namespaceGridTimer.Tag = new object[] { sender, e };
            namespaceGridTimer.Start();
        }

        #endregion

        #region variables grid

        private System.ComponentModel.IBindingList boundVariables;

        /// <summary>
        /// .NET raises DataBindingComplete after every change of the bound list, which rebuilds the
        /// $variable tables; Mono raises it only when the grid binds anew, so there the other
        /// changes (a row saved, moved, renamed or deleted) are passed on here. .NET also keeps the
        /// column styles when a library is bound in place of another; Mono makes plain columns, so
        /// there they are styled again.
        /// </summary>
        private void dataGridView3_DataSourceChanged(object sender, EventArgs e)
        {
            bool isMono = Type.GetType("Mono.Runtime") != null;
            if (boundVariables != null)
            {
                boundVariables.ListChanged -= variables_ListChanged;
                if (isMono)
                {
                    OptimisVarToolbarsStretch(false);
                }
            }
            boundVariables = dataGridView3.DataSource as System.ComponentModel.IBindingList;
            if (boundVariables != null && isMono)
            {
                boundVariables.ListChanged += variables_ListChanged;
            }
        }

        private void variables_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            if (e.ListChangedType != System.ComponentModel.ListChangedType.Reset)
            {
                dataGridView3_DataBindingComplete(dataGridView3, new DataGridViewBindingCompleteEventArgs(e.ListChangedType));
            }
        }

        #endregion

        #region error grid

        /// <summary>
        /// Binds the error grid to the editor's error table (the same table is cleared and
        /// refilled on each check) and shows it when it holds errors.
        /// </summary>
        public void ResetErrorGridForXml()
        {
            System.Data.DataTable errorTable = flexController.ExprHandler.XmlErrorTable;
            if (dataGridView7.DataSource != errorTable)
            {
                dataGridView7.DataSource = errorTable;
            }
            ExpressionHandler.StyleXmlErrorGrid(dataGridView7);
            if (errorTable != null && errorTable.Rows.Count > 0)
            {
                ShowErrorGrid();
            }
        }

        // Mono rebuilds the bound columns when the window is first shown: style them again.
        private void dataGridView7_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            ExpressionHandler.StyleXmlErrorGrid(dataGridView7);
        }

        public void ClearXmlErrorGrid()
        {
            System.Data.DataTable errorTable = dataGridView7.DataSource as System.Data.DataTable;
            if (errorTable != null)
            {
                errorTable.Clear();
            }
        }

        public void HideErrorGrid()
        {
            splitContainer7.Panel2Collapsed = true;
        }

        private void ShowErrorGrid()
        {
            splitContainer7.Panel2Collapsed = false;
        }

        private void ToggleErrorGridForXml()
        {
            if (splitContainer7.Panel2Collapsed)
            {
                ResetErrorGridForXml();
                ShowErrorGrid();
            }
            else
            {
                HideErrorGrid();
            }
        }

        /// <summary>
        /// The grid caption names the kind of error shown; with no error it reads "Errors".
        /// </summary>
        private void setErrorGridLabel(XmlErrorType errType)
        {
            if (errType == XmlErrorType.None)
            {
                label5.Text = "Errors";
            }
            else
            {
                label5.Text = errType.ToString() + " Errors";
            }
        }

        #endregion

        #region panel toggle items

        /// <summary>
        /// Marks the toggle item (a Control or ToolStripItem) of a panel that is now hidden.
        /// </summary>
        private void HiddenButton(object ti)
        {
            SetToggleItemColor(ti, Color.FromArgb(35, 45, 65));
        }

        private void UnHiddenButton(object ti)
        {
            SetToggleItemColor(ti, Color.LightSteelBlue);
        }

        private static void SetToggleItemColor(object ti, Color backColor)
        {
            if (ti is Control)
            {
                ((Control)ti).BackColor = backColor;
            }
            else if (ti is ToolStripItem)
            {
                ((ToolStripItem)ti).BackColor = backColor;
            }
        }

        // The top strip's buttons toggle the panels that their MouseEnter handlers highlight.
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            toggleLeftXmlPanel(toolStripButton1, splitContainer9);
        }

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            toggleRightXmlPanel(toolStripButton2, splitContainer2, splitContainer3, 0, true);
        }

        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            toggleLeftXmlPanel(toolStripButton3, splitContainer3);
        }

        private void toolStripButton4_Click(object sender, EventArgs e)
        {
            toggleRightXmlPanel(toolStripButton4, splitContainer7, splitContainer9, 1, true);
        }

        #endregion
    }
}
