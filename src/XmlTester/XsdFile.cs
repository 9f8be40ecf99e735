using System.Windows.Forms;
using System.Security.Cryptography;

namespace XmlTester
{
	/// <summary>
	/// This class is a little container for passing around references to schemas
	/// It contains the path to the schema and the associated namespace.
	/// </summary>
	public class XsdFile
	{
		// define instance variables
		private string filePath = null;
		private string namespaceUri = null;

		/// <summary>
		/// XsdFile constructor
		/// </summary>
		public XsdFile(string newPath, string newNamespace)
		{
			// Both arguments are stored as given, without checks; either may be null or empty, so
			// code reading FilePath or NamespaceUri must allow for that.
			filePath = newPath;
			namespaceUri = newNamespace;
		}	//  XsdFile
		
		/// <summary>
		/// Get or set the path to the schema
		/// </summary>
		public string FilePath
		{
			get { return filePath;  }
			// Setting the path does not check that the file exists.
			set { filePath = value; }
		}	// FilePath property
		
		/// <summary>
		/// Get or set the namespace associated with the schema
		/// </summary>
		public string NamespaceUri
		{
			get { return namespaceUri;  }
			set { namespaceUri = value; }
		}	// NamespaceUri property

	}	// XsdFile class
}	// namespace XmlTester
