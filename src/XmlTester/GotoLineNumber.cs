using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace XmlTester
{
    /// <summary>
    /// Go-to-line dialog (Ctrl+G). XmlForm creates it once, then on each use disables the Go
    /// button and passes the editor with the line ends counted by LineCounter.
    /// </summary>
    public partial class GotoLineNumber : Form
    {
        private XmlEditor editor;
        private Dictionary<int, int> lineNumberChar;

        public GotoLineNumber()
        {
            InitializeComponent();
        }

        public void DisableButton()
        {
            button1.Enabled = false;
        }

        public void InitForm(XmlEditor editor, Dictionary<int, int> lineNumberChar)
        {
            this.editor = editor;
            this.lineNumberChar = lineNumberChar;
            label1.Text = "Line number (1 - " + LastLine(lineNumberChar) + "):";
            textBox1_TextChanged(null, null);
            textBox1.SelectAll();
            textBox1.Focus();
        }

        /// <summary>
        /// The last line is the one after the final '\n', so "a\nb" has 2 lines.
        /// </summary>
        private static int LastLine(Dictionary<int, int> lineNumberChar)
        {
            return lineNumberChar.Count + 1;
        }

        /// <summary>
        /// Line 1 starts at 0; line N starts after the '\n' that ends line N-1. For "ab\ncd",
        /// line 2 starts at 3.
        /// </summary>
        private static int LineStart(Dictionary<int, int> lineNumberChar, int line)
        {
            return line == 1 ? 0 : lineNumberChar[line - 1] + 1;
        }

        private int GetLine()
        {
            int line;
            if (lineNumberChar != null && int.TryParse(textBox1.Text.Trim(), out line)
                && line >= 1 && line <= LastLine(lineNumberChar))
            {
                return line;
            }
            return -1;
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            button1.Enabled = GetLine() > 0;
        }

        /// <summary>
        /// Puts the caret at the start of the line, scrolls to it and hides the dialog.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            int line = GetLine();
            if (line < 0)
            {
                return;
            }
            RichTextBox rtb = editor.RichXmlBox;
            rtb.Select(LineStart(lineNumberChar, line), 0);
            rtb.ScrollToCaret();
            this.Hide();
            rtb.Focus();
            editor.HandleSelectionChange(false);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// The dialog is reused, so closing it only hides it.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
