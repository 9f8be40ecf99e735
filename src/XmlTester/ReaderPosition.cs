/*
 * Holds a reader location as a line number, a position in the line, an entity name and a stream
 * offset, each a plain get/set property with no checks.
 */
namespace XmlTester 
{
	/// <summary>
	/// 位置
	/// </summary>
	public class ReaderPosition
	{
		private int lineNumber;
		private int linePosition;
		private string entityName;
		/// <summary>
		/// A long, unlike the int line fields, so stream offsets beyond int range fit.
		/// </summary>
		private long streamPosition;

		public int LineNumber {
			get {return lineNumber;}
			set {lineNumber = value;}
		}
		public int LinePosition {
			get {return linePosition;}
			set {linePosition = value;}
		}
		public string EntityName {
			get {return entityName;}
			set {entityName = value;}
		}
		public long StreamPosition {
			get {return streamPosition;}
			set {streamPosition = value;}
		}
	}
}
