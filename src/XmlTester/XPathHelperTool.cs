using System;
using System.Windows.Forms;

namespace XmlTester
{
    /// <summary>
    /// XPath function-help window (XmlForm.xpathHelperTool). XmlForm tells it which function the
    /// XPath editor is on; it shows that function's entry.
    /// </summary>
    public class XPathHelperTool : Form
    {
        private System.Windows.Forms.Label label1;

        public XPathHelperTool()
        {
            InitializeComponent();
        }

        public void NavigateToFunction(string functionName)
        {
            label1.Text = functionName;
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Padding = new System.Windows.Forms.Padding(6);
            this.label1.Size = new System.Drawing.Size(300, 30);
            this.label1.TabIndex = 0;
            // 
            // XPathHelperTool
            // 
            this.ClientSize = new System.Drawing.Size(300, 200);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "XPathHelperTool";
            this.ShowInTaskbar = false;
            this.Text = "XPath Function Help";
            this.ResumeLayout(false);
        }
    }
}
