/*
 * Handles the XmlForm events around its data grids, the find and replace boxes, the intellisense
 * mode labels and the panel highlights, and hands nearly all real work to flexController. Several
 * handlers do not act at once: they start a one-shot Windows Forms timer whose Tick stops it first
 * and then does the work on a later turn of the message loop. A grid's Tag is set to "x" during
 * changes made from code, and flags such as ignoreFindTextIsDirty and skipNamespaceGridChange stop
 * handlers from re-entering themselves. Saving namespaces relies on an order of calls:
 * dataGridView1_Leave records the selected row indices, and saveNamespace later reads that record
 * instead of the live selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Management;
using System.Threading;

namespace XmlTester
{
    public partial class XmlForm : Form
    {



        #region misc

        /// <summary>
        /// Creates the timer once and reuses it after that. Starting a Forms timer that is already
        /// running does not restart its 100 ms countdown, so several calls within that window lead
        /// to a single Tick.
        /// </summary>
        private void LoadDeleteExprnTimer()
        {
            if (eprnTimer == null)
            {
                eprnTimer = new System.Windows.Forms.Timer();
                eprnTimer.Tick += new EventHandler(eprnTimer_Tick);
                eprnTimer.Interval = 100;
            }
            eprnTimer.Start();
        }

        private void eprnTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped before any work, so each Start produces exactly one Tick.
            eprnTimer.Stop();
            // This branch covers every group except the one whose text is "Recycle Bin", so the
            // two branches below run only in that group.
            if (SelectedGroupText != "Recycle Bin")
            {
                flexController.MoveSelectedRows(true);
            }
            else if (varDeletePressed && SelectedGroupText == "Recycle Bin")
            {
                flexController.DeleteSelectedRows();
            }
            else
            {
                // The Tag is "x" only while the selection is being cleared. A selection handler
                // that tests for an empty Tag, as dataGridView5_SelectionChanged does for its own
                // grid, can then ignore a change made from code.
                dataGridView3.Tag = "x";
                dataGridView3.ClearSelection();
                dataGridView3.Tag = "";
            }
        }

        private void toolStripButton32_Click(object sender, EventArgs e)
        {
            if (SelectedGroupText == "Recycle Bin")
            {
                flexController.DeleteRecycleBin();
            }
        }

        private void OptimisVarToolbarsStretch()
        {
            OptimisVarToolbarsStretch(true);
        }

        public void ShowXPathVarValue2()
        {
            checkBox6.Visible = true;
            label3.Visible = true;
            label4.Visible = true;
        }

        public bool IsValue2VariableShown
        {
            get
            {
                return checkBox6.Checked;
            }
        }

        /// <summary>
        /// Picks the variable grid's columns and the tableLayoutPanel2 column widths from the
        /// grid's client width. Pass doFreeze as false when the caller already holds the form
        /// frozen. For example, at a width of 500 with button24 visible, Group, Comment and Value
        /// are shown, column 1 gets a fixed 244 px and column 2 takes the rest. At 430 or less only
        /// Value is shown, column 1 takes all the space and column 2 is zero wide.
        /// </summary>
        public void OptimisVarToolbarsStretch(bool doFreeze)
        {
            if (flexController != null)
            {
                if (doFreeze)
                {
                    // Each freezeControl has a matching unFreezeControl below, so the form
                    // repaints once with the final layout instead of after each change.
                    FlexPath.SlimFlex.freezeControl(this);
                }
                if (dataGridView3.ClientRectangle.Width > 430)
                {
                    flexController.ChangeVarFieldsShown(ExpressionTableFlags.Group | ExpressionTableFlags.Comment | ExpressionTableFlags.Value);
                    // The checkbox handlers are called with null arguments so that column
                    // visibility matches the current checkbox states once the field set has
                    // changed.
                    chkExpression_CheckedChanged(null, null);
                    chkGroup_CheckedChanged(null, null);
                    chkContext_CheckedChanged(null, null);
                    checkBox6_CheckedChanged(null, null);
                    if (button24.Visible)
                    {
                        tableLayoutPanel2.ColumnStyles[1] = new ColumnStyle(SizeType.Absolute, 244f);
                        tableLayoutPanel2.ColumnStyles[2] = new ColumnStyle(SizeType.Percent, 100f);
                    }
                    else
                    {
                        tableLayoutPanel2.ColumnStyles[1] = new ColumnStyle(SizeType.Absolute, 200f);
                        tableLayoutPanel2.ColumnStyles[2] = new ColumnStyle(SizeType.Percent, 100f);
                    }
                }
                else
                {
                    flexController.ChangeVarFieldsShown(ExpressionTableFlags.Value);
                    tableLayoutPanel2.ColumnStyles[1] = new ColumnStyle(SizeType.Percent, 100f);
                    tableLayoutPanel2.ColumnStyles[2] = new ColumnStyle(SizeType.Absolute, 0f);
                }
                AdjustResultsGridStretch();
                if (doFreeze)
                {
                    FlexPath.SlimFlex.unFreezeControl(this);
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Stretch is chosen only when both conditions hold. For example, a grid 500 px wide whose
        /// XPathSetting is version1 gets false, and one 380 px wide gets false whatever the
        /// setting. The result is passed to StyleResultsGrid and also returned.
        /// </summary>
        private bool AdjustResultsGridStretch()
        {
            bool stretch = false;
            if (dataGridView2.ClientRectangle.Width > 400 && flexController.XPathSetting != FlexPath.SlimFlex.XPathType.version1)
            {
                stretch = true;
            }
            flexController.StyleResultsGrid(stretch);
            return stretch;
        }

        public bool TextViewContainsResults
        {
            get
            {
                // Control.Contains is true while dataGridView2 is a child or descendant of
                // panel11, so the answer follows wherever the results grid is currently placed.
                return panel11.Contains(dataGridView2);
            }
        }

        private void toolStripButton33_Click(object sender, EventArgs e)
        {
            flexController.MoveSelectedRows(false);
        }

        /// <summary>
        /// An empty handler still matters: when a DataError handler exists, DataGridView does not
        /// show its own error dialog, so data errors in this grid pass silently.
        /// </summary>
        private void dataGridView2_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        /// <summary>
        /// Clears the selection when focus leaves the grid, so the highlight shows only in the grid
        /// being used.
        /// </summary>
        private void dataGridView2_Leave(object sender, EventArgs e)
        {
            dataGridView2.ClearSelection();
        }

        private void dataGridView2_KeyDown(object sender, KeyEventArgs e)
        {
            initGridKeyDownTimer((DataGridView)sender, e);
        }

        /// <summary>
        /// Debounces navigation keys. Stop followed by Start restarts the 50 ms countdown, so when
        /// a key repeats every 30 ms only one Tick fires, 50 ms after the last press. The grid that
        /// received the key is stored in keydownGrid for that Tick.
        /// </summary>
        public void initGridKeyDownTimer(DataGridView inDgv, KeyEventArgs e)
        {
            // Reset on every key, including keys that do not start the timer.
            resetSelectionIndex = -1;
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Right || e.KeyCode == Keys.Left || e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown)
            {
                keydownGrid = inDgv;
                if (gridTimer == null)
                {
                    gridTimer = new System.Windows.Forms.Timer();
                    gridTimer.Tick += new EventHandler(gridTimer_Tick);
                    gridTimer.Interval = 50;
                }
                gridTimer.Stop();
                gridTimer.Start();
            }
        }

        private void gridTimer_Tick(object sender, EventArgs e)
        {
            gridTimer.Stop();
            // The selection handlers below may update the XML editor, so its box is frozen around
            // them and refreshed once at the end.
            FlexPath.SlimFlex.freezeControl(xmlEditor.RichXmlBox);
            if (keydownGrid == dataGridView2)
            {
                dataGridView2_SelectionChanged(null, null);
            }
            else if (keydownGrid == dataGridView5)
            {
                dataGridView5_SelectionChanged(null, null);
            }
            else if (keydownGrid == dataGridView7)
            {
                dataGridView7_SelectionChanged(null, null);
            }
            FlexPath.SlimFlex.unFreezeControl(xmlEditor.RichXmlBox);
            xmlEditor.RichXmlBox.Refresh();
        }

        private void dataGridView2_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Sends the Tick to whichever of the three grids has focus at that moment and then clears
        /// timer1Activated. If no grid has focus, only the flag is cleared.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Stop();
            if (dataGridView2.Focused)
            {
                dataGridView2_SelectionChanged(null, null);
            }
            else if (dataGridView5.Focused)
            {
                dataGridView5_SelectionChanged(null, null);
            }
            else if (dataGridView7.Focused)
            {
                dataGridView7_SelectionChanged(null, null);
            }
            timer1Activated = false;
        }

        private void dataGridView2_MouseDown(object sender, MouseEventArgs e)
        {
            mouseDown = true;
        }

        /// <summary>
        /// navigateToOtherPaneRowIndex marks a row whose background was changed. Once the selection
        /// moves to a different row, the row's default back color is restored and the index returns
        /// to -1. For example, with the index at 5 and row 2 selected, row 5 is reset. If the grid
        /// now has 5 or fewer rows, the index stays as it is.
        /// </summary>
        private void dataGridView2_SelectionChanged(object sender, EventArgs e)
        {
            if (navigateToOtherPaneRowIndex > -1)
            {
                if (dataGridView2.SelectedCells.Count > 0)
                {
                    if (dataGridView2.SelectedCells[0].RowIndex != navigateToOtherPaneRowIndex)
                    {
                        if (navigateToOtherPaneRowIndex < dataGridView2.Rows.Count)
                        {
                            dataGridView2.Rows[navigateToOtherPaneRowIndex].DefaultCellStyle.BackColor = dataGridView2.DefaultCellStyle.BackColor;
                            navigateToOtherPaneRowIndex = -1;
                        }
                    }
                }
            }
            // Reports to flexController only while this grid has focus, including when
            // gridTimer_Tick or timer1_Tick calls this handler with null arguments. mouseDown
            // tells the controller whether a mouse press was seen.
            if (dataGridView2.Focused && dataGridView2.SelectedCells.Count > 0)
            {
                flexController.dgvResults2_SelectionChanged(mouseDown, true);
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            RunExpression();
        }

        /// <summary>
        /// Any exception from DoExpression is caught and discarded, so a failing expression leaves
        /// the form as it was and shows no message here.
        /// </summary>
        public void RunExpression()
        {
            try
            {
                flexController.DoExpression(false);
            }
            catch
            {
            }
        }

        private void toolStripButton26_Click(object sender, EventArgs e)
        {
        }

        public void UpdateXPathLibraryLabels(string fullPath)
        {
            // The label shows only the file name and the tooltip holds the full path. For example,
            // "C:\data\lib.xml" shows as "File: lib.xml".
            label13.Text = "File: " + Path.GetFileName(fullPath);
            toolTip1.SetToolTip(label13, fullPath);
        }

        private void toolStripButton28_Click(object sender, EventArgs e)
        {
        }

        private void listView5_Click(object sender, EventArgs e)
        {
            flexController.IntellisenseList_Click(chkIsTrace.Checked);
        }

        /// <summary>
        /// Turning trace on shows the track bar, starts debug mode and moves focus to the track
        /// bar. Turning it off reverses each step and moves focus back to the expression box
        /// richTextBox3.
        /// </summary>
        private void chkIsTrace_CheckedChanged(object sender, EventArgs e)
        {
            if (chkIsTrace.Checked)
            {
                ShowXPathTracker();
                flexController.StartDebugMode(true);
                trackBar1.Focus();
            }
            else
            {
                HideXPathTracker();
                flexController.LeaveDebugMode();
                richTextBox3.Focus();
            }
        }

        public void DebuggerToggle()
        {
            chkIsTrace.Checked = true;
            // CheckedChanged is raised only when the value actually changes, so the handler is
            // called directly. This makes the debug steps run even when the box was already
            // checked.
            chkIsTrace_CheckedChanged(null, null);
        }

        private void ShowXPathTracker()
        {
            trackBar1.Visible = true;
        }

        private void HideXPathTracker()
        {
            trackBar1.Visible = false;
        }

        private void toolStripButton37_Click(object sender, EventArgs e)
        {
            EnsureXPathResultsShown();
        }

        /// <summary>
        /// Public so that other code can also stop dataGridView5_SelectionChanged from rerunning
        /// the search.
        /// </summary>
        public bool IgnoreFindTextIsDirty
        {
            get
            {
                return ignoreFindTextIsDirty;
            }
            set
            {
                ignoreFindTextIsDirty = value;
            }
        }

        /// <summary>
        /// Runs only when the grid's Tag is "" and the find-and-replace code is not updating. If
        /// the find text has changed since the last search, the search is run again and the user's
        /// row and scroll position are put back. The controller is then told about the selection.
        /// Any exception in the whole handler is discarded.
        /// </summary>
        private void dataGridView5_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                if (Equals(dataGridView5.Tag, "") && !xmlEditor.FindAndReplaceIsUpdating)
                {
                    if (XmlEditorClass.FindTextIsDirty && !ignoreFindTextIsDirty && dataGridView5.SelectedRows.Count > 0)
                    {
                        // Set before the search is rerun because the rerun changes this grid's
                        // selection and calls this handler again. The flag makes that nested call
                        // skip the rerun.
                        ignoreFindTextIsDirty = true;
                        int firstDisplayedIndex = dataGridView5.FirstDisplayedScrollingRowIndex;
                        int selectedIndex = dataGridView5.SelectedRows[0].Index;
                        FlexPath.SlimFlex.freezeControl(this);
                        try
                        {
                            toolStripButton43_Click(null, null);
                            // The earlier indices are restored only if they still fit the new
                            // rows. For example, with row 12 selected and row 8 first shown, a new
                            // result of 10 rows keeps the scroll at 8 but selects nothing.
                            if (selectedIndex > -1 && selectedIndex < dataGridView5.Rows.Count)
                            {
                                dataGridView5.Rows[selectedIndex].Selected = true;
                            }
                            if (firstDisplayedIndex > -1 && firstDisplayedIndex < dataGridView5.Rows.Count)
                            {
                                dataGridView5.FirstDisplayedScrollingRowIndex = firstDisplayedIndex;
                            }
                        }
                        catch
                        {
                        }
                        FlexPath.SlimFlex.unFreezeControl(this);
                        this.Refresh();
                        ignoreFindTextIsDirty = false;
                    }
                    if (dataGridView5.SelectedRows.Count > 0)
                    {
                        // Unlike the results grid, this call passes false as the second argument
                        // and needs only a selected row, not focus.
                        flexController.dgvResults2_SelectionChanged(mouseDown, false);
                    }
                }
            }
            catch
            {
            }
        }

        private void dataGridView5_Leave(object sender, EventArgs e)
        {
        }

        private void dataGridView5_Enter(object sender, EventArgs e)
        {
            // Entering the grid runs the selection logic, so a changed find text is searched again
            // as soon as the grid gets focus.
            dataGridView5_SelectionChanged(null, null);
        }

        private void lblTabRegex_Click(object sender, EventArgs e)
        {
            // This is the only call in this file that passes -1 as the second argument; the other
            // searches pass 0.
            ShowRegexResults(textBox2.Text, -1);
            // findXPathResultsText is the text the find box holds in its other mode, and that text
            // goes to button53 instead of the focus and select-all below.
            if (textBox2.Text == findXPathResultsText)
            {
                button53_Click(null, null);
            }
            else
            {
                textBox2.Focus();
                textBox2.SelectAll();
            }
        }

        private void toolStripLabel2_Click_1(object sender, EventArgs e)
        {
            EnsureXPathResultsShown();
        }

        /// <summary>
        /// toolStripButton23 and toolStripButton24 swap visibility with each other, so only one of
        /// the pair is shown. Clicking one sets isCaseSensitive and reruns the search.
        /// </summary>
        private void toolStripButton23_Click(object sender, EventArgs e)
        {
            toolStripButton23.Visible = false;
            toolStripButton24.Visible = true;
            isCaseSensitive = true;
            ShowRegexResults(textBox2.Text, 0);
        }

        private void toggleCaseSensitivity_Click(object sender, EventArgs e)
        {
            // The flag is flipped here, but ShowCaseSensitivity sets the tooltip from
            // ckbCaseSensitiveOn.Checked, not from this flag.
            isCaseSensitive = !isCaseSensitive;
            ShowCaseSensitivity();
            ShowRegexResults(textBox2.Text, 0);
        }

        private void ShowCaseSensitivity()
        {
            if (ckbCaseSensitiveOn.Checked)
            {
                // When the checkbox's top-level control is FindHost, the tooltip is set through
                // FindHost.HostToolTip; otherwise the form's toolTip1 is used.
                if (ckbCaseSensitiveOn.TopLevelControl == FindHost)
                {
                    FindHost.HostToolTip.SetToolTip(ckbCaseSensitiveOn, "Case sensitivity: On");
                }
                else
                {
                    toolTip1.SetToolTip(ckbCaseSensitiveOn, "Case sensitivity: On");
                }
            }
            else
            {
                if (ckbCaseSensitiveOn.TopLevelControl == FindHost)
                {
                    FindHost.HostToolTip.SetToolTip(ckbCaseSensitiveOn, "Case sensitivity: Off");
                }
                else
                {
                    toolTip1.SetToolTip(ckbCaseSensitiveOn, "Case sensitivity: Off");
                }
            }
        }

        /// <summary>
        /// Shows or hides the case checkbox, button36, panel19 and button53 together.
        /// </summary>
        private void SetFindControlsVisibility(bool isVisible)
        {
            ckbCaseSensitiveOn.Visible = isVisible;
            button36.Visible = isVisible;
            panel19.Visible = isVisible;
            button53.Visible = isVisible;
        }

        private void HideFindControls()
        {
            SetFindControlsVisibility(false);
        }

        private void ShowFindControls()
        {
            SetFindControlsVisibility(true);
        }

        private void toolStripButton24_Click(object sender, EventArgs e)
        {
            toolStripButton24.Visible = false;
            toolStripButton23.Visible = true;
            isCaseSensitive = false;
            ShowRegexResults(textBox2.Text, 0);
        }

        public void DummyFocus()
        {
            button1.Focus();
        }

        private void toolStripButton43_Click(object sender, EventArgs e)
        {
            ShowRegexResults(textBox2.Text, 0);
        }

        /// <summary>
        /// Despite its name, the sender must be a TextBox, because findKeyDown casts it to one.
        /// Ctrl+A matches only when Control is the sole modifier, so Ctrl+Shift+A falls through to
        /// findKeyDown.
        /// </summary>
        private void toolStripComboBox2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                comboKeyUp(sender, e);
            }
            else if (e.KeyCode == Keys.Enter)
            {
                // Suppressing Enter stops the text box from handling the key itself. The search
                // runs from regexTimer after this key event has finished.
                e.SuppressKeyPress = true;
                e.Handled = true;
                initRegexTimer();
            }
            else if (e.KeyCode == Keys.Tab)
            {
                ShiftToReplaceBoxFromFindBox(e);
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.A)
            {
                textBox2.SelectAll();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else
            {
                findKeyDown(sender);
            }
        }

        /// <summary>
        /// Starting a running timer does not restart its 50 ms countdown, so repeated Enter presses
        /// within that time give one search.
        /// </summary>
        private void initRegexTimer()
        {
            if (regexTimer == null)
            {
                regexTimer = new System.Windows.Forms.Timer();
                regexTimer.Interval = 50;
                regexTimer.Tick += new EventHandler(regexTimer_Tick);
            }
            regexTimer.Start();
        }

        private void regexTimer_Tick(object sender, EventArgs e)
        {
            regexTimer.Stop();
            // The same split as in lblTabRegex_Click: the findXPathResultsText text goes to
            // button53, any other text is searched with ShowRegexResults.
            if (textBox2.Text == findXPathResultsText)
            {
                button53_Click(null, null);
            }
            else
            {
                ShowRegexResults(textBox2.Text, 0);
            }
        }

        /// <summary>
        /// When the focused box still shows findXPathResultsText, the text is cleared and the back
        /// color changed during KeyDown. The character being typed then replaces that text instead
        /// of being added to it.
        /// </summary>
        private void findKeyDown(object sender)
        {
            TextBox findBox = (TextBox)sender;
            if (findBox.Focused)
            {
                if (findBox.Text == findXPathResultsText)
                {
                    findBox.Text = "";
                    findBox.BackColor = Color.LightSteelBlue;
                }
            }
        }

        /// <summary>
        /// Tab moves between the find box textBox2 and the replace box textBox3, opening the
        /// replace toolbar on the way there. Suppressing the key stops normal tab order from moving
        /// focus elsewhere. If neither box has focus, Tab is left alone.
        /// </summary>
        public void ShiftToReplaceBoxFromFindBox(KeyEventArgs e)
        {
            if (textBox2.Focused)
            {
                ShowReplaceToolbar();
                textBox3.SelectAll();
                textBox3.Focus();
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
            else if (textBox3.Focused)
            {
                textBox2.Focus();
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
        }

        private void toolStripButton36_Click(object sender, EventArgs e)
        {
            setActiveIntelliMode(sender);
        }

        /// <summary>
        /// The sender must be a ToolStripLabel, or the cast throws. GetIntelliMode maps the label
        /// to a mode, which is assigned to ActiveIntelliMode before the list is refilled using
        /// activeIntelliMode.
        /// </summary>
        private void setActiveIntelliMode(object sender)
        {
            ActiveIntelliMode = GetIntelliMode((ToolStripLabel)sender);
            flexController.FillIntelliModeList(activeIntelliMode);
        }

        /// <summary>
        /// The label of the active mode keeps its color. Any other label turns to the darker blue
        /// (30, 63, 117) when the mouse enters and back to the lighter blue (80, 113, 167) when it
        /// leaves.
        /// </summary>
        private void intelliHover(object sender, bool onEntry)
        {
            ToolStripLabel label = (ToolStripLabel)sender;
            IntelliMode mode = GetIntelliMode(label);
            if (mode != activeIntelliMode)
            {
                if (onEntry)
                {
                    label.BackColor = Color.FromArgb(30, 63, 117);
                }
                else
                {
                    label.BackColor = Color.FromArgb(80, 113, 167);
                }
            }
        }

        /// <summary>
        /// The color changes only when the label has the lighter blue, so labels in any other color
        /// keep it while hovered. The leave handlers below are the exact reverse.
        /// </summary>
        private void resultsHoverEnter(object sender, EventArgs e)
        {
            ToolStripLabel label = (ToolStripLabel)sender;
            if (label.BackColor == Color.FromArgb(80, 113, 167))
            {
                label.BackColor = Color.FromArgb(30, 63, 117);
            }
        }

        private void resultsHoverLeave(object sender, EventArgs e)
        {
            ToolStripLabel label = (ToolStripLabel)sender;
            if (label.BackColor == Color.FromArgb(30, 63, 117))
            {
                label.BackColor = Color.FromArgb(80, 113, 167);
            }
        }

        private void tabHoverEnter(object sender, EventArgs e)
        {
            Label label = (Label)sender;
            if (label.BackColor == Color.FromArgb(80, 113, 167))
            {
                label.BackColor = Color.FromArgb(30, 63, 117);
            }
        }

        private void tabHoverLeave(object sender, EventArgs e)
        {
            Label label = (Label)sender;
            if (label.BackColor == Color.FromArgb(30, 63, 117))
            {
                label.BackColor = Color.FromArgb(80, 113, 167);
            }
        }

        private void toolStripButton8_Click(object sender, EventArgs e)
        {
            setActiveIntelliMode(sender);
        }

        private void toolStripButton10_Click(object sender, EventArgs e)
        {
            setActiveIntelliMode(sender);
        }

        private void toolStripButton27_Click(object sender, EventArgs e)
        {
            setActiveIntelliMode(sender);
        }

        private void toolStripButton9_Click(object sender, EventArgs e)
        {
            setActiveIntelliMode(sender);
        }

        private void toolStripButton36_MouseEnter(object sender, EventArgs e)
        {
            intelliHover(sender, true);
        }

        private void toolStripButton8_MouseEnter(object sender, EventArgs e)
        {
            intelliHover(sender, true);
        }

        private void toolStripButton10_MouseEnter(object sender, EventArgs e)
        {
            intelliHover(sender, true);
        }

        private void toolStripButton27_MouseEnter(object sender, EventArgs e)
        {
            intelliHover(sender, true);
        }

        private void toolStripButton9_MouseEnter(object sender, EventArgs e)
        {
            intelliHover(sender, true);
        }

        private void toolStripButton9_MouseLeave(object sender, EventArgs e)
        {
            intelliHover(sender, false);
        }

        private void toolStripButton27_MouseLeave(object sender, EventArgs e)
        {
            intelliHover(sender, false);
        }

        private void toolStripButton10_MouseLeave(object sender, EventArgs e)
        {
            intelliHover(sender, false);
        }

        private void toolStripButton8_MouseLeave(object sender, EventArgs e)
        {
            intelliHover(sender, false);
        }

        private void toolStripButton36_MouseLeave(object sender, EventArgs e)
        {
            intelliHover(sender, false);
        }

        /// <summary>
        /// The button's tooltip text is the value passed to the controller, so changing a tooltip
        /// changes what IntellisenseButton receives.
        /// </summary>
        private void intellisenseButton_Click(object sender, EventArgs e)
        {
            ToolStripButton button = (ToolStripButton)sender;
            flexController.IntellisenseButton(button.ToolTipText);
        }

        private void toolStripButton17_Click(object sender, EventArgs e)
        {
            flexController.BackStep(true);
        }

        private void toolStripButton18_Click(object sender, EventArgs e)
        {
            flexController.ForwardStep();
        }

        /// <summary>
        /// The names are stored in fields and read when timer2 ticks. If this is called twice
        /// before the Tick, the second pair of names is the one used.
        /// </summary>
        public void InitTimerSelectVarGrid(string varName, string grpName)
        {
            timer2VarName = varName;
            timer2GrpName = grpName;
            timer2.Start();
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            // Tag is "x" only during the restyle, as in eprnTimer_Tick, so the row changes can be
            // told apart from user edits.
            dataGridView3.Tag = "x";
            flexController.RestyleAllFormsNewVariableRow(timer2VarName, timer2GrpName, dataGridView3.Rows);
            dataGridView3.Tag = "";
            timer2.Stop();
        }

        /// <summary>
        /// The 3 px padding with a colored background shows a colored frame around the panel's
        /// contents. Each MouseLeave handler below restores white and zero padding for exactly the
        /// panels its MouseEnter changed.
        /// </summary>
        private void button63_MouseEnter(object sender, EventArgs e)
        {
            splitContainer11.Panel1.BackColor = Color.Salmon;
            splitContainer11.Panel1.Padding = new Padding(3);
        }

        private void button63_MouseLeave(object sender, EventArgs e)
        {
            splitContainer11.Panel1.BackColor = Color.White;
            splitContainer11.Panel1.Padding = new Padding(0);
        }

        private void button62_MouseEnter(object sender, EventArgs e)
        {
            splitContainer12.Panel1.BackColor = Color.Salmon;
            splitContainer12.Panel1.Padding = new Padding(3);
        }

        private void button62_MouseLeave(object sender, EventArgs e)
        {
            splitContainer12.Panel1.BackColor = Color.White;
            splitContainer12.Panel1.Padding = new Padding(0);
        }

        private void button61_MouseEnter(object sender, EventArgs e)
        {
            splitContainer12.Panel2.BackColor = Color.Salmon;
            splitContainer12.Panel2.Padding = new Padding(3);
        }

        private void button61_MouseLeave(object sender, EventArgs e)
        {
            splitContainer12.Panel2.BackColor = Color.White;
            splitContainer12.Panel2.Padding = new Padding(0);
        }

        /// <summary>
        /// Unlike the other handlers, this one frames both panels of splitContainer9, in orange.
        /// </summary>
        private void toolStripButton4_MouseEnter(object sender, EventArgs e)
        {
            splitContainer9.Panel1.BackColor = Color.Orange;
            splitContainer9.Panel1.Padding = new Padding(3);
            splitContainer9.Panel2.BackColor = Color.Orange;
            splitContainer9.Panel2.Padding = new Padding(3);
        }

        private void toolStripButton4_MouseLeave(object sender, EventArgs e)
        {
            splitContainer9.Panel1.BackColor = Color.White;
            splitContainer9.Panel1.Padding = new Padding(0);
            splitContainer9.Panel2.BackColor = Color.White;
            splitContainer9.Panel2.Padding = new Padding(0);
        }

        private void toolStripButton1_MouseEnter(object sender, EventArgs e)
        {
            splitContainer10.Panel1.BackColor = Color.Salmon;
            splitContainer10.Panel1.Padding = new Padding(3);
            splitContainer9.Panel1.BackColor = Color.Salmon;
            splitContainer9.Panel1.Padding = new Padding(3);
        }

        private void toolStripButton1_MouseLeave(object sender, EventArgs e)
        {
            splitContainer10.Panel1.BackColor = Color.White;
            splitContainer10.Panel1.Padding = new Padding(0);
            splitContainer9.Panel1.BackColor = Color.White;
            splitContainer9.Panel1.Padding = new Padding(0);
        }

        private void button16_MouseEnter(object sender, EventArgs e)
        {
            splitContainer10.Panel1.BackColor = Color.Salmon;
            splitContainer10.Panel1.Padding = new Padding(3);
            splitContainer9.Panel1.BackColor = Color.Salmon;
            splitContainer9.Panel1.Padding = new Padding(3);
        }

        private void button16_MouseLeave(object sender, EventArgs e)
        {
            splitContainer10.Panel1.BackColor = Color.White;
            splitContainer10.Panel1.Padding = new Padding(0);
            splitContainer9.Panel1.BackColor = Color.White;
            splitContainer9.Panel1.Padding = new Padding(0);
        }

        private void toolStripButton2_MouseEnter(object sender, EventArgs e)
        {
            splitContainer3.Panel2.BackColor = Color.Salmon;
            splitContainer3.Panel2.Padding = new Padding(3);
        }

        private void toolStripButton2_MouseLeave(object sender, EventArgs e)
        {
            splitContainer3.Panel2.BackColor = Color.White;
            splitContainer3.Panel2.Padding = new Padding(0);
        }

        private void toolStripButton3_MouseEnter(object sender, EventArgs e)
        {
        }

        private void toolStripButton3_MouseLeave(object sender, EventArgs e)
        {
            UnHighlightTreeViewPanel();
        }

        /// <summary>
        /// Resets splitContainer3.Panel1 to the same plain state that the other leave handlers
        /// restore: a white background and no padding.
        /// </summary>
        private void UnHighlightTreeViewPanel()
        {
            splitContainer3.Panel1.BackColor = Color.White;
            splitContainer3.Panel1.Padding = new Padding(0);
        }

        private void checkBox3_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Copy and Paste go through the system clipboard and act on richTextBox3's current
        /// selection and caret.
        /// </summary>
        private void chkCopy_Click(object sender, EventArgs e)
        {
            richTextBox3.Copy();
        }

        private void chkPaste_Click(object sender, EventArgs e)
        {
            richTextBox3.Paste();
        }

        private void chkUndo_Click(object sender, EventArgs e)
        {
            flexController.ExpressionEditorUndo();
        }

        private void chkRedo_Click(object sender, EventArgs e)
        {
            flexController.ExpressionEditorRedo();
        }

        /// <summary>
        /// Checked hands over to the controller's context button. Unchecked resets the XPath
        /// context to "/" and, when the expression box is empty, refills the context node list.
        /// Errors in the reset are discarded.
        /// </summary>
        private void checkBox4_Click(object sender, EventArgs e)
        {
            if (checkBox4.Checked)
            {
                flexController.contextButton_Click();
            }
            else
            {
                try
                {
                    flexController.newXpathContext("/", false);
                    if (richTextBox3.Text == "")
                    {
                        flexController.FillContextNodeList();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Both splitter moves and resizes of splitContainer9 recompute the variable grid layout,
        /// with freezing, through the overload that takes no arguments.
        /// </summary>
        private void splitContainer9_SplitterMoved(object sender, SplitterEventArgs e)
        {
            OptimisVarToolbarsStretch();
        }

        private void splitContainer9_Resize(object sender, EventArgs e)
        {
            OptimisVarToolbarsStretch();
        }

        private void dataGridView4_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        /// <summary>
        /// The namespace grid, unlike the empty handlers for grids 2 and 4, tells the user about a
        /// data error.
        /// </summary>
        private void dataGridView1_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            MessageBox.Show("Data error encountered in namespace grid. Please ensure prefix changes are valid", "Data Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        private void dataGridView1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // disableGrids turns this handler off from outside. skipNamespaceGridChange is cleared
            // after the catch, and the catch handles every Exception, so the flag is always reset
            // before the handler returns.
            if (!disableGrids && !skipNamespaceGridChange)
            {
                // The handler rebinds the grid, which under Mono commits the edit again.
                skipNamespaceGridChange = true;
                try
                {
                    DeferNamespaceGridChange(sender, e);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: " + ex.Message, "Cell Value Changed Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                skipNamespaceGridChange = false;
            }
        }

        public bool DisableVarGrid
        {
            get
            {
                return disableVarGrid;
            }
            set
            {
                disableVarGrid = value;
            }
        }

        public bool DisableGrids
        {
            get
            {
                return disableGrids;
            }
            set
            {
                disableGrids = value;
            }
        }

        /// <summary>
        /// Records the indices of the selected rows, in the order SelectedRows yields them, before
        /// clearing the selection. saveNamespace uses this record because the live selection is
        /// gone once focus has left the grid.
        /// </summary>
        private void dataGridView1_Leave(object sender, EventArgs e)
        {
            try
            {
                dataGridView1SelectionOnLeave = new int[dataGridView1.SelectedRows.Count];
                int position = -1;
                foreach (DataGridViewRow row in dataGridView1.SelectedRows)
                {
                    position++;
                    dataGridView1SelectionOnLeave[position] = row.Index;
                }
                dataGridView1.ClearSelection();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the fifth entry of SelectedCells and uses it only when it is an int, as an element
        /// index. Fewer than five selected cells throws, and that exception is caught and
        /// discarded, so the editor is left as it was.
        /// </summary>
        private void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                if (dataGridView1.SelectedCells.Count > 0)
                {
                    if (dataGridView1.SelectedCells[4].Value is int)
                    {
                        int elementIndex = (int)dataGridView1.SelectedCells[4].Value;
                        AllNodes node = xmlEditor.GetNodeFromElementIndex(elementIndex);
                        flexController.DgcNamespace1_SelectionChanged(node);
                    }
                }
            }
            catch
            {
            }
        }

        private void toolStripLabel5_Click(object sender, EventArgs e)
        {
            // Shows the results first, passing true, and then runs the expression the same way the
            // run button does.
            EnsureXPathResultsShown(true);
            button2_Click(null, null);
        }

        /// <summary>
        /// Adds the recorded namespace rows to the "XML Namespaces" group and passes each one to
        /// the other SlimFlex instances. A row is skipped when its prefix cell is null or its
        /// prefix or URI is empty. Prefixes whose add fails are collected and reported in one
        /// message.
        /// </summary>
        private void saveNamespace()
        {
            int selectedCount = dataGridView1SelectionOnLeave.Length;
            if (selectedCount < 1)
            {
                MessageBox.Show("No namespace row selected, you need to first select the rows you wish to save.", "Save Namespace", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                // The rows go into the XPath library, which is set up when its tab is first shown.
                label44_Click(label44, null);
                // Pending changes are committed in this instance's expression table and in every
                // other instance's table before any rows are added. Failures in the other
                // instances are discarded.
                flexController.ExprHandler.ExpressionTable.AcceptChanges();
                foreach (FlexPath.SlimFlex flex in FlexPath.SlimFlex.FlexList)
                {
                    if (flex.InstancePosition != flexController.InstancePosition)
                    {
                        try
                        {
                            flex.ExprHandler.ExpressionTable.AcceptChanges();
                        }
                        catch
                        {
                        }
                    }
                }
                List<string> failedPrefixes = new List<string>();
                for (int i = 0; i < selectedCount; i++)
                {
                    int rowIndex = dataGridView1SelectionOnLeave[i];
                    if (dataGridView1.Rows[rowIndex].Cells[1].Value != null)
                    {
                        string prefix = dataGridView1.Rows[rowIndex].Cells[1].Value.ToString();
                        string namespaceUri = dataGridView1.Rows[rowIndex].Cells[2].Value.ToString();
                        if (prefix == "" || namespaceUri == "")
                        {
                            continue;
                        }
                        try
                        {
                            // The URI is passed once in single quotes and also bare. For example,
                            // prefix "a" with URI "urn:x" passes "'urn:x'" and "urn:x".
                            string quotedUri = "'" + namespaceUri + "'";
                            flexController.AddNonVarToVariableTable("XML Namespaces", prefix, quotedUri, namespaceUri, "", namespaceUri, 0, 0, 0);
                            KeyValuePair<string, string> namespacePair = new KeyValuePair<string, string>(prefix, namespaceUri);
                            foreach (FlexPath.SlimFlex flex in FlexPath.SlimFlex.FlexList)
                            {
                                if (flex.InstancePosition != flexController.InstancePosition)
                                {
                                    try
                                    {
                                        flex.AddExternalSelectedNamespace(namespacePair);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            // A saved row gets dark blue text and a bold prefix cell on a light
                            // steel blue background, so saved rows can be seen in the grid.
                            dataGridView1.Rows[rowIndex].DefaultCellStyle.ForeColor = Color.DarkBlue;
                            dataGridView1.Rows[rowIndex].Cells[1].Style.BackColor = Color.LightSteelBlue;
                            Font gridFont = dataGridView1.DefaultCellStyle.Font;
                            dataGridView1.Rows[rowIndex].Cells[1].Style.Font = new Font(gridFont, FontStyle.Bold);
                        }
                        catch (Exception)
                        {
                            // Any exception during the add or the styling counts as a failure for
                            // this prefix. For example, with rows 0 and 2 recorded, where row 2
                            // fails, only row 2's prefix is listed.
                            failedPrefixes.Add(prefix);
                        }
                    }
                }
                if (failedPrefixes.Count > 0)
                {
                    StringBuilder message = new StringBuilder();
                    foreach (string failedPrefix in failedPrefixes)
                    {
                        // Each failed prefix goes on its own line, indented by two tabs, below the
                        // heading of the message.
                        message.AppendLine("\t\t" + failedPrefix);
                    }
                    MessageBox.Show("Unable to save namespace duplicate declarations, with prefixes:\r\n" + message.ToString(), "Error Saving Namespaces", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
        }

        /// <summary>
        /// Only clears the flag. xsltButton changes color the next time colorXsltParamLink runs.
        /// </summary>
        public void InvalidateSyncParamsWithGroup()
        {
            isXsltParamInSync = false;
        }

        /// <summary>
        /// Dark green means the XSLT parameters are marked in sync and dark red means they are not.
        /// The button shows only the flag's value at the time of the call.
        /// </summary>
        private void colorXsltParamLink()
        {
            if (isXsltParamInSync)
            {
                xsltButton.BackColor = Color.DarkGreen;
            }
            else
            {
                xsltButton.BackColor = Color.DarkRed;
            }
        }

        /// <summary>
        /// Shows a plain message box each time backgroundWorker1 finishes, whatever its result or
        /// error.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            MessageBox.Show("completed backgroundworker");
        }

        #endregion
    }
}
