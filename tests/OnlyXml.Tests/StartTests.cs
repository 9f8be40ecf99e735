/*
 * Tests starting the program, checking its environment and resources, closing it, and its help and
 * print preview. Most tests build a window through ProgramChain, but the first runs the built
 * assembly as a separate mono process and watches the settings files it writes. BoxAnswerer's
 * timer answers the message boxes that close and preview may show, so the test thread is never
 * stopped waiting for a click. Shared state that tests change (the options file, the resource
 * folders, one stylesheet, PATH) is put back in finally blocks, so later tests see it as before.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using XmlTester;
using Xunit;

namespace OnlyXml.Tests
{
	// Start, environment check, first-run resources, closing; help and print preview.
	public class StartTests
	{
		/// <summary>
		/// The same options file the library tests use; the closing test deletes it before and
		/// after, so any file it finds was written by that close.
		/// </summary>
		static string OptionsPath { get { return Form1.GetAdjustedAppDataDirectory() + @"\settings\options.txt"; } }

		// Answers every message box that opens while it runs, as a user clicking the given button.
		sealed class BoxAnswerer : IDisposable
		{
			/// <summary>
			/// A Windows Forms timer ticks on the UI thread while a modal box runs its own message
			/// loop, which lets it answer boxes shown synchronously by the code under test.
			/// </summary>
			readonly Timer timer = new Timer();
			/// <summary>
			/// Counts each box found visible on a tick; giving a modal box a DialogResult closes
			/// it, so one prompt normally counts once.
			/// </summary>
			public int Answered;

			public BoxAnswerer(DialogResult answer)
			{
				timer.Interval = 100;
				timer.Tick += delegate
				{
					// The open forms are copied to an array first, so answering a box cannot
					// change the list while it is looped over.
					foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
					{
						// Boxes are found by type name, because the type of a message box's form
						// is not referenced here.
						if (f.GetType().Name.Contains("MessageBox") && f.Visible)
						{
							Answered++;
							f.DialogResult = answer;
						}
					}
				};
				timer.Start();
			}

			public void Dispose() { timer.Dispose(); }
		}

		/// <summary>
		/// Polls about every 200 ms while pumping messages; returns the first text that passes
		/// done, else after the timeout the file's last text, or null if it never appeared.
		/// </summary>
		static string WaitForFileText(string path, Func<string, bool> done, int milliseconds)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < milliseconds)
			{
				if (File.Exists(path))
				{
					string text = File.ReadAllText(path);
					if (done(text)) return text;
				}
				ProgramChain.Pump(200);
			}
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		// The program as a user starts it, on a file named relative to the current folder.
		[Fact]
		public void StartsOnRelativeArgumentAndListsItsFullPath()
		{
			string dir = Path.Combine(Path.GetTempPath(), "onlyxml-start");
			string cfg = Path.Combine(dir, "cfg");
			if (Directory.Exists(dir)) Directory.Delete(dir, true);
			Directory.CreateDirectory(cfg);
			File.WriteAllText(Path.Combine(dir, "rel.xml"), "<a><b/></a>");
			// The argument is relative, so it only resolves against WorkingDirectory;
			// XDG_CONFIG_HOME sends the program's settings into cfg, where the loop below looks
			// for them.
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + typeof(FrmOnlyXml).Assembly.Location + "\" rel.xml");
			psi.UseShellExecute = false;
			psi.WorkingDirectory = dir;
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["XDG_CONFIG_HOME"] = cfg;
			using (Process p = Process.Start(psi))
			{
				try
				{
					// The recent list stores the full path followed by a comma, so finding this
					// proves the relative name was expanded.
					string expected = Path.Combine(dir, "rel.xml") + ",";
					string found = null;
					Stopwatch sw = Stopwatch.StartNew();
					// Stops on the entry found, after 90 seconds, or when the process exits early.
					while (found == null && sw.ElapsedMilliseconds < 90000 && !p.HasExited)
					{
						System.Threading.Thread.Sleep(500);
						found = Directory.GetFiles(cfg, "recentfiles.txt", SearchOption.AllDirectories)
							.Select(f => File.ReadAllText(f)).FirstOrDefault(t => t.Contains(expected));
					}
					Assert.NotNull(found);
				}
				finally
				{
					// The started program is killed even on a failed assertion, so no window is
					// left running.
					if (!p.HasExited) p.Kill();
					p.WaitForExit(10000);
				}
			}
		}

		// The window: the file, its tree and title; the recent list still holds it once
		// the start reloads the list from its file; no file gives a new empty document.
		[Fact]
		public void OpenedFileShowsTitleAndStaysInReloadedRecentList()
		{
			string path = ProgramChain.WriteFile("start.xml", "<shelf>\n  <box/>\n</shelf>");
			using (ProgramChain app = new ProgramChain())
			{
				app.Open(path);
				// Reloading the list from its file checks the opened path was written to disk, not
				// only added in memory.
				app.Main.LoadList();
				// one settings folder: beside a case-variant twin, Mono's MONO_IOMAP loses files
				Assert.Equal(Path.GetDirectoryName(Application.UserAppDataPath), Form1.GetAdjustedAppDataDirectory());
				Assert.Equal("shelf", app.Window.ElementTree.Nodes[0].Text.Trim());
				Assert.Equal("start.xml", app.Host.Text);
				Assert.True(app.Window.RecentFilesList.Items.ContainsKey(path));

				app.Main.LoadNewEmptyFile();
				ProgramChain.Pump(200);
				Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?>", app.Box.Text.Trim());
				Assert.Equal("new-file.xml", app.Host.Text);
			}
		}

		// With the InkEdit stand-in the check passes, so the window hosts the editor.
		[Fact]
		public void EnvironmentCheckPassesAndEditorIsBuilt()
		{
			bool inkError;
			string stack, msg;
			Form1.TestInkEdit(out inkError, out stack, out msg);
			Assert.False(inkError);
			Assert.Equal("", msg);
			using (ProgramChain app = new ProgramChain())
			{
				Assert.NotNull(app.Editor.RichXmlBox);
				Assert.DoesNotContain(app.Host.Controls[0].Controls.Cast<Control>(), c => c.Text.Contains("Initialisation Error"));
			}
		}

		// A start without the resource folder unpacks it all and rebuilds the schema set;
		// a start where only the help folder is missing unpacks only the help.
		[Fact]
		public void FirstStartUnpacksResourcesAndLaterOnlyMissingHelp()
		{
			// Deleting both folders makes the next start behave as a first run.
			string res = Form1.ResourceFilePath;
			string help = Form1.ResourceHelpPath();
			if (Directory.Exists(res)) Directory.Delete(res, true);
			if (Directory.Exists(Path.GetDirectoryName(help))) Directory.Delete(Path.GetDirectoryName(help), true);
			using (ProgramChain app = new ProgramChain())
			{
				ProgramChain.Pump(1500);
				Assert.True(File.Exists(res + @"\xsds\xmlschema.xsd"));
				Assert.True(File.Exists(res + @"\xsds\xsd-loader.txt"));
				Assert.True(File.Exists(res + @"\xslt\export-xpath.xsl"));
				Assert.True(Directory.Exists(res + @"\dtds"));
				Assert.True(File.Exists(res + @"\help\" + Path.GetFileName(help)));
				System.Xml.Schema.XmlSchemaSet set = app.Editor.GetXmlSchemaSetFromMainForm();
				Assert.NotNull(set);
				Assert.True(set.Contains("http://www.w3.org/2001/XMLSchema"));
			}

			// Deleting one stylesheet checks that a later start does not unpack everything again;
			// its bytes are restored in finally because the library tests read through it.
			string import = res + @"\xslt\import-xpath.xsl";
			byte[] importBytes = File.ReadAllBytes(import);
			File.Delete(import);
			try
			{
				using (ProgramChain app = new ProgramChain())
				{
					ProgramChain.Pump(1500);
					// A PDF file begins with this header, so the help was unpacked as the real
					// document.
					Assert.StartsWith("%PDF", File.ReadAllText(help));
					Assert.False(File.Exists(import));
				}
			}
			finally
			{
				File.WriteAllBytes(import, importBytes);
			}
		}

		// Closing with unsaved changes asks first; Cancel keeps the window open and saves
		// nothing, No closes it and stores the editor options.
		[Fact]
		public void ClosingAsksFirstAndThenStoresOptions()
		{
			if (File.Exists(OptionsPath)) File.Delete(OptionsPath);
			ProgramChain app = new ProgramChain();
			try
			{
				app.Open(ProgramChain.WriteFile("close.xml", "<a/>"));
				// Marks the document unsaved, so closing asks before it goes.
				app.Editor.SetXmlIsSaved(false);
				using (BoxAnswerer cancel = new BoxAnswerer(DialogResult.Cancel))
				{
					app.Host.Close();
					Assert.Equal(1, cancel.Answered);
				}
				Assert.False(app.Host.IsDisposed);
				Assert.True(app.Host.Visible);
				// Cancel must stop the close before the options are written.
				Assert.False(File.Exists(OptionsPath));

				using (BoxAnswerer no = new BoxAnswerer(DialogResult.No))
				{
					app.Host.Close();
					Assert.Equal(1, no.Answered);
				}
				Assert.True(app.Host.IsDisposed);
				string[] lines = File.ReadAllLines(OptionsPath);
				Assert.Equal(11, lines.Length);
				// All 11 options are written on close, unticked here as none was set.
				Assert.Equal("TrimWhiteSpace,False", lines[0]);
				Assert.Equal("IncludeXaml,False", lines[10]);
				Assert.True(Directory.Exists(Form1.GetAdjustedAppDataDirectory() + @"\xpath-files"));
			}
			finally
			{
				if (!app.Host.IsDisposed) app.Dispose();
				if (File.Exists(OptionsPath)) File.Delete(OptionsPath);
			}
		}

		// F1 hands the unpacked help PDF to explorer.exe as one argument, path unchanged.
		[Fact]
		public void F1HandsHelpFileToExplorer()
		{
			string help = Form1.ResourceHelpPath();
			if (!File.Exists(help))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(help));
				File.WriteAllText(help, "%PDF-1.4");
			}
			string bin = Path.Combine(Path.GetTempPath(), "onlyxml-help-bin");
			Directory.CreateDirectory(bin);
			string said = Path.Combine(bin, "args.txt");
			if (File.Exists(said)) File.Delete(said);
			// A shell script named explorer.exe records its argument count and first argument; put
			// first on PATH, it is the one the program starts. "1|" plus the path means exactly
			// one argument, unchanged.
			File.WriteAllText(Path.Combine(bin, "explorer.exe"), "#!/bin/sh\nprintf '%s|%s' \"$#\" \"$1\" > '" + said + "'\n");
			Process.Start("chmod", "+x " + Path.Combine(bin, "explorer.exe")).WaitForExit();
			string oldPath = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", bin + ":" + oldPath);
			try
			{
				using (ProgramChain app = new ProgramChain())
				{
					// OnKeyDown is protected, so it is called through reflection to send F1
					// through the host form's own key handling.
					typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
						.Invoke(app.Host, new object[] { new KeyEventArgs(Keys.F1) });
					Assert.Equal("1|" + help, WaitForFileText(said, t => t.Length > 0, 5000));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", oldPath);
			}
		}

		// The preview shows the editor's text in pages without any printer installed.
		[Fact]
		public void PrintPreviewShowsTextInPagesWithoutPrinter()
		{
			// 150 element lines are more than one page holds, so the label must read "Page 1 of N"
			// with N from 2 to 9.
			string text = "<list>\n" + string.Concat(Enumerable.Range(1, 150).Select(i => "  <n>" + i + "</n>\n")) + "</list>";
			using (ProgramChain app = new ProgramChain())
			using (BoxAnswerer box = new BoxAnswerer(DialogResult.OK))
			{
				app.Open(ProgramChain.WriteFile("print.xml", text));
				app.Main.ShowPrintPreview();
				ProgramChain.Pump(300);
				// No box answered means no error box, such as one about a missing printer,
				// appeared.
				Assert.Equal(0, box.Answered);
				FormPrintPreview preview = Application.OpenForms.OfType<FormPrintPreview>().Single();
				try
				{
					Assert.True(preview.Visible);
					string page = preview.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripLabel>().Single().Text;
					Assert.Matches("^Page 1 of [2-9]$", page);
					System.Drawing.Bitmap image = (System.Drawing.Bitmap)preview.Controls.OfType<PictureBox>().Single().Image;
					bool inked = false;
					// Scans the area 100 to 400 across and 100 to 300 down for any pixel with red
					// below 128, taken as drawn text on a white page.
					for (int y = 100; y < 300 && !inked; y++)
						for (int x = 100; x < 400 && !inked; x++)
							inked = image.GetPixel(x, y).R < 128;
					Assert.True(inked);
				}
				finally
				{
					// The preview is disposed even when an assertion fails.
					preview.Dispose();
				}
			}
		}
	}
}
