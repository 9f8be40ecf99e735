/*
 * An InkEdit control that, after the base class handles each WM_PAINT message, calls OnPaint on a
 * fresh Graphics so Paint handlers can draw over the control, unless painting is inhibited.
 */
using Microsoft.Ink;
using System.Windows.Forms;
using System.Drawing;


namespace XmlTester
{
    class MyInkedit : InkEdit
    {
        private const int WM_PAINT = 0xF;
        private bool inhibitPaint = false;

        private bool error = false;

        protected override void WndProc(ref Message m)
        {
            try
            {
                base.WndProc(ref m);
                if (m.Msg == MyInkedit.WM_PAINT && !inhibitPaint)
                {
                    using (Graphics g = this.CreateGraphics())
                    {
                        this.OnPaint(new PaintEventArgs(g, this.ClientRectangle));
                    }

                }
            }
            catch
            {
                // Any exception from message handling is swallowed and only recorded in Error,
                // which nothing in this class resets.
                error = true;
            }
        }

        public bool Error
        {
            get
            {
                return this.error;
            }
        }

        public bool InhibitPaint
        {
            set
            {
                this.inhibitPaint = value;
            }
        }
    }
}
