using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using FlexPath;

namespace XmlTester
{
    /// <summary>
    /// Print preview of the current editor's text (Ctrl+P). Form1 creates it once and reuses it;
    /// the text is printed plain in the editor's font, long lines wrapped at the margin. The
    /// preview pages are drawn here by the document's own page handler: PreviewPrintController
    /// (and so PrintPreviewControl) will not start without a valid printer, Mono's as .NET's.
    /// </summary>
    public partial class FormPrintPreview : Form
    {
        private string[] printLines = new string[0];
        private int printLineIndex;
        private int pageCount;
        private Font printFont;
        private List<Image> pageImages = new List<Image>();
        private int shownPage;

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
        /// Takes the editor's text as it is now and shows its first page.
        /// </summary>
        public void showPreviewPage()
        {
            string text = Form1.CurrentXmlEditor.XmlEditorClass.RichXmlBox.Text;
            printLines = text.Replace("\r\n", "\n").Replace("\t", "    ").Split('\n');
            RenderPreviewPages();
            shownPage = 0;
            ShowPage();
        }

        /// <summary>
        /// Draws every page into an image, in hundredths of an inch as on the printer: the
        /// printer's paper and margins where it has one, else A4 with 1 inch margins.
        /// </summary>
        private void RenderPreviewPages()
        {
            pictureBox1.Image = null;
            foreach (Image old in pageImages)
            {
                old.Dispose();
            }
            pageImages.Clear();
            Rectangle paper = new Rectangle(0, 0, 827, 1169);
            Margins margins = new Margins(100, 100, 100, 100);
            if (printDocument1.PrinterSettings.IsValid)
            {
                PaperSize size = printDocument1.DefaultPageSettings.PaperSize;
                paper = new Rectangle(0, 0, size.Width, size.Height);
                margins = printDocument1.DefaultPageSettings.Margins;
            }
            Rectangle marginBounds = new Rectangle(margins.Left, margins.Top,
                paper.Width - margins.Left - margins.Right, paper.Height - margins.Top - margins.Bottom);
            printDocument1_BeginPrint(this, new PrintEventArgs());
            PrintPageEventArgs pageArgs;
            do
            {
                Bitmap page = new Bitmap(paper.Width, paper.Height);
                page.SetResolution(100, 100);
                using (Graphics g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    pageArgs = new PrintPageEventArgs(g, marginBounds, paper, null);
                    printDocument1_PrintPage(this, pageArgs);
                }
                pageImages.Add(page);
            }
            while (pageArgs.HasMorePages);
            printDocument1_EndPrint(this, new PrintEventArgs());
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
        }

        private void ShowPage()
        {
            pictureBox1.Image = pageImages[shownPage];
            toolStripLabel1.Text = "Page " + (shownPage + 1) + " of " + pageCount;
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
            if (shownPage > 0)
            {
                shownPage--;
                ShowPage();
            }
        }

        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            if (shownPage + 1 < pageCount)
            {
                shownPage++;
                ShowPage();
            }
        }

        private void toolStripComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            printDocument1.PrinterSettings.PrinterName = toolStripComboBox1.Text;
            RenderPreviewPages();
            shownPage = 0;
            ShowPage();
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
