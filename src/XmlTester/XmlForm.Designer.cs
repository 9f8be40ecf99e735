namespace XmlTester
{
    partial class XmlForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        // Dispose(bool) is in XmlForm_methods.cs.

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// richTextBox1, the XML editor box, is created by XmlEditor and added to
        /// splitContainer9.Panel1 (XmlEditor.InsertNewInkEdit).
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("Trim white space");
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem("Respect xml:space");
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem("Enable word wrap");
            System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem("XSD validation");
            System.Windows.Forms.ListViewItem listViewItem5 = new System.Windows.Forms.ListViewItem("DTD validation");
            System.Windows.Forms.ListViewItem listViewItem6 = new System.Windows.Forms.ListViewItem("Use xsi:schemaLocation");
            System.Windows.Forms.ListViewItem listViewItem7 = new System.Windows.Forms.ListViewItem("Show expected items pop-up");
            System.Windows.Forms.ListViewItem listViewItem8 = new System.Windows.Forms.ListViewItem("Show expected items list");
            System.Windows.Forms.ListViewItem listViewItem9 = new System.Windows.Forms.ListViewItem("XML mode for XPath");
            System.Windows.Forms.ListViewItem listViewItem10 = new System.Windows.Forms.ListViewItem("Show XPath file buttons");
            System.Windows.Forms.ListViewItem listViewItem11 = new System.Windows.Forms.ListViewItem("Include XAML schema");
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.imageList3 = new System.Windows.Forms.ImageList(this.components);
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.contextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip3 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextMenuStrip4 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextMenuStrip5 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton37 = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel19 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabel20 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.splitContainer8 = new System.Windows.Forms.SplitContainer();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.toolStrip7 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton5 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton6 = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel4 = new System.Windows.Forms.ToolStripLabel();
            this.toolStrip5 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton7 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton17 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton18 = new System.Windows.Forms.ToolStripButton();
            this.panel42 = new System.Windows.Forms.Panel();
            this.listView2 = new System.Windows.Forms.ListView();
            this.panel43 = new System.Windows.Forms.Panel();
            this.panel25 = new System.Windows.Forms.Panel();
            this.label32 = new System.Windows.Forms.Label();
            this.label29 = new System.Windows.Forms.Label();
            this.label44 = new System.Windows.Forms.Label();
            this.label43 = new System.Windows.Forms.Label();
            this.button43 = new System.Windows.Forms.Button();
            this.button41 = new System.Windows.Forms.Button();
            this.button42 = new System.Windows.Forms.Button();
            this.button19 = new System.Windows.Forms.Button();
            this.listView3 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.panel32 = new System.Windows.Forms.Panel();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.splitContainer10 = new System.Windows.Forms.SplitContainer();
            this.panel33 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.chkRedo = new System.Windows.Forms.CheckBox();
            this.chkUndo = new System.Windows.Forms.CheckBox();
            this.chkPaste = new System.Windows.Forms.CheckBox();
            this.chkCopy = new System.Windows.Forms.CheckBox();
            this.chkCut = new System.Windows.Forms.CheckBox();
            this.chkComment = new System.Windows.Forms.CheckBox();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.checkBox3 = new System.Windows.Forms.CheckBox();
            this.splitContainer7 = new System.Windows.Forms.SplitContainer();
            this.splitContainer9 = new System.Windows.Forms.SplitContainer();
            this.panel8 = new System.Windows.Forms.Panel();
            this.panel10 = new System.Windows.Forms.Panel();
            this.panel27 = new System.Windows.Forms.Panel();
            this.panel28 = new System.Windows.Forms.Panel();
            this.panel23 = new System.Windows.Forms.Panel();
            this.panel24 = new System.Windows.Forms.Panel();
            this.panel9 = new System.Windows.Forms.FlowLayoutPanel();
            this.button10 = new System.Windows.Forms.Button();
            this.button9 = new System.Windows.Forms.Button();
            this.button56 = new System.Windows.Forms.Button();
            this.button11 = new System.Windows.Forms.Button();
            this.button7 = new System.Windows.Forms.Button();
            this.button6 = new System.Windows.Forms.Button();
            this.button8 = new System.Windows.Forms.Button();
            this.button13 = new System.Windows.Forms.Button();
            this.button12 = new System.Windows.Forms.Button();
            this.button18 = new System.Windows.Forms.Button();
            this.button17 = new System.Windows.Forms.Button();
            this.button5 = new System.Windows.Forms.Button();
            this.button45 = new System.Windows.Forms.Button();
            this.button47 = new System.Windows.Forms.Button();
            this.button44 = new System.Windows.Forms.Button();
            this.button46 = new System.Windows.Forms.Button();
            this.button48 = new System.Windows.Forms.Button();
            this.button50 = new System.Windows.Forms.Button();
            this.button52 = new System.Windows.Forms.Button();
            this.button66 = new System.Windows.Forms.Button();
            this.button64 = new System.Windows.Forms.Button();
            this.button15 = new System.Windows.Forms.Button();
            this.button14 = new System.Windows.Forms.Button();
            this.button33 = new System.Windows.Forms.Button();
            this.button51 = new System.Windows.Forms.Button();
            this.button55 = new System.Windows.Forms.Button();
            this.panel35 = new System.Windows.Forms.Panel();
            this.panel40 = new System.Windows.Forms.Panel();
            this.button49 = new System.Windows.Forms.Button();
            this.panel41 = new System.Windows.Forms.Panel();
            this.xsltButton = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.button54 = new System.Windows.Forms.Button();
            this.panel11 = new System.Windows.Forms.Panel();
            this.dataGridView7 = new System.Windows.Forms.DataGridView();
            this.panel39 = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.label37 = new System.Windows.Forms.Label();
            this.splitContainer11 = new System.Windows.Forms.SplitContainer();
            this.panel30 = new System.Windows.Forms.Panel();
            this.button63 = new System.Windows.Forms.Button();
            this.button62 = new System.Windows.Forms.Button();
            this.button61 = new System.Windows.Forms.Button();
            this.button16 = new System.Windows.Forms.Button();
            this.panel31 = new System.Windows.Forms.Panel();
            this.richTextBox3 = new System.Windows.Forms.RichTextBox();
            this.button20 = new System.Windows.Forms.Button();
            this.button38 = new System.Windows.Forms.Button();
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            this.chkIsTrace = new System.Windows.Forms.CheckBox();
            this.checkBox4 = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button30 = new System.Windows.Forms.Button();
            this.button29 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.splitContainer12 = new System.Windows.Forms.SplitContainer();
            this.panel6 = new System.Windows.Forms.Panel();
            this.listView5 = new System.Windows.Forms.ListView();
            this.toolStrip11 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton12 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton13 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton14 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton15 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton16 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton19 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton20 = new System.Windows.Forms.ToolStripButton();
            this.toolStrip6 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton36 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButton8 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButton10 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabel22 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButton9 = new System.Windows.Forms.ToolStripLabel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.dataGridView3 = new System.Windows.Forms.DataGridView();
            this.panel13 = new System.Windows.Forms.Panel();
            this.button22 = new System.Windows.Forms.Button();
            this.panel15 = new System.Windows.Forms.Panel();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button21 = new System.Windows.Forms.Button();
            this.button25 = new System.Windows.Forms.Button();
            this.button23 = new System.Windows.Forms.Button();
            this.button26 = new System.Windows.Forms.Button();
            this.button31 = new System.Windows.Forms.Button();
            this.toolStrip4 = new System.Windows.Forms.ToolStrip();
            this.toolStripComboBox1 = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripButton11 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton33 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton32 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton40 = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel16 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButton26 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton28 = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel32 = new System.Windows.Forms.ToolStripLabel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.panel21 = new System.Windows.Forms.Panel();
            this.panel22 = new System.Windows.Forms.Panel();
            this.button32 = new System.Windows.Forms.Button();
            this.button24 = new System.Windows.Forms.Button();
            this.button28 = new System.Windows.Forms.Button();
            this.button27 = new System.Windows.Forms.Button();
            this.button57 = new System.Windows.Forms.Button();
            this.button58 = new System.Windows.Forms.Button();
            this.label13 = new System.Windows.Forms.Label();
            this.chkGroup = new System.Windows.Forms.CheckBox();
            this.chkExpression = new System.Windows.Forms.CheckBox();
            this.chkContext = new System.Windows.Forms.CheckBox();
            this.checkBox6 = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lblValue2IsOutput = new System.Windows.Forms.Label();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.panel36 = new System.Windows.Forms.Panel();
            this.panel37 = new System.Windows.Forms.Panel();
            this.dataGridView4 = new System.Windows.Forms.DataGridView();
            this.panel44 = new System.Windows.Forms.Panel();
            this.panel45 = new System.Windows.Forms.Panel();
            this.label38 = new System.Windows.Forms.Label();
            this.label40 = new System.Windows.Forms.Label();
            this.label41 = new System.Windows.Forms.Label();
            this.button65 = new System.Windows.Forms.Button();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.splitContainer6 = new System.Windows.Forms.SplitContainer();
            this.listView1 = new System.Windows.Forms.ListView();
            this.label34 = new System.Windows.Forms.Label();
            this.label36 = new System.Windows.Forms.Label();
            this.label35 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panel38 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.dataGridView2 = new System.Windows.Forms.DataGridView();
            this.panel12 = new System.Windows.Forms.Panel();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.panel34 = new System.Windows.Forms.Panel();
            this.button34 = new System.Windows.Forms.Button();
            this.button35 = new System.Windows.Forms.Button();
            this.toolStrip10 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel29 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabel30 = new System.Windows.Forms.ToolStripLabel();
            this.panel29 = new System.Windows.Forms.Panel();
            this.label23 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.label26 = new System.Windows.Forms.Label();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabel9 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabel25 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabel5 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButton43 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton23 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton24 = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel8 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButton42 = new System.Windows.Forms.ToolStripLabel();
            this.panel17 = new System.Windows.Forms.Panel();
            this.panel19 = new System.Windows.Forms.Panel();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.button39 = new System.Windows.Forms.Button();
            this.lblTabRegex = new System.Windows.Forms.Label();
            this.ckbCaseSensitiveOn = new System.Windows.Forms.CheckBox();
            this.button36 = new System.Windows.Forms.Button();
            this.button53 = new System.Windows.Forms.Button();
            this.ckbShowReplace = new System.Windows.Forms.CheckBox();
            this.label20 = new System.Windows.Forms.Label();
            this.label30 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.panel18 = new System.Windows.Forms.Panel();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.toolStrip9 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton25 = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel13 = new System.Windows.Forms.ToolStripLabel();
            this.button37 = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.dataGridView5 = new System.Windows.Forms.DataGridView();
            this.dataGridView8 = new System.Windows.Forms.DataGridView();
            this.richTextBox2 = new System.Windows.Forms.RichTextBox();
            listViewItem2.Checked = true;
            listViewItem4.Checked = true;
            listViewItem5.Checked = true;
            listViewItem6.Checked = true;
            listViewItem7.Checked = true;
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView8)).BeginInit();
            this.contextMenuStrip2.SuspendLayout();
            this.contextMenuStrip3.SuspendLayout();
            this.contextMenuStrip4.SuspendLayout();
            this.contextMenuStrip5.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            this.splitContainer8.Panel1.SuspendLayout();
            this.splitContainer8.Panel2.SuspendLayout();
            this.splitContainer8.SuspendLayout();
            this.toolStrip7.SuspendLayout();
            this.toolStrip5.SuspendLayout();
            this.panel42.SuspendLayout();
            this.panel43.SuspendLayout();
            this.panel25.SuspendLayout();
            this.panel32.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.splitContainer10.Panel1.SuspendLayout();
            this.splitContainer10.Panel2.SuspendLayout();
            this.splitContainer10.SuspendLayout();
            this.panel33.SuspendLayout();
            this.panel4.SuspendLayout();
            this.splitContainer7.Panel1.SuspendLayout();
            this.splitContainer7.Panel2.SuspendLayout();
            this.splitContainer7.SuspendLayout();
            this.splitContainer9.Panel1.SuspendLayout();
            this.splitContainer9.Panel2.SuspendLayout();
            this.splitContainer9.SuspendLayout();
            this.panel8.SuspendLayout();
            this.panel10.SuspendLayout();
            this.panel27.SuspendLayout();
            this.panel28.SuspendLayout();
            this.panel23.SuspendLayout();
            this.panel24.SuspendLayout();
            this.panel9.SuspendLayout();
            this.panel35.SuspendLayout();
            this.panel40.SuspendLayout();
            this.panel41.SuspendLayout();
            this.panel11.SuspendLayout();
            this.panel39.SuspendLayout();
            this.splitContainer11.Panel1.SuspendLayout();
            this.splitContainer11.Panel2.SuspendLayout();
            this.splitContainer11.SuspendLayout();
            this.panel30.SuspendLayout();
            this.panel31.SuspendLayout();
            this.splitContainer12.Panel1.SuspendLayout();
            this.splitContainer12.Panel2.SuspendLayout();
            this.splitContainer12.SuspendLayout();
            this.panel6.SuspendLayout();
            this.toolStrip11.SuspendLayout();
            this.toolStrip6.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel13.SuspendLayout();
            this.panel15.SuspendLayout();
            this.toolStrip4.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.panel21.SuspendLayout();
            this.panel22.SuspendLayout();
            this.splitContainer4.Panel1.SuspendLayout();
            this.splitContainer4.Panel2.SuspendLayout();
            this.splitContainer4.SuspendLayout();
            this.panel36.SuspendLayout();
            this.panel37.SuspendLayout();
            this.panel44.SuspendLayout();
            this.panel45.SuspendLayout();
            this.splitContainer5.Panel1.SuspendLayout();
            this.splitContainer5.Panel2.SuspendLayout();
            this.splitContainer5.SuspendLayout();
            this.splitContainer6.Panel1.SuspendLayout();
            this.splitContainer6.Panel2.SuspendLayout();
            this.splitContainer6.SuspendLayout();
            this.panel38.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel12.SuspendLayout();
            this.panel34.SuspendLayout();
            this.toolStrip10.SuspendLayout();
            this.panel29.SuspendLayout();
            this.toolStrip3.SuspendLayout();
            this.panel17.SuspendLayout();
            this.panel19.SuspendLayout();
            this.panel18.SuspendLayout();
            this.toolStrip9.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 50;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Interval = 100;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.AddRange(new System.Drawing.Image[] {
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16)});
            // 
            // imageList2
            // 
            this.imageList2.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList2.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.AddRange(new System.Drawing.Image[] {
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16)});
            // 
            // imageList3
            // 
            this.imageList3.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList3.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList3.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList3.Images.AddRange(new System.Drawing.Image[] {
            new System.Drawing.Bitmap(16, 16),
            new System.Drawing.Bitmap(16, 16)});
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // contextMenuStrip2
            // 
            this.contextMenuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewToolStripMenuItem,
            this.toolStripMenuItem3});
            this.contextMenuStrip2.Size = new System.Drawing.Size(200, 114);
            this.contextMenuStrip2.Name = "contextMenuStrip2";
            this.contextMenuStrip2.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.contextMenuStrip2_Closed);
            this.contextMenuStrip2.MouseLeave += new System.EventHandler(this.contextMenuStrip2_MouseLeave);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem4,
            this.toolStripMenuItem1,
            this.toolStripMenuItem2});
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            this.viewToolStripMenuItem.Text = "View";
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Click += new System.EventHandler(this.viewToolStripMenuItem_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Checked = true;
            this.toolStripMenuItem4.CheckOnClick = true;
            this.toolStripMenuItem4.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolStripMenuItem4.Size = new System.Drawing.Size(210, 22);
            this.toolStripMenuItem4.Text = "XML Editor Toolbar";
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Click += new System.EventHandler(this.toolStripMenuItem4_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.CheckOnClick = true;
            this.toolStripMenuItem1.Size = new System.Drawing.Size(210, 22);
            this.toolStripMenuItem1.Text = "Expanded XPath Editor";
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.CheckedChanged += new System.EventHandler(this.toolStripMenuItem1_CheckedChanged);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.CheckOnClick = true;
            this.toolStripMenuItem2.Size = new System.Drawing.Size(210, 22);
            this.toolStripMenuItem2.Text = "Tree Toolbar";
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.CheckedChanged += new System.EventHandler(this.toolStripMenuItem2_CheckedChanged);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.CheckOnClick = true;
            this.toolStripMenuItem3.Size = new System.Drawing.Size(199, 22);
            this.toolStripMenuItem3.Text = "Include Predicates";
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            // 
            // contextMenuStrip3
            // 
            this.contextMenuStrip3.ShowImageMargin = false;
            this.contextMenuStrip3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.contextMenuStrip3.Size = new System.Drawing.Size(36, 4);
            this.contextMenuStrip3.Name = "contextMenuStrip3";
            this.contextMenuStrip3.MouseEnter += new System.EventHandler(this.contextMenuStrip3_MouseEnter);
            this.contextMenuStrip3.MouseLeave += new System.EventHandler(this.contextMenuStrip3_MouseLeave);
            this.contextMenuStrip3.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.contextMenuStrip3_Closed);
            this.contextMenuStrip3.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.contextMenuStrip3_ItemClicked);
            // 
            // contextMenuStrip4
            // 
            this.contextMenuStrip4.ShowImageMargin = false;
            this.contextMenuStrip4.Size = new System.Drawing.Size(36, 4);
            this.contextMenuStrip4.Name = "contextMenuStrip4";
            this.contextMenuStrip4.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.contextMenuStrip4_ItemClicked);
            this.contextMenuStrip4.MouseEnter += new System.EventHandler(this.contextMenuStrip4_MouseEnter);
            this.contextMenuStrip4.MouseLeave += new System.EventHandler(this.contextMenuStrip4_MouseLeave);
            // 
            // contextMenuStrip5
            // 
            this.contextMenuStrip5.ShowImageMargin = false;
            this.contextMenuStrip5.Size = new System.Drawing.Size(36, 4);
            this.contextMenuStrip5.Name = "contextMenuStrip5";
            this.contextMenuStrip5.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.contextMenuStrip4_ItemClicked);
            this.contextMenuStrip5.MouseEnter += new System.EventHandler(this.contextMenuStrip4_MouseEnter);
            this.contextMenuStrip5.MouseLeave += new System.EventHandler(this.contextMenuStrip4_MouseLeave);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton3,
            this.toolStripButton2,
            this.toolStripButton1,
            this.toolStripButton4,
            this.toolStripButton37,
            this.toolStripLabel19,
            this.toolStripLabel20,
            this.toolStripLabel1});
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Size = new System.Drawing.Size(1200, 25);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Paint += new System.Windows.Forms.PaintEventHandler(this.toolStrip1_Paint);
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton3.Text = "Side Panel";
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.MouseEnter += new System.EventHandler(this.toolStripButton3_MouseEnter);
            this.toolStripButton3.MouseLeave += new System.EventHandler(this.toolStripButton3_MouseLeave);
            this.toolStripButton3.Click += new System.EventHandler(this.toolStripButton3_Click);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton2.Text = "XML";
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.MouseEnter += new System.EventHandler(this.toolStripButton2_MouseEnter);
            this.toolStripButton2.MouseLeave += new System.EventHandler(this.toolStripButton2_MouseLeave);
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton1.Text = "XPath Editor";
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.MouseEnter += new System.EventHandler(this.toolStripButton1_MouseEnter);
            this.toolStripButton1.MouseLeave += new System.EventHandler(this.toolStripButton1_MouseLeave);
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton4.Text = "Panes";
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.MouseEnter += new System.EventHandler(this.toolStripButton4_MouseEnter);
            this.toolStripButton4.MouseLeave += new System.EventHandler(this.toolStripButton4_MouseLeave);
            this.toolStripButton4.Click += new System.EventHandler(this.toolStripButton4_Click);
            // 
            // toolStripButton37
            // 
            this.toolStripButton37.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton37.Text = "Results";
            this.toolStripButton37.Name = "toolStripButton37";
            this.toolStripButton37.Click += new System.EventHandler(this.toolStripButton37_Click);
            // 
            // toolStripLabel19
            // 
            this.toolStripLabel19.Text = "Lock Functions";
            this.toolStripLabel19.Name = "toolStripLabel19";
            this.toolStripLabel19.Click += new System.EventHandler(this.toolStripLabel19_Click);
            // 
            // toolStripLabel20
            // 
            this.toolStripLabel20.Text = "XSD";
            this.toolStripLabel20.Name = "toolStripLabel20";
            this.toolStripLabel20.MouseLeave += new System.EventHandler(this.toolStripLabel20_MouseLeave);
            this.toolStripLabel20.MouseEnter += new System.EventHandler(this.toolStripLabel20_MouseEnter);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Text = "XPath Library";
            this.toolStripLabel1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel1.Name = "toolStripLabel1";
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 25);
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Panel1.Controls.Add(this.splitContainer3);
            this.splitContainer2.Panel2.Controls.Add(this.splitContainer11);
            this.splitContainer2.Panel2.Controls.Add(this.panel31);
            this.splitContainer2.Panel2.Controls.Add(this.panel30);
            this.splitContainer2.Size = new System.Drawing.Size(1200, 735);
            this.splitContainer2.SplitterDistance = 760;
            this.splitContainer2.Panel2.Resize += new System.EventHandler(this.splitContainer2_Panel2_Resize);
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Panel1.Controls.Add(this.splitContainer8);
            this.splitContainer3.Panel1.Controls.Add(this.panel42);
            this.splitContainer3.Panel1.Controls.Add(this.panel43);
            this.splitContainer3.Panel1.Controls.Add(this.panel32);
            this.splitContainer3.Panel1.Controls.Add(this.listView3);
            this.splitContainer3.Panel1.Controls.Add(this.panel25);
            this.splitContainer3.Panel2.Controls.Add(this.splitContainer10);
            this.splitContainer3.Size = new System.Drawing.Size(760, 735);
            this.splitContainer3.SplitterDistance = 220;
            this.splitContainer3.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer3_SplitterMoved);
            // 
            // splitContainer8
            // 
            this.splitContainer8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer8.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer8.Panel2Collapsed = true;
            this.splitContainer8.Name = "splitContainer8";
            this.splitContainer8.Panel1.Controls.Add(this.treeView1);
            this.splitContainer8.Panel1.Controls.Add(this.toolStrip5);
            this.splitContainer8.Panel1.Controls.Add(this.toolStrip7);
            this.splitContainer8.Size = new System.Drawing.Size(220, 580);
            this.splitContainer8.SplitterDistance = 400;
            // 
            // treeView1
            // 
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeView1.HideSelection = false;
            this.treeView1.StateImageList = this.imageList3;
            this.treeView1.Size = new System.Drawing.Size(220, 350);
            this.treeView1.Name = "treeView1";
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.treeView1_KeyPress);
            this.treeView1.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
            this.treeView1.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseClick);
            this.treeView1.DoubleClick += new System.EventHandler(this.treeView1_DoubleClick);
            // 
            // toolStrip7
            // 
            this.toolStrip7.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton5,
            this.toolStripButton6,
            this.toolStripLabel4});
            this.toolStrip7.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip7.Size = new System.Drawing.Size(220, 25);
            this.toolStrip7.Name = "toolStrip7";
            // 
            // toolStripButton5
            // 
            this.toolStripButton5.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton5.Text = "Expand";
            this.toolStripButton5.Name = "toolStripButton5";
            this.toolStripButton5.Click += new System.EventHandler(this.toolStripButton5_Click);
            // 
            // toolStripButton6
            // 
            this.toolStripButton6.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton6.Text = "Collapse";
            this.toolStripButton6.Name = "toolStripButton6";
            this.toolStripButton6.Click += new System.EventHandler(this.toolStripButton6_Click);
            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.Text = "Hide Tree Toolbar";
            this.toolStripLabel4.Visible = false;
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Click += new System.EventHandler(this.toolStripLabel4_Click);
            // 
            // toolStrip5
            // 
            this.toolStrip5.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton7,
            this.toolStripButton17,
            this.toolStripButton18});
            this.toolStrip5.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip5.Size = new System.Drawing.Size(220, 25);
            this.toolStrip5.Visible = false;
            this.toolStrip5.Name = "toolStrip5";
            // 
            // toolStripButton7
            // 
            this.toolStripButton7.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton7.Text = "Root Context";
            this.toolStripButton7.Name = "toolStripButton7";
            this.toolStripButton7.Click += new System.EventHandler(this.toolStripButton7_Click);
            // 
            // toolStripButton17
            // 
            this.toolStripButton17.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton17.Text = "Step Back";
            this.toolStripButton17.Name = "toolStripButton17";
            this.toolStripButton17.Click += new System.EventHandler(this.toolStripButton17_Click);
            // 
            // toolStripButton18
            // 
            this.toolStripButton18.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton18.Text = "Step Forward";
            this.toolStripButton18.Name = "toolStripButton18";
            this.toolStripButton18.Click += new System.EventHandler(this.toolStripButton18_Click);
            // 
            // panel42
            // 
            this.panel42.Controls.Add(this.listView2);
            this.panel42.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel42.Size = new System.Drawing.Size(220, 580);
            this.panel42.Name = "panel42";
            // 
            // listView2
            // 
            this.listView2.AllowDrop = true;
            this.listView2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView2.HideSelection = false;
            this.listView2.ShowItemToolTips = true;
            this.listView2.SmallImageList = this.imageList1;
            this.listView2.UseCompatibleStateImageBehavior = false;
            this.listView2.View = System.Windows.Forms.View.List;
            this.listView2.Size = new System.Drawing.Size(220, 580);
            this.listView2.Name = "listView2";
            this.listView2.DoubleClick += new System.EventHandler(this.listView2_DoubleClick);
            this.listView2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView2_KeyDown);
            this.listView2.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView2_DragEnter);
            this.listView2.DragDrop += new System.Windows.Forms.DragEventHandler(this.listView2_DragDrop);
            this.listView2.Click += new System.EventHandler(this.listView2_Click);
            // 
            // panel43
            // 
            this.panel43.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel43.Size = new System.Drawing.Size(220, 580);
            this.panel43.Name = "panel43";
            this.panel43.Paint += new System.Windows.Forms.PaintEventHandler(this.panel43_Paint);
            // 
            // panel25
            // 
            this.panel25.Controls.Add(this.label43);
            this.panel25.Controls.Add(this.button19);
            this.panel25.Controls.Add(this.button42);
            this.panel25.Controls.Add(this.button41);
            this.panel25.Controls.Add(this.button43);
            this.panel25.Controls.Add(this.label44);
            this.panel25.Controls.Add(this.label29);
            this.panel25.Controls.Add(this.label32);
            this.panel25.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(45)))), ((int)(((byte)(65)))));
            this.panel25.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel25.Size = new System.Drawing.Size(220, 24);
            this.panel25.Name = "panel25";
            this.panel25.Paint += new System.Windows.Forms.PaintEventHandler(this.panel25_Paint);
            // 
            // label32
            // 
            this.label32.Dock = System.Windows.Forms.DockStyle.Left;
            this.label32.AutoSize = false;
            this.label32.Size = new System.Drawing.Size(36, 22);
            this.label32.Text = "Files";
            this.label32.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label32.ForeColor = System.Drawing.Color.Silver;
            this.label32.Name = "label32";
            this.label32.Click += new System.EventHandler(this.label32_Click);
            this.label32.MouseEnter += new System.EventHandler(this.label32_MouseEnter);
            this.label32.MouseLeave += new System.EventHandler(this.label32_MouseLeave);
            // 
            // label29
            // 
            this.label29.Dock = System.Windows.Forms.DockStyle.Left;
            this.label29.AutoSize = false;
            this.label29.Size = new System.Drawing.Size(50, 22);
            this.label29.Text = "Outline";
            this.label29.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label29.ForeColor = System.Drawing.Color.White;
            this.label29.Name = "label29";
            this.label29.Click += new System.EventHandler(this.label29_Click);
            this.label29.MouseEnter += new System.EventHandler(this.label32_MouseEnter);
            this.label29.MouseLeave += new System.EventHandler(this.label32_MouseLeave);
            // 
            // label44
            // 
            this.label44.Dock = System.Windows.Forms.DockStyle.Left;
            this.label44.AutoSize = false;
            this.label44.Size = new System.Drawing.Size(42, 22);
            this.label44.Text = "XPath";
            this.label44.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label44.ForeColor = System.Drawing.Color.Silver;
            this.label44.Name = "label44";
            this.label44.MouseEnter += new System.EventHandler(this.label32_MouseEnter);
            this.label44.MouseLeave += new System.EventHandler(this.label32_MouseLeave);
            this.label44.Click += new System.EventHandler(this.label44_Click);
            // 
            // label43
            // 
            this.label43.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label43.AutoSize = false;
            this.label43.Size = new System.Drawing.Size(10, 22);
            this.label43.Text = "";
            this.label43.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label43.ForeColor = System.Drawing.Color.Silver;
            this.label43.Name = "label43";
            // 
            // button43
            // 
            this.button43.Dock = System.Windows.Forms.DockStyle.Right;
            this.button43.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button43.Size = new System.Drawing.Size(44, 24);
            this.button43.Text = "Clicks";
            this.button43.UseVisualStyleBackColor = false;
            this.button43.Visible = false;
            this.button43.ForeColor = System.Drawing.Color.White;
            this.button43.Name = "button43";
            this.button43.Click += new System.EventHandler(this.button43_Click);
            this.button43.Click += new System.EventHandler(this.button43_Click_1);
            // 
            // button41
            // 
            this.button41.Dock = System.Windows.Forms.DockStyle.Right;
            this.button41.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button41.Size = new System.Drawing.Size(20, 24);
            this.button41.Text = "+";
            this.button41.UseVisualStyleBackColor = false;
            this.button41.ForeColor = System.Drawing.Color.White;
            this.button41.Name = "button41";
            this.button41.Click += new System.EventHandler(this.button41_Click);
            // 
            // button42
            // 
            this.button42.Dock = System.Windows.Forms.DockStyle.Right;
            this.button42.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button42.Size = new System.Drawing.Size(20, 24);
            this.button42.Text = "-";
            this.button42.UseVisualStyleBackColor = false;
            this.button42.ForeColor = System.Drawing.Color.White;
            this.button42.Name = "button42";
            this.button42.Click += new System.EventHandler(this.button42_Click);
            // 
            // button19
            // 
            this.button19.Dock = System.Windows.Forms.DockStyle.Right;
            this.button19.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button19.Size = new System.Drawing.Size(34, 24);
            this.button19.Text = "Opt";
            this.button19.UseVisualStyleBackColor = false;
            this.button19.ContextMenuStrip = this.contextMenuStrip2;
            this.button19.ForeColor = System.Drawing.Color.White;
            this.button19.Name = "button19";
            this.button19.MouseEnter += new System.EventHandler(this.button19_MouseEnter);
            this.button19.MouseLeave += new System.EventHandler(this.button19_MouseLeave);
            this.button19.Click += new System.EventHandler(this.button19_Click);
            // 
            // listView3
            // 
            this.listView3.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listView3.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2,
            listViewItem3,
            listViewItem4,
            listViewItem5,
            listViewItem6,
            listViewItem7,
            listViewItem8,
            listViewItem9,
            listViewItem10,
            listViewItem11});
            this.listView3.BackColor = System.Drawing.Color.Black;
            this.listView3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView3.CheckBoxes = true;
            this.listView3.Dock = System.Windows.Forms.DockStyle.Top;
            this.listView3.FullRowSelect = true;
            this.listView3.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView3.UseCompatibleStateImageBehavior = false;
            this.listView3.View = System.Windows.Forms.View.Details;
            this.listView3.Size = new System.Drawing.Size(10, 3);
            this.listView3.Name = "listView3";
            this.listView3.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listView3_ItemChecked);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 200;
            this.columnHeader1.Name = "columnHeader1";
            // 
            // panel32
            // 
            this.panel32.Controls.Add(this.toolStrip2);
            this.panel32.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel32.Size = new System.Drawing.Size(220, 25);
            this.panel32.Name = "panel32";
            // 
            // toolStrip2
            // 
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel3});
            this.toolStrip2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStrip2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip2.Size = new System.Drawing.Size(220, 25);
            this.toolStrip2.Name = "toolStrip2";
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Text = "Ln 1 Col 1";
            this.toolStripLabel3.Name = "toolStripLabel3";
            // 
            // splitContainer10
            // 
            this.splitContainer10.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer10.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer10.IsSplitterFixed = true;
            this.splitContainer10.Panel1Collapsed = true;
            this.splitContainer10.SplitterWidth = 1;
            this.splitContainer10.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(230)))), ((int)(((byte)(248)))));
            this.splitContainer10.Name = "splitContainer10";
            this.splitContainer10.Panel1.Controls.Add(this.panel33);
            this.splitContainer10.Panel1.Controls.Add(this.panel4);
            this.splitContainer10.Panel2.Controls.Add(this.splitContainer7);
            this.splitContainer10.Panel2.Controls.Add(this.richTextBox2);
            this.splitContainer10.Size = new System.Drawing.Size(536, 735);
            this.splitContainer10.SplitterDistance = 25;
            // 
            // panel33
            // 
            this.panel33.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel33.Size = new System.Drawing.Size(306, 25);
            this.panel33.Visible = false;
            this.panel33.Name = "panel33";
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.checkBox3);
            this.panel4.Controls.Add(this.checkBox1);
            this.panel4.Controls.Add(this.checkBox2);
            this.panel4.Controls.Add(this.chkComment);
            this.panel4.Controls.Add(this.chkCut);
            this.panel4.Controls.Add(this.chkCopy);
            this.panel4.Controls.Add(this.chkPaste);
            this.panel4.Controls.Add(this.chkUndo);
            this.panel4.Controls.Add(this.chkRedo);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel4.Size = new System.Drawing.Size(230, 25);
            this.panel4.Visible = false;
            this.panel4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(230)))), ((int)(((byte)(248)))));
            this.panel4.Name = "panel4";
            // 
            // chkRedo
            // 
            this.chkRedo.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkRedo.Size = new System.Drawing.Size(28, 24);
            this.chkRedo.Text = "Redo";
            this.chkRedo.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkRedo.AutoCheck = false;
            this.chkRedo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkRedo.Name = "chkRedo";
            this.chkRedo.Click += new System.EventHandler(this.chkRedo_Click);
            // 
            // chkUndo
            // 
            this.chkUndo.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkUndo.Size = new System.Drawing.Size(28, 24);
            this.chkUndo.Text = "Undo";
            this.chkUndo.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkUndo.AutoCheck = false;
            this.chkUndo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkUndo.Name = "chkUndo";
            this.chkUndo.Click += new System.EventHandler(this.chkUndo_Click);
            // 
            // chkPaste
            // 
            this.chkPaste.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkPaste.Size = new System.Drawing.Size(28, 24);
            this.chkPaste.Text = "Pst";
            this.chkPaste.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkPaste.AutoCheck = false;
            this.chkPaste.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkPaste.Name = "chkPaste";
            this.chkPaste.Click += new System.EventHandler(this.chkPaste_Click);
            // 
            // chkCopy
            // 
            this.chkCopy.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkCopy.Size = new System.Drawing.Size(28, 24);
            this.chkCopy.Text = "Cpy";
            this.chkCopy.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkCopy.AutoCheck = false;
            this.chkCopy.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkCopy.Name = "chkCopy";
            this.chkCopy.Click += new System.EventHandler(this.chkCopy_Click);
            // 
            // chkCut
            // 
            this.chkCut.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkCut.Size = new System.Drawing.Size(28, 24);
            this.chkCut.Text = "Cut";
            this.chkCut.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkCut.AutoCheck = false;
            this.chkCut.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkCut.Name = "chkCut";
            this.chkCut.Click += new System.EventHandler(this.chkCut_Click);
            // 
            // chkComment
            // 
            this.chkComment.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkComment.Size = new System.Drawing.Size(28, 24);
            this.chkComment.Text = "(: :)";
            this.chkComment.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkComment.AutoCheck = false;
            this.chkComment.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkComment.Name = "chkComment";
            this.chkComment.Click += new System.EventHandler(this.chkComment_Click);
            // 
            // checkBox2
            // 
            this.checkBox2.Dock = System.Windows.Forms.DockStyle.Left;
            this.checkBox2.Size = new System.Drawing.Size(28, 24);
            this.checkBox2.Text = "<";
            this.checkBox2.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBox2.AutoCheck = false;
            this.checkBox2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Click += new System.EventHandler(this.checkBox2_Click);
            // 
            // checkBox1
            // 
            this.checkBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.checkBox1.Size = new System.Drawing.Size(28, 24);
            this.checkBox1.Text = ">";
            this.checkBox1.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBox1.AutoCheck = false;
            this.checkBox1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Click += new System.EventHandler(this.checkBox1_Click);
            // 
            // checkBox3
            // 
            this.checkBox3.Dock = System.Windows.Forms.DockStyle.Left;
            this.checkBox3.Size = new System.Drawing.Size(6, 24);
            this.checkBox3.Text = "Wrap";
            this.checkBox3.Visible = false;
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.CheckedChanged += new System.EventHandler(this.checkBox3_CheckedChanged);
            // 
            // splitContainer7
            // 
            this.splitContainer7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer7.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer7.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer7.Name = "splitContainer7";
            this.splitContainer7.Panel1.Controls.Add(this.splitContainer9);
            this.splitContainer7.Panel1.Controls.Add(this.panel35);
            this.splitContainer7.Panel1.Controls.Add(this.panel9);
            this.splitContainer7.Panel2.Controls.Add(this.dataGridView7);
            this.splitContainer7.Panel2.Controls.Add(this.panel39);
            this.splitContainer7.Size = new System.Drawing.Size(536, 709);
            this.splitContainer7.SplitterDistance = 550;
            // Collapsed after the distance is set: Mono keeps a fixed panel's size from before.
            this.splitContainer7.Panel2Collapsed = true;
            // 
            // splitContainer9
            // 
            this.splitContainer9.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer9.Panel2Collapsed = true;
            this.splitContainer9.BackColor = System.Drawing.Color.White;
            this.splitContainer9.Name = "splitContainer9";
            this.splitContainer9.Panel1.Controls.Add(this.panel24);
            this.splitContainer9.Panel1.Controls.Add(this.panel23);
            this.splitContainer9.Panel1.Controls.Add(this.panel8);
            this.splitContainer9.Panel2.Controls.Add(this.panel11);
            this.splitContainer9.Size = new System.Drawing.Size(536, 550);
            this.splitContainer9.SplitterDistance = 350;
            this.splitContainer9.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer9_SplitterMoved);
            this.splitContainer9.Resize += new System.EventHandler(this.splitContainer9_Resize);
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.panel10);
            this.panel8.Controls.Add(this.panel28);
            this.panel8.Controls.Add(this.panel27);
            this.panel8.BackColor = System.Drawing.Color.White;
            this.panel8.Location = new System.Drawing.Point(-20, 500);
            this.panel8.Size = new System.Drawing.Size(1, 1);
            this.panel8.Name = "panel8";
            // 
            // panel10
            // 
            this.panel10.BackColor = System.Drawing.Color.White;
            this.panel10.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel10.Size = new System.Drawing.Size(1, 1);
            this.panel10.Name = "panel10";
            this.panel10.MouseLeave += new System.EventHandler(this.panel10_MouseLeave);
            this.panel10.MouseEnter += new System.EventHandler(this.panel10_MouseEnter);
            this.panel10.Click += new System.EventHandler(this.panel10_Click);
            // 
            // panel27
            // 
            this.panel27.BackColor = System.Drawing.Color.Gainsboro;
            this.panel27.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel27.Size = new System.Drawing.Size(3, 1);
            this.panel27.Visible = false;
            this.panel27.Name = "panel27";
            this.panel27.MouseLeave += new System.EventHandler(this.panel27_MouseLeave);
            this.panel27.Click += new System.EventHandler(this.panel27_Click);
            // 
            // panel28
            // 
            this.panel28.BackColor = System.Drawing.Color.Gainsboro;
            this.panel28.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel28.Size = new System.Drawing.Size(8, 1);
            this.panel28.Visible = false;
            this.panel28.Name = "panel28";
            // 
            // panel23
            // 
            this.panel23.BackColor = System.Drawing.Color.LightSteelBlue;
            this.panel23.Location = new System.Drawing.Point(-20, 500);
            this.panel23.Size = new System.Drawing.Size(1, 1);
            this.panel23.Name = "panel23";
            // 
            // panel24
            // 
            this.panel24.BackColor = System.Drawing.Color.MistyRose;
            this.panel24.Location = new System.Drawing.Point(-20, 500);
            this.panel24.Size = new System.Drawing.Size(1, 1);
            this.panel24.Name = "panel24";
            // 
            // panel9
            // 
            this.panel9.Controls.Add(this.button10);
            this.panel9.Controls.Add(this.button9);
            this.panel9.Controls.Add(this.button56);
            this.panel9.Controls.Add(this.button11);
            this.panel9.Controls.Add(this.button7);
            this.panel9.Controls.Add(this.button6);
            this.panel9.Controls.Add(this.button8);
            this.panel9.Controls.Add(this.button13);
            this.panel9.Controls.Add(this.button12);
            this.panel9.Controls.Add(this.button18);
            this.panel9.Controls.Add(this.button17);
            this.panel9.Controls.Add(this.button5);
            this.panel9.Controls.Add(this.button45);
            this.panel9.Controls.Add(this.button47);
            this.panel9.Controls.Add(this.button44);
            this.panel9.Controls.Add(this.button46);
            this.panel9.Controls.Add(this.button48);
            this.panel9.Controls.Add(this.button50);
            this.panel9.Controls.Add(this.button52);
            this.panel9.Controls.Add(this.button66);
            this.panel9.Controls.Add(this.button64);
            this.panel9.Controls.Add(this.button15);
            this.panel9.Controls.Add(this.button14);
            this.panel9.Controls.Add(this.button33);
            this.panel9.Controls.Add(this.button51);
            this.panel9.Controls.Add(this.button55);
            this.panel9.AutoSize = true;
            this.panel9.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel9.Size = new System.Drawing.Size(536, 26);
            this.panel9.Name = "panel9";
            this.panel9.Paint += new System.Windows.Forms.PaintEventHandler(this.panel9_Paint);
            // 
            // button10
            // 
            this.button10.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button10.Size = new System.Drawing.Size(40, 24);
            this.button10.Text = "New";
            this.button10.UseVisualStyleBackColor = false;
            this.button10.Margin = new System.Windows.Forms.Padding(0);
            this.button10.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button10.ForeColor = System.Drawing.Color.White;
            this.button10.Name = "button10";
            this.button10.Click += new System.EventHandler(this.NewFile_Click);
            // 
            // button9
            // 
            this.button9.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button9.Size = new System.Drawing.Size(44, 24);
            this.button9.Text = "Open";
            this.button9.UseVisualStyleBackColor = false;
            this.button9.Margin = new System.Windows.Forms.Padding(0);
            this.button9.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button9.ForeColor = System.Drawing.Color.White;
            this.button9.Name = "button9";
            this.button9.Click += new System.EventHandler(this.button9_Click);
            // 
            // button56
            // 
            this.button56.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button56.Size = new System.Drawing.Size(44, 24);
            this.button56.Text = "Save";
            this.button56.UseVisualStyleBackColor = false;
            this.button56.Margin = new System.Windows.Forms.Padding(0);
            this.button56.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button56.ForeColor = System.Drawing.Color.White;
            this.button56.Name = "button56";
            this.button56.Click += new System.EventHandler(this.button56_Click);
            // 
            // button11
            // 
            this.button11.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button11.Size = new System.Drawing.Size(58, 24);
            this.button11.Text = "Save As";
            this.button11.UseVisualStyleBackColor = false;
            this.button11.Margin = new System.Windows.Forms.Padding(0);
            this.button11.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button11.ForeColor = System.Drawing.Color.White;
            this.button11.Name = "button11";
            this.button11.Click += new System.EventHandler(this.button11_Click);
            // 
            // button7
            // 
            this.button7.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button7.Size = new System.Drawing.Size(36, 24);
            this.button7.Text = "Cut";
            this.button7.UseVisualStyleBackColor = false;
            this.button7.Margin = new System.Windows.Forms.Padding(0);
            this.button7.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button7.ForeColor = System.Drawing.Color.White;
            this.button7.Name = "button7";
            this.button7.Click += new System.EventHandler(this.button7_Click);
            // 
            // button6
            // 
            this.button6.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button6.Size = new System.Drawing.Size(42, 24);
            this.button6.Text = "Copy";
            this.button6.UseVisualStyleBackColor = false;
            this.button6.Margin = new System.Windows.Forms.Padding(0);
            this.button6.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button6.ForeColor = System.Drawing.Color.White;
            this.button6.Name = "button6";
            this.button6.Click += new System.EventHandler(this.button6_Click);
            // 
            // button8
            // 
            this.button8.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button8.Size = new System.Drawing.Size(44, 24);
            this.button8.Text = "Paste";
            this.button8.UseVisualStyleBackColor = false;
            this.button8.Margin = new System.Windows.Forms.Padding(0);
            this.button8.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button8.ForeColor = System.Drawing.Color.White;
            this.button8.Name = "button8";
            this.button8.Click += new System.EventHandler(this.button8_Click);
            // 
            // button13
            // 
            this.button13.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button13.Size = new System.Drawing.Size(42, 24);
            this.button13.Text = "Undo";
            this.button13.UseVisualStyleBackColor = false;
            this.button13.Margin = new System.Windows.Forms.Padding(0);
            this.button13.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button13.ForeColor = System.Drawing.Color.White;
            this.button13.Name = "button13";
            this.button13.Click += new System.EventHandler(this.button13_Click);
            // 
            // button12
            // 
            this.button12.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button12.Size = new System.Drawing.Size(42, 24);
            this.button12.Text = "Redo";
            this.button12.UseVisualStyleBackColor = false;
            this.button12.Margin = new System.Windows.Forms.Padding(0);
            this.button12.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button12.ForeColor = System.Drawing.Color.White;
            this.button12.Name = "button12";
            this.button12.Click += new System.EventHandler(this.button12_Click);
            // 
            // button18
            // 
            this.button18.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button18.Size = new System.Drawing.Size(24, 24);
            this.button18.Text = "<";
            this.button18.UseVisualStyleBackColor = false;
            this.button18.Margin = new System.Windows.Forms.Padding(0);
            this.button18.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button18.ForeColor = System.Drawing.Color.White;
            this.button18.Name = "button18";
            this.button18.Click += new System.EventHandler(this.button18_Click);
            // 
            // button17
            // 
            this.button17.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button17.Size = new System.Drawing.Size(24, 24);
            this.button17.Text = ">";
            this.button17.UseVisualStyleBackColor = false;
            this.button17.Margin = new System.Windows.Forms.Padding(0);
            this.button17.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button17.ForeColor = System.Drawing.Color.White;
            this.button17.Name = "button17";
            this.button17.Click += new System.EventHandler(this.button17_Click);
            // 
            // button5
            // 
            this.button5.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button5.Size = new System.Drawing.Size(40, 24);
            this.button5.Text = "Find";
            this.button5.UseVisualStyleBackColor = false;
            this.button5.Margin = new System.Windows.Forms.Padding(0);
            this.button5.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button5.ForeColor = System.Drawing.Color.White;
            this.button5.Name = "button5";
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // button45
            // 
            this.button45.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button45.Size = new System.Drawing.Size(68, 24);
            this.button45.Text = "Comment";
            this.button45.UseVisualStyleBackColor = false;
            this.button45.Margin = new System.Windows.Forms.Padding(0);
            this.button45.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button45.ForeColor = System.Drawing.Color.White;
            this.button45.Name = "button45";
            this.button45.Click += new System.EventHandler(this.button45_Click);
            // 
            // button47
            // 
            this.button47.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button47.Size = new System.Drawing.Size(80, 24);
            this.button47.Text = "Uncomment";
            this.button47.UseVisualStyleBackColor = false;
            this.button47.Margin = new System.Windows.Forms.Padding(0);
            this.button47.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button47.ForeColor = System.Drawing.Color.White;
            this.button47.Name = "button47";
            this.button47.Click += new System.EventHandler(this.button47_Click);
            // 
            // button44
            // 
            this.button44.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button44.Size = new System.Drawing.Size(58, 24);
            this.button44.Text = "Outdent";
            this.button44.UseVisualStyleBackColor = false;
            this.button44.Margin = new System.Windows.Forms.Padding(0);
            this.button44.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button44.ForeColor = System.Drawing.Color.White;
            this.button44.Name = "button44";
            this.button44.Click += new System.EventHandler(this.button44_Click);
            // 
            // button46
            // 
            this.button46.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button46.Size = new System.Drawing.Size(50, 24);
            this.button46.Text = "Indent";
            this.button46.UseVisualStyleBackColor = false;
            this.button46.Margin = new System.Windows.Forms.Padding(0);
            this.button46.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button46.ForeColor = System.Drawing.Color.White;
            this.button46.Name = "button46";
            this.button46.Click += new System.EventHandler(this.button46_Click);
            // 
            // button48
            // 
            this.button48.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button48.Size = new System.Drawing.Size(56, 24);
            this.button48.Text = "Indents";
            this.button48.UseVisualStyleBackColor = false;
            this.button48.Margin = new System.Windows.Forms.Padding(0);
            this.button48.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button48.ForeColor = System.Drawing.Color.White;
            this.button48.Name = "button48";
            this.button48.Click += new System.EventHandler(this.button48_Click);
            // 
            // button50
            // 
            this.button50.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button50.Size = new System.Drawing.Size(54, 24);
            this.button50.Text = "Format";
            this.button50.UseVisualStyleBackColor = false;
            this.button50.Margin = new System.Windows.Forms.Padding(0);
            this.button50.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button50.ForeColor = System.Drawing.Color.White;
            this.button50.Name = "button50";
            this.button50.Click += new System.EventHandler(this.button50_Click);
            // 
            // button52
            // 
            this.button52.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button52.Size = new System.Drawing.Size(50, 24);
            this.button52.Text = "Errors";
            this.button52.UseVisualStyleBackColor = false;
            this.button52.Margin = new System.Windows.Forms.Padding(0);
            this.button52.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button52.ForeColor = System.Drawing.Color.White;
            this.button52.Name = "button52";
            this.button52.Click += new System.EventHandler(this.button52_Click_1);
            // 
            // button66
            // 
            this.button66.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button66.Size = new System.Drawing.Size(42, 24);
            this.button66.Text = "Print";
            this.button66.UseVisualStyleBackColor = false;
            this.button66.Margin = new System.Windows.Forms.Padding(0);
            this.button66.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button66.ForeColor = System.Drawing.Color.White;
            this.button66.Name = "button66";
            this.button66.Click += new System.EventHandler(this.button66_Click);
            // 
            // button64
            // 
            this.button64.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button64.Size = new System.Drawing.Size(86, 24);
            this.button64.Text = "New Window";
            this.button64.UseVisualStyleBackColor = false;
            this.button64.Margin = new System.Windows.Forms.Padding(0);
            this.button64.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button64.ForeColor = System.Drawing.Color.White;
            this.button64.Name = "button64";
            this.button64.Click += new System.EventHandler(this.button64_Click);
            // 
            // button15
            // 
            this.button15.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button15.Size = new System.Drawing.Size(70, 24);
            this.button15.Text = "Side Panel";
            this.button15.UseVisualStyleBackColor = false;
            this.button15.Margin = new System.Windows.Forms.Padding(0);
            this.button15.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button15.ForeColor = System.Drawing.Color.White;
            this.button15.Name = "button15";
            this.button15.Click += new System.EventHandler(this.button15_Click);
            // 
            // button14
            // 
            this.button14.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button14.Size = new System.Drawing.Size(40, 24);
            this.button14.Text = "Tree";
            this.button14.UseVisualStyleBackColor = false;
            this.button14.Margin = new System.Windows.Forms.Padding(0);
            this.button14.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button14.ForeColor = System.Drawing.Color.White;
            this.button14.Visible = false;
            this.button14.Name = "button14";
            this.button14.Click += new System.EventHandler(this.button14_Click);
            // 
            // button33
            // 
            this.button33.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button33.Size = new System.Drawing.Size(4, 24);
            this.button33.Text = "";
            this.button33.UseVisualStyleBackColor = false;
            this.button33.Visible = false;
            this.button33.Name = "button33";
            this.button33.Paint += new System.Windows.Forms.PaintEventHandler(this.button33_Paint);
            // 
            // button51
            // 
            this.button51.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button51.Size = new System.Drawing.Size(4, 24);
            this.button51.Text = "";
            this.button51.UseVisualStyleBackColor = false;
            this.button51.Visible = false;
            this.button51.Name = "button51";
            this.button51.Click += new System.EventHandler(this.button51_Click);
            // 
            // button55
            // 
            this.button55.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button55.Size = new System.Drawing.Size(4, 24);
            this.button55.Text = "";
            this.button55.UseVisualStyleBackColor = false;
            this.button55.Visible = false;
            this.button55.Name = "button55";
            this.button55.Click += new System.EventHandler(this.button55_Click);
            // 
            // panel35
            // 
            this.panel35.Controls.Add(this.button54);
            this.panel35.Controls.Add(this.button4);
            this.panel35.Controls.Add(this.panel41);
            this.panel35.Controls.Add(this.panel40);
            this.panel35.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(230)))), ((int)(((byte)(248)))));
            this.panel35.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel35.Size = new System.Drawing.Size(536, 24);
            this.panel35.Name = "panel35";
            // 
            // panel40
            // 
            this.panel40.Controls.Add(this.button49);
            this.panel40.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel40.Size = new System.Drawing.Size(120, 24);
            this.panel40.Visible = false;
            this.panel40.Name = "panel40";
            // 
            // button49
            // 
            this.button49.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button49.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button49.Size = new System.Drawing.Size(120, 24);
            this.button49.Text = "XML";
            this.button49.UseVisualStyleBackColor = false;
            this.button49.BackColor = System.Drawing.Color.MistyRose;
            this.button49.Name = "button49";
            this.button49.Click += new System.EventHandler(this.button49_Click);
            this.button49.MouseHover += new System.EventHandler(this.button49_MouseHover);
            // 
            // panel41
            // 
            this.panel41.Controls.Add(this.xsltButton);
            this.panel41.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel41.Size = new System.Drawing.Size(100, 24);
            this.panel41.Visible = false;
            this.panel41.Name = "panel41";
            // 
            // xsltButton
            // 
            this.xsltButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xsltButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.xsltButton.Size = new System.Drawing.Size(100, 24);
            this.xsltButton.Text = "XSLT Params";
            this.xsltButton.UseVisualStyleBackColor = false;
            this.xsltButton.BackColor = System.Drawing.Color.DarkRed;
            this.xsltButton.ForeColor = System.Drawing.Color.White;
            this.xsltButton.Name = "xsltButton";
            // 
            // button4
            // 
            this.button4.Dock = System.Windows.Forms.DockStyle.Right;
            this.button4.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button4.Size = new System.Drawing.Size(40, 24);
            this.button4.Text = "XML";
            this.button4.UseVisualStyleBackColor = false;
            this.button4.BackColor = System.Drawing.Color.LightSteelBlue;
            this.button4.Name = "button4";
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // button54
            // 
            this.button54.Dock = System.Windows.Forms.DockStyle.Right;
            this.button54.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button54.Size = new System.Drawing.Size(30, 24);
            this.button54.Text = "<<";
            this.button54.UseVisualStyleBackColor = false;
            this.button54.Visible = false;
            this.button54.Name = "button54";
            this.button54.Click += new System.EventHandler(this.button54_Click);
            // 
            // panel11
            // 
            this.panel11.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel11.Size = new System.Drawing.Size(182, 550);
            this.panel11.Name = "panel11";
            // 
            // dataGridView7
            // 
            this.dataGridView7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView7.BackgroundColor = System.Drawing.Color.White;
            this.dataGridView7.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGridView7.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView7.RowHeadersVisible = false;
            this.dataGridView7.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView7.Size = new System.Drawing.Size(200, 150);
            this.dataGridView7.AllowUserToAddRows = false;
            this.dataGridView7.AllowUserToDeleteRows = false;
            this.dataGridView7.ReadOnly = true;
            this.dataGridView7.Name = "dataGridView7";
            this.dataGridView7.Leave += new System.EventHandler(this.dataGridView7_Leave);
            this.dataGridView7.Enter += new System.EventHandler(this.dataGridView7_Enter);
            this.dataGridView7.Click += new System.EventHandler(this.dataGridView7_Click);
            this.dataGridView7.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView7_KeyDown);
            this.dataGridView7.SelectionChanged += new System.EventHandler(this.dataGridView7_SelectionChanged);
            this.dataGridView7.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dataGridView7_DataBindingComplete);
            // 
            // panel39
            // 
            this.panel39.Controls.Add(this.label5);
            this.panel39.Controls.Add(this.label37);
            this.panel39.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.panel39.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel39.Size = new System.Drawing.Size(536, 22);
            this.panel39.Name = "panel39";
            // 
            // label5
            // 
            this.label5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label5.AutoSize = false;
            this.label5.Size = new System.Drawing.Size(200, 22);
            this.label5.Text = "Errors";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label5.ForeColor = System.Drawing.Color.White;
            this.label5.Name = "label5";
            // 
            // label37
            // 
            this.label37.Dock = System.Windows.Forms.DockStyle.Right;
            this.label37.AutoSize = false;
            this.label37.Size = new System.Drawing.Size(22, 22);
            this.label37.Text = " X";
            this.label37.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label37.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.label37.ForeColor = System.Drawing.Color.White;
            this.label37.Name = "label37";
            this.label37.MouseLeave += new System.EventHandler(this.label37_MouseLeave);
            this.label37.MouseEnter += new System.EventHandler(this.label37_MouseEnter);
            this.label37.Click += new System.EventHandler(this.label37_Click);
            // 
            // splitContainer11
            // 
            this.splitContainer11.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer11.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer11.Name = "splitContainer11";
            this.splitContainer11.Panel1.Controls.Add(this.splitContainer12);
            this.splitContainer11.Panel2.Controls.Add(this.splitContainer4);
            this.splitContainer11.Size = new System.Drawing.Size(436, 683);
            this.splitContainer11.SplitterDistance = 208;
            // 
            // panel30
            // 
            this.panel30.Controls.Add(this.button16);
            this.panel30.Controls.Add(this.button61);
            this.panel30.Controls.Add(this.button62);
            this.panel30.Controls.Add(this.button63);
            this.panel30.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel30.Size = new System.Drawing.Size(436, 24);
            this.panel30.Name = "panel30";
            this.panel30.Paint += new System.Windows.Forms.PaintEventHandler(this.panel30_Paint);
            // 
            // button63
            // 
            this.button63.Dock = System.Windows.Forms.DockStyle.Left;
            this.button63.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button63.Size = new System.Drawing.Size(34, 24);
            this.button63.Text = "Fit";
            this.button63.UseVisualStyleBackColor = false;
            this.button63.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button63.ForeColor = System.Drawing.Color.White;
            this.button63.Name = "button63";
            this.button63.Click += new System.EventHandler(this.button63_Click);
            this.button63.MouseEnter += new System.EventHandler(this.button63_MouseEnter);
            this.button63.MouseLeave += new System.EventHandler(this.button63_MouseLeave);
            // 
            // button62
            // 
            this.button62.Dock = System.Windows.Forms.DockStyle.Left;
            this.button62.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button62.Size = new System.Drawing.Size(36, 24);
            this.button62.Text = "List";
            this.button62.UseVisualStyleBackColor = false;
            this.button62.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button62.ForeColor = System.Drawing.Color.White;
            this.button62.Name = "button62";
            this.button62.MouseEnter += new System.EventHandler(this.button62_MouseEnter);
            this.button62.MouseLeave += new System.EventHandler(this.button62_MouseLeave);
            // 
            // button61
            // 
            this.button61.Dock = System.Windows.Forms.DockStyle.Left;
            this.button61.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button61.Size = new System.Drawing.Size(62, 24);
            this.button61.Text = "Variables";
            this.button61.UseVisualStyleBackColor = false;
            this.button61.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button61.ForeColor = System.Drawing.Color.White;
            this.button61.Name = "button61";
            this.button61.MouseEnter += new System.EventHandler(this.button61_MouseEnter);
            this.button61.MouseLeave += new System.EventHandler(this.button61_MouseLeave);
            // 
            // button16
            // 
            this.button16.Dock = System.Windows.Forms.DockStyle.Left;
            this.button16.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button16.Size = new System.Drawing.Size(52, 24);
            this.button16.Text = "Editors";
            this.button16.UseVisualStyleBackColor = false;
            this.button16.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.button16.ForeColor = System.Drawing.Color.White;
            this.button16.Name = "button16";
            this.button16.MouseEnter += new System.EventHandler(this.button16_MouseEnter);
            this.button16.MouseLeave += new System.EventHandler(this.button16_MouseLeave);
            // 
            // panel31
            // 
            this.panel31.Controls.Add(this.richTextBox3);
            this.panel31.Controls.Add(this.button2);
            this.panel31.Controls.Add(this.button29);
            this.panel31.Controls.Add(this.button30);
            this.panel31.Controls.Add(this.button1);
            this.panel31.Controls.Add(this.checkBox4);
            this.panel31.Controls.Add(this.chkIsTrace);
            this.panel31.Controls.Add(this.trackBar1);
            this.panel31.Controls.Add(this.button38);
            this.panel31.Controls.Add(this.button20);
            this.panel31.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(230)))), ((int)(((byte)(248)))));
            this.panel31.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel31.Size = new System.Drawing.Size(436, 28);
            this.panel31.Name = "panel31";
            this.panel31.MouseEnter += new System.EventHandler(this.panel31_MouseEnter);
            // 
            // richTextBox3
            // 
            this.richTextBox3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox3.AcceptsTab = true;
            this.richTextBox3.DetectUrls = false;
            this.richTextBox3.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.richTextBox3.Size = new System.Drawing.Size(200, 28);
            this.richTextBox3.WordWrap = false;
            this.richTextBox3.Name = "richTextBox3";
            this.richTextBox3.TextChanged += new System.EventHandler(this.richTextBox3_TextChanged);
            this.richTextBox3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.richTextBox3_KeyDown);
            this.richTextBox3.Enter += new System.EventHandler(this.richTextBox3_Enter);
            this.richTextBox3.DoubleClick += new System.EventHandler(this.richTextBox3_DoubleClick);
            this.richTextBox3.Click += new System.EventHandler(this.richTextBox3_Click);
            this.richTextBox3.SelectionChanged += new System.EventHandler(this.richTextBox3_SelectionChanged);
            // 
            // button20
            // 
            this.button20.Dock = System.Windows.Forms.DockStyle.Left;
            this.button20.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button20.Size = new System.Drawing.Size(32, 24);
            this.button20.Text = "1.0";
            this.button20.UseVisualStyleBackColor = false;
            this.button20.Name = "button20";
            this.button20.Click += new System.EventHandler(this.button20_Click);
            // 
            // button38
            // 
            this.button38.Dock = System.Windows.Forms.DockStyle.Left;
            this.button38.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button38.Size = new System.Drawing.Size(18, 24);
            this.button38.Text = "f";
            this.button38.UseVisualStyleBackColor = false;
            this.button38.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(140)))), ((int)(((byte)(180)))));
            this.button38.Name = "button38";
            // 
            // trackBar1
            // 
            this.trackBar1.AutoSize = false;
            this.trackBar1.Dock = System.Windows.Forms.DockStyle.Right;
            this.trackBar1.Size = new System.Drawing.Size(100, 28);
            this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBar1.Visible = false;
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.Enter += new System.EventHandler(this.trackBar1_Enter);
            this.trackBar1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.trackBar1_KeyDown);
            this.trackBar1.Scroll += new System.EventHandler(this.trackBar1_Scroll);
            // 
            // chkIsTrace
            // 
            this.chkIsTrace.Dock = System.Windows.Forms.DockStyle.Right;
            this.chkIsTrace.Size = new System.Drawing.Size(52, 24);
            this.chkIsTrace.Text = "Trace";
            this.chkIsTrace.Name = "chkIsTrace";
            this.chkIsTrace.CheckedChanged += new System.EventHandler(this.chkIsTrace_CheckedChanged);
            // 
            // checkBox4
            // 
            this.checkBox4.Dock = System.Windows.Forms.DockStyle.Right;
            this.checkBox4.Size = new System.Drawing.Size(62, 24);
            this.checkBox4.Text = "Context";
            this.checkBox4.Name = "checkBox4";
            this.checkBox4.Click += new System.EventHandler(this.checkBox4_Click);
            // 
            // button1
            // 
            this.button1.Dock = System.Windows.Forms.DockStyle.Right;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Size = new System.Drawing.Size(40, 24);
            this.button1.Text = "Save";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Name = "button1";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button30
            // 
            this.button30.Dock = System.Windows.Forms.DockStyle.Right;
            this.button30.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button30.Size = new System.Drawing.Size(38, 24);
            this.button30.Text = "Less";
            this.button30.UseVisualStyleBackColor = false;
            this.button30.Visible = false;
            this.button30.Name = "button30";
            this.button30.Click += new System.EventHandler(this.button30_Click);
            // 
            // button29
            // 
            this.button29.Dock = System.Windows.Forms.DockStyle.Right;
            this.button29.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button29.Size = new System.Drawing.Size(38, 24);
            this.button29.Text = "More";
            this.button29.UseVisualStyleBackColor = false;
            this.button29.Name = "button29";
            this.button29.Click += new System.EventHandler(this.button29_Click);
            // 
            // button2
            // 
            this.button2.Dock = System.Windows.Forms.DockStyle.Right;
            this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button2.Size = new System.Drawing.Size(36, 24);
            this.button2.Text = "Run";
            this.button2.UseVisualStyleBackColor = false;
            this.button2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(140)))), ((int)(((byte)(160)))), ((int)(((byte)(190)))));
            this.button2.Name = "button2";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // splitContainer12
            // 
            this.splitContainer12.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer12.Name = "splitContainer12";
            this.splitContainer12.Panel1.Controls.Add(this.panel6);
            this.splitContainer12.Panel2.Controls.Add(this.panel3);
            this.splitContainer12.Size = new System.Drawing.Size(436, 208);
            this.splitContainer12.SplitterDistance = 150;
            this.splitContainer12.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer12_SplitterMoved);
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.listView5);
            this.panel6.Controls.Add(this.toolStrip6);
            this.panel6.Controls.Add(this.toolStrip11);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel6.Size = new System.Drawing.Size(150, 208);
            this.panel6.Name = "panel6";
            // 
            // listView5
            // 
            this.listView5.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView5.FullRowSelect = true;
            this.listView5.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView5.HideSelection = false;
            this.listView5.MultiSelect = false;
            this.listView5.UseCompatibleStateImageBehavior = false;
            this.listView5.View = System.Windows.Forms.View.List;
            this.listView5.Size = new System.Drawing.Size(150, 158);
            this.listView5.Name = "listView5";
            this.listView5.SelectedIndexChanged += new System.EventHandler(this.listView5_SelectedIndexChanged);
            this.listView5.Click += new System.EventHandler(this.listView5_Click);
            // 
            // toolStrip11
            // 
            this.toolStrip11.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton12,
            this.toolStripButton13,
            this.toolStripButton14,
            this.toolStripButton15,
            this.toolStripButton16,
            this.toolStripButton19,
            this.toolStripButton20});
            this.toolStrip11.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStrip11.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip11.Size = new System.Drawing.Size(150, 25);
            this.toolStrip11.Name = "toolStrip11";
            // 
            // toolStripButton12
            // 
            this.toolStripButton12.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton12.Text = "/";
            this.toolStripButton12.ToolTipText = "/";
            this.toolStripButton12.Name = "toolStripButton12";
            this.toolStripButton12.Click += new System.EventHandler(this.intellisenseButton_Click);
            // 
            // toolStripButton13
            // 
            this.toolStripButton13.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton13.Text = "//";
            this.toolStripButton13.ToolTipText = "//";
            this.toolStripButton13.Name = "toolStripButton13";
            this.toolStripButton13.Click += new System.EventHandler(this.intellisenseButton_Click);
            // 
            // toolStripButton14
            // 
            this.toolStripButton14.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton14.Text = "@";
            this.toolStripButton14.ToolTipText = "@";
            this.toolStripButton14.Name = "toolStripButton14";
            this.toolStripButton14.Click += new System.EventHandler(this.intellisenseButton_Click);
            // 
            // toolStripButton15
            // 
            this.toolStripButton15.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton15.Text = "*";
            this.toolStripButton15.ToolTipText = "*";
            this.toolStripButton15.Name = "toolStripButton15";
            this.toolStripButton15.Click += new System.EventHandler(this.intellisenseButton_Click);
            // 
            // toolStripButton16
            // 
            this.toolStripButton16.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton16.Text = "[";
            this.toolStripButton16.ToolTipText = "[";
            this.toolStripButton16.Name = "toolStripButton16";
            this.toolStripButton16.Click += new System.EventHandler(this.intellisenseButton_Click);
            // 
            // toolStripButton19
            // 
            this.toolStripButton19.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton19.Text = "]";
            this.toolStripButton19.ToolTipText = "]";
            this.toolStripButton19.Name = "toolStripButton19";
            this.toolStripButton19.Click += new System.EventHandler(this.intellisenseButton_Click);
            // 
            // toolStripButton20
            // 
            this.toolStripButton20.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton20.Text = "..";
            this.toolStripButton20.ToolTipText = "..";
            this.toolStripButton20.Name = "toolStripButton20";
            this.toolStripButton20.Click += new System.EventHandler(this.intellisenseButton_Click);
            // 
            // toolStrip6
            // 
            this.toolStrip6.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton36,
            this.toolStripButton8,
            this.toolStripButton10,
            this.toolStripLabel22,
            this.toolStripButton9});
            this.toolStrip6.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip6.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(113)))), ((int)(((byte)(167)))));
            this.toolStrip6.Size = new System.Drawing.Size(150, 25);
            this.toolStrip6.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStrip6.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStrip6.Name = "toolStrip6";
            // 
            // toolStripButton36
            // 
            this.toolStripButton36.Text = "Nodes";
            this.toolStripButton36.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(113)))), ((int)(((byte)(167)))));
            this.toolStripButton36.ForeColor = System.Drawing.Color.White;
            this.toolStripButton36.Name = "toolStripButton36";
            this.toolStripButton36.Click += new System.EventHandler(this.toolStripButton36_Click);
            this.toolStripButton36.MouseEnter += new System.EventHandler(this.toolStripButton36_MouseEnter);
            this.toolStripButton36.MouseLeave += new System.EventHandler(this.toolStripButton36_MouseLeave);
            // 
            // toolStripButton8
            // 
            this.toolStripButton8.Text = "Fn";
            this.toolStripButton8.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(113)))), ((int)(((byte)(167)))));
            this.toolStripButton8.ForeColor = System.Drawing.Color.White;
            this.toolStripButton8.Name = "toolStripButton8";
            this.toolStripButton8.Click += new System.EventHandler(this.toolStripButton8_Click);
            this.toolStripButton8.MouseEnter += new System.EventHandler(this.toolStripButton8_MouseEnter);
            this.toolStripButton8.MouseLeave += new System.EventHandler(this.toolStripButton8_MouseLeave);
            // 
            // toolStripButton10
            // 
            this.toolStripButton10.Text = "Op";
            this.toolStripButton10.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(113)))), ((int)(((byte)(167)))));
            this.toolStripButton10.ForeColor = System.Drawing.Color.White;
            this.toolStripButton10.Name = "toolStripButton10";
            this.toolStripButton10.Click += new System.EventHandler(this.toolStripButton10_Click);
            this.toolStripButton10.MouseEnter += new System.EventHandler(this.toolStripButton10_MouseEnter);
            this.toolStripButton10.MouseLeave += new System.EventHandler(this.toolStripButton10_MouseLeave);
            // 
            // toolStripLabel22
            // 
            this.toolStripLabel22.Text = "Axes";
            this.toolStripLabel22.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(113)))), ((int)(((byte)(167)))));
            this.toolStripLabel22.ForeColor = System.Drawing.Color.White;
            this.toolStripLabel22.Name = "toolStripLabel22";
            this.toolStripLabel22.Click += new System.EventHandler(this.toolStripButton27_Click);
            this.toolStripLabel22.MouseEnter += new System.EventHandler(this.toolStripButton27_MouseEnter);
            this.toolStripLabel22.MouseLeave += new System.EventHandler(this.toolStripButton27_MouseLeave);
            // 
            // toolStripButton9
            // 
            this.toolStripButton9.Text = "Types";
            this.toolStripButton9.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(113)))), ((int)(((byte)(167)))));
            this.toolStripButton9.ForeColor = System.Drawing.Color.White;
            this.toolStripButton9.Name = "toolStripButton9";
            this.toolStripButton9.Click += new System.EventHandler(this.toolStripButton9_Click);
            this.toolStripButton9.MouseEnter += new System.EventHandler(this.toolStripButton9_MouseEnter);
            this.toolStripButton9.MouseLeave += new System.EventHandler(this.toolStripButton9_MouseLeave);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.dataGridView3);
            this.panel3.Controls.Add(this.tableLayoutPanel2);
            this.panel3.Controls.Add(this.toolStrip4);
            this.panel3.Controls.Add(this.panel13);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Size = new System.Drawing.Size(282, 208);
            this.panel3.Name = "panel3";
            // 
            // dataGridView3
            // 
            this.dataGridView3.AllowUserToAddRows = false;
            this.dataGridView3.AllowUserToDeleteRows = false;
            this.dataGridView3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView3.BackgroundColor = System.Drawing.Color.White;
            this.dataGridView3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGridView3.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView3.RowHeadersVisible = false;
            this.dataGridView3.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView3.Size = new System.Drawing.Size(200, 150);
            this.dataGridView3.Name = "dataGridView3";
            this.dataGridView3.SelectionChanged += new System.EventHandler(this.dataGridView3_SelectionChanged);
            this.dataGridView3.DoubleClick += new System.EventHandler(this.dataGridView3_DoubleClick);
            this.dataGridView3.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView3_CellDoubleClick);
            this.dataGridView3.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView3_CellValueChanged);
            this.dataGridView3.DataSourceChanged += new System.EventHandler(this.dataGridView3_DataSourceChanged);
            this.dataGridView3.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dataGridView3_DataBindingComplete);
            this.dataGridView3.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGridView3_DataError);
            this.dataGridView3.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dataGridView3_KeyUp);
            this.dataGridView3.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.dataGridView3_UserDeletingRow);
            this.dataGridView3.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dataGridView3_CellFormatting);
            // 
            // panel13
            // 
            this.panel13.Controls.Add(this.button31);
            this.panel13.Controls.Add(this.button26);
            this.panel13.Controls.Add(this.button23);
            this.panel13.Controls.Add(this.button25);
            this.panel13.Controls.Add(this.button21);
            this.panel13.Controls.Add(this.panel15);
            this.panel13.Controls.Add(this.button22);
            this.panel13.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.panel13.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel13.Size = new System.Drawing.Size(282, 24);
            this.panel13.Name = "panel13";
            // 
            // button22
            // 
            this.button22.Dock = System.Windows.Forms.DockStyle.Left;
            this.button22.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button22.Size = new System.Drawing.Size(110, 24);
            this.button22.Text = "global";
            this.button22.UseVisualStyleBackColor = false;
            this.button22.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(105)))), ((int)(((byte)(125)))), ((int)(((byte)(165)))));
            this.button22.ForeColor = System.Drawing.Color.White;
            this.button22.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button22.Name = "button22";
            this.button22.Click += new System.EventHandler(this.button22_Click);
            this.button22.MouseLeave += new System.EventHandler(this.button22_MouseLeave);
            // 
            // panel15
            // 
            this.panel15.Controls.Add(this.textBox1);
            this.panel15.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel15.Size = new System.Drawing.Size(110, 24);
            this.panel15.Visible = false;
            this.panel15.Name = "panel15";
            // 
            // textBox1
            // 
            this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox1.Size = new System.Drawing.Size(110, 20);
            this.textBox1.Name = "textBox1";
            this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyDown);
            // 
            // button21
            // 
            this.button21.Dock = System.Windows.Forms.DockStyle.Left;
            this.button21.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button21.Size = new System.Drawing.Size(36, 24);
            this.button21.Text = "New";
            this.button21.UseVisualStyleBackColor = false;
            this.button21.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(130)))), ((int)(((byte)(140)))));
            this.button21.ForeColor = System.Drawing.Color.White;
            this.button21.Name = "button21";
            this.button21.Click += new System.EventHandler(this.button21_Click);
            // 
            // button25
            // 
            this.button25.Dock = System.Windows.Forms.DockStyle.Left;
            this.button25.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button25.Size = new System.Drawing.Size(32, 24);
            this.button25.Text = "Bin";
            this.button25.UseVisualStyleBackColor = false;
            this.button25.ForeColor = System.Drawing.Color.White;
            this.button25.Name = "button25";
            this.button25.Click += new System.EventHandler(this.button25_Click);
            // 
            // button23
            // 
            this.button23.Dock = System.Windows.Forms.DockStyle.Left;
            this.button23.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button23.Size = new System.Drawing.Size(38, 24);
            this.button23.Text = "Back";
            this.button23.UseVisualStyleBackColor = false;
            this.button23.Visible = false;
            this.button23.ForeColor = System.Drawing.Color.White;
            this.button23.Name = "button23";
            this.button23.Click += new System.EventHandler(this.button23_Click);
            // 
            // button26
            // 
            this.button26.Dock = System.Windows.Forms.DockStyle.Left;
            this.button26.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button26.Size = new System.Drawing.Size(54, 24);
            this.button26.Text = "Restore";
            this.button26.UseVisualStyleBackColor = false;
            this.button26.Visible = false;
            this.button26.ForeColor = System.Drawing.Color.White;
            this.button26.Name = "button26";
            this.button26.Click += new System.EventHandler(this.button26_Click);
            // 
            // button31
            // 
            this.button31.Dock = System.Windows.Forms.DockStyle.Left;
            this.button31.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button31.Size = new System.Drawing.Size(40, 24);
            this.button31.Text = "Clear";
            this.button31.UseVisualStyleBackColor = false;
            this.button31.Visible = false;
            this.button31.ForeColor = System.Drawing.Color.White;
            this.button31.Name = "button31";
            this.button31.Click += new System.EventHandler(this.button31_Click);
            // 
            // toolStrip4
            // 
            this.toolStrip4.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripComboBox1,
            this.toolStripButton11,
            this.toolStripButton33,
            this.toolStripButton32,
            this.toolStripButton40,
            this.toolStripLabel16,
            this.toolStripButton26,
            this.toolStripButton28,
            this.toolStripLabel32});
            this.toolStrip4.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip4.Size = new System.Drawing.Size(282, 25);
            this.toolStrip4.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStrip4.Name = "toolStrip4";
            // 
            // toolStripComboBox1
            // 
            this.toolStripComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBox1.Size = new System.Drawing.Size(90, 25);
            this.toolStripComboBox1.Visible = false;
            this.toolStripComboBox1.Name = "toolStripComboBox1";
            this.toolStripComboBox1.DropDownClosed += new System.EventHandler(this.toolStripComboBox1_DropDownClosed);
            // 
            // toolStripButton11
            // 
            this.toolStripButton11.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton11.Text = "To Bin";
            this.toolStripButton11.Name = "toolStripButton11";
            this.toolStripButton11.Click += new System.EventHandler(this.toolStripButton11_Click);
            // 
            // toolStripButton33
            // 
            this.toolStripButton33.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton33.Text = "From Bin";
            this.toolStripButton33.Name = "toolStripButton33";
            this.toolStripButton33.Click += new System.EventHandler(this.toolStripButton33_Click);
            // 
            // toolStripButton32
            // 
            this.toolStripButton32.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton32.Text = "Empty Bin";
            this.toolStripButton32.Name = "toolStripButton32";
            this.toolStripButton32.Click += new System.EventHandler(this.toolStripButton32_Click);
            // 
            // toolStripButton40
            // 
            this.toolStripButton40.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton40.Text = "Filter";
            this.toolStripButton40.CheckOnClick = true;
            this.toolStripButton40.Name = "toolStripButton40";
            this.toolStripButton40.CheckedChanged += new System.EventHandler(this.toolStripButton40_CheckedChanged);
            this.toolStripButton40.Click += new System.EventHandler(this.toolStripButton40_Click);
            // 
            // toolStripLabel16
            // 
            this.toolStripLabel16.Text = "Unfilter";
            this.toolStripLabel16.Name = "toolStripLabel16";
            this.toolStripLabel16.Click += new System.EventHandler(this.toolStripLabel16_Click);
            // 
            // toolStripButton26
            // 
            this.toolStripButton26.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton26.Text = "";
            this.toolStripButton26.Visible = false;
            this.toolStripButton26.Name = "toolStripButton26";
            this.toolStripButton26.Click += new System.EventHandler(this.toolStripButton26_Click);
            // 
            // toolStripButton28
            // 
            this.toolStripButton28.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton28.Text = "";
            this.toolStripButton28.Visible = false;
            this.toolStripButton28.Name = "toolStripButton28";
            this.toolStripButton28.Click += new System.EventHandler(this.toolStripButton28_Click);
            // 
            // toolStripLabel32
            // 
            this.toolStripLabel32.Text = "";
            this.toolStripLabel32.Visible = false;
            this.toolStripLabel32.Name = "toolStripLabel32";
            this.toolStripLabel32.Click += new System.EventHandler(this.toolStripLabel32_Click);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 0F));
            this.tableLayoutPanel2.Controls.Add(this.button32, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel21, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel22, 2, 0);
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnCount = 3;
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.Size = new System.Drawing.Size(282, 26);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // panel21
            // 
            this.panel21.Controls.Add(this.label13);
            this.panel21.Controls.Add(this.button58);
            this.panel21.Controls.Add(this.button57);
            this.panel21.Controls.Add(this.button27);
            this.panel21.Controls.Add(this.button28);
            this.panel21.Controls.Add(this.button24);
            this.panel21.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel21.Margin = new System.Windows.Forms.Padding(0);
            this.panel21.Size = new System.Drawing.Size(200, 26);
            this.panel21.Name = "panel21";
            // 
            // panel22
            // 
            this.panel22.Controls.Add(this.lblValue2IsOutput);
            this.panel22.Controls.Add(this.label4);
            this.panel22.Controls.Add(this.label3);
            this.panel22.Controls.Add(this.checkBox6);
            this.panel22.Controls.Add(this.chkContext);
            this.panel22.Controls.Add(this.chkExpression);
            this.panel22.Controls.Add(this.chkGroup);
            this.panel22.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel22.Margin = new System.Windows.Forms.Padding(0);
            this.panel22.Size = new System.Drawing.Size(22, 26);
            this.panel22.Name = "panel22";
            // 
            // button32
            // 
            this.button32.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button32.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button32.Size = new System.Drawing.Size(60, 24);
            this.button32.Text = "Eval";
            this.button32.UseVisualStyleBackColor = false;
            this.button32.Margin = new System.Windows.Forms.Padding(0);
            this.button32.Name = "button32";
            this.button32.Click += new System.EventHandler(this.button32_Click);
            // 
            // button24
            // 
            this.button24.Dock = System.Windows.Forms.DockStyle.Left;
            this.button24.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button24.Size = new System.Drawing.Size(44, 24);
            this.button24.Text = "Refresh";
            this.button24.UseVisualStyleBackColor = false;
            this.button24.Visible = false;
            this.button24.Name = "button24";
            this.button24.Click += new System.EventHandler(this.button24_Click);
            // 
            // button28
            // 
            this.button28.Dock = System.Windows.Forms.DockStyle.Left;
            this.button28.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button28.Size = new System.Drawing.Size(54, 24);
            this.button28.Text = "Globals";
            this.button28.UseVisualStyleBackColor = false;
            this.button28.Name = "button28";
            this.button28.Click += new System.EventHandler(this.button28_Click);
            // 
            // button27
            // 
            this.button27.Dock = System.Windows.Forms.DockStyle.Left;
            this.button27.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button27.Size = new System.Drawing.Size(54, 24);
            this.button27.Text = "All";
            this.button27.UseVisualStyleBackColor = false;
            this.button27.Visible = false;
            this.button27.Name = "button27";
            this.button27.Click += new System.EventHandler(this.button27_Click);
            // 
            // button57
            // 
            this.button57.Dock = System.Windows.Forms.DockStyle.Left;
            this.button57.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button57.Size = new System.Drawing.Size(40, 24);
            this.button57.Text = "Open";
            this.button57.UseVisualStyleBackColor = false;
            this.button57.Visible = false;
            this.button57.Name = "button57";
            this.button57.Click += new System.EventHandler(this.button57_Click);
            // 
            // button58
            // 
            this.button58.Dock = System.Windows.Forms.DockStyle.Left;
            this.button58.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button58.Size = new System.Drawing.Size(52, 24);
            this.button58.Text = "Save As";
            this.button58.UseVisualStyleBackColor = false;
            this.button58.Visible = false;
            this.button58.Name = "button58";
            this.button58.Paint += new System.Windows.Forms.PaintEventHandler(this.button58_Paint);
            this.button58.Click += new System.EventHandler(this.button58_Click);
            // 
            // label13
            // 
            this.label13.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label13.AutoSize = false;
            this.label13.Size = new System.Drawing.Size(60, 22);
            this.label13.Text = "File:";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label13.Name = "label13";
            // 
            // chkGroup
            // 
            this.chkGroup.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkGroup.Size = new System.Drawing.Size(56, 24);
            this.chkGroup.Text = "Group";
            this.chkGroup.Name = "chkGroup";
            this.chkGroup.CheckedChanged += new System.EventHandler(this.chkGroup_CheckedChanged);
            // 
            // chkExpression
            // 
            this.chkExpression.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkExpression.Size = new System.Drawing.Size(78, 24);
            this.chkExpression.Text = "Expression";
            this.chkExpression.Checked = true;
            this.chkExpression.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkExpression.Name = "chkExpression";
            this.chkExpression.CheckedChanged += new System.EventHandler(this.chkExpression_CheckedChanged);
            // 
            // chkContext
            // 
            this.chkContext.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkContext.Size = new System.Drawing.Size(62, 24);
            this.chkContext.Text = "Context";
            this.chkContext.Name = "chkContext";
            this.chkContext.CheckedChanged += new System.EventHandler(this.chkContext_CheckedChanged);
            // 
            // checkBox6
            // 
            this.checkBox6.Dock = System.Windows.Forms.DockStyle.Left;
            this.checkBox6.Size = new System.Drawing.Size(62, 24);
            this.checkBox6.Text = "Value 2";
            this.checkBox6.Visible = false;
            this.checkBox6.Name = "checkBox6";
            this.checkBox6.CheckedChanged += new System.EventHandler(this.checkBox6_CheckedChanged);
            // 
            // label3
            // 
            this.label3.Dock = System.Windows.Forms.DockStyle.Left;
            this.label3.AutoSize = false;
            this.label3.Size = new System.Drawing.Size(36, 22);
            this.label3.Text = "Value";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label3.Visible = false;
            this.label3.Name = "label3";
            // 
            // label4
            // 
            this.label4.Dock = System.Windows.Forms.DockStyle.Left;
            this.label4.AutoSize = false;
            this.label4.Size = new System.Drawing.Size(14, 22);
            this.label4.Text = "2";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label4.Visible = false;
            this.label4.Name = "label4";
            // 
            // lblValue2IsOutput
            // 
            this.lblValue2IsOutput.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblValue2IsOutput.AutoSize = false;
            this.lblValue2IsOutput.Size = new System.Drawing.Size(30, 22);
            this.lblValue2IsOutput.Text = "Out";
            this.lblValue2IsOutput.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblValue2IsOutput.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(140)))), ((int)(((byte)(180)))));
            this.lblValue2IsOutput.Name = "lblValue2IsOutput";
            this.lblValue2IsOutput.MouseEnter += new System.EventHandler(this.lblValue2IsOutput_MouseEnter);
            this.lblValue2IsOutput.MouseLeave += new System.EventHandler(this.lblValue2IsOutput_MouseLeave);
            this.lblValue2IsOutput.Click += new System.EventHandler(this.lblValue2IsOutput_Click);
            // 
            // splitContainer4
            // 
            this.splitContainer4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer4.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer4.Name = "splitContainer4";
            this.splitContainer4.Panel1.Controls.Add(this.panel36);
            this.splitContainer4.Panel2.Controls.Add(this.splitContainer5);
            this.splitContainer4.Size = new System.Drawing.Size(436, 471);
            this.splitContainer4.SplitterDistance = 150;
            this.splitContainer4.Resize += new System.EventHandler(this.splitContainer4_Resize);
            // 
            // panel36
            // 
            this.panel36.Controls.Add(this.panel37);
            this.panel36.Controls.Add(this.panel44);
            this.panel36.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel36.Size = new System.Drawing.Size(436, 150);
            this.panel36.Name = "panel36";
            // 
            // panel37
            // 
            this.panel37.Controls.Add(this.dataGridView4);
            this.panel37.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panel37.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel37.Size = new System.Drawing.Size(436, 110);
            this.panel37.Name = "panel37";
            // 
            // dataGridView4
            // 
            this.dataGridView4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView4.BackgroundColor = System.Drawing.Color.White;
            this.dataGridView4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGridView4.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView4.RowHeadersVisible = false;
            this.dataGridView4.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView4.Size = new System.Drawing.Size(200, 150);
            this.dataGridView4.AllowUserToAddRows = false;
            this.dataGridView4.AllowUserToDeleteRows = false;
            this.dataGridView4.ReadOnly = true;
            this.dataGridView4.BackgroundColor = System.Drawing.Color.WhiteSmoke;
            this.dataGridView4.Name = "dataGridView4";
            this.dataGridView4.SelectionChanged += new System.EventHandler(this.dataGridView4_SelectionChanged);
            this.dataGridView4.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView4_KeyDown);
            this.dataGridView4.Leave += new System.EventHandler(this.dataGridView4_Leave);
            this.dataGridView4.RowPostPaint += new System.Windows.Forms.DataGridViewRowPostPaintEventHandler(this.dataGridView4_RowPostPaint);
            this.dataGridView4.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGridView4_DataError);
            this.dataGridView4.DoubleClick += new System.EventHandler(this.dataGridView4_DoubleClick);
            // 
            // panel44
            // 
            this.panel44.Controls.Add(this.panel45);
            this.panel44.Controls.Add(this.button65);
            this.panel44.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel44.Size = new System.Drawing.Size(436, 40);
            this.panel44.Name = "panel44";
            // 
            // panel45
            // 
            this.panel45.Controls.Add(this.label41);
            this.panel45.Controls.Add(this.label40);
            this.panel45.Controls.Add(this.label38);
            this.panel45.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel45.Size = new System.Drawing.Size(412, 40);
            this.panel45.Name = "panel45";
            this.panel45.Paint += new System.Windows.Forms.PaintEventHandler(this.panel45_Paint);
            // 
            // label38
            // 
            this.label38.Dock = System.Windows.Forms.DockStyle.Left;
            this.label38.AutoSize = false;
            this.label38.Size = new System.Drawing.Size(40, 22);
            this.label38.Text = "Web";
            this.label38.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label38.Cursor = System.Windows.Forms.Cursors.Hand;
            this.label38.Name = "label38";
            this.label38.Click += new System.EventHandler(this.label38_Click);
            // 
            // label40
            // 
            this.label40.Dock = System.Windows.Forms.DockStyle.Left;
            this.label40.AutoSize = false;
            this.label40.Size = new System.Drawing.Size(44, 22);
            this.label40.Text = "Home";
            this.label40.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label40.Name = "label40";
            this.label40.Click += new System.EventHandler(this.label40_Click);
            this.label40.MouseEnter += new System.EventHandler(this.label40_MouseEnter);
            this.label40.MouseLeave += new System.EventHandler(this.label40_MouseLeave);
            // 
            // label41
            // 
            this.label41.Dock = System.Windows.Forms.DockStyle.Left;
            this.label41.AutoSize = false;
            this.label41.Size = new System.Drawing.Size(40, 22);
            this.label41.Text = "Help";
            this.label41.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label41.Cursor = System.Windows.Forms.Cursors.Hand;
            this.label41.Name = "label41";
            this.label41.Click += new System.EventHandler(this.label41_Click);
            // 
            // button65
            // 
            this.button65.Dock = System.Windows.Forms.DockStyle.Right;
            this.button65.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button65.Size = new System.Drawing.Size(24, 24);
            this.button65.Text = "X";
            this.button65.UseVisualStyleBackColor = false;
            this.button65.Name = "button65";
            this.button65.Click += new System.EventHandler(this.button65_Click);
            // 
            // splitContainer5
            // 
            this.splitContainer5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer5.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer5.Panel1Collapsed = true;
            this.splitContainer5.Name = "splitContainer5";
            this.splitContainer5.Panel1.Controls.Add(this.splitContainer6);
            this.splitContainer5.Panel2.Controls.Add(this.panel38);
            this.splitContainer5.Size = new System.Drawing.Size(436, 317);
            this.splitContainer5.SplitterDistance = 150;
            // 
            // splitContainer6
            // 
            this.splitContainer6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer6.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer6.Name = "splitContainer6";
            this.splitContainer6.Panel1.Controls.Add(this.listView1);
            this.splitContainer6.Panel1.Controls.Add(this.label34);
            this.splitContainer6.Panel2.Controls.Add(this.label36);
            this.splitContainer6.Panel2.Controls.Add(this.label2);
            this.splitContainer6.Panel2.Controls.Add(this.label1);
            this.splitContainer6.Panel2.Controls.Add(this.label35);
            this.splitContainer6.Size = new System.Drawing.Size(436, 150);
            this.splitContainer6.SplitterDistance = 90;
            // 
            // listView1
            // 
            this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            this.listView1.HideSelection = false;
            this.listView1.MultiSelect = false;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.List;
            this.listView1.Size = new System.Drawing.Size(436, 68);
            this.listView1.Name = "listView1";
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            this.listView1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listView1_MouseDoubleClick);
            // 
            // label34
            // 
            this.label34.Dock = System.Windows.Forms.DockStyle.Top;
            this.label34.AutoSize = false;
            this.label34.Size = new System.Drawing.Size(436, 22);
            this.label34.Text = "Possible Elements";
            this.label34.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label34.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(105)))), ((int)(((byte)(125)))));
            this.label34.ForeColor = System.Drawing.Color.White;
            this.label34.Name = "label34";
            this.label34.Click += new System.EventHandler(this.label34_Click);
            this.label34.MouseEnter += new System.EventHandler(this.label34_MouseEnter);
            this.label34.MouseLeave += new System.EventHandler(this.label34_MouseLeave);
            // 
            // label36
            // 
            this.label36.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label36.AutoSize = false;
            this.label36.Size = new System.Drawing.Size(436, 22);
            this.label36.Text = "";
            this.label36.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label36.BackColor = System.Drawing.Color.White;
            this.label36.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.label36.Name = "label36";
            // 
            // label35
            // 
            this.label35.Dock = System.Windows.Forms.DockStyle.Top;
            this.label35.AutoSize = false;
            this.label35.Size = new System.Drawing.Size(436, 22);
            this.label35.Text = "     XSD Type";
            this.label35.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label35.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(140)))), ((int)(((byte)(180)))));
            this.label35.ForeColor = System.Drawing.Color.White;
            this.label35.Name = "label35";
            this.label35.MouseEnter += new System.EventHandler(this.label35_MouseEnter);
            this.label35.MouseLeave += new System.EventHandler(this.label35_MouseLeave);
            this.label35.Click += new System.EventHandler(this.label35_Click);
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.AutoSize = false;
            this.label1.Size = new System.Drawing.Size(436, 22);
            this.label1.Text = "Element";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label1.Name = "label1";
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.AutoSize = false;
            this.label2.Size = new System.Drawing.Size(436, 22);
            this.label2.Text = "Schema Annotation";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label2.Name = "label2";
            // 
            // panel38
            // 
            this.panel38.Controls.Add(this.panel2);
            this.panel38.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel38.Size = new System.Drawing.Size(436, 317);
            this.panel38.Name = "panel38";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.panel12);
            this.panel2.Controls.Add(this.panel18);
            this.panel2.Controls.Add(this.panel17);
            this.panel2.Controls.Add(this.toolStrip3);
            this.panel2.Controls.Add(this.panel29);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Size = new System.Drawing.Size(436, 317);
            this.panel2.Name = "panel2";
            // 
            // dataGridView2
            // 
            this.dataGridView2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView2.BackgroundColor = System.Drawing.Color.White;
            this.dataGridView2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGridView2.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView2.RowHeadersVisible = false;
            this.dataGridView2.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView2.Size = new System.Drawing.Size(200, 150);
            this.dataGridView2.AllowUserToAddRows = false;
            this.dataGridView2.AllowUserToDeleteRows = false;
            this.dataGridView2.ReadOnly = true;
            this.dataGridView2.Name = "dataGridView2";
            this.dataGridView2.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGridView2_DataError);
            this.dataGridView2.Leave += new System.EventHandler(this.dataGridView2_Leave);
            this.dataGridView2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView2_KeyDown);
            this.dataGridView2.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dataGridView2_KeyUp);
            this.dataGridView2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dataGridView2_MouseDown);
            this.dataGridView2.Click += new System.EventHandler(this.dataGridView2_Click);
            this.dataGridView2.SelectionChanged += new System.EventHandler(this.dataGridView2_SelectionChanged);
            // 
            // panel12
            // 
            this.panel12.Controls.Add(this.dataGridView1);
            this.panel12.Controls.Add(this.panel34);
            this.panel12.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel12.Size = new System.Drawing.Size(436, 200);
            this.panel12.Visible = false;
            this.panel12.Name = "panel12";
            // 
            // dataGridView1
            // 
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.BackgroundColor = System.Drawing.Color.White;
            this.dataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new System.Drawing.Size(200, 150);
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGridView1_DataError);
            this.dataGridView1.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellValueChanged);
            this.dataGridView1.Leave += new System.EventHandler(this.dataGridView1_Leave);
            this.dataGridView1.SelectionChanged += new System.EventHandler(this.dataGridView1_SelectionChanged);
            this.dataGridView1.DefaultValuesNeeded += new System.Windows.Forms.DataGridViewRowEventHandler(this.dataGridView1_DefaultValuesNeeded);
            // 
            // panel34
            // 
            this.panel34.Controls.Add(this.toolStrip10);
            this.panel34.Controls.Add(this.button35);
            this.panel34.Controls.Add(this.button34);
            this.panel34.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel34.Size = new System.Drawing.Size(436, 24);
            this.panel34.Name = "panel34";
            // 
            // button34
            // 
            this.button34.Dock = System.Windows.Forms.DockStyle.Left;
            this.button34.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button34.Size = new System.Drawing.Size(46, 24);
            this.button34.Text = "Reset";
            this.button34.UseVisualStyleBackColor = false;
            this.button34.Enabled = false;
            this.button34.Name = "button34";
            this.button34.Click += new System.EventHandler(this.button34_Click);
            // 
            // button35
            // 
            this.button35.Dock = System.Windows.Forms.DockStyle.Left;
            this.button35.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button35.Size = new System.Drawing.Size(86, 24);
            this.button35.Text = "Save Selected";
            this.button35.UseVisualStyleBackColor = false;
            this.button35.Name = "button35";
            this.button35.Click += new System.EventHandler(this.button35_Click);
            // 
            // toolStrip10
            // 
            this.toolStrip10.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel29,
            this.toolStripLabel30});
            this.toolStrip10.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStrip10.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip10.Size = new System.Drawing.Size(300, 24);
            this.toolStrip10.Name = "toolStrip10";
            // 
            // toolStripLabel29
            // 
            this.toolStripLabel29.Text = "Reset Prefixes";
            this.toolStripLabel29.Name = "toolStripLabel29";
            this.toolStripLabel29.Click += new System.EventHandler(this.toolStripLabel29_Click);
            // 
            // toolStripLabel30
            // 
            this.toolStripLabel30.Text = "Save to Variables";
            this.toolStripLabel30.Name = "toolStripLabel30";
            this.toolStripLabel30.Click += new System.EventHandler(this.toolStripLabel30_Click);
            // 
            // panel29
            // 
            this.panel29.Controls.Add(this.label26);
            this.panel29.Controls.Add(this.label25);
            this.panel29.Controls.Add(this.label24);
            this.panel29.Controls.Add(this.label23);
            this.panel29.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel29.Size = new System.Drawing.Size(436, 22);
            this.panel29.Name = "panel29";
            this.panel29.Paint += new System.Windows.Forms.PaintEventHandler(this.panel29_Paint);
            // 
            // label23
            // 
            this.label23.Dock = System.Windows.Forms.DockStyle.Left;
            this.label23.AutoSize = false;
            this.label23.Size = new System.Drawing.Size(80, 22);
            this.label23.Text = "Results";
            this.label23.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label23.BackColor = System.Drawing.Color.LightSteelBlue;
            this.label23.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(63)))), ((int)(((byte)(117)))));
            this.label23.Name = "label23";
            this.label23.MouseEnter += new System.EventHandler(this.tabHoverEnter);
            this.label23.MouseLeave += new System.EventHandler(this.tabHoverLeave);
            // 
            // label24
            // 
            this.label24.Dock = System.Windows.Forms.DockStyle.Left;
            this.label24.AutoSize = false;
            this.label24.Size = new System.Drawing.Size(80, 22);
            this.label24.Text = "Find";
            this.label24.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label24.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(113)))), ((int)(((byte)(167)))));
            this.label24.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(225)))), ((int)(((byte)(255)))));
            this.label24.Name = "label24";
            this.label24.MouseEnter += new System.EventHandler(this.tabHoverEnter);
            this.label24.MouseLeave += new System.EventHandler(this.tabHoverLeave);
            // 
            // label25
            // 
            this.label25.Dock = System.Windows.Forms.DockStyle.Left;
            this.label25.AutoSize = false;
            this.label25.Size = new System.Drawing.Size(90, 22);
            this.label25.Text = "Namespaces";
            this.label25.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label25.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(113)))), ((int)(((byte)(167)))));
            this.label25.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(225)))), ((int)(((byte)(255)))));
            this.label25.Name = "label25";
            this.label25.MouseEnter += new System.EventHandler(this.tabHoverEnter);
            this.label25.MouseLeave += new System.EventHandler(this.tabHoverLeave);
            // 
            // label26
            // 
            this.label26.Dock = System.Windows.Forms.DockStyle.Left;
            this.label26.AutoSize = false;
            this.label26.Size = new System.Drawing.Size(80, 22);
            this.label26.Text = "Help";
            this.label26.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label26.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(113)))), ((int)(((byte)(167)))));
            this.label26.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(225)))), ((int)(((byte)(255)))));
            this.label26.Name = "label26";
            this.label26.MouseEnter += new System.EventHandler(this.tabHoverEnter);
            this.label26.MouseLeave += new System.EventHandler(this.tabHoverLeave);
            // 
            // toolStrip3
            // 
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel2,
            this.toolStripLabel9,
            this.toolStripLabel25,
            this.toolStripLabel5,
            this.toolStripButton43,
            this.toolStripButton23,
            this.toolStripButton24,
            this.toolStripLabel8,
            this.toolStripButton42});
            this.toolStrip3.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip3.Size = new System.Drawing.Size(436, 25);
            this.toolStrip3.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStrip3.Name = "toolStrip3";
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Text = "Results";
            this.toolStripLabel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(113)))), ((int)(((byte)(167)))));
            this.toolStripLabel2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(225)))), ((int)(((byte)(255)))));
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Click += new System.EventHandler(this.toolStripLabel2_Click_1);
            this.toolStripLabel2.MouseEnter += new System.EventHandler(this.resultsHoverEnter);
            this.toolStripLabel2.MouseLeave += new System.EventHandler(this.resultsHoverLeave);
            // 
            // toolStripLabel9
            // 
            this.toolStripLabel9.Text = "Namespaces";
            this.toolStripLabel9.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(113)))), ((int)(((byte)(167)))));
            this.toolStripLabel9.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(225)))), ((int)(((byte)(255)))));
            this.toolStripLabel9.Name = "toolStripLabel9";
            this.toolStripLabel9.MouseEnter += new System.EventHandler(this.resultsHoverEnter);
            this.toolStripLabel9.MouseLeave += new System.EventHandler(this.resultsHoverLeave);
            this.toolStripLabel9.Click += new System.EventHandler(this.toolStripLabel9_Click);
            // 
            // toolStripLabel25
            // 
            this.toolStripLabel25.Text = "Help";
            this.toolStripLabel25.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(113)))), ((int)(((byte)(167)))));
            this.toolStripLabel25.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(225)))), ((int)(((byte)(255)))));
            this.toolStripLabel25.Name = "toolStripLabel25";
            this.toolStripLabel25.MouseEnter += new System.EventHandler(this.resultsHoverEnter);
            this.toolStripLabel25.MouseLeave += new System.EventHandler(this.resultsHoverLeave);
            this.toolStripLabel25.Click += new System.EventHandler(this.toolStripLabel25_Click);
            // 
            // toolStripLabel5
            // 
            this.toolStripLabel5.Text = "Run";
            this.toolStripLabel5.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(113)))), ((int)(((byte)(167)))));
            this.toolStripLabel5.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(225)))), ((int)(((byte)(255)))));
            this.toolStripLabel5.Name = "toolStripLabel5";
            this.toolStripLabel5.MouseEnter += new System.EventHandler(this.resultsHoverEnter);
            this.toolStripLabel5.MouseLeave += new System.EventHandler(this.resultsHoverLeave);
            this.toolStripLabel5.Click += new System.EventHandler(this.toolStripLabel5_Click);
            // 
            // toolStripButton43
            // 
            this.toolStripButton43.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton43.Text = "Find";
            this.toolStripButton43.Name = "toolStripButton43";
            this.toolStripButton43.Click += new System.EventHandler(this.toolStripButton43_Click);
            // 
            // toolStripButton23
            // 
            this.toolStripButton23.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton23.Text = "Case Off";
            this.toolStripButton23.Name = "toolStripButton23";
            this.toolStripButton23.Click += new System.EventHandler(this.toolStripButton23_Click);
            // 
            // toolStripButton24
            // 
            this.toolStripButton24.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton24.Text = "Case On";
            this.toolStripButton24.Visible = false;
            this.toolStripButton24.Name = "toolStripButton24";
            this.toolStripButton24.Click += new System.EventHandler(this.toolStripButton24_Click);
            // 
            // toolStripLabel8
            // 
            this.toolStripLabel8.Text = "";
            this.toolStripLabel8.Name = "toolStripLabel8";
            // 
            // toolStripButton42
            // 
            this.toolStripButton42.Text = "Fn Help";
            this.toolStripButton42.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripButton42.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(140)))), ((int)(((byte)(180)))));
            this.toolStripButton42.Name = "toolStripButton42";
            this.toolStripButton42.Click += new System.EventHandler(this.toolStripButton42_Click);
            this.toolStripButton42.MouseLeave += new System.EventHandler(this.toolStripButton42_MouseLeave);
            this.toolStripButton42.MouseEnter += new System.EventHandler(this.toolStripDark_MouseEnter);
            // 
            // panel17
            // 
            this.panel17.Controls.Add(this.panel19);
            this.panel17.Controls.Add(this.label19);
            this.panel17.Controls.Add(this.label18);
            this.panel17.Controls.Add(this.label30);
            this.panel17.Controls.Add(this.label20);
            this.panel17.Controls.Add(this.ckbShowReplace);
            this.panel17.Controls.Add(this.button53);
            this.panel17.Controls.Add(this.button36);
            this.panel17.Controls.Add(this.ckbCaseSensitiveOn);
            this.panel17.Controls.Add(this.lblTabRegex);
            this.panel17.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(230)))), ((int)(((byte)(248)))));
            this.panel17.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel17.Size = new System.Drawing.Size(436, 26);
            this.panel17.Name = "panel17";
            this.panel17.Paint += new System.Windows.Forms.PaintEventHandler(this.panel17_Paint);
            // 
            // panel19
            // 
            this.panel19.Controls.Add(this.textBox2);
            this.panel19.Controls.Add(this.button39);
            this.panel19.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel19.Size = new System.Drawing.Size(150, 26);
            this.panel19.Visible = false;
            this.panel19.Name = "panel19";
            // 
            // textBox2
            // 
            this.textBox2.BackColor = System.Drawing.Color.LightSteelBlue;
            this.textBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox2.Size = new System.Drawing.Size(130, 20);
            this.textBox2.Name = "textBox2";
            this.textBox2.Multiline = true;
            this.textBox2.AcceptsTab = true;
            this.textBox2.WordWrap = false;
            this.textBox2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.toolStripComboBox2_KeyDown);
            this.textBox2.Enter += new System.EventHandler(this.toolStripComboBox2_Enter);
            // 
            // button39
            // 
            this.button39.Dock = System.Windows.Forms.DockStyle.Right;
            this.button39.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button39.Size = new System.Drawing.Size(20, 24);
            this.button39.Text = "v";
            this.button39.UseVisualStyleBackColor = false;
            this.button39.Name = "button39";
            this.button39.Click += new System.EventHandler(this.button39_Click);
            this.button39.MouseLeave += new System.EventHandler(this.button39_MouseLeave);
            // 
            // lblTabRegex
            // 
            this.lblTabRegex.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblTabRegex.AutoSize = false;
            this.lblTabRegex.Size = new System.Drawing.Size(34, 22);
            this.lblTabRegex.Text = "Find";
            this.lblTabRegex.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblTabRegex.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblTabRegex.Name = "lblTabRegex";
            this.lblTabRegex.Click += new System.EventHandler(this.lblTabRegex_Click);
            // 
            // ckbCaseSensitiveOn
            // 
            this.ckbCaseSensitiveOn.Dock = System.Windows.Forms.DockStyle.Right;
            this.ckbCaseSensitiveOn.Size = new System.Drawing.Size(38, 24);
            this.ckbCaseSensitiveOn.Text = "Aa";
            this.ckbCaseSensitiveOn.Appearance = System.Windows.Forms.Appearance.Button;
            this.ckbCaseSensitiveOn.Visible = false;
            this.ckbCaseSensitiveOn.Name = "ckbCaseSensitiveOn";
            this.ckbCaseSensitiveOn.Click += new System.EventHandler(this.ckbCaseSensitiveOn_Click);
            // 
            // button36
            // 
            this.button36.Dock = System.Windows.Forms.DockStyle.Right;
            this.button36.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button36.Size = new System.Drawing.Size(24, 24);
            this.button36.Text = "\\";
            this.button36.UseVisualStyleBackColor = false;
            this.button36.Visible = false;
            this.button36.Name = "button36";
            this.button36.Click += new System.EventHandler(this.button36_Click);
            // 
            // button53
            // 
            this.button53.Dock = System.Windows.Forms.DockStyle.Right;
            this.button53.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button53.Size = new System.Drawing.Size(30, 24);
            this.button53.Text = "{ }";
            this.button53.UseVisualStyleBackColor = false;
            this.button53.Visible = false;
            this.button53.Name = "button53";
            this.button53.Click += new System.EventHandler(this.button53_Click);
            // 
            // ckbShowReplace
            // 
            this.ckbShowReplace.Dock = System.Windows.Forms.DockStyle.Right;
            this.ckbShowReplace.Size = new System.Drawing.Size(40, 24);
            this.ckbShowReplace.Text = "Rpl";
            this.ckbShowReplace.Appearance = System.Windows.Forms.Appearance.Button;
            this.ckbShowReplace.ImageList = this.imageList2;
            this.ckbShowReplace.Visible = false;
            this.ckbShowReplace.Name = "ckbShowReplace";
            this.ckbShowReplace.Click += new System.EventHandler(this.ckbShowReplace_Click);
            // 
            // label20
            // 
            this.label20.Dock = System.Windows.Forms.DockStyle.Right;
            this.label20.AutoSize = false;
            this.label20.Size = new System.Drawing.Size(40, 22);
            this.label20.Text = "";
            this.label20.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label20.Visible = false;
            this.label20.Name = "label20";
            // 
            // label30
            // 
            this.label30.Dock = System.Windows.Forms.DockStyle.Right;
            this.label30.AutoSize = false;
            this.label30.Size = new System.Drawing.Size(50, 22);
            this.label30.Text = "Matches";
            this.label30.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label30.Visible = false;
            this.label30.Name = "label30";
            // 
            // label18
            // 
            this.label18.Dock = System.Windows.Forms.DockStyle.Right;
            this.label18.AutoSize = false;
            this.label18.Size = new System.Drawing.Size(30, 22);
            this.label18.Text = "0";
            this.label18.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label18.Visible = false;
            this.label18.Name = "label18";
            // 
            // label19
            // 
            this.label19.Dock = System.Windows.Forms.DockStyle.Right;
            this.label19.AutoSize = false;
            this.label19.Size = new System.Drawing.Size(30, 22);
            this.label19.Text = "";
            this.label19.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label19.Visible = false;
            this.label19.Name = "label19";
            // 
            // panel18
            // 
            this.panel18.Controls.Add(this.textBox3);
            this.panel18.Controls.Add(this.button37);
            this.panel18.Controls.Add(this.toolStrip9);
            this.panel18.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel18.Size = new System.Drawing.Size(436, 25);
            this.panel18.Visible = false;
            this.panel18.Name = "panel18";
            this.panel18.Paint += new System.Windows.Forms.PaintEventHandler(this.panel18_Paint);
            // 
            // textBox3
            // 
            this.textBox3.BackColor = System.Drawing.Color.LightSteelBlue;
            this.textBox3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox3.Size = new System.Drawing.Size(220, 20);
            this.textBox3.Name = "textBox3";
            this.textBox3.Multiline = true;
            this.textBox3.AcceptsTab = true;
            this.textBox3.WordWrap = false;
            this.textBox3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.toolStripTextBox1_KeyDown);
            this.textBox3.Enter += new System.EventHandler(this.toolStripTextBox1_Enter);
            // 
            // toolStrip9
            // 
            this.toolStrip9.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton25,
            this.toolStripLabel13});
            this.toolStrip9.Dock = System.Windows.Forms.DockStyle.Right;
            this.toolStrip9.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip9.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.toolStrip9.Size = new System.Drawing.Size(150, 25);
            this.toolStrip9.Name = "toolStrip9";
            // 
            // toolStripButton25
            // 
            this.toolStripButton25.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton25.Text = "Replace";
            this.toolStripButton25.Name = "toolStripButton25";
            this.toolStripButton25.Click += new System.EventHandler(this.toolStripButton25_Click);
            // 
            // toolStripLabel13
            // 
            this.toolStripLabel13.Text = "Replace All";
            this.toolStripLabel13.Name = "toolStripLabel13";
            this.toolStripLabel13.Click += new System.EventHandler(this.toolStripLabel13_Click_1);
            // 
            // button37
            // 
            this.button37.Dock = System.Windows.Forms.DockStyle.Right;
            this.button37.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button37.Size = new System.Drawing.Size(20, 24);
            this.button37.Text = "v";
            this.button37.UseVisualStyleBackColor = false;
            this.button37.Name = "button37";
            this.button37.Click += new System.EventHandler(this.button39_Click);
            this.button37.MouseLeave += new System.EventHandler(this.button39_MouseLeave);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.dataGridView5);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Size = new System.Drawing.Size(436, 200);
            this.panel1.Name = "panel1";
            // 
            // dataGridView5
            // 
            this.dataGridView5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView5.BackgroundColor = System.Drawing.Color.White;
            this.dataGridView5.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGridView5.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView5.RowHeadersVisible = false;
            this.dataGridView5.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView5.Size = new System.Drawing.Size(200, 150);
            this.dataGridView5.AllowUserToAddRows = false;
            this.dataGridView5.AllowUserToDeleteRows = false;
            this.dataGridView5.ReadOnly = true;
            this.dataGridView5.Name = "dataGridView5";
            this.dataGridView5.Leave += new System.EventHandler(this.dataGridView5_Leave);
            this.dataGridView5.Enter += new System.EventHandler(this.dataGridView5_Enter);
            this.dataGridView5.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView5_KeyDown);
            this.dataGridView5.SelectionChanged += new System.EventHandler(this.dataGridView5_SelectionChanged_1);
            this.dataGridView5.Click += new System.EventHandler(this.dataGridView5_Click);
            this.dataGridView5.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView5_CellMouseClick);
            this.dataGridView5.MouseClick += new System.Windows.Forms.MouseEventHandler(this.dataGridView5_MouseClick);
            // 
            // dataGridView8
            // 
            this.dataGridView8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView8.BackgroundColor = System.Drawing.Color.White;
            this.dataGridView8.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGridView8.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView8.RowHeadersVisible = false;
            this.dataGridView8.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView8.Size = new System.Drawing.Size(200, 150);
            this.dataGridView8.AllowUserToAddRows = false;
            this.dataGridView8.AllowUserToDeleteRows = false;
            this.dataGridView8.ReadOnly = true;
            this.dataGridView8.Name = "dataGridView8";
            // 
            // richTextBox2
            // 
            this.richTextBox2.BackColor = System.Drawing.Color.White;
            this.richTextBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.richTextBox2.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.richTextBox2.ReadOnly = true;
            this.richTextBox2.Size = new System.Drawing.Size(536, 44);
            this.richTextBox2.WordWrap = false;
            this.richTextBox2.Name = "richTextBox2";
            // 
            // XmlForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 760);
            this.Controls.Add(this.splitContainer2);
            this.Controls.Add(this.toolStrip1);
            this.KeyPreview = true;
            this.Name = "XmlForm";
            this.Text = "XmlForm";
            this.ResizeBegin += new System.EventHandler(this.XmlForm_ResizeBegin);
            this.ResizeEnd += new System.EventHandler(this.XmlForm_ResizeEnd);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.XmlForm_KeyDown);
            this.Shown += new System.EventHandler(this.XmlForm_Shown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.toolStrip9.ResumeLayout(false);
            this.toolStrip9.PerformLayout();
            this.panel18.ResumeLayout(false);
            this.panel18.PerformLayout();
            this.panel19.ResumeLayout(false);
            this.panel19.PerformLayout();
            this.panel17.ResumeLayout(false);
            this.panel17.PerformLayout();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.panel29.ResumeLayout(false);
            this.panel29.PerformLayout();
            this.toolStrip10.ResumeLayout(false);
            this.toolStrip10.PerformLayout();
            this.panel34.ResumeLayout(false);
            this.panel34.PerformLayout();
            this.panel12.ResumeLayout(false);
            this.panel12.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel38.ResumeLayout(false);
            this.panel38.PerformLayout();
            this.splitContainer6.ResumeLayout(false);
            this.splitContainer6.Panel2.ResumeLayout(false);
            this.splitContainer6.Panel1.ResumeLayout(false);
            this.splitContainer5.ResumeLayout(false);
            this.splitContainer5.Panel2.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
            this.panel45.ResumeLayout(false);
            this.panel45.PerformLayout();
            this.panel44.ResumeLayout(false);
            this.panel44.PerformLayout();
            this.panel37.ResumeLayout(false);
            this.panel37.PerformLayout();
            this.panel36.ResumeLayout(false);
            this.panel36.PerformLayout();
            this.splitContainer4.ResumeLayout(false);
            this.splitContainer4.Panel2.ResumeLayout(false);
            this.splitContainer4.Panel1.ResumeLayout(false);
            this.panel22.ResumeLayout(false);
            this.panel22.PerformLayout();
            this.panel21.ResumeLayout(false);
            this.panel21.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.toolStrip4.ResumeLayout(false);
            this.toolStrip4.PerformLayout();
            this.panel15.ResumeLayout(false);
            this.panel15.PerformLayout();
            this.panel13.ResumeLayout(false);
            this.panel13.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.toolStrip6.ResumeLayout(false);
            this.toolStrip6.PerformLayout();
            this.toolStrip11.ResumeLayout(false);
            this.toolStrip11.PerformLayout();
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            this.splitContainer12.ResumeLayout(false);
            this.splitContainer12.Panel2.ResumeLayout(false);
            this.splitContainer12.Panel1.ResumeLayout(false);
            this.panel31.ResumeLayout(false);
            this.panel31.PerformLayout();
            this.panel30.ResumeLayout(false);
            this.panel30.PerformLayout();
            this.splitContainer11.ResumeLayout(false);
            this.splitContainer11.Panel2.ResumeLayout(false);
            this.splitContainer11.Panel1.ResumeLayout(false);
            this.panel39.ResumeLayout(false);
            this.panel39.PerformLayout();
            this.panel11.ResumeLayout(false);
            this.panel11.PerformLayout();
            this.panel41.ResumeLayout(false);
            this.panel41.PerformLayout();
            this.panel40.ResumeLayout(false);
            this.panel40.PerformLayout();
            this.panel35.ResumeLayout(false);
            this.panel35.PerformLayout();
            this.panel9.ResumeLayout(false);
            this.panel9.PerformLayout();
            this.panel24.ResumeLayout(false);
            this.panel24.PerformLayout();
            this.panel23.ResumeLayout(false);
            this.panel23.PerformLayout();
            this.panel28.ResumeLayout(false);
            this.panel28.PerformLayout();
            this.panel27.ResumeLayout(false);
            this.panel27.PerformLayout();
            this.panel10.ResumeLayout(false);
            this.panel10.PerformLayout();
            this.panel8.ResumeLayout(false);
            this.panel8.PerformLayout();
            this.splitContainer9.ResumeLayout(false);
            this.splitContainer9.Panel2.ResumeLayout(false);
            this.splitContainer9.Panel1.ResumeLayout(false);
            this.splitContainer7.ResumeLayout(false);
            this.splitContainer7.Panel2.ResumeLayout(false);
            this.splitContainer7.Panel1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel33.ResumeLayout(false);
            this.panel33.PerformLayout();
            this.splitContainer10.ResumeLayout(false);
            this.splitContainer10.Panel2.ResumeLayout(false);
            this.splitContainer10.Panel1.ResumeLayout(false);
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.panel32.ResumeLayout(false);
            this.panel32.PerformLayout();
            this.panel25.ResumeLayout(false);
            this.panel25.PerformLayout();
            this.panel43.ResumeLayout(false);
            this.panel43.PerformLayout();
            this.panel42.ResumeLayout(false);
            this.panel42.PerformLayout();
            this.toolStrip5.ResumeLayout(false);
            this.toolStrip5.PerformLayout();
            this.toolStrip7.ResumeLayout(false);
            this.toolStrip7.PerformLayout();
            this.splitContainer8.ResumeLayout(false);
            this.splitContainer8.Panel2.ResumeLayout(false);
            this.splitContainer8.Panel1.ResumeLayout(false);
            this.splitContainer3.ResumeLayout(false);
            this.splitContainer3.Panel2.ResumeLayout(false);
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.contextMenuStrip5.ResumeLayout(false);
            this.contextMenuStrip4.ResumeLayout(false);
            this.contextMenuStrip3.ResumeLayout(false);
            this.contextMenuStrip2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView7)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        internal System.Windows.Forms.RichTextBox richTextBox1;
        internal System.Windows.Forms.ToolTip toolTip1;
        internal System.Windows.Forms.Timer timer1;
        internal System.Windows.Forms.Timer timer2;
        internal System.Windows.Forms.ImageList imageList1;
        internal System.Windows.Forms.ImageList imageList2;
        internal System.Windows.Forms.ImageList imageList3;
        internal System.ComponentModel.BackgroundWorker backgroundWorker1;
        internal System.Windows.Forms.ContextMenuStrip contextMenuStrip2;
        internal System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        internal System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
        internal System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        internal System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        internal System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        internal System.Windows.Forms.ContextMenuStrip contextMenuStrip3;
        internal System.Windows.Forms.ContextMenuStrip contextMenuStrip4;
        internal System.Windows.Forms.ContextMenuStrip contextMenuStrip5;
        internal System.Windows.Forms.ToolStrip toolStrip1;
        internal System.Windows.Forms.ToolStripButton toolStripButton3;
        internal System.Windows.Forms.ToolStripButton toolStripButton2;
        internal System.Windows.Forms.ToolStripButton toolStripButton1;
        internal System.Windows.Forms.ToolStripButton toolStripButton4;
        internal System.Windows.Forms.ToolStripButton toolStripButton37;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel19;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel20;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel1;
        internal System.Windows.Forms.SplitContainer splitContainer2;
        internal System.Windows.Forms.SplitContainer splitContainer3;
        internal System.Windows.Forms.SplitContainer splitContainer8;
        internal System.Windows.Forms.TreeView treeView1;
        internal System.Windows.Forms.ToolStrip toolStrip7;
        internal System.Windows.Forms.ToolStripButton toolStripButton5;
        internal System.Windows.Forms.ToolStripButton toolStripButton6;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel4;
        internal System.Windows.Forms.ToolStrip toolStrip5;
        internal System.Windows.Forms.ToolStripButton toolStripButton7;
        internal System.Windows.Forms.ToolStripButton toolStripButton17;
        internal System.Windows.Forms.ToolStripButton toolStripButton18;
        internal System.Windows.Forms.Panel panel42;
        internal System.Windows.Forms.ListView listView2;
        internal System.Windows.Forms.Panel panel43;
        internal System.Windows.Forms.Panel panel25;
        internal System.Windows.Forms.Label label32;
        internal System.Windows.Forms.Label label29;
        internal System.Windows.Forms.Label label44;
        internal System.Windows.Forms.Label label43;
        internal System.Windows.Forms.Button button43;
        internal System.Windows.Forms.Button button41;
        internal System.Windows.Forms.Button button42;
        internal System.Windows.Forms.Button button19;
        internal System.Windows.Forms.ListView listView3;
        internal System.Windows.Forms.ColumnHeader columnHeader1;
        internal System.Windows.Forms.Panel panel32;
        internal System.Windows.Forms.ToolStrip toolStrip2;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel3;
        internal System.Windows.Forms.SplitContainer splitContainer10;
        internal System.Windows.Forms.Panel panel33;
        internal System.Windows.Forms.Panel panel4;
        internal System.Windows.Forms.CheckBox chkRedo;
        internal System.Windows.Forms.CheckBox chkUndo;
        internal System.Windows.Forms.CheckBox chkPaste;
        internal System.Windows.Forms.CheckBox chkCopy;
        internal System.Windows.Forms.CheckBox chkCut;
        internal System.Windows.Forms.CheckBox chkComment;
        internal System.Windows.Forms.CheckBox checkBox2;
        internal System.Windows.Forms.CheckBox checkBox1;
        internal System.Windows.Forms.CheckBox checkBox3;
        internal System.Windows.Forms.SplitContainer splitContainer7;
        internal System.Windows.Forms.SplitContainer splitContainer9;
        internal System.Windows.Forms.Panel panel8;
        internal System.Windows.Forms.Panel panel10;
        internal System.Windows.Forms.Panel panel27;
        internal System.Windows.Forms.Panel panel28;
        internal System.Windows.Forms.Panel panel23;
        internal System.Windows.Forms.Panel panel24;
        internal System.Windows.Forms.FlowLayoutPanel panel9;
        internal System.Windows.Forms.Button button10;
        internal System.Windows.Forms.Button button9;
        internal System.Windows.Forms.Button button56;
        internal System.Windows.Forms.Button button11;
        internal System.Windows.Forms.Button button7;
        internal System.Windows.Forms.Button button6;
        internal System.Windows.Forms.Button button8;
        internal System.Windows.Forms.Button button13;
        internal System.Windows.Forms.Button button12;
        internal System.Windows.Forms.Button button18;
        internal System.Windows.Forms.Button button17;
        internal System.Windows.Forms.Button button5;
        internal System.Windows.Forms.Button button45;
        internal System.Windows.Forms.Button button47;
        internal System.Windows.Forms.Button button44;
        internal System.Windows.Forms.Button button46;
        internal System.Windows.Forms.Button button48;
        internal System.Windows.Forms.Button button50;
        internal System.Windows.Forms.Button button52;
        internal System.Windows.Forms.Button button66;
        internal System.Windows.Forms.Button button64;
        internal System.Windows.Forms.Button button15;
        internal System.Windows.Forms.Button button14;
        internal System.Windows.Forms.Button button33;
        internal System.Windows.Forms.Button button51;
        internal System.Windows.Forms.Button button55;
        internal System.Windows.Forms.Panel panel35;
        internal System.Windows.Forms.Panel panel40;
        internal System.Windows.Forms.Button button49;
        internal System.Windows.Forms.Panel panel41;
        internal System.Windows.Forms.Button xsltButton;
        internal System.Windows.Forms.Button button4;
        internal System.Windows.Forms.Button button54;
        internal System.Windows.Forms.Panel panel11;
        internal System.Windows.Forms.DataGridView dataGridView7;
        internal System.Windows.Forms.Panel panel39;
        internal System.Windows.Forms.Label label5;
        internal System.Windows.Forms.Label label37;
        internal System.Windows.Forms.SplitContainer splitContainer11;
        internal System.Windows.Forms.Panel panel30;
        internal System.Windows.Forms.Button button63;
        internal System.Windows.Forms.Button button62;
        internal System.Windows.Forms.Button button61;
        internal System.Windows.Forms.Button button16;
        internal System.Windows.Forms.Panel panel31;
        internal System.Windows.Forms.RichTextBox richTextBox3;
        internal System.Windows.Forms.Button button20;
        internal System.Windows.Forms.Button button38;
        internal System.Windows.Forms.TrackBar trackBar1;
        internal System.Windows.Forms.CheckBox chkIsTrace;
        internal System.Windows.Forms.CheckBox checkBox4;
        internal System.Windows.Forms.Button button1;
        internal System.Windows.Forms.Button button30;
        internal System.Windows.Forms.Button button29;
        internal System.Windows.Forms.Button button2;
        internal System.Windows.Forms.SplitContainer splitContainer12;
        internal System.Windows.Forms.Panel panel6;
        internal System.Windows.Forms.ListView listView5;
        internal System.Windows.Forms.ToolStrip toolStrip11;
        internal System.Windows.Forms.ToolStripButton toolStripButton12;
        internal System.Windows.Forms.ToolStripButton toolStripButton13;
        internal System.Windows.Forms.ToolStripButton toolStripButton14;
        internal System.Windows.Forms.ToolStripButton toolStripButton15;
        internal System.Windows.Forms.ToolStripButton toolStripButton16;
        internal System.Windows.Forms.ToolStripButton toolStripButton19;
        internal System.Windows.Forms.ToolStripButton toolStripButton20;
        internal System.Windows.Forms.ToolStrip toolStrip6;
        internal System.Windows.Forms.ToolStripLabel toolStripButton36;
        internal System.Windows.Forms.ToolStripLabel toolStripButton8;
        internal System.Windows.Forms.ToolStripLabel toolStripButton10;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel22;
        internal System.Windows.Forms.ToolStripLabel toolStripButton9;
        internal System.Windows.Forms.Panel panel3;
        internal System.Windows.Forms.DataGridView dataGridView3;
        internal System.Windows.Forms.Panel panel13;
        internal System.Windows.Forms.Button button22;
        internal System.Windows.Forms.Panel panel15;
        internal System.Windows.Forms.TextBox textBox1;
        internal System.Windows.Forms.Button button21;
        internal System.Windows.Forms.Button button25;
        internal System.Windows.Forms.Button button23;
        internal System.Windows.Forms.Button button26;
        internal System.Windows.Forms.Button button31;
        internal System.Windows.Forms.ToolStrip toolStrip4;
        internal System.Windows.Forms.ToolStripComboBox toolStripComboBox1;
        internal System.Windows.Forms.ToolStripButton toolStripButton11;
        internal System.Windows.Forms.ToolStripButton toolStripButton33;
        internal System.Windows.Forms.ToolStripButton toolStripButton32;
        internal System.Windows.Forms.ToolStripButton toolStripButton40;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel16;
        internal System.Windows.Forms.ToolStripButton toolStripButton26;
        internal System.Windows.Forms.ToolStripButton toolStripButton28;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel32;
        internal System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        internal System.Windows.Forms.Panel panel21;
        internal System.Windows.Forms.Panel panel22;
        internal System.Windows.Forms.Button button32;
        internal System.Windows.Forms.Button button24;
        internal System.Windows.Forms.Button button28;
        internal System.Windows.Forms.Button button27;
        internal System.Windows.Forms.Button button57;
        internal System.Windows.Forms.Button button58;
        internal System.Windows.Forms.Label label13;
        internal System.Windows.Forms.CheckBox chkGroup;
        internal System.Windows.Forms.CheckBox chkExpression;
        internal System.Windows.Forms.CheckBox chkContext;
        internal System.Windows.Forms.CheckBox checkBox6;
        internal System.Windows.Forms.Label label3;
        internal System.Windows.Forms.Label label4;
        internal System.Windows.Forms.Label lblValue2IsOutput;
        internal System.Windows.Forms.SplitContainer splitContainer4;
        internal System.Windows.Forms.Panel panel36;
        internal System.Windows.Forms.Panel panel37;
        internal System.Windows.Forms.DataGridView dataGridView4;
        internal System.Windows.Forms.Panel panel44;
        internal System.Windows.Forms.Panel panel45;
        internal System.Windows.Forms.Label label38;
        internal System.Windows.Forms.Label label40;
        internal System.Windows.Forms.Label label41;
        internal System.Windows.Forms.Button button65;
        internal System.Windows.Forms.SplitContainer splitContainer5;
        internal System.Windows.Forms.SplitContainer splitContainer6;
        internal System.Windows.Forms.ListView listView1;
        internal System.Windows.Forms.Label label34;
        internal System.Windows.Forms.Label label36;
        internal System.Windows.Forms.Label label35;
        internal System.Windows.Forms.Label label1;
        internal System.Windows.Forms.Label label2;
        internal System.Windows.Forms.Panel panel38;
        internal System.Windows.Forms.Panel panel2;
        internal System.Windows.Forms.DataGridView dataGridView2;
        internal System.Windows.Forms.Panel panel12;
        internal System.Windows.Forms.DataGridView dataGridView1;
        internal System.Windows.Forms.Panel panel34;
        internal System.Windows.Forms.Button button34;
        internal System.Windows.Forms.Button button35;
        internal System.Windows.Forms.ToolStrip toolStrip10;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel29;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel30;
        internal System.Windows.Forms.Panel panel29;
        internal System.Windows.Forms.Label label23;
        internal System.Windows.Forms.Label label24;
        internal System.Windows.Forms.Label label25;
        internal System.Windows.Forms.Label label26;
        internal System.Windows.Forms.ToolStrip toolStrip3;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel2;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel9;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel25;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel5;
        internal System.Windows.Forms.ToolStripButton toolStripButton43;
        internal System.Windows.Forms.ToolStripButton toolStripButton23;
        internal System.Windows.Forms.ToolStripButton toolStripButton24;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel8;
        internal System.Windows.Forms.ToolStripLabel toolStripButton42;
        internal System.Windows.Forms.Panel panel17;
        internal System.Windows.Forms.Panel panel19;
        internal System.Windows.Forms.TextBox textBox2;
        internal System.Windows.Forms.Button button39;
        internal System.Windows.Forms.Label lblTabRegex;
        internal System.Windows.Forms.CheckBox ckbCaseSensitiveOn;
        internal System.Windows.Forms.Button button36;
        internal System.Windows.Forms.Button button53;
        internal System.Windows.Forms.CheckBox ckbShowReplace;
        internal System.Windows.Forms.Label label20;
        internal System.Windows.Forms.Label label30;
        internal System.Windows.Forms.Label label18;
        internal System.Windows.Forms.Label label19;
        internal System.Windows.Forms.Panel panel18;
        internal System.Windows.Forms.TextBox textBox3;
        internal System.Windows.Forms.ToolStrip toolStrip9;
        internal System.Windows.Forms.ToolStripButton toolStripButton25;
        internal System.Windows.Forms.ToolStripLabel toolStripLabel13;
        internal System.Windows.Forms.Button button37;
        internal System.Windows.Forms.Panel panel1;
        internal System.Windows.Forms.DataGridView dataGridView5;
        internal System.Windows.Forms.DataGridView dataGridView8;
        internal System.Windows.Forms.RichTextBox richTextBox2;
    }
}
