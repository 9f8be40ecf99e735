/*
 * Runs the editor window's event handlers: opening and saving files, the recent-files list, the
 * left panel's three views (files, outline and XPath), the editor options list and custom button
 * painting. Opening a file and picking from the recent list both call DoSaveFileBeforeAction
 * first, and a Cancel result stops the action. A file whose folder is the system temp folder is
 * treated as untitled, so saving it goes through SaveFileAs instead of a save to its current path.
 * Option checkboxes in listView3 are matched by index against ListOptionItems entries, and each
 * match changes editor or layout state at once.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Xml.Schema;
using System.Diagnostics;
using FlexPath;

namespace XmlTester
{
    public partial class XmlForm : Form
    {
        private void dataGridView5_Click(object sender, EventArgs e)
        {
            // A click re-runs the selection handler with null sender and args, so clicking a row
            // that is already selected still refreshes whatever that handler shows.
            dataGridView5_SelectionChanged(null, null);
        }

        public Boolean DtdValidateOption
        {
            get
            {
                // The value is read from the options list on each access, so it follows the
                // checkbox state without any caching.
                return GetListOptionSetting(ListOptionItems.DtdValidationOn);
            }
        }

        internal void richTextBox1_DoubleClick(object sender, EventArgs e)
        {
            //check for search areas being visible
            Boolean xpathEditVisible = false;
            // The local starts as false and is passed in. The helper only ever raises it to true,
            // so false here means neither the find window nor the XPath edit panel is showing.
            xpathEditVisible = IsXPathEditVisible(xpathEditVisible);
            if (!xpathEditVisible)
            {
                // With no search area open, the two handlers are called in turn to open one. Once
                // an area is visible, the double-click goes to the flex controller instead.
                button5_Click(null, null);
                toolStripLabel5_Click(null, null);
            }
            else
            {
                flexController.XmlEditor_DoubleClick();
            }
        }

        private bool IsXPathEditVisible(bool xpathEditVisible)
        {
            // FindHost may not have been created yet, so it is null-checked before Visible is
            // read.
            if (FindHost != null)
            {
                if (FindHost.Visible)
                {
                    xpathEditVisible = true;
                }
            }
            // Panel1 of splitContainer10 is taken as the XPath edit area: it counts as visible
            // whenever it is not collapsed.
            if (!splitContainer10.Panel1Collapsed)
            {
                xpathEditVisible = true;
            }
            // Returns the value passed in unless one of the checks above set it to true.
            return xpathEditVisible;
        }

        private void button9_Click(object sender, EventArgs e)
        {
            //ask whether to save the file first
            DialogResult saveOk = DoSaveFileBeforeAction("Open File");

            // Cancel means the user backed out of the save prompt or the save failed, so nothing
            // is opened. Yes and No both go on to the open dialog.
            if (saveOk == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Multiselect = false;

                //try to start browse at the current file location
                try
                {
                    // The inner try keeps a bad or missing source path from stopping the dialog.
                    // It then opens at its default folder.
                    String dir = Path.GetDirectoryName(flexController.SourceXmlFilePath);
                    // GetTempPath ends with a separator and GetDirectoryName does not, so one is
                    // appended before comparing. For example, "C:\Temp\new1.xml" gives "C:\Temp",
                    // which becomes "C:\Temp\" and matches. A file in the temp folder counts as
                    // untitled, and the dialog is not pointed there.
                    if (dir + Path.DirectorySeparatorChar != Path.GetTempPath())
                    {
                        dlg.InitialDirectory = dir;
                    }
                    dlg.DereferenceLinks = true;    //resolve shortcut links
                }
                catch { }

                // Only the XSLT editor sets a file filter. The other editor types change only the
                // dialog title.
                if (XmlEditorClass.EditorType == Form1.EditorType.Editor1 || XmlEditorClass.EditorType == Form1.EditorType.Editor2)
                {
                    dlg.Title = "Open XML File";
                }
                else if (XmlEditorClass.EditorType == Form1.EditorType.XsltEditor)
                {
                    dlg.Title = "Open XSLT File";
                    dlg.Filter = "XSLT Files (*.xsl; *.xslt)| *.xsl; *.xslt| All Files (*.*)| *.*";
                }
                else if (XmlEditorClass.EditorType == Form1.EditorType.ParamsEditor)
                {
                    dlg.Title = "Open XML Parameters File";
                }

                DialogResult dRes = dlg.ShowDialog();
                if (dRes != DialogResult.OK)
                {
                    return;
                }
                // Multiselect is off, so FileName holds the one chosen path.
                String path = dlg.FileName;

                //open existing file in new tabbed window
                mainForm.OpenNewXmlFile(path);
            }
            catch { }
        }

        private void button11_Click(object sender, EventArgs e)
        {
            // The button only forwards to SaveFileAs, which asks for the path.
            SaveFileAs();
        }

        /// <summary>
        /// The path is set on the controller, on the editor and on the file label before the save
        /// runs. These stay changed even if the save then fails. The title bar, the recent list and
        /// the saved icon are updated only after a successful save.
        /// </summary>
        private void SaveFileAs()
        {
            //Use a file save dialog to specify the new path to save the XML file
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Save File As";
            if (xmlEditor.EditorType == Form1.EditorType.XsltEditor)
            {
                dlg.Filter = "XSLT File (*.xsl)|*.xsl | All Files (*.*)| *.*";
            }
            else
            {
                dlg.Filter = "All Files (*.*)| *.*";
            }
            // oldPath is captured but not read again in this method.
            String oldPath = flexController.SourceXmlFilePath;
            dlg.FileName = Path.GetFileName(flexController.SourceXmlFilePath);
            String dir = Path.GetDirectoryName(flexController.SourceXmlFilePath);
            // The same untitled check as the open handler applies: a file in the temp folder
            // leaves the dialog at its default folder.
            if (Path.GetTempPath() != dir + Path.DirectorySeparatorChar)
            {
                dlg.InitialDirectory = dir;
            }

            // Apply the dialogue
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            String path = dlg.FileName;
            //if no file ext, apply .xml
            if (Path.GetExtension(path) == String.Empty)
            {
                // Example: "C:\docs\notes" becomes "C:\docs\notes.xml". A name that already has
                // any extension, such as "notes.txt", is kept as typed.
                path = path + ".xml";
            }

            flexController.SourceXmlFilePath = path;
            xmlEditor.LoadedFilePath = path;
            UpdateFileLabel(path);

            //do the save
            Form1.CurrentXmlEditor = this;
            Boolean saveWell = xmlEditor.DoFileSaveNoTimer(path);

            if (saveWell)
            {
                xmlEditor.HostingForm.Text = Path.GetFileName(path);
                mainForm.AddToList(path);
                ShowFileItemSaved(path);
            }

        }

        private void toolStripButton5_Click_1(object sender, EventArgs e)
        {
            // Toggles the menu item's check state. toolStripLabel4_Click reuses this handler, so
            // both controls act the same.
            toolStripMenuItem2.Checked = !toolStripMenuItem2.Checked;
        }

        private void dataGridView5_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
        }

        private void dataGridView5_MouseClick(object sender, MouseEventArgs e)
        {
            
            // Row -1 asks for the header cell, and X is its left edge. Only clicks to the right of
            // column 4's header edge open the replace toolbar.
            int y = dataGridView5.GetCellDisplayRectangle(4, -1, false).X;
            if (e.X > y)
            {
                // The flag stops an already visible replace toolbar from being shown again.
                if (!replaceToolbarVisible)
                {
                    ShowReplaceToolbar();
                }
            }
        }

        private void toolStripLabel4_Click(object sender, EventArgs e)
        {
            this.toolStripButton5_Click_1(null, null);
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count > 0)
            {
                // Only the first selected index is passed on, even when several items are
                // selected.
                xmlEditor.GetXsdDetail(listView1.SelectedIndices[0]);
            }
        }

        private void listView1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (listView1.SelectedIndices.Count > 0)
                {
                    // Wrapping is applied only when the cached expected type is element. Focus
                    // goes back to the editor whatever the list type.
                    if (xmlEditor.cachedExpectedType == XmlEditor.expectedListType.element)
                    {
                        xmlEditor.DoElementWrapper(listView1.SelectedItems[0].Text);
                    }
                    xmlEditor.RichXmlBox.Focus();
                }
            }
            catch { }
        }

        public Boolean AutocompletePopupOn
        {
            get
            {
                return GetListOptionSetting(ListOptionItems.ShowDropDownExpectedParticles);
            }
        }

        private void viewToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void button33_Paint(object sender, PaintEventArgs e)
        {
            // isMouseOverButton and btn are filled by GetButtonDetails from the sender and the
            // current mouse position. Colors are then picked from hover and enabled state and
            // passed by ref to the shared fill routine.
            Control btn;
            bool isMouseOverButton;
            Form1 fm1 = xmlEditor.FrmMainLocal;
            GetButtonDetails(sender, out btn, out isMouseOverButton);

            Boolean isBrightButton = true;

            Color backCol;
            Color fontCol;
            if (!btn.Enabled)
            {
                backCol = Color.FromArgb(40, 73, 127);
                fontCol = Color.FromArgb(80, 113, 167);
            }

            if (isBrightButton)
            {

                // Hover inverts the pair: the light blue becomes the fill with white text, where
                // the resting state draws light blue text on white.
                if (isMouseOverButton)
                {
                    backCol = Color.FromArgb(160, 203, 247);
                    fontCol = Color.White;
                }
                else
                {
                    fontCol = Color.FromArgb(160, 203, 247);
                    backCol = Color.White;
                }
            }
            else
            {
                if (isMouseOverButton || !btn.Enabled)
                {
                    fontCol = Color.FromArgb(160, 203, 247);
                    backCol = Color.FromArgb(80, 113, 167);
                }
                else
                {
                    backCol = Color.FromArgb(160, 203, 247);
                    fontCol = Color.FromArgb(80, 113, 167);
                }
            }
            Form1.DrawButtonFill(sender, e, btn, ref fontCol, ref backCol);
        }

        /// <summary>
        /// Both the mouse position and the control's top-left are converted into the client
        /// coordinates of the control's form, so nested containers do not shift the test. The test
        /// is half-open. Example: a control at (10,20) sized 50x30 counts X from 10 to 59 and Y
        /// from 20 to 49, so a mouse at X=60 is outside.
        /// </summary>
        public void GetButtonDetails(object sender, out Control btn, out bool isMouseOverButton)
        {
            btn = (Control)sender;

            //get button bounds relative to parent form
            Control frm = btn.FindForm();
            Point p = frm.PointToClient(System.Windows.Forms.Control.MousePosition);
            Point controlLocation = frm.PointToClient(btn.Parent.PointToScreen(btn.Location));

            isMouseOverButton = p.X >= controlLocation.X
              && p.Y >= controlLocation.Y
              && p.X < controlLocation.X + btn.Width
              && p.Y < controlLocation.Y + btn.Height;
        }

        private void button55_Click(object sender, EventArgs e)
        {
        }

        private void button56_Click(object sender, EventArgs e)
        {
            // The untitled test runs on the editor's loaded path. A folder equal to the temp
            // folder sends the save through the Save As dialog.
            String tempDir = Path.GetDirectoryName(xmlEditor.LoadedFilePath);

            if (tempDir + Path.DirectorySeparatorChar == Path.GetTempPath())
            {
                SaveFileAs();
            }
            else
            {
                // A real path is saved through the editor's timer-based save instead of the
                // immediate save used elsewhere.
                xmlEditor.BeginFileSaveTimer(xmlEditor.LoadedFilePath, false);
            }

            //check for list & add
            if (!listView2.Items.ContainsKey(xmlEditor.LoadedFilePath))
            {
                mainForm.AddToList(xmlEditor.LoadedFilePath);
            }
        }

        public void ShowFileItemSaved(String path)
        {
            // Nothing happens when the path has no item in the recent list.
            if (listView2.Items.ContainsKey(path))
            {
                listView2.Items[path].ImageIndex = 13;
            }
        }

        /// <summary>
        /// Returns No when the file is already saved or the user declines, so callers go ahead. It
        /// returns Yes after a save was requested, and Cancel when the user cancels or when a save
        /// to the existing path reports failure. Callers stop only on Cancel.
        /// </summary>
        public DialogResult DoSaveFileBeforeAction(String caption)
        {
            //ask whether to save the file first - no timer

            DialogResult saveOk = DialogResult.No;
            if (!xmlEditor.XmlIsSaved)
            {
                // The find window's TopMost is dropped while the prompt is open and restored
                // afterwards, so the find window does not sit above the prompt.
                if (FindHost != null) FindHost.TopMost = false;
                saveOk = MessageBox.Show(new Form(), "Save current file first?", caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if (FindHost != null) FindHost.TopMost = true;
            }
            if (saveOk == System.Windows.Forms.DialogResult.Yes)
            {
                String tempDir = Path.GetDirectoryName(xmlEditor.LoadedFilePath);

                //check for untitled, if so do save as
                if (tempDir + Path.DirectorySeparatorChar == Path.GetTempPath())
                {
                    SaveFileAs();
                }
                else
                {
                    Boolean saveWell = xmlEditor.DoFileSaveNoTimer(xmlEditor.LoadedFilePath);
                    if (!saveWell)
                    {
                        saveOk = DialogResult.Cancel;
                    }
                }
            }
            return saveOk;
        }

        private void highlightLabel(object sender)
        {
            // Exactly one label, the sender, is drawn white and the rest silver. This relies on
            // initLabels having filled the list.
            foreach (System.Windows.Forms.Label lb in labels)
            {
                if (sender == lb)
                {
                    lb.ForeColor = Color.White;
                }
                else
                {
                    lb.ForeColor = Color.Silver;
                }
            }
        }

        private void showOutlineButtons(Boolean doShow)
        {
            button41.Visible = doShow;
            button42.Visible = doShow;

        }

        private void showFilesButtons(Boolean doShow)
        {
            button43.Visible = doShow;
        }

        private void label32_Click(object sender, EventArgs e)
        {
            //XML files
            SlimFlex.freezeControl(splitContainer3.Panel1);
            showOutlineButtons(false);
            showFilesButtons(true);
            highlightLabel(sender);

            panel42.BringToFront();

            SlimFlex.unFreezeControl(splitContainer3.Panel1);
            splitContainer3.Panel1.Refresh();

        }

        private void label29_Click(object sender, EventArgs e)
        {
            //outline
            SlimFlex.freezeControl(splitContainer3.Panel1);
            showOutlineButtons(true);
            showFilesButtons(false);
            highlightLabel(sender);

            // Bringing splitContainer8 forward covers the other views stacked in the same panel.
            splitContainer8.BringToFront();

            SlimFlex.unFreezeControl(splitContainer3.Panel1);
            splitContainer3.Panel1.Refresh();
        }

        public void SwitchRecentFilesList()
        {
            ShowTreePanel();
            // Child index 0 is the frontmost control, the position that BringToFront gives. If the
            // recent-files panel is not in front it is brought forward. Otherwise the outline is
            // shown, so repeated calls switch between the two.
            int pIndex = splitContainer3.Panel1.Controls.GetChildIndex(panel42);
            if (pIndex != 0)
            {
                panel42.BringToFront();
                panel42.Focus();
            }
            else
            {
                splitContainer8.BringToFront();
                treeView1.Focus();
            }
        }

        private void panel43_Paint(object sender, PaintEventArgs e)
        {
            Form1.GradientBrushGreyColorToolbar(sender, e);
        }

        private void label40_Click(object sender, EventArgs e)
        {
            // Opens a web address with the system's default handler. Any failure to start it is
            // ignored.
            try
            {
                Process.Start("http://vendor.example");
            }
            catch { }
        }

        private void label40_MouseEnter(object sender, EventArgs e)
        {
            // The hand cursor is set on the whole form while the pointer is over the label and
            // reset to the default when it leaves.
            this.Cursor = Cursors.Hand;
        }

        private void label40_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }

        private void listView2_DoubleClick(object sender, EventArgs e)
        {
            // Double-click opens a file only in double-click mode. In single-click mode
            // listView2_Click has already handled the item.
            if (!isMouseClicksSingle)
            {
                if (listView2.SelectedItems.Count > 0)
                {
                    ListViewItem lvi = listView2.SelectedItems[0];
                    OpenFileFromRecents(lvi);
                }
            }

        }

        private void OpenFileFromRecents(ListViewItem lvi)
        {
            //ask whether to save the file first
            DialogResult saveResult = DoSaveFileBeforeAction("Open File");

            if (saveResult == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            // Item names hold the full file path, so the name is used both as the path and as the
            // list key. Zip entries ("\/") and web paths go straight to the open.
            if (File.Exists(lvi.Name) || lvi.Name.Contains("\\/") || lvi.Name.StartsWith("http:") || lvi.Name.StartsWith("ftp:"))
            {
                //open existing file in new tabbed window
                mainForm.OpenNewXmlFile(lvi.Name);
            }
            else
            {
                DialogResult dlg = MessageBox.Show("File not found - remove from list?", "Open File", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if (dlg == DialogResult.Yes)
                {
                    mainForm.RemoveRecentFileFromList(lvi.Name);
                    lvi.Remove();
                }
            }
            // The list is stored whether the file opened, was removed or was kept, so the
            // in-memory and stored lists stay in step.
            mainForm.StoreList();

        }

        private void listView2_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A selects every item. Enter opens only the first selected item, and Delete can
            // remove several.
            if (e.Control && e.KeyCode == Keys.A)
            {
                //select all
                foreach (ListViewItem lvi in listView2.Items)
                {
                    lvi.Selected = true;
                }
            }
            else if (e.KeyCode == Keys.Return)
            {
                if (listView2.SelectedItems.Count > 0)
                {
                    ListViewItem lvi = listView2.SelectedItems[0];
                    OpenFileFromRecents(lvi);
                }
            }
            else if (e.KeyCode == Keys.Delete)
            {
                //delete
                if (listView2.SelectedItems.Count > 0)
                {
                    DialogResult saveResult = MessageBox.Show("Remove selected files from list?", "Remove Files", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);


                    // Keys are gathered first and items removed afterwards, because removing items
                    // while looping over SelectedItems would change that collection during the
                    // loop. If the user answers No the key list stays empty and nothing is
                    // removed, but the list is still stored.
                    List<String> keysToRemove = new List<string>();
                    if (saveResult == System.Windows.Forms.DialogResult.Yes)
                    {
                        foreach (Object objLs in listView2.SelectedItems)
                        {
                            ListViewItem lvi = (ListViewItem)objLs;
                            keysToRemove.Add(lvi.Name);
                        }
                    }
                    foreach (String str in keysToRemove)
                    {
                        mainForm.RemoveRecentFileFromList(str);
                        listView2.Items[str].Remove();
                    }
                    mainForm.StoreList();
                }
            }
        }

        private void button64_Click(object sender, EventArgs e)
        {
            // Starts another instance of the running executable. The current instance stays open.
            Process.Start(Application.ExecutablePath);
        }

        private void label41_Click(object sender, EventArgs e)
        {
            mainForm.ShowHelpDocs();
        }

        private void button65_Click(object sender, EventArgs e)
        {
            // Removes panel44 from its parent panel, which takes it off screen. The panel is not
            // disposed here.
            panel36.Controls.Remove(panel44);
        }

        private void button66_Click(object sender, EventArgs e)
        {
            mainForm.ShowPrintPreview();
        }

        private void listView2_DragEnter(object sender, DragEventArgs e)
        {
            // The top-level form is activated on drag entry. Only file drops are accepted, as
            // copies, and the drop itself is handed to HandleDragDrop.
            mainForm.TopLevelForm.Activate();
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void listView2_DragDrop(object sender, DragEventArgs e)
        {
            HandleDragDrop(e);
        }

        private void label38_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start("http://vendor.example/xmlquire");
            }
            catch { }
        }

        private void initLabels()
        {
            // The list is built once, with three labels. Later calls keep the existing list.
            if (labels == null)
            {
                labels = new List<System.Windows.Forms.Label>(3);
                labels.Add(label32);
                labels.Add(label43);
                labels.Add(label44);
            }
        }

        private void label32_MouseEnter(object sender, EventArgs e)
        {
            // These hover handlers work for any control: a sender that is not a Control is
            // ignored. Leave resets the back color to transparent.
            System.Windows.Forms.Control lb = sender as System.Windows.Forms.Control;
            if (lb != null)
            {
                lb.BackColor = Color.FromArgb(55, 65, 85);
            }
        }

        private void label32_MouseLeave(object sender, EventArgs e)
        {
            System.Windows.Forms.Control lb = sender as System.Windows.Forms.Control;
            if (lb != null)
            {
                lb.BackColor = Color.Transparent;
            }
        }

        /// <summary>
        /// Returns true when the source path has changed since the last XPath refresh, and records
        /// the new path. Example: source "a.xml" with the cache null gives true and caches "a.xml",
        /// so a second call gives false. A null source path always gives false. Even when true, a
        /// current parse error of type XML turns the result to false, but the new path stays
        /// cached.
        /// </summary>
        private bool isXPathRefreshRequired()
        {
            bool reint;
            if (flexController.SourceXmlFilePath == null)
            {
                reint = false;
            }
            else if (cachedXPathTarget == null)
            {
                reint = true;
            }
            else if (flexController.SourceXmlFilePath == cachedXPathTarget)
            {
                reint = false;
            }
            else
            {
                reint = true;
            }

            if (reint)
            {
                cachedXPathTarget = flexController.SourceXmlFilePath;
                if (xmlEditor.CurrentXmlParseError != null)
                {
                    if (xmlEditor.CurrentXmlParseError.ErrorType == XmlForm.XmlErrorType.XML)
                    {
                        //no need to refresh
                        reint = false;
                    }
                }
            }

            return reint;
        }

        private void label44_Click(object sender, EventArgs e)
        {
            //xpath summary file
            flexController.InitializeVariablesGrid();

            // The default XPath file is loaded before the panels are rearranged. The variables
            // grid is initialised before that.
            XPathFileHandler.LoadDefaultXPathFile();
            SlimFlex.freezeControl(splitContainer3.Panel1);
            showOutlineButtons(false);
            showFilesButtons(false);
            highlightLabel(sender);

            // The options list is collapsed to a 3-pixel black strip. button19_Click treats any
            // height under 10 as collapsed and expands it.
            this.listView3.BackColor = Color.Black;
            this.listView3.Size = new Size(10, 3);

            // Adding the table and grid to panel43 moves them out of any earlier parent.
            // BringToFront then layers them, and panel43 is raised above the other views.
            panel43.Controls.Add(tableLayoutPanel2);
            tableLayoutPanel2.BringToFront();

            panel43.Controls.Add(dataGridView3);
            dataGridView3.BringToFront();
            panel43.BringToFront();

            SlimFlex.unFreezeControl(splitContainer3.Panel1);
            splitContainer3.Panel1.Refresh();

            // Variables are rebuilt from the editor text only when isXPathRefreshRequired reports
            // a new source file. That call also updates the cached path.
            if (isXPathRefreshRequired())
            {
                flexController.refreshVariables(richTextBox1.Text);
            }
        }

        private void listView3_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            int i = e.Item.Index;
            // Each option is found by comparing the item's position with the index of a
            // ListOptionItems entry. Reordering the options list therefore changes which branch
            // runs.
            if (i == GetListOptionIndex(ListOptionItems.EnableWordWrap))
            {
                // Word wrap changes line positions, so the line-number panel and the element
                // marker are redrawn after it.
                this.XmlEditorClass.RichXmlBox.WordWrap = e.Item.Checked;
                RepositionLineNumberPanel();
                xmlEditor.ShowElementMarker();
            }
            else if (i == GetListOptionIndex(ListOptionItems.XsdValidationOn))
            {
                // Turning XSD or DTD validation off clears that schema error type and redraws the
                // marker. Turning it on here does nothing extra.
                if (!e.Item.Checked)
                {
                    xmlEditor.CancelSchemaError(XmlForm.XmlErrorType.XSD);
                    xmlEditor.ShowElementMarker();
                }

            }
            else if (e.Item.Index == GetListOptionIndex(ListOptionItems.XsdUseSchemaLocation))
            {
                //xsi:schemaLocation
                mainForm.setXsdSchemaLocationSettings(e.Item.Checked);
            }
            else if (i == GetListOptionIndex(ListOptionItems.DtdValidationOn))
            {
                if (!e.Item.Checked)
                {
                    xmlEditor.CancelSchemaError(XmlForm.XmlErrorType.DTD);
                    xmlEditor.ShowElementMarker();
                }
            }
            else if (i == GetListOptionIndex(ListOptionItems.ShowSideExpectedParticles))
            {
                if (!e.Item.Checked)
                {
                    // Panel2 is made visible before Panel1 collapses, so the two side panels swap
                    // and one of them stays shown.
                    if (splitContainer5.Panel2Collapsed)
                    {
                        splitContainer5.Panel2Collapsed = false;
                    }
                    splitContainer5.Panel1Collapsed = true;
                }
                else
                {
                    splitContainer5.Panel1Collapsed = false;
                    splitContainer5.Panel2Collapsed = true;
                }

            }
            else if (i == GetListOptionIndex(ListOptionItems.ShowXPathFileButtons))
            {
                button57.Visible = e.Item.Checked;
                button58.Visible = e.Item.Checked;
            }
            else if (i == GetListOptionIndex(ListOptionItems.IncludeXaml))
            {
                // The static flag is always updated. The schema set is reloaded only when Xaml is
                // switched on, with true passed to the loader.
                Form1.IncludeXamlSchema = e.Item.Checked;

                if (e.Item.Checked)
                {
                    xmlEditor.GetXmlSchemaSetFromMainForm(true);
                }
            }


        }

        private void button19_MouseEnter(object sender, EventArgs e)
        {
            button19.BackColor = Color.FromArgb(55, 65, 85);

        }

        private void button19_MouseLeave(object sender, EventArgs e)
        {
        }

        private Boolean isMouseClicksSingle
        {
            // The mode is kept in the button's Tag. Convert.ToBoolean gives false for a null Tag,
            // so double-click mode is the starting mode until the tag is set.
            get { return Convert.ToBoolean(button43.Tag); }
        }

        private void button43_Click_1(object sender, EventArgs e)
        {
            // Passes the opposite of the current Tag value, so each click switches between
            // single-click and double-click opening.
            showMouseClicksButton(!Convert.ToBoolean(button43.Tag));
        }

        private void listView2_Click(object sender, EventArgs e)
        {
            if (isMouseClicksSingle)
            {
                if (listView2.SelectedItems.Count > 0)
                {
                    ListViewItem lvi = listView2.SelectedItems[0];
                    OpenFileFromRecents(lvi);
                }
            }
        }

        private void button51_Click(object sender, EventArgs e)
        {
        }

        private void button19_Click(object sender, EventArgs e)
        {
            // Height under 10 means collapsed, for example the 3 pixels set by label44_Click. The
            // list then expands to 335 pixels on a light background. Otherwise it shrinks back to
            // a black strip.
            if (this.listView3.Height < 10)
            {
                listView3.BackColor = Color.Gainsboro;
                listView3.Size = new Size(10, 335);
            }
            else
            {
                listView3.Size = new Size(0, 3);
                listView3.BackColor = Color.Black;
            }

        }

        public void setNewXPathFilePath(String fPath)
        {
            // The label shows only the file name, and the tooltip carries the full path.
            this.toolStripLabel1.Text = System.IO.Path.GetFileName(fPath);
            this.toolStripLabel1.ToolTipText = fPath;
        }

        private void button57_Click(object sender, EventArgs e)
        {
            try
            {
                String minThreshhold = "";
                // An empty threshold and the "Standard" library type are passed to the dialog. The
                // returned path becomes the label text, the library labels are refreshed and the
                // grid's data source is cleared so old results are not shown. Any exception skips
                // the remaining steps silently.
                String fPath = SlimFlex.OpenXPathLibraryDialog(minThreshhold, "Standard");
                setNewXPathFilePath(fPath);

                SlimFlex.AllUpdateLibraryLabels();
                dataGridView2.DataSource = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The mouse point is converted against this form, while the control location is converted
        /// against the control's own form.
        /// </summary>
        public void GetButtonDetailsF(object sender, out Control btn, out bool isMouseOverButton)
        {
            btn = (Control)sender;

            //get button bounds relative to parent form
            Point p = this.PointToClient(System.Windows.Forms.Control.MousePosition);
            Point controlLocation = btn.FindForm().PointToClient(btn.Parent.PointToScreen(btn.Location));

            isMouseOverButton = p.X >= controlLocation.X
              && p.Y >= controlLocation.Y
              && p.X < controlLocation.X + btn.Width
              && p.Y < controlLocation.Y + btn.Height;
        }

        private void button58_Paint(object sender, PaintEventArgs e)
        {
            System.Windows.Forms.Control btn = sender as System.Windows.Forms.Control;
            bool isMouseOverButton;
            // The out parameter overwrites the cast done above, so btn always ends as the sender
            // cast to Control.
            GetButtonDetailsF(sender, out btn, out isMouseOverButton);

            Color backCol;
            Color fontCol;
            // Hover and disabled share the darker pair. Only the resting, enabled state uses the
            // lighter fill.
            if (isMouseOverButton || !btn.Enabled)
            {
                fontCol = Color.FromArgb(55, 65, 75);
                backCol = Color.FromArgb(35, 45, 65);
            }
            else
            {
                backCol = Color.FromArgb(95, 105, 125);
                fontCol = Color.FromArgb(35, 45, 65);
            }
            Form1.DrawButtonFillH(sender, e, btn, ref backCol, ref fontCol, 0);
        }

        private void button58_Click(object sender, EventArgs e)
        {
            //save xpath library as
            String newFile = XPathFileHandler.SaveXPathLibraryAs();

            // An empty result means no file was saved, and the label keeps the old path.
            if (newFile != string.Empty)
            {
                setNewXPathFilePath(newFile);
            }
        }

        private void panel45_Paint(object sender, PaintEventArgs e)
        {
            Form1.GradientBrushGreyColorToolbarLight(sender, e);
        }

        private void XmlForm_Shown(object sender, EventArgs e)
        {
            // Options are read from settings\options.txt under the adjusted app-data folder. The
            // EditorOptions object is built before the Xaml setting is read from the options list.
            String optionPath = Form1.GetAdjustedAppDataDirectory() + "\\settings\\options.txt";
            editorOptions = new EditorOptions(listView3, optionPath, this);

            Form1.IncludeXamlSchema = GetListOptionSetting(ListOptionItems.IncludeXaml);

            // The schema set is loaded only when the resource folder exists.
            if (Directory.Exists(Form1.ResourceFilePath))
            {
                xmlEditor.GetXmlSchemaSetFromMainForm();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit dispose, not during
            // finalization. The base class then releases the form itself.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
