/*
 * Persists the checked state of an option list view to a text file. Each item becomes one
 * "Name,True" or "Name,False" line, where Name is the ListOptionItems enum name matching the
 * item's index. The constructor loads an existing file into the list, and Save writes the current
 * state back after creating the directory if needed.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace XmlTester
{
	/// <summary>
	/// Summary description for Options.
	/// </summary>
	public class EditorOptions
	{
		private ListView localListView;
		private string filePath;
		private XmlForm xForm;
		
		
		
		public EditorOptions(ListView inListView, string optionsFile, XmlForm inXform)
		{
			filePath = optionsFile;
			localListView = inListView;
			// A missing file leaves every item as it is. Any read or parse error is swallowed,
			// which keeps the items already set before the bad line.
			if (! File.Exists(optionsFile)) return;
			try {
				using (StreamReader sr = new StreamReader(optionsFile)) {
					String optionValues = sr.ReadToEnd();
					Load(optionValues);
				}
			} catch {
				//do nothing
			}
		}

		/// <summary>
		/// フォーマットオプションの情報を保管する
		/// </summary>
		public void Save () {
			
			if (! Directory.Exists(Path.GetDirectoryName(filePath)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(filePath));
			}

			using (StreamWriter sw = new StreamWriter(filePath)) {
				foreach (ListViewItem li in localListView.Items) {
					XmlForm.ListOptionItems x = (XmlForm.ListOptionItems) li.Index;
					String myKey = x.ToString();
					String myVal = myKey + ',' + li.Checked.ToString();
					sw.WriteLine(myVal);
				}
			}
		}
		
		/// <summary>
		/// loadするときのフラグ
		/// </summary>
		public bool Loading {
			get {return loading;}
			set     {loading = value;}
		}
		
		private bool loading;
		
		/// <summary>
		/// テキストからフォーマットオプションを読み込む
		/// </summary>
		/// <param name="fileText"></param>
		public void Load(string fileText) {
			loading = true;
			// Lines are split on '\n', and the Trim calls drop a trailing '\r', so Windows line
			// endings parse too.
			string[] valPair = fileText.Split('\n');
			foreach (string v in valPair) {
				if (v.Trim().Length == 0) continue;
				string[] vPair = v.Split(',');
				string mKey    = vPair[0].Trim();
				string mVal    = vPair[1].Trim();
				// The enum's numeric value is used directly as the list item index, so enum order
				// must match item order.
				XmlForm.ListOptionItems xlKey = (XmlForm.ListOptionItems) Enum.Parse(typeof(XmlForm.ListOptionItems), mKey);
				ListViewItem lvi = localListView.Items[Convert.ToInt32(xlKey)];
				bool b = bool.Parse(mVal);
				lvi.Checked = b;

			}
			loading = false;
		}
	}
}
