using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace XmlTester
{
    /// <summary>
    /// Back or forward history of caret positions, kept for each file. The button that steps
    /// through it is enabled only while the stack holds an entry.
    /// </summary>
    public class SelectionStack : Stack<ChangedText>
    {
        private Button button;

        public SelectionStack(Button button)
        {
            this.button = button;
        }

        public new void Push(ChangedText item)
        {
            base.Push(item);
            updateButton();
        }

        /// <summary>
        /// Throws InvalidOperationException when empty, as Stack does.
        /// </summary>
        public new ChangedText Pop()
        {
            ChangedText item = base.Pop();
            updateButton();
            return item;
        }

        /// <summary>
        /// Keeps the entries in step with an edit of delta characters at position: entries at or
        /// after position move by delta, and those inside a removed range move to its start.
        /// </summary>
        public void Offset(int position, int delta)
        {
            foreach (ChangedText item in this)
            {
                if (item.Start >= position)
                {
                    item.Start = Math.Max(position, item.Start + delta);
                }
            }
        }

        public void updateButton()
        {
            if (button != null)
            {
                button.Enabled = Count > 0;
            }
        }
    }
}
