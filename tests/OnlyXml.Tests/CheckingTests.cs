using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using XmlTester;
using Xunit;

namespace OnlyXml.Tests
{
	// Well-formedness errors, DTD and XSD validation, schema-driven completion.
	public class CheckingTests
	{
		const string Orders = "<?xml version=\"1.0\"?>\n<orders xmlns=\"urn:test:orders\">\n  <order id=\"o1\">\n    <item>pen</item>\n    \n  </order>\n</orders>\n";

		const string OrdersXsd = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"urn:test:orders\" xmlns=\"urn:test:orders\" elementFormDefault=\"qualified\">"
			+ "<xs:element name=\"order\"><xs:annotation><xs:documentation>One customer order.</xs:documentation></xs:annotation><xs:complexType><xs:sequence>"
			+ "<xs:element name=\"item\" type=\"xs:string\" maxOccurs=\"unbounded\"/><xs:element name=\"qty\" type=\"xs:positiveInteger\" minOccurs=\"0\"/></xs:sequence>"
			+ "<xs:attribute name=\"id\" type=\"xs:ID\" use=\"required\"/><xs:attribute name=\"status\"><xs:simpleType><xs:restriction base=\"xs:string\">"
			+ "<xs:enumeration value=\"open\"/><xs:enumeration value=\"shipped\"/></xs:restriction></xs:simpleType></xs:attribute></xs:complexType></xs:element>"
			+ "<xs:element name=\"orders\"><xs:complexType><xs:sequence><xs:element ref=\"order\" maxOccurs=\"unbounded\"/></xs:sequence></xs:complexType></xs:element></xs:schema>";

		const string NoteDtd = "<!ELEMENT notes (note+)>\n<!ELEMENT note (to, body)>\n<!ATTLIST note id ID #REQUIRED>\n<!ELEMENT to (#PCDATA)>\n<!ELEMENT body (#PCDATA)>\n";

		static object F(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo fi = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (fi != null) return fi.GetValue(o);
			}
			return null;
		}

		static void Call(object o, string name, params object[] args)
		{
			o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
		}

		// The resource folder the program unpacks on its first start.
		static string Resources()
		{
			string res = Form1.ResourceFilePath.Replace('\\', '/');
			if (!File.Exists(res + "/xsds/xmlschema.xsd"))
			{
				using (ProgramChain first = new ProgramChain()) { ProgramChain.Pump(1500); }
			}
			return res;
		}

		// Runs body with xsd-loader.txt listing the orders schema by its full path, and any more
		// lines, then puts the list and the XAML switch back as they were.
		static void WithSchemas(Action<ProgramChain> body, string moreLoaderLines = "")
		{
			string loader = Resources() + "/xsds/xsd-loader.txt";
			string kept = File.ReadAllText(loader);
			// The program leaves its schema readers open, so an earlier window may still hold the file.
			string xsd = Path.Combine(Path.GetTempPath(), "onlyxml-tests", "orders.xsd");
			if (!File.Exists(xsd) || File.ReadAllText(xsd) != OrdersXsd) ProgramChain.WriteFile("orders.xsd", OrdersXsd);
			File.WriteAllText(loader, kept.TrimEnd() + "\nurn:test:orders, " + xsd + "\n" + moreLoaderLines);
			try
			{
				using (ProgramChain app = new ProgramChain()) { body(app); }
			}
			finally
			{
				File.WriteAllText(loader, kept);
				Form1.IncludeXamlSchema = false;
			}
		}

		// A key as the editor box gets it: the editor's KeyDown, then the box's own insertion.
		static void Type(ProgramChain app, string text)
		{
			foreach (char c in text)
			{
				Keys k = c == '<' ? Keys.Shift | Keys.Oemcomma : c == ' ' ? Keys.Space : (Keys)char.ToUpper(c);
				app.Editor.richTextBox1_KeyDown(app.Box, new KeyEventArgs(k));
				if (k != Keys.Tab) app.Box.SelectedText = c.ToString();
				ProgramChain.Pump(300);
			}
		}

		static void Tab(ProgramChain app)
		{
			app.Editor.richTextBox1_KeyDown(app.Box, new KeyEventArgs(Keys.Tab));
			ProgramChain.Pump(400);
		}

		static void PutCaret(ProgramChain app, int pos, int length)
		{
			app.Box.Focus();
			app.Box.Select(pos, length);
			app.Editor.initSelectionTimer(false, false, -1);
			ProgramChain.Pump(400);
		}

		static void SetOption(ProgramChain app, XmlForm.ListOptionItems item, bool on)
		{
			app.Window.listView3.Items[(int)item].Checked = on;
			ProgramChain.Pump(300);
		}

		static Button ErrorButton(ProgramChain app) { return (Button)F(app.Window, "button49"); }
		static DataGridView ErrorGrid(ProgramChain app) { return (DataGridView)F(app.Window, "dataGridView7"); }
		static bool ErrorShown(ProgramChain app) { return ((Panel)F(app.Window, "panel40")).Visible; }

		static string Selected(ListView list)
		{
			return list.SelectedItems.Count > 0 ? list.SelectedItems[0].Text : "";
		}

		// A load finds the error; the button, location box, marker and grid show it, the
		// button and a grid row go to it, and an edit that breaks the text is found as well.
		[Fact]
		public void WellFormednessError_ShownAndLocated_OnLoadAndAfterAnEdit()
		{
			string path = ProgramChain.WriteFile("bad.xml", "<?xml version=\"1.0\"?>\n<library>\n  <book id=\"1\">\n    <title>Alpha</titel>\n  </book>\n</library>\n");
			using (ProgramChain app = new ProgramChain())
			{
				app.Open(path);
				XmlParseError err = app.Editor.CurrentXmlParseError;
				int titel = app.Box.Text.IndexOf("titel");
				Assert.True(ErrorShown(app));
				Assert.Equal("XML", ErrorButton(app).Text);
				Assert.Equal(err.Message, ((ToolTip)F(app.Window, "toolTip1")).GetToolTip(ErrorButton(app)));
				Assert.StartsWith(err.Message.Trim(), app.Window.XPathLocationBox.Text);
				Assert.Equal(titel, err.CharPos);

				DataGridView grid = ErrorGrid(app);
				DataTable table = (DataTable)grid.DataSource;
				Assert.Equal(1, table.Rows.Count);
				Assert.Contains("'titel'", (string)table.Rows[0][0]);
				Assert.Equal(new object[] { 4, 19, "bad.xml" }, new object[] { table.Rows[0][1], table.Rows[0][2], table.Rows[0][4] });
				// the grid is open at its height with its rows styled: message and file only
				Assert.False(((SplitContainer)F(app.Window, "splitContainer7")).Panel2Collapsed);
				Assert.True(grid.DisplayedRowCount(false) >= 1);
				Assert.Equal("Message", grid.Columns[0].HeaderText);
				Assert.False(grid.Columns[1].Visible);

				app.Box.Select(0, 0);
				ErrorButton(app).PerformClick();
				ProgramChain.Pump(200);
				Assert.Equal(titel, app.Box.SelectionStart);
				object box = F(app.Editor, "cachedErrorBox");
				Assert.Equal(app.Box.GetPositionFromCharIndex(titel).X, (int)F(box, "Left"));

				app.Box.Select(0, 0);
				grid.Focus();
				grid.ClearSelection();
				grid.Rows[0].Selected = true;
				ProgramChain.Pump(200);
				Assert.Equal(titel, app.Box.SelectionStart);

				// an edit: a stray '<' in good text
				app.Open(ProgramChain.WriteFile("good.xml", "<library>\n  <book>Alpha</book>\n</library>\n"));
				Assert.False(ErrorShown(app));
				PutCaret(app, app.Box.Text.IndexOf("Alpha"), 0);
				Type(app, "<");
				Assert.True(ErrorShown(app));
				Assert.Equal("XML", ErrorButton(app).Text);
				Assert.Equal(2, app.Editor.CurrentXmlParseError.LineNum);
			}
		}

		// A DTD next to the document validates it; turning the option off clears the errors.
		[Fact]
		public void DtdValidation_ErrorsListed_OptionOffClearsThem()
		{
			ProgramChain.WriteFile("note.dtd", NoteDtd);
			string path = ProgramChain.WriteFile("notes.xml", "<?xml version=\"1.0\"?>\n<!DOCTYPE notes SYSTEM \"note.dtd\">\n<notes>\n  <note><body>Bye</body><to>Bob</to></note>\n</notes>\n");
			using (ProgramChain app = new ProgramChain())
			{
				app.Open(path);
				Assert.Equal("DTD", ErrorButton(app).Text);
				Assert.Equal(XmlForm.XmlErrorType.DTD, app.Editor.CurrentXmlParseError.ErrorType);
				Assert.Equal(2, ErrorGrid(app).Rows.Count);
				Assert.Equal("DTD Errors", ((Label)F(app.Window, "label5")).Text);

				SetOption(app, XmlForm.ListOptionItems.DtdValidationOn, false);
				Assert.False(app.Window.DtdValidateOption);
				Assert.False(ErrorShown(app));
				Assert.Equal(0, ErrorGrid(app).Rows.Count);
			}
		}

		// A missing DTD is added to the reference list and the text read again (it is reported,
		// as it is still missing); once the DTD is in the resource folder the list finds it. A DTD
		// named only by its file is also looked for in that folder.
		[Fact]
		public void MissingDtd_JoinsTheReferenceList_ThenResolvesFromTheDtdFolder()
		{
			string dtds = Resources() + "/dtds/";
			string name = "missing-" + Guid.NewGuid().ToString("N") + ".dtd";
			string path = ProgramChain.WriteFile("missing-dtd.xml", "<?xml version=\"1.0\"?>\n<!DOCTYPE notes SYSTEM \"" + name + "\">\n<notes>\n  <note id=\"a\"><to>Ann</to></note>\n</notes>\n");
			File.WriteAllText(dtds + "resolved.dtd", NoteDtd);
			try
			{
				using (ProgramChain app = new ProgramChain())
				{
					app.Open(path);
					Assert.Contains(name + " | " + name, app.Main.DtdRefText);
					Assert.Equal("XML", ErrorButton(app).Text);
					Assert.Contains("'" + name + "'", app.Editor.CurrentXmlParseError.Message);

					File.WriteAllText(dtds + name, NoteDtd);
					PutCaret(app, app.Box.Text.IndexOf("</notes>"), 0);
					Type(app, " ");
					Assert.Equal("DTD", ErrorButton(app).Text);
					Assert.Contains("body", app.Editor.CurrentXmlParseError.Message);

					app.Open(ProgramChain.WriteFile("resolved-dtd.xml", "<?xml version=\"1.0\"?>\n<!DOCTYPE notes SYSTEM \"resolved.dtd\">\n<notes><note/></notes>\n"));
					Assert.Equal("DTD", ErrorButton(app).Text);
				}
			}
			finally
			{
				File.Delete(dtds + name);
				File.Delete(dtds + "resolved.dtd");
			}
		}

		// A schema listed in xsd-loader.txt (by a Linux full path) validates the document;
		// turning the option off clears the errors.
		[Fact]
		public void XsdValidation_LoaderSchema_ErrorsListed_OptionOffClearsThem()
		{
			string path = ProgramChain.WriteFile("orders.xml", "<?xml version=\"1.0\"?>\n<orders xmlns=\"urn:test:orders\">\n  <order id=\"o1\" status=\"lost\"><item>pen</item><qty>0</qty></order>\n</orders>\n");
			string plain = ProgramChain.WriteFile("plain.xsd", "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"plain\"/></xs:schema>");
			// a schema with no target namespace listed beside it is no hindrance
			WithSchemas(app =>
			{
				app.Open(path);
				Assert.Equal("XSD", ErrorButton(app).Text);
				Assert.Equal(2, ErrorGrid(app).Rows.Count);
				Assert.Contains("'lost'", app.Editor.CurrentXmlParseError.Message);

				SetOption(app, XmlForm.ListOptionItems.XsdValidationOn, false);
				Assert.False(ErrorShown(app));
				Assert.Equal(0, ErrorGrid(app).Rows.Count);
			}, ", " + plain + "\n");
		}

		// xsd-loader.txt: a bare name is in the xsds folder; a UNC path, a path with ':' and, where
		// '/' separates folders, one starting with '/' are kept as written.
		[Fact]
		public void XsdLoader_ReadsRelativeAndAbsolutePaths()
		{
			string loader = Resources() + "/xsds/xsd-loader.txt";
			string kept = File.ReadAllText(loader);
			File.WriteAllText(loader, "targetNamespace, schema file\nurn:a, a.xsd\nurn:b, /srv/x/b.xsd\nurn:c, C:\\x\\c.xsd\nurn:d, \\\\host\\x\\d.xsd\n");
			try
			{
				DataTable t = FlexPath.ExpressionHandler.InitialiseSchemaValidatorTable(false);
				object[] args = { t };
				typeof(Form1).GetMethod("LoadXsdSettings", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
				t = (DataTable)args[0];
				Assert.Equal(4, t.Rows.Count);
				Assert.Equal(Form1.ResourceFilePath + @"\xsds\a.xsd", t.Rows[0][4]);
				Assert.Equal("/srv/x/b.xsd", t.Rows[1][4]);
				Assert.Equal("b.xsd", t.Rows[1][3]);
				Assert.Equal(@"C:\x\c.xsd", t.Rows[2][4]);
				Assert.Equal(@"\\host\x\d.xsd", t.Rows[3][4]);
			}
			finally
			{
				File.WriteAllText(loader, kept);
			}
		}

		// xsi:schemaLocation is followed only with XsdUseSchemaLocation; IncludeXaml rebuilds the
		// schema set with the XAML schema.
		[Fact]
		public void XsdValidation_SchemaLocationOption_And_IncludeXamlRebuild()
		{
			ProgramChain.WriteFile("people.xsd", "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"urn:test:people\" elementFormDefault=\"qualified\">"
				+ "<xs:element name=\"people\"><xs:complexType><xs:sequence><xs:element name=\"person\" type=\"xs:string\" maxOccurs=\"unbounded\"/></xs:sequence></xs:complexType></xs:element></xs:schema>");
			string people = ProgramChain.WriteFile("people.xml", "<people xmlns=\"urn:test:people\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"urn:test:people people.xsd\">\n  <robot/>\n</people>\n");
			string xaml = ProgramChain.WriteFile("xaml.xml", "<Bogus xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">\n  <Button/>\n</Bogus>\n");
			WithSchemas(app =>
			{
				app.Open(people);
				Assert.Equal("XSD", ErrorButton(app).Text);
				SetOption(app, XmlForm.ListOptionItems.XsdUseSchemaLocation, false);
				app.Open(people);
				Assert.False(ErrorShown(app));
				SetOption(app, XmlForm.ListOptionItems.XsdUseSchemaLocation, true);

				app.Open(xaml);
				Assert.False(ErrorShown(app));
				SetOption(app, XmlForm.ListOptionItems.IncludeXaml, true);
				app.Open(xaml);
				Assert.Equal("XSD", ErrorButton(app).Text);
				Assert.Contains("Bogus", app.Editor.CurrentXmlParseError.Message);
			});
		}

		// Typed letters pick the expected element in the side list and the pop-up, with
		// its type; Tab completes it. An attribute gets ="" with the caret inside, whose values
		// are offered and completed the same way.
		[Fact]
		public void Completion_PicksTypedMatch_TabInsertsElementAttributeAndValue()
		{
			string path = ProgramChain.WriteFile("complete.xml", Orders);
			WithSchemas(app =>
			{
				app.Open(path);
				Intellisense pop = (Intellisense)F(app.Editor, "intForm");
				PutCaret(app, app.Box.Text.IndexOf("</item>") + 12, 0);
				Type(app, "<q");
				Assert.True(pop.Visible);
				Assert.Equal("qty", Selected(pop.IntelliList));
				Assert.Equal("qty", Selected(app.Window.XsdListView));
				Assert.Equal(new[] { "item", "qty" }, new[] { app.Window.XsdListView.Items[0].Text, app.Window.XsdListView.Items[1].Text });
				Assert.StartsWith("xs:positiveInteger", app.Window.XsdLabel.Text);
				Tab(app);
				Assert.Contains("    <qty\n", app.Box.Text);

				int tagEnd = app.Box.Text.IndexOf("\"o1\"") + 4;
				PutCaret(app, tagEnd, 0);
				Type(app, " s");
				Assert.Equal("status", Selected(pop.IntelliList));
				Tab(app);
				Assert.Equal("status=\"\"", app.Box.Text.Substring(tagEnd + 1, 9));
				Assert.Equal(tagEnd + 9, app.Box.SelectionStart);
				Assert.Equal(0, app.Box.SelectionLength);
				Type(app, "sh");
				Assert.Equal("shipped", Selected(app.Window.XsdListView));
				Tab(app);
				Assert.Equal("status=\"shipped\"", app.Box.Text.Substring(tagEnd + 1, 16));
				Assert.Equal(tagEnd + 17, app.Box.SelectionStart);
			});
		}

		// The side list without the pop-up (ShowDropDownExpectedParticles off), the detail label
		// cycling to the annotation, and the double-click wrapping the selection or the caret.
		[Fact]
		public void Completion_SideListDetailAndElementWrapper()
		{
			string path = ProgramChain.WriteFile("wrap.xml", Orders);
			WithSchemas(app =>
			{
				app.Open(path);
				XmlForm w = app.Window;
				SetOption(app, XmlForm.ListOptionItems.ShowDropDownExpectedParticles, false);
				SetOption(app, XmlForm.ListOptionItems.ShowSideExpectedParticles, true);
				Assert.False(((SplitContainer)F(w, "splitContainer5")).Panel1Collapsed);

				PutCaret(app, app.Box.Text.IndexOf("</orders>"), 0);
				Type(app, "<");
				Assert.False(((Intellisense)F(app.Editor, "intForm")).Visible);
				Assert.Equal("order", Selected(w.XsdListView));
				Label detail = (Label)F(w, "label35");
				Call(w, "label35_Click", null, EventArgs.Empty);
				Assert.Equal(XmlForm.XsdDisplayType.Annotation, w.SelectedXsdDisplay);
				Assert.Contains("Annotation", detail.Text);
				Assert.Equal("One customer order.", w.XsdLabel.Text.Trim());
				bool collapsed = ((SplitContainer)F(w, "splitContainer6")).Panel2Collapsed;
				Call(w, "label34_Click", null, EventArgs.Empty);
				Assert.NotEqual(collapsed, ((SplitContainer)F(w, "splitContainer6")).Panel2Collapsed);

				app.Open(path);
				int item = app.Box.Text.IndexOf("<item>");
				PutCaret(app, item, 16);
				w.XsdListView.Items[0].Selected = true;
				Call(w, "listView1_MouseDoubleClick", null, null);
				ProgramChain.Pump(300);
				Assert.Contains("<item><item>pen</item></item>", app.Box.Text);
				Assert.Equal(item, app.Box.SelectionStart);
				Assert.Equal(0, app.Box.SelectionLength);

				int empty = app.Box.Text.IndexOf("</item></item>") + 19;
				PutCaret(app, empty, 0);
				w.XsdListView.Items[w.XsdListView.Items.Count - 1].Selected = true;
				Call(w, "listView1_MouseDoubleClick", null, null);
				ProgramChain.Pump(300);
				Assert.Equal("<qty></qty>", app.Box.Text.Substring(empty, 11));
				Assert.Equal(empty + 5, app.Box.SelectionStart);
			});
		}
	}
}
