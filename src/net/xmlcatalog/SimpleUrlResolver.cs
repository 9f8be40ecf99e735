using System;

namespace net.xmlcatalog
{
 	/// <summary>
 	/// Contract for catalog code that resolves a relative reference against a base URI.
 	/// </summary>
 	public interface SimpleUrlResolver
    {
        /// <summary>
        /// Given the base, and the relative location of a file, resolve the complete uri
        /// </summary>
        Uri ResolveUri(Uri baseUri, string relativeUri);
    }
}
