using System.IO;
using Xunit;

namespace OnlyXml.Tests
{
	public class StartTests
	{
		[Fact]
		public void EditorShowsFileTextAndTree()
		{
			string path = ProgramChain.WriteFile("start.xml", "<library>\n  <book id=\"1\"><title>Alpha</title></book>\n</library>");
			using (ProgramChain app = new ProgramChain())
			{
				app.Open(path);
				Assert.Contains("<title>Alpha</title>", app.Box.Text);
				Assert.Equal("library", app.Window.ElementTree.Nodes[0].Text.Trim());
				Assert.True(app.Window.RecentFilesList.Items.ContainsKey(path));
			}
		}
	}
}
