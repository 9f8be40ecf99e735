using System;
using System.Xml;
using System.Collections.Generic;
using System.Text;

namespace XmlTester 
{
	internal class NodeReaderLight {
		
		private const string xsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";
		private const string xsdNamespace = "http://www.w3.org/2001/XMLSchema";
		
		private List<string> prefixAndNamespace = new List<string>();
		private string rootElementNamespace = "";
		private int fileListId;
		private StringBuilder sb;
		
		private bool xsdNamespaceFound;
		
		private bool errorFound;
		private string errMessage;
		
		public string ErrMessage {
			get { return errMessage; }
		}
		
		public bool ErrorFound {
			get {return errorFound;}
		}
		
		public string SchemaData {
			get {return sb.ToString() + "|" + rootElementNamespace;}
		}
		
		public NodeReaderLight(int id, XmlReader xReader) {
			
			fileListId = id;
			errorFound = false;
			errMessage = "";
			bool isRootElement = true;
			sb = new StringBuilder();
			try {
				while (xReader.Read())
				{
					string URI = "";
					
					if (xReader.NodeType == XmlNodeType.Element) {
						
						// Matched by local name plus the XML Schema namespace, so any prefix
						// works.
						if (xReader.LocalName == "schema" ) {
							if (xReader.NamespaceURI == xsdNamespace) {
								
								if (xReader.MoveToAttribute("targetNamespace")) {
									URI = xReader.Value;
									// Returns to the element so the attribute loop below starts
									// from its first attribute.
									xReader.MoveToElement();
								}
								AddToSchemaDataTable("schema:self", URI);
							}
						} else if (xReader.LocalName == "include" ) {
							if (xReader.NamespaceURI == xsdNamespace) {
								string includesLocation = "";
								
								if (xReader.MoveToAttribute("schemaLocation")) {
									includesLocation = xReader.Value;
								}
								
								AddToSchemaDataTable("xsdinclude?" + includesLocation, URI);
							}
						}
						
						string defaultNS = "";
						
						// ルート要素の名前空間取得
						if (isRootElement) {
							// Only the first element met sets the root namespace; the flag clears
							// after that element's attributes are handled.
							rootElementNamespace = xReader.NamespaceURI;
						}
						
						// 属性の数だけループ
						while (xReader.MoveToNextAttribute ()) {
							HandleAttribute(xReader);
						}
						isRootElement = false;
					}
				}

			}
			catch (Exception e) {
				// Entries added before the failure stay in the builder.
				errorFound = true;
				errMessage = e.Message;
			}
		}

		private void AddToSchemaDataTable(string filePath, string uri) {
			sb.Append(filePath + '\u0007' + uri + "!");
		}
		
		/// <summary>
		/// XMLスキーマのひな形情報取得
		/// </summary>
		/// <param name="xReader"></param>
		private void HandleAttribute(XmlReader xReader) {
			string localName = xReader.Name;
			string nodeValue = xReader.Value;
			int nsIdx = 0;
			bool isXMLNS = false;

			if (localName.StartsWith("xmlns:") || localName == "xmlns") {
				string currentNS = "";
				isXMLNS = true;
				// xmlns="default"のとき
				if (localName == "xmlns") {
					nsIdx ++;
				} 
				// xmlns:***に対するスキーマ参照のとき
				else {
					currentNS = localName.Substring(6, localName.Length - 6);
				}
			} 
			else if (xReader.LocalName.ToLower() == "nonamespaceschemalocation" &&
			         xReader.NamespaceURI == xsiNamespace) {
				// Each whitespace-separated token becomes its own entry with an empty namespace.
				char[] chars = { '\n', '\t', '\r', ' ' };
				string[] arr = nodeValue.Trim().Split(chars, StringSplitOptions.RemoveEmptyEntries);
				
				foreach (string s in arr) {
					string t = s.Trim();
					AddToSchemaDataTable(t, "");
				}
			}
			else if (xReader.LocalName.ToLower() == "schemalocation" &&
			         xReader.NamespaceURI == xsiNamespace) {
				char[] chars = { '\n', '\t', '\r', ' ' };
				string[] arr = nodeValue.Trim().Split(chars, StringSplitOptions.RemoveEmptyEntries);
				int pairCounter = 1;
				string targetNS = "";
				
				foreach (string s in arr) {
					string t = s.Trim();
					
					// Tokens alternate namespace and location: odd positions set the namespace and
					// even positions emit an entry, so a trailing unpaired namespace is dropped.
					if (pairCounter % 2 == 1) {
						targetNS = t;
					} else {
						AddToSchemaDataTable(t, targetNS);
					}
					pairCounter++;
				}
			}
		}
	}
}
