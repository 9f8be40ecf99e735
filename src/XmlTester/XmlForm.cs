/*
 * Wires one editor window's controls to the shared XPath controller and XML editor, which do the
 * querying, tracing and highlighting while this code switches panels, labels and grids to match. A
 * regex search moves the results area into find mode, runs the expression, records it in sorted
 * history menus and updates count labels. Splitter panels are toggled through small state machines
 * whose state lives in xmlPanelState, and the element tree is expanded one level at a time through
 * the elementTreeExpansion counter. Editor keys, selection changes and the trace slider share the
 * chkIsTrace check box and the isKeyDownActionBusy flag to decide when function help and trace
 * mode run.
 */
using System;

using System.Collections.Generic;


using System.Drawing;

using System.Data;

using System.Windows.Forms;

using System.Xml.XPath;






using OnlyXml.Properties;

using FlexPath;



namespace XmlTester

{
    public partial class XmlForm : Form
    {

        /// <summary>
        /// Returns true only when a fresh search (rowIndex -1) produced at least one match. A
        /// rowIndex of 0 or less re-evaluates the expression, and any rowIndex of 0 or more then
        /// selects that result row and returns false. For example, -1 evaluates and returns
        /// Rows.Count &gt; 0, 0 evaluates and selects row 0, and 3 skips evaluation and selects row
        /// 3. A failed evaluation returns false before either history list is updated.
        /// </summary>
        public bool ShowRegexResults(string regExpression, int rowIndex)
        {
            // The switch into find mode happens only when the results area still holds one of the
            // other views; if panel1 is already shown, only the find controls and counts are
            // refreshed.
            if (panel2.Contains(dataGridView2) || panel2.Contains(dataGridView8) || panel2.Contains(panel12))
            {
                FlexPath.SlimFlex.freezeControl(panel2);
                if (panel2.Contains(dataGridView2))
                {
                    panel2.Controls.Remove(dataGridView2);
                }
                else if (panel2.Contains(dataGridView8))
                {
                    panel2.Controls.Remove(dataGridView8);
                }
                panel12.Visible = false;
                // Adding panel1 to panel2 reparents it, and Fill with BringToFront puts it over
                // anything else still docked there.
                panel2.Controls.Add(panel1);
                panel1.Dock = DockStyle.Fill;
                panel1.BringToFront();
                label19.Visible = false;
                label18.Visible = true;
                label30.Visible = true;
                makeReplaceBarVisible(replaceToolbarVisible);
                // The replace check box is hidden for instance position 2, and label20 takes its
                // place.
                ckbShowReplace.Visible = (XmlEditorClass.SFlex.InstancePosition != 2);
                label20.Visible = !ckbShowReplace.Visible;
                showXmlnsButtons(false);
                hideFunctionPopupBtn();
                // label24 gets the light "selected" colours used for active tabs elsewhere, while
                // labels 23, 25 and 26 get the dark unselected pair.
                label23.BackColor = Color.FromArgb(80, 113, 167);
                label23.ForeColor = Color.FromArgb(230, 225, 255);
                label24.BackColor = Color.LightSteelBlue;
                label24.ForeColor = Color.FromArgb(30, 63, 117);
                label26.BackColor = Color.FromArgb(80, 113, 167);
                label26.ForeColor = Color.FromArgb(230, 225, 255);
                label25.BackColor = Color.FromArgb(80, 113, 167);
                label25.ForeColor = Color.FromArgb(230, 225, 255);
            }
            ShowFindControls();
            // The unfreeze runs on every call, even when the block above did not freeze panel2.
            FlexPath.SlimFlex.unFreezeControl(panel2);
            panel2.Refresh();
            // The replacement text is sent only when the replace toolbar is open; otherwise an
            // empty string is passed, and AddToList ignores it for the history.
            string replaceText = "";
            if (replaceToolbarVisible)
            {
                replaceText = textBox3.Text;
            }
            if (rowIndex < 1)
            {
                try
                {
                    // The dirty flag is cleared before evaluating, so later edits to the find text
                    // can mark the results stale again.
                    XmlEditorClass.FindTextIsDirty = false;
                    flexController.EvalRegExpression(regExpression, replaceText, isCaseSensitive, toolStripLabel8);
                    // One slot is allocated per result row so replaced values can be stored by row
                    // index.
                    xmlEditor.ReplacedValues = new string[dataGridView5.Rows.Count];
                }
                catch
                {
                    return false;
                }
                AddToList(ref findItems, regExpression);
                AddToList(ref replaceItems, replaceText);
            }
            SetFindCountLabel();
            if (rowIndex > -1)
            {
                try
                {
                    dataGridView5.Rows[rowIndex].Selected = true;
                    // Selection is forwarded with the row index; failures while selecting are
                    // ignored and the method still returns false.
                    flexController.dgvResults2_SelectionChanged(mouseDown, false, rowIndex);
                }
                catch
                {
                }
                return false;
            }
            return dataGridView5.Rows.Count > 0;
        }

        public Label XPathCountLabel
        {
            get { return label19; }
        }
        /// <summary>
        /// An empty count clears the tooltip. For example, "12" sets the label to "12" and the
        /// tooltip to "Results: 12".
        /// </summary>
        public void SetXPathCountLabel(string cnt)
        {
            string toolTipText = "";
            if (cnt != "")
            {
                toolTipText = "Results: " + cnt;
            }
            label19.Text = cnt;
            // When the label currently sits on the find host's own window, that host's tooltip is
            // also set, because toolTip1 belongs to this form. toolTip1 is set in every case.
            if ((label19.TopLevelControl == (Control)FindHost) && (FindHost != null))
            {
                FindHost.HostToolTip.SetToolTip(label19, toolTipText);
            }
            else
            {
            }
            toolTip1.SetToolTip(label19, toolTipText);
        }
        /// <summary>
        /// The count comes from the regex results grid, so zero rows shows "0" and "Matches Count:
        /// 0" rather than a blank label.
        /// </summary>
        public void SetFindCountLabel()
        {
            string findCountText = Convert.ToString(dataGridView5.Rows.Count);
            string findToolTipText = "Matches Count: " + findCountText;
            label18.Text = findCountText;
            if ((label18.TopLevelControl == (Control)FindHost) && (FindHost != null))
            {
                FindHost.HostToolTip.SetToolTip(label18, findToolTipText);
            }
            else
            {
            }
            toolTip1.SetToolTip(label18, findToolTipText);
        }
        public void AddToReplaceList(string textValue)
        {
            AddToList(ref replaceItems, textValue);
        }
        /// <summary>
        /// The list is passed by ref so that creating it here also sets the findItems or
        /// replaceItems field. Blank or whitespace-only text and duplicates leave the list and its
        /// menu unchanged. A new list starts with findXPathResultsText unless that is the text
        /// being added. After each addition the list is sorted and the whole context menu is
        /// rebuilt from it.
        /// </summary>
        private void AddToList(ref List<string> items, string textValue)
        {
            ContextMenuStrip cms;
            // Reference comparison picks the menu: the find history uses contextMenuStrip4 and
            // every other list uses contextMenuStrip5.
            if (items == findItems)
            {
                cms = contextMenuStrip4;
            }
            else
            {
                cms = contextMenuStrip5;
            }
            if (textValue.Trim() == "")
                return;
            if (items == null)
            {
                items = new List<string>();
                if (textValue != findXPathResultsText)
                {
                    items.Add(findXPathResultsText);
                }
                // While both lists were null they compared equal, so the menu is chosen again.
                cms = (items == findItems) ? contextMenuStrip4 : contextMenuStrip5;
            }
            if (items.Contains(textValue))
            {
                return;
            }
            items.Add(textValue);
            items.Sort();
            int memberIndex = 0;
            cms.Items.Clear();
            // Items are collected into an array and added with one AddRange after Clear, so the
            // menu always mirrors the sorted list exactly.
            ToolStripMenuItem[] tmp = new ToolStripMenuItem[items.Count];
            foreach (string str in items)
            {
                ToolStripMenuItem item = new ToolStripMenuItem();
                item.Name = str;
                item.Text = str;
                item.Size = new Size(195, 22);
                item.ForeColor = Color.FromArgb(30, 63, 117);
                tmp[memberIndex] = item;
                memberIndex++;
            }
            cms.Items.AddRange(tmp);
        }
        /// <summary>
        /// Returns the new collapsed state of Panel1. For splitContainer9, panel35 moves into its
        /// Panel1 when that panel opens and into splitContainer10.Panel2 when it closes. Adding a
        /// control to a new parent takes it out of the old one.
        /// </summary>
        private bool toggleLeftXmlPanel(object ti, SplitContainer sc)
        {
            if (sc.Panel1Collapsed)
            {
                sc.Panel1Collapsed = false;
                UnHiddenButton(ti);
                if (sc == splitContainer9)
                {
                    sc.Panel1.Controls.Add(panel35);
                    button4.Visible = false;
                    richTextBox1.BackColor = Color.FromArgb(220, 230, 248);
                }
            }
            else
            {
                sc.Panel1Collapsed = true;
                HiddenButton(ti);
                if (sc == splitContainer9)
                {
                    splitContainer10.Panel2.Controls.Add(panel35);
                    richTextBox1.BackColor = Color.FromArgb(235, 238, 252);
                }
            }
            return sc.Panel1Collapsed;
        }
        public Button SaveButton
        {
            get { return button56; }
        }



        /// <summary>
        /// Only button7's state is compared, so button6 is kept in step by always writing both
        /// together.
        /// </summary>
        public void EnableCutButton(bool doEnable)
        {
            if (button7.Enabled != doEnable)
            {
                button7.Enabled = doEnable;
                button6.Enabled = doEnable;
            }
        }
        /// <summary>
        /// The markers are shrunk to 1x1 and placed left of the view and below the editor (the
        /// form's Height plus 10 past the box top) rather than hidden.
        /// </summary>
        public void HideElementMarker()
        {
            panel8.Left = -20;
            panel8.Size = new Size(1, 1);
            panel8.Top = richTextBox1.Top + Height + 10;
            panel23.Left = -20;
            panel23.Size = new Size(1, 1);
            panel23.Top = richTextBox1.Top + Height + 10;
        }
        public bool ElementMarkerVisible
        {
            // Setting true does nothing; only false acts, hiding the editor's box.
            set
            {
                if (value)
                {
                }
                else
                {
                    xmlEditor.HideBox();
                }
            }
        }
        public Panel ErrorMarker
        {
            get { return panel24; }
        }
        public Panel ElementMarker
        {
            get { return panel8; }
        }
        public Panel ElementMarker2
        {
            get { return panel23; }
        }
        public IntelliMode ActiveIntelliMode
        {
            get { return activeIntelliMode; }
            // The old mode is un-highlighted before the field is overwritten, since the first call
            // reads the previous value. Setting the current mode again leaves it highlighted,
            // because the highlight call comes second.
            set
            {
                highLightIntelliMode(activeIntelliMode, false);
                highLightIntelliMode(value, true);
                activeIntelliMode = value;
            }
        }
        /// <summary>
        /// GetIntelliLabel returns null for a mode outside its switch, and this method dereferences
        /// the result without a check.
        /// </summary>
        private void highLightIntelliMode(IntelliMode newMode, bool isHigh)
        {
            ToolStripLabel tl = GetIntelliLabel(newMode);
            if (isHigh)
            {
                tl.BackColor = Color.LightSteelBlue;
                tl.ForeColor = Color.FromArgb(30, 63, 117);
            }
            else
            {
                tl.ForeColor = Color.White;
                tl.BackColor = Color.FromArgb(80, 113, 167);
            }
        }
        /// <summary>
        /// Hands the label of the current mode to setActiveIntelliMode so the current XPath setting
        /// is applied for that mode again.
        /// </summary>
        public void SwithXPathSettingForActiveIntelliMode()
        {
            IntelliMode currentIntelliMode = activeIntelliMode;
            object tl = GetIntelliLabel(activeIntelliMode);
            setActiveIntelliMode(tl);
        }
        public void SetXPathVersionLabel(string newLabel)
        {
            button20.Text = newLabel;
        }
        /// <summary>
        /// Attributes and Nodes both map to toolStripButton36; any mode outside the listed cases
        /// yields null.
        /// </summary>
        private ToolStripLabel GetIntelliLabel(IntelliMode newMode)
        {
            ToolStripLabel tl = null;
            switch (newMode)
            {
                case IntelliMode.Attributes:
                    tl = toolStripButton36;
                    break;
                case IntelliMode.Functions:
                    tl = toolStripButton8;
                    break;
                case IntelliMode.Nodes:
                    tl = toolStripButton36;
                    break;
                case IntelliMode.Operators:
                    tl = toolStripButton10;
                    break;
                case IntelliMode.Axes:
                    tl = toolStripLabel22;
                    break;
                case IntelliMode.XsTypes:
                    tl = toolStripButton9;
                    break;
            }
            return tl;
        }
        /// <summary>
        /// Maps by control name and defaults to Nodes for unmatched names. It never returns
        /// Attributes, so toolStripButton36 always maps back to Nodes.
        /// </summary>
        private IntelliMode GetIntelliMode(ToolStripLabel tl)
        {
            IntelliMode intelliMode = IntelliMode.Nodes;
            switch (tl.Name)
            {
                case "toolStripButton36":
                    intelliMode = IntelliMode.Nodes;
                    break;
                case "toolStripButton8":
                    intelliMode = IntelliMode.Functions;
                    break;
                case "toolStripButton10":
                    intelliMode = IntelliMode.Operators;
                    break;
                case "toolStripLabel22":
                    intelliMode = IntelliMode.Axes;
                    break;
                case "toolStripButton9":
                    intelliMode = IntelliMode.XsTypes;
                    break;
            }
            return intelliMode;
        }
        /// <summary>
        /// The xmlPanelState entry forms two separate two-step cycles. None toggles to Panel2 and
        /// back, collapsing and restoring scChild.Panel2. Both toggles to Panel1 and back, with
        /// Both hiding scParent.Panel2. The move to Both happens only while scParent.Panel1 is
        /// open; otherwise the state and layout stay unchanged. Freezing the whole form, when
        /// requested, suppresses redraw until all collapses are applied.
        /// </summary>
        private void toggleRightXmlPanel(object ti, SplitContainer scParent, SplitContainer scChild, int stateIndex, bool doFreeze)
        {
            if (doFreeze)
            {
                FlexPath.SlimFlex.freezeControl(this);
            }
            // Leaving Both reopens the parent's second panel, shows only the child's second panel
            // and records Panel1 as the hidden side.
            if (xmlPanelState[stateIndex] == PanelManagement.PanelState.Both)
            {
                scParent.Panel2Collapsed = false;
                scChild.Panel2Collapsed = false;
                scChild.Panel1Collapsed = true;
                xmlPanelState[stateIndex] = PanelManagement.PanelState.Panel1;
                UnHiddenButton(ti);
            }
            else if (xmlPanelState[stateIndex] == PanelManagement.PanelState.Panel2)
            {
                scChild.Panel2Collapsed = false;
                xmlPanelState[stateIndex] = PanelManagement.PanelState.None;
                UnHiddenButton(ti);
            }
            else if (xmlPanelState[stateIndex] == PanelManagement.PanelState.Panel1)
            {
                if (!scParent.Panel1Collapsed)
                {
                    scParent.Panel2Collapsed = true;
                    xmlPanelState[stateIndex] = PanelManagement.PanelState.Both;
                    HiddenButton(ti);
                }
            }
            else
            {
                scChild.Panel2Collapsed = true;
                xmlPanelState[stateIndex] = PanelManagement.PanelState.Panel2;
                HiddenButton(ti);
            }
            if (doFreeze)
            {
                FlexPath.SlimFlex.unFreezeControl(this);
                this.Refresh();
            }
        }
        /// <summary>
        /// Same two cycles as toggleRightXmlPanel, but for the child's first panel: None and Panel1
        /// alternate by collapsing and restoring scChild.Panel1, and Both and Panel2 alternate
        /// through scParent.Panel2. Only scParent is frozen, not the form.
        /// </summary>
        private void xpathToggleCentreXmlPanel(object ti, SplitContainer scParent, SplitContainer scChild, int stateIndex, bool doFreeze)
        {
            if (doFreeze)
            {
                FlexPath.SlimFlex.freezeControl(scParent);
            }
            if (xmlPanelState[stateIndex] == PanelManagement.PanelState.Both)
            {
                scParent.Panel2Collapsed = false;
                scChild.Panel1Collapsed = false;
                scChild.Panel2Collapsed = true;
                xmlPanelState[stateIndex] = PanelManagement.PanelState.Panel2;
                UnHiddenButton(ti);
            }
            else if (xmlPanelState[stateIndex] == PanelManagement.PanelState.Panel1)
            {
                scChild.Panel1Collapsed = false;
                // Restoring sets fixed widths: 197 for the parent split and the variables grid's
                // client width for the child split. Out-of-range splitter distances throw; these
                // are swallowed so the state still advances.
                try
                {
                    scParent.SplitterDistance = 197;
                    scChild.SplitterDistance = dataGridView3.ClientRectangle.Width;
                }
                catch
                {
                }
                xmlPanelState[stateIndex] = PanelManagement.PanelState.None;
                UnHiddenButton(ti);
            }
            else if (xmlPanelState[stateIndex] == PanelManagement.PanelState.Panel2)
            {
                if (!scParent.Panel1Collapsed)
                {
                    scParent.Panel2Collapsed = true;
                    xmlPanelState[stateIndex] = PanelManagement.PanelState.Both;
                    HiddenButton(ti);
                }
            }
            else
            {
                int widt = scChild.Panel1.Width;
                scChild.Panel1Collapsed = true;
                xmlPanelState[stateIndex] = PanelManagement.PanelState.Panel1;
                HiddenButton(ti);
            }
            if (doFreeze)
            {
                FlexPath.SlimFlex.unFreezeControl(scParent);
                scParent.Refresh();
            }
        }
        /// <summary>
        /// Same state cycle as xpathToggleCentreXmlPanel, with the form frozen. Restoring sets the
        /// parent split to 208 and leaves 208 pixels for the child's second panel; for example, a
        /// 900-pixel child gets a splitter distance of 692.
        /// </summary>
        private void toggleCentreXmlPanel(object ti, SplitContainer scParent, SplitContainer scChild, int stateIndex, bool doFreeze)
        {
            if (doFreeze)
            {
                FlexPath.SlimFlex.freezeControl(this);
            }

            if (xmlPanelState[stateIndex] == PanelManagement.PanelState.Both)
            {
                scParent.Panel2Collapsed = false;
                scChild.Panel1Collapsed = false;
                scChild.Panel2Collapsed = true;
                xmlPanelState[stateIndex] = PanelManagement.PanelState.Panel2;
                UnHiddenButton(ti);
            }
            else if (xmlPanelState[stateIndex] == PanelManagement.PanelState.Panel1)
            {
                scChild.Panel1Collapsed = false;
                try
                {
                    scParent.SplitterDistance = 208;
                    scChild.SplitterDistance = scChild.Width - 208;
                }
                catch
                {
                }
                xmlPanelState[stateIndex] = PanelManagement.PanelState.None;
                UnHiddenButton(ti);
            }
            else if (xmlPanelState[stateIndex] == PanelManagement.PanelState.Panel2)
            {
                if (!scParent.Panel1Collapsed)
                {
                    scParent.Panel2Collapsed = true;
                    xmlPanelState[stateIndex] = PanelManagement.PanelState.Both;
                    HiddenButton(ti);
                }
            }
            else
            {
                int widt = scChild.Panel1.Width-4;
                scChild.Panel1Collapsed = true;
                xmlPanelState[stateIndex] = PanelManagement.PanelState.Panel1;
                HiddenButton(ti);
            }
            // splitContainer11 is put back to 208 after every toggle while its first panel is
            // open, whatever branch ran above.
            if (scParent == splitContainer11)
            {
                if (!splitContainer11.Panel1Collapsed)
                {
                    try
                    {
                        splitContainer11.SplitterDistance = 208;
                    }
                    catch
                    {
                    }
                }
            }
            if (doFreeze)
            {
                FlexPath.SlimFlex.unFreezeControl(this);
                this.Refresh();
            }
        }
        private void button15_Click(object sender, EventArgs e)
        {
            ToggleRightVerticalPanel();
        }
        /// <summary>
        /// The bool stored in Tag records whether items open on single click (true) or double click
        /// (false), matching the image and tooltip.
        /// </summary>
        private void showMouseClicksButton(bool doSingle)
        {
            if (doSingle)
            {
                button43.Image = Resources.mouse_purple;
                toolTip1.SetToolTip(button43, "Open on single-click");
                button43.Tag = true;
            }
            else
            {
                button43.Image = Resources.mouse_double;
                toolTip1.SetToolTip(button43, "Open on double-click");
                button43.Tag = false;
            }
        }

        private void button63_Click(object sender, EventArgs e)
        {
            // Runs the leave handler before changing the toolbar stretch so the button's hover
            // state is reset.
            button63_MouseLeave(null, null);
            OptimisVarToolbarsStretch();
        }

        private static  void TabLabelHighlight(Label lbl)
        {
            lbl.BackColor = Color.FromArgb(120, 153, 207);
        }

        private void panel31_MouseEnter(object sender, EventArgs e)
        {
        }
        private void panel27_MouseLeave(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Only opens the tree panel, never closes it. The results grid is re-stretched when
        /// dataGridView2 is hosted in panel11.
        /// </summary>
        private void ShowTreePanel()
        {
            if (splitContainer3.Panel1Collapsed)
            {
                ToggleRightVerticalPanel();
                if (panel11.Controls.Contains(dataGridView2))
                {
                    AdjustResultsGridStretch();
                }
            }
        }
        /// <summary>
        /// button14 is visible only while the tree panel is collapsed. The line-number panel is
        /// repositioned after the collapse state changes, because its placement depends on that
        /// state.
        /// </summary>
        public void ToggleRightVerticalPanel()
        {
            FlexPath.SlimFlex.freezeControl(this);
            if (splitContainer3.Panel1Collapsed)
            {
                UnHighlightTreeViewPanel();
                splitContainer3.Panel1Collapsed = false;
                button14.Visible = false;
            }
            else
            {
                UnHighlightTreeViewPanel();
                splitContainer3.Panel1Collapsed = true;
                button14.Visible = true;
            }
            RepositionLineNumberPanel();
            FlexPath.SlimFlex.unFreezeControl(this);
            this.Refresh();
        }
        /// <summary>
        /// Picks a host for panel32. With the tree panel open, it goes there. With the tree panel
        /// collapsed, it goes to splitContainer4.Panel2 if that panel is shown and at least 200
        /// wide. Otherwise it goes to splitContainer9's second panel, or its first when the second
        /// is collapsed. For example, a collapsed tree with a 150-pixel splitContainer4.Panel2
        /// sends it to splitContainer9.
        /// </summary>
        private void RepositionLineNumberPanel()
        {
            SplitterPanel sp = null;
            if (splitContainer3.Panel1Collapsed)
            {
                if (splitContainer2.Panel2Collapsed || (splitContainer4.Panel2.Width < 200))
                {
                    if (splitContainer9.Panel2Collapsed)
                    {
                        sp = splitContainer9.Panel1;
                    }
                    else
                    {
                        sp = splitContainer9.Panel2;
                    }
                }
                else
                {
                    sp = splitContainer4.Panel2;
                }
            }
            else
            {
                sp = splitContainer3.Panel1;
            }
            if (sp != null)
            {
                // The containment check avoids re-adding a panel that is already there; Add moves
                // it from any previous parent.
                if (!sp.Controls.Contains(panel32))
                {
                    sp.Controls.Add(panel32);
                }
            }
        }
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Only user selection in the focused tree drives the editor, so selections made from
            // code while the tree is not focused are not echoed back.
            if (treeView1.Focused)
            {
                xmlEditor.HideBox();
                xmlEditor.SelectFromTreeNode(e.Node);
            }
        }
        public bool IgnoreAttributeGridSelChange
        {
            get { return ignoreAttributeGridSelChange; }
            set { ignoreAttributeGridSelChange = value; }
        }
        /// <summary>
        /// Selecting an attribute row selects that attribute's text in the editor, shows its XPath
        /// with the predicate and applies yellow highlighting. The grid must have focus and the
        /// ignore flag must be off. Any exception is swallowed.
        /// </summary>
        private void dataGridView4_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                if ((dataGridView4.SelectedCells.Count > 0) && !ignoreAttributeGridSelChange && dataGridView4.Focused)
                {
                    int selRowIndex = GetSelectedAttributeRowIndex();
                    // The last row is a summary; selecting it only clears the yellow highlighting.
                    if (selRowIndex < (dataGridView4.Rows.Count - 1))//ignore summary row
                    {
                        MyInkedit mie = (MyInkedit)xmlEditor.RichXmlBox;
                        // Painting is inhibited and the box is tagged "x" while the selection is
                        // rebuilt; the finally block undoes both even if a step throws.
                        mie.InhibitPaint = true;
                        xmlEditor.RichXmlBox.Tag = "x";
                        int sp = 0; int ep = 0;
                        try
                        {
                        xmlEditor.SFlex.UnhighlightAttribute();
                        xmlEditor.SFlex.TreeInstance.SelectedAttributeProperties = (FlexPath.AttributeProperties.XmlAttItem)dataGridView4.Rows[GetSelectedAttributeRowIndex()].Cells[6].Value;
                        string predicateText = xmlEditor.SFlex.TreeInstance.PredicateText;
                        int adjustment = xmlEditor.SelectedLineCharPos - 1;
                        // Column 0 and column 1 hold the attribute's start and end offsets within
                        // the selected line. The -1 and +1 cancel, so the result is
                        // SelectedLineCharPos plus the offset. For example, a line position of 120
                        // with offsets 5 and 12 selects 125 to 132, a length of 7.
                        sp = adjustment + Convert.ToInt32(dataGridView4.Rows[selRowIndex].Cells[0].Value) + 1;
                        ep = adjustment + Convert.ToInt32(dataGridView4.Rows[selRowIndex].Cells[1].Value) + 1;
                        FlexPath.SlimFlex.freezeControl(xmlEditor.RichXmlBox);
                        flexController.ClearYellowHighlighting();
                        flexController.DoScrollNoFreeze(sp, ep);
                        xmlEditor.RichXmlBox.Select(sp, ep - sp);
                        XPathLocationBox.Text = xmlEditor.CurrentXPathLocation + predicateText;
                        xmlEditor.SFlex.ColorXPathLocationBox();
                        flexController.HighlightWithYellow();
                        }
                        finally
                        {
                        FlexPath.SlimFlex.unFreezeControl(xmlEditor.RichXmlBox);
                        mie.InhibitPaint = false;
                        xmlEditor.RichXmlBox.Refresh();
                        xmlEditor.RichXmlBox.Tag = "";
                        }
                    }
                    else
                    {
                        flexController.ClearYellowHighlighting();
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Returns the row of the first selected cell, or -1 when nothing is selected or reading
        /// the selection throws.
        /// </summary>
        private int GetSelectedAttributeRowIndex()
        {
            int selRowIndex = -1;
            try
            {
                if (dataGridView4.SelectedCells.Count > 0)
                {
                    selRowIndex = dataGridView4.SelectedCells[0].RowIndex;
                }
            }
            catch { }
            return selRowIndex;
        }

        private void toolStripButton6_Click(object sender, EventArgs e)
        {
            CollapseTreeNodes();
        }
        /// <summary>
        /// Collapse(false) also collapses every descendant, so the expansion counter restarts at 0.
        /// </summary>
        private void CollapseTreeNodes()
        {
            if (treeView1.Nodes.Count > 0)
            {
                treeView1.Nodes[0].Collapse(false);
            }
            elementTreeExpansion = 0;
        }
        /// <summary>
        /// A level of 1 expands only the root node. BeginUpdate and EndUpdate suppress repainting
        /// while it runs.
        /// </summary>
        public void ExpandTreeNodesToDefault()
        {
            int defaultLevel = 1;
            if (treeView1.Nodes.Count > 0)
            {
                treeView1.BeginUpdate();
                ExpandTreeNodes(defaultLevel, treeView1.Nodes[0]);
                treeView1.Nodes[0].EnsureVisible();
                treeView1.EndUpdate();
                elementTreeExpansion = defaultLevel;
            }
        }
        /// <summary>
        /// Expands nextNode and recurses into its children while more than one level remains, so a
        /// depth of n opens n levels: 1 opens only the node and 2 opens it and its children.
        /// Application.DoEvents runs before children 0, 3, 6 and so on to keep the window
        /// responding during large expansions.
        /// </summary>
        private void ExpandTreeNodes(int requiredNestedIncrease, TreeNode nextNode)
        {
            if (nextNode == null)
                return;
            nextNode.Expand();
            if ((requiredNestedIncrease - 1) > 0)
            {
                for (int nextChild = 0; nextChild < nextNode.Nodes.Count; nextChild++)
                {
                    if ((nextChild % 3) == 0)
                    {
                        Application.DoEvents();
                    }
                    ExpandTreeNodes(requiredNestedIncrease - 1, nextNode.Nodes[nextChild]);
                }
            }
        }
        private void toolStripButton5_Click(object sender, EventArgs e)
        {
            ExpandTreeNodes();
        }
        /// <summary>
        /// Each call opens one more level than the last, starting from the counter; after the
        /// default level 1, the next call expands to depth 2. expandingTreeNodes is set for the
        /// duration.
        /// </summary>
        private void ExpandTreeNodes()
        {
            if (treeView1.Nodes.Count > 0)
            {
                elementTreeExpansion++;
                expandingTreeNodes = true;
                ExpandTreeNodes(elementTreeExpansion, treeView1.Nodes[0]);
                expandingTreeNodes = false;
            }
        }
        private void dataGridView4_DoubleClick(object sender, EventArgs e)
        {
            // The selected row is read before the library tab is shown, and that value is what the
            // controller receives.
            int selectedRowIndex = GetSelectedAttributeRowIndex();
            // The path is saved into the XPath library, which is set up when its tab is first shown.
            label44_Click(label44, null);
            flexController.attributesGrid4_DoubleClick(selectedRowIndex, toolStripMenuItem3.Checked);
        }
        /// <summary>
        /// Enter acts like a double-click on the attribute grid, and focus is put back on the grid
        /// afterwards.
        /// </summary>
        private void ShowSelectedNode(KeyEventArgs e)
        {
            if ((e.KeyCode == Keys.Enter))
            {
                e.Handled = true;
                dataGridView4_DoubleClick(null, null);
                dataGridView4.Focus();
            }
        }
        private void dataGridView4_KeyDown(object sender, KeyEventArgs e)
        {
            ShowSelectedNode(e);
        }
        private void dataGridView4_Leave(object sender, EventArgs e)
        {
            dataGridView4.ClearSelection();
        }
        private void dataGridView4_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            // Every row paint recolours the whole attribute grid through ExpressionHandler.
            ExpressionHandler.ReColorAttributeGrid(dataGridView4);
        }
        /// <summary>
        /// Trace mode is switched off before the context changes. Each tree node's Name holds an
        /// integer node index, which is turned into an XPath location and set as the new context. A
        /// missing selection or a non-numeric name throws and is ignored.
        /// </summary>
        private void treeView1_DoubleClick(object sender, EventArgs e)
        {
            if (chkIsTrace.Checked)
            {
                chkIsTrace.Checked = false;
            }
            try
            {
                TreeNode tn = treeView1.SelectedNode;
                int ni = Convert.ToInt32(tn.Name);
                string xpl = xmlEditor.XPathLocationFromNodeIndex(ni);
                flexController.newXpathContext(xpl, false);
                checkBox4.Checked = true;
                flexController.FillContextNodeList();
            }
            catch { }
        }

        private void toolStripButton7_Click(object sender, EventArgs e)
        {
            SetContextFromTreeNode();
        }
        /// <summary>
        /// Resets the XPath context to the root "/", refills the context node list only when the
        /// XPath editor is empty, and unchecks checkBox4.
        /// </summary>
        private void SetContextFromTreeNode()
        {
            try
            {
                flexController.newXpathContext("/", false);
                if (richTextBox3.Text == "")
                {
                    flexController.FillContextNodeList();
                }
                checkBox4.Checked = false;
            }
            catch { }
        }
        private void treeView1_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Character 13 is Enter; it is consumed and handled as a double-click on the tree.
            if (e.KeyChar == (char)13)
            {
                e.Handled = true;
                treeView1_DoubleClick(null, null);
                treeView1.Focus();
            }
        }



        #region "XPath Editor"

        /// <summary>
        /// Switching the highlight off restores only button2; button24 keeps whatever colour it was
        /// given.
        /// </summary>
        public void HighlightXPathRefreshButton(bool doHighlight)
        {
            if (!doHighlight)
            {
                button2.BackColor = Color.FromArgb(140, 160, 190);
            }
            else
            {
                button2.BackColor = Color.LemonChiffon;
                button24.BackColor = Color.DarkRed;
            }
        }

        /// <summary>
        /// Editing the expression first brings the XPath results grid back if another view is in
        /// panel2. The controller reports whether the caret is inside quotes, and that drives the
        /// refresh button highlight.
        /// </summary>
        private void richTextBox3_TextChanged(object sender, EventArgs e)
        {
            if (!panel2.Contains(dataGridView1))
            {
                EnsureXPathResultsShown();
            }
            bool isWithinQuotes;
            flexController.XpathEditor_TextChanged(out isWithinQuotes);
            HighlightXPathRefreshButton(isWithinQuotes);
        }

        private void richTextBox3_SelectionChanged(object sender, EventArgs e)
        {
            // A tag of "x" or an unfocused box means the change came from code, so nothing runs.
            if ((richTextBox3.Tag == "x") || !richTextBox3.Focused)
                return;
            flexController.XpathEditor_SelectionChanged();
            string functionName;
            bool callingItem;
            // Both branches fetch function help the same way. The first applies when no function
            // list item is selected and no forwarded key-down is in progress; the second applies
            // when Functions is not the active mode.
            if ((listView5.SelectedItems.Count == 0) && !isKeyDownActionBusy)
            {
                callingItem = false;
                functionName = flexController.GetFunctionHelpName();
                if (flexController.IsStringFunction(functionName))
                {
                    updateAnyFunctionHelp(functionName);
                }
            }
            else if (activeIntelliMode != IntelliMode.Functions)
            {
                callingItem = false;
                functionName = flexController.GetFunctionHelpName();
                if (flexController.IsStringFunction(functionName))
                {
                    updateAnyFunctionHelp(functionName);
                }
            }
            // Tag is "" after richTextBox3_Enter. With tracing on, focus moves to the trace slider
            // before debug mode starts.
            if ((chkIsTrace.Checked) && (richTextBox3.Tag.ToString() == ""))
            {
                if (richTextBox3.Focused)
                {
                    trackBar1.Select();
                }
                flexController.StartDebugMode(false);
            }
        }

        public CheckBox ChkIsTrace
        {
            get { return chkIsTrace; }
        }

        public bool IsNamespaceResetButtonVisible
        {
            get { return button34.Enabled; }
        }
        public void HideNamespaceResetBtn()
        {
            button34.Enabled = false;
        }
        public void ShowNamespaceResetBtn()
        {
            button34.Enabled = true;
        }
        private void richTextBox3_KeyDown(object sender, KeyEventArgs e)
        {
            // A lone Ctrl press does nothing, so it is not forwarded to the controller.
            if (e.KeyCode == Keys.ControlKey)
            {

            }
            else
            {
                if ((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.Return))
                {
                    e.Handled = true;
                    // SuppressKeyPress stops Ctrl+Enter from inserting a line break before the
                    // expression runs.
                    e.SuppressKeyPress = true;
                    RunExpression();
                }
                else if ((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.H))
                {
                    LaunchFunctionHelp();
                }
                else
                {
                    // The busy flag lets richTextBox3_SelectionChanged skip its no-selection help
                    // lookup while the controller handles the key.
                    isKeyDownActionBusy = true;
                    flexController.XPathEditorBox1_KeyDown(chkIsTrace.Checked, e);
                    isKeyDownActionBusy = false;
                }
            }
        }

        private void richTextBox3_Enter(object sender, EventArgs e)
        {
            // Entering the box makes this form the current editor in the static Form1 field and
            // resets the tag checked by the selection handler.
            Form1.CurrentXmlEditor = this;
            richTextBox3.Tag = "";
        }
        private void richTextBox3_DoubleClick(object sender, EventArgs e)
        {
            // The double-click has selected a word in the focused box. Under Mono the box paints that
            // selection while the trace replaces its RTF, so it is collapsed to its start first.
            richTextBox3.SelectionLength = 0;
            // Checking the box before focusing the slider makes trackBar1_Enter return early, so
            // debug mode is not started there with true.
            chkIsTrace.Checked = true;
            trackBar1.Select();
        }

        public XmlFormType TypeOfForm
        {
            // The controller's instance position is cast directly to XmlFormType, so the two must
            // keep the same numbering.
            get { return (XmlFormType)flexController.InstancePosition; }
        }
        /// <summary>
        /// Entering the slider turns tracing on and starts debug mode with true, unless tracing is
        /// already on.
        /// </summary>
        private void trackBar1_Enter(object sender, EventArgs e)
        {
            if (chkIsTrace.Checked)
                return;
            chkIsTrace.Checked = true;
            flexController.StartDebugMode(true);
        }
        private void trackBar1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                chkIsTrace.Checked = false;
            }
        }
        /// <summary>
        /// The slider value is passed straight to the controller as the trace position.
        /// </summary>
        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            flexController.TraceXpathLocation(trackBar1.Value);
        }
        private void listView5_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The second list entry identifies which function set is loaded. Help is refreshed
            // only when that entry agrees with the XPath setting: "adjust-dateTime-to-timezone"
            // with a non-version1 setting, or "ceiling" with version1.
            if (listView5.SelectedItems.Count > 0)
            {
                if (listView5.Items.Count > 1)
                {
                    if (listView5.Items[1].Text == "adjust-dateTime-to-timezone")
                    {
                        if (flexController.XPathSetting != FlexPath.SlimFlex.XPathType.version1)
                        {
                            updateAnyFunctionHelp();
                        }
                    }
                    else if (listView5.Items[1].Text == "ceiling")
                    {
                        if (flexController.XPathSetting == FlexPath.SlimFlex.XPathType.version1)
                        {
                            updateAnyFunctionHelp();
                        }
                    }
                }
            }
        }
        #endregion
        public ContextMenuStrip GroupContextMenu { get { return contextMenuStrip3; } }
        /// <summary>
        /// button1_Click acts only when button1 has focus, so focus is set first. If the button
        /// cannot take focus, nothing is saved.
        /// </summary>
        public void SaveCurrentXPath()
        {
            button1.Focus();
            button1_Click(null, null);
        }
 
        private void button1_Click(object sender, EventArgs e)
        {
            if (button1.Focused)
            {
                // As with the attribute double-click, the library tab is shown before the
                // expression is saved.
                label44_Click(label44, null);
                flexController.SaveExpression();
            }
        }

        /// <summary>
        /// Exceptions from a group change are swallowed, so a failed switch leaves the buttons as
        /// they were.
        /// </summary>
        private void toolStripComboBox1_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                NewVarComboGroupSelected();
            }
            catch
            {
            }
        }
        private void NewVarComboGroupSelected()
        {
            flexController.ChangeGroupSelection();
            // The "Recycle Bin" group shows buttons 26, 23 and 31 and hides the rest. Other groups
            // show 25 and 32, plus 27 or 28 depending on filterGlobals, so exactly one of those
            // two is visible.
            if (SelectedGroupText == "Recycle Bin")
            {
                button25.Visible = false;
                button26.Visible = true;
                button23.Visible = true;
                button27.Visible = false;
                button28.Visible = false;
                button32.Visible = false;
                button31.Visible = true;
            }
            else
            {
                button25.Visible = true;
                button26.Visible = false;
                button23.Visible = false;
                if (filterGlobals)
                {
                    button27.Visible = true;
                    button28.Visible = false;
                }
                else
                {
                    button28.Visible = true;
                    button27.Visible = false;
                }
                button32.Visible = true;
                button31.Visible = false;
            }
            dataGridView3.Focus();
        }
        private void dataGridView3_SelectionChanged(object sender, EventArgs e)
        {
            // Only selection changes made while the grid has focus reach the controller.
            if (dataGridView3.Focused)
            {
                flexController.VariablesGrid_SelectionChange();
            }
        }
        private void dataGridView3_DoubleClick(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Opens the XPath editor if it is hidden, then loads column 3 of the clicked row into it.
        /// A header double-click (RowIndex -1) or an empty cell throws and is ignored.
        /// </summary>
        private void dataGridView3_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                bool isXEditVisible;
                bool isRequestPanelVisible = false;
                isXEditVisible = false;
                isXEditVisible = IsXPathEditVisible(isXEditVisible);
                if (!isXEditVisible)
                {
                    button5_Click(null, null);//expand XPath Editor
                    toolStripLabel5_Click(null, null);
                }
                int colIndex = e.ColumnIndex;

                richTextBox3.Text = dataGridView3.Rows[e.RowIndex].Cells[3].Value.ToString();
            }
            catch { }
        }
        private void dataGridView3_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // The guard skips header and empty-grid events; column 1 holds the variable name and
            // column 2 its expression, both handed to a timer.
            if ((dataGridView3.Rows.Count > 0) && (e.RowIndex > -1))
            {
                string varName = dataGridView3.Rows[e.RowIndex].Cells[1].Value.ToString();
                string varExpression = dataGridView3.Rows[e.RowIndex].Cells[2].Value.ToString();
                InitTimerSelectVarGrid(varName, varExpression);
            }
        }

        /// <summary>
        /// Static, so the flag is shared by every XmlForm instance.
        /// </summary>
        public static bool InhibitDataBindingCompleteHandler
        {
            get { return inhibitDataBindingCompleteHandler; }
            set { inhibitDataBindingCompleteHandler = value; }
        }
        private void dataGridView3_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            flexController.UpdateVariableTable();
        }
        private void dataGridView3_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Handling DataError replaces the grid's default error dialog with this message.
            MessageBox.Show("Data Integrity Problem, check for duplicate Variable Name", "Data Integrity", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        private void dataGridView3_KeyUp(object sender, KeyEventArgs e)
        {
            // Delete starts the delete timer and records that the key was pressed.
            if (e.KeyCode == Keys.Delete)
            {
                LoadDeleteExprnTimer();
                varDeletePressed = true;
            }
        }

        private void toolStripButton11_Click(object sender, EventArgs e)
        {
            // The controller moves the selected variable rows; true is passed as its only
            // argument.
            flexController.MoveSelectedRows(true);
        }
        public Label expectedLabel
        {
            get { return label34; }
        }
    }
}
