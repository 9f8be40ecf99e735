/*
 * Hosts an MDI top-level window that first runs the XmlTester.Form1.TestInkEdit check, then either
 * shows an error view with the message and call stack or embeds the XmlTester editor inside
 * panel1. In editor mode, the first command-line argument, made absolute if needed, becomes the
 * file to open. Missing resource or help folders are unpacked from an embedded zip on a short
 * timer tick. mainForm is the shared state: it stays null in error mode, and the closing and key
 * handlers then skip their work.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Diagnostics;

namespace OnlyXml
{
	public class FrmOnlyXml:Form
	{
		#region "class level vars"
		/// <summary>
		/// Chooses what the timer tick unpacks; the tick resets it to None after acting.
		/// </summary>
		private enum ResourceExtractType{None=0,All=1,HelpOnly=2}
		private Panel panel1;
		private Label label1;
		private XmlTester.Form1 mainForm;
		/// <summary>
		/// Set by CreateResourceCopies before the timer starts and read by resourceTimer_Tick.
		/// </summary>
		private ResourceExtractType typeOfZipExtract;
		private System.Windows.Forms.Timer resourceTimer;
		private System.ComponentModel.IContainer components = null;
		#endregion

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region "designer codes"
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmOnlyXml));
			this.panel1 = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.label1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(1086, 645);
			this.panel1.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Gray;
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
			this.label1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(1086, 26);
			this.label1.TabIndex = 0;
			this.label1.Text = "      Initialisation Error";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label1.Visible = false;
			this.label1.Click += new System.EventHandler(this.label1_Click);
			// 
			// FrmOnlyXml
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1086, 645);
			this.Controls.Add(this.panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.IsMdiContainer = true;
			this.KeyPreview = true;
			this.Name = "FrmOnlyXml";
			this.Text = "OnlyXml";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmOnlyXml_FormClosing);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FrmOnlyXml_KeyDown);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		public FrmOnlyXml()
		{
			InitializeComponent ();

			bool inkError;
			string errMessage, stackMessage;
			XmlTester.Form1.TestInkEdit(out inkError, out stackMessage, out errMessage);

			// The editor is built only when the check's out flag is false; otherwise the form
			// stays in error-display mode and mainForm stays null.
			if (inkError) ShowErrorFormMode(errMessage, stackMessage);
			else
			{
				// label1 is the error banner, so editor mode removes it before the editor fills
				// panel1.
				panel1.Controls.Remove(label1);
				mainForm = new XmlTester.Form1(null);
				// Empty string when no argument was given.
				string inXmlFile = GetAnyPathArgument();
				mainForm.NewXmlEditor(this, panel1, inXmlFile);
				mainForm.TopLevelForm = this;
				mainForm.LoadList();
				// Any extraction is deferred to a timer tick, so LoadList and InitFileWatcher run
				// first.
				CreateResourceCopies();
				mainForm.InitFileWatcher();
			}
		}

		/// <summary>
		/// Fills panel1 with three read-only text boxes: an empty 5-pixel box, a filled call-stack
		/// box, and a grey box with the error message. It then shows the banner, whose click closes
		/// the form.
		/// </summary>
		private void ShowErrorFormMode(string errMessage, string stackMessage)
		{
			this.Width = 500;

			TextBox tbResource = new TextBox();
			tbResource.Name = "tb2";
			tbResource.Multiline = true;
			panel1.Controls.Add(tbResource);
			tbResource.Size = new Size(600, 5);
			tbResource.Dock = DockStyle.Top;
			tbResource.Text = "";
			tbResource.ReadOnly = true;
			tbResource.BorderStyle = BorderStyle.None;

			TextBox tbStack = new TextBox();
			StringBuilder sbl = new StringBuilder();
			// IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, giving 32 or 64.
			int bits = IntPtr.Size * 8;
			sbl.AppendLine();
			sbl.AppendLine("Call-Stack");
			sbl.AppendLine();
			sbl.AppendLine("Application:\t" + Path.GetFileName(Application.ExecutablePath));
			sbl.AppendLine("OS:\t\t" + Environment.OSVersion.VersionString);
			sbl.AppendLine("Bits:\t\t" + bits.ToString());
			sbl.AppendLine("-------------------------------------------");
			sbl.AppendLine();
			sbl.AppendLine(stackMessage);

			tbStack.Name = "tb1";
			tbStack.Multiline = true;
			tbStack.BorderStyle = BorderStyle.None;
			panel1.Controls.Add(tbStack);
			tbStack.Size = new Size(600, 300);
			tbStack.Dock = DockStyle.Fill;
			tbStack.Text = "";
			tbStack.Text = sbl.ToString();
			tbStack.ReadOnly = true;

			TextBox tb = new TextBox();
			tb.Name = "tb";
			Font fnt = new Font("Arial", 12F, FontStyle.Regular);
			tb.BackColor = Color.LightGray;
			tb.Font = fnt;
			tb.BorderStyle = BorderStyle.None;
			tb.Multiline = true;
			panel1.Controls.Add(tb);
			tb.Size = new Size(600, 150);
			tb.Dock = DockStyle.Top;
			tb.Text = "\r\n" + errMessage;
			tb.ReadOnly = true;

			label1.Visible = true;
			label1.SendToBack();
		}

		/// <summary>
		/// Index 0 of GetCommandLineArgs is the executable, so index 1 is the first user argument.
		/// The loop stops after it and ignores any later arguments.
		/// </summary>
		static string GetAnyPathArgument()
		{
			string retval = "";
			int argIndex = 0;
			foreach(string str in Environment.GetCommandLineArgs())
			{
				if (argIndex == 1)
				{
					retval = str;
					// A leading UNC prefix or any colon counts as already rooted. For example,
					// "data\a.xml" with current directory C:\work becomes C:\work\data\a.xml.
					bool containsPath = (retval.Trim().StartsWith(@"\\") || retval.IndexOf(':') > -1);
					if (!containsPath) retval = Path.Combine(Environment.CurrentDirectory, retval);
				}

				++argIndex;
				if (argIndex > 1) break;
			}
			return retval;
		}

		/// <summary>
		/// If the resource folder is missing, everything is unpacked. Otherwise, only a missing
		/// help folder triggers a help-only unpack. When both folders exist, no timer starts and
		/// the mode stays None.
		/// </summary>
		void CreateResourceCopies()
		{
			string resFilePath = XmlTester.Form1.ResourceFilePath;
			if (! Directory.Exists(resFilePath))
			{
				typeOfZipExtract = ResourceExtractType.All;
				initResourceTimer();
			}
			else
			{
				string resHelpPath = Path.GetDirectoryName(XmlTester.Form1.ResourceHelpPath());
				if (! Directory.Exists(resHelpPath))
				{
					typeOfZipExtract = ResourceExtractType.HelpOnly;
					initResourceTimer();
				}
			}
		}

		private void initResourceTimer()
		{
			resourceTimer = new System.Windows.Forms.Timer();
			resourceTimer.Interval = 300; //wait a little for form to stabalise
			resourceTimer.Tick += new EventHandler(resourceTimer_Tick);
			resourceTimer.Start();
		}

		private void resourceTimer_Tick(object sender, EventArgs e)
		{
			// Stopping first makes the deferred unpack run once.
			resourceTimer.Stop();
			if (typeOfZipExtract == ResourceExtractType.All)
			{
				InvokeExtractor();
				//Trigger a refresh of XmlSchemaSet (forced: a load before the unpack left an error)
				mainForm.XmlEditorForm.XmlEditorClass.GetXmlSchemaSetFromMainForm(true);  

			}
			else
				if(typeOfZipExtract == ResourceExtractType.HelpOnly) InvokeHelpExtractor();
			
			typeOfZipExtract = ResourceExtractType.None;
		}

		/// <summary>
		/// Writes the embedded zip bytes to a file in the help folder and extracts just the help
		/// PDF entry to ResourceHelpPath. Errors are shown in a message box, not rethrown.
		/// </summary>
		private void InvokeHelpExtractor()
		{
			string resHelpPath = XmlTester.Form1.ResourceHelpPath();
			string resHelpFolder = Path.GetDirectoryName(resHelpPath);
			try
			{
				Directory.CreateDirectory(resHelpFolder);
				byte[] bytes = OnlyXml.Properties.Resources.resources;
				string tempFile = resHelpFolder + @"\ox-resources.zip";
				XmlTester.Form1.WriteResourcetoFile(bytes, tempFile);
				XmlTester.ZipHandler.ExtractEntryToFile(tempFile, @"help/XMLQuire.pdf", resHelpPath);
			}
			catch(Exception ex)
			{
				MessageBox.Show("Unable to unpack latest help file\r\n" + ex.Message,
					"Application update error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		/// <summary>
		/// Passes the embedded bytes and a relative zip name to mainForm.ExportToZip. Failures are
		/// reported the same way as for the help unpack.
		/// </summary>
		private void InvokeExtractor()
		{
			try
			{
				byte[] bytes = OnlyXml.Properties.Resources.resources;
				string tempFile = @"\ox-resources.zip";
				tempFile = mainForm.ExportToZip(bytes, tempFile);
			}
			catch(Exception ex)
			{
				MessageBox.Show("Unable to unpack resource files\r\n" + ex.Message,
					"Application install error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		#region "windows form codes"

		/// <summary>
		/// In editor mode with unsaved changes, choosing Cancel in CheckFileSaving keeps the form
		/// open. Otherwise the form is hidden, then the "Standard" library and editor options are
		/// saved.
		/// </summary>
		private void FrmOnlyXml_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (mainForm != null)
			{
				if (! mainForm.IsXmlEditorSaved)
				{
					DialogResult res = mainForm.CheckFileSaving();
					if (res == DialogResult.Cancel)
					{
						e.Cancel = true;
						return;
					}
				}
				this.Visible = false;
				XmlTester.XPathFileHandler.SaveCurrentLibrary("Standard");
                mainForm.XmlEditorForm.editorOptions.Save();
            }
		}

		/// <summary>
		/// KeyPreview is set in InitializeComponent, so this handler sees keys before child
		/// controls do. Ctrl+P opens print preview and Shift combinations are ignored. F1 and F2
		/// are marked handled so child controls don't receive them too.
		/// </summary>
		private void FrmOnlyXml_KeyDown(object sender, KeyEventArgs e)
		{
			Debug.Print("keycode " + e.KeyCode + "isControl " + e.Control);
			if (mainForm == null) return;

			if (e.Control)
			{
				switch (e.KeyCode)
				{
					case Keys.P:
						mainForm.ShowPrintPreview();
						break;
				}
			}
			else if (e.Shift)
			{
				//do nothing
			}
			else
			{
				switch (e.KeyCode)
				{
					case Keys.F1:
						e.Handled = true; e.SuppressKeyPress = true;
						mainForm.ShowHelpDocs();
						break;
					case Keys.F2:
						mainForm.XmlEditorForm.SwitchRecentFilesList();
						e.Handled = true; e.SuppressKeyPress = true;
						break;
					}
				}
			}
		#endregion

		/// <summary>
		/// The banner is only visible in error mode, so this click is how that view closes.
		/// </summary>
		private void label1_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
