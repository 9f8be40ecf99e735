using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using XmlTester;
using Xunit;

namespace OnlyXml.Tests
{
	// Open, zip entries and URLs, new, save, the recent-files list. Dialogs and prompts
	// are answered as a person would, by a timer that closes the modal form the code shows.
	public class FileTests
	{
		const string Declaration = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";

		// The file chosen in the Open dialog goes to Form1.OpenNewXmlFile; the caret of a
		// file left is restored when it is opened again.
		[Fact]
		public void Open_ShowsFileWithTreeAndRestoresCaretOnReopen()
		{
			string a = ProgramChain.WriteFile("open-a.xml", "<library>\n  <book id=\"1\"><title>Alpha</title></book>\n</library>");
			string b = ProgramChain.WriteFile("open-b.xml", "<catalog><item/></catalog>");
			using (ProgramChain app = new ProgramChain())
			{
				app.Main.OpenNewXmlFile(a);
				Assert.Contains("<title>Alpha</title>", app.Box.Text);
				Assert.Equal("library", app.Window.ElementTree.Nodes[0].Text.Trim());
				Assert.Equal("open-a.xml", app.Host.Text);
				Assert.False(app.Window.SaveButton.Enabled);
				int caret = app.Box.Text.IndexOf("Alpha");
				app.Box.SelectionStart = caret;

				app.Main.OpenNewXmlFile(b);
				Assert.Equal("catalog", app.Window.ElementTree.Nodes[0].Text.Trim());
				app.Main.OpenNewXmlFile(a);
				Assert.Equal(caret, app.Box.SelectionStart);
				Assert.True(app.Window.RecentFilesList.Items.ContainsKey(b));
			}
		}

		// "archive.zip\/inner/path" is read from the package, http:// through WebClient;
		// a missing entry or page is reported in the error table instead; the recent list opens an entry.
		[Fact]
		public void ZipEntryAndUrl_LoadAsFilesAndReportWhatIsMissing()
		{
			string zip = Path.Combine(Path.GetDirectoryName(ProgramChain.WriteFile("package.txt", "")), "package.zip");
			using (ZipArchive archive = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
			using (StreamWriter w = new StreamWriter(archive.CreateEntry("dir/entry.xml").Open()))
				w.Write("<pkg>\n  <part n=\"1\"/>\n</pkg>");
			using (ProgramChain app = new ProgramChain())
			using (WebServer web = new WebServer("/u.xml", "<web>\n  <page/>\n</web>"))
			{
				app.Main.OpenNewXmlFile(zip + "\\/dir/entry.xml");
				Assert.Contains("<part n=\"1\"/>", app.Box.Text);
				Assert.Equal("pkg", app.Window.ElementTree.Nodes[0].Text.Trim());

				app.Main.OpenNewXmlFile(zip + "\\/dir/none.xml");
				Assert.Contains("dir/none.xml", FirstError(app));

				app.Main.OpenNewXmlFile(web.Url + "u.xml");
				Assert.Contains("<page/>", app.Box.Text);
				Assert.Equal("web", app.Window.ElementTree.Nodes[0].Text.Trim());
				Select(app.Window.RecentFilesList, zip + "\\/dir/entry.xml");
				Call(app.Window, "listView2_DoubleClick", app.Window.RecentFilesList, EventArgs.Empty);
				Assert.Equal("pkg", app.Window.ElementTree.Nodes[0].Text.Trim());

				app.Main.OpenNewXmlFile(web.Url + "gone.xml");
				Assert.Contains("404", FirstError(app));
			}
		}

		// Ctrl+N and the New button load the temp file new-file.xml holding only the declaration.
		[Fact]
		public void NewFile_LoadsUntitledTempFileWithDeclarationOnly()
		{
			string a = ProgramChain.WriteFile("before-new.xml", "<a/>");
			using (ProgramChain app = new ProgramChain())
			{
				app.Main.OpenNewXmlFile(a);
				Key(app, Keys.Control | Keys.N);
				Assert.Equal(Path.Combine(Path.GetTempPath(), "new-file.xml"), app.Editor.LoadedFilePath);
				Assert.Equal(Declaration, app.Box.Text.Trim());
				Assert.Equal(" New File", app.Window.XPathLocationBox.Text);
				Assert.True(app.Editor.XmlIsSaved);

				app.Main.OpenNewXmlFile(a);
				app.Window.button10.PerformClick();
				Assert.Equal(Declaration, app.Box.Text.Trim());
			}
		}

		// An edit (commenting the selection) marks the file dirty and enables Save;
		// Ctrl+S writes the editor's text, in the declared encoding, and marks it saved.
		[Fact]
		public void Save_WritesEditorTextAndClearsDirtyFlag()
		{
			string a = ProgramChain.WriteFile("save.xml", "<a>\n  <b>x</b>\n</a>");
			string u = ProgramChain.WriteFile("save-utf16.xml", "");
			File.WriteAllText(u, "<?xml version=\"1.0\" encoding=\"utf-16\"?>\n<w>\u00e9</w>", Encoding.Unicode);
			using (ProgramChain app = new ProgramChain())
			{
				app.Main.OpenNewXmlFile(a);
				CommentLine(app, "<b>x</b>");
				Assert.False(app.Editor.XmlIsSaved);
				Assert.True(app.Window.SaveButton.Enabled);

				Key(app, Keys.Control | Keys.S);
				ProgramChain.Pump(400);
				Assert.Equal(app.Box.Text, File.ReadAllText(a));
				Assert.Contains("<!--", File.ReadAllText(a));
				Assert.True(app.Editor.XmlIsSaved);
				Assert.False(app.Window.SaveButton.Enabled);
				Assert.Equal(13, app.Window.RecentFilesList.Items[a].ImageIndex);

				app.Main.OpenNewXmlFile(u);
				CommentLine(app, "<w>");
				Key(app, Keys.Control | Keys.S);
				ProgramChain.Pump(400);
				byte[] bytes = File.ReadAllBytes(u);
				Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2).ToArray());
				Assert.Equal(app.Box.Text, Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2));

				// single quotes and a standalone attribute: still the declared encoding
				File.WriteAllText(u, "<?xml version='1.0' encoding='ISO-8859-1' standalone='yes'?>\n<w>\u00e9</w>", Encoding.GetEncoding("ISO-8859-1"));
				app.Main.OpenNewXmlFile(u);
				CommentLine(app, "<w>");
				Key(app, Keys.Control | Keys.S);
				ProgramChain.Pump(400);
				Assert.Equal(app.Box.Text, File.ReadAllText(u, Encoding.GetEncoding("ISO-8859-1")));
			}
		}

		// The untitled rule: a file in the temp folder goes to Save As (Ctrl+S and the
		// prompt's Yes), and neither dialog starts in the temp folder.
		[Fact]
		public void UntitledFile_GoesToSaveAsAndDialogsDoNotStartInTemp()
		{
			using (ProgramChain app = new ProgramChain())
			{
				Key(app, Keys.Control | Keys.N);
				string temp = app.Editor.LoadedFilePath;
				CommentLine(app, Declaration);
				using (Answers answers = new Answers(DialogResult.Cancel))
				{
					Key(app, Keys.Control | Keys.S);
					ProgramChain.Pump(400);
					Assert.Equal(new[] { "Save File As" }, answers.Captions);
					Assert.Equal("", answers.StartFolders[0]);
				}
				Assert.Equal(Declaration, File.ReadAllText(temp).Trim());

				using (Answers answers = new Answers(DialogResult.Yes, DialogResult.Cancel, DialogResult.Cancel))
				{
					Key(app, Keys.Control | Keys.O);
					Assert.Equal(new[] { "Open File", "Save File As", "Open XML File" }, answers.Captions);
					Assert.Equal(new[] { "", "" }, answers.StartFolders.Skip(1));
				}
			}
		}

		// The prompt before new, open and close: Cancel keeps the edited file, Yes saves it
		// before the action goes on.
		[Fact]
		public void UnsavedChangesPrompt_CancelKeepsFileAndYesSavesFirst()
		{
			string a = ProgramChain.WriteFile("prompt.xml", "<a>\n  <b>x</b>\n</a>");
			string folder = Path.GetDirectoryName(a);
			using (ProgramChain app = new ProgramChain())
			{
				app.Main.OpenNewXmlFile(a);
				CommentLine(app, "<b>x</b>");
				using (Answers answers = new Answers(DialogResult.Cancel))
				{
					Key(app, Keys.Control | Keys.N);
					Assert.Equal(new[] { "Create New File" }, answers.Captions);
				}
				Assert.Equal(a, app.Editor.LoadedFilePath);
				Assert.Contains("<!--", app.Box.Text);
				Assert.DoesNotContain("<!--", File.ReadAllText(a));

				using (Answers answers = new Answers(DialogResult.Cancel))
				{
					app.Host.Close();
					Assert.Equal(new[] { "Closing Down" }, answers.Captions);
				}
				Assert.False(app.Host.IsDisposed);

				using (Answers answers = new Answers(DialogResult.Yes, DialogResult.Cancel))
				{
					Key(app, Keys.Control | Keys.O);
					Assert.Equal(new[] { "Open File", "Open XML File" }, answers.Captions);
					Assert.Equal(folder, answers.StartFolders[1]);
				}
				Assert.Equal(app.Box.Text, File.ReadAllText(a));
				Assert.True(app.Editor.XmlIsSaved);
			}
		}

		// F2 toggles the list with the outline; an entry opens on double-click, or on a
		// single click once the Clicks button is toggled.
		[Fact]
		public void RecentList_F2TogglesItAndEntriesOpenByClickMode()
		{
			string a = ProgramChain.WriteFile("recent-a.xml", "<a/>");
			string b = ProgramChain.WriteFile("recent-b.xml", "<b/>");
			using (ProgramChain app = new ProgramChain())
			{
				ListView list = app.Window.RecentFilesList;
				Control panel = list.Parent;
				Call(app.Host, "FrmOnlyXml_KeyDown", app.Host, new KeyEventArgs(Keys.F2));
				Assert.Equal(0, panel.Parent.Controls.GetChildIndex(panel));
				Call(app.Host, "FrmOnlyXml_KeyDown", app.Host, new KeyEventArgs(Keys.F2));
				Assert.NotEqual(0, panel.Parent.Controls.GetChildIndex(panel));

				app.Main.OpenNewXmlFile(a);
				app.Main.OpenNewXmlFile(b);
				Select(list, a);
				Call(app.Window, "listView2_Click", list, EventArgs.Empty);
				Assert.Equal(b, app.Editor.LoadedFilePath);
				Call(app.Window, "listView2_DoubleClick", list, EventArgs.Empty);
				Assert.Equal(a, app.Editor.LoadedFilePath);

				Call(app.Window, "button43_Click_1", null, EventArgs.Empty);
				Select(list, b);
				Call(app.Window, "listView2_Click", list, EventArgs.Empty);
				Assert.Equal(b, app.Editor.LoadedFilePath);
			}
		}

		// A missing file offers removal, Delete removes the selection; the stored list
		// follows, and is read back on reload.
		[Fact]
		public void RecentList_RemovesMissingAndDeletedEntriesFromStoredList()
		{
			string a = ProgramChain.WriteFile("recent-c.xml", "<a/>");
			string gone = ProgramChain.WriteFile("recent-gone.xml", "<g/>");
			string c = ProgramChain.WriteFile("recent-del.xml", "<c/>");
			using (ProgramChain app = new ProgramChain())
			{
				ListView list = app.Window.RecentFilesList;
				app.Main.OpenNewXmlFile(gone);
				app.Main.OpenNewXmlFile(c);
				app.Main.OpenNewXmlFile(a);
				app.Main.LoadList();
				ProgramChain.Pump(300);
				Assert.True(list.Items.ContainsKey(gone) && list.Items.ContainsKey(c));

				File.Delete(gone);
				Select(list, gone);
				using (Answers answers = new Answers(DialogResult.Yes))
				{
					Call(app.Window, "listView2_DoubleClick", list, EventArgs.Empty);
					Assert.Equal(new[] { "Open File" }, answers.Captions);
				}
				Assert.Equal(a, app.Editor.LoadedFilePath);
				ProgramChain.Pump(300);

				Select(list, c);
				using (Answers answers = new Answers(DialogResult.Yes))
				{
					Call(app.Window, "listView2_KeyDown", list, new KeyEventArgs(Keys.Delete));
					Assert.Equal(new[] { "Remove Files" }, answers.Captions);
				}
				string stored = string.Join("\n", StoredList());
				Assert.DoesNotContain(gone, stored);
				Assert.DoesNotContain(c, stored);
				Assert.Contains(a, stored);
				app.Main.LoadList();
				Assert.False(list.Items.ContainsKey(gone) || list.Items.ContainsKey(c));
				Assert.True(list.Items.ContainsKey(a));
			}
		}

		// Dropping several files adds them, dropping one opens it; a change to the stored
		// list by another instance reloads the list.
		[Fact]
		public void RecentList_DropsAddOrOpenAndAnotherInstancesChangeReloads()
		{
			string a = ProgramChain.WriteFile("recent-e.xml", "<a/>");
			string d1 = ProgramChain.WriteFile("drop-1.xml", "<d1/>");
			string d2 = ProgramChain.WriteFile("drop-2.xml", "<d2/>");
			string other = ProgramChain.WriteFile("recent-other.xml", "<o/>");
			using (ProgramChain app = new ProgramChain())
			{
				ListView list = app.Window.RecentFilesList;
				app.Main.OpenNewXmlFile(a);
				Drop(app, d1, d2);
				Assert.True(list.Items.ContainsKey(d1) && list.Items.ContainsKey(d2));
				Assert.Equal(a, app.Editor.LoadedFilePath);
				Drop(app, d2);
				Assert.Equal(d2, app.Editor.LoadedFilePath);

				ProgramChain.Pump(300);
				List<string> lines = StoredList();
				lines.Add(other + ",100000");
				File.WriteAllLines(RecentFilesPath(), lines.ToArray());
				ProgramChain.Pump(1000);
				Assert.True(list.Items.ContainsKey(other));
			}
		}

		// Ctrl+M and the New Window button each start this executable again (under the
		// tests that is the runner, which only prints its usage and ends).
		[Fact]
		public void NewInstance_CtrlMAndButtonStartThisExecutableAgain()
		{
			using (ProgramChain app = new ProgramChain())
			{
				List<string> seen = Children();
				app.Window.XmlForm_KeyDown(app.Window, new KeyEventArgs(Keys.Control | Keys.M));
				List<string> started = Children().Except(seen).ToList();
				Assert.Single(started);
				seen.AddRange(started);
				Call(app.Window, "button64_Click", null, EventArgs.Empty);
				Assert.Single(Children().Except(seen));
			}
		}

		// Processes this one started that run Application.ExecutablePath, read from /proc.
		static List<string> Children()
		{
			string self = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
			List<string> found = new List<string>();
			foreach (string dir in Directory.GetDirectories("/proc").Where(d => Path.GetFileName(d).All(char.IsDigit)))
			{
				try
				{
					string[] stat = File.ReadAllText(Path.Combine(dir, "stat")).Split(')')[1].Split(' ');
					string cmd = File.ReadAllText(Path.Combine(dir, "cmdline"));
					if (stat[2] == self && cmd.Contains(Application.ExecutablePath))
						found.Add(dir);
				}
				catch (IOException) { } // ended meanwhile
			}
			return found;
		}

		static void Key(ProgramChain app, Keys keys)
		{
			app.Window.XmlForm_KeyDown(app.Window, new KeyEventArgs(keys));
			ProgramChain.Pump(100);
		}

		// Selects the text and comments it with the Comment button, as a person edits.
		static void CommentLine(ProgramChain app, string text)
		{
			int start = app.Box.Text.IndexOf(text);
			app.Box.Select(start, text.Length);
			Call(app.Window, "button45_Click", null, EventArgs.Empty);
			ProgramChain.Pump(100);
		}

		static void Select(ListView list, string path)
		{
			list.SelectedItems.Clear();
			list.Items[path].Selected = true;
		}

		static void Drop(ProgramChain app, params string[] paths)
		{
			DataObject data = new DataObject(DataFormats.FileDrop, paths);
			Call(app.Window, "listView2_DragDrop", app.Window.RecentFilesList,
				new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
		}

		static string FirstError(ProgramChain app)
		{
			return app.Editor.ExprHandler.XmlErrorTable.Rows[0][0].ToString();
		}

		static string RecentFilesPath()
		{
			return Path.Combine(Form1.GetAdjustedAppDataDirectory(), "recentfiles.txt");
		}

		static List<string> StoredList()
		{
			return File.ReadAllLines(RecentFilesPath()).ToList();
		}

		// Runs a private handler as its control's event would.
		static void Call(object target, string name, params object[] args)
		{
			MethodInfo m = target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			m.Invoke(target, args);
		}

		// Answers the modal forms the code shows (message boxes, file dialogs) in turn, keeping
		// each caption and, for a file dialog, the folder it starts in.
		sealed class Answers : IDisposable
		{
			readonly Queue<DialogResult> results;
			readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			public readonly List<string> Captions = new List<string>();
			public readonly List<string> StartFolders = new List<string>();

			public Answers(params DialogResult[] answers)
			{
				results = new Queue<DialogResult>(answers);
				timer.Interval = 150;
				timer.Tick += Tick;
				timer.Start();
			}

			void Tick(object sender, EventArgs e)
			{
				foreach (Form f in Application.OpenForms)
				{
					if (!f.Modal || !f.Visible || results.Count == 0)
						continue;
					Captions.Add(f.Text);
					FileDialog dialog = OwnerDialog(f);
					StartFolders.Add(dialog == null ? null : dialog.InitialDirectory);
					f.DialogResult = results.Dequeue();
					return;
				}
			}

			static FileDialog OwnerDialog(Form f)
			{
				for (Type t = f.GetType(); t != null; t = t.BaseType)
					foreach (FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
						if (typeof(CommonDialog).IsAssignableFrom(fi.FieldType))
							return fi.GetValue(f) as FileDialog;
				return null;
			}

			public void Dispose()
			{
				timer.Stop();
				timer.Dispose();
			}
		}

		// Serves one page on localhost and 404 for anything else, until disposed.
		sealed class WebServer : IDisposable
		{
			readonly HttpListener listener = new HttpListener();
			public readonly string Url;

			public WebServer(string page, string body)
			{
				System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				Url = "http://localhost:" + port + "/";
				listener.Prefixes.Add(Url);
				listener.Start();
				Thread serve = new Thread(() =>
				{
					while (listener.IsListening)
					{
						HttpListenerContext ctx;
						try { ctx = listener.GetContext(); }
						catch { return; }
						byte[] bytes = Encoding.UTF8.GetBytes(body);
						ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == page ? 200 : 404;
						if (ctx.Response.StatusCode == 200)
							ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
						ctx.Response.Close();
					}
				});
				serve.IsBackground = true;
				serve.Start();
			}

			public void Dispose()
			{
				listener.Stop();
				listener.Close();
			}
		}
	}
}
