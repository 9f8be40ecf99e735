/*
 * Builds a view of one element of an XML document held as plain text: its attributes, text runs,
 * child elements with their gathered text, comments and processing instructions, each with a value
 * and a position range measured from the element's '<'. The constructor splits the start tag into
 * name and quoted-value pieces with a regex. It then calls ParseElementNode, which walks the
 * element's children through indexes into a shared node list and recurses into child elements to
 * gather their text, within length and depth limits. Entity and character references are resolved
 * in values. The work yields to the UI message loop now and then, and it stops once the editor
 * records a new keystroke, reported through the cancelled out parameter.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using XmlTester;
using System.Diagnostics;

namespace FlexPath
{
	/// <summary>
	/// An instance is only usable after the constructor returns with cancelled false; if it cancels
	/// before parsing starts, the item list is still null.
	/// </summary>
	public class AttributeProperties
	{
		/// <summary>
		/// Upper bound in characters for one leaf text value; longer text is cut and flagged
		/// Truncated.
		/// </summary>
		private const int maxTextLength = 1000;
		/// <summary>
		/// Deepest recursion level ParseElementNode works at; the top element is level 1, so
		/// elements nine levels below it add no text.
		/// </summary>
		private const int maxNestLevel = 9;

		#region AttributeList
		/// <summary>
		/// Orders items by StartPosition, ascending, for non-generic sorting; both arguments must
		/// be XmlAttItem or the cast throws.
		/// </summary>
		public class myAttSorterClass: IComparer
		{
			int IComparer.Compare( Object x, Object y )
			{
				AttributeProperties.XmlAttItem attX = (AttributeProperties.XmlAttItem)x;
				AttributeProperties.XmlAttItem attY = (AttributeProperties.XmlAttItem)y;
				return attX.StartPosition.CompareTo(attY.StartPosition);
			}
		}

		/// <summary>
		/// Attributes first, then rows from ParseElementNode in the order its children are visited;
		/// the indexers and the position lookup search only this list.
		/// </summary>
		private List<XmlAttItem> myAttributes;

		/// <summary>
		/// Grid table shared with the ExpressionHandler; rows are added with columns start, end,
		/// name, value, row index, grid node type and item.
		/// </summary>
		private DataTable myAttributeTable;

		/// <summary>
		/// StartPosition and EndPosition are offsets from the element's '&lt;'; StartValuePosition,
		/// when set, is an absolute offset into the whole text.
		/// </summary>
		public class XmlAttItem : IListSource
		{
			public int StartPosition;
			public int EndPosition;
			public string Name;
			public string Value;
			/// <summary>
			/// -1 means no value position; only the attribute constructor sets it.
			/// </summary>
			public int StartValuePosition = -1;
			bool isExternalDtdEntity = false;
			public bool IsExternalDtdEntity { get { return isExternalDtdEntity; } }
			public bool TextNodeNormalized;
			public bool Truncated;
			/// <summary>
			/// True for sub-element, comment and PI items; GetAttributePropsFromTextPos then
			/// excludes the ends of their ranges.
			/// </summary>
			public bool IsTag = false;
            /// <summary>
            /// Exposes start, end, name and value as four strings for data binding.
            /// </summary>
            public IList GetList()
            {
                string[] items = new string[4];
                items[0] = StartPosition.ToString();
                items[1] = EndPosition.ToString();
                items[2] = Name;
                items[3] = Value;
                return items;
            }
            public bool ContainsListCollection { get { return true; } }
			public XmlAttItem( int start, int end, string attName, string attValue, bool normalized )
			{
				StartPosition = start;
				EndPosition = end;
				Name = attName;
				Value = attValue;
				TextNodeNormalized = normalized;
				Truncated = false;
			}
			public XmlAttItem( int start, int end, string attName, string attValue, bool normalized, bool isTruncated )
			{
				StartPosition = start;
				EndPosition = end;
				Name = attName;
				Value = attValue;
				TextNodeNormalized = normalized;
				Truncated = isTruncated;
			}
			public XmlAttItem( int start, int end, string attName, string attValue, int inStartValuePos )
			{
				StartPosition = start;
				StartValuePosition = inStartValuePos;
				EndPosition = end;
				Name = attName;
				Value = attValue;
				TextNodeNormalized = false;
				Truncated = false;
			}
            /// <summary>
            /// Empty placeholder that the integer indexer returns for a bad index.
            /// </summary>
            public XmlAttItem()
            {
                StartPosition = -1;
                EndPosition = -1;
                Name = "";
                Value = "";
            }
		}

		public int PrologPosOffset
		{
			get { return prologPosOffset; }
			set { prologPosOffset = value; }
		}
		private int prologPosOffset;

		public bool IsInProlog
		{
			get { return isInProlog; }
			set { isInProlog = value; }
		}
		bool isInProlog;

		public DataTable MyAttributeTable { get { return myAttributeTable; } }

		/// <summary>
		/// Appends placeholder rows for expected names as './name' with value '{expected}' and
		/// positions -1; they go only to the table, so the indexers and the position lookup never
		/// return them.
		/// </summary>
		public void AddNewItemToTable( List<XmlQualifiedName> expectedList )
		{
			if ( expectedList.Count > 0 )
			{
				myAttributeTable.BeginLoadData();
				String expName;
				String expValue;
				foreach ( XmlQualifiedName xqn in expectedList )
				{
					expName = "./" + xqn.Name;
					expValue = "{expected}";
					// The row index here is the current row count, not gridRowCounter.
					myAttributeTable.Rows.Add( -1, -1, expName, expValue, myAttributeTable.Rows.Count, ExpressionHandler.NodeGridType.Element, null );
				}
				myAttributeTable.EndLoadData();
			}
		}

		/// <summary>
		/// Returns the live list, so changes a caller makes show up in this object.
		/// </summary>
		public List<XmlAttItem> XmlAttributeList { get { return myAttributes; } }
		#endregion AttributeList

		string myElementName;

		Regex regCharacterReference;
		Regex regEntityDtdReference;
		string wholeText;
		Dictionary<string, string> dtdEntityResolver;
		List<AllNodes> docNodes;

        XmlEditor xmlEditor;
        /// <summary>
        /// True once the editor's change counter has passed the snapshot taken in the constructor;
        /// both the constructor and ParseElementNode poll this to drop stale work.
        /// </summary>
        private bool UnhandledTextChangesFound()
        {
            return (xmlEditor.TextChangeKeyCount > initialTextChangeCount);
        }
        int initialTextChangeCount;

		/// <summary>
		/// Value for the row-index column, starting at -1 so the first row is 0; each save method
		/// advances it before deciding whether to add a row.
		/// </summary>
		int gridRowCounter = -1;
        private int commentIndex = -1;
        Dictionary<string, int> piNameCounts;
        /// <summary>
        /// Separators between a processing instruction's target and its body; a carriage return is
        /// not among them.
        /// </summary>
        private char[] swChar = new char[] { ' ', '\n', '\t' };
        private int ParseElementNodeCount = 0;

        /// <summary>
        /// Static and rebuilt by every ResolveDtdEntites call, so it describes only the latest call
        /// across all instances; each entry is {match index, length change, index just past the
        /// inserted value}.
        /// </summary>
        public static List<int[]> OffsetPositions;

		/// <summary>
		/// Clears the shared table and refills it for startElement; positions in the rows are
		/// relative to startElement.Start.
		/// </summary>
		public AttributeProperties( Dictionary<string, string> inDtdEntityResolver, bool updateAttributesGrid, AllNodes startElement, string inWholeText, ref ExpressionHandler gridController, DataGridView dgv, Dictionary<string, string> dtdEntityList, List<AllNodes> inDocNodes, XmlTester.XmlEditor inXmlEditor, out bool cancelled)
		{
            xmlEditor = inXmlEditor;
            cancelled = false;

            // If keystrokes are still pending, it gives up before touching the table; otherwise
            // the snapshot lets later checks find edits made while parsing runs.
            if (xmlEditor.unhandledKeyChangesRemain())
            {
                cancelled = true;
                return;
            }
            else
                initialTextChangeCount = xmlEditor.TextChangeKeyCount;


			wholeText = inWholeText;
			dtdEntityResolver = inDtdEntityResolver;
			docNodes = inDocNodes;
			// RightToLeft makes Matches list hits from the end of the text, so ResolveDtdEntites
			// can replace one hit without moving the indexes of hits still to come.
			regCharacterReference = new Regex( "(?:&#[^;\\W]+;)", RegexOptions.RightToLeft );
			regEntityDtdReference = new Regex( "(?:&[^#][^;\\W]+;)", RegexOptions.RightToLeft );

			// Splits the tag text into alternating pieces: an unquoted run holding a name and '=',
			// then a quoted value; a lone quote matches only when it is unbalanced, and a '>'
			// inside quotes stays in the value.
			Regex regAttValuePairs = new Regex( @"(?:"".*?""|'.*?'|[^'""]+|['""])", RegexOptions.Singleline );

			myAttributes = new List<XmlAttItem>();
			myAttributeTable = gridController.AttributeTable;
			myAttributeTable.Rows.Clear();

            int itemIndex = -1; // counts the name and value matches
			int attValueEnd = 0;
			int attStart = 0;
			string attValueString = "";
			string attName = "";
			string tagText;

			// relative position just after the element name
			int afterStartPos = startElement.NameLength + 1;

			// absolute start position of tag text
			int tagStart = startElement.Start + afterStartPos;

			// get attributes from tag text
			int textLength = startElement.StartTagEnd - tagStart;
			int nextTagStart;
			// A negative length means StartTagEnd falls before the tag text, so the text is taken
			// up to the next '<' or the end of the document.
			if ( textLength < 0 )
			{
				nextTagStart = wholeText.IndexOf( '<', tagStart );
				if ( nextTagStart == -1 ) nextTagStart = wholeText.Length;
                textLength = nextTagStart - tagStart;
			}

            tagText = wholeText.Substring(tagStart, textLength);

			try
			{
            myElementName = wholeText.Substring( startElement.Start + 1, startElement.NameLength );
			myAttributeTable.BeginLoadData();
			gridRowCounter = -1;

            #region resolve attributes and save to grid
			// Example: for <a id="x"> at offset 0 the pieces are ' id=' at 0 and '"x"' at 4, which
			// gives attStart 3, attValueEnd 9 and StartValuePosition 6.
			foreach ( Match m	in regAttValuePairs.Matches( tagText ) )
			{
                if (UnhandledTextChangesFound())
                {
                    cancelled = true;
                    return;
                }


                // itemIndex starts at -1, so this first yields on the second piece and then on
                // every fourth piece after that.
                if ( itemIndex % 4 == 0 ) Application.DoEvents();

				itemIndex++;

				// Odd pieces are quoted values and even pieces are name runs; this holds only
				// while each value matches as a single quoted piece.
				if ( itemIndex % 2 == 1 )	
				{
                    // End offset from the element's '<': the name length plus one for '<', plus
                    // where the piece ends in the tag text.
                    attValueEnd = startElement.NameLength + 1 + m.Index + m.Length;
					attValueString = ResolveDtdEntites( regEntityDtdReference, m.Value, dtdEntityResolver );
					attValueString = XPathEditor.UnescapeXmlChars( attValueString, regCharacterReference );

					// Drops the surrounding quotes after references are resolved; a one-character
					// piece is kept as it is.
					if ( attValueString.Length >= 2 ) 
						attValueString = attValueString.Substring( 1, attValueString.Length - 2 );

                    // The name is stored with an '@' prefix, so lookups by name must include it.
                    XmlAttItem attItem = new XmlAttItem(attStart, attValueEnd, "@" + attName, attValueString, m.Index + tagStart);
					myAttributes.Add( attItem );
					gridRowCounter++;
					myAttributeTable.Rows.Add( attItem.StartPosition, attItem.EndPosition,
						attItem.Name, attItem.Value, gridRowCounter, ExpressionHandler.NodeGridType.Attribute, attItem );

				}
				else  // for value index % 2 == 0 get attribute name
				{
					tagText = m.Value;
					// A run ending in '>' closes the tag and holds no name, so it is skipped.
					if ( !tagText.EndsWith( ">" ) )
					{
						int textEnd = tagText.IndexOf( "=" );
						// A name run with no '=' ends the attribute loop for this tag.
						if ( textEnd == -1 ) break;		// this should never happen
						string attPortion = tagText.Remove( textEnd );

						bool nameStarted = false;
						int length = 0;
						int startPosRelative = 0;

						// Skips leading whitespace, then takes the first non-whitespace run before
						// '='; for ' id =' this gives startPosRelative 1 and length 2.
						foreach ( char ch in attPortion )
						{
							if ( nameStarted )
							{
								if ( Char.IsWhiteSpace( ch ) ) break;

								length++;
							}
							else
							{
								if ( Char.IsWhiteSpace( ch ) ) startPosRelative++;
								else
								{
									length = 1;
									nameStarted = true;
								}
							}
						}
						attName = tagText.Substring( startPosRelative, length );
                        // Turns the name's offset in the tag text into an offset from the
                        // element's '<'.
                        attStart = m.Index + startElement.NameLength + 1 + startPosRelative;

					}
				}

			}

            StringBuilder sbTest;

            #endregion resolve attributes and save to grid



            #region parseElementNode
			ParseElementNodeCount = 0;
            XmlEditor.debugBuilderAppendLine("Before ParseElement: " + xmlEditor.TcSw.ElapsedMilliseconds);
            sbTest = null;
            // Grid selection handling is off while rows are added; the catch below turns it back
            // on if parsing throws.
            xmlEditor.XForm.IgnoreAttributeGridSelChange = true;
			// Starts at level 1 with a null builder: at the top level text goes into rows, and the
			// builder is only used at deeper levels.
			ParseElementNode( startElement, ref sbTest, 1 );
            xmlEditor.XForm.IgnoreAttributeGridSelChange = false;
            XmlEditor.debugBuilderAppendLine("After ParseElement: " + xmlEditor.TcSw.ElapsedMilliseconds);
			myAttributeTable.EndLoadData();
            // Checked again because ParseElementNode stops quietly on an edit and reports only
            // whether a limit was reached.
            if (UnhandledTextChangesFound())
            {
                cancelled = true;
                return;
            }

            if (updateAttributesGrid)
            {
                gridController.StyleAttributesGrid(dgv, myAttributeTable);
            }
            #endregion parseElementNode
			}
			catch
			{
				// Failures are swallowed, and the load mode and selection flag are restored so the
				// grid stays usable; cancelled is not set here.
				try
				{
					xmlEditor.XForm.IgnoreAttributeGridSelChange = false;
					myAttributeTable.EndLoadData();
				}
				catch
				{}
			}
        }




		/// <summary>
		/// Saves one top-level text run as text() or text()[n]; a run that normalizes to empty adds
		/// no row.
		/// </summary>
		private void saveTextNode( string textNode, int startPos, int endPos, int textIndex, bool isTruncated )
		{
			// Advanced before the empty check, so a skipped run still uses up a row-index value.
			gridRowCounter++;
			bool normalized = normalizeSpace( ref textNode );

			if ( textNode == String.Empty ) return;

			string name;
			if ( textIndex > 0 )
			{
				name = "text()[" + textIndex + "]";
			} else name = "text()";
			XmlAttItem att = new XmlAttItem( startPos, endPos, name, textNode, normalized, isTruncated );
			myAttributes.Add( att );
			myAttributeTable.Rows.Add( att.StartPosition, att.EndPosition,
				name, att.Value, gridRowCounter, ExpressionHandler.NodeGridType.Text, att );
		}

		/// <summary>
		/// Adds a row for a child element, named after it with an optional [n] and holding its
		/// gathered text; if that text normalizes to empty, no row is added.
		/// </summary>
		private void saveSubElement( string textNode, string subName, int subElementIndex, int startPos, int endPos, bool truncated )
		{
			gridRowCounter++;

			if ( subElementIndex > 0 ) subName = subName + "[" + subElementIndex + "]";

			bool normalized = normalizeSpace( ref textNode );

			if ( textNode != String.Empty )
			{
				XmlAttItem attItem = new XmlAttItem( startPos, endPos, subName, textNode, normalized, truncated );
				attItem.IsTag = true;
				myAttributes.Add( attItem );
				myAttributeTable.Rows.Add( attItem.StartPosition, attItem.EndPosition,
					subName, attItem.Value, gridRowCounter, ExpressionHandler.NodeGridType.SubElement, attItem );
			}
		}

		private void saveComment( string textNode, int startPos, int endPos )
		{
            string name = "comment()";
			// ParseElementNode resets commentIndex to 0 at level 1, so the first comment is
			// comment()[1]; comments are kept even when empty.
			commentIndex++;

			gridRowCounter++;
			if ( commentIndex > 0 ) name = name + "[" + commentIndex + "]";

			bool normalized = normalizeSpace( ref textNode );
			XmlAttItem attItem = new XmlAttItem( startPos, endPos, name, textNode, normalized );
			attItem.IsTag = true;
			myAttributes.Add( attItem );
			myAttributeTable.Rows.Add( attItem.StartPosition, attItem.EndPosition,
				attItem.Name, attItem.Value, gridRowCounter, ExpressionHandler.NodeGridType.Comment, attItem );
		}

        /// <summary>
        /// Splits at the first space, newline or tab into target and body; a string that starts
        /// with a separator, or has none, becomes all target with an empty body.
        /// </summary>
        private void savePi(string piString, int startPos, int endPos)
        {
            gridRowCounter++;

            int swIndex = piString.IndexOfAny(swChar);
            string piName;
            string piBody;
            if (swIndex > 0)
            {
                piName = piString.Substring(0, swIndex);
                piBody = piString.Substring(swIndex);
            }
            else
            {
                piName = piString;
                piBody = "";
            }
            // The XML declaration is not listed and does not count toward any target's index.
            if (piName.ToLower() == "xml") return;

            if (piNameCounts.ContainsKey(piName))
            {
                piNameCounts[piName] = piNameCounts[piName] + 1;
            }
            else
            {
                piNameCounts.Add(piName, 1);
            }
            string displayName = "processing-instruction('" + piName + "')";
            // The index is always shown and starts at 1 for each target, so a second PI with the
            // same target gets [2]; a body that normalizes to empty adds no row but is still
            // counted.
            displayName = displayName + "[" + piNameCounts[piName].ToString() + "]";
            
            bool normalized = normalizeSpace(ref piBody);
            if (piBody != String.Empty)
            {
                XmlAttItem attItem = new XmlAttItem(startPos, endPos, displayName, piBody, normalized);
                attItem.IsTag = true;
                myAttributes.Add(attItem);
                myAttributeTable.Rows.Add(attItem.StartPosition, attItem.EndPosition,
                    attItem.Name, attItem.Value, gridRowCounter, ExpressionHandler.NodeGridType.Pi, attItem);
            }
        }

		/// <summary>
		/// Clamps a length to maxTextLength and reports whether it did; 1500 becomes 1000 and the
		/// result is true.
		/// </summary>
		private bool limitText( ref int txtLength )
		{
			bool isTruncated = false;
			if ( txtLength > maxTextLength )
			{
				isTruncated = true;
				txtLength = maxTextLength;
			}
			return isTruncated;
		}

		/// <summary>
		/// Level 1 writes rows for startElement's content; deeper levels append their text to sb so
		/// the parent can show it as the sub-element value. Returns true when a depth or length
		/// limit cut text, and false both when it finishes and when a new edit stops it.
		/// </summary>
		public bool ParseElementNode( AllNodes startElement, ref StringBuilder sb, int recLevel )
		{

            // Yields to the message loop on the first call and on every tenth call after it.
            if (ParseElementNodeCount % 10 == 0) Application.DoEvents();
            ParseElementNodeCount++;

            if (UnhandledTextChangesFound()) return false;

			bool limitReached = false;
			// used to hold text while processing
			StringBuilder sbText = new StringBuilder();
			int childNodeIndex = -1;  // position of the current node in the list of children

            // PI and comment counters are reset only when a new top-level walk starts.
            if (recLevel == 1) 
            {
                piNameCounts = new Dictionary<string, int>();
                commentIndex = 0;
            }

			if ( recLevel > maxNestLevel )
			{
				limitReached = true;
				return limitReached;
			}

			if ( recLevel > 1 )
			{
				if ( sb.Length > maxTextLength )
				{
					limitReached = true;
					return limitReached;
				}
			}

			int childElementIndex = 0;
			int lastAddedTextEnd = startElement.StartTagEnd; // end position of the last added node
			int relEndTagOpen; // relative start of the end tag
			int relStart = startElement.StartTagEnd;
			// posDif turns offsets within mySubText, which begins at StartTagEnd, into offsets
			// from the element's '<'.
			int posDif = startElement.StartTagEnd - startElement.Start;
			int myElEnd;
			string mySubText;
            
			// Content from the end of the start tag to End, including the end tag.
			mySubText = wholeText.Substring( relStart, startElement.End - relStart );
            bool lastNodeContainsElements = startElement.Children.Count > 0;

            char ch;
            bool doSaveText = recLevel > 1;

			// deal with first element with text and no subElements
            if (!lastNodeContainsElements)
            {
                int textStart = 0;
                // End minus the length of '</name>' points at the end tag's '<', and the loop
                // walks back past any whitespace inside the end tag. For <b>hi</b> at 0, with
                // StartTagEnd 3 and End 9, mySubText is 'hi</b>' and myElEnd is 2.
                myElEnd = startElement.End - (startElement.NameLength + 3);
                myElEnd -= relStart; // adjust relative to parent

                if (myElEnd > -1)
                {
                    ch = mySubText[myElEnd];
                    while (ch != '<' && myElEnd > 0)
                    {
                        myElEnd--;
                        ch = mySubText[myElEnd];
                    }

                    int nodeTextLength = myElEnd - textStart;
                    if (ch == '<' && nodeTextLength > 0)
                    {
                        childElementIndex = 0;
                        // Leaf text is cut to maxTextLength before references are resolved; at
                        // level 1 it becomes a single text() row, which spans 3 to 5 in the
                        // example above.
                        bool truncated = limitText(ref nodeTextLength);
                        string valueString = mySubText.Substring(textStart, nodeTextLength);
                        valueString = ResolveDtdEntites(regEntityDtdReference, valueString, dtdEntityResolver);
                        valueString = XPathEditor.UnescapeXmlChars(valueString, regCharacterReference);
                        // save it
                        if (doSaveText)
                        {
                            sb.Append(valueString);
                            limitReached = truncated;
                        }
                        else saveTextNode(valueString, textStart + posDif, myElEnd + posDif, childElementIndex, truncated);

                    }
                }
            }
			
                // From here on childElementIndex numbers the text runs between children, so they
                // become text()[1], text()[2] and so on.
                childElementIndex = 0;

				// Children are parsed one level deeper, so the top element's own comments and PIs
				// are met at level 2.
				recLevel++;

                int firstChildPos = -1;
				foreach (int docNodesIndex in startElement.Children)
				{
					try
					{
						childNodeIndex++;
						AllNodes myChild = docNodes[docNodesIndex];
						// The gap between the end of the previous child (or of the start tag) and
						// this child's start becomes a text run when it is positive.
						int lastRelEnd = lastAddedTextEnd - relStart;
						int myRelStart = myChild.Start - relStart;
						int difference = myRelStart - lastRelEnd;
						if ( difference > 0 )
						{
                            // Set only when text comes before the first child; the merged value
                            // saved for a trailing CDATA child starts here, and otherwise it stays
                            // -1.
                            if (childNodeIndex == 0)
                                firstChildPos = lastRelEnd + posDif;

							childElementIndex++;
							string textNode = mySubText.Substring( lastRelEnd, difference );
							textNode = ResolveDtdEntites( regEntityDtdReference, textNode, dtdEntityResolver );
							textNode = XPathEditor.UnescapeXmlChars( textNode, regCharacterReference );
							// Text before a CDATA child is buffered in sbText together with the
							// CDATA content; text before any other child clears the buffer and is
							// saved by itself.
							if ( myChild.Type != AllNodes.NodeType.CDATA )
							{
								sbText.Length = 0;
                                if (doSaveText) sb.Append(textNode);
                                else saveTextNode(textNode, lastRelEnd + posDif, myRelStart + posDif, childElementIndex, false);
							}
							else sbText.Append( textNode );
						}


						// Each child element is parsed into its own builder; at level 1 the result
						// becomes its sub-element row, and at deeper levels it joins this text,
						// where a child that was cut ends this call early with true.
						if ( myChild.Type == AllNodes.NodeType.Element )
						{
							StringBuilder childText = new StringBuilder();
							bool childLimitReached = ParseElementNode( myChild, ref childText, recLevel );
							string elementName = wholeText.Substring( myChild.Start + 1, myChild.NameLength );
							string valueString = childText.ToString();
							int inName;
							// No suffix when the name is unique and NameNumber is below 1;
							// otherwise the suffix is NameNumber + 1, so NameNumber 0 on a
							// repeated name gives name[1].
							if ( myChild.UniqueName && myChild.NameNumber < 1 ) inName = 0;
							else inName = myChild.NameNumber + 1;
							if ( doSaveText )
							{
								sb.Append( childText );
								if ( childLimitReached )
								{
									limitReached = true;
									return limitReached;
								}
							}
							else saveSubElement( valueString, elementName, inName, myChild.Start - startElement.Start,
								myChild.End - startElement.Start, childLimitReached );

						}
						else if ( myChild.Type == AllNodes.NodeType.Comment && recLevel == 2 )
						{
							// Only direct children of the top element are listed; 4 and 3 skip
							// '<!--' and '-->', and the saved range adds them back so it covers
							// the whole comment.
							int comStart = myChild.Start + 4;
							int comEnd = myChild.End - 3;
							comStart = comStart - relStart;
							comEnd = comEnd - relStart;
							string comment = mySubText.Substring( comStart, comEnd - comStart );
							saveComment( comment, comStart + posDif - 4, comEnd + posDif + 3 );
						}
                        else if (myChild.Type == AllNodes.NodeType.PI && recLevel == 2)
                        {
                            // Same for processing instructions at level 2, skipping the
                            // two-character '<?' and '?>'.
                            int piStart = myChild.Start + 2;
                            int piEnd = myChild.End - 2;
                            piStart = piStart - relStart;
                            piEnd = piEnd - relStart;
                            string pi = mySubText.Substring(piStart, piEnd - piStart);
                            savePi(pi, piStart + posDif - 2, piEnd + posDif + 2);
                        }
                        else if (myChild.Type == AllNodes.NodeType.CDATA)
                        {
                            // CDATA content at any level, without the 9-character '<![CDATA[' and
                            // 3-character ']]>', is buffered in sbText without reference
                            // resolving.
                            int piStart = myChild.Start + 9;
                            int piEnd = myChild.End - 3;
                            piStart = piStart - relStart;
                            piEnd = piEnd - relStart;
                            string pi = mySubText.Substring(piStart, piEnd - piStart);
                            sbText.Append(pi);
                        }
						// if this is the last child node
						if ( childNodeIndex + 1 == startElement.Children.Count )
						{
							int curNodeEnd = myChild.End - relStart;
							// For the last child, the text after it up to the end tag is found
							// with the same backward scan used for leaf elements.
							relEndTagOpen = startElement.End - (startElement.NameLength + 3);
							relEndTagOpen -= relStart; // adjust relative to parent
							ch = mySubText[relEndTagOpen];
							while ( ch != '<' && relEndTagOpen > 0 )
							{
								relEndTagOpen--;
								ch = mySubText[relEndTagOpen];
							}
							// When no '<' is found, continue also skips the lastAddedTextEnd
							// update below; this is the last child anyway.
							if ( ch != '<' ) continue; // this should never happen

                            int lastNodeTextLength = relEndTagOpen - curNodeEnd;
							// A trailing CDATA child flushes the buffer even when no text follows
							// it, saving the merged value from firstChildPos to the end tag;
							// otherwise the trailing run becomes the next text()[n].
							if ( lastNodeTextLength > 0 || ( lastNodeTextLength == 0 && myChild.Type == AllNodes.NodeType.CDATA ) )
							{
								string lastString = mySubText.Substring( curNodeEnd, lastNodeTextLength );
								lastString = ResolveDtdEntites( regEntityDtdReference, lastString, dtdEntityResolver );
								lastString = XPathEditor.UnescapeXmlChars( lastString, regCharacterReference );
								if ( myChild.Type == AllNodes.NodeType.CDATA )
								{
									sbText.Append( lastString );
									if ( doSaveText ) sb.Append( sbText.ToString() );
									else saveTextNode( sbText.ToString(), firstChildPos, relEndTagOpen + posDif, childElementIndex, false );
								}
								else
								{
									childElementIndex++;
									if ( doSaveText ) sb.Append( lastString );
									else saveTextNode( lastString, curNodeEnd + posDif, relEndTagOpen + posDif, childElementIndex, false );
								}
							}
						}
						// Moves the start of the next gap; an error above is swallowed and skips
						// this update, so the next gap is measured from the earlier end.
						lastAddedTextEnd = myChild.End;
					}
					catch
					{
					}
				} // end foreach element node loop
			

			return limitReached;
		}

		/// <summary>
		/// Replaces each '&amp;name;' hit whose name is a key in dtdList with its value; a name not
		/// in the list throws inside the try and stays as written.
		/// </summary>
		public static string ResolveDtdEntites( Regex regDtdEntityRef, string sourceText, Dictionary<string, string> dtdList )
		{
			MatchCollection mc = regDtdEntityRef.Matches( sourceText );
            OffsetPositions = new List<int[]>(mc.Count);
			string nodeText = sourceText;
			int itemCounter = mc.Count;
			// With a RightToLeft regex, later hits are replaced first, so each m.Index still
			// points into the unchanged start of nodeText.
			foreach ( Match m in mc )
			{
				try
				{
					itemCounter--;
					string nsTrim = m.Value.Substring( 1, m.Value.Length - 2 );
					string replacementString = dtdList[nsTrim];
					string nodeTextNoBracket = nodeText.Remove( m.Index, m.Value.Length );
                    int offsetStart = m.Index;
                    // A 4-character reference replaced by a 7-character value gives a length
                    // change of 3 and an end of m.Index + 7; entries are added in the order the
                    // regex returns hits.
                    int offsetLength = replacementString.Length - (nsTrim.Length + 2);
                    int offsetEnd = m.Index + replacementString.Length;
                    int[] offsetPos = { offsetStart, offsetLength, offsetEnd };
                    OffsetPositions.Add(offsetPos);
					nodeText = nodeTextNoBracket.Insert( m.Index, replacementString );
				}
				catch
				{
				}
			}
			return nodeText;
		}

		/// <summary>
		/// Collapses each whitespace run to one space and trims both ends, so '  a \n b ' becomes
		/// 'a b'; returns true when this changed the string, and callers store that as
		/// TextNodeNormalized.
		/// </summary>
		public bool normalizeSpace( ref string strText )
		{
			string strTextOriginal = strText;
			Regex reg = new Regex( @"\s+" );
			strText = reg.Replace( strText, " " );
			strText = Regex.Replace( strText, @"\n", " " );
			strText = strText.Trim();

			return strTextOriginal != strText;
		}

		public string ElementName
		{
			get{ return myElementName; }
		}

        /// <summary>
        /// An out-of-range index gives an empty item with positions -1 instead of throwing.
        /// </summary>
        public XmlAttItem this[int index]
        {
            get
            {
                try
                {
                    return myAttributes[index];
                }
                catch
                {
                    Debug.Print("error in attribute index!!!");
                    return new XmlAttItem();
                }
            }
        }

		public XmlAttItem this[string arrayName]
		{
			get
			{
				foreach ( XmlAttItem attItem in myAttributes )
				{
					if ( attItem.Name.Equals( arrayName ) )
					{
						return attItem;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// textPosition must be an offset from the element's '&lt;', like the item positions.
		/// Returns the first item in list order whose range holds it, with its list index, or null
		/// and -1.
		/// </summary>
		public XmlAttItem GetAttributePropsFromTextPos( int textPosition, out int listPosition )
		{
			bool found = false;
			listPosition = 0;
			foreach ( XmlAttItem att in myAttributes )
			{
				// Ranges of sub-elements, comments and PIs exclude their ends, while ranges of
				// attributes and text include both, so a shared boundary position can match the
				// neighbouring text item.
				if ( att.IsTag )
				{
					if ( textPosition > att.StartPosition && textPosition < att.EndPosition )
					{
						found = true;
						break;
					}
				}
				else
				{
					if ( textPosition >= att.StartPosition && textPosition <= att.EndPosition )
					{
						found = true;
						break;
					}
				}
				listPosition++;
			}
			if ( found ) return myAttributes[listPosition];
			else
			{
				listPosition = -1;
				return null;
			}
		}

        /// <summary>
        /// The same table that MyAttributeTable returns.
        /// </summary>
        public DataTable AttributeDataTable
        {
            get { return myAttributeTable; }
        }
	}
}
