using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using OnlyXml;
using XmlTester;

namespace OnlyXml.Tests
{
	// Starts the program as Program.Main does (its command line is the test runner's, so it first
	// shows that argument's load error), then reaches its parts the way they are joined:
	// FrmOnlyXml.panel1 hosts the XmlForm, whose XmlEditor knows the Form1 controller.
	internal sealed class ProgramChain : IDisposable
	{
		public readonly FrmOnlyXml Host;

		public ProgramChain()
		{
			// One window a process: the XPath controllers of earlier windows are let go.
			FlexPath.SlimFlex.FlexList.Clear();
			Host = new FrmOnlyXml();
			Host.Show();
			Pump(300);
		}

		public XmlForm Window { get { return (XmlForm)Host.Controls[0].Controls[0]; } }
		public XmlEditor Editor { get { return Window.XmlEditorClass; } }
		public Form1 Main { get { return Editor.FrmMainLocal; } }
		public RichTextBox Box { get { return Editor.RichXmlBox; } }

		// Opens a file as Form1.NewXmlEditor does for a start-up argument.
		public void Open(string path)
		{
			Main.LoadNewExistingFile(path);
			Pump(200);
		}

		public static string WriteFile(string name, string text)
		{
			string dir = Path.Combine(Path.GetTempPath(), "onlyxml-tests");
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, text);
			return path;
		}

		// Lets timers and posted messages run, as the message loop would.
		public static void Pump(int milliseconds)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < milliseconds)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		public void Dispose()
		{
			Host.Hide();
			Host.Dispose();
			FlexPath.SlimFlex.FlexList.Clear();
		}
	}
}
