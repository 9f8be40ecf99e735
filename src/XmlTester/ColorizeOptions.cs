/*
 * Holds formatting switches for colorizing XML text. The three range-gated properties return their
 * stored values only while the current text position lies inside the selection; otherwise they
 * return false or -1. A caller enables RepeatColorize, sets SelectionStart and SelectionEnd, and
 * calls SetWithinRange for each position before reading those properties. The editor constructor
 * copies layout settings from the editor and can also copy its current option object.
 */
namespace XmlTester
{
	/// <summary>
	/// フォーマットオプション保管クラス
	/// </summary>
	public class ColorizeOptions 
	{
		public bool RepeatColorize = false;
		public bool RespectSpace;
		private bool normalizeTextNodes = false;
		public bool LineNumbers = false;
		public int IndentationMultiple = 300;
		public int LeftMargin = 0;
		private bool normalizeAttValues = false;
		private int linePaddingLevel = -1;
		public int SelectionStart = -1;
		public int SelectionEnd = -1;
		public bool PreserveXmlWhitespace;
		public bool ReformatSpaceTrim = false;
		public bool PrintPreviewFormat = false;

		/// <summary>
		/// Starts true, so with no selection set the gated properties return their stored values.
		/// </summary>
		private bool isWithinRange = true;
		
		public bool NormalizeTextNodes {
			get 
			{
				if (isWithinRange) {
					return normalizeTextNodes;
				}
				else {
					return false;
				}
			}
			set { normalizeTextNodes = value; }
		}
		
		/// <summary>
		/// 角カッコ<>でくくられた文字列の情報
		/// </summary>
		public bool NormalizeAttValues {
			get
			{
				if (isWithinRange == true) {
					return normalizeAttValues;
				} else {
					return false;
				}
			}
			set
			{ normalizeAttValues = value; }
		}
		
		/// <summary>
		/// 整形するときの行内のインデント数
		/// </summary>
		public int LinePaddingLevel {
			get 
			{
				if (isWithinRange == true) 
				{
					return linePaddingLevel;
				} else {
					return -1;
				}
			}
			set {linePaddingLevel = value;}
		}
		
		/// <summary>
		/// 整形することができる範囲を制御する
		/// </summary>
		/// <param name="textPosition"></param>
		public void SetWithinRange(int textPosition) {
			// The flag changes only when repeating with a selection, and otherwise keeps its
			// previous value. Bounds are inclusive: with SelectionStart 10 and SelectionEnd 20,
			// position 20 is in range and 21 is not.
			if (RepeatColorize) {
				if (SelectionStart > -1) {
					isWithinRange = ((textPosition >= SelectionStart) && (textPosition <= SelectionEnd));
				}
			}
		}
		
		/// <summary>
		/// 整形時の情報をアップデートする
		/// </summary>
		/// <param name="inEditor"></param>
		private void UpdateOptions(XmlEditor inEditor) {
			// Values are read through the source's properties, so if that object is out of range
			// its gated values arrive as false and -1.
			ColorizeOptions thisClpptions = inEditor.EditorFormattingOptions;
			normalizeAttValues = thisClpptions.NormalizeAttValues;
			normalizeTextNodes = thisClpptions.NormalizeTextNodes;
			linePaddingLevel = thisClpptions.LinePaddingLevel;
			SelectionStart = thisClpptions.SelectionStart;
			SelectionEnd = thisClpptions.SelectionEnd;
			RepeatColorize = true;
			ReformatSpaceTrim = !thisClpptions.PreserveXmlWhitespace;
			
			// PreserveXmlWhitespace is cleared only when the source does not preserve whitespace
			// and has no selection; otherwise the value set in the constructor stays.
			if (!thisClpptions.PreserveXmlWhitespace && SelectionStart < 0) {
				PreserveXmlWhitespace = false;
			}
		}
				
		public ColorizeOptions() {
		}
		public ColorizeOptions(XmlEditor inEditor, bool withUpdate) {
			RespectSpace = inEditor.XForm.RespectXmlSpacePreserveOption;
			LeftMargin = inEditor.LeftMargin;
			IndentationMultiple = inEditor.IndentationMultiple;
			PreserveXmlWhitespace = inEditor.XmlPreserveWhitespace;

			if (withUpdate && inEditor.EditorFormattingOptions != null) {
				UpdateOptions(inEditor);
			}
		}
	}
}
