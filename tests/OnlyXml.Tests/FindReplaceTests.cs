using System;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using XmlTester;
using Xunit;

namespace OnlyXml.Tests
{
	// Find, replace, and find and replace on the nodes an XPath selects, driven through
	// the window's own handlers as its keys, buttons and menus call them.
	public class FindReplaceTests
	{
		const string Books = "<library>\n  <book id=\"1\"><title>Alpha Book</title></book>\n"
			+ "  <book id=\"2\"><title>beta book</title></book>\n</library>";

		// Calls one of the window's private handlers as its control does.
		static void On(object target, string handler, object sender, EventArgs e)
		{
			MethodInfo m = target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			m.Invoke(target, new object[] { sender, e });
		}

		static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		static void Key(XmlForm w, string handler, object sender, Keys keys)
		{
			On(w, handler, sender, new KeyEventArgs(keys));
			ProgramChain.Pump(200);
		}

		// Types a pattern into the find box and presses Enter there.
		static void Find(XmlForm w, string pattern)
		{
			w.textBox2.Text = pattern;
			Key(w, "toolStripComboBox2_KeyDown", w.textBox2, Keys.Enter);
		}

		static DataTable Matches(XmlForm w)
		{
			return (DataTable)w.GridRegexResults.DataSource;
		}

		// An edited file would make closing ask to save it first, so the window is left saved.
		static void Run(string name, string text, Action<ProgramChain> body)
		{
			ProgramChain app = new ProgramChain();
			try
			{
				app.Open(ProgramChain.WriteFile(name, text));
				body(app);
			}
			finally
			{
				if (!app.Host.IsDisposed)
				{
					app.Editor.SetXmlIsSaved(true);
					app.Dispose();
				}
			}
		}

		// A whole-text undo goes through the RTF, which may end the text with one more line break.
		static void SameText(string expected, string actual)
		{
			Assert.Equal(expected.TrimEnd('\n'), actual.TrimEnd('\n'));
		}

		[Fact]
		public void Find_CtrlFDocksPanelAndEnterListsMatchesThatRowsGoTo()
		{
			Run("find.xml", Books, app =>
			{
				XmlForm w = app.Window;
				// the find controls, the XPath-results button among them, come with the find view
				Assert.False(w.button53.Visible);
				app.Box.Select(app.Box.Text.IndexOf("a B"), 3);
				w.XmlForm_KeyDown(app.Box, new KeyEventArgs(Keys.Control | Keys.F));
				ProgramChain.Pump(200);
				Assert.Same(w.panel38, w.panel2.Parent);
				Assert.Equal(@"a\ B", w.textBox2.Text);
				Assert.True(w.button53.Visible);

				Find(w, "book");
				DataTable t = Matches(w);
				Assert.Equal(6, t.Rows.Count);
				Assert.Equal("6", w.label18.Text);
				int third = app.Box.Text.IndexOf("book", app.Box.Text.IndexOf("Book"));
				Assert.Equal(new object[] { "3", "book", third.ToString(), 4, "" }, t.Rows[2].ItemArray);

				DataGridView g = w.GridRegexResults;
				g.CurrentCell = g.Rows[3].Cells[1];
				On(w, "dataGridView5_Click", g, EventArgs.Empty);
				ProgramChain.Pump(100);
				Assert.Equal(Convert.ToInt32(t.Rows[3][2]), app.Box.SelectionStart);
			});
		}

		[Fact]
		public void Find_CaseEscapeAndABadPatternGiveTheirRows()
		{
			Run("findrules.xml", Books.Replace("beta", "b(e)ta"), app =>
			{
				XmlForm w = app.Window;
				On(w, "lblTabRegex_Click", w.lblTabRegex, EventArgs.Empty);
				Find(w, "book");
				Assert.Equal(6, Matches(w).Rows.Count);
				w.ckbCaseSensitiveOn.Checked = true;
				On(w, "ckbCaseSensitiveOn_Click", w.ckbCaseSensitiveOn, EventArgs.Empty);
				Assert.Equal(5, Matches(w).Rows.Count);

				// a bad pattern is one row numbered 0 that holds the parser's message
				Find(w, "b(e");
				Assert.Equal(1, Matches(w).Rows.Count);
				Assert.Equal("0", Matches(w).Rows[0][0]);
				Assert.Contains("b(e", (string)Matches(w).Rows[0][1]);

				// the escape button makes the box match its text literally
				w.textBox2.Focus();
				On(w, "toolStripComboBox2_Enter", w.textBox2, EventArgs.Empty);
				On(w, "button36_Click", w.button36, EventArgs.Empty);
				Assert.Equal(@"b\(e", w.textBox2.Text);
				Key(w, "toolStripComboBox2_KeyDown", w.textBox2, Keys.Enter);
				Assert.Equal("b(e", Matches(w).Rows[0][1]);
			});
		}

		[Fact]
		public void FindHistory_MenusListSortedEntriesAndUpDownWalksThem()
		{
			Run("history.xml", Books, app =>
			{
				XmlForm w = app.Window;
				On(w, "lblTabRegex_Click", w.lblTabRegex, EventArgs.Empty);
				Find(w, "title");
				Find(w, "Alpha");
				Find(w, "title");

				On(w, "button39_Click", w.button39, EventArgs.Empty);
				ContextMenuStrip menu = w.contextMenuStrip4;
				Assert.True(menu.Visible);
				Assert.Equal(0, menu.Parent.Controls.GetChildIndex(menu));
				string[] names = new string[menu.Items.Count];
				for (int i = 0; i < names.Length; i++)
				{
					names[i] = menu.Items[i].Name;
				}
				Assert.Equal(new[] { "{ XPath Results }", "Alpha", "title" }, names);
				On(w, "contextMenuStrip4_ItemClicked", menu, new ToolStripItemClickedEventArgs(menu.Items[1]));
				Assert.Equal("Alpha", w.textBox2.Text);

				Key(w, "toolStripComboBox2_KeyDown", w.textBox2, Keys.Down);
				Assert.Equal("title", w.textBox2.Text);
				Key(w, "toolStripComboBox2_KeyDown", w.textBox2, Keys.Down);
				Assert.Equal("title", w.textBox2.Text);
				Key(w, "toolStripComboBox2_KeyDown", w.textBox2, Keys.Up);
				Assert.Equal("Alpha", w.textBox2.Text);

				// the replace bar's own button opens the replace history, seeded even before any replace text
				On(w, "button39_Click", w.button37, EventArgs.Empty);
				Assert.Equal("{ XPath Results }", w.contextMenuStrip5.Items[0].Name);
				Assert.Equal(3, menu.Items.Count);
			});
		}

		[Fact]
		public void Find_NarrowRightPaneOpensTheFloatingWindowWhereCtrlFTogglesReplace()
		{
			Run("narrow.xml", Books, app =>
			{
				XmlForm w = app.Window;
				w.splitContainer2.Panel2Collapsed = true;
				On(w, "button5_Click", w.button5, EventArgs.Empty);
				ProgramChain.Pump(200);
				XmlFormHost host = Field<XmlFormHost>(w, "FindHost");
				try
				{
					Assert.True(host.Visible);
					Assert.Same(host.MainPanel, w.panel2.Parent);
					Assert.Same(host, w.panel6.Parent);
					Find(w, "book");
					Assert.Equal("6", w.label18.Text);

					bool shown = Field<bool>(w, "replaceToolbarVisible");
					On(w, "FindHost_KeyDown", host, new KeyEventArgs(Keys.Control | Keys.F));
					Assert.NotEqual(shown, Field<bool>(w, "replaceToolbarVisible"));
					Assert.NotEqual(shown, w.panel18.Visible);
				}
				finally
				{
					host.Dispose();
				}
			});
		}

		[Fact]
		public void Replace_OneMatchMarksAndReindexesRowsThenReplaceAllIsOneUndoStep()
		{
			Run("replace.xml", Books, app =>
			{
				XmlForm w = app.Window;
				string original = app.Box.Text;
				On(w, "lblTabRegex_Click", w.lblTabRegex, EventArgs.Empty);
				w.textBox2.Text = "(b)ook";
				w.textBox2.Focus();
				// Tab is an input key of the find box, so its KeyDown gets it and opens the replace bar
				Assert.True((bool)typeof(TextBox).GetMethod("IsInputKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w.textBox2, new object[] { Keys.Tab }));
				Key(w, "toolStripComboBox2_KeyDown", w.textBox2, Keys.Tab);
				Assert.True(w.panel18.Visible);
				Assert.Equal(ToolStripItemPlacement.Main, w.toolStripLabel13.Placement);
				w.textBox3.Text = "$1X";
				Key(w, "toolStripTextBox1_KeyDown", w.textBox3, Keys.Enter);
				DataTable t = Matches(w);
				Assert.Equal(6, t.Rows.Count);
				Assert.Equal("bX", t.Rows[0][4]);
				Assert.Equal("BX", t.Rows[1][4]);
				int first = original.IndexOf("book");
				int second = Convert.ToInt32(t.Rows[1][2]);

				// Enter in the match grid replaces the selected match and moves to the next one
				Key(w, "dataGridView5_KeyDown", w.GridRegexResults, Keys.Enter);
				string once = original.Remove(first, 4).Insert(first, "bX");
				SameText(once, app.Box.Text);
				Assert.Equal("[R]  book", t.Rows[0][1]);
				Assert.Equal(second - 2, Convert.ToInt32(t.Rows[1][2]));
				Assert.Equal(1, w.GridRegexResults.SelectedRows[0].Index);
				On(w, "toolStripButton25_Click", w.toolStripButton25, EventArgs.Empty);
				ProgramChain.Pump(200);
				SameText(once.Remove(second - 2, 4).Insert(second - 2, "BX"), app.Box.Text);
				On(w, "button13_Click", w.button13, EventArgs.Empty);
				ProgramChain.Pump(200);
				SameText(once, app.Box.Text);

				Key(w, "toolStripTextBox1_KeyDown", w.textBox3, Keys.Enter);
				On(w, "toolStripLabel13_Click_1", w.toolStripLabel13, EventArgs.Empty);
				ProgramChain.Pump(200);
				SameText(original.Replace("book", "bX").Replace("Book", "BX"), app.Box.Text);
				Assert.Equal(0, t.Rows.Count);
				On(w, "button13_Click", w.button13, EventArgs.Empty);
				ProgramChain.Pump(200);
				SameText(once, app.Box.Text);

				// a value edited in one row is that row's alone; an emptied row takes the replace text
				w.textBox3.Text = "bZ";
				Key(w, "toolStripTextBox1_KeyDown", w.textBox3, Keys.Enter);
				t = Matches(w);
				t.Rows[0][4] = "bY";
				t.Rows[1][4] = "";
				On(w, "toolStripLabel13_Click_1", w.toolStripLabel13, EventArgs.Empty);
				ProgramChain.Pump(200);
				int n = 0;
				SameText(Regex.Replace(once, "book", m => n++ == 0 ? "bY" : "bZ", RegexOptions.IgnoreCase), app.Box.Text);
			});
		}

		[Fact]
		public void XPathFind_NodesBecomeMatchesAndPairModeTakesEachNextResultAsReplacement()
		{
			Run("xpathfind.xml", "<r>\n  <a>one</a><b>ONE</b>\n  <a>two</a><b>TWO</b>\n</r>", app =>
			{
				XmlForm w = app.Window;
				string text = app.Box.Text;
				On(w, "lblTabRegex_Click", w.lblTabRegex, EventArgs.Empty);
				w.XPathEditorBox.Text = "//a/text()";
				w.RunExpression();
				ProgramChain.Pump(200);
				On(w, "button53_Click", w.button53, EventArgs.Empty);
				DataTable t = Matches(w);
				Assert.Equal(2, t.Rows.Count);
				Assert.Equal("two", t.Rows[1][1]);
				Assert.Equal(app.Box.Text.IndexOf("two"), Convert.ToInt32(t.Rows[1][2]));
				Assert.Equal("{ XPath Results }", w.textBox2.Text);

				// Enter in the find box while it holds the entry runs the XPath find again, with the replace text
				On(w, "ckbShowReplace_Click", w.ckbShowReplace, EventArgs.Empty);
				w.textBox3.Text = "zz";
				Key(w, "toolStripComboBox2_KeyDown", w.textBox2, Keys.Enter);
				Assert.Equal("zz", t.Rows[0][4]);
				On(w, "toolStripLabel13_Click_1", w.toolStripLabel13, EventArgs.Empty);
				ProgramChain.Pump(300);
				SameText(text.Replace("one", "zz").Replace("two", "zz"), app.Box.Text);
				On(w, "button13_Click", w.button13, EventArgs.Empty);
				ProgramChain.Pump(200);

				// pair mode: the replace history's entry makes every second result the replacement
				w.XPathEditorBox.Text = "//a/text() | //b/text()";
				w.RunExpression();
				ProgramChain.Pump(200);
				On(w, "button39_Click", w.button37, EventArgs.Empty);
				ContextMenuStrip menu = w.contextMenuStrip5;
				On(w, "contextMenuStrip4_ItemClicked", menu, new ToolStripItemClickedEventArgs(menu.Items["{ XPath Results }"]));
				Assert.Equal(2, t.Rows.Count);
				Assert.Equal(new object[] { "two", "TWO" }, new[] { t.Rows[1][1], t.Rows[1][4] });
				On(w, "toolStripLabel13_Click_1", w.toolStripLabel13, EventArgs.Empty);
				ProgramChain.Pump(300);
				SameText(text.Replace("one", "ONE").Replace("two", "TWO"), app.Box.Text);
			});
		}
	}
}
