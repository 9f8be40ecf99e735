/*
 * Tracks one XML node found in a RichTextBox's text. It records where the node starts (the index
 * of its '<'), where it ends, its name length, start-tag length, nesting level, element index,
 * parent and child indices, and an error state. The static helpers classify an edit:
 * IsUpdateRequired takes the node under the caret, the changed text and the colour at the caret on
 * key-down. It places the caret inside the node with GetNodeSubType and builds small text windows
 * around the change with GetAggStrings. It then returns an UpdateReason, and through out
 * parameters it gives an autocomplete kind, the completion text and whether the rich text must be
 * reset. The name checks are regex based, and CheckIndentSpaceCompleter copies the previous line's
 * leading spaces after a typed newline.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Data.SqlClient;

namespace XmlTester
{
    public partial class AllNodes : ICloneable
    {
        /// <summary>
        /// Set to -1 by the constructor and kept there until a caller assigns a namespace.
        /// </summary>
        private int namespaceId;
        /// <summary>
        /// Every node starts with this set to true in the constructor. IsUpdateRequired reads it
        /// together with ErrorType to decide between close-tag, root and couple-tag completions.
        /// </summary>
        private bool error;
        /// <summary>
        /// Set to -1 by the constructor until a caller assigns the node's own index.
        /// </summary>
        private int selfIndex;
        /// <summary>
        /// Defaults to true and changes only through UniqueName.
        /// </summary>
        private bool uniqueName = true;
        /// <summary>
        /// Comes from the constructor argument. In IsUpdateRequired, a node with this flag that is
        /// not a CDATA or PI body goes to the comment-specific branch ahead of the Element branch.
        /// </summary>
        private bool insideComment;
        /// <summary>
        /// Stays 0 until set, so StartTagEnd equals Start. For that reason GetNodeSubType can only
        /// report AttBlock once a positive length has been stored.
        /// </summary>
        private int startTagLength = 0;
        private NodeErrorType errorType;
        private bool isExternalDtdElement;

        public int NamespaceId
        {
            get { return namespaceId; }
            set { namespaceId = value; }
        }

        public bool Error
        {
            get { return error; }
            set { error = value; }
        }

        public int SelfIndex
        {
            get { return selfIndex; }
            set { selfIndex = value; }
        } 

        public bool InsideComment
        {
            get { return insideComment; }
            set { insideComment = value; }
        }

        /// <summary>
        /// Computed rather than stored, so it follows any later change to Start or StartTagLength.
        /// For example, Start 10 with StartTagLength 8 gives 18.
        /// </summary>
        public int StartTagEnd
        {
            get
            {
                return start + startTagLength;
            }
        }

        /// <summary>
        /// The constructor picks UnMatchedOpenTag for Element nodes and NotDefined for every other
        /// type. StartTagOpen is the value that unlocks the root and total-close-tag completions in
        /// IsUpdateRequired.
        /// </summary>
        public enum NodeErrorType
        {
            NotDefined = 0,
            StartTagOpen = 1,
            UnMatchedOpenTag = 2,
            None = 3,
            NotValidElementName = 4
        }

        public NodeErrorType ErrorType
        {
            get { return errorType; }
            set { errorType = value; }
        }

        /// <summary>
        /// Produced by GetNodeSubType. The character counts that separate Start, Body and End
        /// differ per node type, and the offsets noted on the members apply to elements.
        /// </summary>
        public enum SubType
        {
            Start = 0, //pos <= tag name length + 1
            End = 1, // pos >= tag end - tag name length - 1
            Body = 2, // other
            None = 3,
            AttBlock = 4,
            Unstarted = 5
        }

        /// <summary>
        /// The value IsUpdateRequired returns. none means no rework is needed: it is returned when
        /// neither text was inserted nor replaced, and as the last fallback. unspecified is also
        /// what any exception inside that method yields.
        /// </summary>
        public enum UpdateReason
        {
            none = 0,
            unspecified,
            newXml,
            rootXmlTagClose,
            foundCdata,
            nonValidAttName,
            attValueChar,
            notTagBodyOrElement,
            closePiTag,
            closeCommentTag,
            commentIndent,
            newElementTag,
            tagMarkerFound,
            followsCloseTag,
            piNameSpacer,
            firstTagChar,
            followsFwdSlash,
            withinDtd,
            elementNameInvalid,
            dtdIsComment,
            emptyElementChange,
            entityRef,
            closedElement,
            startElementTag,
            newLineBeforeClose,
            currentLineIndent
        }

        public bool IsExternalDtdElement
        {
            get { return isExternalDtdElement; }
            set { isExternalDtdElement = value; }
        }

        /// <summary>
        /// Start is stored one below nodeStart, so nodeStart is taken as one past the '&lt;'. For
        /// example, nodeStart 5 gives Start 4. End is set equal to Start, so a fresh node spans no
        /// text. Every node starts with Error true, and NameNumber, SelfIndex and NamespaceId start
        /// at -1.
        /// </summary>
        public AllNodes(int nodeStart, int nodeElIndex, NodeType nodeType, int nodeLevel, bool inInsideComment)
        {
            start = nodeStart - 1;
            nameNumber = -1;
            type = nodeType;
            level = nodeLevel;
            selfIndex = -1;
            namespaceId = -1;
            insideComment = inInsideComment;
            isExternalDtdElement = false;
            end = start;
            error = true;
            if(nodeType == NodeType.Element)
            {
                errorType = NodeErrorType.UnMatchedOpenTag;
            }
            else
            {
                errorType = NodeErrorType.NotDefined;
            }
            // Element and EmptyElement nodes keep the given element index as is. Every other node
            // type stores it minus one, so nodeElIndex 3 gives ElementIndex 2.
            if(type == XmlTester.AllNodes.NodeType.Element || type == AllNodes.NodeType.EmptyElement)
            {
                elementIndex = nodeElIndex;
            }
            else
            {
                elementIndex = nodeElIndex - 1; 
            }
        }

        #region types completer
        /// <summary>
        /// Decides whether the character just before selPos warrants an autocomplete. It only ever
        /// offers one when the node is an Element whose Body holds the caret and whose Error flag
        /// is still set. Otherwise it returns none, as it does for a null node or a caret below
        /// index 2.
        /// </summary>
        public static XmlEditor.CompleteType CheckForAutoComplete(RichTextBox rtbIn, int selPos, 
            ChangedText changedText, KeyValuePair<int, char> lastTypedChar, AllNodes inNode, AllNodes.SubType subType)
        {
            XmlEditor.CompleteType compType = XmlEditor.CompleteType.none;
            if (inNode == null)
            {
                return compType;
            }

            // The change position is made relative to ChangedText.Start. It is only used below to
            // choose where the character two back is read from.
            int changeStart = changedText.ChangeStart - changedText.Start;
            AllNodes.NodeType nodeType = inNode.Type;
            if (selPos < 2)
            {
                return compType;
            }
            char twoCharsBack = ' ';
            int typedCharIndex = lastTypedChar.Key;
            // The character two back is read from the text box unless both the relative change
            // start and the caret are at most 2. In that case it comes from the last typed
            // character when one is recorded (key above -1), and otherwise it stays a space. Since
            // selPos is at least 2 here, the text read at selPos - 2 never goes below index 0.
            if (changeStart > 2 || selPos > 2)
            {
                twoCharsBack = rtbIn.Text[selPos - 2];
            }
            else if (lastTypedChar.Key > -1)
            {
                twoCharsBack = lastTypedChar.Value;
            }
            char charNow = rtbIn.Text[selPos - 1];
            if (nodeType == AllNodes.NodeType.Element && subType == AllNodes.SubType.Body && inNode.Error)
            {
                // After a '>' with a newline typed, the result is afterNewLine. After a '>' with
                // any character other than '<', it is afterText. A '<' after '>' gives none,
                // because it starts a new tag.
                if (twoCharsBack == '>')
                {
                    if (charNow == '\n')
                    {
                        compType = XmlEditor.CompleteType.afterNewLine;
                    }
                    else if(charNow != '<')
                    {
                        compType = XmlEditor.CompleteType.afterText;
                    }
                }
            }
            return compType;
        }

        /// <summary>
        /// Returns true when the input holds any three-character run of the CDATA opener. The loop
        /// takes the seven windows at offsets 0 to 6 of the 9-character string, so for example
        /// "xTA[y" and "&lt;![" both match. This lets a partly typed or partly deleted opener be
        /// detected.
        /// </summary>
        public static bool HasCdataChars(string inStr)
        {
            string headStr = "<![CDATA[";
            for (int i = 0; i < 7; i ++ )
            {
                string headCheck = headStr.Substring(i, 3);
                if (inStr.Contains(headCheck))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Classifies an edit of the text around inNode. pos is treated as just past the change and
        /// offset as the length of the inserted text, so pos - offset is where the change begins.
        /// The checks run in a fixed order and the first match returns, so moving a branch changes
        /// which reason wins. Out values default to none, empty text and SubType.None, and any
        /// exception ends in unspecified with resetRtf true.
        /// </summary>
        public static UpdateReason IsUpdateRequired(AllNodes inNode, int offset, 
            int pos, 
            string newText, string replacedText, 
            ChangedText.Action actionType,
            RichTextBox inRtb,
            XmlEditor.TextColor keyDownColor,
            
            XmlEditor xmlEditor,
            string topElement,
            AllNodes firstUnMatchedTag,
            ref AllNodes parentElement,

            out AllNodes.SubType subType,
            out bool resetRtf,
            out XmlEditor.CompleteType autoCompleteType,
            out string compText)
        {            
            // The editor's record of the last typed character, with Key as its position and Value
            // as the character. Several completions need it to sit exactly at pos - offset.
            KeyValuePair<int, char> lastTypedChar = xmlEditor.LastTypedChar;
            UpdateReason updateReason = UpdateReason.none;
            compText = "";
            autoCompleteType = XmlEditor.CompleteType.none;
            subType = SubType.None;
            char myNewChar = '\0';
            string priorText = "";
            // True when the inserted text contains a '<'. Several later branches treat that as a
            // new tag marker.
            bool addsTag = newText.IndexOf('<') > -1;
            try
            {
                // While typing into a node with no NodePointer, this keeps the text from the
                // node's '<' up to where the change begins. The root-close check below takes the
                // element name from it.
                if (actionType == ChangedText.Action.type && inNode != null && inNode.NodePointer < 0)
                {
                    priorText  = inRtb.Text.Substring(inNode.Start, pos - offset - inNode.Start);
                }
                // The last inserted character is only taken for a typed, non-empty insertion.
                // Otherwise it stays '\0', which never matches the '>' tests below.
                if (actionType == ChangedText.Action.type && offset > 0 && newText != string.Empty)
                {
                    myNewChar = newText[newText.Length - 1];
                }
                // Assigned inside the try so that every return path below has a value. The catch
                // overrides it with true.
                resetRtf = false;
                if (inNode == null)
                {
                    subType = XmlTester.AllNodes.SubType.None;
                    return UpdateReason.newXml;
                }
                if (newText == "" && replacedText == "")
                {
                    return UpdateReason.none;
                }

                if (keyDownColor == XmlEditor.TextColor.brown || keyDownColor == XmlEditor.TextColor.blue)
                {
                    char newElNameChar = '\0';
                    // Finds the first character of the name being typed: the character after the
                    // last '<' in priorText, or failing that the character after the node's own
                    // '<' in the text box.
                    int newElNameStart = priorText.LastIndexOf('<');
                    if (newElNameStart > -1 && newElNameStart + 1 < priorText.Length)
                    {
                        newElNameChar = priorText[newElNameStart + 1];
                    }
                    else if (inNode.Start + 1 < inRtb.TextLength)
                    {
                        newElNameChar = inRtb.Text[inNode.Start + 1];
                    }
                    // Closing the start tag of a still-open, childless element whose name begins
                    // with a letter or underscore asks for a root completion. compText is the
                    // first word of priorText without its '<', so "<root a='1'" gives "root".
                    if (inNode.type == AllNodes.NodeType.Element
                        && inNode.ErrorType == AllNodes.NodeErrorType.StartTagOpen && inNode.Children.Count == 0 
                        && inNode.NodePointer < 0 && actionType == ChangedText.Action.type && myNewChar == '>'
                        && (Char.IsLetter(newElNameChar) || newElNameChar == '_'))
                    {
                        if (priorText != "")
                        {
                            compText = priorText.Split(new char[] { '\n', ' ', '\t' })[0].Substring(1);
                        }
                        else
                        {
                        }
                        autoCompleteType = XmlEditor.CompleteType.root;
                        return UpdateReason.rootXmlTagClose;
                    }
                    else if(keyDownColor == XmlEditor.TextColor.blue && !addsTag)
                    {
                        if (newText.IndexOf('"') > -1 || newText.IndexOf('\'') > -1)
                        {
                            return UpdateReason.attValueChar;
                        }
                    }
                }
                // The window reads below need two characters before the change and two after pos.
                // Carets under 3, and carets whose pos + 2 is not below TextLength, leave early.
                // For example, with length 10 and pos 8, 10 is not below 10, so the end-of-text
                // path is taken.
                if (pos < 3)
                {
                    return UpdateReason.unspecified;
                }
                else if(pos + 2 < inRtb.TextLength)
                {
                }
                else
                {
                    // At the very end of the text, typing '/' right where '<' was just typed
                    // offers to close the top element, whose name arrives in topElement.
                    if (lastTypedChar.Value == '<' && lastTypedChar.Key == pos - offset && newText == "/")
                    {
                        autoCompleteType = XmlEditor.CompleteType.closeRootTag;
                        compText = topElement;
                        return UpdateReason.newElementTag;
                    }
                    return UpdateReason.unspecified;
                }
                AllNodes.NodeType nodeType = inNode.Type;
                // The sub-type is measured at the position where the change begins, not at the
                // caret.
                subType = AllNodes.GetNodeSubType(inNode, pos - offset);
                string beforeString = "";
                string afterString = "";
                int myOffset = offset;

                // For a backspace the three characters below are read around pos itself, not
                // around the change start.
                if (actionType == ChangedText.Action.back)
                {
                    myOffset = 0;
                }
                char charNow = inRtb.Text[pos - myOffset];
                char twoCharsBack = inRtb.Text[pos - myOffset - 2];
                char oneCharBack = inRtb.Text[pos - myOffset - 1];
                AllNodes.GetAggStrings(offset, pos, newText, replacedText, 
                    actionType, inRtb, ref beforeString, ref afterString);
                // The "x" separator keeps a pattern from forming across the boundary of the two
                // windows. For example, a beforeString ending "]]" and an afterString starting ">"
                // do not make "]]>" in between.
                string  between = beforeString + "x" + afterString;
                // With red at key-down, a '>' typed straight after '/' reports a closed element.
                // An empty newText here makes the index throw, and the catch turns that into
                // unspecified.
                if (keyDownColor == XmlEditor.TextColor.red && newText[0] == '>' && oneCharBack == '/')
                {
                    return UpdateReason.closedElement;
                }
                else if (keyDownColor == XmlEditor.TextColor.red && newText.IndexOfAny(new char[] { '<', '>' }) < 0
                    && !(newText == "/" && pos - offset == inNode.StartTagEnd - 1))
                {
                    if (HasCdataChars(between))
                    {
                        resetRtf = true;
                        return UpdateReason.foundCdata;
                    }

                    // Typing '=' where the window before holds no quote asks for a pair of quotes
                    // as the attribute value. The returned reason is entityRef.
                    if (newText == "=" && beforeString.IndexOfAny(new char[] { '"', '\'' }) < 0
                        && actionType == ChangedText.Action.type)
                    {
                        autoCompleteType = XmlEditor.CompleteType.attValueQuotes;
                        compText = "\"\"";
                        return UpdateReason.entityRef;
                    }
                    else if ((actionType == ChangedText.Action.back || actionType == ChangedText.Action.delete)
                        && newText.IndexOfAny(new char[] { ' ', '\t', '\n' }) > -1
                        && (actionType == ChangedText.Action.back
                            && pos <= inNode.Start + 1 + inNode.NameLength))
                    {
                        return UpdateReason.currentLineIndent;
                    }
                    else if(!AllNodes.IsValidAttNamePart(newText))
                    {
                        if (newText == "/" && pos == inNode.End)
                        {
                            autoCompleteType = XmlEditor.CompleteType.closeEmptyElement;
                            return UpdateReason.emptyElementChange;
                        }
                        return UpdateReason.nonValidAttName;
                    }
                }
                else if (keyDownColor == XmlEditor.TextColor.maroon)
                {
                    if (HasCdataChars(between))
                    {
                        resetRtf = true;
                        return UpdateReason.foundCdata;
                    }
                    else if (newText.IndexOfAny(new char[] { '<', '\'', '"' }) > -1)
                    {
                        return UpdateReason.attValueChar;
                    }
                    // The indent completion is prepared before the returns below, so a newline
                    // here carries indentSpaces along with currentLineIndent.
                    AllNodes.CheckIndentSpaceCompleter(pos, newText, inRtb, actionType, 
                        ref autoCompleteType, ref compText);
                    if (newText == '\n'.ToString())
                    {
                        return UpdateReason.currentLineIndent;
                    }
                    else if (newText.IndexOfAny(new char[] { '&', ';' }) > -1)
                    {
                        return UpdateReason.entityRef;
                    }
                }
                else if(keyDownColor == XmlEditor.TextColor.piBlue
                    && newText.IndexOf('>') > -1)
                {
                    // A PI close at text index 0 is reported as piNameSpacer instead of
                    // closePiTag.
                    if (inNode.Start == 0)
                    {
                        return UpdateReason.piNameSpacer;
                    }
                    return UpdateReason.closePiTag;
                }
                else if(nodeType != AllNodes.NodeType.Element && subType != AllNodes.SubType.Body)
                {
                    return UpdateReason.notTagBodyOrElement;
                }
                else if(nodeType == AllNodes.NodeType.CDATA && subType == AllNodes.SubType.Body)
                {
                    // Inside a CDATA body, typing its closing marker means the coloured text must
                    // be rebuilt.
                    if (between.Contains("]]>"))
                    {
                        resetRtf = true;
                        return UpdateReason.foundCdata;
                    }
                    // Start + 9 is the first character after the 9-character "<![CDATA[" opener
                    // measured from the '<', so an edit right there reports foundCdata.
                    if (pos - offset == inNode.Start + 9)
                    {
                        return UpdateReason.foundCdata;
                    }
                    AllNodes.CheckIndentSpaceCompleter(pos, newText, inRtb, actionType, 
                        ref autoCompleteType, ref compText);

                    return UpdateReason.none;
                }
                else if(nodeType == AllNodes.NodeType.PI)
                {
                    if (between.Contains("?>"))
                    {
                        resetRtf = true;
                        return UpdateReason.closePiTag;
                    }
                    else if (actionType != ChangedText.Action.type)
                    {
                        if (newText.IndexOf('?') > -1)
                        {
                            return UpdateReason.newElementTag;
                        }
                    }
                    else
                    {
                        if (newText.IndexOfAny(new char[] { ' ', '\n', '?'}) > -1
                            && subType == AllNodes.SubType.Body)
                        {
                            return UpdateReason.piNameSpacer;
                        }
                        AllNodes.CheckIndentSpaceCompleter(pos, newText, inRtb, actionType, ref autoCompleteType, ref compText);
                        return UpdateReason.none;
                    }
                }
                else if(inNode.InsideComment)
                {
                    if (between.Contains("-->"))
                    {
                        resetRtf = true;
                        return UpdateReason.closeCommentTag;
                    }
                    if (newText.IndexOfAny(new char[] { '<', '>', '\n', '/' }) > -1)
                    {
                        AllNodes.CheckIndentSpaceCompleter(pos, newText, inRtb, actionType, ref autoCompleteType, ref compText);
                        return UpdateReason.commentIndent;
                    }
                }
                else if(nodeType == AllNodes.NodeType.Comment && subType == AllNodes.SubType.Body)
                {
                    if (between.Contains("-->"))
                    {
                        resetRtf = true;
                        return UpdateReason.closeCommentTag;
                    }
                    // Start + 4 is the first character after "<!--", so an edit right after the
                    // opener is treated like a comment close.
                    if (pos - offset == inNode.Start + 4)
                    {
                        return UpdateReason.closeCommentTag;
                    }
                    if (newText.IndexOfAny(new char[] { '<', '>', '\n', '/' }) > -1)
                    {
                        return UpdateReason.commentIndent;
                    }
                    return UpdateReason.none;
                }
                else if (nodeType == AllNodes.NodeType.Element)
                {
                    bool endTagSlash = false;
                    bool afterOpenSlash = false;
                    // A '/' typed in an end tag (blue) or start tag (brown) normally offers an
                    // empty-element change. beforeString[2] is the first replaced character, or
                    // text[pos] when nothing was replaced. When that is '>', this completion is
                    // skipped.
                    if (actionType == ChangedText.Action.type && newText == "/")
                    {
                        if ((subType == AllNodes.SubType.End && keyDownColor == XmlEditor.TextColor.blue)
                            || (subType == AllNodes.SubType.Start && keyDownColor == XmlEditor.TextColor.brown))
                        {
                            if (beforeString[2] == '>')
                            {
                            }
                            else
                            {
                                autoCompleteType = XmlEditor.CompleteType.closeEmptyElement;
                                return UpdateReason.emptyElementChange;
                            }
                        }
                    }
                    // Marks a change that begins at the first character after the node's '<'.
                    if (pos - offset == inNode.Start + 1)
                    {
                        afterOpenSlash = true;
                    }
                    // Editing a name inside the start or end tag of a matched element, or of a
                    // nameless one, with plain name characters asks for coupleTag, so the paired
                    // tag name can follow the edit.
                    if ((subType == AllNodes.SubType.Start || subType == AllNodes.SubType.End)
                        && ((!inNode.Error || inNode.NameLength == 0) && inNode.ErrorType != AllNodes.NodeErrorType.StartTagOpen)
                        && newText.IndexOfAny(new char[] { '/', ' ', '\t', '\n', '<', '>', '!', '?'}) < 0
                        && AllNodes.IsValidElementNamePart(newText))
                    {
                        autoCompleteType = XmlEditor.CompleteType.coupleTag;
                        return UpdateReason.currentLineIndent;
                    }
                    if (keyDownColor == XmlEditor.TextColor.black
                        || keyDownColor == XmlEditor.TextColor.blue
                        || keyDownColor == XmlEditor.TextColor.entityRef)
                    {
                        if (actionType == ChangedText.Action.type)
                        {
                            endTagSlash = false;
                            // A pasted run ending "</", or a lone '/' typed where '<' was just
                            // typed, counts as starting an end tag.
                            if (newText.Length > 1)
                            {
                                endTagSlash = newText.EndsWith("</");
                            }
                            else if(newText == "/")
                            {
                                endTagSlash = lastTypedChar.Key == pos - offset && lastTypedChar.Value == '<';
                            }
                            // This reads parentElement.ErrorType, so a null parent throws here and
                            // the catch returns unspecified. The close-tag name is topElement
                            // while the node's start tag is still open, and otherwise the node's
                            // own name from the text.
                            if (endTagSlash && inNode.Error 
                                && (inNode.ErrorType == AllNodes.NodeErrorType.StartTagOpen 
                                    || inNode.errorType == AllNodes.NodeErrorType.UnMatchedOpenTag)
                                && parentElement.ErrorType == AllNodes.NodeErrorType.UnMatchedOpenTag)
                            {
                                string testName;
                                if (inNode.ErrorType == AllNodes.NodeErrorType.StartTagOpen)
                                {
                                    testName = topElement;
                                }
                                else
                                {
                                    testName = inRtb.Text.Substring(inNode.Start + 1, inNode.NameLength);
                                }
                                if (AllNodes.IsValidElementName(testName))
                                {
                                    compText = testName;
                                    autoCompleteType = XmlEditor.CompleteType.closeTag;
                                    return UpdateReason.newElementTag;
                                }

                            }
                            else if (charNow == '<' && newText.IndexOf('>') == -1 && afterString[3] == '\n')
                            {
                                return UpdateReason.startElementTag;
                            }
                            else if (charNow == '<')
                            {
                                return UpdateReason.tagMarkerFound;
                            }
                            else if (afterOpenSlash && newText.IndexOf('>') == -1 
                                && (Char.IsLetter(charNow) || charNow == '_'))
                            {
                                return UpdateReason.startElementTag;
                            }
                            else if (oneCharBack == '>' && !inNode.Error && newText == "\n" && afterString.EndsWith(">\n</"))
                            {
                                autoCompleteType = XmlEditor.CompleteType.middelNewLine;
                            }
                            else
                            {
                                if (newText.EndsWith(">\n") && afterString.EndsWith("</"))
                                {
                                    autoCompleteType = XmlEditor.CompleteType.middelNewLine;
                                    return UpdateReason.closedElement;
                                }
                                // A '?' right after a just-typed '<', or an inserted "<?", asks
                                // for the PI close to be completed.
                                if (lastTypedChar.Value == '<' && newText == "?" && lastTypedChar.Key == pos - offset
                                    || newText.Contains("<?"))
                                {
                                    autoCompleteType = XmlEditor.CompleteType.closePi;
                                    return UpdateReason.piNameSpacer;
                                }
                                else if (newText == "--" && beforeString.StartsWith("<!"))
                                {
                                    autoCompleteType = XmlEditor.CompleteType.closeComment;
                                    return UpdateReason.piNameSpacer;
                                }
                                else if (lastTypedChar.Value == '-' && newText == "-" && lastTypedChar.Key == pos - offset
                                    && beforeString.StartsWith("!-"))
                                {
                                    // For a second '-' after "!-", the character three before the
                                    // change start must be '<' to complete a comment.
                                    if (pos - offset - 3 < inRtb.TextLength)
                                    {
                                        char nextChar = inRtb.Text[pos - offset - 3];
                                        if (nextChar == '<')
                                        {
                                            autoCompleteType = XmlEditor.CompleteType.closeComment;
                                            return UpdateReason.piNameSpacer;
                                        }
                                    }
                                }
                                else if (lastTypedChar.Value == 'A' && newText == "[" && lastTypedChar.Key == pos - offset
                                    && beforeString.StartsWith("TA"))
                                {
                                    // A '[' after "TA" offers the full CDATA close when the nine
                                    // characters ending at pos spell the opener. It offers the
                                    // partial close when the three characters ending at pos are
                                    // "<![".
                                    if (pos - 9 > 0)
                                    {
                                        string cdataStart = inRtb.Text.Substring(pos - 9, 9);
                                        if (cdataStart == "<![CDATA[")
                                        {
                                            autoCompleteType = XmlEditor.CompleteType.closeCdata;
                                            return UpdateReason.piNameSpacer;
                                        }
                                        cdataStart = inRtb.Text.Substring(pos - 3, 3);
                                        if (cdataStart == "<![")
                                        {
                                            autoCompleteType = XmlEditor.CompleteType.closeCdataPart;
                                            return UpdateReason.piNameSpacer;
                                        }
                                    }
                                }
                                else if (lastTypedChar.Value == '!' && newText == "[" && lastTypedChar.Key == pos - offset
                                    && beforeString.StartsWith("<!"))
                                {
                                    autoCompleteType = XmlEditor.CompleteType.closeCdataPart;
                                    return UpdateReason.piNameSpacer;
                                }
                                else if (newText[0] == '<' && newText[newText.Length - 1] == '>')
                                {
                                    return UpdateReason.newElementTag;
                                }
                                else if(afterString.EndsWith("</") && newText != ">\n"
                                    && inRtb.Text.Substring(pos, 2) == "</")
                                {
                                    return UpdateReason.currentLineIndent;
                                }
                            }
                        }
                        // Any CDATA fragment around the change forces a new element scan. This
                        // check runs for every action, not only for typing.
                        if (between.Contains("CDATA") || between.Contains("TA["))
                        {
                            return UpdateReason.foundCdata;
                        }
                        else if (beforeString.EndsWith("</") && newText.IndexOf('\n') > -1)
                        {
                            return UpdateReason.newLineBeforeClose;
                        }
                        if (oneCharBack == '<' && actionType == ChangedText.Action.type)
                        {
                            if (charNow == '!')
                            {
                                return UpdateReason.startElementTag;
                            }
                            return UpdateReason.newElementTag;
                        }
                        else if (actionType == ChangedText.Action.back && oneCharBack == '\n' 
                            && charNow == '<' && newText.IndexOfAny(new char[] { '<', '>' }) == -1
                            && afterString[3] == '/')
                        {
                            return UpdateReason.currentLineIndent;
                        }
                        // New tag markers return tagMarkerFound unless the colour is brown or
                        // blue, which instead fall through to the tag-name checks below.
                        if (addsTag || newText.Contains(">"))
                        {
                            if (keyDownColor == XmlEditor.TextColor.brown
                                || keyDownColor == XmlEditor.TextColor.blue)
                            {
                            }
                            else
                            {
                                return UpdateReason.tagMarkerFound;
                            }
                        }
                        else if (newText.IndexOfAny(new char[] { '&', ';' }) > -1)
                        {
                            return UpdateReason.entityRef;
                        }
                        else if(keyDownColor == XmlEditor.TextColor.entityRef)
                        {
                            if (newText.IndexOfAny(new char[] { ' ', '\n', '\t' }) > -1)
                            {
                                return UpdateReason.entityRef;
                            }
                        }
                        // A backspace or delete that touches '&' or ';' in either window may split
                        // or join an entity reference.
                        if (actionType == ChangedText.Action.back || actionType == ChangedText.Action.delete)
                        {
                            if (between.IndexOfAny(new char[] { '&', ';' }) > -1)
                            {
                                return UpdateReason.entityRef;
                            }
                        }
                    }
                    if (keyDownColor == XmlEditor.TextColor.brown
                        || keyDownColor == XmlEditor.TextColor.blue
                        || keyDownColor == XmlEditor.TextColor.red)
                    {
                        if (keyDownColor == XmlEditor.TextColor.brown 
                            && (subType == AllNodes.SubType.Body
                            || subType == AllNodes.SubType.End)
                            && (myNewChar == '>' || newText.EndsWith(">\n")))
                        {
                            // Up to 30 characters are searched backwards from the caret for the
                            // '<' of the tag just closed. The count drops to the number of
                            // characters left after the caret when fewer remain.
                            int distToRead = 30;
                            if (!(inRtb.SelectionStart + distToRead < inRtb.TextLength))
                            {
                                distToRead = inRtb.TextLength - inRtb.SelectionStart;
                            }
                            if (distToRead > 0)
                            {
                                // checkingFor is the index just after the '<' found, or 0 when no
                                // '<' is found.
                                int checkingFor = inRtb.Text.LastIndexOf('<', inRtb.SelectionStart, distToRead) + 1;
                                if (checkingFor > -1)
                                {
                                    string totalElementName = "";
                                    XmlEditor.CompleteType ct;
                                    // The name runs from after the '<' to just before the '>', or
                                    // before ">\n" in the newline case. For example, with '<' at
                                    // 15, "item" at 16 to 19 and the caret at 21, the length is 21
                                    // - 16 - 1 = 4, which gives "item".
                                    if (myNewChar == '>')
                                    {
                                        ct = XmlEditor.CompleteType.totalCloseTag;
                                        totalElementName = inRtb.Text.Substring(checkingFor, inRtb.SelectionStart - checkingFor - 1);
                                    }
                                    else
                                    {
                                        ct = XmlEditor.CompleteType.totalCloseTagNL;
                                        totalElementName = inRtb.Text.Substring(checkingFor, inRtb.SelectionStart - checkingFor - 2);
                                    }
                                    if (AllNodes.IsValidElementName(totalElementName))
                                    {
                                        compText = totalElementName;
                                        autoCompleteType = ct;
                                        return UpdateReason.closedElement;
                                    }
                                }
                            }
                        }
                        else if (myNewChar == '>'
                            && inNode.Error && inNode.ErrorType == AllNodes.NodeErrorType.StartTagOpen
                            && actionType == ChangedText.Action.type
                            && (pos == inNode.End || lastTypedChar.Key + 1 == pos
                            || lastTypedChar.Key == pos || lastTypedChar.Key + 2 == pos))
                        {
                            string elementName = "";
                            string elementEndName = "";
                            int parentEnd = -1;
                            try
                            {
                                // The name is re-measured from after '<' to the first whitespace
                                // or '>', and the node's NameLength is overwritten with the
                                // result. Failures in these lookups are swallowed and leave the
                                // strings empty.
                                int spacePos = inRtb.Text.IndexOfAny(new char[] { ' ', '\n', '\t', '>' }, inNode.Start + 1);
                                inNode.NameLength = spacePos - (inNode.Start + 1);
                                elementName = inRtb.Text.Substring(inNode.Start + 1, inNode.NameLength);
                                if (inNode.End + 2 + inNode.NameLength < inRtb.TextLength)
                                {
                                    // Reads what would be the name of an end tag that starts two
                                    // characters after End, so an existing matching end tag can be
                                    // spotted.
                                    elementEndName = inRtb.Text.Substring(inNode.End + 3, inNode.NameLength);
                                }
                                if (parentElement != null)
                                {
                                    parentEnd = parentElement.End - (parentElement.NameLength + 1);
                                }
                            }
                            catch
                            {

                            }
                            // No completion is offered for a self-closing start tag, or when an
                            // end tag with the same name already follows and does not coincide
                            // with the parent's closing position.
                            if (elementName[elementName.Length - 1] == '/' ||
                                (elementEndName == elementName && parentEnd != inNode.End + 2))
                            {
                            }
                            else if (AllNodes.IsValidElementName(elementName))
                            {
                                compText = elementName;
                                autoCompleteType = XmlEditor.CompleteType.totalCloseTag;
                                return UpdateReason.closedElement;
                            }
                        }
                        if (newText == "/" && !inNode.Error &&
                            actionType == ChangedText.Action.type && pos == inNode.StartTagEnd)
                        {
                            try
                            {
                                // startChars is the span from StartTagEnd - 1 to End. The text
                                // between the start tag and the last '<' before the end tag's name
                                // is examined, and if it is blank, the element is turned into an
                                // empty element with compText holding startChars spaces.
                                int startChars = inNode.End - (inNode.StartTagEnd - 1);
                                int lastCharCount = inRtb.Text.Substring(inNode.StartTagEnd, startChars - inNode.NameLength).LastIndexOf('<');
                                string theText = inRtb.Text.Substring(inNode.StartTagEnd + 1, lastCharCount - 1);
                                if (theText.Trim() == string.Empty)
                                {
                                    autoCompleteType = XmlEditor.CompleteType.emptyElementChange;
                                    compText = new string(' ', startChars);
                                    return UpdateReason.emptyElementChange;
                                }
                            }
                            catch
                            {

                            }
                        }
                        if (addsTag || newText.IndexOf('/') > -1)
                        {
                            return UpdateReason.newElementTag;
                        }
                        else if (actionType == ChangedText.Action.type && oneCharBack == '!' && newText == "-")
                        {
                            return UpdateReason.startElementTag;
                        }
                    }
                    // Deleting next to a newline when "</" starts right after pos re-indents the
                    // end tag's line. afterString's characters 2 and 3 are the first two after
                    // pos.
                    if (keyDownColor == XmlEditor.TextColor.black && actionType == ChangedText.Action.delete && oneCharBack == '\n'
                        && newText.IndexOfAny(new char[] { '<', '>' }) == -1 && afterString.Substring(2, 2) == "</")
                    {
                        return UpdateReason.currentLineIndent;
                    }
                    // Any markup opener or closer fragment around the change means CDATA, comment
                    // or PI boundaries may have moved, so the colouring is reset.
                    if (between.Contains("<!") || between.Contains("<?") || between.Contains("]]") || between.Contains("]>")
                        || between.Contains("!-"))
                    {
                        resetRtf = true;    // this is the cdata or comment start                        
                        return UpdateReason.tagMarkerFound;
                    }
                    if (addsTag || newText.Contains(">"))
                    {
                        return UpdateReason.tagMarkerFound;
                    }
                    if (between.Contains("?>") || between.Contains("]>") || between.Contains("->"))
                    {
                        return UpdateReason.tagMarkerFound;
                    }
                    // Text right after a '>' is either a new line, which needs indentation, or
                    // content following a tag.
                    if (oneCharBack == '>')
                    {
                        if (newText.IndexOf('\n') > -1)
                        {
                            return UpdateReason.currentLineIndent;
                        }
                        return UpdateReason.followsCloseTag;
                    }
                    // Whitespace around a change in blue text splits the tag's content, which is
                    // reported as piNameSpacer.
                    if (keyDownColor == XmlEditor.TextColor.blue && Regex.IsMatch(between, @"\s"))
                    {
                        return UpdateReason.piNameSpacer;
                    }
                    if (afterOpenSlash)
                    {
                        return UpdateReason.firstTagChar;
                    }
                    else if (oneCharBack == '/')
                    {
                        return UpdateReason.followsFwdSlash;
                    }
                    // In brown text, a preceding character that cannot belong to a name (not a
                    // letter, digit, ':', '_' or '.') invalidates the name. Whitespace exactly at
                    // the end of the name instead means an attribute is starting.
                    if (keyDownColor == XmlEditor.TextColor.brown && !Char.IsLetterOrDigit(oneCharBack) && 
                        oneCharBack != ':' && oneCharBack != '_' && oneCharBack != '.')
                    {
                        if (pos - offset == inNode.Start + 1 + inNode.NameLength && Char.IsWhiteSpace(oneCharBack))
                        {
                            return UpdateReason.nonValidAttName;
                        }
                        return UpdateReason.elementNameInvalid;
                    }
                    // Whitespace typed in brown text anywhere but right after the name, or
                    // whitespace removed, only needs the line's indent recomputed.
                    if (keyDownColor == XmlEditor.TextColor.brown && newText.IndexOfAny(new char[] { ' ', '\n', '\t' }) > -1)
                    {
                        if (actionType == ChangedText.Action.back || actionType == ChangedText.Action.delete)
                        {
                            return UpdateReason.currentLineIndent;
                        }
                        else if(pos - offset != inNode.Start + 1 + inNode.NameLength)
                        {
                            return UpdateReason.currentLineIndent;
                        }
                    }
                }
                else if (nodeType == AllNodes.NodeType.DTD && subType == AllNodes.SubType.Body)
                {
                    // Comment or markup openers inside a DTD body are reported as dtdIsComment
                    // before the CDATA check.
                    if (between.Contains("--") || between.Contains("<!"))
                    {
                        return UpdateReason.dtdIsComment;
                    }
                    if (HasCdataChars(between))
                    {
                        resetRtf = true;
                        return UpdateReason.foundCdata;
                    }
                    if (between.Contains("]>"))
                    {
                        return UpdateReason.newElementTag;
                    }
                    AllNodes.CheckIndentSpaceCompleter(pos, newText, inRtb, actionType, ref autoCompleteType, ref compText);
                }
                else if (nodeType == AllNodes.NodeType.Element && subType == AllNodes.SubType.Unstarted)
                {
                    return UpdateReason.newElementTag;
                }
                else if (nodeType == AllNodes.NodeType.Element && subType == AllNodes.SubType.AttBlock)
                {
                    return UpdateReason.attValueChar;
                }
                else if (subType == AllNodes.SubType.None)
                {
                    return UpdateReason.unspecified;
                }                
                // Final fallback when no branch returned. Black text gets the newline indent
                // completion, while brown, blue and red text report currentLineIndent.
                if (keyDownColor == XmlEditor.TextColor.black)
                {
                    AllNodes.CheckIndentSpaceCompleter(pos, newText, inRtb, actionType, ref autoCompleteType, ref compText);
                    if (newText == '\n'.ToString())
                    {
                        return UpdateReason.currentLineIndent;
                    }
                }
                else if (keyDownColor == XmlEditor.TextColor.brown 
                    || keyDownColor == XmlEditor.TextColor.blue)
                {
                    return UpdateReason.currentLineIndent;
                }
                else if (keyDownColor == XmlEditor.TextColor.red)
                {
                    return UpdateReason.currentLineIndent;
                }
                return UpdateReason.none;
            }
            catch
            {
                resetRtf = true;
                return UpdateReason.unspecified;
            }
        }

        /// <summary>
        /// Only acts on a single typed newline. It counts the spaces that open the line holding pos
        /// - 1, looking back at most 100 characters, and offers that many spaces as indentSpaces.
        /// Tabs are not counted. Nothing is offered when that line is longer than the window has
        /// room for, or when it is empty.
        /// </summary>
        private static void CheckIndentSpaceCompleter(int pos, string newText, 
            RichTextBox inRtb, ChangedText.Action actionType,
            ref XmlEditor.CompleteType autoCompleteType, ref string compText)
        {
            if (newText == "\n" && actionType == ChangedText.Action.type)
            {
                int startForChars = pos - 1;
                string searchForSpaces;
                // The window is the 100 characters before pos - 1, or everything before it when
                // fewer exist.
                if (startForChars > 100)
                {
                    searchForSpaces = inRtb.Text.Substring(startForChars - 100, 100);
                }
                else
                {
                    searchForSpaces = inRtb.Text.Substring(0, startForChars);
                }
                int nlChar = searchForSpaces.LastIndexOf('\n');
                if (nlChar > -1)
                {
                    int countStart = nlChar + 1;
                    int numberToCount = 0;
                    if (countStart < searchForSpaces.Length)
                    {
                        // Counts spaces from the start of that line and stops at the first other
                        // character or at the window's end. For example, a previous line "    <a>"
                        // gives four spaces.
                        while (searchForSpaces[countStart + numberToCount] == ' ')
                        {
                            numberToCount++;
                            if (!(countStart + numberToCount < searchForSpaces.Length))
                            {
                                break;
                            }
                        }
                        if (countStart > 0)
                        {
                            autoCompleteType = XmlEditor.CompleteType.indentSpaces;
                            compText = new string(' ', numberToCount);
                        }
                    }
                } 
            }
        }

        /// <summary>
        /// Builds two strings from the two characters before the change and the two after pos.
        /// beforeString stands for the text before the edit and afterString for the text after it.
        /// For example, with "abcXde" where X was just typed, pos 4 and offset 1: beforeString is
        /// "bcde" and afterString is "bcXde".
        /// </summary>
        private static void GetAggStrings(int offset, int pos, string newText, string replacedText, 
            ChangedText.Action actionType, RichTextBox inRtb, 
            ref string beforeString, ref string afterString)
        {
            if (actionType == ChangedText.Action.type)
            {
                beforeString = inRtb.Text.Substring(pos - (2 + offset), 2) + replacedText + inRtb.Text.Substring(pos, 2);
                afterString = inRtb.Text.Substring(pos - (2 + offset), 2) + newText + inRtb.Text.Substring(pos, 2);
            }
            else if (actionType == ChangedText.Action.back)
            {
                // For a backspace the prefix is taken one character further left, and newText
                // holds the removed text, so it appears only in beforeString.
                beforeString = inRtb.Text.Substring(pos - (3 + offset), 2) + newText + inRtb.Text.Substring(pos, 2);
                afterString = inRtb.Text.Substring(pos - (3 + offset), 2) + inRtb.Text.Substring(pos, 2);
            }
            else if (actionType == ChangedText.Action.delete)
            {
                beforeString = inRtb.Text.Substring(pos - (2 + offset), 2) + newText + inRtb.Text.Substring(pos, 2);
                afterString = inRtb.Text.Substring(pos - (2 + offset), 2) + inRtb.Text.Substring(pos, 2);
            }
        }

        /// <summary>
        /// True only when the whole string is one match of a word character followed by word
        /// characters, '-', ':' or '.', and it does not end with ':'. "a:b" passes, while "a:", "a
        /// b" and "-a" fail. \w also admits digits and underscore as the first character.
        /// </summary>
        public static bool IsValidElementName(string tagName)
        {
            bool returnValue = false;
            if (tagName == "")
            {
                return false;
            }
            MatchCollection mc = Regex.Matches(tagName, @"\w([\w\-\:\.])*");
            if (mc.Count == 1)
            {
                if (mc[0].Value == tagName)
                {
                    if (tagName[tagName.Length - 1] != ':')
                    {
                        returnValue = true;
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Like IsValidElementName, except that any character of the set may come first, so "-x"
        /// passes. Empty text and a trailing ':' are rejected.
        /// </summary>
        public static bool IsValidAttNamePart(string tagName)
        {
            bool returnValue = false;
            if (tagName == "")
            {
                return false;
            }
            MatchCollection mc = Regex.Matches(tagName, @"([\w\-\:\._])+");
            if (mc.Count == 1)
            {
                if (mc[0].Value == tagName)
                {
                    if (tagName[tagName.Length - 1] != ':')
                    {
                        returnValue = true;
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Same character set with no empty-string check. Empty text gives no match and is
        /// therefore rejected. A trailing ':' is allowed, so partial names such as "ns:" pass.
        /// </summary>
        public static bool IsValidElementNamePart(string tagName)
        {
            bool returnValue = false;
            MatchCollection mc = Regex.Matches(tagName, @"([\w\-\:\._])+");
            if (mc.Count == 1)
            {
                if (mc[0].Value == tagName)
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Fills the completion text with the node's name when that name lies wholly inside the
        /// text. If the completion text is still empty afterwards, the completion is cancelled.
        /// </summary>
        private static void UpdateCompleterText(AllNodes inNode, RichTextBox inRtb, 
            ref XmlEditor.CompleteType autoCompleteType, ref string compText)
        {
            if (inNode.NameLength > 0 && inNode.NameLength + inNode.Start + 1 < inRtb.TextLength)
            {
                compText = inRtb.Text.Substring(inNode.Start + 1, inNode.NameLength);
            }
            if (compText == string.Empty)
            {
                autoCompleteType = XmlEditor.CompleteType.none;
            }
        }

        /// <summary>
        /// Places a text position within a node's parts relative to its '&lt;' at Start. A node
        /// whose End is below 1 gives None, as does IsNull.
        /// </summary>
        public static SubType GetNodeSubType(AllNodes inNode, int pos)
        {
            SubType nodeSubType = SubType.None;
            int relativePos = pos - inNode.Start;
            if (inNode.End < 1)
            {
                return nodeSubType;
            }
            switch (inNode.Type)
            {
                case NodeType.Element:
                    if (inNode.NameLength < 1)
                    {
                        nodeSubType = SubType.Unstarted;
                    }
                    // Start covers the '<', the name and one character beyond it. For example,
                    // with Start 10 and NameLength 4, positions up to 15 are Start. The if-else
                    // chain always assigns a sub-type here.
                    if (relativePos - 1 <= inNode.NameLength)
                    {
                        nodeSubType = SubType.Start;
                    }
                    else if (pos >= inNode.End - 1 - inNode.NameLength)
                    {
                        nodeSubType = SubType.End;
                    }
                    else if (inNode.StartTagEnd > 0 && pos < inNode.StartTagEnd)
                    {
                        nodeSubType = SubType.AttBlock;
                    }
                    else
                    {
                        nodeSubType = SubType.Body;
                    }
                    break;
                case NodeType.Comment:
                    // The first four characters ("<!--") are Start, and the last characters before
                    // End are End.
                    if (relativePos < 4)
                    {
                        nodeSubType = SubType.Start;
                    }
                    else if (pos > inNode.End - 4)
                    {
                        nodeSubType = SubType.End;
                    }
                    else
                    {
                        nodeSubType = SubType.Body;
                    }
                    break;
                case NodeType.PI:
                    if (relativePos < 2)
                    {
                        nodeSubType = SubType.Start;
                    }
                    else if (pos > inNode.End - 2)
                    {
                        nodeSubType = SubType.End;
                    }
                    else
                    {
                        nodeSubType = SubType.Body;
                    }
                    break;
                case NodeType.DTD:
                    if (relativePos < 2)
                    {
                        nodeSubType = SubType.Start;
                    }
                    else if (relativePos > inNode.End - 2)
                    {
                        nodeSubType = SubType.End;
                    }
                    else
                    {
                        nodeSubType = SubType.Body;
                    }
                    break;
                case NodeType.EmptyElement:
                    // An empty element reports Start at every position, so IsUpdateRequired's
                    // notTagBodyOrElement check catches it.
                    nodeSubType = SubType.Start;
                    break;
                case NodeType.CDATA:
                    // The first nine characters ("<![CDATA[") are Start, and the characters from
                    // End - 2 on are End.
                    if (relativePos < 9)
                    {
                        nodeSubType = SubType.Start;
                    }
                    else if (pos > inNode.End - 3)
                    {
                        nodeSubType = SubType.End;
                    }
                    else
                    {
                        nodeSubType = SubType.Body;
                    }
                    break;
            }
            return nodeSubType;
        }

        #endregion

        public bool UniqueName
        {
            get { return uniqueName; }
            set { uniqueName = value; }
        }
        private int nodePointer;
        public int NodePointer
        {
            get { return nodePointer; }
            set { nodePointer = value; }
        }

        /// <summary>
        /// The name starts one character after the '&lt;' at Start and is NameLength long. Other
        /// node types return an empty string. allText must be the same text the positions were
        /// taken from.
        /// </summary>
        public string GetName(ref string allText)
        {
            if (type == NodeType.Element || type == AllNodes.NodeType.EmptyElement)
            {
                return allText.Substring(start + 1, nameLength);
            }
            else
            {
                return "";
            }
        }
        private int parentIndex;
        public int ParentIndex
        {
            get { return parentIndex; }
            set { parentIndex = value; }
        }
        /// <summary>
        /// Created lazily by AddChild and holds child node indices, not nodes.
        /// </summary>
        private List<int> children;

        public void AddChild(int i)
        {
            if (children == null)
            {
                children = new List<int>();
            }
            children.Add(i);
        }

        public int StartTagLength
        {
            get { return startTagLength; }
            set { startTagLength = value; }
        }

        /// <summary>
        /// When no child was added, this returns a new empty list on every call. Items added to
        /// that list are not kept, so children must go through AddChild.
        /// </summary>
        public List<int> Children
        {
            get
            {
                if (children != null)
                {
                    return children;
                }
                else
                {
                    return new List<int>(0);
                }
            }
        }

        private int start;
        public int Start
        {
            get { return start; }
            set { start = value; }
        }

        private int end;
        public int End
        {
            get { return end; }
            set { end = value; }
        }

        private int elementIndex;
        public int ElementIndex
        {
            get { return elementIndex; }
        }

        private int level;        
        public int Level
        {
            get { return level; }
        }

        /// <summary>
        /// Can be rewritten by IsUpdateRequired when it re-measures an open start tag's name.
        /// </summary>
        private int nameLength;
        public int NameLength
        {
            get { return nameLength; }
            set { nameLength = value; }
        }

        private int tagEnd;
        public int TagEnd
        {
            get { return tagEnd; }
            set { tagEnd = value; }
        }

        private int nameNumber;
        public int NameNumber
        {
            get { return nameNumber; }
            set { nameNumber = value; }
        }

        private NodeType type;
        internal NodeType Type
        {
            get { return type; }
            set { type = value; }
        }
        
        /// <summary>
        /// Tag is an alias with the same value as Element, so both names compare equal.
        /// </summary>
        public enum NodeType
        {
            Element,
            Comment,
            PI,
            DTD,
            EmptyElement,
            CDATA,
            IsNull,
            // an element's start tag
            Tag = Element
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The clone therefore shares the children list with
        /// the original, and AddChild on either one changes both once the list exists.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
