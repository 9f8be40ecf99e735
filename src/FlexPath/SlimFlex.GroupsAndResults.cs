/*
 * Manages the shared expression table and the XPath and XML editor boxes that sit around it. Rows
 * can be marked, moved between groups and seeded with a default entry, and each instance can clear
 * its own value columns. Edits in the namespace grid are mirrored into the newPrefix map. The
 * XPath box handles intellisense insertion, unindenting, finding the step before the caret by text
 * colour, and undo and redo through two string stacks. Selecting a result row highlights the
 * matching range in the XML box, possibly in another SlimFlex instance. While a handler changes a
 * selection itself, it sets the control's Tag to "x", and the grid selection handlers return at
 * once when they see that Tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using XmlTester;

namespace FlexPath
{
	public partial class SlimFlex
{
	/// <summary>
	/// Each instance owns its own pair of value columns, offset by InstancePosition. Every row gets
	/// "" in column 9+InstancePosition and 0 in column 25+InstancePosition. With InstancePosition
	/// 1, for example, those are columns 10 and 26.
	/// </summary>
	public void ClearAllExpressionValues()
	{
		try
		{
			int numOfExpressions = xpHandler.ExpressionTable.Rows.Count;
			int pos1 = 9 + InstancePosition;
			int pos2 = 25 + InstancePosition;
			// BeginLoadData suspends notifications, index maintenance and constraints for the bulk
			// rewrite. AcceptChanges then commits the edits before EndLoadData, so rows do not
			// stay in the Modified state. On an exception, rows already rewritten keep their new
			// values.
			xpHandler.ExpressionTable.BeginLoadData();
			for (int j = 0; j < numOfExpressions; j++)
			{
				object[] objArray = xpHandler.ExpressionTable.Rows[j].ItemArray;
				objArray[pos1] = "";
				objArray[pos2] = 0;
				xpHandler.ExpressionTable.Rows[j].ItemArray = objArray;
			}
			xpHandler.ExpressionTable.AcceptChanges();
			xpHandler.ExpressionTable.EndLoadData();
		}
		catch
		{
		}
	}

	/// <summary>
	/// Compares the string forms of this instance's columns 9+InstancePosition and
	/// 10+InstancePosition. Convert.ToString turns null and DBNull into "", so an empty string and
	/// a missing value count as equal.
	/// </summary>
	public bool IsValue2TheSame(int rowIndex)
	{
		object[] objArray = xpHandler.ExpressionTable.Rows[rowIndex].ItemArray;
		string value1 = Convert.ToString(objArray[9 + InstancePosition]);
		string value2 = Convert.ToString(objArray[10 + InstancePosition]);
		return (value1 == value2);
	}

	// Turn off or on all the checkmarks in the grid
	private void SetAllMarks(bool setValue, string groupName)
	{
		// An empty groupName matches every row. Otherwise only rows whose column 2 equals
		// groupName exactly get column 0 set. Rows are rewritten as whole ItemArrays.
		int tableCount = xpHandler.ExpressionTable.Rows.Count;

		for (int i = 0; i < tableCount; i++)
		{
			string str4 = xpHandler.ExpressionTable.Rows[i].ItemArray[2].ToString();
			if (groupName == "" || groupName == str4)
			{
				object[] itemsArr = xpHandler.ExpressionTable.Rows[i].ItemArray;
				itemsArr[0] = setValue;
				xpHandler.ExpressionTable.Rows[i].ItemArray = itemsArr;
			}
		}
		// RefreshEdit makes the grid show the new column 0 values in its current cell.
		dgvResults2.RefreshEdit();
	}

	// Toggle all the marks in the grid
	private void ToggleAllMarks()
	{

		// EndEdit commits a checkbox edit still pending in the grid, so the loop flips the
		// committed value. Unlike SetAllMarks, every row is toggled whatever its group.
		this.dgvResults2.EndEdit();
		int rowCount = this.xpHandler.ExpressionTable.Rows.Count;

		for (int i = 0; i < rowCount; i++)
		{

			DataRow row = this.xpHandler.ExpressionTable.Rows[i];
			object[] items = row.ItemArray;

			items[0] = !Convert.ToBoolean(items[0]);
			xpHandler.ExpressionTable.Rows[i].ItemArray = items;
		}
	}


	/// <summary>
	/// Acts only while the namespace grid has focus, has a selected cell and has more than one
	/// column. It then maps the node's Start..End range onto a selection in the XML box.
	/// </summary>
	public void DgcNamespace1_SelectionChanged(AllNodes selElementNode)
	{
		// Node is selected in xml box
		if (dgvNamespace1.Tag.ToString() == "x") return;
		if (dgvNamespace1.Focused)
		{
			if (dgvNamespace1.SelectedCells.Count > 0 && dgvNamespace1.Columns.Count > 1)
			{
				try
				{
					int num1 = selElementNode.Start;
					int length = selElementNode.End - num1;
					// A negative start or a reversed range gives nothing to select, so the method
					// returns without touching the highlighting.
					if (num1 < 0 || length < 0)
					{
						return;
					}
					// A zero-length node is widened to two characters starting one earlier. Start
					// 40 and End 40, for example, selects 39 to 41.
					if (length == 0)
					{
						length = 2;
						num1 -= 1;
					}

					// Scrolling, clearing the old highlight and painting the new one all happen
					// between freezeControl and unFreezeControl. If any step throws, the catch
					// only clears the yellow highlighting.
					freezeControl(this.richXmlEditorBox3);

					DoScrollNoFreeze(num1, num1 + length);
					this.ClearYellowHighlighting();
					this.richXmlEditorBox3.SelectionStart = num1;
					this.richXmlEditorBox3.SelectionLength = length;
					this.HighlightWithYellow();

					unFreezeControl(this.richXmlEditorBox3);
					this.richXmlEditorBox3.Refresh();
					this.xmlEditor.HandleSelectionChange(true);
				}
				catch
				{
					this.ClearYellowHighlighting();
				}
			}
		}
	}


	/// <summary>
	/// When the user changes a cell, the edited row's prefix (column 1) and namespace key (column
	/// 2) are written into newPrefix. The namespaces are then repopulated and the expression is
	/// evaluated again. All exceptions are swallowed.
	/// </summary>
	public void DgvNamespace1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
	{
		DataTable dt = this.dsNamepsace.Tables[0];

		try
		{
			int index = e.RowIndex;
			// The first edit by the user shows the form's reset button and sets
			// DoReloadNamespaces. Later edits find the button already visible and skip this step.
			if (this.dgvNamespace1.IsCurrentCellDirty || this.dgvNamespace1.Focused)
			{
				if (this.dgvNamespace1.Rows[index].Cells[2] == null || this.dgvNamespace1.Rows[index].Cells[1] == null)
				{
					return;
				}
				if (!this.xForm.IsNamespaceResetButtonVisible)
				{
					this.xForm.ShowNamespaceResetBtn();
					DoReloadNamespaces = true;
				}
			}
			// RowIndex is -1 for header events, so only real rows update the prefix map.
			if (index > -1) //allow >-1
			{
				dt.AcceptChanges();
				this.dgvNamespace1.EndEdit();
				string newPrefixValue = "";
				string NamepsaceKey = "";
				try
				{
					// A null cell Value throws on ToString, and the method then returns without
					// changing newPrefix.
					newPrefixValue = this.dgvNamespace1.Rows[index].Cells[1].Value.ToString();
					NamepsaceKey = this.dgvNamespace1.Rows[index].Cells[2].Value.ToString();
				}
				catch
				{
					return;
				}
				// An existing key simply gets its new prefix. A key not yet in the map is added,
				// except the "namespace-uri" row.
				if (this.newPrefix.ContainsKey(NamepsaceKey))
				{
					this.newPrefix[NamepsaceKey] = newPrefixValue;
				}
				else
				{
					if (NamepsaceKey == "namespace-uri") return; // Do not allow this to be added if not existant
					this.newPrefix.Add(NamepsaceKey, newPrefixValue);
				}
			}
			if (this.xpEditor != null)
			{
				try
				{
					this.xpEditor.PopulateNamespaces();
					this.DoExpression(false);
				}
				catch
				{
				}
			}
			string sxxsd = this.xForm.MainAppContext.XsdReferences;
		}
		catch
		{
		}
	}


	/// <summary>
	/// Does nothing unless GroupSelected. Every row whose column 0 mark is true gets groupName
	/// written into column 2.
	/// </summary>
	private void TransferItemsToGroup(string groupName, bool GroupSelected)
	{
		if (!GroupSelected)
		{
			return;
		}
		dgvResults2.EndEdit();

		ArrayList arrayList = new ArrayList();
		int tableCount = xpHandler.ExpressionTable.Rows.Count;
		for (int i = 0; i < tableCount; i++)
		{
			string str4 = this.xpHandler.ExpressionTable.Rows[i].ItemArray[2].ToString();
			object[] items = xpHandler.ExpressionTable.Rows[i].ItemArray;
			if (Convert.ToBoolean(items[0]))
			{
				// Assigning ItemArray throws when the new values break a constraint of the table.
				// The catch decides what happens to that row.
				try
				{
					items[2] = groupName;
					xpHandler.ExpressionTable.Rows[i].ItemArray = items;
					if (groupName == "Recycle Bin")
					{
					}
				}
				catch
				{
					// For the Recycle Bin, the row's column 1 name gets the suffix ".1", then ".2"
					// and so on until the assignment succeeds. For example, "total" becomes
					// "total.1", or "total.2" if "total.1" also fails.
					if (groupName == "Recycle Bin")
					{
						int add = 1;
						string general = items[1].ToString();
						while (true)
						{
							try
							{
								items[1] = general + "." + add.ToString();
								xpHandler.ExpressionTable.Rows[i].ItemArray = items;
								break;
							}
							catch
							{
								add++;
							}
						}
					}
					else
					{
						// For any other group, the row keeps its old values and its name is
						// collected for one warning message shown after the loop.
						arrayList.Add(items[1].ToString());
					}
				}
			}
		}
		if (arrayList.Count > 0)
		{
			StringBuilder stri = new StringBuilder();
			for (int k = 0; k < arrayList.Count; k++)
			{
				// The list is numbered from 0, for example "0. total".
				stri.AppendLine(Convert.ToString(k) + ". " + arrayList[k].ToString());
			}
			MessageBox.Show("Duplicate Naming Error for Files:\n\n" + stri.ToString(), "Transfer to Group", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}
	}

	/// <summary>
	/// Every row whose column 2 equals the form's currently selected group text is moved to
	/// groupName. A row whose assignment throws keeps its old group.
	/// </summary>
	private void RenameGroup(string groupName)
	{
		int count = xpHandler.ExpressionTable.Rows.Count;
		string oldGroupName = xForm.SelectedGroupText;
		if (xpHandler.VariableGroupsList.Contains(groupName))
		{
			if (MessageBox.Show("Group Already Exists, Enter New Name?", "Rename Group", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) ==
					System.Windows.Forms.DialogResult.Yes)
			{

			}
		}
		for (int i = 0; i < count; i++)
		{
			string str4 = xpHandler.ExpressionTable.Rows[i].ItemArray[2].ToString();
			if (str4 == oldGroupName)
			{
				object[] items = xpHandler.ExpressionTable.Rows[i].ItemArray;
				items[2] = groupName;
				try
				{
					xpHandler.ExpressionTable.Rows[i].ItemArray = items;
				}
				catch
				{
				}
			}
		}
		dgvResults2.EndEdit();
	}
	public static string collectionInputUrn
	{
		get
		{
			return "urn:files-talmetor-com:coherentweb:input";
		}
	}
	/// <summary>
	/// Returns column 3 of the first row, or "" when the array is empty.
	/// </summary>
	private string getExpression(DataRow[] drArray)
	{
		if (drArray.Length > 0)
		{
			return drArray[0].ItemArray[3].ToString();
		}
		return "";
	}
	/// <summary>
	/// Passes that single expression to xpEditor.GetNames, which fills the new list through its ref
	/// parameter.
	/// </summary>
	private ArrayList GetValuesForLibrary(DataRow[] dr)
	{
		string expression;
		ArrayList freshList = new ArrayList(40);
		expression = getExpression(dr);
		xpEditor.GetNames(expression, ref freshList, true, true, false, false);
		return freshList;
	}
	/// <summary>
	/// Adds the built-in "cw-output" entry in group "global" only when Rows.Find on its name and
	/// group finds no row. Repeated calls therefore add no duplicate. Any exception, including one
	/// from Find, is ignored.
	/// </summary>
	public void LoadDefaultXPathExpressions()
	{
		try
		{
			DataTable dt = xpHandler.ExpressionTable;
			dt.AcceptChanges();

			List<object[]> defaultExpressions = new List<object[]>();

			// Default XPath entries
			object[] boiler = new object[] { true, "cw-output", "global", "collection('" + collectionOutputUrn + "')", "", "", "XPath collection of all XSLT output files from current batch" };
			// The seven values fill the first seven columns in order. Rows.Add gives the remaining
			// columns, such as the per-instance value columns, their default values.
			defaultExpressions.Add(boiler);

			dt.BeginLoadData();

			foreach (object[] arr in defaultExpressions)
			{
				DataRow iRow = dt.Rows.Find(new object[] { arr[1], arr[2] });
				if (iRow == null)
				{
					// Store the result in the DataRow
					iRow = dt.Rows.Add(arr);
				}
			}

			dt.AcceptChanges();
			dt.EndLoadData();
		}
		catch (Exception)
		{
		}
	}
	public TreeViewController TreeInstance
	{
		get
		{
			return this.treeInstance;
		}
	}

	/// <summary>
	/// Pairs item i of cachedSourceNamespaceAl with row i of the namespace table. Where newPrefix
	/// holds a different prefix for that row's key, column 1 is set back to the cached value. The
	/// namespace table therefore needs at least as many rows as the cached list.
	/// </summary>
	public void ResetButton_Click(object sender, EventArgs e)
	{
		treeView1.BeginUpdate();

		// Reset is clicked for Namespace values
		for (int i = 0; i < this.cachedSourceNamespaceAl.Count; i++)
		{
			string str1 = this.cachedSourceNamespaceAl[i].ToString();
			object[] items = this.dsNamepsace.Tables[0].Rows[i].ItemArray;
			string str2 = items[2].ToString();
			if (this.newPrefix.Contains(str2))
			{
				if (this.newPrefix[str2].ToString() != str1)
				{
					this.dsNamepsace.Tables[0].Rows[i][1] = str1;
				}
			}
		}

		treeView1.EndUpdate();

		// After the prefixes are restored, the XPath context is recalculated from the root "/",
		// and any error there is ignored.
		try
		{
			// Re-calculate the xpath context
			this.newXpathContext("/", true);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Replaces a range of the XPath box with the chosen name and records the new caret position in
	/// boxPos. The range comes from xpEditor's InsertPos and InsertLen.
	/// </summary>
	private void AutoInsertPath(string nodeName)
	{
		//// item is selected in Intellisense, append this 
		//// to the xpath expression and update the expression
		//// remove arguments, insert expression then set caret
		//// to the point where it was before

		int tempInsertLen = xpEditor.InsertLen;
		int tempInsertPos = xpEditor.InsertPos;
		// A negative length from xpEditor means it has no range. The method then falls back to
		// boxInsertPos and boxInsertLen, which NewXpExpressionStep sets. If that length is also
		// negative, nothing is replaced and the box only gets focus.
		if (tempInsertLen < 0)
		{
			tempInsertLen = boxInsertLen;
			tempInsertPos = boxInsertPos;
		}
		if (tempInsertLen > -1)
		{

			// Select the marked text
			this.richXPathEditorBox1.Tag = "x";
			this.SelectAndColorText(tempInsertPos, tempInsertLen, true);
			this.richXPathEditorBox1.Tag = "";

			// Function names get their parentheses before being written over the selected range.
			nodeName = ExtendedFunctionName(nodeName);
			this.richXPathEditorBox1.SelectionLength = tempInsertLen;
			this.richXPathEditorBox1.SelectedText = nodeName; // destroy color

			boxPos = this.richXPathEditorBox1.SelectionStart;
		}
		this.richXPathEditorBox1.Select();
		return;
	}


	/// <summary>
	/// With the caret at the very end of the text, the choice is appended by AutoCompletePath.
	/// Otherwise the marked range is replaced in place.
	/// </summary>
	private void InsertFromIntellisense(string selValue)
	{
		if (richXPathEditorBox1.SelectionStart == richXPathEditorBox1.TextLength)
		{
			AutoCompletePath(selValue,false);
		}
			else
		{
			AutoInsertPath(selValue);
		}
		ClearListViewSelItem(this.listIntelliView1);

		// After "cast as " or "castable as ", the list is refilled with the xs types and the mode
		// switches to XsTypes, so the next pick is a type name. Any other choice starts the
		// expression timer instead.
		if (selValue == "cast as " || selValue == "castable as ")
		{
			FillGridNodeList(xsList); //no docname is ok
			this.cachedImode = XmlForm.IntelliMode.XsTypes;
			this.xForm.ActiveIntelliMode = cachedImode;
		}
		else
		{
			InitDoExpressionTimer(false);
		}

		indentTab = false; //important
	}

	/// <summary>
	/// Only the first selected item is handled. Its background is reset to the window colour and
	/// then it is deselected.
	/// </summary>
	private void ClearListViewSelItem(ListView lv)
	{
		if (lv.SelectedItems.Count > 0)
		{
			lv.SelectedItems[0].BackColor = SystemColors.Window;
			lv.SelectedItems[0].Selected = false;
		}
	}

	/// <summary>
	/// Works on the text after the last newline in the whole box, not on the caret's line. If that
	/// line starts with four spaces, they are removed and the caret moves back four.
	/// </summary>
	private void UnindentTab()
	{
		if (richXPathEditorBox1.TextLength > 3)
		{
			int cStart = richXPathEditorBox1.SelectionStart;
			int startPos;
			startPos = richXPathEditorBox1.Text.LastIndexOf('\n') + 1;
			if (startPos < 0)
			{
				startPos = 0;
			}
			// For example, text "a\n    b" with the caret at 7 gives startPos 2. The spaces are
			// removed, leaving "a\nb" with the caret at 3.
			string indentWhitespace = richXPathEditorBox1.Text.Substring(startPos, 4);
			if (indentWhitespace == "    ")
			{
				// Found the four spaces to minus
				richXPathEditorBox1.Tag = "x";
				richXPathEditorBox1.SelectionStart = startPos;
				richXPathEditorBox1.SelectionLength = 4;
				richXPathEditorBox1.SelectedText = "";
				richXPathEditorBox1.SelectionStart = (cStart - 4);
				richXPathEditorBox1.Select();
				richXPathEditorBox1.Tag = "";
			}
		}
		indentTab = false;
	}

	/// <summary>
	/// Returns the partial step typed just before ExpressionBoxPos, used to filter intellisense. It
	/// also sets boxInsertPos and boxInsertLen to the range a later pick will replace. The case is
	/// chosen by the colour of the character before the caret.
	/// </summary>
	private string NewXpExpressionStep(out bool isWithinQuotes)
	{
		string expressionstep = string.Empty;
		try
		{
			isWithinQuotes = false;
			int selectionStart = ExpressionBoxPos;
			// Empty text or a caret at 0 gives "".
			if (richXPathEditorBox1.Text.Length == 0 | selectionStart == 0)
			{
				return expressionstep;
			}

			string substring1 = richXPathEditorBox1.Text; // Text up to the caret
			if (selectionStart < richXPathEditorBox1.TextLength)
			{
				substring1 = substring1.Remove(selectionStart);
			}

			bool skipper = false;

			// Test for nested  - sxn
			// determine the characters entered before the caret
			// detect packet separaters
			if (selectionStart > 3)
			{
				string tapPhrase = substring1.Substring(selectionStart - 4, 4);
				if (tapPhrase.EndsWith(":"))
				{
					if (tapPhrase != "sxn:")
					{
						return expressionstep;
					}
					skipper = true;
				}
			}
			else if (substring1[selectionStart - 1] == ':')
			{
				return expressionstep;
			}

			char final = ' ';
			System.Drawing.Color stepColor;
			stepColor = GetColorOfLastChar(selectionStart, ref final);
			int stepArgb = stepColor.ToArgb();
			// Maroon, Fuchsia, Red and Blue text is treated as part of a step. Black text is only
			// used to look for a quoted area.
			if (stepArgb == Color.Maroon.ToArgb() || stepArgb == Color.Fuchsia.ToArgb() ||
				stepArgb == Color.Red.ToArgb() || stepArgb == Color.Blue.ToArgb())
			{
				// With the caret at 1, the whole text becomes the step, and the insert range
				// covers that single character.
				if (selectionStart == 1)
				{
					expressionstep = richXPathEditorBox1.Text;
					boxInsertLen = 1;
					boxInsertPos = 0;
				}
				else
				{
					int num = GetReplaceBlockPosition(substring1);
					expressionstep = richXPathEditorBox1.Text.Substring(num, selectionStart - num);
					// Text up to the last ":)", the end of an XPath comment "(: ... :)", is
					// dropped. For example, "(: note :)name" becomes "name".
					int index = expressionstep.LastIndexOf(":)");
					if (index > -1)
					{
						num = index + 2;
						expressionstep = expressionstep.Substring(num, expressionstep.Length - num);
					}
					// insert exp qname
					if (!expressionstep.StartsWith("sxn:"))
					{
						if (!skipper)
						{
							int index2 = expressionstep.IndexOf(':');
							if (index2 > 0)
							{
								expressionstep = expressionstep.Substring(index2 + 1);
							}
						}
					}
					boxInsertLen = expressionstep.Length;
					boxInsertPos = num;
				}
				// Fuchsia text reports the caret as inside quotes.
				if (stepArgb == System.Drawing.Color.Fuchsia.ToArgb())
				{
					isWithinQuotes = true;
				}
			}
			else if (stepArgb == System.Drawing.Color.Black.ToArgb())
			{
				string allText = richXPathEditorBox1.Text;
				if (richXPathEditorBox1.SelectionStart < richXPathEditorBox1.TextLength)
				{
					allText = allText.Remove(richXPathEditorBox1.SelectionStart);
				}
				MatchCollection mc = this.xpEditor.RegQuotedAreas.Matches(allText);
				if (mc.Count > 0)
				{
					Match m = mc[mc.Count - 1];
					expressionstep = m.Value;
					if (final != '"' && final != '\'')
					{
						isWithinQuotes = true;
						inhibitAutoSelect = true;
					}
					return expressionstep;
				}
			}
			// All whitespace is removed, so "child ::a" becomes "child::a".
			Regex r = new Regex(@"\s+");
			expressionstep = r.Replace(expressionstep, "");
		}
		catch (Exception)
		{
			isWithinQuotes = false;
		}
		// A bare "/" has no name to complete, so it becomes "".
		if (expressionstep == "/")
		{
			expressionstep = "";
		}
		return expressionstep;
	}

	/// <summary>
	/// Selects the one character before selStartPos to read its SelectionColor. It then collapses
	/// the selection back to selStartPos. lastChar is written only when the box holds more than one
	/// character.
	/// </summary>
	private System.Drawing.Color GetColorOfLastChar(int selStartPos, ref char lastChar)
	{

		this.richXPathEditorBox1.Tag = "x";
		this.richXPathEditorBox1.Select(selStartPos - 1, 1);
		if (this.richXPathEditorBox1.TextLength > 1 && selStartPos > 0)
		{
			lastChar = this.richXPathEditorBox1.Text[selStartPos - 1];
		}

		Color col = this.richXPathEditorBox1.SelectionColor;
		this.richXPathEditorBox1.Select(selStartPos, 0);
		this.richXPathEditorBox1.Tag = "";
		return col;
	}


	// undo - stored on char changed of text changed
	public void ExpressionEditorRedo()
	{
		// Popping an empty stack throws, and the catch then leaves the text unchanged.
		try
		{
			string reverter = redoStack.Pop();
			// If the popped text equals the current text, the next entry is taken, so the redo
			// makes a visible change.
			if (reverter == richXPathEditorBox1.Text)
			{
				reverter = redoStack.Pop();
			}
			if (redoStack.Count == 0)
			{
			}
			// The current text goes onto cutStack so Undo can return to it. forUndo is set before
			// Text is assigned, and that assignment raises the box's change events.
			cutStack.Push(richXPathEditorBox1.Text);
			forUndo = true;
			richXPathEditorBox1.Text = reverter;
			richXPathEditorBox1.SelectionStart = richXPathEditorBox1.TextLength;
		}
		catch
		{
		}
	}

	/// <summary>
	/// Mirror of ExpressionEditorRedo. It pops from cutStack, skips an entry equal to the current
	/// text and pushes the current text onto redoStack.
	/// </summary>
	public void ExpressionEditorUndo()
	{
		try
		{
			string reverter = cutStack.Pop();
			if (reverter == richXPathEditorBox1.Text)
			{
				reverter = cutStack.Pop();
			}
			redoStack.Push(richXPathEditorBox1.Text);
			forUndo = true;
			richXPathEditorBox1.Text = reverter;
			// When the stack has just been emptied, the restored text is pushed back, so the
			// oldest state stays available to later undos.
			if (cutStack.Count == 0)
			{
				cutStack.Push(reverter);
			}
			richXPathEditorBox1.SelectionStart = richXPathEditorBox1.TextLength;
		}
		catch
		{
			richXPathEditorBox1.Tag = "";
		}
	}
	// end undo

	private string ExtendedFunctionName(string strValue)
	{
		if (strValue.IndexOf('(') < 0)
		{
			if (isIntelliFunction)
			{
				if (noArguments.Contains(strValue))
				{
					strValue += "()";
				}
				else
				{
					strValue += "(";
				}
			}
		}
		return strValue;
	}


	public void dgvResults2_SelectionChanged(bool mouseDown, bool dgvIsXPath)
	{
		dgvResults2_SelectionChanged(mouseDown, dgvIsXPath, -1);
	}
	/// <summary>
	/// Routes to dgvResults2 or dgvRegex7. The two-argument overload passes -1, which means no
	/// explicit row.
	/// </summary>
	public void dgvResults2_SelectionChanged(bool mouseDown, bool dgvIsXPath, int rowIndex)
	{
		// Function expression result selected in grid

		DataGridView dgvActive = null;
		if (dgvIsXPath)
		{
			dgvActive = this.dgvResults2;
		}
		else
		{
			dgvActive = this.dgvRegex7;
		}
		dgvResults2_SelectionChanged(mouseDown, dgvActive, rowIndex);
	}



	public ResultType ResultTypeFromGrid
	{
		get { return resultTypeFromGrid; }
		set { resultTypeFromGrid = value; }
	}



	/// <summary>
	/// Rebuilds dt from the first result table, one numbered row per result holding its value text,
	/// position, length and replace text. When replaceText equals XmlForm.findXPathResultsText,
	/// results are read in pairs instead.
	/// </summary>
	public void updateFindTableWithXPath(DataTable dt, string replaceText)
	{
		DataTable dtbl = this.xpHandler.DsResult.Tables[0];
		dt.Clear();
		dt.BeginLoadData();

		int add = 0;
		char[] crsq = { '"', '\'' };
		int rowPos2 = -1;

		bool okerCases = false;
		if (replaceText == XmlTester.XmlForm.findXPathResultsText)
		{
			okerCases = true;
		}

		string unAttachedValue = "";
		int ptr = -1;
		int ptrl = -1;

		foreach (DataRow dr in dtbl.Rows)
		{
			rowPos2++;
			string rdata = (string)dr.ItemArray[2];
			ResultType xrType = GetXpResultTypeFromString(rdata);
			// A schema error row ends the scan. Rows already added stay in dt.
			if (xrType == ResultType.ResultTypeSchemaError)
			{
				break;
			}

			// rowPos2 counts every row, including skipped ones, so pairs are formed by position in
			// the result table. Null results are skipped, except at odd positions in paired mode.
			if (xrType == ResultType.ResultTypeNull && !(okerCases && rowPos2 % 2 == 1))
			{
				continue;
			}
			try
			{
				string name1 = "";
				int mNodePos = (int)dr.ItemArray[4];
				int nodePos = xmlEditor.GetNodeIndexFromMainNodeIndex(mNodePos);

				if (xrType == ResultType.ResultTypeAttribute)
				{
					name1 = (string)dr.ItemArray[0];
				}
				string text = (string)dr.ItemArray[1];
				int pos1;
				int len1; // Inner text of selected element or attr

				GetNodeParams(mNodePos, xrType, name1, out pos1, out len1, this.richXmlEditorBox3.Text, text);

				// Attributes are narrowed to the text inside their quotes. If pos1 10 and len1 7
				// cover id="42", the first quote is at 13, so dq is 14 and dif is 4. That gives
				// pos1 14 and len1 2, which is "42".
				if (xrType == ResultType.ResultTypeAttribute)
				{
					int dq = this.richXmlEditorBox3.Text.IndexOfAny(crsq, pos1) + 1;
					if (dq > 0)
					{
						int dif = (dq - pos1);
						pos1 += (dif);
						len1 -= (dif + 1);
					}
				}
				if (!okerCases)
				{
					add++;
					string elOrAttrValue = this.richXmlEditorBox3.Text.Substring(pos1, len1);
					dt.Rows.Add(new object[] { add, elOrAttrValue, pos1, len1, replaceText });
				}
				else if (rowPos2 % 2 == 1)
				{
					add++;
					if (xrType == ResultType.ResultTypeNull)
					{
						replaceText = text;
					}
					else
					{
						replaceText = this.richXmlEditorBox3.Text.Substring(pos1, len1);

					}
					dt.Rows.Add(new object[] { add, unAttachedValue, ptr, ptrl, replaceText });
				}
				else
				{
					unAttachedValue = this.richXmlEditorBox3.Text.Substring(pos1, len1);
					ptr = pos1;
					ptrl = len1;
				}
			}
			catch
			{
			}
		}
		dt.EndLoadData();
	}

	/// <summary>
	/// Returns at once when the Tag is "x" or the grid is empty. A failure in the main path falls
	/// back to selectTreeNodeFromSelectedViewCell.
	/// </summary>
	public void dgvResults2_SelectionChanged(bool mouseDown, DataGridView dgvActive, int rowIndex)
	{
		// Row is selected in grid

		if (dgvActive.Tag.ToString() == "x" || dgvActive.Rows.Count == 0) return;

		try
		{
			// When the first row's column 2 reads "Incomplete", selecting a later column moves the
			// current cell back to column 0. It then clears the selection and returns focus to the
			// XPath box.
			if (dgvActive.Rows[0].Cells[2].Value.ToString() == "Incomplete" && dgvActive.SelectedCells[0].ColumnIndex > 0)
			{
				dgvActive.Tag = "x";
				dgvActive.CurrentCell = dgvActive.CurrentRow.Cells[0];
				dgvActive.ClearSelection();
				dgvActive.Tag = "";
				this.richXPathEditorBox1.Focus();
			}
			else if (dgvActive.Focused || rowIndex > -1 || dgvActive.DataSource == this.xpHandler.RegexResultTable)
			{
				richXmlEditorBox3.SelectionLength = 0;

				string resultNode = "";
				if (rowIndex < 1 && dgvActive.DataSource == this.xpHandler.ResultTable)
				{
					// Column 6 names the document a result came from. "none" together with a zip
					// entries document means that document is written to a temporary file. This
					// happens only while tempResultFilePath is empty, and later selections reuse
					// the same path.
					string cellValueString = Convert.ToString(GetSelectedCellRow(dgvActive, 6));
					if (cellValueString == "none")
					{
						if (zipEntriesCurrentDocument != null)
						{
							if (tempResultFilePath == "")
							{
								tempResultFilePath = Path.GetTempFileName();
								using (System.IO.FileStream fs = System.IO.File.Create(tempResultFilePath))
								{
									XmlWriterSettings sett = new XmlWriterSettings();
									sett.OmitXmlDeclaration = false;
									XmlWriter xmwr = XmlWriter.Create(fs, sett);
									zipEntriesCurrentDocument.WriteContentTo(xmwr);
									xmwr.Flush();
									xmwr.Close();
								}
							}
							cellValueString = tempResultFilePath;
						}
					}
					string toLeft = cellValueString.ToLower();
					string toRight = this.SourceXmlFilePath.ToLower();
					// A result from another file is compared case-insensitively with the source
					// path and only handled outside version1. That row is coloured LightBlue and
					// the old highlight is cleared, but no text is selected.
					if (toLeft != toRight && cellValueString != "" && this.XPathSetting != XPathType.version1)
					{
						resultNode = cellValueString;
						dgvActive.Rows[dgvActive.SelectedCells[0].RowIndex].DefaultCellStyle.BackColor = System.Drawing.Color.LightBlue;
					}
				}
				if (resultNode == "")
				{
					ResultType rType;
					bool valFromEl = selectTreeNodeFromSelectedViewCell(dgvActive, rowIndex, out rType);
					this.resultTypeFromGrid = rType;

					// Speciality
					if (rType == ResultType.ResultTypeProcessingInstruction || rType == ResultType.ResultTypeComment)
					{
						RichXmlEditorBox3.SelectionStart = RichXmlEditorBox3.SelectionStart + 1;
					}
				}
				else
				{
					freezeControl(xmlEditor.RichXmlBox);
					
					ClearYellowHighlighting();
					
					unFreezeControl(xmlEditor.RichXmlBox);
					xmlEditor.RichXmlBox.Refresh();
				}
			}
		}
		catch
		{
			ResultType rType1;

			selectTreeNodeFromSelectedViewCell(dgvActive, rowIndex, out rType1);
		}


		// A grid without focus, other than the regex grid, has its selection cleared under Tag
		// "x", so this clearing is not handled again.
		if (dgvActive.Rows.Count > 0 && !dgvActive.Focused && dgvActive.DataSource != this.xpHandler.RegexResultTable)
		{
			dgvActive.Tag = "x";
			dgvActive.ClearSelection();
			dgvActive.Tag = "";
		}

	}




	/// <summary>
	/// Reads the row's type and node index (column 4) from this instance's grid. For attributes it
	/// also reads the name from column 0. The location is then computed, scrolled to, selected and
	/// highlighted in the other instance's XML box.
	/// </summary>
	public void GetDetailsForExternalDocResult(SlimFlex externalSlim, int rowIndex)
	{
		// select the correct line based on the table value for the file used in another SlimFlex instance
		RichTextBox extRich = externalSlim.richXmlEditorBox3;

		DataGridView dgv = this.dgvResults2;
		ResultType rType = GetSelectedRowType(dgv);
		int mainNodePos = Convert.ToInt32(GetSpecificCellRow(dgv, 4, rowIndex));
		string attrName = "";
		if (rType == ResultType.ResultTypeAttribute)
		{
			attrName = GetSelectedCellRow(dgv, 0).ToString();
		}
		externalSlim.ClearYellowHighlighting();

		int pos1;
		int len1;
		externalSlim.GetNodeParams(mainNodePos, rType, attrName, out pos1, out len1, extRich.Text);

		DoScroll(pos1, pos1 + len1, extRich, true);

		extRich.Select(pos1, len1);
		externalSlim.HighlightWithYellow();
	}

	public void HighlightWithYellow()
	{
		HighlightWithYellow(this.richXmlEditorBox3);
	}
	/// <summary>
	/// A non-empty selection is cached in cacheStart and cacheLength. The selection then gets a
	/// pale yellow background and is collapsed. The saved Modified flag is restored, so
	/// highlighting alone does not mark the text as edited.
	/// </summary>
	private void HighlightWithYellow(RichTextBox rtb)
	{
		this.xmlEditor.RealSelectionChangeOnly = true;
		bool changed = rtb.Modified;
		if (rtb.SelectionLength != 0)
		{
			this.cacheStart = rtb.SelectionStart;
			this.cacheLength = rtb.SelectionLength;
		}
		rtb.SelectionBackColor = System.Drawing.Color.FromArgb(255, 241, 142);
		rtb.SelectionLength = 0;
		rtb.Modified = changed;
	}





	public XPathType XPathSetting
	{
		get { return xpathTypeSetting; }
	}


	/// <summary>
	/// Built only once, then sorted with the default comparer.
	/// </summary>
	private void populateXsdTypearray()
	{
		if (xsList != null) return;
		object[] fnarr = new object[]
		{
			"xs:string", "xs:boolean", "xs:decimal", "xs:integer", "xs:float", "xs:double",
			"xs:duration", "xs:dateTime", "xs:time", "xs:date", "xs:gYearMonth", "xs:gYear",
			"xs:gMonthDay", "xs:gDay", "xs:gMonth", "xs:hexBinary", "xs:base64Binary", "xs:anyURI",
			"xs:QName", "xs:normalizedString", "xs:token", "xs:language", "xs:NMTOKEN", "xs:Name",
			"xs:NCName", "xs:ID", "xs:IDREF", "xs:ENTITY"
		};
		xsList = new ArrayList(fnarr);
		xsList.Sort();
	}

	/// <summary>
	/// Not built for version1. There is no guard, so each call creates a new sxnList and appends
	/// its entries to fnList, unsorted.
	/// </summary>
	private void populateSaxonFunctionArray()
	{
		if (XPathSetting == XPathType.version1) return;

		object[] objFunction = new object[]
		{
			"qtc:serialize",
			"sxn:analyze-string", "sxn:base64Binary-to-octets", "sxn:base64Binary-to-string", "sxn:call",
			"sxn:compile-query", "sxn:compile-stylesheet", "sxn:decimal-divide", "sxn:deep-equal",
			"sxn:discard-document", "sxn:eval", "sxn:evaluate", "sxn:evaluate-node", "sxn:expression",
			"sxn:file-last-modified", "sxn:find", "sxn:for-each-group", "sxn:format-dateTime",
			"sxn:format-number", "sxn:function", "sxn:generate-id", "sxn:get-pseudo-attribute",
			"sxn:has-same-nodes", "sxn:hexBinary-to-octets", "sxn:hexBinary-to-string", "sxn:highest",
			"sxn:index", "sxn:is-whole-number", "sxn:item-at", "sxn:last-modified", "sxn:leading",
			"sxn:line-number", "sxn:lowest", "sxn:namespace-node", "sxn:octets-to-base64Binary",
			"sxn:octets-to-hexBinary", "sxn:parse", "sxn:path", "sxn:query", "sxn:result-document",
			"sxn:serialize", "sxn:sort", "sxn:string-to-base64Binary", "sxn:string-to-hexBinary",
			"sxn:string-to-utf8", "sxn:system-id", "sxn:transform", "sxn:try", "sxn:type-annotation",
			"zip:entries", "zip:zip-file", "zip:update-entries", "zip:xml-entry", "zip:text-entry",
			"zip:html-entry", "zip:binary-entry"
		};
		sxnList = new ArrayList(objFunction);
		fnList.AddRange(sxnList);
	}

	/// <summary>
	/// Built once. The entry at index 6 of objFunction2, counted before sorting, is removed and
	/// "schema-attribute(" is added. objFunction2 therefore needs at least seven entries.
	/// </summary>
	private void populateOp2array()
	{
		if (op2List != null) return;
		op2List = new ArrayList();
		op2List.AddRange(this.objFunction2);
		op2List.RemoveAt(6);
		op2List.Add("schema-attribute(");
		op2List.Sort();
	}

	private void populateOp1array()
	{
		if (op1List != null) return;
		op1List = new ArrayList(ops1);
		op1List.Sort();
	}

	/// <summary>
	/// Merges the forward and reverse axes into one sorted list, built only once.
	/// </summary>
	private void populateAxesarray()
	{
		if (axesList != null) return;
		axesList = new ArrayList();
		axesList.AddRange(obj2FwdAxes);
		axesList.AddRange(obj2RevAxes);
		axesList.Sort();
	}
}
}
