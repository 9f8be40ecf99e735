/*
 * A ListView drawn with double buffering that drops the background-erase notification, cutting
 * flicker when items redraw.
 */
using System.Windows.Forms;

namespace XmlTester
{
    class ListViewNF : ListView
    {

        public ListViewNF()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Without this style, OnNotifyMessage below is not called.
            this.SetStyle(ControlStyles.EnableNotifyMessage, true);
        }

        protected override void OnNotifyMessage(Message m)
        {
            // Filter out the WM_ERASEBKGND message
            if (m.Msg != 0x14)
                base.OnNotifyMessage(m);
        }
    }

}
