/*
 * Drives the XmlForm through ProgramChain: each test opens a small document with a default
 * namespace, then reaches the form's non-public handlers and fields by reflection and fires them
 * as its controls would. After each action the message loop is pumped, so timers and deferred
 * updates finish before the assertions read the tree, grids, boxes and panels. Click sets the
 * caret first and then runs the mouse-up handler. Key sends shortcuts through the form-level
 * KeyDown handler. Every test owns its ProgramChain in a using block, so no state carries from one
 * test to the next.
 */
using System;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using XmlTester;

namespace OnlyXml.Tests
{
	// Element tree, current element, attributes grid, namespaces grid, go to line,
	// selection history and the workspace layout, each through the window's own handlers.
	public class ViewTests
	{
		const string Books = "<library xmlns=\"urn:lib\">\n  <book id=\"1\" lang=\"en\">\n    <title>Alpha</title>\n    <author>Ann</author>\n  </book>\n  <book id=\"2\">\n    <title>Beta</title>\n  </book>\n</library>";

		static object Call(object target, string name, params object[] args)
		{
			// GetMethod yields null for an unknown name, so a misspelt handler fails with
			// NullReferenceException. Exceptions thrown inside the handler arrive wrapped in
			// TargetInvocationException.
			return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
		}

		static object Field(object target, string name)
		{
			// This uses the same instance lookup as Call but reads a field, such as the go-to-line
			// dialog and its controls.
			return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}

		static ProgramChain OpenBooks()
		{
			ProgramChain app = new ProgramChain();
			app.Open(ProgramChain.WriteFile("views.xml", Books));
			return app;
		}

		// Puts the caret at pos as a click does, and lets the selection timers run.
		static void Click(ProgramChain app, int pos)
		{
			app.Box.Focus();
			app.Box.Select(pos, 0);
			// The event's coordinates are 0,0 and carry no position; the handler must take the
			// caret from the Select above.
			Call(app.Editor, "richTextBox1_MouseUp", app.Box, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
			ProgramChain.Pump(500);
		}

		static void Key(ProgramChain app, Keys keys)
		{
			// The key goes to the form's handler directly, whatever control has focus.
			app.Window.XmlForm_KeyDown(app.Window, new KeyEventArgs(keys));
			ProgramChain.Pump(300);
		}

		[Fact]
		public void TreeExpandsSelectsElementAndFollowsCaret()
		{
			using (ProgramChain app = OpenBooks())
			{
				XmlForm w = app.Window;
				TreeView tree = w.ElementTree;
				// toolStripButton6 collapses the tree. The test then expects two presses of
				// toolStripButton5 to leave the second book expanded with its title child.
				Call(w, "toolStripButton6_Click", null, EventArgs.Empty);
				Assert.False(tree.Nodes[0].IsExpanded);
				Call(w, "toolStripButton5_Click", null, EventArgs.Empty);
				Call(w, "toolStripButton5_Click", null, EventArgs.Empty);
				TreeNode book2 = tree.Nodes[0].Nodes[1];
				Assert.True(book2.IsExpanded);
				Assert.Equal("title", book2.Nodes[0].Text.Trim());

				tree.Focus();
				// Selecting a node moves the caret to one past the '<' of that element's start
				// tag, onto its name.
				tree.SelectedNode = book2;
				ProgramChain.Pump(500);
				int start = app.Box.Text.IndexOf("<book id=\"2\"");
				Assert.Equal(start + 1, app.Box.SelectionStart);
				Assert.Equal("/dft:library/dft:book[2]", w.XPathLocationBox.Text);

				Click(app, app.Box.Text.IndexOf("Alpha"));
				Assert.Equal("title", tree.SelectedNode.Text.Trim());
				Assert.Equal("book", tree.SelectedNode.Parent.Text.Trim());
				// Assert.Same checks the node object itself, because both book nodes show the same
				// text.
				Assert.Same(tree.Nodes[0].Nodes[0], tree.SelectedNode.Parent);
			}
		}

		[Fact]
		public void CaretShowsPathLineAndMarkerThatSelectsTheElement()
		{
			using (ProgramChain app = OpenBooks())
			{
				XmlForm w = app.Window;
				RichTextBox box = app.Box;
				int start = box.Text.IndexOf("<book");
				int end = box.Text.IndexOf("</book>") + "</book>".Length;
				Click(app, start + 3);
				Assert.Equal("/dft:library/dft:book[1]", w.XPathLocationBox.Text);
				Assert.Equal("Ln 2 Col 6", w.SatusLabel.Text);

				// The marker is placed in the box's coordinates, beside the element's lines.
				Panel marker = w.ElementMarker;
				// The marker shares the box's parent and the box sits at the origin, so the
				// marker's Top compares directly with GetPositionFromCharIndex.
				Assert.Same(box.Parent, marker.Parent);
				Assert.Equal(Point.Empty, box.Location);
				// end - 1 is the final '>' of "</book>", so the marker's Top must fall within the
				// element's lines.
				Assert.InRange(marker.Top, box.GetPositionFromCharIndex(start).Y, box.GetPositionFromCharIndex(end - 1).Y);
				Assert.True(marker.Height > box.Font.Height);

				// panel10 selects the whole element including its tags. panel27 selects only the
				// content between the start tag's '>' and the end tag.
				Call(w, "panel10_Click", marker, EventArgs.Empty);
				Assert.Equal(box.Text.Substring(start, end - start), box.SelectedText);
				Click(app, start + 3);
				Call(w, "panel27_Click", marker, EventArgs.Empty);
				int contentStart = box.Text.IndexOf('>', start) + 1;
				Assert.Equal(box.Text.Substring(contentStart, end - "</book>".Length - contentStart), box.SelectedText);
			}
		}

		[Fact]
		public void AttributeRowShowsItsPredicateAndDoubleClickEvaluatesAndSavesItsPath()
		{
			using (ProgramChain app = OpenBooks())
			{
				XmlForm w = app.Window;
				Click(app, app.Box.Text.IndexOf("<book") + 3);
				DataGridView grid = w.AttributesGrid;
				// Attributes are listed before child elements, with each name in column 2.
				Assert.Equal(new[] { "@id", "@lang", "title", "author" }, new[] {
					grid.Rows[0].Cells[2].Value, grid.Rows[1].Cells[2].Value, grid.Rows[2].Cells[2].Value, grid.Rows[3].Cells[2].Value });
				grid.Focus();
				grid.Rows[1].Selected = true;
				ProgramChain.Pump(200);
				// Selecting the @lang row adds its value as a predicate to the location path.
				Assert.Equal("/dft:library/dft:book[1][@lang=\"en\"]", w.XPathLocationBox.Text);

				// A double-click builds a path without position or predicate, evaluates it, and
				// saves it under the fullexpression column.
				Call(w, "dataGridView4_DoubleClick", grid, EventArgs.Empty);
				ProgramChain.Pump(500);
				Assert.Equal("/dft:library/dft:book/@lang", w.XPathEditorBox.Text);
				Assert.Equal("en", w.GridResults.Rows[0].Cells[1].Value);
				Assert.NotEmpty(w.flexController.ExprHandler.ExpressionTable.Select("fullexpression = '/dft:library/dft:book/@lang'"));

				// a CDATA section right before the end tag is the element's text
				app.Open(ProgramChain.WriteFile("cdata.xml", "<r>\n  <a><![CDATA[x < y]]></a>\n</r>"));
				// Adding 1 to the index of "<a" puts the caret on the element name.
				Click(app, app.Box.Text.IndexOf("<a") + 1);
				// The CDATA content is shown unescaped, as the row's text() value.
				Assert.Equal(new[] { "text()", "x < y" }, new[] { grid.Rows[0].Cells[2].Value, grid.Rows[0].Cells[3].Value });

				// an entity whose text holds an element leaves the later entities their text
				app.Open(ProgramChain.WriteFile("entities.xml", "<!DOCTYPE r [\n<!ENTITY ee \"<b/>tail\">\n<!ENTITY ff \"fval\">\n]>\n<r>\n  <a>&ee;</a>\n  <c y=\"&ff;\"/>\n</r>"));
				Click(app, app.Box.Text.IndexOf("<c") + 1);
				Assert.Equal(new[] { "@y", "fval" }, new[] { grid.Rows[0].Cells[2].Value, grid.Rows[0].Cells[3].Value });
			}
		}

		[Fact]
		public void NamespacePrefixEditIsUsedByXPathThenResetAndSaved()
		{
			using (ProgramChain app = OpenBooks())
			{
				XmlForm w = app.Window;
				DataGridView grid = w.GridNamespace;
				// toolStripLabel9 brings up the namespace grid. Column 1 holds the prefix, column
				// 2 the URI and column 3 is hidden.
				Call(w, "toolStripLabel9_Click", null, EventArgs.Empty);
				ProgramChain.Pump(300);
				// Showing the grid keeps its own column set-up (Mono rebinds on a new handle).
				Assert.Equal("Pfx", grid.Columns[1].HeaderText);
				Assert.False(grid.Columns[3].Visible);
				Assert.Equal("dft", grid.Rows[0].Cells[1].Value);
				Assert.Equal("urn:lib", grid.Rows[0].Cells[2].Value);

				// Renaming the prefix in the grid is enough for lib: to resolve in the next
				// evaluation. count() returns a number, which is compared as the string "2".
				grid.Rows[0].Cells[1].Value = "lib";
				ProgramChain.Pump(500);
				w.XPathEditorBox.Text = "count(//lib:book)";
				Call(w, "button2_Click", null, EventArgs.Empty);
				ProgramChain.Pump(500);
				Assert.Equal("2", Convert.ToString(w.GridResults.Rows[0].Cells[1].Value));

				// Reset restores the default namespace's "dft" (the cache holds one entry a row).
				Call(w, "button34_Click", null, EventArgs.Empty);
				ProgramChain.Pump(500);
				Assert.Equal("dft", grid.Rows[0].Cells[1].Value);

				grid.Rows[0].Selected = true;
				// The grid's Leave handler runs before button35 saves the namespace. The saved row
				// holds its category and its URI in quotes.
				Call(w, "dataGridView1_Leave", grid, EventArgs.Empty);
				Call(w, "button35_Click", null, EventArgs.Empty);
				ProgramChain.Pump(300);
				DataRow[] saved = w.flexController.ExprHandler.ExpressionTable.Select("name = 'dft'");
				// Exactly one row named dft may exist after the save.
				Assert.Single(saved);
				Assert.Contains("XML Namespaces", saved[0].ItemArray);
				Assert.Contains("'urn:lib'", saved[0].ItemArray);
			}
		}

		[Fact]
		public void GotoLineMovesCaretAndRefusesLinesOutOfRange()
		{
			using (ProgramChain app = OpenBooks())
			{
				// Ctrl+G opens the go-to-line dialog, which is kept in the form's
				// formGotoLineNumber field.
				Key(app, Keys.Control | Keys.G);
				Form dialog = (Form)Field(app.Window, "formGotoLineNumber");
				Assert.True(dialog.Visible);
				TextBox line = (TextBox)Field(dialog, "textBox1");
				Button go = (Button)Field(dialog, "button1");
				// With four lines, "5" and "0" both disable Go, so only 1 to Lines.Length is
				// accepted.
				line.Text = (app.Box.Lines.Length + 1).ToString();
				Assert.False(go.Enabled);
				line.Text = "0";
				Assert.False(go.Enabled);
				line.Text = "3";
				Assert.True(go.Enabled);
				go.PerformClick();
				ProgramChain.Pump(300);
				Assert.False(dialog.Visible);
				Assert.Equal(app.Box.GetFirstCharIndexFromLine(2), app.Box.SelectionStart);
				dialog.Dispose();
			}
		}

		[Fact]
		public void SelectionHistoryStepsBackAndForwardAndFollowsEdits()
		{
			using (ProgramChain app = OpenBooks())
			{
				int alpha = app.Box.Text.IndexOf("Alpha");
				int beta = app.Box.Text.IndexOf("Beta");
				Click(app, alpha);
				Click(app, beta);
				// Clicking beta twice and then stepping back once reaches alpha, so the test
				// expects a repeated position to add no second history entry.
				Click(app, beta);
				Key(app, Keys.Control | Keys.Oemcomma);
				Assert.Equal(alpha, app.Box.SelectionStart);
				Assert.Equal("title", app.Window.ElementTree.SelectedNode.Text.Trim());
				Key(app, Keys.Control | Keys.OemPeriod);
				Assert.Equal(beta, app.Box.SelectionStart);
				// button18 steps back exactly as Ctrl+comma does.
				Call(app.Window, "button18_Click", null, EventArgs.Empty);
				Assert.Equal(alpha, app.Box.SelectionStart);
			}
		}

		[Fact]
		public void LayoutButtonsHideAndShowPanelsToolbarAndXPathEditor()
		{
			using (ProgramChain app = OpenBooks())
			{
				XmlForm w = app.Window;
				// button15 collapses the left panel and shows button14, which restores it and
				// hides itself again.
				Call(w, "button15_Click", null, EventArgs.Empty);
				Assert.True(w.splitContainer3.Panel1Collapsed);
				Assert.True(w.button14.Visible);
				Call(w, "button14_Click", null, EventArgs.Empty);
				Assert.False(w.splitContainer3.Panel1Collapsed);
				Assert.False(w.button14.Visible);

				// Ctrl+F1 hides panel9. button4 shows it again and also checks toolStripMenuItem4.
				Key(app, Keys.Control | Keys.F1);
				Assert.False(w.panel9.Visible);
				Call(w, "button4_Click", null, EventArgs.Empty);
				Assert.True(w.panel9.Visible);
				Assert.True(w.toolStripMenuItem4.Checked);

				// button29 moves the XPath editor into panel33 and opens splitContainer10's first
				// panel. button30 returns it to panel31 and collapses that panel.
				Call(w, "button29_Click", null, EventArgs.Empty);
				Assert.Same(w.panel33, w.XPathEditorBox.Parent);
				Assert.False(w.splitContainer10.Panel1Collapsed);
				Call(w, "button30_Click", null, EventArgs.Empty);
				Assert.Same(w.panel31, w.XPathEditorBox.Parent);
				Assert.True(w.splitContainer10.Panel1Collapsed);

				// the top strip toggles the panels each button highlights
				w.toolStripButton4.PerformClick();
				w.toolStripButton1.PerformClick();
				w.toolStripButton3.PerformClick();
				Assert.True(w.splitContainer9.Panel1Collapsed && w.splitContainer3.Panel1Collapsed);
				Assert.False(w.splitContainer9.Panel2Collapsed);
				// Pressing toolStripButton3 a second time undoes its own toggle before
				// toolStripButton2 collapses the second panel.
				w.toolStripButton3.PerformClick();
				w.toolStripButton2.PerformClick();
				Assert.True(w.splitContainer3.Panel2Collapsed);
			}
		}
	}
}
