using System;
using System.Drawing;
using System.Windows.Forms;

namespace XmlTester
{
    /// <summary>
    /// Borderless completion pop-up of an XmlEditor. The editor fills, sizes, places and shows it,
    /// and moves the selection itself, so the pop-up never takes focus.
    /// </summary>
    public partial class Intellisense : Form
    {
        private XmlEditor owner;

        public Intellisense(XmlEditor owner)
        {
            this.owner = owner;
            InitializeComponent();
            // One blank placeholder per XmlEditor.IntelliIcons value (0 to 10).
            for (int i = 0; i < 11; i++)
            {
                imageList1.Images.Add(new Bitmap(16, 16));
            }
        }

        public ListView IntelliList
        {
            get { return listView1; }
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        /// <summary>
        /// A click selects the item in both lists and hands the keys back to the editor.
        /// </summary>
        private void listView1_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedIndices.Count > 0)
            {
                owner.SelectFromExpectedList(listView1.SelectedIndices[0]);
                owner.RichXmlBox.Focus();
            }
        }

        /// <summary>
        /// A double-click completes with the item, as Tab does.
        /// </summary>
        private void listView1_DoubleClick(object sender, EventArgs e)
        {
            if (listView1.SelectedIndices.Count > 0)
            {
                owner.SelectFromExpectedList(listView1.SelectedIndices[0]);
                owner.AutoCompleteOnTab();
                this.Visible = false;
                owner.RichXmlBox.Focus();
            }
        }
    }
}
