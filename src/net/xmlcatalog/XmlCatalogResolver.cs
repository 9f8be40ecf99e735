using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using OnlyXml.xmlcatalog;

using Uri=System.Uri;
namespace net.xmlcatalog
{
	/// <summary>
	/// An XmlResolver over one OASIS XML catalog file. The system, public and uri entries match a
	/// whole reference, systemSuffix and uriSuffix its end, and rewriteSystem and rewriteURI its
	/// start. Entries are tried in catalog order; a reference that no entry matches is resolved
	/// as usual.
	/// </summary>
	public class XmlCatalogResolver : XmlResolver {

		private const string catalogNamespace = "urn:oasis:names:tc:entity:xmlns:xml:catalog";

		private static readonly LogForCatalog log = LogForCatalog.GetLogger (typeof(XmlCatalogResolver));

		private List<SimpleUrlResolver> resolvers = new List<SimpleUrlResolver>();
		private XmlUrlResolver urlResolver = new XmlUrlResolver();

		/// <summary>
		/// catalog: the path or URI of the catalog file. Relative targets in it are made absolute
		/// against the catalog's location, or an xml:base in force.
		/// </summary>
		public XmlCatalogResolver(string catalog) {
			if (Path.DirectorySeparatorChar == '/' && catalog.IndexOf("://") < 0) {
				catalog = catalog.Replace('\\', '/');
			}
			Uri catalogUri;
			if (!Uri.TryCreate(catalog, UriKind.Absolute, out catalogUri)) {
				catalogUri = new Uri(Path.GetFullPath(catalog));
			}
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(catalogUri.AbsoluteUri);
			AddEntries(doc.DocumentElement, catalogUri);
		}

		private void AddEntries(XmlElement parent, Uri baseUri) {
			foreach (XmlNode node in parent.ChildNodes) {
				XmlElement entry = node as XmlElement;
				if (entry == null || entry.NamespaceURI != catalogNamespace) {
					continue;
				}
				Uri entryBase = baseUri;
				string xmlBase = entry.GetAttribute("base", "http://www.w3.org/XML/1998/namespace");
				if (xmlBase != "") {
					entryBase = new Uri(baseUri, xmlBase);
				}
				switch (entry.LocalName) {
					case "group":
						AddEntries(entry, entryBase);
						break;
					case "system":
						Add(entry, "systemId", "uri", entryBase, StringMatchUrlResolver.StringMatchType.MatchAll);
						break;
					case "public":
						Add(entry, "publicId", "uri", entryBase, StringMatchUrlResolver.StringMatchType.MatchAll);
						break;
					case "uri":
						Add(entry, "name", "uri", entryBase, StringMatchUrlResolver.StringMatchType.MatchAll);
						break;
					case "systemSuffix":
						Add(entry, "systemIdSuffix", "uri", entryBase, StringMatchUrlResolver.StringMatchType.MatchSuffix);
						break;
					case "uriSuffix":
						Add(entry, "uriSuffix", "uri", entryBase, StringMatchUrlResolver.StringMatchType.MatchSuffix);
						break;
					case "rewriteSystem":
						Add(entry, "systemIdStartString", "rewritePrefix", entryBase, StringMatchUrlResolver.StringMatchType.RewritePrefix);
						break;
					case "rewriteURI":
						Add(entry, "uriStartString", "rewritePrefix", entryBase, StringMatchUrlResolver.StringMatchType.RewritePrefix);
						break;
				}
			}
		}

		private void Add(XmlElement entry, string matchAttribute, string targetAttribute, Uri baseUri,
			StringMatchUrlResolver.StringMatchType matchType) {
			string match = entry.GetAttribute(matchAttribute);
			string target = entry.GetAttribute(targetAttribute);
			if (match == "" || target == "") {
				log.Warn("  " + entry.LocalName + ": entry without " + matchAttribute + " or " + targetAttribute);
				return;
			}
			// StringMatchUrlResolver builds a Uri from the replacement, which must be absolute
			resolvers.Add(new StringMatchUrlResolver(entry.LocalName, match,
				new Uri(baseUri, target).AbsoluteUri, matchType));
		}

		public override ICredentials Credentials {
			set { urlResolver.Credentials = value; }
		}

		public override Uri ResolveUri(Uri baseUri, string relativeUri) {
			foreach (SimpleUrlResolver resolver in resolvers) {
				Uri result = resolver.ResolveUri(baseUri, relativeUri);
				if (result != null) {
					return result;
				}
			}
			return urlResolver.ResolveUri(baseUri, relativeUri);
		}

		public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn) {
			return urlResolver.GetEntity(absoluteUri, role, ofObjectToReturn);
		}
	}
}
