using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using FlexPath;

namespace XmlTester
{
    /// <summary>
    /// Print preview of the current editor's text (Ctrl+P). Form1 creates it once and reuses it;
    /// the text is printed plain in the editor's font, long lines wrapped at the margin.
    /// </summary>
    public partial class FormPrintPreview : Form
    {
        private string[] printLines = new string[0];
        private int printLineIndex;
        private int pageCount;
        private Font printFont;

        public FormPrintPreview(Form1 mainForm)
        {
            InitializeComponent();
            // PrinterInfo finds no printers where WMI is missing; the default printer is then used.
            foreach (PrinterInfo.Data printer in PrinterInfo.GetInfo())
            {
                toolStripComboBox1.Items.Add(printer.Name);
            }
            toolStripComboBox1.Visible = toolStripComboBox1.Items.Count > 0;
        }

        /// <summary>
        /// Takes the editor's text as it is now and shows its first page. Without a valid printer
        /// the window is hidden and InvalidPrinterException thrown, which the caller reports.
        /// </summary>
        public void showPreviewPage()
        {
            if (!printDocument1.PrinterSettings.IsValid)
            {
                this.Hide();
                throw new InvalidPrinterException(printDocument1.PrinterSettings);
            }
            string text = Form1.CurrentXmlEditor.XmlEditorClass.RichXmlBox.Text;
            printLines = text.Replace("\r\n", "\n").Replace("\t", "    ").Split('\n');
            // The document is set only now, so the control never previews without a printer.
            printPreviewControl1.Document = printDocument1;
            printPreviewControl1.StartPage = 0;
            printPreviewControl1.InvalidatePreview();
        }

        private void printDocument1_BeginPrint(object sender, PrintEventArgs e)
        {
            printLineIndex = 0;
            pageCount = 0;
            // The editor's font size is in RTF half-points.
            printFont = new Font(RtfFormatter.GetFontName(Form1.XmlEditorFontType), Form1.XmlEditorFontSize / 2f);
        }

        /// <summary>
        /// Fills the page between the margins with whole lines; a line taller than the space left
        /// goes to the next page, unless it is the first on the page.
        /// </summary>
        private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            RectangleF area = e.MarginBounds;
            float y = area.Top;
            while (printLineIndex < printLines.Length)
            {
                string line = printLines[printLineIndex];
                float height = e.Graphics.MeasureString(line.Length == 0 ? " " : line, printFont, (int)area.Width).Height;
                if (y + height > area.Bottom && y > area.Top)
                {
                    break;
                }
                e.Graphics.DrawString(line, printFont, Brushes.Black, new RectangleF(area.Left, y, area.Width, height));
                y += height;
                printLineIndex++;
            }
            pageCount++;
            e.HasMorePages = printLineIndex < printLines.Length;
        }

        private void printDocument1_EndPrint(object sender, PrintEventArgs e)
        {
            printFont.Dispose();
            ShowPageNumber();
        }

        private void ShowPageNumber()
        {
            toolStripLabel1.Text = "Page " + (printPreviewControl1.StartPage + 1) + " of " + pageCount;
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            try
            {
                printDocument1.Print();
            }
            catch
            {
                MessageBox.Show("Error when printing, please check you have a printer installed", "Print", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            if (printPreviewControl1.StartPage > 0)
            {
                printPreviewControl1.StartPage--;
                ShowPageNumber();
            }
        }

        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            if (printPreviewControl1.StartPage + 1 < pageCount)
            {
                printPreviewControl1.StartPage++;
                ShowPageNumber();
            }
        }

        private void toolStripComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            printDocument1.PrinterSettings.PrinterName = toolStripComboBox1.Text;
            printPreviewControl1.InvalidatePreview();
        }

        /// <summary>
        /// The preview is reused, so a user close only hides it.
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
