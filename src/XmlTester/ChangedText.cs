/*
 * Records one editor text change for undo and redo: a position, the text to put back and the end
 * of the range that text replaces. Undo rebuilds the whole RichTextBox text from the record, then
 * rewrites the record into its own inverse and pushes it onto the opposite stack. The same object
 * therefore moves between the undo and redo stacks. FileListComparer orders ListViewItems by their
 * Text using the culture-aware string comparison.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Collections;
using System.Windows.Forms;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Xml.XPath;
using Microsoft.Win32;


namespace XmlTester
{
    class FileListComparer : IComparer<ListViewItem>
    {
        #region IComparer<ListViewItem> Members

        public int Compare(ListViewItem x, ListViewItem y)
        {
            return x.Text.CompareTo(y.Text);
        }

        #endregion
    }

    public class ChangedText
    {
        private int coupleId;

        public int CoupleId
        {
            get { return coupleId; }
            set { coupleId = value; }
        }
        private string coupledOriginalText = "";

        public string CoupledOriginalText
        {
            get { return coupledOriginalText; }
            set { coupledOriginalText = value; }
        }
        CoupleType doCouple;

        public CoupleType DoCouple
        {
            get { return doCouple; }
            set { doCouple = value; }
        }

        public enum CoupleType
        {
            none,
            first,
            second
        }
        int changeStart;

        public int ChangeStart
        {
            get { return changeStart; }
            set { changeStart = value; }
        }

        public enum Action
        {
            type,
            delete,
            back,
            paste,
            refresh,
            none
        }

        /// <summary>
        /// changeStart begins at 0 and coupling at none; ChangeStart must be set to the end of the
        /// replaced range for Undo to remove it.
        /// </summary>
        public ChangedText(int newStart, string currentText, Action newAction)
        {
            start = newStart;
            text = currentText;
            actionType = newAction;
            changeStart = 0;
            doCouple = CoupleType.none;
        }

        /// <summary>
        /// Returns the new full text without touching the box. selPos receives the caret position
        /// just past the reinserted text.
        /// </summary>
        public string Undo(XmlEditor inEditor, Stack<ChangedText> otherStack, out int selPos)
        {
            string inText = "";
            int newChangeStart = 0, newChangeEnd = 0;
            RichTextBox theXmlRtb = inEditor.RichXmlBox;
            string oldtext = "";

            // When changeStart is not before start, the range [start, changeStart) is replaced by
            // the stored text and kept in oldtext. For example, with box "hello world", start 6,
            // changeStart 11 and text "there", the result is "hello there" with selPos 11. The
            // record becomes start 6, changeStart 11, text "world", which restores the original
            // when applied again.
            if (!(changeStart < start))
            {
                newChangeStart = start;
                newChangeEnd = start + text.Length;

                // A start at or past the end simply appends the stored text, and nothing is
                // captured as removed.
                if (!(start < theXmlRtb.TextLength))
                {
                    inText = theXmlRtb.Text + text;
                }
                else
                {
                    oldtext = theXmlRtb.Text.Substring(start, changeStart - start);
                    if (theXmlRtb.TextLength > 0)
                    {
                        inText = theXmlRtb.Text.Remove(start) + text + theXmlRtb.Text.Substring(changeStart);
                     
                    }
                    else
                    {
                        inText = theXmlRtb.Text + text;
                         

                    }

                }
                selPos = start + text.Length;
            }
            else
            {
                // When changeStart lies before start, the text is only inserted at changeStart and
                // nothing is removed. The record becomes an empty-text range covering the
                // insertion, so the next Undo from the other stack deletes it again.
                newChangeStart = changeStart;
                newChangeEnd = changeStart + text.Length;

                if (!(changeStart < theXmlRtb.TextLength))
                {
                    inText = theXmlRtb.Text + text;
                }
                else
                {
                    if (theXmlRtb.TextLength > 0)
                    {
                        inText = theXmlRtb.Text.Remove(changeStart) + text + theXmlRtb.Text.Substring(changeStart);
                    }
                    else
                    {
                        inText = theXmlRtb.Text + text;
                    }

                }
                selPos = changeStart + text.Length;
            }

            start = newChangeStart;
            changeStart = newChangeEnd;
            text = oldtext;
            otherStack.Push(this);
            return inText;

        }

        Action actionType;

        internal Action ActionType
        {
            get { return actionType; }
            set { actionType = value; }
        }
        string text;

        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        int start;

        public int Start
        {
            get { return start; }
            set { start = value; }
        }
    }

   
}
