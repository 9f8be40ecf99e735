/*
 * Checks how recent-file lines are parsed and written, and how the catalog resolver maps a URI
 * under each of its three match modes. Each test builds its objects directly and checks return
 * values, with no window or shared state.
 */
using System;
using net.xmlcatalog;
using XmlTester;
using Xunit;

namespace OnlyXml.Tests
{
	// Rules the recent-files list and the XML catalog rest on.
	public class RulesTests
	{
		[Fact]
		public void RecentFileLineRoundTripsAndBadLinesGiveNull()
		{
			// Spaces around the name and the number are trimmed, so FileValue writes back the
			// compact "name,number" form.
			RecentFile loaded = RecentFile.CreateFromLine(" /tmp/a.xml , 41 ");
			Assert.Equal("/tmp/a.xml", loaded.Name);
			Assert.Equal("/tmp/a.xml,41", loaded.FileValue());
			// a new entry sorts newer than anything loaded
			RecentFile added = new RecentFile("/tmp/b.xml");
			Assert.True(RecentFile.CreateAgeComparer().Compare(added, loaded) > 0);

			// A blank name, a missing number, a non-numeric number and null input each give null.
			Assert.Null(RecentFile.CreateFromLine("   ,3"));
			Assert.Null(RecentFile.CreateFromLine("/tmp/a.xml"));
			Assert.Null(RecentFile.CreateFromLine("/tmp/a.xml,x"));
			Assert.Null(RecentFile.CreateFromLine(null));
		}

		[Fact]
		public void StringMatchResolverMatchesWholeSuffixAndPrefix()
		{
			// Built without a match type, the resolver needs the whole string to equal "a.dtd", so
			// "x/a.dtd" gives null.
			StringMatchUrlResolver all = new StringMatchUrlResolver("system", "a.dtd", "file:///d/a.dtd");
			Assert.Equal(new Uri("file:///d/a.dtd"), all.ResolveUri(null, "a.dtd"));
			Assert.Null(all.ResolveUri(null, "x/a.dtd"));

			StringMatchUrlResolver suffix = new StringMatchUrlResolver("systemSuffix", "a.dtd", "file:///d/a.dtd",
				StringMatchUrlResolver.StringMatchType.MatchSuffix);
			Assert.Equal(new Uri("file:///d/a.dtd"), suffix.ResolveUri(null, "http://h/x/a.dtd"));
			Assert.Null(suffix.ResolveUri(null, "http://h/x/b.dtd"));

			StringMatchUrlResolver prefix = new StringMatchUrlResolver("rewriteSystem", "http://h/", "file:///d/",
				StringMatchUrlResolver.StringMatchType.RewritePrefix);
			Assert.Equal(new Uri("file:///d/x/a.dtd"), prefix.ResolveUri(null, "http://h/x/a.dtd"));
			Assert.Null(prefix.ResolveUri(null, "http://g/x/a.dtd"));
		}
	}
}
