/*
 * Event handlers and helpers for the XML editor form: the element-marker panel, the XPath-select
 * view, the variable-group menu and group edit mode, find/replace escaping and history drop-downs,
 * tree expansion, the XML error button and message, the attributes-grid docking, and the XSD
 * display switch. Most handlers do little themselves and pass the work to xmlEditor or
 * flexController. Form fields are shared between handlers: currentContextMenu and
 * contextMenuEntered track the open drop-down, prevSelectedGroupText remembers the group in use
 * before the Recycle Bin, prevErrorMessage stops the same error being written twice, and
 * inhibitTreeBeforeExpand and ignoreAttributeGridSelChange mute handlers while the code itself
 * changes the tree or the grids.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Data;
using System.Windows;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Text.RegularExpressions;
using FlexPath;

namespace   XmlTester
{
    /// <summary>
    /// Summary description for XmlForm.
    /// </summary>
    public partial class XmlForm : System.Windows.Forms.Form
    {
        #region UI Controls


        /// <summary>
        /// Clears panelHasMouse first, then checks where the cursor is in panel8's coordinates. The
        /// element-marker focus timer starts, with -1, only when the cursor is outside panel8's
        /// bounds or on its left or top edge. For example, if panel8 is 200 wide and the cursor is
        /// at X=250, the timer starts; at X=50 it does not.
        /// </summary>
        private void panel10_MouseLeave(object sender, EventArgs e)
        {
            panelHasMouse = false;
            Point pt = panel8.PointToClient(Control.MousePosition);
            if (pt.X >= panel8.Width || pt.X <= 0 || pt.Y <= 0 || pt.Y >= panel8.Height) // not really left the panel but the panel that's been covered by the child
            {
                xmlEditor.initfocusTimer(XmlEditor.FocusType.elementMarker, -1);
            }
        }

        /// <summary>
        /// Undoes what panel10_MouseEnter sets up: the white background comes back and panel27 is
        /// hidden. It also hides panel28, which MouseEnter never shows.
        /// </summary>
        public void MouseLeaveElementMarker()
        {
            panel10.BackColor = Color.White;
            panel27.Visible = false;
            panel28.Visible = false;
        }

        private void panel10_MouseEnter(object sender, System.EventArgs e)
        {
            // A marker panel that is 1 pixel tall or less ignores the hover, so panelHasMouse
            // stays false and no highlight appears.
            if (panel10.Height > 1)
            {
                panelHasMouse = true;
                panel10.BackColor = Color.Gainsboro;
                panel27.Visible = true;
                // Raising panel10 keeps the highlighted marker drawn above the sibling controls it
                // overlaps.
                panel10.BringToFront();
            }
        }

        private void panel10_Click(object sender, EventArgs e)
        {
            xmlEditor.SelectCurrentElement();
        }

        #endregion


        /// <summary>
        /// Cancel from the save prompt aborts. Any other answer, such as saving or declining to
        /// save, goes on to load a new empty file and then removes the highlight from the
        /// previously current file entry.
        /// </summary>
        public void NewFile_Click(object sender, System.EventArgs e)
        {
            Form1.CurrentXmlEditor = this;
            DialogResult res = DoSaveFileBeforeAction("Create New File");
            if (res == DialogResult.Cancel)
            {
                return;
            }
            else
            {
                this.mainForm.LoadNewEmptyFile();
                
                mainForm.UnhighlightCurrentFile();
            }
        }


        public void UpdateFileLabel(String msg)
        {
            // Only the file-name part of msg becomes the title of the hosting form. For example,
            // "folder/books.xml" shows as "books.xml".
            xmlEditor.HostingForm.Text = Path.GetFileName(msg);
        }

        #region XML Select button click
        private void toolStripLabel9_Click(object sender, EventArgs e)
        {
            // Acts only when panel2 currently holds panel1, dataGridView8 or dataGridView2. If
            // panel12 is already there, or panel2 holds something else, nothing changes.
            if (panel2.Contains((Control)this.panel1) || panel2.Contains((Control)dataGridView8) || panel2.Contains((Control)dataGridView2))
            {
                panel2.freezeControl();
                panel1.Dock = DockStyle.None;
                // The else-if chain removes only the first of the three controls it finds, checked
                // in the order panel1, dataGridView8, dataGridView2.
                if (panel2.Contains((Control)this.panel1))
                {
                    panel2.Controls.Remove((Control)this.panel1);
                }
                else if (panel2.Contains((Control)dataGridView8))
                {
                    panel2.Controls.Remove((Control)this.dataGridView8);
                }
                else if (panel2.Contains((Control)dataGridView2))
                {
                    panel2.Controls.Remove((Control)this.dataGridView2);
                }
                panel2.Controls.Add((Control)panel12);
                panel12.Dock = DockStyle.Fill;
                panel12.BringToFront();
                panel12.Visible = true;
                showXmlnsButtons(true);
                label19.Visible = false;
                label18.Visible = false;
                label30.Visible = false;
                ckbShowReplace.Visible = false;
                // ckbShowReplace was hidden on the line above, so this always makes label20
                // visible.
                label20.Visible = !ckbShowReplace.Visible;
                makeReplaceBarVisible(false);
                hideFunctionPopupBtn();

                dataGridView2.Dock = DockStyle.Fill;
                HideFindControls();
                // label25 gets the light "active" colours. Labels 24, 23 and 26 below get the
                // darker blue, so exactly one of the four labels looks selected.
                label25.BackColor = Color.LightSteelBlue;
                label25.ForeColor = Color.FromArgb(30, 63, 117);
                dataGridView2.BringToFront();

                label24.BackColor = Color.FromArgb(80, 113, 167);
                label24.ForeColor = Color.FromArgb(230, 225, 255);
                label23.BackColor = Color.FromArgb(80, 113, 167);
                label23.ForeColor = Color.FromArgb(230, 225, 255);
                label26.BackColor = Color.FromArgb(80, 113, 167);
                label26.ForeColor = Color.FromArgb(230, 225, 255);
                // All of the swap happens between freezeControl and unFreezeControl, and the
                // Refresh that follows repaints panel2 once with the final layout.
                panel2.unFreezeControl();
                panel2.Refresh();
            }
        }


        void showXmlnsButtons(bool doShow)
        {
        }

        private void toolStripLabel30_Click(object sender, EventArgs e)
        {
            this.saveNamespace();
        }


        private void toolStripLabel29_Click(object sender, EventArgs e)
        {
            flexController.ResetButton_Click(sender, e);
        }

        #endregion

        #region Group Controls

        private void button20_Click(object sender, EventArgs e)
        {
            xmlEditor.ChangeXPathType();
        }

        private void toolStripLabel32_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Opening the menu also darkens button22. contextMenuStrip3_Closed restores its colour.
        /// </summary>
        private void ToggleGroupMenu()
        {
            if (contextMenuStrip3.Visible)
            {
                HideGroupsMenu();
            }
            else
            {
                currentContextMenu = contextMenuStrip3;

                button22.BackColor = Color.FromArgb(40, 50, 60);
                Control ctrl = button22;
                Point pt = ctrl.Location  ;

                // Because the menu becomes a non-top-level child of the form, the Point passed to
                // Show is in the form's client coordinates, not screen coordinates.
                contextMenuStrip3.TopLevel = false;
                contextMenuStrip3.Parent = this;
                // Mono leaves a child control where Controls.Add put it, behind the panels.
                contextMenuStrip3.BringToFront();
                // Converts button22's parent-relative location into form coordinates by adding
                // each ancestor's Location up to, but not including, this form. The loop needs
                // button22 to be inside this form, because it stops only when it reaches this.
                // Example: a button at (10,5) in a panel at (100,40) gives (110,45).
                for (Control containerMember = ctrl.Parent; containerMember != this; containerMember = containerMember.Parent)
                {
                    pt.Offset(containerMember.Location.X, containerMember.Location.Y);
                }
                // Moves the point down by the button's height so the menu opens directly under the
                // button. With a height of 23, (110,45) becomes (110,68).
                pt.Offset(0, ctrl.Height);
                // The group list is rebuilt before every opening, so the menu reflects the current
                // groups.
                flexController.PopulateGroupList2();
                contextMenuStrip3.Show(pt);
            }
        }


        private void contextMenuStrip3_MouseEnter(object sender, EventArgs e)
        {
            // Records the groups menu as the open one and sets contextMenuEntered.
            // contextMenuStrip4_MouseLeave sets that flag back to false.
            currentContextMenu = contextMenuStrip3;
            contextMenuEntered = true;
        }


        private void button22_Click(object sender, EventArgs e)
        {
            ToggleGroupMenu();
        }

        private void button22_MouseLeave(object sender, EventArgs e)
        {
            // Leaving the button does not hide the menu. It restarts initSelectionTimer instead.
            // Leaving the menu itself hides it at once through contextMenuStrip3_MouseLeave.
            currentContextMenu = contextMenuStrip3;
            initSelectionTimer();
        }

        private void contextMenuStrip3_MouseLeave(object sender, EventArgs e)
        {
            HideGroupsMenu();
        }

        private void button21_Click(object sender, EventArgs e)
        {
            // Whether button22 is visible acts as the mode flag. Visible means the form is not
            // editing a group name, so a click enters edit mode; otherwise the click leaves it.
            if (button22.Visible)
            {
                EnterGroupEditMode();
            }
            else
            {
                ExitGroupEditMode();
            }
        }

        private void EnterGroupEditMode()
        {
            panel13.freezeControl();
            button21.BackColor = Color.FromArgb(80, 113, 167);
            // panel15 takes button22's place and width, so the toolbar row keeps its layout while
            // the new group name is typed into textBox1.
            button22.Visible = false;
            panel15.Width = button22.Width;
            panel15.Visible = true;
            panel13.unFreezeControl();
            panel13.Refresh();
            textBox1.Focus();
        }

        private void contextMenuStrip3_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // Returns button22 to its normal colour after ToggleGroupMenu darkened it.
            button22.BackColor = Color.FromArgb(105, 125, 165);
        }

        public string SelectedGroupText
        {
            // The selected group is stored only as button22's Text. There is no separate field, so
            // changing the button text changes the selection.
            get
            {
                return button22.Text;
            }
            set
            {
                button22.Text = value;
            }
        }


        private void contextMenuStrip3_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripItem item = e.ClickedItem;
            // The item's Name, not its Text, becomes the selected group. NewVarComboGroupSelected
            // then reacts to the change.
            string selected = item.Name;
            button22.Text = selected;
            NewVarComboGroupSelected();
        }


        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            bool isKeyProcessed = false;
            // Escape and Return both end edit mode, but only Return saves first. Every other key
            // falls through to the text box untouched.
            if (e.KeyCode == Keys.Escape)
            {
                isKeyProcessed = true;
            }
            else if (e.KeyCode == Keys.Return)
            {
                this.SaveNewGroup();
                isKeyProcessed = true;
            }
            if (isKeyProcessed)
            {
                // SuppressKeyPress also stops the matching KeyPress, so Return does not reach
                // textBox1 as input.
                e.Handled = true; // this will block the control from further processing the keystroke
                e.SuppressKeyPress = true;
                ExitGroupEditMode();
            }
        }

        private void SaveNewGroup()
        {
            // The typed text becomes the selected group before it is added. This method does not
            // check for empty or duplicate text; the name is passed on as typed.
            SelectedGroupText = textBox1.Text;
            flexController.AddVariableGroup(SelectedGroupText);
            // xsltButton is shown only when InstancePosition equals 3. Otherwise its visibility is
            // left as it is.
            if (flexController.InstancePosition == 3)
            {
                xsltButton.Visible = true;
            }
            this.dataGridView3.Focus();
        }


        public bool IsXmlCharResolvingRequired
        {
            get
            {
                return GetListOptionSetting(ListOptionItems.XmlModeForXPath);
            }
        }

        private void ExitGroupEditMode()
        {
            panel13.freezeControl();
            // The reverse of EnterGroupEditMode. It also makes button25 visible, although entering
            // edit mode never hides it.
            button21.BackColor = Color.FromArgb(120, 130, 140);
            panel15.Visible = false;
            button22.Visible = true;
            button25.Visible = true;
            panel13.unFreezeControl();
            panel13.Refresh();
        }

        private void button23_Click(object sender, EventArgs e)
        {
            // Returns to the group that button25_Click stored in prevSelectedGroupText before it
            // switched to the Recycle Bin.
            this.SelectedGroupText = prevSelectedGroupText;
            NewVarComboGroupSelected();
        }

        private void button24_Click(object sender, EventArgs e)
        {
            // Runs exactly the same evaluation as button32, with a null sender and null arguments.
            button32_Click(null, null);
        }


        /// <summary>
        /// Draws only a one-pixel line in blue (80,113,167) along the top edge of the clip
        /// rectangle. That edge is the top of whatever area is being repainted, which is not
        /// necessarily the control's top. An empty clip draws nothing, and any exception is
        /// swallowed.
        /// </summary>
        public static void GradientBrushColorFind(Object sender, PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                Control controlToPaint = (Control)sender;
                Rectangle rect = e.ClipRectangle;
                if (rect.Height > 0 && rect.Width > 0)
                {
                    Pen p = new Pen(Color.FromArgb(80, 113, 167));
                    e.Graphics.DrawLine(p, new Point(rect.Left, rect.Top), new Point(rect.Left + rect.Width, rect.Top));
                }
            }
            catch { }
            
        }

        public static void GradientBrushGreyColorToolbar(Object sender, PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                Control controlToPaint = (Control)sender;
                Rectangle rect = e.ClipRectangle;
                // The size check matters because LinearGradientBrush throws on a rectangle with
                // zero width or height.
                if (rect.Height > 0 && rect.Width > 0)
                {
                    System.Drawing.Drawing2D.LinearGradientBrush redGreenBrush = null;
                    // The gradient spans the clip rectangle, not the whole control. It runs from
                    // (95,105,125) at the top to (35,45,65) at the bottom, so a partial repaint
                    // draws the full gradient inside just that strip.
                    redGreenBrush = new LinearGradientBrush(rect, Color.FromArgb(95, 105, 125),
                                                            Color.FromArgb(35, 45, 65),
                                                            LinearGradientMode.Vertical);
                    g.FillRectangle(redGreenBrush, rect);
                }
            }
            catch { }
        }

        private void button26_Click(object sender, EventArgs e)
        {
            flexController.MoveSelectedRows(false);
        }

        private void button25_Click(object sender, EventArgs e)
        {
            // Remembers the current group so that button23 can return to it, then switches the
            // view to the "Recycle Bin" group.
            this.prevSelectedGroupText = SelectedGroupText;
            this.SelectedGroupText = "Recycle Bin";
            this.NewVarComboGroupSelected();
        }

        private void button27_Click(object sender, EventArgs e)
        {
            FilterVariablesUndo();
        }

        private void button28_Click(object sender, EventArgs e)
        {
            FilterVariablesDo();
        }

        private void button29_Click(object sender, EventArgs e)
        {
            toolStripMenuItem1.Checked = true;
        }

        private void button30_Click(object sender, EventArgs e)
        {
            toolStripMenuItem1.Checked = false;
        }

        private void button31_Click(object sender, EventArgs e)
        {
            // The confirmation is shown only when dataGridView3 has rows. With an empty grid the
            // click does nothing.
            if (dataGridView3.Rows.Count > 0)
            {
                if (FindHost != null)
                {
                    // FindHost's TopMost is lifted while the question is open, so the message box
                    // is not hidden behind it, and it is restored afterwards whatever the answer.
                    FindHost.TopMost = false;
                }
                DialogResult response = MessageBox.Show(new Form(), "Clear Recycle Bin?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1); 
                if (FindHost != null)
                {
                    FindHost.TopMost = true;
                }
                if (response == DialogResult.Yes)
                {
                    flexController.DeleteAllRows();
                }
            }
        }

        private void button32_Click(object sender, EventArgs e)
        {
            // Eval saves into the XPath library, which is set up when its tab is first shown.
            label44_Click(label44, null);
            // The expression is evaluated first, and then the variables are refreshed from the
            // editor's current text.
            flexController.DoExpression(true);
            flexController.refreshVariables(xmlEditor.RichXmlBox.Text);
        }

        #endregion

        private void ckbShowReplace_Click(object sender, EventArgs e)
        {
            // The replaceToolbarVisible flag decides whether this click shows or hides the replace
            // toolbar.
            if (!this.replaceToolbarVisible)
            {
                ShowReplaceToolbar();
            }
            else
            {
                HideReplaceToolbar();
            }
        }

        private void button34_Click(object sender, EventArgs e)
        {
            flexController.ResetButton_Click(sender, e);
        }

        private void button35_Click(object sender, EventArgs e)
        {
            this.saveNamespace();
        }

        private void button36_Click(object sender, EventArgs e)
        {
            // Escapes the text of whichever box last had focus, according to txtFindFocus. The
            // find box goes through Regex.Escape, so "a.b" becomes "a\.b". The replace box gets
            // "$" and "&" prefixed with a backslash, so "$1&x" becomes "\$1\&x". Each press
            // escapes again. The placeholder findXPathResultsText is never escaped.
            if (txtFindFocus == FindFocus.find && textBox2.Text != findXPathResultsText)
            {
                textBox2.Text = Regex.Escape(textBox2.Text);
                textBox2.Focus();
            }
            else
                if (txtFindFocus == FindFocus.replace && textBox3.Text != findXPathResultsText)
                {
                    string firstEscape = textBox3.Text.Replace("$", "\\$");
                    textBox3.Text = firstEscape.Replace("&", "\\&");
                    textBox3.Focus();
                }
        }

        private void ckbCaseSensitiveOn_Click(object sender, EventArgs e)
        {
            // After the flag and its display are updated, the regex search runs again from
            // position 0 with the new case setting.
            isCaseSensitive = ckbCaseSensitiveOn.Checked;
            this.ShowCaseSensitivity();
            ShowRegexResults(textBox2.Text, 0);
        }


        private void toolStripComboBox2_Enter(object sender, EventArgs e)
        {
            Form1.CurrentXmlEditor = this;
            // Records that the find box has focus, so that button36_Click escapes it and not the
            // replace box.
            this.txtFindFocus = XmlForm.FindFocus.find ;
        }

        private void toolStripTextBox1_Enter(object sender, EventArgs e)
        {
            Form1.CurrentXmlEditor = this;
            // Records that the replace box has focus, so that button36_Click escapes textBox3.
            this.txtFindFocus = XmlForm.FindFocus.replace;
        }

        private void panel17_Paint(object sender, PaintEventArgs e)
        {
        }

        private void panel18_Paint(object sender, PaintEventArgs e)
        {
            Form1.GradientBrushColorFind(sender, e);
        }

        /// <summary>
        /// Shared by button39, which uses the find history menu contextMenuStrip4, and by another
        /// button, which uses the replace history menu contextMenuStrip5. A menu that is still
        /// empty first gets the findXPathResultsText placeholder item. The click then toggles the
        /// menu and the button colour.
        /// </summary>
        private void button39_Click(object sender, EventArgs e)
        {
            Button lbl = (Button)sender;
            
            if (sender == button39 )
            {
                currentContextMenu = contextMenuStrip4;
                if (currentContextMenu.Items.Count == 0)
                {
                    AddToList(ref findItems, findXPathResultsText);
                }
            }
            else
            {
                currentContextMenu = contextMenuStrip5;
                if (currentContextMenu.Items.Count == 0)
                {
                    AddToList(ref replaceItems, findXPathResultsText);
                }
            }
            if (currentContextMenu.Visible)
            {
                currentContextMenu.Visible = false;
                lbl.BackColor = Color.LightSteelBlue;
            }
            else
            {
                Control ctrl = lbl;
                Point pt = ctrl.Location;

                currentContextMenu.TopLevel = false;
                currentContextMenu.Parent = this;
                Control parent = ctrl.Parent;
                // The menu is attached to FindHost when the button lives in that window, and to
                // this form otherwise. The offset loop below likewise stops at this form, at
                // FindHost or at null, so the point is relative to the menu's own container.
                if (ctrl.TopLevelControl == (Control)this.FindHost)
                {
                    FindHost.Controls.Add(currentContextMenu);
                }
                else
                {
                    this.Controls.Add(currentContextMenu);
                }

                for (; parent != this && parent != null && parent != (Control)this.FindHost; parent = parent.Parent)
                {
                    pt.Offset(parent.Location.X, parent.Location.Y);
                }
                // Shifts the point down by the button's height so the menu opens just below the
                // button.
                pt.Offset(0, ctrl.Height);
                currentContextMenu.Show(pt);
                // Mono does not raise a child drop-down above its siblings as Windows does.
                currentContextMenu.BringToFront();
            }
        }

        /// <summary>
        /// Serves both history menus. The sender decides whether textBox2 (find) or textBox3
        /// (replace) receives the chosen item's Name.
        /// </summary>
        private void contextMenuStrip4_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripItem item = e.ClickedItem;
            string selected = item.Name;
            TextBox txtBox;
            Control control = (Control)sender;
            if (control == (Control)contextMenuStrip4)
            {
                txtBox = textBox2;
            }
            else {
                txtBox = textBox3;            }
            txtBox.Text = selected;
            txtBox.Focus();
            // Choosing the placeholder runs the XPath-results search (button53_Click), marks the
            // box yellow and moves focus to the results grid. Any other entry is treated as plain
            // text and gets the steel-blue background.
            if (selected == findXPathResultsText)
            {
                button53_Click(sender, e);
                txtBox.BackColor = Color.LightGoldenrodYellow;
                txtBox.SelectionLength = 0;
                dataGridView5.Focus();
            }
            else
            {
                txtBox.BackColor = Color.LightSteelBlue;
                txtBox.Focus();
            }
        }

        private void contextMenuStrip4_MouseEnter(object sender, EventArgs e)
        {
            contextMenuEntered = true;
        }

        private void contextMenuStrip4_MouseLeave(object sender, EventArgs e)
        {
            // Hides whichever menu is current at once, and also clears contextMenuEntered.
            contextMenuEntered = false;
            currentContextMenu.Visible = false;
        }

        private void button39_MouseLeave(object sender, EventArgs e)
        {
            initSelectionTimer();
        }

        private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            try
            {
                // Acts only when the tree has focus or expandingTreeNodes is set, and only while
                // inhibitTreeBeforeExpand is clear. This keeps expansions made inside the handler
                // itself from running it again.
                bool isRelevantEvent = (treeView1.Focused || expandingTreeNodes) && !inhibitTreeBeforeExpand;
                if (isRelevantEvent)
                {
                    if (e.Node.Nodes.Count > 0 )
                    {
                        // The first child's Name holds an index into xmlEditor.ListAllNodesXmlC. A
                        // Name that is not an integer makes Convert throw; the exception is
                        // swallowed, and the expansion goes ahead without loading.
                        TreeNode node = e.Node.Nodes[0];
                        int indx = Convert.ToInt32(node.Name);
                        AllNodes nod = xmlEditor.ListAllNodesXmlC[indx];
                        TreeNode newNode = xmlEditor.ShowEditTreeNode(nod);
                        // The flag stays set across EndUpdate and EnsureVisible, because both can
                        // trigger further expansions that must not re-enter this handler.
                        inhibitTreeBeforeExpand = true;
                        treeView1.EndUpdate();
                        node.EnsureVisible();
                        inhibitTreeBeforeExpand = false;
                    }
                }
            }
            catch { }
        }


        private void splitContainer3_SplitterMoved(object sender, SplitterEventArgs e)
        {
            // Re-runs the variable-toolbar stretching each time the splitter moves.
            OptimisVarToolbarsStretch(true);
        }

        private void button41_Click(object sender, EventArgs e)
        {
            ExpandTreeNodes();
        }

        private void button42_Click(object sender, EventArgs e)
        {
            CollapseTreeNodes();
        }

        private void button43_Click(object sender, EventArgs e)
        {

        }

        private void button44_Click(object sender, EventArgs e)
        {
            // RichXmlBox.Tag is "x" only while the simulated Shift+Tab keydown is handled, and it
            // is set back to an empty string afterwards.
            xmlEditor.RichXmlBox.Tag = "x";
            xmlEditor.RichXmlBox.Focus();
            xmlEditor.richTextBox1_KeyDown(null, new KeyEventArgs(Keys.Shift | Keys.Tab));
            xmlEditor.RichXmlBox.Tag = "";
        }

        private void button46_Click(object sender, EventArgs e)
        {
            xmlEditor.RichXmlBox.Tag = "x";
            xmlEditor.RichXmlBox.Focus();
            // Same pattern as button44, but it sends a plain Tab keydown while Tag is "x".
            xmlEditor.richTextBox1_KeyDown(null, new KeyEventArgs(Keys.Tab));
            xmlEditor.RichXmlBox.Tag = "";
        }

        private void button48_Click(object sender, EventArgs e)
        {
            // Starts the focus timer in toggleAllIndents mode and passes it richTextBox1's current
            // selection length.
            xmlEditor.initfocusTimer(XmlEditor.FocusType.toggleAllIndents, richTextBox1.SelectionLength);

        }

        private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Acts only when the clicked node is already treeView1.SelectedNode at the time of the
            // event. It then hides the element marker and selects the matching text in the editor.
            if (e.Node == treeView1.SelectedNode)
            {
                this.ElementMarkerVisible = false;
                xmlEditor.SelectFromTreeNode(e.Node);
            }
        }


        public void SetXsltButtonVisible(bool isVisible)
        {
            SetXmlErrorButtonVisible(XmlErrorType.None, true);
        }

        public void SetXmlErrorButtonVisible(XmlErrorType errType)
        {
            SetXmlErrorButtonVisible(errType, false);
        }

        public void SetXmlErrorButtonVisible(XmlErrorType errType, bool makeXsltButtonVisible)
        {
            // Any error type other than None shows the error button panel (panel40), and None
            // hides it. panel41 is forced visible when makeXsltButtonVisible is true. Otherwise it
            // is hidden only while an error is shown, and left as it was when there is no error.
            bool isVisible = (errType != XmlErrorType.None);
            panel35.freezeControl();
            panel40.Visible = isVisible;
            if (makeXsltButtonVisible)
            {
                panel41.Visible = true;
            }
            else
                if (panel41.Visible && isVisible) {panel41.Visible = false;}


            // The button caption is the enum member's name. The tooltip carries the current parse
            // error's message, or is blank when there is no error.
            this.button49.Text = (errType).ToString();
            if (xmlEditor.CurrentXmlParseError == null)
            {
                this.toolTip1.SetToolTip(button49, "");
            }
            else
            {
                this.toolTip1.SetToolTip(button49, xmlEditor.CurrentXmlParseError.Message);
            }
            panel35.unFreezeControl();
            panel35.Refresh();

            this.setErrorGridLabel(errType);
        }

        private void button49_Click(object sender, EventArgs e)
        {
            try
            {
                // Does nothing unless a parse error is current.
                if (xmlEditor.CurrentXmlParseError != null)
                {
                    xmlEditor.RichXmlBox.freezeControl();
                    // The inner try makes sure unFreezeControl and Refresh still run when
                    // selecting or scrolling throws, so the text box is never left frozen.
                    try
                    {
                        flexController.ClearYellowHighlighting();
                        // Highlights only when the error has a positive length and a position of 0
                        // or more. Example: CharPos 120 with WordLen 5 selects characters 120 to
                        // 124 and scrolls the range 120 to 125 into view.
                        if (xmlEditor.CurrentXmlParseError.WordLen > 0 &&  xmlEditor.CurrentXmlParseError.CharPos > -1)
                        {
                            xmlEditor.RichXmlBox.Select(xmlEditor.CurrentXmlParseError.CharPos, xmlEditor.CurrentXmlParseError.WordLen);
                            flexController.DoScroll(xmlEditor.CurrentXmlParseError.CharPos, (xmlEditor.CurrentXmlParseError.CharPos + xmlEditor.CurrentXmlParseError.WordLen));
                            flexController.HighlightWithYellow();
                            xmlEditor.HandleSelectionChange(false);
                        }
                    }
                    catch { }
                    xmlEditor.RichXmlBox.unFreezeControl();
                    xmlEditor.RichXmlBox.Refresh();
                }
            }
            catch { }
        }

        public void ShowAnyXmlErrorMessage()
        {
            ShowAnyXmlErrorMessage(false);
        }

        public void SetNewFileNonErrorMessage(string msg)
        {
            // Hides the error button by passing XmlErrorType.None, then shows msg in the XPath
            // location box.
            SetXmlErrorButtonVisible(XmlErrorType.None);
            this.XPathLocationBox.Text = msg;
        }

        public void ShowAnyXmlErrorMessage(bool forceUpdate)
        {
            // DoEvents lets pending input run first. The method then returns without writing
            // anything while xmlEditor still reports unhandled key changes.
            System.Windows.Forms.Application.DoEvents();
            if (xmlEditor.unhandledKeyChangesRemain())
            {
                return;
            }
            if (xmlEditor.CurrentXmlParseError != null)
            {
                // A message equal to the last one written is skipped unless forceUpdate is set.
                // This keeps the same error from being prepended again on every call.
                if (xmlEditor.CurrentXmlParseError.Message == prevErrorMessage && !forceUpdate)
                {
                }
                else
                {
                    prevErrorMessage = xmlEditor.CurrentXmlParseError.Message;
                    if (this.XPathLocationBox.TextLength > 0)
                    {
                        // Existing text is kept only when it starts with '/'. Any other text is
                        // cleared before the error is inserted.
                        if (this.XPathLocationBox.Text[0] != '/' )
                        {
                            this.XPathLocationBox.Text = "";
                        }
                    }
                    string msg = xmlEditor.CurrentXmlParseError.Message.Trim();
                    // A message that is only whitespace still updates prevErrorMessage but inserts
                    // nothing.
                    if (msg != "")
                    {
                        msg += System.Environment.NewLine;
                        float defaultSize = XPathLocationBox.SelectionFont.Size;
                        // The trimmed message plus a newline is inserted at position 0, in dark
                        // blue, above whatever text was kept. The font assignment changes the
                        // whole box to 10-point Arial.
                        XPathLocationBox.SelectionStart = 0;
                        XPathLocationBox.SelectionColor = Color.FromArgb(40, 73, 127);
                        this.XPathLocationBox.Font = new Font("Arial", 10f, FontStyle.Regular);
                        this.XPathLocationBox.SelectedText = msg;
                    }
                }
            }
        }

        private void button49_MouseHover(object sender, EventArgs e)
        {
            if (xmlEditor.CurrentXmlParseError != null)
            {
            }
        }

        private void panel9_Paint(object sender, PaintEventArgs e)
        {
            Form1.GradientBrushGreyColorToolbar(sender, e);
        }

        private void panel30_Paint(object sender, PaintEventArgs e)
        {
            Form1.GradientBrushGreyColorToolbar(sender, e);
        }

        private void toolStrip1_Paint(object sender, PaintEventArgs e)
        {
            Form1.GradientBrushGreyColorToolbar(sender, e);
        }

        private void panel25_Paint(object sender, PaintEventArgs e)
        {
            Form1.GradientBrushGreyColorToolbar(sender, e);
        }

        private void panel27_Click(object sender, EventArgs e)
        {
            // A click on panel27, which panel10_MouseEnter shows, selects the children of the
            // current element.
            xmlEditor.SelectCurrentElementChildren();
        }

        private void button45_Click(object sender, EventArgs e)
        {
            // Same Tag pattern as button44: RichXmlBox.Tag is "x" only while DoComment runs.
            this.xmlEditor.RichXmlBox.Tag = "x";
            this.xmlEditor.RichXmlBox.Focus();
            xmlEditor.DoComment();
            this.xmlEditor.RichXmlBox.Tag = "";
        }

        private void panel29_Paint(object sender, PaintEventArgs e)
        {
            Form1.GradientBrushVertWhite(sender, e);
        }

        #region Attributes Grid

        private void RemoveAttributesGridFromWrapPanel() 
        {
            // Runs only while panel37 sits inside panel36. Adding it to splitContainer8.Panel2
            // reparents it, which also removes it from panel36.
            if (panel36.Contains((Control)panel37))
            {
                // ignoreAttributeGridSelChange stays true for the whole move, so selection
                // handlers on dataGridView4 ignore changes made by the reparenting.
                this.ignoreAttributeGridSelChange = true;
                bool gridHadSelectedRows = dataGridView4.SelectedRows.Count > 0;
                dataGridView4.BackgroundColor = Color.White;
                splitContainer8.Panel2Collapsed = false;
                panel37.BackColor = Color.White;
                splitContainer8.Panel2.Controls.Add((Control)panel37);
                panel37.Dock = DockStyle.Fill;
                // If the grid had no selected rows before the move but has one after it, that
                // selection is cleared, so the move cannot leave a row selected that the user
                // never chose.
                if (!gridHadSelectedRows && dataGridView4.SelectedRows.Count > 0)
                {
                    dataGridView4.ClearSelection();
                }
                // The splitter goes to Panel1MinSize, the smallest size allowed for Panel1.
                splitContainer4.SplitterDistance = splitContainer4.Panel1MinSize;
                this.ignoreAttributeGridSelChange = false;
            }
        }

        private void AddAttributesGridToWrapPanel()
        {
            // The reverse of RemoveAttributesGridFromWrapPanel. It runs only while panel37 is
            // outside panel36, places the grid inside panel36, splits splitContainer4 in half and
            // collapses splitContainer8's Panel2.
            if (!panel36.Contains((Control)panel37))
            {
                this.ignoreAttributeGridSelChange = true;
                bool gridHadSelectedRows = dataGridView4.SelectedRows.Count > 0;
                dataGridView4.BackgroundColor = Color.WhiteSmoke;
                panel36.Controls.Add((Control)panel37);
                panel37.Height = 400;
                panel37.Dock = DockStyle.Fill;
                panel37.BackColor = Color.WhiteSmoke;
                splitContainer4.SplitterDistance = splitContainer4.Height / 2;
                splitContainer8.Panel2Collapsed = true;
                if (!gridHadSelectedRows && dataGridView4.SelectedRows.Count > 0)
                {
                    dataGridView4.ClearSelection();
                }
                this.ignoreAttributeGridSelChange = false;
            }
        }

        private void initSc4Timer() 
        {
            // The timer is created once, with a 100 ms interval. Calling Stop and then Start
            // restarts the countdown, so a burst of calls ends in a single tick 100 ms after the
            // last one.
            if (sc4timer == null)
            {
                sc4timer = new Timer();
                sc4timer.Interval = 100;
                sc4timer.Tick += new EventHandler(this.sc4timer_Tick);
            }
            sc4timer.Stop();
            sc4timer.Start();
        }

        private void sc4timer_Tick(object sender, EventArgs e) 
        {
            // The timer stops on its first tick, so RepositionLineNumberPanel runs once for each
            // burst of calls.
            this.sc4timer.Stop();
            this.RepositionLineNumberPanel();
        }

        private void splitContainer4_Resize(object sender, System.EventArgs e)
        {
            splitContainer4.SuspendLayout();
            // The width of panel36 decides where the attributes grid goes. Above 200 pixels it
            // joins the wrap panel and panel44 is removed; at 200 or less, for example 180, it
            // moves back to splitContainer8.
            if (panel36.Width > 200)
            {
                this.AddAttributesGridToWrapPanel();
                panel36.Controls.Remove((Control)panel44);
            }
            else
            {
                this.RemoveAttributesGridFromWrapPanel();
            }
            // When panel38 is narrower than 300 pixels, panel2 is taken out.
            // splitContainer5.Panel2 collapses only while Panel1 is showing, so both panels never
            // collapse together.
            if (panel38.Width < 300)
            {
                panel38.Controls.Remove((Control)panel2);
                if (!splitContainer5.Panel1Collapsed)
                {
                    splitContainer5.Panel2Collapsed = true;
                }
            }
            // The line-number panel is repositioned later, through the restartable timer, and not
            // on every resize event.
            initSc4Timer();
            
            splitContainer4.ResumeLayout();
        }

        #endregion

        public Button CommentStuffBtn
        {
            get { return button45; }
        }
        public Button UnCommentStuffBtn
        {
            get { return button47; }
        }
        
        private void button47_Click(object sender, EventArgs e)
        {
            xmlEditor.DoUnComment();
        }


        private void button50_Click(object sender, EventArgs e)
        {
            // A selection counts for the dialog only when it is longer than one character. The
            // block level comes from the tree, and the first list entry is preselected.
            XmlFormatOptions dlg = new XmlFormatOptions(xmlEditor.RichXmlBox.SelectionLength > 1);
            dlg.SetUseSelection(xmlEditor.RichXmlBox.SelectionLength > 1);
            int blockLevel = xmlEditor.GetBlockLevelFromTree();
            dlg.SetBlockLevel(blockLevel);
            dlg.listView.Items[0].Selected = true;
            // Only OK applies the chosen options and reformats the document. Cancel leaves the
            // document unchanged.
            if (dlg.ShowDialog() == DialogResult.OK) {
                this.xmlEditor.updateFormattingOptions(dlg);
                this.xmlEditor.ReformatDoc();
            }
        }

        public ListView XsdListView
        {
            get { return this.listView1; }
        }


        public void ClearXsdListSelection()
        {
            // Only the first selected item is deselected.
            if (listView1.SelectedItems.Count > 0)
            {
                listView1.SelectedItems[0].Selected = false;
            }
        }

        private void button53_Click(object sender, EventArgs e)
        {
            // A replacement string is passed on only while the replace toolbar is visible.
            // Otherwise it is empty.
            string replaceStr = "";
            if (this.replaceToolbarVisible)
            {
                replaceStr = textBox3.Text;
            }
            this.flexController.updateFindTableWithXPath((System.Data.DataTable)dataGridView5.DataSource, replaceStr);
            // After the find table is updated, ReplacedValues starts as a fresh array with one
            // empty slot for each row in dataGridView5.
            xmlEditor.ReplacedValues = new string[dataGridView5.Rows.Count];
            // The find box then shows the placeholder text on yellow, the same state that choosing
            // it from the history menu produces.
            textBox2.Text = findXPathResultsText;
            textBox2.SelectionLength = 0;
            textBox2.BackColor = Color.LightGoldenrodYellow;

        }

        public Label XsdLabel
        {
            get { return this.label36; }
        }

        private void label35_MouseEnter(object sender, EventArgs e)
        {
            label35.BackColor = Color.FromArgb(80, 113, 167);
        }

        private void label35_MouseLeave(object sender, EventArgs e)
        {
            label35.BackColor = Color.FromArgb(120, 140, 180);
        }

        public XsdDisplayType SelectedXsdDisplay { 
            get
            {
                XsdDisplayType xdt;
                // label35.Tag holds the display type. label35_Click stores it as the enum value
                // itself, which Convert.ToInt32 turns back into its integer.
                int iType = Convert.ToInt32(label35.Tag);
                xdt = (XsdDisplayType)iType;
                return xdt;
            }
        }
        private void label35_Click(object sender, EventArgs e)
        {
            int indx = Convert.ToInt32(label35.Tag);
            XsdDisplayType xdt = (XsdDisplayType)indx;
            // The display cycles Type, then Annotation, then back to Type.
            if (xdt == XsdDisplayType.Annotation)
            {
                xdt = XsdDisplayType.Type;
            }
            else
            {
                // Any value other than Annotation moves to the next enum member, so the types are
                // visited in declaration order.
                xdt++;
            }
            label35.Text = "     XSD " + xdt.ToString();
            label35.Tag = xdt;
            // When an XSD list item is selected, its details are fetched again so they show in the
            // new display type.
            if (listView1.SelectedItems.Count > 0)
            {
                this.xmlEditor.GetXsdDetail(listView1.SelectedIndices[0]);
            }
        }

        private void label34_Click(object sender, EventArgs e)
        {
            // Each click shows or hides splitContainer6's second panel.
            splitContainer6.Panel2Collapsed = !splitContainer6.Panel2Collapsed;
        }

        private void label34_MouseEnter(object sender, EventArgs e)
        {
            label34.BackColor = Color.FromArgb(64, 70, 75);
        }

        private void label34_MouseLeave(object sender, EventArgs e)
        {
            label34.BackColor = Color.FromArgb(95, 105, 125);
        }

        private void button52_Click_1(object sender, EventArgs e)
        {
            this.ToggleErrorGridForXml();
        }

        public void MaximiseEditArea() 
        {
            // Collapses splitContainer2's Panel2. The right vertical panel is toggled only while
            // it is open, because toggling an already collapsed panel would open it again.
            splitContainer2.Panel2Collapsed = true;
            if (!splitContainer3.Panel1Collapsed)
            {
                ToggleRightVerticalPanel();
            }
        }

        private void button54_Click(object sender, EventArgs e)
        {
            // Moves the splitter back by 250 only when the distance is more than 250. For example,
            // 600 becomes 350, while 200 stays as it is.
            if (splitContainer2.SplitterDistance > 250)
            {
                splitContainer2.SplitterDistance = splitContainer2.SplitterDistance - 250;
            }

        }

        private void splitContainer2_Panel2_Resize(object sender, EventArgs e)
        {
            // button54 appears only while Panel2 is under 10 pixels wide, so it is the way back
            // when that panel has been squeezed almost closed.
            button54.Visible = splitContainer2.Panel2.Width < 10;
        }

        private void label37_MouseLeave(object sender, EventArgs e)
        {
            label37.BackColor = Color.FromArgb(95, 105, 125);
        }

        private void label37_MouseEnter(object sender, EventArgs e)
        {
            label37.BackColor = Color.Gainsboro;
        }

        private void label37_Click(object sender, EventArgs e)
        {
            HideErrorGrid();
        }

        private void richTextBox3_Click(object sender, EventArgs e)
        {
            // The click calls the selection-changed handler directly, because clicking text that
            // is already selected raises no SelectionChanged event.
            richTextBox3_SelectionChanged(null, null);
        }

        public Boolean XmlSchemaValidateOption
        {
            get { return GetListOptionSetting(ListOptionItems.XsdValidationOn); }
        }

        private void dataGridView7_Click(object sender, EventArgs e)
        {
            // Re-running the selection handler on click lets a click on the already selected row
            // act again.
            dataGridView7_SelectionChanged(null, null);
        }

        private void dataGridView7_KeyDown(object sender, KeyEventArgs e)
        {
            // The keystroke is handed to the grid key-down timer together with the grid that
            // raised it.
            initGridKeyDownTimer((DataGridView)sender, e);
        }

        private void dataGridView2_Click(object sender, EventArgs e)
        {
            // As with dataGridView7, a click reprocesses the current selection even when it has
            // not changed.
            dataGridView2_SelectionChanged(null, null);
        }

        private void dataGridView5_SelectionChanged_1(object sender, EventArgs e)
        {

        }


    }
}
