// Stand-in for Microsoft.Ink (Tablet PC SDK, Microsoft.Ink.dll), which exists only on Windows.
// Only what the program calls: InkEdit, the base of the editor box MyInkedit, and InkMode.
// A RichTextBox does the real work; it takes no ink, so it always behaves as InkMode.Disabled.
// The colour of typed text and of the caret, the selection length and dragging the selection
// (EnableAutoDragDrop) follow the Windows box, which the editor relies on.
using System.Drawing;
using System.Reflection;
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
        private const int WM_CHAR = 0x102;
        private InkMode inkMode = InkMode.Disabled;
        private Color? insertColor;     // set where nothing is selected, for the text put there next
        private int insertAt = -1;
        private bool dragPending;       // the button went down in the selection, which may be dragged
        private bool dragging;          // the selection is being dragged
        private Point dragFrom;

        public InkMode InkMode
        {
            get { return inkMode; }
            set { inkMode = value; }
        }

        /// <summary>
        /// As in the Windows box, the caret has the colour of the character before it (after it at
        /// the start of a line), a colour set where nothing is selected is taken by the text next
        /// typed or put there, and typed text otherwise takes the caret's colour. Mono's box does
        /// none of these, and can throw when the colour is set with no selection.
        /// </summary>
        public new Color SelectionColor
        {
            get
            {
                Color? color = PendingColor();
                if (color.HasValue)
                {
                    return color.Value;
                }
                int caret = SelectionStart;
                if (SelectionLength > 0 || TextLength == 0)
                {
                    return base.SelectionColor;
                }
                bool lineStart = caret == GetFirstCharIndexFromLine(GetLineFromCharIndex(caret));
                return CharColour(lineStart && caret < TextLength ? caret : caret - 1);
            }
            set
            {
                if (SelectionLength > 0)
                {
                    base.SelectionColor = value;
                    return;
                }
                insertColor = value;
                insertAt = SelectionStart;
            }
        }

        /// <summary>
        /// A new length keeps the start, as in the Windows box; Mono's box measures it from where a
        /// selection made backwards was begun.
        /// </summary>
        public override int SelectionLength
        {
            get { return base.SelectionLength; }
            set
            {
                base.SelectionStart = SelectionStart;
                base.SelectionLength = value;
            }
        }

        public override string SelectedText
        {
            get { return base.SelectedText; }
            set
            {
                Color? color = PendingColor();
                int start = SelectionStart;
                base.SelectedText = value;
                if (color.HasValue)
                {
                    Colour(start, value.Length, color.Value);
                }
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg != WM_CHAR || (int)m.WParam < 32 || SelectionLength > 0)
            {
                base.WndProc(ref m);
                return;
            }
            Color color = SelectionColor;
            int start = SelectionStart;
            base.WndProc(ref m);
            if (SelectionStart == start + 1)
            {
                Colour(start, 1, color);
            }
        }

        /// <summary>
        /// With EnableAutoDragDrop, a press in the selection keeps it: moving the mouse drags it
        /// (its text, to move or copy), letting go puts the caret there. The box takes drops, and
        /// the caret is at the drop point when DragDrop is raised; text is put there unless a
        /// handler sets the effect to None. A selection dropped on itself stays where it is.
        /// </summary>
        protected override void OnHandleCreated(System.EventArgs e)
        {
            AllowDrop = EnableAutoDragDrop;
            base.OnHandleCreated(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            int index = GetCharIndexFromPosition(e.Location);
            dragPending = EnableAutoDragDrop && e.Button == MouseButtons.Left && SelectionLength > 0
                && index >= SelectionStart && index < SelectionStart + SelectionLength;
            dragFrom = e.Location;
            if (dragPending)
            {
                Focus();
                return;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!dragPending)
            {
                base.OnMouseMove(e);
                return;
            }
            Size drag = SystemInformation.DragSize;
            if (System.Math.Abs(e.X - dragFrom.X) > drag.Width / 2 || System.Math.Abs(e.Y - dragFrom.Y) > drag.Height / 2)
            {
                dragPending = false;
                dragging = true;
                DoDragDrop(SelectedText, DragDropEffects.Move | DragDropEffects.Copy);
                dragging = false;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (dragPending)
            {
                dragPending = false;
                Select(GetCharIndexFromPosition(e.Location), 0);
            }
            base.OnMouseUp(e);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            e.Effect = DropEffect(e);
            base.OnDragEnter(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            e.Effect = DropEffect(e);
            base.OnDragOver(e);
        }

        // Text is moved, or copied with Ctrl held or where it cannot be moved.
        private static DragDropEffects DropEffect(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.UnicodeText))
            {
                return DragDropEffects.None;
            }
            if ((e.KeyState & 8) == 0 && (e.AllowedEffect & DragDropEffects.Move) != 0)
            {
                return DragDropEffects.Move;
            }
            return e.AllowedEffect & DragDropEffects.Copy;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            int index = GetCharIndexFromPosition(PointToClient(new Point(e.X, e.Y)));
            if (dragging && index >= SelectionStart && index <= SelectionStart + SelectionLength)
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            Select(index, 0);
            base.OnDragDrop(e);
            if (e.Effect != DragDropEffects.None)
            {
                SelectedText = (string)e.Data.GetData(DataFormats.UnicodeText);
            }
        }

        protected override void OnSelectionChanged(System.EventArgs e)
        {
            PendingColor();
            base.OnSelectionChanged(e);
        }

        private Color? PendingColor()
        {
            if (insertColor.HasValue && SelectionLength == 0 && SelectionStart == insertAt)
            {
                return insertColor;
            }
            insertColor = null;
            return null;
        }

        // The colour of the run that holds the character at index. Mono's getter takes the run
        // that ends or starts there, often an empty one the box keeps from the RTF.
        private Color CharColour(int index)
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            int lineNo = GetLineFromCharIndex(index);
            int pos = index - GetFirstCharIndexFromLine(lineNo) + 1;
            object doc = typeof(TextBoxBase).GetField("document", flags).GetValue(this);
            object line = doc.GetType().GetMethod("GetLine", flags).Invoke(doc, new object[] { lineNo + 1 });
            object tag = line.GetType().GetField("tags", flags).GetValue(line);
            for (; tag != null; tag = tag.GetType().GetProperty("Next", flags).GetValue(tag, null))
            {
                int start = (int)tag.GetType().GetProperty("Start", flags).GetValue(tag, null);
                if (start <= pos && pos < start + (int)tag.GetType().GetProperty("Length", flags).GetValue(tag, null))
                {
                    return (Color)tag.GetType().GetProperty("Color", flags).GetValue(tag, null);
                }
            }
            return base.SelectionColor;
        }

        private void Colour(int start, int length, Color color)
        {
            insertColor = null;
            if (length > 0)
            {
                Select(start, length);
                base.SelectionColor = color;
                Select(start + length, 0);
            }
        }
    }
}
