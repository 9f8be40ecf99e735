using System;
using System.Windows.Forms;

namespace XmlTester
{
    /// <summary>
    /// Floating tool window that XmlForm moves its find/XPath panels into when the text pane is
    /// too narrow. Its controls get their tooltips from HostToolTip, because a ToolTip belongs to
    /// one form.
    /// </summary>
    public partial class XmlFormHost : Form
    {
        public XmlFormHost(Form1 mainForm)
        {
            InitializeComponent();
        }

        public ToolTip HostToolTip
        {
            get { return toolTip1; }
        }

        public Panel MainPanel
        {
            get { return panel1; }
        }

        /// <summary>
        /// The host is created once and reused, so a user close only hides it. The FormClosing
        /// handlers that XmlForm attaches still run.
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
