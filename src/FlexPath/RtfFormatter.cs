/*
 * Builds RTF markup. AppendRtfHeader writes an opening brace, a one-font table, a fixed colour
 * table, and the starting colour and size. ChangeRtf uses it to replace the header of existing RTF
 * while keeping the body. HighlightForRtf escapes plain text and colours angle brackets with codes
 * that index that colour table.
 */
using System;
using System.Text;
using System.Drawing;

namespace FlexPath
{
    public static class RtfFormatter
    {
        public static Color InvalidBackground = Color.LavenderBlush;
        public static Color ContextBackground = Color.Yellow;
        public static Color ValidBackground = Color.FromArgb(230, 255, 230);
        public static Color NullBackground = System.Drawing.SystemColors.Window;

        public static Color XpResultsBackground = System.Drawing.SystemColors.Info;
        public static Color TreeResultBackground = System.Drawing.Color.FromArgb(255, 192, 140);
        public static Color FadedTreeResultBackground = System.Drawing.Color.BlanchedAlmond;
        public static Color XpExpressonBackground = System.Drawing.SystemColors.Window;
        public static Color RegResultsBackground = System.Drawing.Color.FromArgb(220, 233, 255);

        public enum RtfFont { CourierNew, Consolas, Arial, LetterGothic }

        /// <summary>
        /// The group opened by the leading brace is not closed here; the text appended afterwards
        /// has to end with the matching brace, as the kept tail of the old text does in ChangeRtf.
        /// </summary>
        public static void AppendRtfHeader(ref System.Text.StringBuilder sb, int fontSize, RtfFont fontType)
        {
            string sFontSize = Convert.ToString(fontSize);
            string fontName = GetFontName(fontType);

            sb.Append("{"); // start
            sb.Append("\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1033");
            sb.Append("{\\fonttbl{\\f0\\fswiss\\fcharset0 " + fontName + ";}}");
            //                                                                  1   2             3               4              5
            sb.Append(@"{\colortbl;\red0\green0\blue255;\red128\green0\blue0;\red255\green0\blue0;\red255\green255\blue0;\red0\green128\blue0;"); 


            // Entries continue at 6, 7 and 8 after the five numbered above, then 9 to 12. A \cfN
            // code picks entry N, and the empty first entry is index 0, the default colour.
            sb.Append("\\red128\\green128\\blue128;\\red255\\green0\\blue255;" + @"\red102\green51\blue153;");

            sb.Append("\\red0\\green128\\blue128;\\red128\\green128\\blue0;\\red72\\green72\\blue142;");
            sb.Append(@"\red80\green113\blue167;}");
            // \cf1 starts text in entry 1, blue. \fs takes half-points, so a fontSize of 20 gives
            // 10-point text.
            sb.Append("\\viewkind4\\uc1\\cf1\\f0\\fs" + sFontSize);
        }

        public static string GetFontName(RtfFont fType)
        {
            string fontName = "Courier New";

            switch (fType)
            {
                case RtfFont.CourierNew:
                    fontName = "Courier New";
                    break;
                case RtfFont.Consolas:
                    fontName = "Consolas";
                    break;
                case RtfFont.Arial:
                    fontName = "Arial";
                    break;
                case RtfFont.LetterGothic:
                    fontName = "Letter Gothic";
                    break;
            }
            return fontName;
        }

        //Update the RTF with our font choice, preserve highlighting already in place
        public static void ChangeRtf(ref string rtb, int fontSize, RtfFont fontType)
        {
            //if we already have a header rip it off and replace the data
            int header = rtb.IndexOf("\\fs");
            // Skips matches not followed by a digit, such as the \fswiss in the font table, so in
            // a header ending "\fswiss ... \fs20" the second match is used.
            while (header >= 0 && (header + 3 >= rtb.Length || !char.IsDigit(rtb[header + 3])))
                header = rtb.IndexOf("\\fs", header + 1);
            if (header < 0)
                header = 3;
            else
            {
                header += 3;
                // Moves past the size digits, so in "\fs20 text}" header lands on the space and "
                // text}" is kept.
                while (header < rtb.Length && char.IsDigit(rtb[header]))
                    header++;
            }

            StringBuilder sb = new StringBuilder();

            AppendRtfHeader(ref sb, fontSize, fontType);

            // Everything after the first "\fs" size control word and its number is kept, so existing
            // colour codes survive. Without one, header becomes 3, and all but the first three
            // characters are kept.
            sb.Append(rtb.Substring(header, rtb.Length - header));

            rtb = sb.ToString();

        }

        public static string HighlightForRtf(string text)
        {
            String ret = text;
            // Backslashes are doubled before braces get their escaping backslash; the other order
            // would double those new backslashes too and break the escapes.
            ret = ret.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}");
            
            // Runs after escaping so the inserted codes keep single backslashes. "<a>" becomes
            // "\cf1<\cf2 a\cf1>\cf0 ", with brackets in entry 1 and the name in entry 2; the
            // trailing space ends each control word.
            ret = ret.Replace("<", @"\cf1<\cf2 ");
            ret = ret.Replace(">", @"\cf1>\cf0 ");
            ret = ret.Replace("\t", @"\tab ");

            return ret;
        }
        
    }
}
