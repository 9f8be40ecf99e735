using System;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace OnlyXml.Tests
{
	// Editing in the editor box. Keys go to the editor's own KeyDown handler
	// as the box raises it; a key it lets through is then applied as the box would: a character
	// arrives as WM_CHAR, Backspace and Delete remove a character. Key codes are those of the
	// layout the handler was written for (Shift+2 gives '"').
	public class EditingTests
	{
		private const string Library =
			"<?xml version=\"1.0\"?>\n<library>\n    <book id=\"1\">\n        <title>Alpha</title>\n" +
			"        <author>Ann</author>\n    </book>\n    <book id=\"2\">\n        <title>Beta</title>\n" +
			"    </book>\n    <!-- a comment -->\n</library>\n";

		private static ProgramChain Open(string text)
		{
			ProgramChain app = new ProgramChain();
			app.Open(ProgramChain.WriteFile("editing.xml", text));
			return app;
		}

		// Puts the caret after the first match of marker, as a click there does.
		private static void CaretAfter(ProgramChain app, string marker)
		{
			Select(app, app.Box.Text.IndexOf(marker) + marker.Length, 0);
		}

		private static void Select(ProgramChain app, int start, int length)
		{
			app.Box.Select(start, length);
			app.Editor.initSelectionTimer(false, false, -1);
			ProgramChain.Pump(300);
		}

		private static Keys KeyOf(char c)
		{
			if (char.IsLetter(c))
				return (Keys)char.ToUpper(c) | (char.IsUpper(c) ? Keys.Shift : Keys.None);
			if (char.IsDigit(c))
				return (Keys)c;
			switch (c)
			{
				case ' ': return Keys.Space;
				case '<': return Keys.Oemcomma | Keys.Shift;
				case '>': return Keys.OemPeriod | Keys.Shift;
				case '/': return Keys.OemQuestion;
				case '?': return Keys.OemQuestion | Keys.Shift;
				case '=': return Keys.Oemplus;
				case '"': return Keys.D2 | Keys.Shift;
				case '!': return Keys.D1 | Keys.Shift;
				case '-': return Keys.OemMinus;
				case '[': return Keys.OemOpenBrackets;
				case '\n': return Keys.Return;
				case '\b': return Keys.Back;
			}
			return Keys.Delete;
		}

		// Types text: '\b' is Backspace and '\x7f' Delete.
		private static void Type(ProgramChain app, string text)
		{
			foreach (char c in text)
			{
				KeyEventArgs e = new KeyEventArgs(KeyOf(c));
				app.Editor.richTextBox1_KeyDown(app.Box, e);
				if (e.SuppressKeyPress)
				{
					ProgramChain.Pump(120);
					continue;
				}
				if (c == '\b' || c == '\x7f')
				{
					if (app.Box.SelectionLength == 0)
						app.Box.Select(app.Box.SelectionStart - (c == '\b' ? 1 : 0), 1);
					app.Box.SelectedText = "";
				}
				else
				{
					object[] args = { Message.Create(app.Box.Handle, 0x102, (IntPtr)(c == '\n' ? '\r' : c), IntPtr.Zero) };
					typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app.Box, args);
				}
				ProgramChain.Pump(120);
			}
		}

		// The key through the editor's handler; true when the box is to act on it too.
		private static bool Key(ProgramChain app, Keys keys)
		{
			KeyEventArgs e = new KeyEventArgs(keys);
			app.Editor.richTextBox1_KeyDown(app.Box, e);
			ProgramChain.Pump(120);
			return !e.SuppressKeyPress;
		}

		// A shortcut of the form (its KeyPreview handler).
		private static void FormKey(ProgramChain app, Keys keys)
		{
			app.Window.XmlForm_KeyDown(app.Window, new KeyEventArgs(keys));
			ProgramChain.Pump(300);
		}

		private static void Click(Button button)
		{
			button.PerformClick();
			ProgramChain.Pump(300);
		}

		private static string Line(ProgramChain app, int index)
		{
			return app.Box.Lines[index];
		}

		private static int Errors(ProgramChain app)
		{
			return app.Editor.SFlex.ExprHandler.XmlErrorTable.Rows.Count;
		}

		[Fact]
		public void TypingRecoloursAndReparsesTheDocument()
		{
			using (ProgramChain app = Open(Library))
			{
				CaretAfter(app, "<title>Beta</title>");
				Type(app, " <x");
				Assert.Equal("        <title>Beta</title> <x", Line(app, 7));
				Assert.Equal("    </book>", Line(app, 8));
				Assert.True(Errors(app) > 0);
				// the name being typed has the name colour, which the next key reads
				Assert.Equal(Color.Maroon.ToArgb(), ((Microsoft.Ink.InkEdit)app.Box).SelectionColor.ToArgb());

				// the slash is completed to "/>"
				Type(app, "/");
				Assert.Equal("        <title>Beta</title> <x/>", Line(app, 7));
				Assert.Equal(0, Errors(app));
				TreeNode book = app.Window.ElementTree.Nodes[0].Nodes[1];
				Assert.Equal("x", book.Nodes[1].Text.Trim());
				CaretAfter(app, "<x");
				Assert.Equal("/library/book[2]/x", app.Window.XPathLocationBox.Text.Trim());
				Assert.Equal("</library>", Line(app, 10));
			}
		}

		[Fact]
		public void ColourerSwapsTheBoxKeepingCaretAndScroll()
		{
			StringBuilder list = new StringBuilder("<list>\n");
			for (int n = 0; n < 300; n++)
				list.Append("    <item n=\"" + n + "\">text " + n + "</item>\n");
			using (ProgramChain app = Open(list.Append("</list>\n").ToString()))
			{
				CaretAfter(app, "text 200");
				app.Box.ScrollToCaret();
				RichTextBox before = app.Box;
				Type(app, "<z>");
				int caret = app.Box.SelectionStart;
				Point scroll = XmlTester.RtbCalls.GetScrollPosition(app.Box);
				ProgramChain.Pump(2500);

				Assert.NotSame(before, app.Box);
				Assert.Equal(caret, app.Box.SelectionStart);
				Assert.InRange(XmlTester.RtbCalls.GetScrollPosition(app.Box).Y, scroll.Y - 2, scroll.Y + 2);
				Assert.Equal("    <item n=\"200\">text 200<z></z></item>", app.Box.Lines[201]);
				Assert.Equal(302, app.Box.Lines.Length);
			}
		}

		[Fact]
		public void TypingLeavesTheViewAndKeepsLinesInTheBox()
		{
			using (ProgramChain app = Open("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"))
			{
				Point first = app.Box.GetPositionFromCharIndex(0);
				CaretAfter(app, "?>");
				// more end tags than start tags: the completed "</a>" is below the root's level
				Type(app, "\n<a><b>x</b><b>y</b></a>");
				Assert.Equal("<a>", Line(app, 1).Trim());
				Assert.Equal("<b>x</b><b>y</b></a></b>", Line(app, 2).Trim());
				Assert.Equal("</a>", Line(app, 3));
				Assert.Equal(first, app.Box.GetPositionFromCharIndex(0));
				Assert.True(app.Box.GetPositionFromCharIndex(app.Box.GetFirstCharIndexFromLine(3)).X >= 0);
			}
		}

		[Fact]
		public void DeletingKeysStopAtMarkupAndTakeWords()
		{
			using (ProgramChain app = Open(Library))
			{
				// held Backspace eats "Alpha" and stops at the start tag's '>'
				CaretAfter(app, "Alpha");
				Type(app, "\b\b\b\b\b\b\b");
				Assert.Equal("        <title></title>", Line(app, 3));

				CaretAfter(app, "Beta");
				Key(app, Keys.Back | Keys.Control);
				Assert.Equal("        <title></title>", Line(app, 7));

				CaretAfter(app, "<author>");
				Key(app, Keys.Delete | Keys.Control);
				Assert.Equal("        <author></author>", Line(app, 4));

				// Backspace at the very end leaves the caret there, so the box takes the last newline
				Select(app, app.Box.TextLength, 0);
				Assert.True(Key(app, Keys.Back));
				Assert.Equal(app.Box.TextLength, app.Box.SelectionStart);
			}
		}

		[Fact]
		public void GreaterThanAddsTheEndTag()
		{
			using (ProgramChain app = Open(Library))
			{
				CaretAfter(app, "</title>");
				Type(app, " <x>");
				Assert.Equal("        <title>Alpha</title> <x></x>", Line(app, 3));
				Assert.Equal(app.Box.Text.IndexOf("<x>") + 3, app.Box.SelectionStart);
				Assert.Equal(0, Errors(app));
			}
		}

		[Fact]
		public void MarkupOpenersAreClosed()
		{
			using (ProgramChain app = Open(Library))
			{
				CaretAfter(app, "<library>");
				Type(app, "\n<!--");
				Assert.Equal("<!--  -->", Line(app, 2).Trim());
				Type(app, "x");
				Assert.Equal("<!-- x -->", Line(app, 2).Trim());

				CaretAfter(app, "Alpha</title>");
				Type(app, "\n<?pi");
				Assert.Equal("<?pi ?>", Line(app, 5).Trim());

				CaretAfter(app, "Ann</author>");
				Type(app, "<![");
				Assert.EndsWith("Ann</author><![CDATA[]]>", Line(app, 6));

				// an attribute of a new element gets its quotes, the caret between them
				CaretAfter(app, "<![CDATA[]]>");
				Type(app, " <q a=");
				Assert.EndsWith("<![CDATA[]]> <q a=\"\"", Line(app, 6));
				// a quote typed before the closing one steps over it
				Type(app, "1\"");
				Assert.EndsWith("<![CDATA[]]> <q a=\"1\"", Line(app, 6));
				Assert.Equal(app.Box.Text.IndexOf("a=\"1\"") + 5, app.Box.SelectionStart);
			}
		}

		[Fact]
		public void StartTagRenameFollowsAndEmptyElementCloses()
		{
			using (ProgramChain app = Open(Library))
			{
				CaretAfter(app, "<ti");
				Type(app, "XY");
				Assert.Equal("        <tiXYtle>Alpha</tiXYtle>", Line(app, 3));

				CaretAfter(app, "Ann</author>");
				Type(app, "<e>");
				Select(app, app.Box.Text.IndexOf("<e>") + 2, 0);
				Type(app, "/");
				Assert.Equal("        <author>Ann</author><e/>", Line(app, 4));
				Assert.Equal(0, Errors(app));
			}
		}

		[Fact]
		public void UndoAndRedoWithKeysAndButtons()
		{
			using (ProgramChain app = Open(Library))
			{
				Assert.False(app.Window.button13.Enabled);
				CaretAfter(app, "Beta");
				Type(app, "Gamma");
				Assert.True(app.Window.button13.Enabled);

				Key(app, Keys.Z | Keys.Control);
				Assert.Equal("        <title>Beta</title>", Line(app, 7));
				Assert.True(app.Window.button12.Enabled);
				Key(app, Keys.Y | Keys.Control);
				Assert.Equal("        <title>BetaGamma</title>", Line(app, 7));

				Click(app.Window.button13);
				Assert.Equal("        <title>Beta</title>", Line(app, 7));
				Click(app.Window.button12);
				Assert.Equal("        <title>BetaGamma</title>", Line(app, 7));

				// Delete at the very end leaves the undo of the edit before it whole
				Select(app, app.Box.TextLength, 0);
				Type(app, "\x7f");
				Key(app, Keys.Z | Keys.Control);
				Key(app, Keys.Z | Keys.Control);
				Assert.Equal(Library, app.Box.Text);
			}
		}

		[Fact]
		public void CutCopyPasteAndDragMove()
		{
			using (ProgramChain app = Open(Library))
			{
				int alpha = app.Box.Text.IndexOf("Alpha");
				Select(app, alpha, 5);
				Key(app, Keys.C | Keys.Control);
				CaretAfter(app, "Beta");
				Key(app, Keys.V | Keys.Control);
				Assert.Equal("        <title>BetaAlpha</title>", Line(app, 7));

				Select(app, app.Box.Text.IndexOf("Ann"), 3);
				Click(app.Window.button7);
				Assert.Equal("        <author></author>", Line(app, 4));
				CaretAfter(app, "<author>");
				Click(app.Window.button8);
				Assert.Equal("        <author>Ann</author>", Line(app, 4));

				// "Alpha" dragged into the second title
				Select(app, alpha, 5);
				int target = app.Box.Text.IndexOf("BetaAlpha");
				Point drop = app.Box.PointToScreen(app.Box.GetPositionFromCharIndex(target));
				DataObject data = new DataObject(DataFormats.UnicodeText, "Alpha");
				DragEventArgs drag = new DragEventArgs(data, 0, drop.X + 1, drop.Y + 2, DragDropEffects.Move | DragDropEffects.Copy, DragDropEffects.Move);
				typeof(Control).GetMethod("OnDragEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app.Box, new object[] { drag });
				typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app.Box, new object[] { drag });
				ProgramChain.Pump(300);
				Assert.Equal("        <title></title>", Line(app, 3));
				Assert.Equal("        <title>AlphaBetaAlpha</title>", Line(app, 7));
				Key(app, Keys.Z | Keys.Control);
				Assert.Equal("        <title>Alpha</title>", Line(app, 3));
				Assert.Equal("        <title>BetaAlpha</title>", Line(app, 7));
			}
		}

		[Fact]
		public void CommentAndUncomment()
		{
			using (ProgramChain app = Open(Library))
			{
				int author = app.Box.Text.IndexOf("        <author>");
				Select(app, author, "        <author>Ann</author>".Length);
				FormKey(app, Keys.D | Keys.Control);
				Assert.Equal("<!--", Line(app, 4));
				Assert.Equal("        <author>Ann</author>", Line(app, 5));
				Assert.Equal("-->", Line(app, 6));
				Assert.Equal(1, app.Window.ElementTree.Nodes[0].Nodes[0].Nodes.Count);

				CaretAfter(app, "<author>A");
				Assert.True(app.Window.UnCommentStuffBtn.Enabled);
				Click(app.Window.UnCommentStuffBtn);
				Assert.Equal("        <author>Ann</author>", Line(app, 4));
				Assert.DoesNotContain("<!--\n", app.Box.Text);
				Assert.Equal(2, app.Window.ElementTree.Nodes[0].Nodes[0].Nodes.Count);
			}
		}

		[Fact]
		public void IndentOutdentAndTheNestedIndentToggle()
		{
			using (ProgramChain app = Open(Library))
			{
				CaretAfter(app, "Alpha</title>\n");
				Key(app, Keys.Tab);
				Assert.Equal("            <author>Ann</author>", Line(app, 4));
				Key(app, Keys.Tab | Keys.Shift);
				Assert.Equal("        <author>Ann</author>", Line(app, 4));

				// the lines of the first book, selected down to the next line, a stop right and back
				int from = app.Box.Text.IndexOf("    <book id=\"1\">");
				Select(app, from, app.Box.Text.IndexOf("    <book id=\"2\">") - from);
				Click(app.Window.button46);
				Assert.Equal("        <book id=\"1\">", Line(app, 2));
				Assert.Equal("            <title>Alpha</title>", Line(app, 3));
				Assert.Equal("        </book>", Line(app, 5));
				Click(app.Window.button44);
				Assert.Equal("    <book id=\"1\">", Line(app, 2));

				FormKey(app, Keys.I | Keys.Control);
				Assert.Equal(0, app.Editor.IndentationMultiple);
				Assert.Equal(200, app.Editor.LeftMargin);
				Click(app.Window.button48);
				Assert.Equal(300, app.Editor.IndentationMultiple);
				Assert.Equal(Library, app.Box.Text);
			}
		}

		// Ctrl+W with the format dialog answered OK; tells whether its first option was selected.
		static bool FormatWithOk(ProgramChain app)
		{
			bool padding = false;
			Timer ok = new Timer();
			ok.Interval = 200;
			ok.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					XmlTester.XmlFormatOptions options = form as XmlTester.XmlFormatOptions;
					if (options != null)
					{
						ok.Stop();
						padding = options.listView.Items[0].Selected;
						options.DialogResult = DialogResult.OK;
						return;
					}
				}
			};
			ok.Start();
			FormKey(app, Keys.W | Keys.Control);
			ok.Dispose();
			return padding;
		}

		[Fact]
		public void ReformatThroughTheDialogIsUndoneInOneStep()
		{
			using (ProgramChain app = Open(Library))
			{
				CaretAfter(app, "Alpha");
				Type(app, "Z");
				string edited = app.Box.Text;
				// "Check all lines for padding" is offered first: the lines lose their spaces
				Assert.True(FormatWithOk(app));
				Assert.Equal("<book id=\"1\">", Line(app, 2));
				Assert.Equal("<title>AlphaZ</title>", Line(app, 3));
				Assert.True(app.Window.button13.Enabled);
				Key(app, Keys.Z | Keys.Control);
				Assert.Equal(edited, app.Box.Text);
				Key(app, Keys.Z | Keys.Control);
				Assert.Equal(Library, app.Box.Text);
			}
		}

		[Fact]
		public void SelectedTextOnlyLeavesTheLinesAroundIt()
		{
			using (ProgramChain app = Open("<r>\n    <a x=\"1\"   y = \"2\">\n        <b  k = \"1\">one</b>\n" +
				"        <b  k = \"2\">two</b>\n    </a>\n</r>\n"))
			{
				// the two <b> lines, from the start of the first to the end of the second
				int from = app.Box.Text.IndexOf("        <b");
				Select(app, from, app.Box.Text.IndexOf("\n    </a>") - from);
				FormatWithOk(app);
				Assert.Equal("    <a x=\"1\"   y = \"2\">", Line(app, 1));
				Assert.Equal("<b k = \"2\">two</b>", Line(app, 3));
				Assert.Equal("    </a>", Line(app, 4));
			}
		}

		[Fact]
		public void TypingLeavesTheNamespaceGridOutOfEditing()
		{
			// a namespace row being edited is committed when the grid's table is refilled on each
			// check, and the removed row then raises the grid's data-error box
			using (ProgramChain app = Open("<lib xmlns=\"urn:b\" xmlns:a=\"urn:a\">\n    <a:x>1</a:x>\n</lib>\n"))
			{
				Assert.False(app.Window.GridNamespace.IsCurrentCellInEditMode);
				CaretAfter(app, "1</a:x>");
				Type(app, "<b>");
				Assert.Equal("    <a:x>1</a:x><b></b>", Line(app, 1));
				Assert.False(app.Window.GridNamespace.IsCurrentCellInEditMode);
			}
		}
	}
}
