/*
 * Builds a map from line number to the index of the newline that ends that line, running the scan
 * through an asynchronous delegate while the calling thread keeps pumping Windows Forms messages;
 * results are read afterwards through LineNumberChar.
 */
using System;
using System.Collections.Generic;

namespace XmlTester
{
    public class LineCounter
    {
        private string newText;
        private Dictionary<int, int> lineNumberChar;

        private AsyncContext _syncContext = null;

        public LineCounter()
        {
        }

        public void Go(string textVal)
        {
            multiLineCount mlc = new multiLineCount(Start);
            IAsyncResult ar = mlc.BeginInvoke(_syncContext,textVal, null, null);

            // Polls every 10 ms and calls DoEvents between polls so the UI stays responsive; Go
            // returns only after Start has finished filling the map.
            while (!ar.AsyncWaitHandle.WaitOne(10, false))
            {
                System.Windows.Forms.Application.DoEvents();
            }

        }

        private bool Start(AsyncContext inContext, string inText)
        {
            newText = inText;
            int charCount = 0;
            int lineCount = 1;
            lineNumberChar = new Dictionary<int, int>();

            // Example: "ab\ncd\n" gives {1:2, 2:5}; text after the last newline gets no entry, and
            // empty text leaves the map empty.
            foreach (char c in newText)
            {
                if (c == '\n')
                {
                    lineNumberChar.Add(lineCount, charCount);
                    lineCount++;
                }
                charCount++;
            }

            return true;
        }

        private delegate bool multiLineCount(AsyncContext syncContext, string inText);

        public Dictionary<int, int> LineNumberChar
        {
            get
            {
                return lineNumberChar;
            }
            set
            {
                lineNumberChar = value;
            }
        }
    }

}
