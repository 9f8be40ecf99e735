/*
 * Finds the line and column of an XmlException in the source text and wraps that span in two
 * marker strings, exposed as MarkedText. The two-argument SelectXMLtext takes RTF built from that
 * marked text and finds the markers in the box's plain text to record a selection. It then strips
 * the markers, reloads the RTF and selects the span. The one-argument overload reselects the
 * stored range later.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using System.Text.RegularExpressions;

namespace FlexPath
{
    class XMLerrorHandler
    {
        string rawText;
        int startPos, stringLength;

        public XMLerrorHandler(XmlException xe, string errorText)
        {
            if (xe.LineNumber == 0)
                return;

            rawText = errorText;

            int strLength, strPos;

            Regex r = new Regex("\\n");
            MatchCollection mc = r.Matches(rawText);
            int newLineStart;

            // find last occurrance of \n before line in question
            if (xe.LineNumber > 1 && ((xe.LineNumber - 1) < mc.Count))
            {
                // mc[n-2] is the newline that ends line n-1, so line n starts one character after
                // it.
                newLineStart = mc[xe.LineNumber - 2].Index + 1;
            }
            else
            {
                newLineStart = 0;
            }

            int newLineEnd;
            if (mc.Count == 0)
            {
                newLineEnd = rawText.Length - 1;
            }
            else
                if (mc.Count < xe.LineNumber)
                {
                    Match m = mc[mc.Count - 1];
                    newLineStart = m.Index + m.Length;
                    newLineEnd = rawText.Length - 1;
                }
                else
                {
                    newLineEnd = mc[xe.LineNumber - 1].Index;
                }

            // mark where within the line the error occurs
            int posAfterLineStart = newLineStart + xe.LinePosition - 1;
            int lineLength = newLineEnd - newLineStart;
            int lengthAfterStart = lineLength - xe.LinePosition;

            if (lengthAfterStart < 2)
            {
                strPos = newLineStart;
                strLength = lineLength;
            }
            else
            {
                strPos = posAfterLineStart;
                strLength = lengthAfterStart;
            }
         
            rawText = rawText.Insert(strPos, "XyXy");
            // The end marker goes 4 characters further on because the start marker already shifted
            // the text.
            rawText = rawText.Insert(strPos + strLength+4, "YxYx");
       
        }
      
        public void SelectXMLtext(string markedText, RichTextBox rtbError)
        {
            int xyPos = markedText.IndexOf("XyXy");
            // The end marker is removed after the start marker, which lies before it and shifts it
            // 4 characters to the left.
            int yxPos = markedText.IndexOf("YxYx") - 4;
            rtbError.Rtf = markedText;
      
            startPos = rtbError.Text.IndexOf("XyXy");
            stringLength = rtbError.Text.IndexOf("YxYx") - startPos;
            // The plain-text distance between the markers includes the 4-character start marker,
            // so it is subtracted.
            stringLength -= 4;
            if (xyPos >= 0) markedText = markedText.Remove(xyPos, 4);
            if (yxPos >= 0) markedText = markedText.Remove(yxPos, 4);

            rtbError.Rtf = markedText;
            rtbError.Focus();
           
            if (startPos < 0) startPos = 0;
            if (stringLength < 1) stringLength = 1;
            rtbError.Select(startPos, stringLength);
        }

        public void SelectXMLtext(RichTextBox rtbError)
        {
            rtbError.Focus();
            int pos = startPos;
            if( pos < 0 ) pos = 0;
            rtbError.Select(pos, stringLength);
        }

        public string MarkedText
        {
            get
            {
                return rawText;
            }
        }
        
    }
}
