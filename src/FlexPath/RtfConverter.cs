using System;
using System.Text.RegularExpressions;

namespace FlexPath
{
    class RtfConverter
    {
        Regex regNonAscii;  
        
        public RtfConverter()
	    {
            this.regNonAscii = new Regex(@"[^\x00-\x7F]");     
	    }

        public bool ContainsNonAscii(String text)
        {
            Match m = regNonAscii.Match(text);

            if (m == Match.Empty)
            {
                return false;
            }
            return true;
        }
   
        public String EscapeRtfCharacters(String inText)
        {
            // Backslashes must be escaped before braces, or the backslashes added for braces would
            // be doubled again.
            String hold = inText.Replace(@"\",@"\\");
            hold = hold.Replace(@"{",@"\{");
            hold = hold.Replace(@"}",@"\}");           
            return hold;
        }

        public String EscapeRtfUnicodeChars(String inText)
        {
            String hold = inText.Replace(@"\", @"\\");
            hold = hold.Replace(@"{", @"\{");
            hold = hold.Replace(@"}", @"\}");
            hold = ConvertUnicodeForRTF(hold);
            return hold;
        }

        public String ConvertUnicodeForRTF(String rtfUnicode)
        {
            MatchCollection matchCol = regNonAscii.Matches(rtfUnicode);

            if (matchCol.Count == 0)
            {
                return rtfUnicode;
            }

            Match m;
            String rtfU;

            // Matches are replaced from last to first, because each replacement lengthens the
            // string after its index and would shift the positions of later matches.
            for (int i = matchCol.Count-1; i > -1; i--)
            {
                m = matchCol[i];
                char c = m.Value[0];
                // The cast gives a signed 16-bit value, so 'é' (0xE9) becomes 233 while 0xFFFD
                // becomes -3.
                Int32 intValue = unchecked((Int16)c);

                // remove the character that was not supported by the unicode prefix
                rtfUnicode = rtfUnicode.Remove(m.Index, 1);
                rtfU = @"\u" + intValue.ToString() + "?";
                rtfUnicode = rtfUnicode.Insert(m.Index, rtfU);
            }
            return rtfUnicode;
        }
    }
}
