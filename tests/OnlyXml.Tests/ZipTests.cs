/*
 * Tests ZipHandler against archives built in a temporary folder that is unique to each test. One
 * test splits the program's combined archive-and-entry path and extracts that entry to a file.
 * Another checks that a package with an entry that escapes the target folder is refused. MakeZip
 * writes the same XML into every named entry.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using XmlTester;
using Xunit;

namespace OnlyXml.Tests
{
	public class ZipTests : IDisposable
	{
		private const string Xml = "<?xml version=\"1.0\"?>\n<doc><item>zip entry</item></doc>";
		private readonly string dir = Path.Combine(Path.GetTempPath(), "onlyxml-zip-" + Guid.NewGuid().ToString("N"));

		public ZipTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private string MakeZip(params string[] entryNames)
		{
			string zipPath = Path.Combine(dir, "pkg.zip");
			using (ZipArchive zip = new ZipArchive(File.Create(zipPath), ZipArchiveMode.Create))
			{
				foreach (string name in entryNames)
				{
					// The encoding is UTF-8 without a byte-order mark.
					using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
					{
						w.Write(Xml);
					}
				}
			}
			return zipPath;
		}

		[Fact]
		public void EntryInSubFolderIsReadFromMarkedPath()
		{
			string zipPath = MakeZip("docs/note.xml");
			// The program's form for an entry inside a zip: archive path, the "\/" marker, entry path.
			string fullPath = zipPath + "\\/docs/note.xml";
			string zipFileName = "";
			string innerPath = "";

			// For example "…\pkg.zip\/docs/note.xml" splits at the marker into "…\pkg.zip" and
			// "docs/note.xml".
			Assert.True(ZipHandler.GetZipFileDetails(fullPath, ref zipFileName, ref innerPath));
			Assert.Equal(zipPath, zipFileName);
			Assert.Equal("docs/note.xml", innerPath);

			// The out folder is never created here, so the test expects extraction to create it.
			string target = Path.Combine(Path.Combine(dir, "out"), "note.xml");
			ZipHandler.ExtractEntryToFile(zipFileName, innerPath, target);
			Assert.Equal(Xml, File.ReadAllText(target));
		}

		[Fact]
		public void PackageWithEntryOutsideTargetWritesNothing()
		{
			// "../outside.xml" would land in dir itself, one level above res.
			string zipPath = MakeZip("xsds/ok.xsd", "../outside.xml");
			string target = Path.Combine(dir, "res");

			Assert.Throws<IOException>(() => ZipHandler.OpenPackage(zipPath, target));
			// Even the valid entry, listed first, must not be written, so the package is expected
			// to be rejected before any file is extracted.
			Assert.False(File.Exists(Path.Combine(Path.Combine(target, "xsds"), "ok.xsd")));
			Assert.False(File.Exists(Path.Combine(dir, "outside.xml")));
		}
	}
}
