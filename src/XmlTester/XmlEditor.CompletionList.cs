/*
 * Drives the schema-based completion list of the XML editor. A timer tick (populateAttsTimer_Tick)
 * fires once typing settles: it fills the attribute grid, writes the XPath location box, asks
 * UpdateExpectedElements for the schema objects allowed at the caret and, when that list has
 * changed, rebuilds XsdListView, a parallel cloneLviArray and the lowercase autoNames list. It
 * then caches the sorted list, its type, the parent prefix and namespace, and the first required
 * index. The rows of XsdListView, the entries of autoNames and cachedExpectedList share one index,
 * so SelectFromAutoCompleteList can match the typed fragment in autoNames or in the rows and
 * select the same index in both lists and in the detail lookup. Debounce timers for keystrokes and
 * replace, and a clipboard hash that tells a local paste from a foreign one, sit alongside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using FlexPath;
using System.Xml;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Drawing;
using Microsoft.Win32;
using System.Management;
using System.IO;

namespace XmlTester {
	public partial class XmlEditor {

		/// <summary>
		/// Picks the prefix to show for a name's namespace, checking in order: no namespace gives
		/// "", the parent's namespace gives the parent's prefix (which may be ""), the xml
		/// namespace constant gives "xml", a namespace declared in the document gives its declared
		/// prefix, and the XML Schema namespace gives "xs". Any other namespace gives "". Because
		/// of this order, a namespace equal to parentUri uses the parent's prefix even if the
		/// document declares another prefix for it.
		/// </summary>
		private string GetPrefixFromQName(XmlQualifiedName qName, string parentPrefix, string parentUri) {
			string qNameUri = qName.Namespace;
			string calcPrefix = "";
			if (qNameUri == String.Empty) {
				// no prefix
			} else if (qNameUri == parentUri) {
				if (parentPrefix != String.Empty) {
					calcPrefix = parentPrefix;
				}
			} else if (qNameUri == xmlNamespaceConst) {
				calcPrefix = "xml";
			} else if (xmlNamespaces.NamespaceUris.ContainsKey(qNameUri)) {
				calcPrefix = xmlNamespaces.NamespaceUris[qNameUri].Prefix;
			} else if (qNameUri == "http://www.w3.org/2001/XMLSchema") {
				calcPrefix = "xs";
			}
			return calcPrefix;
		}

		/// <summary>
		/// Hands back the XPath location that the colorer builds for the node at nodeIndex.
		/// </summary>
		public string XPathLocationFromNodeIndex(int nodeIndex) {
			return xmlColorer.GetXPathLocationFromIndex(nodeIndex);
		}

		/// <summary>
		/// Stopped at once so that each start of the timer gives a single pass, and skipped
		/// entirely while keystrokes are still waiting to be handled.
		/// </summary>
		public void populateAttsTimer_Tick(object sender, EventArgs e) {
			if ( populateAttsTimer != null) {
				populateAttsTimer.Stop();
			}
			if (unhandledKeyChangesRemain()) {
				return;
			}
			// Records the keystroke count that this pass has caught up with.
			attsTextChangeCounter = textChangeKeyCount;

			// While suspended, ticks only count up: the eleventh suspended tick clears the flag
			// and resets the counter, so normal work resumes on the tick after that.
			if (suspendPopUdatetimer) {
				suspendPopTimerCount++;
				if (suspendPopTimerCount > 10) {
					suspendPopUdatetimer = false;
					suspendPopTimerCount = 0;
				}
			} else if (selectedHoldingElement == null) {
				xForm.XPathLocationBox.Text = "";
			} else {
				try {
					// Returning here also skips the status line and error message update at the
					// end of the method.
					if (richTextBox1.TextLength == 0) {
						return;
					}

					// Grid selection events are ignored while the grid is refilled; on a cancelled
					// scan the flag stays set, because the method returns before it is cleared.
					xForm.IgnoreAttributeGridSelChange = true;

					bool cancelled = false;
					// The caret offset is passed relative to the holding element's start.
					selectedAttribute = sFlex.PopulateColorAttrGrid(currentSelectionStart - selectedHoldingElement.Start, selectedHoldingElement, xmlColorer.ListAllNodes, out cancelled);

					//	If unclosed quotes stopped populateAttributes scan, errors are invoked,
					//	and further intellisense calculations should cease:
					if (cancelled) {
						return;
					}

					xForm.IgnoreAttributeGridSelChange = false;
					string pathString = xmlColorer.GetXPathLocationFromIndex(selectedHoldingElement.SelfIndex);
					currentXPathLocation = pathString;
					string predicate = "";
					if (sFlex.TreeInstance != null) {
						sFlex.TreeInstance.ElementPath = pathString;
						predicate = sFlex.TreeInstance.PredicateText;
					}
					// The predicate from the tree instance is appended to the plain path before it
					// is shown; without a tree instance the path goes out bare.
					pathString += predicate;
					xForm.XPathLocationBox.Text = pathString;
					Debug.Print("XPathLocationBox: " + pathString);
					sFlex.ColorXPathLocationBox();

					debugBuilderAppendLine("Before updateExpectedElements: " + tcSw.ElapsedMilliseconds);

					expectedListType expType, expTypeToUse;
					string parentNsUri;
					string parentNsPrefix;
					bool isNewExpectedList;
					// Also reports whether the list is new, the type to act on, and the parent
					// element's namespace and prefix, which are cached below for prefix display.
					List<XmlSchemaObject> expectedList = UpdateExpectedElements(out expType, out expTypeToUse, out parentNsUri, out parentNsPrefix, out isNewExpectedList);

					debugBuilderAppendLine("After UpdateExpectedElements: " + tcSw.ElapsedMilliseconds);

					try {
						// A list counts as unchanged if it is the same object with the same type,
						// or if it is null; otherwise, when the count and type match the cache,
						// each entry is compared by reference and any difference marks it new
						// again.
						if (isNewExpectedList) {
							xForm.XsdListView.Visible = true;

							// now check to see if lists are identical:
							if (expectedList == cachedExpectedList && expType == cachedExpectedType || expectedList == null) {
								// no change in expected list
								isNewExpectedList = false;
							} else if (cachedExpectedList != null) {
								if (expectedList.Count == cachedExpectedList.Count && expType == cachedExpectedType) {
									isNewExpectedList = false;
									for (int i = 0; i < expectedList.Count; i++) {
										if (expectedList[i] != cachedExpectedList[i]) {
											isNewExpectedList = true;
											break;
										}
									}
								}
							}
						}

						// With nothing expected, the views and autoNames are emptied while
						// cachedExpectedList is kept, so SelectFromAutoCompleteList sees no names
						// and hides the popup.
						if (expType == expectedListType.none) {
							cachedExpectedType = expType;
							cachedParentPrefix = parentNsPrefix;
							cachedParentUri = parentNsUri;

							xForm.XsdListView.Items.Clear();
							intForm.IntelliList.Clear();
							autoNames = new List<string>();
							xForm.expectedLabel.Text = "     No Expected Items";
						} else if (isNewExpectedList) {

							cachedExpectedType = expType;
							cachedParentPrefix = parentNsPrefix;
							cachedParentUri = parentNsUri;
							xForm.XsdListView.Items.Clear();
							intForm.IntelliList.Clear();
							autoNames = new List<string>();

							ListViewItem[] lviArray = null;
							// Stays -1 unless an entry in the sorted list is required (MinOccurs
							// above zero, or Use Required for attributes).
							int requiredIndex = -1;

							debugBuilderAppendLine("Expected List Begins: " + tcSw.ElapsedMilliseconds);

							// Namespace put on the RefName of the entries made here (enumeration
							// values and "prefix:" entries); these new objects are not compiled,
							// so their QualifiedName is empty and their RefName or Name carries
							// the text.
							string qXmlName = "prefix-marker.example";
							// For value lists the first entry holds the schema object whose
							// enumeration values are read; it is removed, and for element values a
							// second leading entry is removed too, before the values go back in as
							// synthetic elements.
							if (expectedList.Count > 0 && ( expType == expectedListType.attributeValue || expTypeToUse == expectedListType.elementValue)) {
								List<string> enumValues = ExpectedEnumValues(expectedList[0]);
								enumValues.Sort();
								// remove old junk:
								expectedList.RemoveAt(0);
								if (expTypeToUse == expectedListType.elementValue && expectedList.Count > 0) {
									expectedList.RemoveAt(0);
								}
								// Prefix entries are offered only where elements can appear, so a
								// pure attribute value list gets none.
								bool addPrefixes = true;
								if (expType == expectedListType.attributeValue) {
									xForm.expectedLabel.Text = "     Possible Values";
									addPrefixes = false;
								} else {
									if (enumValues.Count == 0) {
										xForm.expectedLabel.Text = "     Possible Elements";
									} else {
										xForm.expectedLabel.Text = "     Elements / Values";
									}
								}

								// add EnumValues back in as elements:
								foreach (string newName in enumValues) {
									XmlSchemaElement newXsd = new XmlSchemaElement();
									newXsd.Name = newName;
									newXsd.RefName = new XmlQualifiedName(newName, qXmlName);
									expectedList.Add(newXsd);
								}

								if (addPrefixes) {
									AddPrefixesToList(expectedList, qXmlName, parentNsPrefix, parentNsUri);
								}

								// The XsdComparer order fixes the index used by autoNames, the
								// list view rows and cachedExpectedList alike.
								expectedList.Sort(new XsdComparer());

								lviArray = new ListViewItem[expectedList.Count];
								// AddLviToArray fills lviArray and cloneLviArray at the same
								// index, so both are sized from the final list.
								cloneLviArray = new ListViewItem[lviArray.Length];
								int index = 0;
								foreach (XmlSchemaObject xso in expectedList) {
									// Every entry here is cast to an element; another type would
									// throw, the exception would be swallowed by the outer catch,
									// and the views would stay cleared.
									XmlSchemaElement xse = (XmlSchemaElement)xso;
									XmlQualifiedName qName = xse.QualifiedName;
									string name = qName.Name;
									// Synthetic entries have an empty QualifiedName, so their text
									// comes from RefName.
									if (name == "") {
										qName = xse.RefName;
										name = qName.Name;
									}

									// autoNames keeps the lowercase local name, while the row
									// shows the name as prefixed by GetPrefixedNameFromQ.
									autoNames.Add(name.ToLower());

									name = GetPrefixedNameFromQ(qName, parentNsPrefix, parentNsUri);

									if (requiredIndex < 0) {
										if (xse.MinOccurs > 0) {
											requiredIndex = index;
										}
									}
									// Returns the next free index.
									index = AddLviToArray(lviArray, index, name, xse);

								}


							} else if (expType == expectedListType.attribute) {

								// Prefix entries are appended before the arrays are sized, so the
								// arrays have room for them.
								AddPrefixesToAttList(expectedList, qXmlName, parentNsPrefix, parentNsUri);

								lviArray = new ListViewItem[expectedList.Count];
								cloneLviArray = new ListViewItem[lviArray.Length];

								expectedList.Sort(new XsdComparer());
								xForm.expectedLabel.Text = "     Possible Attributes";
								int index = 0;
								foreach (XmlSchemaAttribute xsd in expectedList) {
									XmlQualifiedName qName = xsd.QualifiedName;
									string name = qName.Name;
									string shortName;
									// A synthetic "prefix:" attribute has an empty QualifiedName,
									// so its Name serves both as match text and as display text.
									if (name == string.Empty) {
										name = xsd.Name;
										shortName = name;
									} else {
										shortName = GetPrefixedNameFromQ(qName, parentNsPrefix, parentNsUri);
									}
									autoNames.Add(name.ToLower());

									if (requiredIndex < 0) {
										if (xsd.Use == XmlSchemaUse.Required) {
											requiredIndex = index;
										}
									}

									index = AddLviToArray(lviArray, index, shortName, xsd);
								}
							} else if (expType == expectedListType.namespaceUri) {
								// Namespace URIs are listed as they are, with no prefixes and no
								// required index.
								lviArray = new ListViewItem[expectedList.Count];
								cloneLviArray = new ListViewItem[lviArray.Length];

								expectedList.Sort(new XsdComparer());
								xForm.expectedLabel.Text = "     Loaded Namespaces";
								int index = 0;
								foreach (XmlSchemaObject xso in expectedList) {
									XmlSchemaElement xse = (XmlSchemaElement)xso;
									string name = xse.Name;
									autoNames.Add(name.ToLower());

									index = AddLviToArray(lviArray, index, name, xse);
								}

							} else if (expType == expectedListType.element) {
								AddPrefixesToList(expectedList, qXmlName, parentNsPrefix, parentNsUri);

								lviArray = new ListViewItem[expectedList.Count];
								cloneLviArray = new ListViewItem[lviArray.Length];

								expectedList.Sort(new XsdComparer());
								xForm.expectedLabel.Text = "     Possible Elements";
								int index = 0;
								foreach (XmlSchemaObject xso in expectedList) {
									XmlSchemaElement xse = (XmlSchemaElement)xso;
									XmlQualifiedName qName = xse.QualifiedName;
									string name = qName.Name;
									string shortName;
									if (name == string.Empty) {
										name = xse.Name;
										shortName = name;
									} else {
										shortName = GetPrefixedNameFromQ(qName, parentNsPrefix, parentNsUri);
									}
									autoNames.Add(name.ToLower());

									if (requiredIndex < 0) {
										if (xse.MinOccurs > 0) {
											requiredIndex = index;
										}
									}

									index = AddLviToArray(lviArray, index, shortName, xse);
								}

							}

							debugBuilderAppendLine("Expected List Ends: " + tcSw.ElapsedMilliseconds);

							// Stays null when the list type matched none of the branches above,
							// such as a value list with no entries.
							if (lviArray != null) {
								xForm.XsdListView.Items.AddRange(lviArray);
							}

							xForm.ClearXsdListSelection();

							// Cached after sorting, so a row index can be looked up in this list
							// by GetXsdDetail.
							cachedExpectedList = expectedList;

							// optimizer:
							//	always select the ONLY option
							if (expectedList.Count == 1) {
								requiredIndex = 0;
							}
							cachedRequiredIndex = requiredIndex;
						}

						
						debugBuilderAppendLine("Before Complete-List Select: " + tcSw.ElapsedMilliseconds);
						// Runs on every tick, even when the list is unchanged, so the selection
						// follows the caret.
						SelectFromAutoCompleteList();
						debugBuilderAppendLine("After Complete-List Select: " + tcSw.ElapsedMilliseconds);

					} catch (Exception) {
					}
				} catch (Exception) {
				}
			}

			debugBuilderAppendLine("B4 GetAbsLineNumber: " + tcSw.ElapsedMilliseconds);

			int colPos;
			// The status line is refreshed on every path that does not return early, including
			// ticks that were suspended.
			int lineNumber = GetAbsLineNumber(currentSelectionStart, richTextBox1.Text, out colPos);

			statusBox.Text = String.Format("Ln {0} Col {1}", lineNumber, colPos);

			debugBuilderAppendLine("Before Show Error Message: " + tcSw.ElapsedMilliseconds);

			xForm.ShowAnyXmlErrorMessage();

			debugBuilderAppendLine("PopulateAtts Ends: " + tcSw.ElapsedMilliseconds);

		}

		/// <summary>
		/// Adds one synthetic "prefix:" element for each distinct namespace among the entries whose
		/// computed prefix is not empty. For example, entries in the parent namespace with prefix
		/// "a" plus entries with no namespace add a single "a:" entry. Entries are appended only
		/// after the scan, so the list is not changed while it is being enumerated.
		/// </summary>
		private void AddPrefixesToList(List<XmlSchemaObject> expectedList, string qXmlName, string parentPfx, string parentUri) {
			List<string> prefixes = new List<string>();
			List<string> namespaces = new List<string>();
			foreach (XmlSchemaElement xsd in expectedList) {
				XmlQualifiedName qName = xsd.QualifiedName;
				if (qName != null) {
					// A failure while working out the prefix for one entry skips only that entry.
					try {
						if (!namespaces.Contains(qName.Namespace)) {
							namespaces.Add(qName.Namespace);
							string calcPrefix = GetPrefixFromQName(qName, parentPfx, parentUri);
							if (calcPrefix != String.Empty) {
								prefixes.Add(calcPrefix);
							}
						}
					} catch {
					}
				}
			}
			foreach (string prefix in prefixes) {
				// The trailing colon marks prefix entries; GetQSelectionIndex uses it to tell them
				// from qualified names.
				string calcPrefix = prefix + ':';
				XmlSchemaElement xsd = new XmlSchemaElement();
				xsd.Name = calcPrefix;
				xsd.RefName = new XmlQualifiedName(calcPrefix, qXmlName);
				expectedList.Add(xsd);
			}
		}
		
		/// <summary>
		/// Same as AddPrefixesToList, but it builds synthetic attributes for the attribute list and
		/// does not check for a null name.
		/// </summary>
		private void AddPrefixesToAttList(List<XmlSchemaObject> expectedList, string qXmlName, string parentPfx, string parentUri) {
			List<string> prefixes = new List<string>();
			List<string> namespaces = new List<string>();
			foreach (XmlSchemaAttribute xsd in expectedList) {
				XmlQualifiedName qName = xsd.QualifiedName;
				try {
					if (!namespaces.Contains(qName.Namespace)) {
						namespaces.Add(qName.Namespace);
						string calcPrefix = GetPrefixFromQName(qName, parentPfx, parentUri);
						if (calcPrefix != String.Empty) {
							prefixes.Add(calcPrefix);
						}
					}
				} catch {
				}
			}
			foreach (string prefix in prefixes) {
				string calcPrefix = prefix + ':';
				XmlSchemaAttribute xsd = new XmlSchemaAttribute();
				xsd.Name = calcPrefix;
				xsd.RefName = new XmlQualifiedName(calcPrefix, qXmlName);
				expectedList.Add(xsd);
			}
		}

		/// <summary>
		/// Builds the list view row and its clone with the same text and color; only the clone gets
		/// an icon, whose image index is the numeric value of the IntelliIcons member. Objects that
		/// are neither elements nor attributes keep the default color and IntelliIcons.None.
		/// Returns arrayIndex + 1 for the next call.
		/// </summary>
		private int AddLviToArray(ListViewItem[] lviArray, int arrayIndex, string elementName, XmlSchemaObject xso) {
			ListViewItem lvi = new ListViewItem(elementName);
			ListViewItem lviClone = new ListViewItem(elementName);
			IntelliIcons iconType = IntelliIcons.None;
			if (xso is XmlSchemaElement) {
				lvi.ForeColor = GetItemElementColor(xso as XmlSchemaElement, out iconType);
			} else if (xso is XmlSchemaAttribute) {
				lvi.ForeColor = GetItemAttributeColor(xso as XmlSchemaAttribute, out iconType);
			}
			int imgIndex = Convert.ToInt32(iconType);
			lviClone.ForeColor = lvi.ForeColor;
			lviClone.ImageIndex = imgIndex;
			lviArray[arrayIndex] = lvi;
			cloneLviArray[arrayIndex] = lviClone;
			arrayIndex++;
			return arrayIndex;
		}

		/// <summary>
		/// Unqualified and XSLT attributes are grey-blue when optional and black when required,
		/// each with its own icons; attributes in other namespaces use a pale blue when required
		/// and a stronger blue when optional. Synthetic prefix entries have an empty namespace and
		/// land in the first case.
		/// </summary>
		private static Color GetItemAttributeColor(XmlSchemaAttribute xsa, out IntelliIcons iconType) {
			Color labelColor = Color.Black;
			if (xsa.QualifiedName.Namespace == String.Empty) {
				if (xsa.Use != XmlSchemaUse.Required) {
					labelColor = Color.FromArgb(95, 105, 125);
					iconType = IntelliIcons.XmlNsAttribute;
				} else {
					labelColor = Color.Black;
					iconType = IntelliIcons.RequiredXmlNsAttribute;
				}
			} else if (xsa.QualifiedName.Namespace == Form1.xsltNamespace) {
				if (xsa.Use != XmlSchemaUse.Required) {
					labelColor = Color.FromArgb(95, 105, 125);
					iconType = IntelliIcons.XsltAttribute;
				} else {
					labelColor = Color.Black;
					iconType = IntelliIcons.RequiredXsltAttribute;
				}
			} else {
				if (xsa.Use == XmlSchemaUse.Required) {
					iconType = IntelliIcons.RequiredNoNsAttribute;
					labelColor = Color.FromArgb(140, 160, 190);
				} else {
					iconType = IntelliIcons.NoNsAttribute;
					labelColor = Color.FromArgb(58, 95, 205);
				}
			}
			return labelColor;
		}

		/// <summary>
		/// An empty QualifiedName marks a synthetic enumeration or prefix entry, shown with the
		/// NotANode icon; XSLT elements get their own blue and icon, and all other elements get
		/// grey-blue.
		/// </summary>
		private static Color GetItemElementColor(XmlSchemaElement xsa, out IntelliIcons iconType) {
			Color labelColor = Color.Black;
			if (xsa.QualifiedName.IsEmpty) {
				labelColor = Color.FromArgb(48, 75, 150);
				iconType = IntelliIcons.NotANode;
			} else if (xsa.QualifiedName.Namespace == Form1.xsltNamespace) {
				labelColor = Color.FromArgb(58, 95, 205);
				iconType = IntelliIcons.XsltElement;
			} else {
				labelColor = Color.FromArgb(95, 105, 125);
				iconType = IntelliIcons.XmlElement;
			}
			return labelColor;
		}

		public void SelectFromAutoCompleteList() {

			expectedListType expType = cachedExpectedType;
			string name = "";
			// A caret move without a text change only clears the selection.
			if (realSelectionChangeOnly) {
				ClearSelection();
				return;
			}
			if (autoNames.Count > 0) {
				// When no required index is cached, the previous selection and detail label are
				// cleared for the key-down colors tested here before a new match is sought.
				if ((expType != expectedListType.elementValue && keyDownColor == TextColor.black ||
					((expType != expectedListType.attributeValue || expType != expectedListType.namespaceUri) && keyDownColor == TextColor.maroon)) && cachedRequiredIndex < 0) {
					xForm.ClearXsdListSelection();
					ClearXsdDetail();
				}
				int selectionIndex = richTextBox1.SelectionStart;
				name = GetNameSelection(expType, selectionIndex);
				int foundIndex = GetSelectionIndex(name, cachedExpectedType);


				// With no match, the character just before the caret decides whether to fall back
				// to the required entry, or to index 0: '<' for elements, whitespace for
				// attributes, '>' for element values, and a quote for attribute values or
				// namespaces.
				if (foundIndex < 0 && richTextBox1.SelectionStart > 0) {
					char lastCh = richTextBox1.Text[richTextBox1.SelectionStart - 1];
					if ( (expType == expectedListType.element && lastCh == '<') ||
							(expType == expectedListType.attribute && Char.IsWhiteSpace(lastCh)) ||
							(expType == expectedListType.elementValue && lastCh == '>') ||
							( ( expType == expectedListType.attributeValue || expType == expectedListType.namespaceUri ) && ( lastCh == '\'' || lastCh == '"' ) ) ) {
						// this is a hack, but is clean & simple:
						//	default to the required (or first) item right after opening quotes / < / > / spaces:
						foundIndex = cachedRequiredIndex;
						if (foundIndex < 0) {
							foundIndex = 0;
						}
					}
				}

				if (foundIndex > -1) {
					SelectFromExpectedList(foundIndex);
				} else {
					ClearSelection();
				}
			} else {
				// An empty name list hides the popup and leaves the list view selection as it is.
				intForm.Visible = false;
			}

		}

		private void ClearSelection() {
			if (intForm != null) {
				intForm.Visible = false;
			}
			xForm.ClearXsdListSelection();
			ClearXsdDetail();
		}

		/// <summary>
		/// Returns the index of the first entry in autoNames that starts with name, using the first
		/// character as a quick filter. The caller ensures name is not empty. autoNames is
		/// lowercase and name is not lowered, so a typed "Red" does not match "red".
		/// </summary>
		private int GetValueSelectionIndex(string name) {
			//	For Values, simply scan for first string containing name as it's prefix:
			int foundIndex = -1;
			char firstChar = name[0];
			int iMax = -1;
			foreach (string s in autoNames) {
				iMax++;
				if (firstChar == s[0]) {
					if (s.StartsWith(name)) {
						foundIndex = iMax;
						break;
					}
				}
			}
			return foundIndex;
		}

		/// <summary>
		/// An empty fragment never matches; value-type lists use a plain prefix scan, and element
		/// or attribute lists use the QName scan.
		/// </summary>
		private int GetSelectionIndex(string name, expectedListType expectedType) {
			if (name == String.Empty) {
				return -1;
			}

			if (expectedType == expectedListType.attributeValue ||
				expectedType == expectedListType.elementValue ||
				expectedType == expectedListType.namespaceUri) {
				return GetValueSelectionIndex(name);
			} else {
				return GetQSelectionIndex(name);
			}
		}

		/// <summary>
		/// With a colon inside the typed text, list view rows are scanned. A row whose only colon
		/// is its last character matches by StartsWith; a row whose colon sits at the same place is
		/// compared from the character after it. The scan stops early once that character sorts
		/// past the typed one, which relies on the sorted order. Example: "x:na" gives colPos 2 and
		/// firstChar 'n', and row "x:name" matches. Typed text ending in a colon has nothing after
		/// it, so it falls to the autoNames scan.
		/// </summary>
		private int GetQSelectionIndex(string name) {
			//	For QName, first check to see if simple / no-colon-prefix is acceptable (for bot ele and att
			//	no-colon:  scan autoNames
			//	colon:  start scan after colon
			int foundIndex = -1;
			char firstChar = name[0];
			int iMax = -1;
			int colPos = name.IndexOf(':') + 1;
			string curCompString;
			if (colPos > 0 && colPos < name.Length) {
				// user has entered a structure with colons, likely for attribute labels,
				//	scan ListView control, stopping at prefix end colon:
				firstChar = name[colPos];
				int curColPos;
				char curChar;
				foreach (ListViewItem lvi in xForm.XsdListView.Items) {
					iMax++;
					curCompString = lvi.Text;
					curColPos = curCompString.IndexOf(':');
					if (curColPos == curCompString.Length - 1) {
						//	prefix is found, means it will never be found...
						// ...but only on simple : (and not on p:thing)
						if (curCompString.StartsWith(name)) {
							foundIndex = iMax;
							break;
						}
					} else if (colPos == curColPos + 1) {
						curChar = curCompString[colPos];
						if (firstChar == curChar) {
							if (curCompString.StartsWith(name)) {
								foundIndex = iMax;
								break;
							}
						} else if (curChar > firstChar) {
							break;
						}
					}
				}
			} else {
				// not seeing prefix, scan autoNames:
				foreach (string oString in autoNames) {
					curCompString = oString;
					iMax++;
					if (firstChar == curCompString[0]) {
						if (curCompString.StartsWith(name)) {
							foundIndex = iMax;
							break;
						}
					} else if (curCompString[0] > firstChar && curCompString[curCompString.Length - 1] != ':') {
						break;
					}
				}
			}
			return foundIndex;
		}


		/// <summary>
		/// For value types, returns the text from the value start (just after the attribute's
		/// opening quote, or the end of the start tag) up to the caret. For names, walks back from
		/// the character before the caret to whitespace (attributes) or '&lt;' (elements),
		/// collecting at most 100 characters, then reverses them. Example: "&lt;bo" with the caret
		/// at 3 collects 'o' and 'b' and returns "bo". The loop never reads index 0.
		/// </summary>
		private string GetNameSelection(expectedListType expectedType, int pos) {
			string result = "";
			int sequenceLength = 0;
			List<char> myChars = new List<char>(5);

			if (expectedType == expectedListType.attributeValue || expectedType == expectedListType.elementValue || expectedType == expectedListType.namespaceUri) {
				int startCheckPos;
				if (expectedType == expectedListType.attributeValue || expectedType == expectedListType.namespaceUri) {
					startCheckPos = selectedAttribute.StartValuePosition + 1;
				} else {
					startCheckPos = selectedHoldingElement.StartTagEnd;
				}
				result = richTextBox1.Text.Substring(startCheckPos, richTextBox1.SelectionStart - startCheckPos);
			} else {

				debugBuilderAppendLine("Before name collect: " + tcSw.ElapsedMilliseconds);
				//	only 100 chars max will be returned

				for (int i = pos - 1; i > 0; i--) {
					if (sequenceLength > 99) {
						break;
					}
					char holdChar = richTextBox1.Text[i];
					if (expectedType == expectedListType.attribute) {
						if (Char.IsWhiteSpace(holdChar)) {
							break;
						}
					} else {
						if (holdChar == '<') {
							break;
						}
					}
					sequenceLength++;
					myChars.Add(holdChar);
				}
				debugBuilderAppendLine("After name collect: " + tcSw.ElapsedMilliseconds);
			}
			if (sequenceLength > 0) {

				char[] resultChars = new char[myChars.Count];
				myChars.CopyTo(resultChars, 0);
				Array.Reverse(resultChars);
				result = new String(resultChars);
			}
			return result;
		}

		/// <summary>
		/// foundIndex is used on both intForm.IntelliList and XsdListView, so the two must hold the
		/// same rows in the same order. The list view is frozen while its row is selected and
		/// scrolled into view. The popup row is selected again and set as TopItem after
		/// DemoShowIntellisense.
		/// </summary>
		public void SelectFromExpectedList(int foundIndex) {
			// for latest IE style
			if (intForm != null ) {
				if (intForm.Visible && intForm.IntelliList.Items.Count > 0) {
					if (!intForm.IntelliList.Items[foundIndex].Selected) {
						intForm.IntelliList.Items[foundIndex].Selected = true;
					}
					intForm.IntelliList.Items[foundIndex].EnsureVisible();
				}
			}
			SlimFlex.freezeControl(xForm.XsdListView);
			xForm.XsdListView.Items[foundIndex].Selected = true;
			xForm.XsdListView.Items[foundIndex].EnsureVisible();
			SlimFlex.unFreezeControl(xForm.XsdListView);
			xForm.XsdListView.Refresh();

			DemoShowIntellisense();
			ListViewItem lvi = intForm.IntelliList.Items[foundIndex];
			if (!lvi.Selected) {
				lvi.Selected = true;
				intForm.IntelliList.TopItem = lvi;
			}

			// Type and annotation detail exist only for element and attribute entries; value and
			// namespace lists clear the label.
			if (cachedExpectedType == expectedListType.element || cachedExpectedType == expectedListType.attribute) {
				GetXsdDetail(foundIndex);
			} else {
				ClearXsdDetail();
			}

		}

		public void ClearXsdDetail() {
			xForm.XsdLabel.Text = "";
		}
		/// <summary>
		/// Fetches the cached schema object at foundIndex and swaps in a fuller declaration when
		/// one is found. For an attribute this is the global attribute of that name in the schema
		/// set for its namespace; for an element it is the entry keyed "namespace#name" in
		/// AllElementsLocal, e.g. namespace "N" and name "item" give "N#item". Failed lookups keep
		/// the cached object. Any exception, such as a synthetic entry with no schema type, leaves
		/// the label unchanged.
		/// </summary>
		public void GetXsdDetail(int foundIndex) {
			string displayText = "";
			XmlForm.XsdDisplayType currentType = xForm.SelectedXsdDisplay;
			XmlSchemaType xsType = null;
			XmlSchemaAnnotated anno = null;
			try {
				
				if (cachedExpectedType == expectedListType.attribute) {
					XmlSchemaAttribute xsa = (XmlSchemaAttribute)cachedExpectedList[foundIndex];
					try {
						XmlSchemaSet allSchemas = GetXmlSchemaSetFromMainForm();
						string matchNs = xsa.QualifiedName.Namespace;
						ArrayList al = (ArrayList)allSchemas.Schemas(matchNs);
						foreach (XmlSchema oSchema in al) {
							if (oSchema.Attributes.Contains(xsa.QualifiedName)) {
								xsa = (XmlSchemaAttribute)oSchema.Attributes[xsa.QualifiedName];
								break;
							}
						}
					} catch {
					}
					xsType = xsa.AttributeSchemaType;
					anno = xsa;

				} else {
					XmlSchemaElement xse = (XmlSchemaElement)cachedExpectedList[foundIndex];
					XmlQualifiedName qName = xse.QualifiedName;
					try {
						string mergedKey = qName.Namespace + '#' + qName.Name;
						xse = AllElementsLocal[allElementPointersLocal[mergedKey]] as XmlSchemaElement;

					} catch {
					}
					anno = xse;
					xsType = xse.ElementSchemaType;
				}


				switch (currentType) {
					case XmlForm.XsdDisplayType.Type:
						XmlQualifiedName xsTypeQName = null;
						XmlQualifiedName baseXsTypeQName = null;
						string qNameString = "";
						xsTypeQName = xsType.QualifiedName;
						// An anonymous type has an empty name, so its base type's name is shown
						// instead; a named type shows its own name, with its base type's name on a
						// second line when it has one.
						if (xsTypeQName.IsEmpty) {
							xsTypeQName = xsType.BaseXmlSchemaType.QualifiedName;
						} else if (xsType.BaseXmlSchemaType != null) {
							baseXsTypeQName = xsType.BaseXmlSchemaType.QualifiedName;
						}
						displayText = GetPrefixedNameFromQ(xsTypeQName, cachedParentPrefix, cachedParentUri);
						if (baseXsTypeQName != null) {
							displayText += "\r\n" + GetPrefixedNameFromQ(baseXsTypeQName, cachedParentPrefix, cachedParentUri);
						}
						break;
					case XmlForm.XsdDisplayType.Annotation:
						// Falls back to the type's annotation when the declaration has none, then
						// writes the trimmed inner text of each documentation node on its own
						// line.
						if (anno.Annotation == null) {
							anno = xsType;
						}
						if (anno.Annotation != null) {
							StringBuilder sb = new StringBuilder();
							foreach (XmlSchemaObject xso in anno.Annotation.Items) {
								if (xso is XmlSchemaDocumentation) {
									XmlSchemaDocumentation xsd = (XmlSchemaDocumentation)xso;
									XmlNode[] nodes = xsd.Markup;
									foreach (XmlNode xn in nodes) {
										if (xn.InnerText != null) {
											sb.AppendLine(xn.InnerText.Trim());
										}
									}
								}
							}
							displayText = sb.ToString();
						}
						break;
				}
				xForm.XsdLabel.Text = displayText;
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Stops the completion pass without resetting any cached list state.
		/// </summary>
		public void DisablePopulateAttsTimer() {
			if ( populateAttsTimer != null ) {
				populateAttsTimer.Stop();
			}
		}

		/// <summary>
		/// Debounces typing: each call bumps textChangeKeyCount and restarts a 70 ms timer, so
		/// text-change handling runs once, 70 ms after the last key.
		/// </summary>
		private void initKeydownTimer() {
			if (keyDownTimer == null) {
				keyDownTimer = new Timer();
				keyDownTimer.Tick += new EventHandler(keyDownTimer_Tick);
				keyDownTimer.Interval = 70;
			
			}
			onKeyDownTimer = true;
			textChangeKeyCount++;
			keyDownTimer.Stop();
			keyDownTimer.Start();
		}

		/// <summary>
		/// The timer is stopped before the handler runs, and onKeyDownTimer is cleared only after
		/// it has finished.
		/// </summary>
		private void keyDownTimer_Tick(object sender, EventArgs e) {
			if (keyDownTimer != null) {
				keyDownTimer.Stop();
			}
			richTextBox1_TextChanged();
			onKeyDownTimer = false;
		}

		/// <summary>
		/// Stores the replace arguments and starts a one-shot 50 ms timer; calls made before the
		/// tick overwrite the stored arguments, so the tick uses the latest ones.
		/// </summary>
		public void beginReplace(int repItem, string repText, string fText) {
			replaceItem = repItem;
			replaceText = repText;
			findText = fText;
			if (replaceTimer == null) {
				replaceTimer = new Timer();
				replaceTimer.Tick += new EventHandler(replaceTimer_Tick);
				replaceTimer.Interval = 50;
			}
			replaceTimer.Start();
		}

		private void replaceTimer_Tick(object sender, EventArgs e) {
			replaceTimer.Stop();
			FindAndReplace(replaceItem, replaceText, findText);
		}

		/// <summary>
		/// Goes through Copy so the clipboard hash is recorded, then empties the selection and runs
		/// text-change handling directly rather than through the key timer.
		/// </summary>
		public void Cut() {
			ReadyForTextChange();
			Copy(richTextBox1);
			richTextBox1.SelectedText = String.Empty;
			richTextBox1_TextChanged();
		}

		#region copy / cache

		/// <summary>
		/// False until Copy has created the hash algorithm for the first time.
		/// </summary>
		private static bool IsPasteLocal() {
			if (localHashAlg == null) {
				return false;
			}
			return IsClipboardTextLocal(localHashAlg);
		}

		/// <summary>
		/// Records the selection range and whether the box had focus, copies to the clipboard, then
		/// stores a Base64 MD5 hash of the clipboard's Unicode text as copiedTextLocalKey. The hash
		/// algorithm is created once and reused.
		/// </summary>
		public static void Copy(RichTextBox inRtfBox) {
			cachedCopyData = new DragData();
			cachedCopyData.isActive = true;
			if (inRtfBox.Focused) {
				cachedCopyData.isInternal = true;
			} else {
				cachedCopyData.isInternal = false;
			}
			cachedCopyData.start = inRtfBox.SelectionStart;
			cachedCopyData.length = inRtfBox.SelectionLength;
			
			if ( localHashAlg == null ) {
				localHashAlg = HashAlgorithm.Create("MD5");
			}

			inRtfBox.Copy();
			byte[] hash = localHashAlg.ComputeHash(Encoding.Unicode.GetBytes(GetClipboardText()));
			copiedTextLocalKey = Convert.ToBase64String(hash);
		}

		/// <summary>
		/// True when the current clipboard text hashes to the key stored by the last Copy, that is,
		/// when it is the same text.
		/// </summary>
		public static bool IsClipboardTextLocal(HashAlgorithm inAlg) {
			byte[] hash = inAlg.ComputeHash(Encoding.Unicode.GetBytes(Clipboard.GetText(TextDataFormat.UnicodeText)));
			return Convert.ToBase64String(hash) == copiedTextLocalKey;
		}

		/// <summary>
		/// Keys.Next and Keys.Prior are Page Down and Page Up; End is not counted as a navigation
		/// key here.
		/// </summary>
		public static bool IsNaviationKey(KeyEventArgs e) {
			if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down ||
				e.KeyCode == Keys.Home || e.KeyCode == Keys.Next || e.KeyCode == Keys.Prior) {
				return true;
			} else {
				return false;
			}
		}
		#endregion

		public int IndentationMultiple {
			get { return indentationMultiple; }
		}

		public int LeftMargin {
			get { return leftMargin; }
		}
	}
}
