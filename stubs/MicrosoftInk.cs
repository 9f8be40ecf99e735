// Stand-in for Microsoft.Ink (Tablet PC SDK, Microsoft.Ink.dll), which exists only on Windows.
// Only what the program calls: InkEdit, the base of the editor box MyInkedit, and InkMode.
// A RichTextBox does the real work; it takes no ink, so it always behaves as InkMode.Disabled.
// Under Mono, whose box differs from the Windows one the editor was written for, the colour of
// the caret and of typed text, the selection start and length, the RTF of the whole box and dragging the
// selection (EnableAutoDragDrop) are made to behave as in the Windows box.
using System;
using System.Drawing;
using System.Reflection;
using System.Text;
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
        private const BindingFlags Inner = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        private static readonly bool onMono = Type.GetType("Mono.Runtime") != null;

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
        /// The caret has the colour of the character before it (after it at the start of a line);
        /// a colour set where nothing is selected is taken by the text next typed or put there, and
        /// typed text otherwise takes the caret's colour. Mono's box does none of these, and can
        /// throw when the colour is set with no selection.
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
                if (!onMono || SelectionLength > 0 || TextLength == 0)
                {
                    return base.SelectionColor;
                }
                bool lineStart = caret == GetFirstCharIndexFromLine(GetLineFromCharIndex(caret));
                return CharColour(lineStart && caret < TextLength ? caret : caret - 1);
            }
            set
            {
                if (!onMono || SelectionLength > 0)
                {
                    base.SelectionColor = value;
                    return;
                }
                insertColor = value;
                insertAt = SelectionStart;
            }
        }

        /// <summary>
        /// A new start keeps the length of the selection; Mono's box takes a length it had before.
        /// </summary>
        public new int SelectionStart
        {
            get { return base.SelectionStart; }
            set
            {
                if (onMono)
                {
                    Select(value, SelectionLength);
                    return;
                }
                base.SelectionStart = value;
            }
        }

        /// <summary>
        /// A new length keeps the start; Mono's box measures it from where a selection made
        /// backwards was begun.
        /// </summary>
        public override int SelectionLength
        {
            get { return base.SelectionLength; }
            set
            {
                if (onMono)
                {
                    base.SelectionStart = SelectionStart;
                }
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

        /// <summary>
        /// Mono's RTF of the box leaves out the indents of the lines and ends with one paragraph
        /// more than the text has, so setting it back would not give the same box.
        /// </summary>
        public new string Rtf
        {
            get
            {
                string rtf = base.Rtf;
                if (!onMono)
                {
                    return rtf;
                }
                int end = rtf.LastIndexOf(@"\par");
                if (end > -1)
                {
                    rtf = rtf.Remove(end, 4);
                }
                string[] paragraphs = rtf.Split(new string[] { "\\par\n" }, StringSplitOptions.None);
                StringBuilder sb = new StringBuilder();
                string text = Text;
                float dpi;
                using (Graphics g = CreateGraphics())
                {
                    dpi = g.DpiX;
                }
                int lineStart = 0;
                for (int i = 0; i < paragraphs.Length; i++)
                {
                    int twips = lineStart < text.Length ? (int)(LineIndent(lineStart) * 1440 / dpi + 0.5) : 0;
                    sb.Append(i == 0 ? paragraphs[0].Replace(@"\pard", @"\pard\li" + twips)
                        : "\\par\n\\pard\\li" + twips + " " + paragraphs[i]);
                    lineStart = text.IndexOf('\n', lineStart) + 1;
                    if (lineStart == 0)
                    {
                        lineStart = text.Length;
                    }
                }
                return sb.ToString();
            }
            set { base.Rtf = value; }
        }

        protected override void WndProc(ref Message m)
        {
            if (!onMono || m.Msg != WM_CHAR || (int)m.WParam < 32 || SelectionLength > 0)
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
        /// Mono's box drags nothing.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            if (onMono)
            {
                AllowDrop = EnableAutoDragDrop;
            }
            base.OnHandleCreated(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            int index = GetCharIndexFromPosition(e.Location);
            dragPending = onMono && EnableAutoDragDrop && e.Button == MouseButtons.Left && SelectionLength > 0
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
            if (Math.Abs(e.X - dragFrom.X) > drag.Width / 2 || Math.Abs(e.Y - dragFrom.Y) > drag.Height / 2)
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

        protected override void OnDragDrop(DragEventArgs e)
        {
            if (!onMono)
            {
                base.OnDragDrop(e);
                return;
            }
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

        protected override void OnSelectionChanged(EventArgs e)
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

        // The line of Mono's box that holds the character at index.
        private object LineAt(int index, out int lineStart)
        {
            int lineNo = GetLineFromCharIndex(index);
            lineStart = GetFirstCharIndexFromLine(lineNo);
            object doc = typeof(TextBoxBase).GetField("document", Inner).GetValue(this);
            return doc.GetType().GetMethod("GetLine", Inner).Invoke(doc, new object[] { lineNo + 1 });
        }

        // The indent in pixels of the line holding index.
        private int LineIndent(int index)
        {
            int lineStart;
            object line = LineAt(index, out lineStart);
            return (int)line.GetType().GetProperty("Indent", Inner).GetValue(line, null);
        }

        // The colour of the run that holds the character at index. Mono's getter takes the run
        // that ends or starts there, often an empty one the box keeps from the RTF.
        private Color CharColour(int index)
        {
            int lineStart;
            object line = LineAt(index, out lineStart);
            int pos = index - lineStart + 1;
            object tag = line.GetType().GetField("tags", Inner).GetValue(line);
            for (; tag != null; tag = tag.GetType().GetProperty("Next", Inner).GetValue(tag, null))
            {
                int start = (int)tag.GetType().GetProperty("Start", Inner).GetValue(tag, null);
                if (start <= pos && pos < start + (int)tag.GetType().GetProperty("Length", Inner).GetValue(tag, null))
                {
                    return (Color)tag.GetType().GetProperty("Color", Inner).GetValue(tag, null);
                }
            }
            return base.SelectionColor;
        }
    }
}
