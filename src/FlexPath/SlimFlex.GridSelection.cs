/*
 * Responds to selection changes in the attribute and variable grids, keeping them in step with the
 * XML editor, the tree view and the results grid. Code elsewhere sets a control's Tag to "x" while
 * it changes that control, and these handlers act only while the relevant Tags are "".
 * InhibitVariableGridSelection, set on every open instance through
 * SetInhibitVariableGridSelectionAll, turns the attribute handler off entirely.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.XPath;
using XmlTester;

namespace FlexPath
{
    public partial class SlimFlex
    {
        
        /// <summary>
        /// Any exception is swallowed, so a failed sync leaves the grids as they were. A row index
        /// of -1 skips the editor selection but still runs the focus-based clearing below.
        /// </summary>
        public void attGridView4_SelectionChanged(int rowIndex)
        {
            if (InhibitVariableGridSelection)
                return;
            try
            {
                UnhighlightAttribute();
                if ((string)dgvAttributes4.Tag == "" && (string)richXmlEditorBox3.Tag == "")
                {
                    if (dgvAttributes4.Rows.Count > 0)
                    {
                        if (rowIndex > -1) 
                            SelectedFromGrid(true,rowIndex,true);

                    }
                }
                
                // While the tree view has focus the attribute grid keeps no selection, and while
                // the results grid has focus it loses its selection only when the selected result
                // row is of type Element; with no result cell selected, ResultElementSelected is
                // false and nothing is cleared.
                if (treeView1.Focused)
                    dgvAttributes4.ClearSelection();
                else if (dgvResults2.Focused)
                {
                    if (dgvAttributes4.SelectedRows.Count > 0)
                    {
                        if (dgvResults2.SelectedCells.Count == 0)
                        {
                            try
                            {
                                if (ResultElementSelected())
                                    dgvAttributes4.ClearSelection();
                            }
                            catch
                            {
                            }

                        }
                        else
                            if (ResultElementSelected())
                                dgvAttributes4.ClearSelection();
                    }
                }
            }
            catch
            {
            }
        }
       
        /// <summary>
        /// Undoes the value-cell colour set by HighlightAttributesGridRow, but only while the grid
        /// has focus and the stored row is still in range; -1 marks that no row is highlighted.
        /// </summary>
        public void UnhighlightAttribute()
        {
            if (highlightedValueRow > -1 && highlightedValueRow < dgvAttributes4.Rows.Count)
                if (dgvAttributes4.Focused)
                    try
                    {

                        dgvAttributes4.Rows[highlightedValueRow].Cells[2].Style.BackColor = SystemColors.Window;
                        highlightedValueRow = -1;
                    }
                    catch
                    {
                    }
        }
        
        public void VariablesGrid_SelectionChange()
        {
            // Skipped while ChangeGroupSelection or ManageImport is changing the grid, since they
            // set its Tag to "x" first.
            if ((string)dgvVariables3.Tag == "")
                selectTreeNodeFromSelectedViewCell(dgvVariables3);
            if (!dgvVariables3.Focused)
                dgvVariables3.ClearSelection();
        }
        
        public static void SetInhibitVariableGridSelectionAll(bool setVal)
        {
            foreach (SlimFlex sflex in flexList)
                sflex.InhibitVariableGridSelection = setVal;
        }

        private void dataGridView3_DataError(object sender,DataGridViewDataErrorEventArgs e)
        {
            MessageBox.Show("Data Integrity Problem, check for duplicate Variable Name", "Data Integrity", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void dataGridView2_DataError(object sender,DataGridViewDataErrorEventArgs e)
        {
            MessageBox.Show("Data Integrity Problem, check for duplicate Expression Name", "Data Integrity", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
