/*
 * Represents one list entry tied to a file: it keeps the file path, its list position, a display
 * text and a changeable disabled flag, and sorts by display text.
 */
using System;
using System.IO;

namespace XmlTester {
    internal class ListItemText : IComparable {

        private string text;
        private string filePath;
        private bool disabled;
        private int listIndex;

        public bool Disabled {
            get { return disabled; }
            set { disabled = value; }
        }

        public string FilePath {
            get { return filePath; }
        }

        public ListItemText(int indexVal, string pathVal) {
            listIndex = indexVal;
            filePath = pathVal;
            // The display text defaults to the file-name part of the path, so C:\dir\a.xml shows
            // as a.xml.
            text = Path.GetFileName(pathVal);
            disabled = false;
        }

        public ListItemText(int indexVal, string pathVal, string inText) {
            listIndex = indexVal;
            filePath = pathVal;
            text = inText;
            disabled = false;
        }

        public ListItemText(int indexVal, string pathVal, bool isDisabled) {
            listIndex = indexVal;
            filePath = pathVal;
            text = Path.GetFileName(pathVal);
            disabled = isDisabled;
        }

        public string Text { get { return text; } }

        public int ListIndex { get { return listIndex; } }

        /// <summary>
        /// Order depends only on the display text, compared culture-sensitively, so entries with
        /// equal names but different paths or indexes compare as equal.
        /// </summary>
        public int CompareTo(object obj) {
            ListItemText item = obj as ListItemText;
            return text.CompareTo(item.Text);
        }

    }

}
