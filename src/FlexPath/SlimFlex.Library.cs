/*
 * Manages the XPath expression library and the element label. It binds the variables grid to the
 * handler's filtered view, filters that view by the selected group and locates library and data
 * folders. ManageImport binds the grid and then calls ChangeGroupSelection, which rewrites the
 * view's RowFilter while the grid's Tag is "x" so selection handlers ignore the change.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.XPath;
using XmlTester;

namespace FlexPath
{
    public partial class SlimFlex
    {
        /// <summary>
        /// Clears the yellow editor highlight when the user enters the editor, but not when
        /// SelectedFromGrid has set the Tag to "x" during its own selection work.
        /// </summary>
        public void XmlEditor_Enter()
        {
            if ((string)richXmlEditorBox3.Tag == "x")
                return;
            ClearYellowHighlighting();
        }
        
        public int SelectedStartOfLinePos
        {
            get
            {
                return selectedStartOfLinePos;
            }
            set
            {
                selectedStartOfLinePos = value;
            }
        }
        private void UpdateElementLabel() 
        {
            // A null name labels the prolog, and so does a name starting with '?' or '!', such as
            // a declaration or DOCTYPE; an empty name shows a bare "Element: " label.
            if (attributes.ElementName == null) 
                ctlElement.Text = "Prolog:";
            else
                if (attributes.ElementName.Length == 0)
                ctlElement.Text = "Element: ";
            else
                if (attributes.ElementName[0] == '?' || attributes.ElementName[0] == '!')
                ctlElement.Text = "Prolog:";
            else
                ctlElement.Text = "Element: " + attributes.ElementName;
        }
        
        private void HighlightAttributesGridRow(int attIndex)
        {
            if (dgvAttributes4.Rows.Count > 0) 
            {
                if (attIndex > -1)
                {
                    // Colours only the value column, which UnhighlightAttribute reverts; the row
                    // is recorded only if scrolling to it succeeds.
                    dgvAttributes4.Rows[attIndex].Cells[2].Style.BackColor = Color.FromArgb(255, 236, 139);
                    dgvAttributes4.ClearSelection();
                    try
                    {
                        dgvAttributes4.FirstDisplayedScrollingRowIndex = attIndex;
                        highlightedValueRow = attIndex;
                    }
                    catch
                    {
                    }
                }
                else
                    dgvAttributes4.ClearSelection();
            }
        }
        
        public bool IsXpath
        {
            get 
            {
                return true;
            }
        }

        public void InitialiseLibrary(string fileName)
        {
            
            xpHandler.InitialiseViewFromDatatable();
            ManageImport(xpHandler.ExpressionTable, fileName, "noModeYet");
            
        }

        /// <summary>
        /// Builds a DataView RowFilter from the selected group. (All Groups) shows variables
        /// outside the three special groups, and the special groups match exactly. Any other group
        /// also includes 'global' unless FilterGlobals is set, so a group named Team's gives group
        /// = 'Team''s' or group = 'global'. A filter the DataView rejects is ignored silently.
        /// </summary>
        public void ChangeGroupSelection()
        {
            string selected = xForm.SelectedGroupText;
            
            xpHandler.GroupName = selected;
    
            string setFilterLine = "";
            
            
            try
            {
                if (selected == "(All Groups)")
                    setFilterLine = "isvariable = 'true' and group <> 'Recycle Bin' and group <> 'XML Namespaces' and group <> 'XSLT Parameters'";
                else if (selected == "Recycle Bin")
                    setFilterLine = "(group = '" + xpHandler.GroupName + "')";
                else if ( selected == "XML Namespaces" || selected == "XSLT Parameters")
                    setFilterLine = "(group = '" + selected + "')";
                else
                {
                    setFilterLine = "group = '" + (selected ?? "").Replace("'", "''") + "'";
                    if (!xForm.FilterGlobals)
                        setFilterLine = setFilterLine + " or group = 'global'";
                }

                dgvVariables3.Tag = "x";
                xpHandler.VariablesDataView.RowFilter = setFilterLine;
                
                dgvVariables3.ClearSelection();
                dgvVariables3.Tag = "";
            }
            catch
            {
            }
        }
        
        public static string CurrentXPathLibraryPath
        {
            get
            {
                return currentXPathLibraryPath;
            }
        }

        /// <summary>
        /// Order matters: the path is stored, the grid is bound to the variables view, the group
        /// filter is applied, and only then are variables recomputed against the editor's text, a
        /// step skipped when the editor is empty. Errors from that refresh are shown as warnings;
        /// any other failure reports a general import error.
        /// </summary>
        private void ManageImport(DataTable importedDt,string expFilename, string modeText)
        {
            try
            {
                dgvVariables3.Tag = "x";
                currentXPathLibraryPath = expFilename;

                dgvVariables3.DataSource = xpHandler.VariablesDataView;
                dgvVariables3.Tag = "";
                ChangeGroupSelection();

                if (xpHandler != null)
                {
                    try
                    {
                        if (richXmlEditorBox3.Text != "")
                            refreshVariables(xpHandler.ExpressionTable, richXmlEditorBox3.Text);
                    }
                    catch (Exception e51)
                    {
                        if (richXmlEditorBox3.Text != "")
                            MessageBox.Show("Error: " + e51.Message, "Import XPath Library", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch (Exception e99)
            {
                MessageBox.Show("Error on importing XPath Library: " + e99.Message);
            }
        }
        
        
        private string OpenLaunchStageLibrary()
        {
            
            // Builds the default library file path under the adjusted application data folder.
            return XmlTester.Form1.GetAdjustedAppDataDirectory() + "\\xpath-files\\unfiled.cwbx";
        }

        public static string ResourcePath
        {
            set
            {
                resourcePath = value;
            }
        }

        /// <summary>
        /// Appends a fixed subfolder to resourcePath, which ResourcePath must have set first: for a
        /// resource path R it returns R\Data\settings when forSettings is true and R\Data\profile
        /// otherwise.
        /// </summary>
        private static string ApplicationDataPath(bool forSettings)
        {
            
            string appDataPath = resourcePath;
            
            if (forSettings)
                appDataPath = appDataPath + "\\Data\\settings";
            else
                appDataPath = appDataPath + "\\Data\\profile";
            
            return appDataPath;
        }
    }
}
