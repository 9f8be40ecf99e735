using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FlexPath;
using XmlTester;
using Xunit;

namespace OnlyXml.Tests
{
	// The XPath library (saved expressions as $variables, groups, the recycle bin, the
	// visible columns, and the .cwbx files written and read through the bundled stylesheets);
	// the editor options.
	public class LibraryAndOptionsTests
	{
		static string OptionsPath { get { return Form1.GetAdjustedAppDataDirectory() + @"\settings\options.txt"; } }

		const string Books = "<library>\n  <book id=\"b1\"><title>Alpha</title><price>10</price></book>\n  <book id=\"b2\"><title>Beta</title><price>20</price></book>\n</library>";

		// The window's own handlers are private: they are called as their controls call them.
		static object Call(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
		}

		// Starts the program on the books file and opens the XPath library tab, as label44 does.
		// The expression table is shared by the process, so rows of earlier tests are dropped.
		static ProgramChain Start()
		{
			ProgramChain app = new ProgramChain();
			app.Open(ProgramChain.WriteFile("library-books.xml", Books));
			Call(app.Window, "label44_Click", app.Window.label44, null);
			app.Window.flexController.ExprHandler.ExpressionTable.Clear();
			app.Window.flexController.ExprHandler.ExpressionTable.AcceptChanges();
			ProgramChain.Pump(100);
			return app;
		}

		static void Save(ProgramChain app, string xpath)
		{
			app.Window.XPathEditorBox.Text = xpath;
			ProgramChain.Pump(200);
			app.Window.SaveCurrentXPath();
			ProgramChain.Pump(200);
		}

		static DataGridViewRow GridRow(ProgramChain app, string name)
		{
			return app.Window.dataGridView3.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => (string)r.Cells[1].Value == name);
		}

		static DataRow TableRow(ProgramChain app, string name)
		{
			return app.Window.flexController.ExprHandler.ExpressionTable.Rows.Cast<DataRow>()
				.FirstOrDefault(r => r.RowState != DataRowState.Deleted && (string)r["name"] == name);
		}

		static void SelectRow(ProgramChain app, DataGridViewRow row)
		{
			app.Window.dataGridView3.Focus();
			app.Window.dataGridView3.ClearSelection();
			app.Window.dataGridView3.CurrentCell = row.Cells[1];
			row.Selected = true;
			ProgramChain.Pump(100);
		}

		// The key as the grid gets it (its own delete, if it allows one), then the window's KeyUp.
		static void PressDelete(ProgramChain app)
		{
			Call(app.Window.dataGridView3, "ProcessDeleteKey", Keys.Delete);
			Call(app.Window, "dataGridView3_KeyUp", app.Window.dataGridView3, new KeyEventArgs(Keys.Delete));
			ProgramChain.Pump(300);
		}

		static string FirstResultValue(ProgramChain app)
		{
			return app.Window.flexController.ExprHandler.ResultTable.Rows[0][1].ToString();
		}

		[Fact]
		public void SavedExpressionIsAVariableInTheGridAndInOtherExpressions()
		{
			using (ProgramChain app = Start())
			{
				Save(app, "count(//book)");
				// Ctrl+= saves as the Save button does.
				app.Window.XPathEditorBox.Text = "//book";
				ProgramChain.Pump(200);
				app.Window.XmlForm_KeyDown(app.Window, new KeyEventArgs(Keys.Control | Keys.Oemplus));
				ProgramChain.Pump(200);
				Assert.Equal("2", GridRow(app, "Name1").Cells[10].Value);
				Assert.Equal("Alpha10", GridRow(app, "book-1").Cells[10].Value);

				app.Window.XPathEditorBox.Text = "//book[$Name1]/title";
				ProgramChain.Pump(300);
				Assert.Equal("Beta", FirstResultValue(app));

				// A row selects its node in the editor.
				SelectRow(app, GridRow(app, "book-1"));
				Assert.StartsWith("<book id=\"b1\"", app.Box.Text.Substring(app.Window.flexController.HighlightCacheStart));

				// A double-click loads the row's expression into the XPath box.
				Call(app.Window, "dataGridView3_CellDoubleClick", app.Window.dataGridView3, new DataGridViewCellEventArgs(1, GridRow(app, "book-1").Index));
				ProgramChain.Pump(200);
				Assert.Equal("//book", app.Window.XPathEditorBox.Text);

				// Refresh evaluates the variables again on the edited document.
				app.Box.Text = Books.Replace("</library>", "  <book id=\"b3\"><title>Gamma</title></book>\n</library>");
				Call(app.Editor, "TextChangedActions");
				ProgramChain.Pump(300);
				Call(app.Window, "button32_Click", null, null);
				ProgramChain.Pump(200);
				Assert.Equal("3", GridRow(app, "Name1").Cells[10].Value);
			}
		}

		[Fact]
		public void RenamedOrRemovedVariableChangesWhatExpressionsSee()
		{
			using (ProgramChain app = Start())
			{
				Save(app, "count(//price)");
				// An edit in the grid's Name cell renames the variable for later expressions.
				GridRow(app, "Name1").Cells[1].Value = "prices";
				ProgramChain.Pump(300);
				app.Window.XPathEditorBox.Text = "$prices * 10";
				ProgramChain.Pump(300);
				Assert.Equal("20", FirstResultValue(app));

				// A variable moved to the bin is no longer defined.
				SelectRow(app, GridRow(app, "prices"));
				PressDelete(app);
				app.Window.XPathEditorBox.Text = "$prices + 0";
				ProgramChain.Pump(300);
				Assert.Equal("Error", app.Window.flexController.ExprHandler.ResultTable.Rows[0][0]);
			}
		}

		[Fact]
		public void GroupsGlobalFilterRecycleBinAndColumns()
		{
			using (ProgramChain app = Start())
			{
				XmlForm w = app.Window;
				Save(app, "//title");

				// The group menu lists the groups in front of the panels.
				w.button22.PerformClick();
				ProgramChain.Pump(200);
				Assert.True(w.contextMenuStrip3.Visible);
				Assert.Equal(0, w.Controls.GetChildIndex(w.contextMenuStrip3));
				Assert.Equal(new[] { "(All Groups)", "global", "Recycle Bin" }, w.contextMenuStrip3.Items.Cast<ToolStripItem>().Select(i => i.Text));
				w.contextMenuStrip3.Visible = false;

				// A new group: Enter saves the name typed, and new rows go to it.
				Call(w, "button21_Click", null, null);
				w.textBox1.Text = "prices";
				Call(w, "textBox1_KeyDown", w.textBox1, new KeyEventArgs(Keys.Return));
				Assert.Equal("prices", w.SelectedGroupText);
				Assert.True(w.button22.Visible);
				Save(app, "//price");
				Assert.Equal("prices", TableRow(app, "price-1")["group"]);
				Assert.Equal(2, w.dataGridView3.Rows.Count);

				// Esc leaves the edit box without a new group.
				Call(w, "button21_Click", null, null);
				w.textBox1.Text = "other";
				Call(w, "textBox1_KeyDown", w.textBox1, new KeyEventArgs(Keys.Escape));
				Assert.Equal("prices", w.SelectedGroupText);

				// The global filter hides the global rows in another group, and All shows them again.
				Call(w, "button28_Click", null, null);
				Assert.Equal(new[] { "price-1" }, w.dataGridView3.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value));
				Call(w, "button27_Click", null, null);
				Assert.Equal(2, w.dataGridView3.Rows.Count);

				// Delete moves the selected row into the bin under "group.name"; restore puts it back.
				SelectRow(app, GridRow(app, "price-1"));
				PressDelete(app);
				Assert.Equal("Recycle Bin", TableRow(app, "prices.price-1")["group"]);
				Call(w, "button25_Click", null, null);
				Assert.Equal(new[] { "prices.price-1" }, w.dataGridView3.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value));
				SelectRow(app, GridRow(app, "prices.price-1"));
				Call(w, "button26_Click", null, null);
				Assert.Equal("prices", TableRow(app, "price-1")["group"]);
				Call(w, "button23_Click", null, null);
				Assert.Equal("prices", w.SelectedGroupText);

				// A bin row in the "group-name" form, as the bin names a row whose "group.name"
				// clashes, stays in the bin when restored, and the other selected rows still go back.
				DataRow title = TableRow(app, "title-1");
				title["name"] = "global-title-1";
				title["group"] = "Recycle Bin";
				SelectRow(app, GridRow(app, "price-1"));
				Call(w, "toolStripButton11_Click", null, null);
				Call(w, "button25_Click", null, null);
				w.dataGridView3.SelectAll();
				Call(w, "button26_Click", null, null);
				Assert.Equal("Recycle Bin", TableRow(app, "global-title-1")["group"]);
				Assert.Equal("prices", TableRow(app, "price-1")["group"]);
				title["name"] = "title-1";
				title["group"] = "global";
				Call(w, "button23_Click", null, null);

				// Inside the bin, Delete removes the row from the library for good.
				SelectRow(app, GridRow(app, "price-1"));
				Call(w, "toolStripButton11_Click", null, null);
				Call(w, "button25_Click", null, null);
				SelectRow(app, GridRow(app, "prices.price-1"));
				PressDelete(app);
				Assert.Null(TableRow(app, "prices.price-1"));
				Assert.NotNull(TableRow(app, "title-1"));

				// The column check boxes show and hide their columns.
				w.chkGroup.Checked = true;
				Assert.True(w.dataGridView3.Columns[2].Visible);
				w.chkGroup.Checked = false;
				Assert.False(w.dataGridView3.Columns[2].Visible);
				// A grid wider than 430 pixels shows the comment column as well.
				w.flexController.ChangeVarFieldsShown(XmlForm.ExpressionTableFlags.Group | XmlForm.ExpressionTableFlags.Comment | XmlForm.ExpressionTableFlags.Value);
				Assert.True(w.dataGridView3.Columns[6].Visible);
			}
		}

		[Fact]
		public void BinClearAndRecycledNameClash()
		{
			using (ProgramChain app = Start())
			{
				SlimFlex flex = app.Window.flexController;
				Save(app, "//title");
				SelectRow(app, GridRow(app, "title-1"));
				flex.MoveSelectedRows(true);
				// A second row recycled under the same name replaces the one in the bin.
				Save(app, "//title[1]");
				SelectRow(app, GridRow(app, "title-1"));
				flex.MoveSelectedRows(true);
				DataRow binned = TableRow(app, "global.title-1");
				Assert.Equal("//title[1]", binned["fullexpression"]);

				// Clearing the bin takes its rows out of the library, not just out of the grid.
				Call(app.Window, "button25_Click", null, null);
				flex.DeleteAllRows();
				Assert.Empty(app.Window.dataGridView3.Rows.Cast<DataGridViewRow>());
				Assert.Equal(0, flex.ExprHandler.ExpressionTable.Rows.Count);
			}
		}

		[Fact]
		public void LibraryIsWrittenAndReadThroughTheBundledStylesheets()
		{
			string lib = ProgramChain.WriteFile("other.cwbx", "<?xml version=\"1.0\"?>\n<xpath-library>\n"
				+ "  <expression><isvariable>true</isvariable><name>total</name><group>sums</group><fullexpression>sum(//price)</fullexpression><context>/</context></expression>\n"
				+ "  <expression><isvariable>true</isvariable><name>first</name><group>global</group><fullexpression>//book[1]/title</fullexpression><context>/</context></expression>\n"
				+ "</xpath-library>");
			using (ProgramChain app = Start())
			{
				// Open, after its dialog: the rows come in through import-xpath.xsl and are evaluated.
				Assert.True(XPathFileHandler.LoadXPathFile(lib, "Standard"));
				ProgramChain.Pump(200);
				Assert.Equal("30", GridRow(app, "total").Cells[10].Value);
				Assert.Equal("Alpha", GridRow(app, "first").Cells[10].Value);
				Assert.Equal("Name", app.Window.dataGridView3.Columns[1].HeaderText);
				Assert.False(app.Window.dataGridView3.Columns[0].Visible);

				// The opened library is the one saved (as on close), through export-xpath.xsl.
				Save(app, "count(//book)");
				XPathFileHandler.SaveCurrentLibrary("Standard");
				string text = File.ReadAllText(lib);
				Assert.Contains("<fullexpression>count(//book)</fullexpression>", text);
				Assert.Contains("<group>sums</group>", text);

				// Read back, the rows keep their types, key and values.
				Assert.True(XPathFileHandler.LoadXPathFile(lib, "Standard"));
				ProgramChain.Pump(200);
				DataTable t = app.Window.flexController.ExprHandler.ExpressionTable;
				Assert.Equal(3, t.Rows.Count);
				Assert.Equal(typeof(bool), t.Columns["isvariable"].DataType);
				Assert.Equal(typeof(int), t.Columns["itemCount2"].DataType);
				Assert.Equal(new[] { "name", "group" }, t.PrimaryKey.Select(c => c.ColumnName));
				Assert.Equal("2", GridRow(app, "Name1").Cells[10].Value);
			}
		}

		[Fact]
		public void DefaultLibraryIsSavedOnCloseAndLoadedAtTheNextStart()
		{
			// As in a new process: no library open yet, the default one not yet read.
			FieldInfo current = typeof(XPathFileHandler).GetField("currentXPathLibraryPath", BindingFlags.Static | BindingFlags.NonPublic);
			FieldInfo loaded = typeof(XPathFileHandler).GetField("defaultXPathFileLoaded", BindingFlags.Static | BindingFlags.NonPublic);
			current.SetValue(null, null);
			File.Delete(XPathFileHandler.defaultXPathFilePath);
			ProgramChain app = Start();
			Save(app, "//title");
			app.Host.Close();
			Assert.Contains("<name>title-1</name>", File.ReadAllText(XPathFileHandler.defaultXPathFilePath));

			loaded.SetValue(null, false);
			ExpressionHandler.StaticExpressionTable.Clear();
			using (ProgramChain next = new ProgramChain())
			{
				next.Open(ProgramChain.WriteFile("library-books.xml", Books));
				Call(next.Window, "label44_Click", next.Window.label44, null);
				ProgramChain.Pump(200);
				Assert.Equal("Alpha", GridRow(next, "title-1").Cells[10].Value);
			}
		}

		[Fact]
		public void LibraryOfAnotherExtensionIsSavedBesideItAsCwbx()
		{
			string lib = ProgramChain.WriteFile("plain.xml", "<xpath-library><expression><name>n</name><group>global</group><isvariable>true</isvariable><fullexpression>1</fullexpression></expression></xpath-library>");
			string saved = Path.ChangeExtension(lib, ".1.cwbx");
			File.Delete(saved);
			using (ProgramChain app = Start())
			{
				Assert.True(XPathFileHandler.LoadXPathFile(lib, "Standard"));
				XPathFileHandler.SaveCurrentLibrary("Standard");
				Assert.Contains("<name>n</name>", File.ReadAllText(saved));
				Assert.StartsWith("<xpath-library><expression><name>n</name>", File.ReadAllText(lib));
			}
		}

		// Options are read from their file when the window is shown, up to a line that is
		// not an option; ticking an item acts on what it names; Save writes one line per item.
		[Fact]
		public void EditorOptionsLoadActAndSave()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(OptionsPath));
			File.WriteAllText(OptionsPath, "EnableWordWrap,True\r\nShowXPathFileButtons,True\r\nNoSuchOption,True\r\nIncludeXaml,True\r\n");
			try
			{
				using (ProgramChain app = new ProgramChain())
				{
					XmlForm w = app.Window;
					w.button19.PerformClick();
					Assert.True(w.listView3.Height > 10);
					Assert.Equal(11, w.listView3.Items.Count);
					Assert.True(w.listView3.Items[(int)XmlForm.ListOptionItems.EnableWordWrap].Checked);
					Assert.True(app.Box.WordWrap);
					Assert.True(w.button57.Visible && w.button58.Visible);
					Assert.False(w.listView3.Items[(int)XmlForm.ListOptionItems.IncludeXaml].Checked);

					ProgramChain.Pump(1000);
					w.listView3.Items[(int)XmlForm.ListOptionItems.IncludeXaml].Checked = true;
					Assert.True(app.Editor.GetXmlSchemaSetFromMainForm().Contains("http://schemas.microsoft.com/winfx/2006/xaml/presentation"));

					w.listView3.Items[(int)XmlForm.ListOptionItems.ShowSideExpectedParticles].Checked = true;
					Assert.False(w.splitContainer5.Panel1Collapsed);
					Assert.True(w.splitContainer5.Panel2Collapsed);

					// trimming re-indents the next file loaded; xml:space="preserve" content is kept
					w.listView3.Items[(int)XmlForm.ListOptionItems.TrimWhiteSpace].Checked = true;
					app.Open(ProgramChain.WriteFile("options-trim.xml", "<r>\n<a>x</a>\n          <p xml:space=\"preserve\">  two   spaced  </p>\n</r>"));
					Assert.Contains("<p xml:space=\"preserve\">  two   spaced  </p>", app.Box.Text);
					Assert.DoesNotContain("          <p", app.Box.Text);

					w.editorOptions.Save();
					string[] lines = File.ReadAllLines(OptionsPath);
					Assert.Equal(11, lines.Length);
					Assert.Equal("TrimWhiteSpace,True", lines[0]);
					Assert.Equal("EnableWordWrap,True", lines[2]);
					Assert.Equal("ShowSideExpectedParticles,True", lines[7]);
					Assert.Equal("IncludeXaml,True", lines[10]);
				}
			}
			finally
			{
				File.Delete(OptionsPath);
				Form1.IncludeXamlSchema = false;
			}
		}
	}
}
