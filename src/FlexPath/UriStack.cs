/*
 * Keeps a history of strings with a movable cursor and mirrors the list line by line into a
 * TextBox. Load seeds the list from the box, Add appends or re-selects entries, and Previous and
 * Next step the cursor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections.Specialized;

namespace FlexPath
{
    public class UriStack
    {
        StringCollection sc;
        /// <summary>
        /// pointer is the cursor index into sc, and -1 while nothing is selected. maxSize is the
        /// count beyond which Add drops the oldest entry.
        /// </summary>
        int pointer, maxSize;
        /// <summary>
        /// Only Load sets this box, and Save writes into it, so Load must run before any Add that
        /// changes the list.
        /// </summary>
        TextBox tb;
        public UriStack()
        { 
            sc = new StringCollection();
            pointer = -1;
            maxSize = 50;
        }

        /// <summary>
        /// An existing value is not appended again; the cursor just jumps to it. For example, with
        /// [a, b, c], Add("b") sets pointer to 1 and leaves the box untouched, while Add("d")
        /// appends it, sets pointer to 3 and saves.
        /// </summary>
        public void Add(string val)
        {
            // Trimming starts only once Count exceeds maxSize. It drops the oldest entry and moves
            // pointer down so it still names the same entry.
            if (sc.Count > maxSize)
            { 
                sc.RemoveAt(0);
                pointer--;
                Save();
            }
            if (!sc.Contains(val))
            {
                sc.Add(val);
                pointer = sc.Count - 1;
                Save();
            }
            else
            {
                pointer = sc.IndexOf(val);
            }
        }
        public void Save()
        { 
            string r = "";
            foreach(string s in sc)
            {
                r += s + "\r\n";
            }
            tb.Text = r;
        }

        public string Previous()
        {
            pointer--;
            if (pointer > -1 && sc.Count > 0)
            {
                return sc[pointer];
            }
            return "";
        }
        public bool CursorAtStart()
        {
            return pointer < 1;       
        }

        public bool CursorAtEnd()
        {
            return pointer == sc.Count - 1;
        }

        public void Load(TextBox sourceBox)
        {
            tb = sourceBox;
            string[] al; char[] seperator = { '\r' }; string sr;
            // Splitting on carriage returns leaves the line feed on each piece. Trim removes it,
            // and blank pieces are skipped; Load does not apply the duplicate check that Add uses.
            al = tb.Text.Split(seperator);
            foreach (string str in al)
            {
                sr = str.Trim();
                if (sr != "")
                {
                    sc.Add(sr);
                }
            }
        }
      
        public void Clear()
        {
            sc.Clear();
        }
        public string Next()
        {

           pointer++;
           if (pointer < sc.Count)
           {
               return sc[pointer];
           }
            // Stepping past the last entry undoes the increment, so the cursor stays on the last
            // item and "" is returned.
            pointer--;
           return "";
        }
        public bool IsEmpty()
        {
            return sc.Count == 0;
        }
        public string[] ReturnArray()
        {
            string[] al = new string[sc.Count];
            sc.CopyTo(al, 0);
            return al;
        }
     
    }
}
