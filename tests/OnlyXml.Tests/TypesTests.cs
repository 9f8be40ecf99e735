/*
 * Tests that a resolver built the way XmlHandler builds it finds DTDs through a public-id map and
 * through search folders, and that a missing DTD raises an XmlException that names the file in
 * quotes. The constructor gives each test a fresh temporary folder with doc, dtds and lib
 * subfolders, and Dispose deletes it. ReadEntity parses a doctype followed by a body that uses
 * entity e and returns the first text node. Which DTD was loaded therefore shows in the entity's
 * replacement text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using XmlTester;
using Xunit;

namespace OnlyXml.Tests
{
	public class TypesTests : IDisposable
	{
		/// <summary>
		/// A GUID-named folder per instance keeps tests from seeing each other's files.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "onlyxml-types-" + Guid.NewGuid().ToString("N"));

		public TypesTests()
		{
			Directory.CreateDirectory(Path.Combine(dir, "doc"));
			Directory.CreateDirectory(Path.Combine(dir, "dtds"));
			Directory.CreateDirectory(Path.Combine(dir, "lib"));
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		// Reads doctype + "<r>&e;</r>" as the editor does, with a resolver made as XmlHandler makes it.
		private string ReadEntity(NetResolver resolver, string doctype)
		{
			string path = Path.Combine(Path.Combine(dir, "doc"), "a.xml");
			// The path under doc only sets the base for relative system ids; the content comes
			// from the StringReader, so a.xml never has to exist.
			XmlTextReader reader = new XmlTextReader(path, new StringReader(doctype + "<r>&e;</r>"), new NameTable());
			// DTD processing must be allowed, or the doctype fails before the resolver is asked.
			reader.ProhibitDtd = false;
			reader.XmlResolver = resolver;
			// Expansion turns &e; into text, so the first text node is the entity's value; null
			// means no text node was read.
			reader.EntityHandling = EntityHandling.ExpandEntities;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Text)
				{
					return reader.Value;
				}
			}
			return null;
		}

		private NetResolver MakeResolver(Dictionary<string, string> idMap)
		{
			List<string> folders = new List<string>();
			folders.Add(Path.Combine(dir, "doc"));
			folders.Add(Path.Combine(dir, "lib"));
			// Doc and lib are passed as search folders, and dtds is passed separately as the
			// folder whose files the id map names.
			return XmlHandler.SetupNewXmlResolverStatic(folders, idMap, Path.Combine(dir, "dtds"));
		}

		[Fact]
		public void ResolverFindsDtdThroughIdMapAndSearchFolders()
		{
			File.WriteAllText(Path.Combine(Path.Combine(dir, "dtds"), "t.dtd"), "<!ELEMENT r ANY><!ENTITY e 'mapped'>");
			File.WriteAllText(Path.Combine(Path.Combine(dir, "lib"), "lib.dtd"), "<!ELEMENT r ANY><!ENTITY e 'searched'>");
			Dictionary<string, string> idMap = new Dictionary<string, string>();
			idMap.Add("-//T//DTD T//EN", "t.dtd");

			// the public id is mapped; the system id points nowhere reachable
			Assert.Equal("mapped", ReadEntity(MakeResolver(idMap),
				"<!DOCTYPE r PUBLIC \"-//T//DTD T//EN\" \"http://example.invalid/t.dtd\">"));
			// not beside the document: found in a search folder
			NetResolver resolver = MakeResolver(idMap);
			// lib.dtd is not in doc, so "searched" shows the lib search folder was used; the empty
			// ErrorLog shows the lookup logged nothing.
			Assert.Equal("searched", ReadEntity(resolver, "<!DOCTYPE r SYSTEM \"lib.dtd\">"));
			Assert.Equal("", resolver.ErrorLog);
		}

		[Fact]
		public void MissingDtdFailureNamesTheFileInQuotes()
		{
			NetResolver resolver = MakeResolver(new Dictionary<string, string>());

			XmlException ex = Assert.Throws<XmlException>(() => ReadEntity(resolver, "<!DOCTYPE r SYSTEM \"sub/missing.dtd\">"));
			// XmlHandler.handleMissingDtdException keys on the first quoted text and takes the file
			// name from the last
			Assert.StartsWith("Could not resolve 'sub/missing.dtd'", ex.Message);
			Assert.EndsWith("'missing.dtd'.", ex.Message);
			Assert.Contains("missing.dtd", resolver.ErrorLog);
		}
	}
}
