using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using XmlTester;
using Xunit;

namespace OnlyXml.Tests
{
	// The XPath tools of the editor window, run through the window's own handlers.
	public class XPathTests
	{
		const string Library = "<library xmlns:x=\"urn:extra\">\n  <book id=\"1\"><title>Alpha</title><author>Ann</author><x:note>first</x:note></book>\n"
			+ "  <book id=\"2\"><title>Beta</title><author>Bob</author></book>\n  <book id=\"3\"><title>Gamma</title><author>Cid</author></book>\n</library>";

		// Calls a handler of the window by name, as its control's event does.
		static void Handler(object target, string name, params object[] args)
		{
			target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
			ProgramChain.Pump(150);
		}

		static ProgramChain Open()
		{
			ProgramChain app = new ProgramChain();
			app.Open(ProgramChain.WriteFile("xpath.xml", Library));
			return app;
		}

		// Clears the XPath box and types text into it a key at a time (each key is evaluated).
		static void SetExpression(XmlForm w, string text)
		{
			w.XPathEditorBox.Text = "";
			foreach (char c in text)
			{
				w.XPathEditorBox.SelectedText = c.ToString();
				ProgramChain.Pump(20);
			}
			ProgramChain.Pump(150);
		}

		static void Key(XmlForm w, Keys keys)
		{
			Handler(w, "richTextBox3_KeyDown", w.XPathEditorBox, new KeyEventArgs(keys));
		}

		static bool ListHas(XmlForm w, string text)
		{
			foreach (ListViewItem item in w.IntelliList.Items)
			{
				if (item.Text == text) return true;
			}
			return false;
		}

		static string Items(XmlForm w)
		{
			string all = "";
			foreach (ListViewItem item in w.IntelliList.Items) all += item.Text + ",";
			return all;
		}

		// The value beside a name in the attributes grid.
		static string Attribute(XmlForm w, string name)
		{
			foreach (DataGridViewRow row in w.AttributesGrid.Rows)
			{
				for (int i = 0; i + 1 < row.Cells.Count; i++)
				{
					if (Convert.ToString(row.Cells[i].Value) == name) return Convert.ToString(row.Cells[i + 1].Value);
				}
			}
			return null;
		}

		static string Cell(XmlForm w, int row, int col)
		{
			return Convert.ToString(w.GridResults.Rows[row].Cells[col].Value);
		}

		// Ctrl+Enter lists the results with their count, marks them in the tree, puts the
		// top one in the editor and the attributes grid; a row click selects its own node.
		[Fact]
		public void CtrlEnterListsResultsAndARowSelectsItsNode()
		{
			using (ProgramChain app = Open())
			{
				XmlForm w = app.Window;
				SetExpression(w, "//book");
				Key(w, Keys.Control | Keys.Return);

				Assert.Equal(3, w.GridResults.Rows.Count);
				Assert.Equal("BetaBob", Cell(w, 1, 1));
				Assert.Equal("3", w.XPathCountLabel.Text);
				Assert.True(w.XPathCountLabel.Visible);
				TreeNode root = w.ElementTree.Nodes[0];
				Assert.Equal(new[] { 0, 0, 0 }, new[] { root.Nodes[0].StateImageIndex, root.Nodes[1].StateImageIndex, root.Nodes[2].StateImageIndex });
				Assert.StartsWith("<book id=\"1\"", app.Box.Text.Substring(app.Box.SelectionStart));
				Assert.Equal("1", Attribute(w, "@id"));

				app.Host.Activate();
				w.GridResults.Focus();
				w.GridResults.CurrentCell = w.GridResults.Rows[2].Cells[0];
				ProgramChain.Pump(150);
				Assert.StartsWith("<book id=\"3\"", app.Box.Text.Substring(app.Box.SelectionStart));
				Assert.Equal("3", Attribute(w, "@id"));
				Assert.Contains("book[3]", w.XPathLocationBox.Text);

				// a text node near the end of a short document is itself the highlight
				app.Open(ProgramChain.WriteFile("xpath-short.xml", "<a>hi</a>"));
				SetExpression(w, "/a/text()");
				int start = w.flexController.HighlightCacheStart;
				Assert.Equal("hi", app.Box.Text.Substring(start, w.flexController.HighlightCacheEnd - start));
			}
		}

		// The library pane's Eval, before the library's tab was ever opened, sets the library up
		// as Save does: it lists the results and saves the expression; an empty box is let be.
		[Fact]
		public void EvalBeforeTheLibraryTabIsOpenedListsAndSaves()
		{
			using (ProgramChain app = Open())
			{
				XmlForm w = app.Window;
				Handler(w, "button32_Click", null, null);
				SetExpression(w, "//book/author");
				Handler(w, "button32_Click", null, null);

				Assert.Equal(3, w.GridResults.Rows.Count);
				Assert.Contains(w.flexController.ExprHandler.ExpressionTable.Rows.Cast<DataRow>(),
					r => r.RowState != DataRowState.Deleted && r["fullexpression"].ToString() == "//book/author");
			}
		}

		// Evaluation as typed, the Run button, prefixes from the namespace grid, values that are
		// not node sets, and an incomplete step that offers names instead of results.
		[Fact]
		public void PrefixesValuesAndIncompleteExpressions()
		{
			using (ProgramChain app = Open())
			{
				XmlForm w = app.Window;
				SetExpression(w, "//x:note");
				Assert.Equal("first", Cell(w, 0, 1));
				Assert.Equal("1", w.XPathCountLabel.Text);

				SetExpression(w, "count(//title)");
				Handler(w, "button2_Click", w.XPathEditorBox, EventArgs.Empty);
				Assert.Equal("3", Cell(w, 0, 1));

				SetExpression(w, "//book[@");
				Assert.Equal("Incomplete", Cell(w, 0, 0));
				Assert.Equal("0", w.XPathCountLabel.Text);
				Assert.True(ListHas(w, "id"), Items(w));

				SetExpression(w, "//nothing");
				Assert.Equal("{empty}", Cell(w, 0, 0));
				Assert.Equal("0", w.XPathCountLabel.Text);
			}
		}

		// A tree double-click makes that node the context (relative paths start there),
		// unticking Context returns to "/", and the check box takes the current expression.
		[Fact]
		public void TreeNodeAndContextBoxSetTheContext()
		{
			using (ProgramChain app = Open())
			{
				XmlForm w = app.Window;
				TreeNode book2 = w.ElementTree.Nodes[0].Nodes[1];
				w.ElementTree.SelectedNode = book2;
				Handler(w, "treeView1_DoubleClick", w.ElementTree, EventArgs.Empty);
				Assert.True(w.checkBox4.Checked);
				Assert.Equal(1, book2.StateImageIndex);

				SetExpression(w, "author");
				Key(w, Keys.Control | Keys.Return);
				Assert.Equal(1, w.GridResults.Rows.Count);
				Assert.Equal("Bob", Cell(w, 0, 1));

				w.checkBox4.Checked = false;
				Handler(w, "checkBox4_Click", w.checkBox4, EventArgs.Empty);
				SetExpression(w, "author");
				Key(w, Keys.Control | Keys.Return);
				Assert.True(w.GridResults.Rows.Count == 0 || Cell(w, 0, 0) == "{empty}", Cell(w, 0, 0));

				SetExpression(w, "//book[3]");
				w.checkBox4.Checked = true;
				Handler(w, "checkBox4_Click", w.checkBox4, EventArgs.Empty);
				SetExpression(w, "title");
				Key(w, Keys.Control | Keys.Return);
				Assert.Equal("Gamma", Cell(w, 0, 1));
			}
		}

		// With the XPath editor shown, a double-click in the XML editor copies the
		// location path into the XPath box and evaluates it.
		[Fact]
		public void EditorDoubleClickEvaluatesTheLocationPath()
		{
			using (ProgramChain app = Open())
			{
				XmlForm w = app.Window;
				Handler(w, "button29_Click", w, EventArgs.Empty);
				w.XPathLocationBox.Text = "/library/book[2]/title";
				Handler(w, "richTextBox1_DoubleClick", app.Box, EventArgs.Empty);

				Assert.Equal("/library/book[2]/title", w.XPathEditorBox.Text);
				Assert.Equal("Beta", Cell(w, 0, 1));
			}
		}

		// The step typed after the caret selects its name in the list (read from the
		// syntax colour), Tab inserts it; the mode tabs, including Axes, and the buttons fill in.
		[Fact]
		public void CompletionListTabAndModeTabs()
		{
			using (ProgramChain app = Open())
			{
				XmlForm w = app.Window;
				SetExpression(w, "//book/ti");
				Assert.Equal("title", w.IntelliList.SelectedItems[0].Text);

				Assert.True(w.XPathEditorBox.AcceptsTab);
				Key(w, Keys.Tab);
				Assert.Equal("//book/title", w.XPathEditorBox.Text);
				Assert.Equal(3, w.GridResults.Rows.Count);

				w.toolStripLabel22.PerformClick();
				Assert.True(ListHas(w, "child::"));
				w.toolStripButton8.PerformClick();
				Assert.True(ListHas(w, "count"));
				w.toolStripButton10.PerformClick();
				Assert.True(ListHas(w, "div"));
				w.toolStripButton9.PerformClick();
				Assert.True(ListHas(w, "xs:string"));

				SetExpression(w, "");
				w.toolStripButton13.PerformClick();
				Assert.Equal("//", w.XPathEditorBox.Text);
			}
		}

		// The expression editor's comment, undo/redo (buttons and keys), cut/paste and
		// block indent/outdent.
		[Fact]
		public void ExpressionEditorButtons()
		{
			using (ProgramChain app = Open())
			{
				XmlForm w = app.Window;
				Handler(w, "button29_Click", w, EventArgs.Empty);
				RichTextBox box = w.XPathEditorBox;
				SetExpression(w, "//book");
				box.SelectAll();
				Handler(w, "chkComment_Click", w.chkComment, EventArgs.Empty);
				Assert.Equal("(: //book :)", box.Text);

				Handler(w, "chkUndo_Click", w.chkUndo, EventArgs.Empty);
				Assert.Equal("//book", box.Text);
				Handler(w, "chkRedo_Click", w.chkRedo, EventArgs.Empty);
				Assert.Equal("(: //book :)", box.Text);
				Key(w, Keys.Control | Keys.Z);
				Assert.Equal("//book", box.Text);
				Key(w, Keys.Control | Keys.Y);
				Assert.Equal("(: //book :)", box.Text);

				SetExpression(w, "//book");
				box.SelectAll();
				Handler(w, "chkCut_Click", w.chkCut, EventArgs.Empty);
				Assert.Equal("", box.Text);
				Handler(w, "chkPaste_Click", w.chkPaste, EventArgs.Empty);
				Assert.Equal("//book", box.Text.TrimEnd());

				SetExpression(w, "//book\n[1]");
				w.splitContainer10.SplitterDistance = 60;
				box.SelectAll();
				Handler(w, "checkBox1_Click", w.checkBox1, EventArgs.Empty);
				Assert.Equal("//book\n    [1]", box.Text);
				box.SelectAll();
				Handler(w, "checkBox2_Click", w.checkBox2, EventArgs.Empty);
				Assert.Equal("//book\n[1]", box.Text);
			}
		}

		// A double-click in the XPath box, which has selected a word there, ticks Trace as the
		// check box does. The trace box shows the track bar at the last step; Left steps back and
		// evaluates that step, Esc leaves; the step buttons drop and restore the last step.
		[Fact]
		public void TraceStepsThroughTheLocationPath()
		{
			using (ProgramChain app = Open())
			{
				XmlForm w = app.Window;
				SetExpression(w, "//book/title");
				w.XPathEditorBox.Focus();
				w.XPathEditorBox.Select(7, 5);
				Handler(w, "richTextBox3_DoubleClick", w.XPathEditorBox, EventArgs.Empty);
				Assert.True(w.chkIsTrace.Checked);
				ProgramChain.Pump(150);
				Assert.True(w.TraceTrackBar.Visible);
				Assert.Equal(w.TraceTrackBar.Maximum, w.TraceTrackBar.Value);
				Assert.Equal("Alpha", Cell(w, 0, 1));

				Key(w, Keys.Left);
				Assert.Equal(w.TraceTrackBar.Maximum - 1, w.TraceTrackBar.Value);
				Assert.Equal("AlphaAnnfirst", Cell(w, 0, 1));

				Key(w, Keys.Escape);
				Assert.False(w.chkIsTrace.Checked);
				Assert.False(w.TraceTrackBar.Visible);

				Handler(w, "toolStripButton17_Click", w, EventArgs.Empty);
				Assert.Equal("//book", w.XPathEditorBox.Text.TrimEnd('/'));
				Handler(w, "toolStripButton18_Click", w, EventArgs.Empty);
				Assert.Equal("//book/title", w.XPathEditorBox.Text);
			}
		}

		// The version button switches its label and the function list between 1.0 and
		// 2.0; evaluation stays XPath 1.0.
		[Fact]
		public void VersionButtonSwitchesLabelAndLists()
		{
			using (ProgramChain app = Open())
			{
				XmlForm w = app.Window;
				SetExpression(w, "//book");
				Handler(w, "button20_Click", w.button20, EventArgs.Empty);
				Assert.Equal("2.0", w.button20.Text);
				w.toolStripButton8.PerformClick();
				Assert.True(ListHas(w, "abs"));
				Assert.Equal(3, w.GridResults.Rows.Count);

				Handler(w, "button20_Click", w.button20, EventArgs.Empty);
				Assert.Equal("1.0", w.button20.Text);
				w.toolStripButton8.PerformClick();
				Assert.False(ListHas(w, "abs"));
			}
		}
	}
}
