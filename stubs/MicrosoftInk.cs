// Stand-in for Microsoft.Ink (Tablet PC SDK, Microsoft.Ink.dll), which exists only on Windows.
// Only what the program calls: InkEdit, the base of the editor box MyInkedit, and InkMode.
// A RichTextBox does the real work; it takes no ink, so it always behaves as InkMode.Disabled.
using System.Windows.Forms;

namespace Microsoft.Ink
{
    public enum InkMode
    {
        Disabled,
        Ink,
        InkAndGesture
    }

    public class InkEdit : RichTextBox
    {
        private InkMode inkMode = InkMode.Disabled;

        public InkMode InkMode
        {
            get { return inkMode; }
            set { inkMode = value; }
        }
    }
}
