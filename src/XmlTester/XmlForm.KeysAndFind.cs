/*
 * Wires the form's keyboard shortcuts, the find/replace panel and assorted toolbar, grid and
 * layout handlers to the editor (xmlEditor) and the controller (flexController). Ctrl shortcuts in
 * XmlForm_KeyDown are dispatched to the same button handlers the toolbar uses. button5_Click
 * places the find panel either inside the form or in a floating XmlFormHost window, which is
 * created once and then reused. Replace actions first rerun a stale find and then call
 * xmlEditor.beginReplace. Several fields carry state between handlers: replaceToolbarVisible,
 * filterGlobals, functionTabLocked, FindHost, skipNamespaceGridChange and the "x" Tag guards.
 * Option getters read the checked state of listView3 items, indexed by ListOptionItems values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using System.Drawing;
using System.Xml.XPath;
using FlexPath;
using System.Runtime.InteropServices;
using System.Diagnostics;
using XmlTester;
using System.Data;
using System.Security;

namespace XmlTester
{
    public partial class XmlForm : Form
    {
        /// <summary>
        /// Suspends (doResume false) or resumes (doResume true) layout on sc, then recurses into
        /// each SplitContainer that is a direct child of Panel1 or Panel2. Containers nested inside
        /// other controls are not reached. In both modes an outer container is handled before the
        /// containers inside it.
        /// </summary>
        private void suspendScLayout(SplitContainer sc, bool doResume)
        {
            if (doResume)
            {
                sc.ResumeLayout();
            }
            else
            {
                sc.SuspendLayout();
            }

            Control ctl;

            foreach (object ctlObj in sc.Panel1.Controls)
            {
                ctl = (Control)ctlObj;
                if (ctl is SplitContainer)
                {
                    suspendScLayout((SplitContainer)ctl, doResume);
                }
            }
            foreach (object ctlObj in sc.Panel2.Controls)
            {
                ctl = (Control)ctlObj;
                if (ctl is SplitContainer)
                {
                    suspendScLayout((SplitContainer)ctl, doResume);
                }
            }
        }

        public void XmlForm_ResizeBegin(object sender, EventArgs e)
        {
        }


        public void XmlForm_ResizeEnd(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Read-only view of the flag that FilterVariablesDo sets and FilterVariablesUndo clears.
        /// </summary>
        public bool FilterGlobals
        {
            get 
            {
                return filterGlobals; 
            }
        }




        private void toolStripButton40_CheckedChanged(object sender, EventArgs e)
        {
        }







        /// <summary>
        /// Delegates to the editor, so it reflects whatever file the editor currently has loaded.
        /// </summary>
        public string LoadedFilePath
        {
            get { return xmlEditor.LoadedFilePath; }
        }




        /// <summary>
        /// Colors the first cell of each row in dataGridView2 by comparing column 6 of the bound
        /// row with the editor's loaded path. An empty value or a match gives pale green; anything
        /// else gives pale red. The grid is frozen for the loop and unfrozen and refreshed in
        /// finally, so it repaints even when an exception occurs. Any exception, such as a row with
        /// no DataRowView behind it, silently ends the loop and leaves the remaining rows with
        /// their previous colors.
        /// </summary>
        public void FormatResultsGridCells()
        {
            int rowIndex = -1;
            try
            {
                FlexPath.SlimFlex.freezeControl(dataGridView2);
                foreach (DataGridViewRow row in dataGridView2.Rows)
                {
                    rowIndex++;
                    DataGridViewCell cell = row.Cells[0];
                    DataRowView drv = (DataRowView)row.DataBoundItem;
                    // Both sides are lowercased, so the comparison ignores case: "C:\Data\A.xml"
                    // matches "c:\data\a.xml".
                    string rpath = Convert.ToString(drv.Row.ItemArray[6]).ToLower();
                    string dpath = xmlEditor.LoadedFilePath.ToLower();
                    string rpath2 = Convert.ToString(drv.Row.ItemArray[2]).ToLower();

                    // The else-if condition is the exact complement of this one, so every row ends
                    // up with one of the two colors.
                    if (rpath == "" || rpath == dpath)
                    {
                        cell.Style.BackColor = Color.FromArgb(230, 255, 230);
                        cell.Style.SelectionBackColor = Color.FromArgb(200, 225, 200);

                    }
                    else if (rpath != "" && rpath != dpath)
                    {
                        cell.Style.BackColor = Color.FromArgb(255, 230, 230);
                        cell.Style.SelectionBackColor = Color.FromArgb(225, 200, 200);
                    }
                }
            }
            catch { }
            finally
            {
                FlexPath.SlimFlex.unFreezeControl(dataGridView2);
                dataGridView2.Refresh();
            }
        }

        /// <summary>
        /// Clicking while the splitter sits below 40 px only widens the panel to 60 and does not
        /// indent. For example, at 30 the first click sets 60 and a later click calls IndenterTab.
        /// </summary>
        private void checkBox1_Click(object sender, EventArgs e)
        {
            if (splitContainer10.SplitterDistance < 40)
            {
                splitContainer10.SplitterDistance = 60;
            }
            else
            {
                flexController.IndenterTab();
            }
        }

        private void checkBox2_Click(object sender, EventArgs e)
        {
            flexController.UnindenterTab();
        }

        /// <summary>
        /// The grid never deletes the row itself, because the delete is always cancelled. Instead
        /// the controller moves the row out of the recycle bin when that group is selected, or into
        /// it otherwise. Row removal is therefore owned by flexController.
        /// </summary>
        private void dataGridView3_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
        {
            e.Cancel = true;
            if (SelectedGroupText == "Recycle Bin")
            {
                flexController.MoveRowFromRecycleBin(e.Row.Index);
            }
            else
            {
                flexController.MoveRowToRecycleBin(e.Row.Index);
            }
        }

        /// <summary>
        /// Sends a known function name to the main form's help and, if the helper tool exists,
        /// navigates it too. Any failure is swallowed.
        /// </summary>
        private void updateAnyFunctionHelp(string fnName)
        {
            try
            {
                mainForm.UpdateAnyExistingXPathHelp(fnName);

                if (xpathHelperTool != null)
                {
                    xpathHelperTool.NavigateToFunction(fnName);
                }

            }
            catch { }
        }
        /// <summary>
        /// Uses the first selected item of listView5 as the function name. With nothing selected it
        /// does nothing.
        /// </summary>
        private void updateAnyFunctionHelp()
        {
            try
            {
                if (listView5.SelectedItems.Count > 0)
                {
                    mainForm.UpdateAnyExistingXPathHelp(listView5.SelectedItems[0].Text);

                    if (xpathHelperTool != null)
                    {
                        xpathHelperTool.NavigateToFunction(listView5.SelectedItems[0].Text);
                    }
                }

            }
            catch { }
        }
        public ListView RecentFilesList
        {
            get
            {
                return listView2;
            }
        }




        private void LaunchFunctionHelp()
        {
            bool isVersion1 = (flexController.XPathSetting == SlimFlex.XPathType.version1);


            try
            {
            }
            catch { }

        }


        /// <summary>
        /// Fills a new namespace-grid row with defaults: column 0 set to true, an italic font
        /// derived from the grid's default font, and column 2 made editable.
        /// skipNamespaceGridChange is raised only while these writes happen, so a handler that
        /// tests it can tell them apart from user edits.
        /// </summary>
        private void dataGridView1_DefaultValuesNeeded(object sender, DataGridViewRowEventArgs e)
        {
            int rowIndex = e.Row.Index;
            skipNamespaceGridChange = true;
            dataGridView1.Rows[rowIndex].Cells[0].Value = true;
            Font baseFont = dataGridView1.DefaultCellStyle.Font;
            dataGridView1.Rows[rowIndex].DefaultCellStyle.Font =
                new Font(baseFont, FontStyle.Italic);
            dataGridView1.Columns[2].ReadOnly=false;
            skipNamespaceGridChange = false;
        }



        private void dataGridView7_Leave(object sender, EventArgs e)
        {
        }





        /// <summary>
        /// The selection is forwarded only while the grid has focus, so selection changes made
        /// while another control is focused are ignored. It passes the current mouseDown state and
        /// the row of the first selected cell.
        /// </summary>
        private void dataGridView7_SelectionChanged(object sender, EventArgs e)
        {
            if (dataGridView7.SelectedCells.Count > 0)
            {
                if (dataGridView7.Focused)
                {
                    flexController.dgvResults2_SelectionChanged(mouseDown, dataGridView7, dataGridView7.SelectedCells[0].RowIndex);
                }
            }
        }

        /// <summary>
        /// Replays the selection handler with null arguments when the grid is entered.
        /// </summary>
        private void dataGridView7_Enter(object sender, EventArgs e)
        {
            dataGridView7_SelectionChanged(null, null);
        }
        /// <summary>
        /// Moving this splitter changes the available width, so the variable toolbars are
        /// re-stretched.
        /// </summary>
        private void splitContainer12_SplitterMoved(object sender, SplitterEventArgs e)
        {
            OptimisVarToolbarsStretch(true);
        }


        private void toolStripLabel25_Click(object sender, EventArgs e)
        {
            EnsureXPathHelpTabShown();
        }


        private void chkCut_Click(object sender, EventArgs e)
        {
            richTextBox3.Cut();
        }

        /// <summary>
        /// Wraps the XPath editor's selection in the comment delimiters "(: " and " :)". Trace with
        /// start 10 and length 5: "(: " is inserted at 10 and the caret lands at 13, then the caret
        /// moves to 13+5=18 and " :)" is inserted there. With an empty selection the caret is moved
        /// back 3 so it sits between the two delimiters.
        /// </summary>
        private void chkComment_Click(object sender, EventArgs e)
        {
            int selectedLen = richTextBox3.SelectionLength;

            // transform the selection to a comment
            richTextBox3.Tag = "x"; // do not react to SelectedTextChanged
            // Collapsing the selection first makes the inserted text go in front of the selected
            // text instead of replacing it.
            richTextBox3.SelectionLength = 0;
            richTextBox3.SelectedText = "(: ";

            // The original selection has shifted right by the 3 inserted characters, so adding its
            // length to the new caret position reaches its end.
            richTextBox3.SelectionStart = richTextBox3.SelectionStart + selectedLen;
            richTextBox3.Tag = "";
            richTextBox3.SelectedText = " :)";

            // adjust selection
            if (selectedLen == 0)
                richTextBox3.SelectionStart = richTextBox3.SelectionStart - 3;
        }

        private void toolStripButton40_Click(object sender, EventArgs e)
        {
            FilterVariablesDo();
        }
        /// <summary>
        /// Turns the globals filter on and swaps button27/button28 so that only the undo button
        /// shows. The controller then re-applies the group selection after the flag has changed.
        /// </summary>
        private void FilterVariablesDo()
        {
            filterGlobals = true;
            button27.Visible = true;
            button28.Visible = false;
            flexController.ChangeGroupSelection();

        }
        private void toolStripLabel16_Click(object sender, EventArgs e)
        {
            FilterVariablesUndo();
        }
        /// <summary>
        /// Mirror of FilterVariablesDo: clears the flag, swaps the buttons back and re-applies the
        /// group selection.
        /// </summary>
        private void FilterVariablesUndo()
        {
            filterGlobals = false;
            button27.Visible = false;
            button28.Visible = true;
            flexController.ChangeGroupSelection();
        }

        private void toolStripButton42_Click(object sender, EventArgs e)
        {
            LaunchFunctionHelp();
        }

        /// <summary>
        /// Each click flips the function tab lock and repaints its button to match the new state.
        /// </summary>
        private void toolStripLabel19_Click(object sender, EventArgs e)
        {
            functionTabLocked = !functionTabLocked;
            ColorFunctionTabLockButton();
        }
        /// <summary>
        /// Locked shows LightSteelBlue; unlocked shows the darker blue that the other toolbar
        /// labels also use.
        /// </summary>
        private void ColorFunctionTabLockButton()
        {
            if (functionTabLocked)
            {
                button38.BackColor = Color.LightSteelBlue;
            }
            else
            {
                button38.BackColor = Color.FromArgb(120, 140, 180);
            }

        }

        /// <summary>
        /// Hover-out restores cachedXsdColor, not a fixed color. The cast requires that the sender
        /// is a ToolStripLabel.
        /// </summary>
        private void toolStripLabel20_MouseLeave(object sender, EventArgs e)
        {
            ToolStripLabel tsl = (ToolStripLabel)sender;
            tsl.BackColor = cachedXsdColor;
        }

        private void toolStripLabel20_MouseEnter(object sender, EventArgs e)
        {
            ToolStripLabel tsl = (ToolStripLabel)sender;
            tsl.BackColor = Color.LightSteelBlue;
        }

        /// <summary>
        /// Only opens the XML toolbar when it is hidden; clicking while panel9 is visible changes
        /// nothing.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            if (!panel9.Visible)
            {
                ToggleXmlToolBar();
            }
            else
            {
            }
        }

        /// <summary>
        /// Each of these three checkboxes shows or hides one column group of the variables grid
        /// through the controller, keyed by an ExpressionTableFlags value.
        /// </summary>
        private void chkGroup_CheckedChanged(object sender, EventArgs e)
        {
            flexController.ControlVariableColumnVisibility(dataGridView3, ExpressionTableFlags.Group, chkGroup.Checked);
        }

        private void chkExpression_CheckedChanged(object sender, EventArgs e)
        {
            flexController.ControlVariableColumnVisibility(dataGridView3, ExpressionTableFlags.Expression, chkExpression.Checked);
        }


        private void chkContext_CheckedChanged(object sender, EventArgs e)
        {
            flexController.ControlVariableColumnVisibility(dataGridView3, ExpressionTableFlags.Context, chkContext.Checked);
        }

        /// <summary>
        /// Switches the XPath editor (richTextBox3) between two homes. When checked it moves into
        /// panel33 in splitContainer10's Panel1, with a movable 4 px splitter at 33. When unchecked
        /// it moves into panel31, Panel1 collapses and the splitter is fixed at 1 px at its minimum
        /// distance. Adding the box to another Controls collection reparents it. splitContainer10
        /// is frozen during the change, then the form is refreshed.
        /// </summary>
        private void toolStripMenuItem1_CheckedChanged(object sender, EventArgs e)
        {
            FlexPath.SlimFlex.freezeControl(splitContainer10);
            panel4.Visible = toolStripMenuItem1.Checked;
            button29.Visible = !toolStripMenuItem1.Checked;
            button30.Visible = toolStripMenuItem1.Checked;
            int splitterTo = 33;
            panel33.Visible = toolStripMenuItem1.Checked;

            if (toolStripMenuItem1.Checked)
            {
                // SwitchFocusFocusFromXPathEditor tests whether richTextBox3's parent is panel33,
                // so this reparenting decides where focus goes later.
                panel33.Controls.Add(richTextBox3);
                splitContainer10.Panel1Collapsed = false;
                richTextBox3.Multiline = true;
                splitContainer10.SplitterDistance = splitterTo;
                splitContainer10.BackColor = Color.FromArgb(30, 63, 117);

                splitContainer10.IsSplitterFixed = false;
                splitContainer10.SplitterWidth = 4;
            }
            else
            {
                richTextBox3.Multiline = true;
                splitContainer10.Panel1Collapsed = true;
                panel31.Controls.Add(richTextBox3);
                // BringToFront keeps the box above the other children of panel31.
                richTextBox3.BringToFront();
                splitContainer10.BackColor = Color.FromArgb(220, 230, 248);

                int hmm = splitContainer10.SplitterDistance - splitContainer10.Panel1MinSize;
                splitContainer10.SplitterDistance = splitContainer10.Panel1MinSize; ;

                splitContainer10.IsSplitterFixed = true;
                splitContainer10.SplitterWidth = 1;

            }
            FlexPath.SlimFlex.unFreezeControl(splitContainer10);
            this.Refresh();
        }


        /// <summary>
        /// toolStrip5 and label4 follow the check state while buttons 5 and 6 take the opposite, so
        /// only one of the two sets is visible at a time.
        /// </summary>
        private void toolStripMenuItem2_CheckedChanged(object sender, EventArgs e)
        {
            toolStrip5.Visible = toolStripMenuItem2.Checked;
            toolStripLabel4.Visible = toolStripMenuItem2.Checked;
            toolStripButton5.Visible = !toolStripMenuItem2.Checked;
            toolStripButton6.Visible = !toolStripMenuItem2.Checked;
        }
        /// <summary>
        /// Regardless of the check state, the flag is always Value2out and the label always reads
        /// "Out"; only the column visibility follows the check box. When checked, the editor also
        /// navigates to the value-2 page.
        /// </summary>
        private void checkBox6_CheckedChanged(object sender, EventArgs e)
        {
            ExpressionTableFlags flag = ExpressionTableFlags.None;

            flag = ExpressionTableFlags.Value2out;
            lblValue2IsOutput.Text = "Out";

            flexController.ControlVariableColumnVisibility(dataGridView3, flag, checkBox6.Checked);

            if (checkBox6.Checked)
            {
                xmlEditor.NavigateToValue2Page();
            }
        }

        /// <summary>
        /// Re-runs the checkbox6 handler with null arguments so the columns and page match the
        /// current check state.
        /// </summary>
        public void Panel2InputToggled()
        {
            checkBox6_CheckedChanged(null, null);
        }

        /// <summary>
        /// Hover colors: darker on enter, back to the toolbar blue on leave.
        /// </summary>
        private void lblValue2IsOutput_MouseEnter(object sender, EventArgs e)
        {
            lblValue2IsOutput.BackColor = Color.FromArgb(100, 120, 150);
        }

        private void lblValue2IsOutput_MouseLeave(object sender, EventArgs e)
        {
            lblValue2IsOutput.BackColor = Color.FromArgb(120, 140, 180);
        }

        private void lblValue2IsOutput_Click(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Runs only when the controller's InstancePosition is 1. Column 11 is compared with column
        /// 10 and column 27 with column 26, and the cell is drawn bold when the two differ. For
        /// example, "a" against "b" gives bold. Convert.ToString turns null into "", so a null and
        /// an empty cell count as equal. The bold font is derived from dataGridView1's default
        /// font, not from this grid's.
        /// </summary>
        private void dataGridView3_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (flexController.InstancePosition == 1)
            {
                if (e.ColumnIndex == 11)
                {
                    DataGridViewRow row = dataGridView3.Rows[e.RowIndex];
                    string value = Convert.ToString(row.Cells[10].Value);
                    string value2 = Convert.ToString(row.Cells[11].Value);
                    if (value != value2)
                    {
                        Font baseFont = dataGridView1.DefaultCellStyle.Font;
                        e.CellStyle.Font =
                            new Font(baseFont, FontStyle.Bold);
                    }

                }
                else if (e.ColumnIndex == 27)
                {
                    DataGridViewRow row = dataGridView3.Rows[e.RowIndex];
                    string value = Convert.ToString(row.Cells[26].Value);
                    string value2 = Convert.ToString(row.Cells[27].Value);
                    if (value != value2)
                    {
                        Font baseFont = dataGridView1.DefaultCellStyle.Font;
                        e.CellStyle.Font =
                            new Font(baseFont, FontStyle.Bold);
                    }

                }


            }

        }

        /// <summary>
        /// Hover handlers for the dark toolstrip labels. The sender must be a ToolStripLabel or the
        /// cast throws.
        /// </summary>
        private void toolStripButton42_MouseLeave(object sender, EventArgs e)
        {
            ToolStripLabel tsl = (ToolStripLabel)sender;
            tsl.BackColor = Color.FromArgb(120, 140, 180);
        }
        private void toolStripDark_MouseEnter(object sender, EventArgs e)
        {
            ToolStripLabel tsl = (ToolStripLabel)sender;
            tsl.BackColor = Color.FromArgb(30, 63, 117);
        }
        /// <summary>
        /// The find text is treated as a regular expression, with case folding only when
        /// isCaseSensitive is false. An invalid pattern makes the Regex constructor throw
        /// ArgumentException to the caller.
        /// </summary>
        private Regex GetFindRegex(string findPattern)
        {
            Regex findRegex;

            if (isCaseSensitive)
            {
                findRegex = new Regex(findPattern, RegexOptions.None);
            }
            else
            {
                findRegex = new Regex(findPattern, RegexOptions.IgnoreCase);
            }
            return findRegex;
        }
        /// <summary>
        /// Replaces at the selected find-result row, and does so only while the replace toolbar is
        /// shown.
        /// </summary>
        private void toolStripButton25_Click(object sender, EventArgs e)
        {
            if (!replaceToolbarVisible)
            {
            }
            else
            {
                // A dirty find text means the result rows may be stale, so the find is rerun
                // first; otherwise the row index could point at an old match.
                if (XmlEditorClass.FindTextIsDirty)
                {
                    toolStripButton43_Click(null, null);
                }

                // The "x" tag is set on the results grid only for the duration of the replace and
                // is cleared afterwards even if the replace fails, because the exception is
                // swallowed.
                dataGridView5.Tag = "x";
                try
                {
                    if (dataGridView5.SelectedRows.Count > 0)
                    {
                        xmlEditor.beginReplace(dataGridView5.SelectedRows[0].Index, textBox3.Text, textBox2.Text);
                        // Pending UI messages are processed before focus goes back to the results
                        // grid.
                        Application.DoEvents();
                        dataGridView5.Focus();
                    }
                }
                catch
                {
                }
                dataGridView5.Tag = "";

            }

        }

        /// <summary>
        /// Flips the replace toolbar. Hiding clears the toggle's image (index -1) and focuses the
        /// find box; showing sets image 11 and focuses the replace box.
        /// </summary>
        public void ToggleReplaceToolbar()
        {
            if (replaceToolbarVisible)
            {
                HideReplaceToolbar();
            }
            else
            {
                ShowReplaceToolbar();
            }
        }
        private void HideReplaceToolbar()
        {
            ckbShowReplace.ImageIndex = -1;
            replaceToolbarVisible = false;
            makeReplaceBarVisible(false);
            textBox2.Focus();
        }
        private void ShowReplaceToolbar()
        {
            ckbShowReplace.ImageIndex = 11;
            replaceToolbarVisible = true;
            makeReplaceBarVisible(true);
            textBox3.Focus();
        }

        /// <summary>
        /// The visibility of panel18 alone stands for the replace bar.
        /// </summary>
        public void makeReplaceBarVisible(bool isVisible)
        {
            {
                panel18.Visible = isVisible;
            }
        }


        /// <summary>
        /// Steps through search history with the Up and Down keys. textBox2 uses findItems and
        /// textBox3 uses replaceItems. With items [a,b,c] and text "b", Up gives "a" and Down gives
        /// "c", and at either end the text stays put. Text not in the list gives IndexOf -1, so Up
        /// does nothing and Down jumps to "a". For any other sender the box is reset to
        /// findXPathResultsText.
        /// </summary>
        private void comboKeyUp(object sender, KeyEventArgs e)
        {
            List<string> items = null;
            // The sender must be a TextBox; the cast throws for anything else.
            TextBox tsb = (TextBox)sender;


            if (sender == textBox2)
            {
                items = findItems;
            }
            else if (sender == textBox3)
            {
                items = replaceItems;
            }
            if (items == null)
            {
                tsb.Text = findXPathResultsText;
                tsb.BackColor = Color.LightGoldenrodYellow;
                tsb.SelectionStart = tsb.TextLength;
            }
            else
            {

                int val;
                if (e.KeyCode == Keys.Up)
                {
                    val = items.IndexOf(tsb.Text);
                    if (val > 0)
                    {
                        tsb.Text = items[val - 1];
                    }

                }
                else if (e.KeyCode == Keys.Down)
                {
                    val = items.IndexOf(tsb.Text);
                    if (val + 1 < items.Count)
                    {
                        tsb.Text = items[val + 1];
                    }
                }
                // The yellow background marks the special XPath-results text; any other text gets
                // steel blue.
                if (tsb.Text == findXPathResultsText)
                {
                    tsb.BackColor = Color.LightGoldenrodYellow;
                }
                else
                {
                    tsb.BackColor = Color.LightSteelBlue;
                }
                // The caret moves to the end, and the key is marked handled without being
                // suppressed.
                tsb.SelectionStart = tsb.TextLength;
                e.SuppressKeyPress = false;
                e.Handled = true;

            }
        }

        /// <summary>
        /// Key dispatch for the find box. Up and Down walk the history. Return starts the regex
        /// timer and is swallowed. Tab moves to the replace box. Ctrl+A selects all of textBox3,
        /// the replace box, whichever box sent the key. All other keys go to findKeyDown.
        /// </summary>
        private void toolStripTextBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up
                || e.KeyCode == Keys.Down)
            {
                comboKeyUp(sender, e);
            }
            else if (e.KeyCode == Keys.Return)
            {
                e.SuppressKeyPress = true;
                e.Handled = true;
                initRegexTimer();

            }
            else if (e.KeyCode == Keys.Tab)
            {
                ShiftToReplaceBoxFromFindBox(e);
                e.SuppressKeyPress = true;
                e.Handled = true;

            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.A)
            {
                textBox3.SelectAll();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else
            {
                findKeyDown(sender);

            }
        }

        /// <summary>
        /// The dialog and LineCounter are created on the first call and reused afterwards. Every
        /// call recounts lines over the whole editor text, so the work grows with document length.
        /// The dialog is then shown topmost with its button disabled and initialised with the
        /// editor and the counted line positions.
        /// </summary>
        public void GotoLineNumber()
        {
            if (formGotoLineNumber == null)
            {
                formGotoLineNumber = new XmlTester.GotoLineNumber();
                lineCounter = new LineCounter();
            }
            formGotoLineNumber.DisableButton();
            formGotoLineNumber.Show();
            formGotoLineNumber.TopMost = true;
            string testVal = xmlEditor.RichXmlBox.Text;
            lineCounter.Go(xmlEditor.RichXmlBox.Text);
            formGotoLineNumber.InitForm(xmlEditor, lineCounter.LineNumberChar);

        }

        /// <summary>
        /// Form-level shortcuts. Ctrl+F opens find and Ctrl+P opens print preview; other Ctrl
        /// combinations go through the switch. Pressing Ctrl alone returns early, so the bare
        /// modifier is never marked handled. Cases with empty bodies still leave handled true and
        /// swallow the key. Only the default case lets a key through to the focused control.
        /// </summary>
        public void XmlForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.F)
            {
                button5_Click(null, null);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.Control && e.KeyCode == Keys.P)
            {
                mainForm.ShowPrintPreview();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.Control)
            {
                if (e.KeyCode == Keys.ControlKey)
                    return;

                bool handled = true;
                if (e.KeyCode == Keys.ControlKey)
                    return;


                switch (e.KeyCode)
                {
                    // Ctrl+comma and Ctrl+period step backward and forward through the selection
                    // stack, the same as button18 and button17.
                    case Keys.Oemcomma:
                        {
                            xmlEditor.ChangeSelectionFromStack(true);
                            break;
                        }
                    case Keys.OemPeriod:
                        {
                            xmlEditor.ChangeSelectionFromStack(false);
                            break;
                        }
                    // Runs label44's click handler first and then saves the current expression.
                    case Keys.Oemplus:
                        {
                            label44_Click(label44, null);
                            flexController.SaveExpression();
                            break;
                        }
                    case Keys.D1:
                        {
                            break;
                        }
                    case Keys.Add:
                        {
                            break;
                        }
                    // Ctrl+D uses button47 when it is enabled and falls back to button45
                    // otherwise.
                    case Keys.D:
                        {
                            if (button47.Enabled)
                            {
                                button47_Click(null, null);
                            }
                            else
                            {
                                button45_Click(null, null);
                            }
                            break;
                        }

                    case Keys.G:
                        {
                            this.GotoLineNumber();
                            break;
                        }
                    case Keys.I:
                        {
                            button48_Click(null, null);
                            break;
                        }
                    case Keys.N:
                        {
                            NewFile_Click(null, null);
                            break;
                        }
                    case Keys.O:
                        {
                            button9_Click(null, null);
                            break;
                        }
                    case Keys.S:
                        {
                            button56_Click(null, null);
                            break;
                        }
                    case Keys.T:
                        {
                            break;
                        }
                    case Keys.M:
                        {
                            // Starts a new process from this same executable, giving a second
                            // instance of the application.
                            Process.Start(System.Windows.Forms.Application.ExecutablePath);
                            break;
                        }
                    case Keys.R:
                        {
                            break;
                        }
                    case Keys.W:
                        {
                            button50_Click(null, null);
                            break;
                        }
                    case Keys.P:
                        {
                            break;
                        }
                    case Keys.F1:
                        {
                            // Toggles panel9 directly. Unlike ToggleXmlToolBar, this does not
                            // recolor button4 or update toolStripMenuItem4.
                            panel9.Visible = !panel9.Visible;
                            break;
                        }




                    default:
                        handled = false;
                        break;
                }
                if (handled)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
        }

        /// <summary>
        /// Same flow as the row replace, including the stale-find rerun, but passes -1 instead of a
        /// result row index, and it does not depend on the replace toolbar being visible.
        /// </summary>
        private void toolStripLabel13_Click_1(object sender, EventArgs e)
        {
            if (XmlEditorClass.FindTextIsDirty)
            {
                toolStripButton43_Click(null, null);
            }
            xmlEditor.beginReplace(-1, textBox3.Text, textBox2.Text);
        }

        /// <summary>
        /// Accepts only file drops, with a Link effect. A single path goes straight to
        /// OpenNewXmlFile without an existence check. Several paths are bracketed by
        /// PreAddToListMulti and PostAddToListMulti; only paths that pass File.Exists are added, so
        /// directories are skipped, and a failure on one file does not stop the rest.
        /// </summary>
        public void HandleDragDrop(DragEventArgs e)
        {
            
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Link;
                string[] localPaths = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (localPaths.Length == 1)
                {
                    mainForm.OpenNewXmlFile(localPaths[0]);
                }
                else
                {
                    mainForm.PreAddToListMulti();
                    foreach (string localPath in localPaths)
                    {
                        if (File.Exists(localPath))
                        {
                            try
                            {
                                mainForm.AddToListMulti(localPath);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    mainForm.PostAddToListMulti();
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }


        /// <summary>
        /// Moves the result selection down one row. With no rows it does nothing; with no selection
        /// it selects row 0 and scrolls to the top; on the last row it stays put. The grid scrolls
        /// only when the new row lies past the last fully displayed row. Example: first visible row
        /// 10 with 5 rows shown gives lastVis 15, so selecting row 15 makes it the top row.
        /// </summary>
        public void NextFindRow()
        {
            if (dataGridView5.Rows.Count == 0)
                return;
            if (dataGridView5.SelectedRows.Count == 0)
            {
                dataGridView5.Rows[0].Selected = true;
                dataGridView5.FirstDisplayedScrollingRowIndex = 0;
            }
            else
            {
                int nextNumber = dataGridView5.SelectedRows[0].Index + 1;
                if (nextNumber < dataGridView5.Rows.Count)
                {
                    dataGridView5.Rows[nextNumber].Selected = true;
                    int firstVis = dataGridView5.FirstDisplayedScrollingRowIndex;
                    int lastVis = firstVis + dataGridView5.DisplayedRowCount(false);
                    if (nextNumber > lastVis - 1)
                    {
                        dataGridView5.FirstDisplayedScrollingRowIndex = nextNumber;
                    }
                }
                else
                {
                }
            }
        }

        /// <summary>
        /// Mirror of NextFindRow moving up: it stops at row 0 and scrolls only when the new row
        /// lies above the first displayed row, which then becomes the top row.
        /// </summary>
        public void PrevFindRow()
        {
            if (dataGridView5.Rows.Count == 0)
                return;
            if (dataGridView5.SelectedRows.Count == 0)
            {
                dataGridView5.Rows[0].Selected = true;
                dataGridView5.FirstDisplayedScrollingRowIndex = 0;
            }
            else
            {
                int prevNumber = dataGridView5.SelectedRows[0].Index - 1;
                if (prevNumber > -1)
                {
                    dataGridView5.Rows[prevNumber].Selected = true;
                    int firstVis = dataGridView5.FirstDisplayedScrollingRowIndex;
                    int lastVis = firstVis + dataGridView5.DisplayedRowCount(false);
                    if (prevNumber < firstVis)
                    {
                        dataGridView5.FirstDisplayedScrollingRowIndex = prevNumber;
                    }
                }
                else
                {
                }
            }
        }


        /// <summary>
        /// Every key restarts the grid key timer. Return also performs a replace at the selected
        /// row but is left unhandled, so the grid still receives the key.
        /// </summary>
        private void dataGridView5_KeyDown(object sender, KeyEventArgs e)
        {
            initGridKeyDownTimer((DataGridView)sender, e);
            if (e.KeyCode == Keys.Return)
            {
                e.SuppressKeyPress = false;
                e.Handled = false;
                toolStripButton25_Click(null, null);
            }
        }

        /// <summary>
        /// Flips the XML toolbar and keeps toolStripMenuItem4's check in step with panel9.
        /// </summary>
        public void ToggleXmlToolBar()
        {
            SwitchXmlToolbar();
            toolStripMenuItem4.Checked = panel9.Visible;
        }
        /// <summary>
        /// Recolors button4 and swaps its tooltip to describe what the next click would show.
        /// </summary>
        private void SwitchXmlToolbar()
        {

            panel9.Visible = !panel9.Visible;
            if (panel9.Visible)
            {
                button4.BackColor = Color.LightSteelBlue;
                toolTip1.SetToolTip(button4, "Show XPath Editor");

            }
            else
            {
                button4.BackColor = Color.FromArgb(35, 45, 65);
                toolTip1.SetToolTip(button4, "Show XML Editor Toolbar");
            }
        }

        private void toolStripMenuItem4_Click(object sender, EventArgs e)
        {
            SwitchXmlToolbar();
        }

        /// <summary>
        /// Shows the tree panel and hides the button that opened it.
        /// </summary>
        private void button14_Click(object sender, EventArgs e)
        {
            ShowTreePanel();
            button14.Visible = false;
        }

        /// <summary>
        /// Word wrap is read live from the options list each time the property is accessed.
        /// </summary>
        public bool WrapXml
        {
            get
            {
                return GetListOptionSetting(ListOptionItems.EnableWordWrap);
            }
        }

        /// <summary>
        /// The Enabled property is written only when it actually changes; EnableUndoButton follows
        /// the same rule for button13.
        /// </summary>
        public void EnableRedoButton(bool doEnable)
        {
            if (this.button12.Enabled != doEnable)
            {
                this.button12.Enabled = doEnable;
            }
        }
        public void EnableUndoButton(bool doEnable)
        {
            if (this.button13.Enabled != doEnable)
            {
                this.button13.Enabled = doEnable;
            }
        }

        /// <summary>
        /// When richTextBox3 is in panel33 (expanded mode), focus goes to richTextBox1; otherwise
        /// it goes to button2.
        /// </summary>
        public void SwitchFocusFocusFromXPathEditor()
        {
            if (richTextBox3.Parent == panel33)
            {
                richTextBox1.Focus();
            }
            else
            {
                button2.Focus();
            }
        }


        // FOCUS - SELECTION - METHODS

        public void button5_Click(object sender, EventArgs e)
        {
            // Opens find either embedded in the form or in a floating host window. newFind is true
            // only when the host is created in this call, so tooltips are copied into it just
            // once.
            bool newFind = false;

            // lblTabRegex_Click runs before any panel is moved.
            lblTabRegex_Click(null, null);
            // ... before finding, clear any highlighted areas in the host text editor
            flexController.ConditionalClearYellow(xmlEditor.RichXmlBox);

            //  MOVE SELECTED OBJECTS

            //  Default is "embedded" mode, controller left panel to dock provided for Find host
            if (splitContainer2.Panel2.Width > 400 && !splitContainer2.Panel2Collapsed)
            {
                //  Move Find tool bar to host text panel if it is visible (not collapsed)
                if (splitContainer5.Panel2Collapsed)
                {
                    splitContainer5.Panel2Collapsed = false;
                    splitContainer5.SplitterDistance = 150;
                }
                // Embedded mode applies when splitContainer2's Panel2 is visible and wider than
                // 400 px. panel2 is docked into panel38 after splitContainer5's Panel2 is expanded
                // to 150 if it was collapsed.
                panel38.Controls.Add(panel2);
            }
            else
            {
                // The floating host is created once. KeyPreview lets its Ctrl+F handler see keys
                // from any child control, and closing it clears the yellow highlighting.
                if (FindHost == null)
                {
                    newFind = true;
                    FindHost = new XmlFormHost(mainForm);
                    FindHost.StartPosition = FormStartPosition.CenterParent;
                    FindHost.KeyDown += new KeyEventHandler(FindHost_KeyDown);
                    FindHost.KeyPreview = true;
                    FindHost.FormClosing += new FormClosingEventHandler(FindHost_FormClosing);
                }

                // These values are reapplied on every call, so the window is reset to 700x300, 100
                // px from the top and 300 px right of the main form's left edge.
                FindHost.Size = new Size(700, 300);
                FindHost.MinimumSize = new Size(600, 200);


                // Adding to the host's Controls reparents panel6, panel31 and panel2 out of the
                // main form, and trackBar1 into panel17.
                FindHost.Controls.Add(panel6);
                panel6.Size = new Size(200, 200);
                panel6.Dock = DockStyle.Left;

                FindHost.Controls.Add(panel31);
                panel31.Dock = DockStyle.Top;
                
                panel17.Controls.Add(trackBar1);
                trackBar1.Dock = DockStyle.Right;

                FindHost.MainPanel.Controls.Add(panel2);

                FindHost.ShowInTaskbar = false;
                FindHost.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                FindHost.Text = "Find";
                FindHost.Top = 100;
                FindHost.Left = mainForm.Left + 300;
                FindHost.TopMost = true;


                if (newFind)
                {
                    initToolTipsForFindHost(panel2);
                    initToolTipsForFindHost(panel6);
                    initToolTipsForFindHost(panel31);
                }
                else
                {
                    updateTooltipForFindHost();
                }


                // When the host is already showing, this call toggles the replace bar instead, so
                // a repeated Ctrl+F shows or hides replace.
                if (FindHost.Visible)
                {
                    ToggleReplaceToolbar();
                }

                FindHost.Show();

            }
            // Selected editor text becomes a literal pattern: "a.b" is escaped to "a\.b" so the
            // dot matches only a dot.
            if (xmlEditor.RichXmlBox.SelectionLength > 0)
            {
                textBox2.Text = Regex.Escape(xmlEditor.RichXmlBox.SelectedText);
            }

            // ... initiate focus
            if (textBox2.Text == findXPathResultsText)
            {
                // When the find box holds the XPath-results marker text, focus goes to the results
                // grid instead of the box.
                dataGridView5.Focus();
            }
            else
            {
                textBox2.Focus();
            }

        }

        /// <summary>
        /// Inside the floating host, Ctrl+F toggles the replace bar and is swallowed.
        /// </summary>
        void FindHost_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.F)
            {
                ToggleReplaceToolbar();
                e.Handled = true;
                e.SuppressKeyPress = true;

            }
        }


        /// <summary>
        /// Closing the host clears yellow highlighting; FindHost is not reset here, so the same
        /// host is reused on the next find.
        /// </summary>
        void FindHost_FormClosing(object sender, FormClosingEventArgs e)
        {
            flexController.ClearYellowHighlighting();
        }


        /// <summary>
        /// When an existing host is reused, only the case-sensitivity indicator and the find count
        /// label are refreshed.
        /// </summary>
        private void updateTooltipForFindHost()
        {
            ShowCaseSensitivity();

            SetFindCountLabel();
        }

        /// <summary>
        /// Walks all descendants depth-first and copies every non-empty toolTip1 text to the host's
        /// own tooltip, so controls moved into the host keep their hints.
        /// </summary>
        private void initToolTipsForFindHost(Control ctl)
        {
            string val;
            foreach (Control ctl1 in ctl.Controls)
            {
                bool x = false;
                val = toolTip1.GetToolTip(ctl1);
                if (val != string.Empty)
                {
                    FindHost.HostToolTip.SetToolTip(ctl1, val);
                }
                initToolTipsForFindHost(ctl1);
            }
        }

        /// <summary>
        /// Undo and redo go through the static XmlEditorClass and then return focus to the editor.
        /// </summary>
        private void button13_Click(object sender, EventArgs e)
        {
            XmlEditorClass.UndoXmlChange();
            xmlEditor.RichXmlBox.Focus();
        }

        private void button12_Click(object sender, EventArgs e)
        {
            XmlEditorClass.RedoXmlChange();
            xmlEditor.RichXmlBox.Focus();
        }

        /// <summary>
        /// Cut is deferred through the editor's focus timer, passing richTextBox1's selection
        /// length, and the editor is then focused.
        /// </summary>
        private void button7_Click(object sender, EventArgs e)
        {
            xmlEditor.initfocusTimer(XmlEditor.FocusType.cut, richTextBox1.SelectionLength);
            xmlEditor.RichXmlBox.Focus();
        }

        private void button6_Click(object sender, EventArgs e)
        {
            XmlEditor.Copy(xmlEditor.RichXmlBox);
            xmlEditor.RichXmlBox.Focus();
        }

        private void button8_Click(object sender, EventArgs e)
        {
            xmlEditor.DoPaste();
        }

        /// <summary>
        /// Exposes the selection-stack buttons so other classes can reach them.
        /// </summary>
        public Button PrevSelectionButton
        {
            get
            {
                return button18;
            }
        }

        public Button NextSelectionButton
        {
            get
            {
                return button17;
            }
        }

        /// <summary>
        /// Same actions as Ctrl+comma and Ctrl+period.
        /// </summary>
        private void button18_Click(object sender, EventArgs e)
        {
            xmlEditor.ChangeSelectionFromStack(true);
        }

        private void button17_Click(object sender, EventArgs e)
        {
            xmlEditor.ChangeSelectionFromStack(false);
        }

        /// <summary>
        /// Hides the groups menu, restores button22's color and clears contextMenuEntered.
        /// </summary>
        private void HideGroupsMenu()
        {
            contextMenuStrip3.Visible = false;

            button22.BackColor = Color.FromArgb(95, 105, 125);

            contextMenuEntered = false;
        }
        private void checkBox7_CheckedChanged(bool val)
        {
        }

        /// <summary>
        /// Once menu 2 closes, button19's highlight is removed.
        /// </summary>
        private void contextMenuStrip2_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            button19.BackColor = Color.Transparent;
        }

        private void contextMenuStrip2_MouseLeave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The enum's numeric value is used as the list position, so the ListOptionItems order must
        /// match the order of listView3's items. A value beyond the item count throws
        /// ArgumentOutOfRangeException in GetListOptionSetting.
        /// </summary>
        public int GetListOptionIndex(ListOptionItems itemType)
        {
            return Convert.ToInt32(itemType);
        }

        public bool GetListOptionSetting(ListOptionItems itemType)
        {
            int index = Convert.ToInt32(itemType);
            return listView3.Items[index].Checked;
        }

        /// <summary>
        /// Preserve-whitespace is the inverse of the TrimWhiteSpace option.
        /// </summary>
        public bool PreserveWhiteSpaceOption
        {
            get
            {
                return !GetListOptionSetting(ListOptionItems.TrimWhiteSpace);
            }
        }
        public bool RespectXmlSpacePreserveOption
        {
            get
            {
                return GetListOptionSetting(ListOptionItems.RespectXmlSpace);
            }
        }

        public bool IncludeXamlOption
        {
            get
            {
                return GetListOptionSetting(ListOptionItems.IncludeXaml);

            }
        }
        /// <summary>
        /// Creates the 300 ms timer on first use and starts it. Because the tick handler stops it,
        /// the timer fires once per start.
        /// </summary>
        private void initSelectionTimer()
        {
            if (selectionTimer == null)
            {
                selectionTimer = new System.Windows.Forms.Timer();
                selectionTimer.Tick += new EventHandler(selectionTimer_Tick);
                selectionTimer.Interval = 300;
            }
            selectionTimer.Start();
        }

        /// <summary>
        /// Hides currentContextMenu after the delay unless contextMenuEntered is set;
        /// HideGroupsMenu clears that flag.
        /// </summary>
        private void selectionTimer_Tick(object sender, EventArgs e)
        {
            selectionTimer.Stop();
            if (!contextMenuEntered)
            {
                if (currentContextMenu != null)
                {
                    currentContextMenu.Visible = false;
                }
            }
        }

    }
}
