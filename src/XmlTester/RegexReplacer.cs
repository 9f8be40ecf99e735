/*
 * Rewrites an ampersand-led match to start with a marker character, and turns the marker back into
 * an ampersand.
 */
using System.Text.RegularExpressions;

namespace XmlTester
{
    class RegexReplacer
    {
        public string ReplaceAmpersan(Match m)
        {
            char tag = '\xdc';
            // A "&#" match such as "&#38;" returns only the marker and "#", dropping the rest.
            if (m.Value[1] == '#') return tag + "#";
            return tag + m.Value.Substring(1);
        }

        public string ReverseReplaceAmpersan(Match m)
        {
            char tag = '&';
            return tag + m.Value.Substring(1);
        }
    }
}
