using System;
using System.Windows.Forms;

namespace XmlTester
{
    /// <summary>
    /// Reformat dialog (Ctrl+W). The list items follow the XmlEditor.XmlFormatting order, because
    /// XmlEditor.updateFormattingOptions casts each selected index to that enum.
    /// </summary>
    public partial class XmlFormatOptions : Form
    {
        /// <summary>
        /// The selection option is only offered when the editor has a selection.
        /// </summary>
        public XmlFormatOptions(bool useSelection)
        {
            InitializeComponent();
            checkBox1.Enabled = useSelection;
        }

        public void SetUseSelection(bool useSelection)
        {
            checkBox1.Checked = useSelection;
        }

        /// <summary>
        /// A level outside the box's range (-1 for an empty tree) leaves the box at its nearest
        /// bound.
        /// </summary>
        public void SetBlockLevel(int blockLevel)
        {
            numericUpDown1.Value = Math.Max(numericUpDown1.Minimum, Math.Min(numericUpDown1.Maximum, blockLevel));
        }

        /// <summary>
        /// The nesting level after whose tags a blank line is added.
        /// </summary>
        public int GetBlockLevel()
        {
            return (int)numericUpDown1.Value;
        }

        public bool UseDocumentSelection
        {
            get { return checkBox1.Enabled && checkBox1.Checked; }
        }
    }
}
