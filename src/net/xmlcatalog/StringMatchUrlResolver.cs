/*
 * Maps a requested URI string to a replacement Uri by one of three rules: exact match, suffix
 * match, or a prefix rewrite that keeps the remainder after the matched prefix. A null request, a
 * null match string or no match yields null.
 */
using System;
using OnlyXml.xmlcatalog;

using Uri=System.Uri;
namespace net.xmlcatalog
{
	/// <summary>
	/// Summary description for StringMatchResolver.
	/// </summary>
	public class StringMatchUrlResolver : SimpleUrlResolver {

		/// XML カタログ用のログ
		private static readonly LogForCatalog log = LogForCatalog.GetLogger (typeof(StringMatchUrlResolver));

		/// <summary>
		/// MatchAll is 1, so MatchSuffix is 2 and RewritePrefix is 3.
		/// </summary>
		public enum StringMatchType {MatchAll = 1, MatchSuffix, RewritePrefix};
		//デフォルトはすべてマッチ
		private StringMatchType MatchType = StringMatchType.MatchAll;
		
		private string ElementName = null;
		private string MatchString = null;
		private string ReplacementString  = null;

		public StringMatchUrlResolver(string elementName, 	
			string matchString, string replacementString) {
			ElementName = elementName;
			MatchString = matchString;
			ReplacementString = replacementString;
		}

		public StringMatchUrlResolver(string elementName, 	
			string matchString, string replacementString,
			StringMatchType matchType) : this(elementName, matchString, replacementString) {
			MatchType = matchType;
		}

		public Uri ResolveUri(Uri baseUri, string relativeUri){
			log.Debug( "  " + ElementName  + ": checking (" + MatchType + ") against: " + MatchString );

			if ((relativeUri == null) || (MatchString == null))
				return null;
			
			//デフォルトはnull
			Uri result = null;

			if (StringMatchType.MatchAll == MatchType) { 
				// Ordinal, case-sensitive comparison of the whole string.
				if (MatchString.Equals(relativeUri)) {
					// new Uri throws UriFormatException if the replacement is not a valid absolute
					// URI, and the exception propagates to the caller.
					result = new Uri(ReplacementString);
				}
			} else if (StringMatchType.MatchSuffix == MatchType) {
				if (relativeUri.EndsWith(MatchString)) {
						result = new Uri(ReplacementString);
				}
			} else if (StringMatchType.RewritePrefix == MatchType)  {
				if (relativeUri.StartsWith(MatchString)) {
					// Example: with match string "urn:a:", replacement "urn:b:" and request
					// "urn:a:x.dtd", the result is "urn:b:x.dtd".
					result = new Uri(ReplacementString + relativeUri.Substring(MatchString.Length));
				}
			}

			if (result != null) {
                log.Debug( "  " + ElementName  + ": successful match" );
			}
			return result;
		}
	}
}
