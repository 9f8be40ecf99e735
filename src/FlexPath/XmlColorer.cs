namespace FlexPath
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Text.RegularExpressions;
	using System.Diagnostics;
	using System.Xml;
	using System.Xml.Schema;
	using XmlTester;

    /// <summary>
    /// Keeps all parse state in fields so that a run can stop part way and a later run can pick up
    /// from the cached values. The editor's visible box and the hidden flash box each get their own
    /// instance; the isReal flag passed to the constructor tells them apart, and the hidden one is
    /// created lazily by UpdateRichTextBoxA.
    /// </summary>
    public class XmlColorer
    {
        System.Windows.Forms.RichTextBox targetRtb = null; // local copy of textbox to update

        bool localTextCopyIsDirty = true; // indicates that localtext should be regenerated

        TreeView elementTree = null;
        XmlTester.XmlEditor parentEditor = null;
        /// <summary>
        /// Updated by GetIndexFromCharPosition with the last element index it found for a position.
        /// </summary>
        int prevElementIndex = -1;
        System.Drawing.Graphics localGraphics;
        /// <summary>
        /// True for the colorer of the editor's visible box. When false, ChangeRtbRtf appends each
        /// chunk to the end of the box instead of replacing a range, and DoColorize stops parsing
        /// as soon as its line window is full.
        /// </summary>
        bool isRealColorer = false;
        /// <summary>
        /// -1 while the updater timer is idle, 0 when InitUpdaterTimer starts it, then raised by
        /// one on each tick that leaves more work. DoColorize reads it to size the line window:
        /// under 2 gives 70 lines, otherwise 400.
        /// </summary>
        int updaterTimerCounter = -1;
        RtfConverter rtfConv = null;
        /// <summary>
        /// Set when a chunked update is stopped or cancelled; updaterTimer_Tick does not restart
        /// the timer while it is true, and the update paths that finish without pending keystrokes
        /// clear it.
        /// </summary>
        bool updateWasDisabled = false;
        /// <summary>
        /// Set when a cancelled colorize skipped the tree rebuild, so the tree no longer matches
        /// the index.
        /// </summary>
        bool updateOfTreeDisabled = false;
        System.Windows.Forms.Timer updaterTimer;
        /// <summary>
        /// Hidden box that receives the chunks of the background colorize; when the last chunk is
        /// written it is handed to parentEditor.ShowRtf and the reference is dropped.
        /// </summary>
        public RichTextBox flashRtb = null;
        /// <summary>
        /// Second colorer bound to flashRtb with isReal false; its cached parse state carries the
        /// background pass from one timer tick to the next.
        /// </summary>
        XmlColorer flashColorer = null;
        /// <summary>
        /// Snapshot of the editor's key count at the start of UpdateRichTextBoxA; a higher count
        /// after the chunk means the user typed meanwhile and the chunk is thrown away.
        /// </summary>
        int handledKeydownCount = 0;
        Stopwatch sw;
        /// <summary>
        /// Whether the piece being parsed lies inside the RTF window. When false the sbAppend
        /// helpers append nothing, but ConvertToRtf is still called so comment closing and level
        /// tracking keep working.
        /// </summary>
        bool localDoRtfUpdate = false;
        /// <summary>
        /// Twips added to every paragraph's left indent; copied from the colorize options at each
        /// Colorize call.
        /// </summary>
        int leftMargin = 0;
        bool updateNamespacesRequest = false;

        /// <summary>
        /// Node indexes after which the LinePaddingLevel option inserted an extra blank line.
        /// </summary>
        List<int> listAllDblLineElements;
        /// <summary>
        /// Nesting depth while parsing: an open start tag raises it after the tag, an end tag
        /// lowers it, and an empty-element tag raises and lowers it again. Indents are computed
        /// from it as level times localIndentMultiplier.
        /// </summary>
        int currentLevel;
        /// <summary>
        /// Level, next-line offset and mixed-text flag saved when a comment opens without closing
        /// in the same piece; ConvertToRtf restores all three when it finds the closing "--&gt;",
        /// so tags written inside the comment do not change the levels of the real document.
        /// </summary>
        int commentLevel;
        bool commentMixedTextTag;
        /// <summary>
        /// Level correction (0 or negative) for the line that follows the current piece.
        /// CheckNextTagOffset lowers it when the next piece is an end tag, so the line that holds
        /// "&lt;/x&gt;" is indented at the closing element's level rather than its content's.
        /// </summary>
        int nextOffset;
        int nextCommentOffset;
        /// <summary>
        /// Index of every parsed node in document order of their start. Each node's SelfIndex
        /// equals its position here, and Children, ParentIndex and the other index lists all hold
        /// positions in this list.
        /// </summary>
        List<AllNodes> listAllNodes;
        /// <summary>
        /// Positions in listAllNodes of element start tags that were not inside a comment; element
        /// 0 is taken as the root by ShowTree.
        /// </summary>
        List<int> listAllElements;
        /// <summary>
        /// Positions of the nodes that count as top-level items: elements, comments and processing
        /// instructions other than the XML declaration, skipping anything inside a comment.
        /// </summary>
        List<int> listAllMainNodes;
        /// <summary>
        /// The text that was parsed; every node offset refers to this string, not to whatever the
        /// box holds now.
        /// </summary>
        string localTextCopy;
        /// <summary>
        /// Whether indentation whitespace is removed from the emitted text. DoColorize sets it from
        /// the options, and CheckForPadding and CheckInsertLineNeed can turn it on or off as they
        /// learn how the document is laid out.
        /// </summary>
        bool stripWhitespace;
        /// <summary>
        /// RTF body of the current run without the header; ChangeRtbRtf rewrites it and puts the
        /// header in front before writing it into the box.
        /// </summary>
        StringBuilder sb;
        /// <summary>
        /// Running character offset through localTextCopy. While piece i is processed it equals the
        /// offset of that piece's first character, so aggStringLength - 1 is its '&lt;'; each piece
        /// then adds its length plus one. Example: for "ab&lt;c&gt;" the pieces are "ab" and
        /// "c&gt;"; after the first piece the value is 3, and the '&lt;' sits at 2.
        /// </summary>
        int aggStringLength;
        /// <summary>
        /// Set by CheckInsertLineNeed when tags in the text run together with no line break between
        /// them; the parser then adds a line break after tags, and removes those breaks again for
        /// elements that turn out to hold mixed content.
        /// </summary>
        bool insertLines;
        /// <summary>
        /// Number of nodes handed to listAllNodesAdd, counting also those not stored while
        /// resuming; it is the index the next node will get, so it is used for stack entries and
        /// child links before the node is added.
        /// </summary>
        int listAllNodesCount;
        /// <summary>
        /// Lines emitted inside the RTF window so far; once it passes maxRtfLines the window
        /// closes.
        /// </summary>
        int localRtfUpdateLines;
        /// <summary>
        /// True between a "&lt;!--" and the piece whose text holds the matching "--&gt;"; pieces in
        /// between are still parsed as tags, but against a separate stack and with comment
        /// coloring.
        /// </summary>
        bool commentTagOpen;
        /// <summary>
        /// While true every colored run uses color 5, the comment color; it can lag behind
        /// commentTagOpen so the text that closes the comment is still colored as comment.
        /// </summary>
        bool commentTagOpenRtf;
        /// <summary>
        /// Set by ConvertToRtf when it has consumed the "--&gt;"; the next colored append and the
        /// next piece clear the comment flags.
        /// </summary>
        bool commentTagOpenCloseNext;
        /// <summary>
        /// The current piece while a comment is open; its offset of "--&gt;" sets the comment
        /// node's End, and AdjustNextOffset measures from its length.
        /// </summary>
        string commentTag;
        /// <summary>
        /// The comment node created at "&lt;!--", kept so its End can be set when the close is
        /// found in a later piece.
        /// </summary>
        AllNodes commentOpenNode;
        /// <summary>
        /// The text split on '&lt;'; kept between runs so a resumed run reads the same pieces.
        /// </summary>
        string[] tags;
        /// <summary>
        /// One dictionary per level mapping an element name to the first node seen with that name
        /// and the last number handed out; UpdateIteration uses it to give same-named siblings the
        /// numbers 0, 1, 2 used in XPath predicates.
        /// </summary>
        List<Dictionary<string, KeyValuePair<AllNodes, int>>> iteration;
        /// <summary>
        /// Per level, the index of the node that is parent to nodes at that level; entry 0 is -1 so
        /// the root has no parent.
        /// </summary>
        List<int> listParentIndex;
        /// <summary>
        /// Per level, how many child elements have been met under the current parent; each new
        /// element takes the current count as its NodePointer.
        /// </summary>
        List<int> listNodePointers;
        /// <summary>
        /// Per element level, two flags about that element's content: [0] its start tag is followed
        /// by text, [1] a child's end or empty tag is followed by text. Either one stops inserted
        /// line breaks for that content.
        /// </summary>
        List<bool[]> listMixedContent;
        /// <summary>
        /// Per element level, the sb position and length of each line break inserted in its
        /// content, so they can be cut out of sb if the element turns out mixed.
        /// </summary>
        List<List<int[]>> listInsertedLInes;
        /// <summary>
        /// Per level, whether whitespace must be preserved there, set by xml:space="preserve" or by
        /// an element named text or pre when RespectSpace is on; children inherit their parent's
        /// value.
        /// </summary>
        List<bool> listXmlSpaceFound;
        /// <summary>
        /// Indexes of start tags waiting for their end tag; an end tag pops the top entry and sets
        /// that node's End.
        /// </summary>
        Stack<int> stackedNodeIndex;
        /// <summary>
        /// Same as stackedNodeIndex but used only for tags inside an open comment, so commented-out
        /// markup cannot pop real start tags.
        /// </summary>
        Stack<int> stackedNodeIndexCom;
        AllNodes currentNode;
        /// <summary>
        /// Regexes built by GetRegex at the start of each fresh parse.
        /// </summary>
        Regex splitQuotes;
        Regex embeddedDtd;
        Regex externalDtd;
        /// <summary>
        /// Which construct was left open by the previous piece (CDATA, DTD, PI, comment) so the
        /// next piece is read as its continuation; Closed means a new tag starts.
        /// </summary>
        TagType stateOfPrevTag;
        /// <summary>
        /// Whether xml:space and text/pre elements are honored when stripping whitespace.
        /// </summary>
        bool respectXmlSpace;

        /// <summary>
        /// Snapshot written by CacheCurrentState when the line window fills, and read back by
        /// DoColorize when it is called with that piece index; ResetCachedState clears it.
        /// </summary>
        List<Dictionary<string, KeyValuePair<AllNodes, int>>> cachediteration;
        List<int> cachedlistParentIndex;
        List<int> cachedlistNodePointers;
        Stack<int> cachedstackedNodeIndex;
        Stack<int> cachedstackedNodeIndexCom;
        AllNodes cachedcurrentNode;
        int cachedCurrentLevel;
        int cachedcommentLevel;
        int cachednextOffset;
        int cachednextCommentOffset;
        int cachedaggStringLength;
        int cachedlistAllNodesCount;
        int cachedcolElementIndex;
        bool cachedcommentTagOpen;
        bool cachedcommentTagOpenRtf;
        bool cachedcommentTagOpenCloseNext;
        string cachedcommentTag;
        AllNodes cachedcommentOpenNode;
        int cachedcommentBlockPadding;
        bool cachedrespectXmlSpace;

        /// <summary>
        /// Extra twips added to the indent of continuation lines inside a start tag, so wrapped
        /// attributes line up under the first attribute; ResolveIndent computes it and it is reset
        /// for each piece.
        /// </summary>
        int attNameIndent;
        /// <summary>
        /// Twips per nesting level; copied from the options by Colorize and into
        /// localIndentMultiplier at each fresh parse.
        /// </summary>
        int indentationMultiple;
        /// <summary>
        /// Enables the one-time look at the document's indentation in CheckForPadding; once padding
        /// is found, or 10 lines show none, it is switched off.
        /// </summary>
        bool doFinalCheckForWhiteSpace;
        XmlTester.ColorizeOptions usedColorizeOptions;
        bool doLineNumbers;
        bool printPreviewFormat;
        /// <summary>
        /// Level plus next-line offset at the piece where a resumed run starts; ChangeRtbRtf turns
        /// it into the indent of the joining line as level times 20.
        /// </summary>
        int nextTagCurrentLevel;
        /// <summary>
        /// Number of spaces or tabs found before a start tag on its own line;
        /// stripWhitespaceIfWanted does not strip text lines whose extra indentation is below it.
        /// </summary>
        int autoPadEstimate;
        /// <summary>
        /// Set when CheckInsertLineNeed turned stripping off for lack of padding, so it can turn
        /// stripping back on once padding is found.
        /// </summary>
        bool resetStripWhiteSpace;
        /// <summary>
        /// Per node in listAllNodes, whether its tree node exists and whether all, none or only
        /// part of its children were added; sized anew by ShowTree.
        /// </summary>
        TreeNodeState[] listNodeState;

        /// <summary>
        /// Lines ending before a start tag with no padding; after more than 10, CheckForPadding
        /// stops looking.
        /// </summary>
        int paddingCheckCount = 0;
        /// <summary>
        /// True while the current element preserves whitespace; stripWhitespaceIfWanted then
        /// returns text untouched.
        /// </summary>
        bool xmlSpaceIsCurrent = false;
        bool localIsDoubleSpaced = false;
        /// <summary>
        /// Net number of characters removed from the text by stripping during the run (added line
        /// breaks count as -1); callers move the selection back by it and run a second, index-only
        /// parse when it is not zero.
        /// </summary>
        int strippedWhitespaceChars = 0;
        /// <summary>
        /// Whether a line break was added after the current piece; its previous value goes to
        /// prevLineAdded so mixed-content detection skips tags that follow an inserted break.
        /// </summary>
        bool lineAdded = false;
        bool prevLineAdded = false;
        bool beginUpdateOn = false;
        bool normalizeDoc = false;
        bool mixedTextTag = false;
        /// <summary>
        /// False when the quoted part before the last one of a start tag is a single character,
        /// that is, a quote left open; continuation lines then get no extra attribute indent.
        /// </summary>
        bool attsOk = true;
        /// <summary>
        /// Whether the last line break written went through the next-offset branch of ConvertToRtf;
        /// the element close logic reads it to undo an offset.
        /// </summary>
        bool stillOnOffsetLine = false;
        /// <summary>
        /// Line counter for line-numbered output; ConvertToRtfWithLineNumbers writes it in front of
        /// each new line.
        /// </summary>
        int lineCountForPrint = 0;
        bool doneLineOnePrint = false;

        #region colorization when closing block end tag

        /// <summary>
        /// How the current element tag was classified: still unknown, empty-element, start or end
        /// tag.
        /// </summary>
        enum ElementTagType { unknown, empty, open, close }

        #endregion

        #region line-by-line RTF tracking/colorization

        bool isUsingCachedTagIndex = false; // is coloring from cached index
        /// <summary>
        /// Whether the RTF window has begun and whether it has been closed again during this run.
        /// </summary>
        bool localRtfUpdateStarted = false;
        bool localRtfUpdateStopped = false;

        /// <summary>
        /// State of the open construct when the window closed and the End of the first node closed
        /// after that, recorded for later use.
        /// </summary>
        TagType tagTypeWhenRtfStopped = TagType.Closed;
        int tagClosePosAfterRtfStopped = -1;

        /// <summary>
        /// Offset in the text where the RTF window starts; -1 means the whole text gets RTF and
        /// ChangeRtbRtf replaces the box contents.
        /// </summary>
        int localSelStart = -1;
        /// <summary>
        /// Offset where the RTF window stopped, or -1 if it ran to the end; ChangeRtbRtf replaces
        /// the range from localSelStart to here.
        /// </summary>
        int localSelEnd = -1;
        /// <summary>
        /// Added to maxRtfLines when testing whether the window is full; reset to 0 at each fresh
        /// parse.
        /// </summary>
        int rtfLineAddition = 0;

        #endregion

        #region hierarchy, xmlns

        bool doUpdateNamespaces = false;
        /// <summary>
        /// Count of elements started so far, handed to each new AllNodes.
        /// </summary>
        int colElementIndex = 0;


        #endregion

        #region comments
        /// <summary>
        /// While true, pieces among the first 1000 are checked by CheckInsertLineNeed to see
        /// whether line breaks must be inserted.
        /// </summary>
        bool doLineNeedCheck = false;
        /// <summary>
        /// Spaces removed after the first line break of an open CDATA section; later CDATA pieces
        /// remove the same fixed amount from each of their lines.
        /// </summary>
        int commentBlockPadding = 0;
        /// <summary>
        /// Entity matcher built in GetRegex and used by ColorEntities.
        /// </summary>
        System.Text.RegularExpressions.Regex regUfindEntity;
        #endregion comments

        /// <summary>
        /// Holds the state that was current before a comment opened, and also the state to resume
        /// with; CacheCurrentState writes it.
        /// </summary>
        TagType cachedStateOfPrevTag = TagType.Closed;
        /// <summary>
        /// Piece index at which the next chunk starts: -1 means nothing is pending, 0 tells
        /// UpdateRichTextBoxA to start a new background pass, and a higher value is the piece to
        /// resume at.
        /// </summary>
        int cachedNextTagIndex = -1;
        /// <summary>
        /// Offset in the stripped text at which the resumed window begins.
        /// </summary>
        int cachedNextLocalSelStart = -1;
        /// <summary>
        /// Twips per nesting level used in all indent arithmetic during a run; 300 until Colorize
        /// reads the options.
        /// </summary>
        int localIndentMultiplier = 300;
        /// <summary>
        /// Index of the first start tag whose end tag did not match, or -1; set only during a fresh
        /// parse.
        /// </summary>
        int firstIndexOfUnMatchedTag = -1;
        /// <summary>
        /// Inclusive character range of pasted text; pieces lying wholly inside it get the same
        /// whitespace stripping as when stripWhitespace is on. Start below 0 means no range.
        /// </summary>
        WhiteSpaceBlock pasteData = new WhiteSpaceBlock(-1, -1);
        /// <summary>
        /// Whether the current piece lies wholly inside pasteData.
        /// </summary>
        bool pastedBlock = false;
        /// <summary>
        /// Cancellation object shared with the DoColorize running in the background; a new one is
        /// made for each run.
        /// </summary>
        XmlTester.AsyncContext _syncContext = null;
        /// <summary>
        /// Editor key count when the last Colorize started.
        /// </summary>
        int colorizeKeyCount = 0;
        /// <summary>
        /// Set when the window closes on a resumed run or on the hidden colorer; the piece loop
        /// stops at the start of the next piece.
        /// </summary>
        bool quitForLoopForUpdateFinish = false;
        private string[] tagsCopy = null;

        /// <summary>
        /// Inclusive range of character offsets marking a pasted block; Start below 0 means the
        /// block is empty.
        /// </summary>
        public struct WhiteSpaceBlock
        {
            public int Start;
            public int End;

            public WhiteSpaceBlock(int inStart, int inEnd)
            {
                Start = inStart;
                End = inEnd;
            }
            /// <summary>
            /// Marks the block empty so IsWithinPasteBlock returns false for every offset.
            /// </summary>
            public void Reset()
            {
                Start = -1;
                End = -1;
            }

            /// <summary>
            /// Both ends are inclusive: with Start 10 and End 20, offsets 10 and 20 are inside and
            /// 21 is not.
            /// </summary>
            public bool IsWithinPasteBlock(int tagStart)
            {
                if (Start < 0)
                {
                    return false;
                }
                bool isWanted = (tagStart >= Start && tagStart <= End);
                return isWanted;
            }
        }

        #region Initialization

        /// <summary>
        /// Replaces only the box written to; the Graphics made in the constructor still comes from
        /// the first box.
        /// </summary>
        public RichTextBox TargetRtb
        {
            set { targetRtb = value; }
        }

        public XmlTester.XmlEditor ParentEditor
        {
            get { return parentEditor; }
        }

        /// <summary>
        /// The box must not be null, since a Graphics is created from it at once; the tree may be
        /// null, as for the hidden flash colorer.
        /// </summary>
        public XmlColorer(RichTextBox targetRtbVal, TreeView inTree, XmlTester.XmlEditor ownerEditor, bool isReal)
        {
            elementTree = inTree;
            targetRtb = targetRtbVal;
            parentEditor = ownerEditor;

            leftMargin = 0;

            localGraphics = targetRtb.CreateGraphics();
            isRealColorer = isReal;
        }

        /// <summary>
        /// Reads the box text into the copy that index-based lookups use, so they can work on the
        /// current box text without a new parse.
        /// </summary>
        public void refreshLocalTextCopy()
        {
            localTextCopy = targetRtb.Text;
            localTextCopyIsDirty = false;
        }

        #region getting Xpath location

        /// <summary>
        /// Gets a xpath string for the node with the given index value.
        /// May not be neeeded anymore because now the XPath location is given with right-clicking in TreeView
        /// </summary>
        /// <param name="indexVal"></param>
        /// <returns></returns>
        public string GetXPathLocationFromIndex(int indexVal)
        {
            // GetXPathLocationList walks from the node up to the root, adding one step per level,
            // so the list is built child-first and read backwards here. Example: the second b
            // under root a gives ["/b[2]", "/a"], which becomes "/a/b[2]".
            List<string> xpList = new List<string>();
            GetXPathLocationList(indexVal, ref xpList);
            StringBuilder sb = new StringBuilder();
            for (int i = xpList.Count - 1; i > -1; i--)
            {
                sb.Append(xpList[i]);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Gets just the local element name from an element that has any prefix 
        /// </summary>
        /// <param name="elname"></param>
        /// <returns></returns>
        public static string GetLocalNameFromPrefixedName(string elname, out string prefix)
        {
            // Splits at the first colon. "p:item" gives "item" with prefix "p"; ":item" gives
            // "item" with an empty prefix; "item" comes back unchanged with an empty prefix.
            string elNameLocal = elname;
            prefix = "";
            int prefixIndex = elname.IndexOf(':');
            if (prefixIndex > -1)
            {
                elNameLocal = elname.Substring(prefixIndex + 1);
                if (prefixIndex > 0)
                    prefix = elname.Remove(prefixIndex);
            }
            return elNameLocal;
        }
        /// <summary>
        /// Same split when the caller needs no prefix.
        /// </summary>
        public static string GetLocalNameFromPrefixedName(string elname)
        {
            string elPrefix;
            return GetLocalNameFromPrefixedName(elname, out elPrefix);
        }

        /// <summary>
        /// From a charPosition ... goes down the list of nodes to find its ancestor path until a match is found in the xsd.
        /// Also determines the sibling index of the node at the charPos
        /// </summary>
        /// <param name="inSchemaSet"></param>
        /// <param name="charPos"></param>
        /// <param name="parentIndex"></param>
        /// <param name="xmlText"></param>
        /// <param name="siblingIndex"></param>
        public void GetXsdNodePathFromPos(XmlSchemaSet inSchemaSet, int charPos, int parentIndex, string xmlText, out int siblingIndex, out List<string[]> xsdPathList, out string elUri, out string elPrefix)
        {

            // Builds the path used to look a position up in a schema: entry 0 is the document
            // root, then the nodes on the tree path the editor has selected, then the element
            // siblings that start before charPos. Each entry is name, namespace URI and a marker:
            // string.Empty for nodes on the selected path, null for nodes that are not.
            elPrefix = "";

            // parentIndex must be a valid position in listAllNodes from the last parse.
            AllNodes parentNode = listAllNodes[parentIndex];
            List<int> children = parentNode.Children;

            xsdPathList = new List<string[]>();

            // The name is read from the passed text at the node's Start + 1, so that text must
            // match the one the index was built from.
            string lildName = xmlText.Substring(parentNode.Start + 1, parentNode.NameLength);
            lildName = GetLocalNameFromPrefixedName(lildName, out elPrefix);
            elUri = "";
            siblingIndex = -1;

            if (parentNode.NamespaceId > -1)
            {
                elUri = parentEditor.XmlNamespaces.UriLookupList[parentNode.NamespaceId];
            }

            // get ancestor path (parent to child) until the path is found in the xsd

            AllNodes nd = parentNode;
            // The tree's root node stores its listAllNodes index in Name; every tree node does,
            // which is how the tree maps back to the index.
            TreeNode root = elementTree.Nodes[0];
            int rootIndex = System.Convert.ToInt32(root.Name);
            nd = listAllNodes[rootIndex];
            string nodeParentName, nodeParentUri;

            GetNodeQname(xmlText, nd, out nodeParentName, out nodeParentUri);
            xsdPathList.Add(new string[] { nodeParentName, nodeParentUri, string.Empty });

            bool inPath = true;
            // Each selected pointer is a child position at the next depth. All children from 0 up
            // to that position are added to the path, and only the one at the position is marked
            // as on the path and becomes the node to descend into. Exceptions, such as a position
            // past the tree's children, are swallowed and that step is skipped.
            foreach (int pPoint in parentEditor.SelectedNodePointers)
            {
                for (int i = 0; i <= pPoint; i++)
                {
                    try
                    {
                        TreeNode eTreeTemp = root.Nodes[i];
                        if (i == pPoint)
                        {
                            root = eTreeTemp;
                        }

                        // Name is index of list
                        int nIndex = System.Convert.ToInt32(eTreeTemp.Name);
                        nd = listAllNodes[nIndex];
                        string nodeName, nodeUri;
                        GetNodeQname(xmlText, nd, out nodeName, out nodeUri);
                        // Siblings before the selected child are still added so their count is
                        // known, but with a null marker.
                        if (i < pPoint)
                        {
                            // the node is not selected, but its ancestor is,
                            // therefore, it may not exist in xsd
                            inPath = false;
                        }
                        else
                        {
                            inPath = true;

                        }
                        if (inPath)
                        {
                            xsdPathList.Add(new string[] { nodeName, nodeUri, string.Empty });
                        }
                        else
                        {
                            xsdPathList.Add(new string[] { nodeName, nodeUri, null });

                        }
                    }
                    catch { /*probably dealing with a new node */ }
                }
            }

            // get sibling index of child node that is sibling to the char pos
            bool charPosMatched = false;
            // Children are in document order, so the scan stops at the first child that starts at
            // or after charPos.
            for (int j = 0; j < children.Count; j++)
            {
                AllNodes cNode = listAllNodes[children[j]];
                
                if (charPos <= cNode.Start)
                {
                    break;
                }
                else if (cNode.Type == AllNodes.NodeType.Element || cNode.Type == AllNodes.NodeType.EmptyElement)
                {
                    charPosMatched = true;
                    // siblingIndex is the list position of the first sibling added, or stays -1
                    // when no element sibling precedes charPos.
                    if (siblingIndex < 0)
                    {
                        siblingIndex = xsdPathList.Count;
                    }

                    string childName, childUri;
                    GetNodeQname(xmlText, cNode, out childName, out childUri);

                    xsdPathList.Add(new string[] { childName, childUri, null });
                }
            }
        }

        /// <summary>
        /// Finds an element's local name and namespace URI: first from the namespace id assigned
        /// while parsing, then from the editor's prefix map, and as a last resort by scanning the
        /// start tag's own attributes.
        /// </summary>
        void GetNodeQname(string xmlText, AllNodes childNode, out string elNameC, out string elUriC)
        {
            elNameC = xmlText.Substring(childNode.Start + 1, childNode.NameLength);
            string elPrefix;
            elNameC = GetLocalNameFromPrefixedName(elNameC, out elPrefix);
            // TrimEnd removes whitespace picked up because NameLength can reach past the name.
            elNameC = elNameC.TrimEnd();
            elUriC = "";
            if (childNode.NamespaceId > -1)
            {
                elUriC = parentEditor.XmlNamespaces.UriLookupList[childNode.NamespaceId];
            }
            else if (parentEditor.XmlNamespaces.XmlnsPrefixes.ContainsKey(elPrefix))
            {
                elUriC = parentEditor.XmlNamespaces.XmlnsPrefixes[elPrefix];
            }
            else
            {
                // the namespace is sometimes not found (eg if in cdata), so look for it in the start tag

                int start = childNode.Start + 1 + childNode.NameLength;
                // Text of the start tag after the name, up to StartTagEnd.
                string tst = xmlText.Substring(start, childNode.StartTagEnd - start);
                // Splitting on both quote kinds makes even pieces the text outside quotes and odd
                // pieces the quoted values. Example: ` id="1" xmlns:p="u"` with prefix p gives ["
                // id=", "1", " xmlns:p=", "u", ""]; piece 2 names "xmlns:p", so piece 3, "u", is
                // returned.
                string[] pieces = tst.Split(new char[] { '\'', '"' });
                int pcount = 0;
                bool foundNs = false;
                string lookingFor = "xmlns";
                if (elPrefix != "")
                {
                    lookingFor += ":" + elPrefix;
                }
                string foundUri = "";
                foreach (string cPiece in pieces)
                {
                    // Outside quotes: the name before '=' is compared with "xmlns" or
                    // "xmlns:prefix"; the next quoted piece after a match is the URI. No match
                    // leaves an empty URI.
                    if (pcount % 2 == 0)
                    {
                        string join = cPiece;
                        int g = join.IndexOf('=');
                        if (g > -1)
                        {
                            join = join.Remove(g).Trim();
                            if (join == lookingFor)
                            {
                                foundNs = true;
                            }
                        }
                    }
                    else if (foundNs)
                    {
                        foundUri = cPiece;
                        break;
                    }
                    pcount++;
                }
                elUriC = foundUri;
            }
        }

        /// <summary>
        /// Adds one XPath step for the node and recurses to its parent until level 0. The predicate
        /// uses NameNumber + 1, and is written when that is above 1 or the name is shared by
        /// siblings, so the first of several b elements gets "[1]". A parent index not below the
        /// node's own index ends the walk.
        /// </summary>
        public void GetXPathLocationList(int indexVal, ref List<string> xpList)
        {
            if (indexVal > -1)
            {
                if (indexVal < 0 || indexVal >= listAllNodes.Count)
                {
                    return;
                }
                AllNodes node = listAllNodes[indexVal];
                if (node.NameLength < 0)
                {
                    return;
                }
                string elName = localTextCopy.Substring(node.Start + 1, node.NameLength);
                int colonInd = elName.IndexOf(':');
                int nameSpaceId = node.NamespaceId;
                List<string> uriList = parentEditor.XmlNamespaces.UriLookupList;
                // When the editor maps this node's namespace URI to an alias, the alias replaces
                // the prefix, or is added before an unprefixed name; a failed lookup keeps the
                // name as written.
                if (nameSpaceId < uriList.Count && uriList.Count > 0 && nameSpaceId > -1)
                {
                    try
                    {
                        string uriAtt = parentEditor.XmlNamespaces.UriLookupList[node.NamespaceId];
                        string alias = (string)parentEditor.SFlex.DataGridNamespaces[uriAtt];
                        if (alias != null)
                        {
                            if (colonInd > -1)
                            {
                                elName = alias + elName.Substring(colonInd);
                            }
                            else
                            {
                                elName = alias + ':' + elName;
                            }
                        }
                    }
                    catch { }
                }

                // Example: NameNumber 2 under parent 5 gives the step "/b[3]", then continues with
                // node 5.
                int nameIndex = node.NameNumber + 1;
                int parentIndex = node.ParentIndex;
                string xpLoc = "/" + elName;
                if (nameIndex > 1 || !node.UniqueName)
                {
                    xpLoc += "[" + nameIndex + "]";
                }
                xpList.Add(xpLoc);
                // Parents are indexed before their children, so a parent index at or above this
                // index cannot lead up the tree and the walk stops.
                if (parentIndex >= indexVal)
                {
                    return;
                }
                else
                {
                    if (node.Level > 0)
                    {
                        GetXPathLocationList(parentIndex, ref xpList);
                    }
                }
            }
        }

        #endregion getting Xpath location 

        /// <summary>
        /// Stops the chunk timer so no further tick runs after the editor closes.
        /// </summary>
        public void DisposeClearup()
        {
            if (updaterTimer != null)
            {
                updaterTimer.Stop();
            }
        }
        #endregion Initialization

        #region Utilities

        /// <summary>
        /// Returns the text of the innermost element at the position, at most 1000 characters, or
        /// "" when none is found; the indexes come back through the out parameters.
        /// </summary>
        public string GetXmlBlockFromCharPos(int pos, out int elementIndex, out int nodeIndex, out bool cancelled)
        {
            elementIndex = GetIndexFromCharPosition(pos, out nodeIndex, out cancelled);
            if (elementIndex < 0)
            {
                return "";
            }
            return GetStringForNode(elementIndex);
        }
        /// <summary>
        /// Returns the index of the innermost element containing pos, and through nodeIndex the
        /// innermost node of any kind. cancelled is true when pending keystrokes made the search
        /// give up.
        /// </summary>
        public int GetIndexFromCharPosition(int pos, out int nodeIndex, out bool cancelled)
        {
            if (pos < 0 || listAllNodes == null || listAllNodes.Count == 0)
            {
                nodeIndex = -1;
                cancelled = false;
                return -1; // nothing to compare
            }
            int selection = -1;
            nodeIndex = -1;
            cancelled = false;
            // Positions 0 to 2 are taken as the first node without searching.
            if (pos < 3)
            {
                selection = 0;
                nodeIndex = 0;
            }
            else if (listAllNodes.Count == 1)
            {
                selection = 0;
                nodeIndex = 0;
            }
            else
            {
                // The search runs from the last node back to the first, so the first hit is the
                // latest-starting node that contains the position, which is the innermost one.
                int srchEndPoint = listAllNodes.Count - 1;
                cancelled = RunSearch(pos, ref nodeIndex, ref selection, srchEndPoint);
            }

            if (selection > -1)
            {
                prevElementIndex = selection;
            }

            return selection;
        }
        /// <summary>
        /// recalculcates the start and end tags of every element in  the 
        /// list after a change has been made
        /// </summary>
        /// <param name="selPos"></param>
        /// <param name="offset"></param>
        public bool AdjustNodeLimits(int selPos, int offset, List<AllNodes> inAllNodes)
        {
            // Shifts offsets after an edit of offset characters that ends at selPos, so the edit
            // began at selPos - offset. Example: 5 characters typed ending at 15 start at 10; a
            // node 12–20 becomes 17–25, a node 5–20 keeps its Start and gets End 25, and a node
            // ending at 8 is unchanged.
            int i = 0;
            int initialOffset = selPos - offset;
            foreach (AllNodes s in inAllNodes)
            {
                if (s.End > initialOffset)
                {
                    s.End += offset;
                    if (s.Start >= initialOffset)
                    {
                        s.Start += offset;
                    }
                }
                i++;
            }
            return false;
        }
        /// <summary>
        /// Shifts offsets after the same edit was made to both the start and end tag of selNode, as
        /// when renaming it, and renumbers selNode's same-named siblings.
        /// </summary>
        public bool AdjustNodeLimitsCouple(int selPos, AllNodes selNode, int offset, List<AllNodes> listAllNodesP)
        {
            // Nodes starting after selPos that end before selNode's end tag moved once; nodes
            // after it moved twice. Example: offset 2 and selNode ending at 50 gives a limit of
            // 52, so a node at 30–40 moves by 2 and one at 60–70 by 4.
            int doubleOffset = offset * 2;
            int lowerLimit = selNode.End;
            if (offset > 0)
            {
                lowerLimit += offset;
            }
            int parentInd = selNode.ParentIndex;
            int selfInd = selNode.SelfIndex;
            Dictionary<string, int> localNames = new Dictionary<string, int>();
            int i = 0;
            int initialOffset = selPos - offset;
            foreach (AllNodes s in listAllNodesP)
            {
                #region change nodes after point of insert/del

                // A node that starts before selPos and ends after it encloses both edits, so only
                // its End moves, by twice the offset.
                if (s.End > selPos)
                {
                    if (s.Start > selPos)
                    {
                        if (s.End < lowerLimit)
                        {
                            s.Start += offset;
                            s.End += offset;
                        }
                        else
                        {
                            s.Start += doubleOffset;
                            s.End += doubleOffset;
                        }
                    }
                    else
                    {
                        s.End += doubleOffset;
                    }
                }
                #endregion

                #region change name number property in Siblings
                // Siblings of selNode are renumbered in list order: the first of each name gets 0
                // and stays unique, each later one gets the previous same-named sibling's number
                // plus one and marks that one as not unique. The names are read from localTextCopy
                // at the shifted offsets.
                if (s.ParentIndex == parentInd)
                {
                    string elName = localTextCopy.Substring(s.Start + 1, s.NameLength);
                    if (localNames.ContainsKey(elName))
                    {
                        int elNameIndex = localNames[elName];
                        AllNodes firstNode = listAllNodesP[elNameIndex];
                        firstNode.UniqueName = false;
                        s.NameNumber = firstNode.NameNumber + 1;
                        localNames[elName] = i;
                    }
                    else
                    {
                        localNames.Add(elName, i);
                        s.UniqueName = true;
                        s.NameNumber = 0;
                    }
                }
                #endregion
                i++;
            }
            return false;
        }

        /// <summary>
        /// Backward scan over the node list; returns true only when pending keystrokes cancel it.
        /// UI messages are pumped during the scan.
        /// </summary>
        private bool RunSearch(int pos, ref int nodeIndex, ref int elementIndex, int srchEndPoint)
        {
            AllNodes cachedNode = null;
            int mouseMoveCount = 0;
            for (int i = srchEndPoint; i > -1; i--)
            {
                if (mouseMoveCount % 100 == 0)
                {
                    Application.DoEvents();
                }

                // Pending typing makes the result stale, so the search returns at once as
                // cancelled.
                if (parentEditor.unhandledKeyChangesRemain())
                {
                    return true;
                }

                AllNodes curIndexDoc = listAllNodes[i];
                // A position exactly at a node's End does not count, except for a start tag left
                // without '>', whose End marks where the broken tag stops.
                if (pos > curIndexDoc.Start && pos <= curIndexDoc.End)
                {
                    // handle the error case where position ends in the middle of an  incorrect start tag
                    if (pos == curIndexDoc.End && curIndexDoc.ErrorType != AllNodes.NodeErrorType.StartTagOpen)
                    {
                        continue;
                    }
                    // handle where the element closes but is within a comment open
                    if (nodeIndex < 0)
                    {
                        // The first containing node of any kind is kept as nodeIndex and decides
                        // how comment status is treated below.
                        cachedNode = curIndexDoc;
                        nodeIndex = i;
                    }
                    if (curIndexDoc.Type == AllNodes.NodeType.Element
                        || curIndexDoc.Type == AllNodes.NodeType.EmptyElement)
                    {
                        // If the innermost node is inside a comment, an element inside the comment
                        // is accepted; otherwise only elements outside comments are, so a
                        // commented-out tag around the position does not hide the real element.
                        if (cachedNode.InsideComment)
                        {
                            elementIndex = i;
                            break;
                        }
                        else if (!curIndexDoc.InsideComment)
                        {
                            elementIndex = i;
                            break;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the text from an xmldoc element using the pos in the index 
        /// (not using the XmlElement type objects so as to insure up-to-date-ness)
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public string GetStringForNode(int pos)
        {
            // Negative indexes and indexes outside the list give "".
            if (pos < 0)
            {
                return "";
            }
            else
            {
                string str = "";
                try
                {
                    AllNodes nd = listAllNodes[pos];

                    // The text returned is cut at 1000 characters.
                    int len = nd.End - nd.Start;
                    if (len > 1000) len = 1000;
                    str = localTextCopy.Substring(nd.Start, len);
                }
                catch
                {
                    // selection outside of range of index list
                }
                return str;
            }
        }

        /// <summary>
        /// Runs one chunk of the background colorize when one is pending; returns whether another
        /// chunk remains afterwards.
        /// </summary>
        public bool AutoUpdateRichTextBox()
        {
            if (cachedNextTagIndex > -1)
            {
                UpdateRichTextBoxA();
            }
            return (cachedNextTagIndex > -1);
        }

        public int UpdaterTimerCounter
        {
            get { return updaterTimerCounter; }
        }

        /// <summary>
        /// Starts the chunk timer only when work is pending, creating the timer and stopwatch on
        /// first use and restarting both each time.
        /// </summary>
        public void InitUpdaterTimer(int interval)
        {
            interval = 1;
            if (cachedNextTagIndex > -1)
            {
                updaterTimerCounter = 0;
                if (updaterTimer == null)
                {
                    sw = new Stopwatch();
                    updaterTimer = new System.Windows.Forms.Timer();
                    updaterTimer.Tick += new EventHandler(updaterTimer_Tick);
                }
                sw.Reset();
                sw.Start();
                updaterTimer.Interval = interval;
                updaterTimer.Stop();
                updaterTimer.Start();
            }
        }

        public bool UpdateOfTreeDisabled
        {
            get { return updateOfTreeDisabled; ; }
            set { updateOfTreeDisabled = value; }
        }

        public bool UpdateWasDisabled
        {
            get { return updateWasDisabled; ; }
            set { updateWasDisabled = value; }
        }

        /// <summary>
        /// Stops all background work of the editor: the XML checker, the colorize and the attribute
        /// timer, and the chunk timer if it has work pending.
        /// </summary>
        public void DisableUpdaterTimer()
        {
            parentEditor.CancelXmlChecker();
            parentEditor.CancelColorize();
            // needed along with check in tick event
            if (updaterTimer != null)
            {
                // Stopping a pending chunk also clears the flash colorer's cached state, so a
                // later pass starts from piece 0 again.
                if (updaterTimer.Enabled && cachedNextTagIndex > -1)
                {
                    updaterTimer.Stop();
                    updateWasDisabled = true;
                    if (flashColorer != null)
                    {
                        flashColorer.ResetCachedState();
                    }
                    updaterTimerCounter = -1;
                }
            }
            parentEditor.DisablePopulateAttsTimer();
        }

        /// <summary>
        /// The timer is stopped before the chunk runs, so a slow chunk cannot be re-entered by the
        /// next tick; it is restarted only if more chunks remain and no one disabled the update.
        /// </summary>
        private void updaterTimer_Tick(object sender, EventArgs e)
        {
            updaterTimer.Stop();
            if (AutoUpdateRichTextBox() && !updateWasDisabled)
            {
                if (updaterTimerCounter > 0)
                {
                    updaterTimer.Interval = 1;
                }
                updaterTimerCounter++;
                updaterTimer.Start();
            }
            else
            {
                XmlTester.XmlEditor.debugBuilderAppendLine("-----------> UpdateTimer Stopped");
                updaterTimerCounter = -1;
            }
        }

        /// <summary>
        /// Recolors the box after a paste, with the RTF window placed at the paste position, and
        /// keeps the selection and scroll position.
        /// </summary>
        public int UpdatePasteRichTextBox(string newText, int selStartPosition)
        {
            int strippedChars = 0;
            // Tag is set to "x" for the duration of the update and cleared at the end.
            targetRtb.Tag = "x";
            int selStart = targetRtb.SelectionStart;
            int selLength = targetRtb.SelectionLength;

            parentEditor.RtbScroller.SaveScroll(parentEditor);
            SlimFlex.freezeControl(targetRtb);

            // First pass: colors the new text with the window at the paste point; whitespace
            // stripping may shorten the text.
            Colorize(targetRtb, newText, true, true, selStartPosition, -1, -1);
            int pastedStripped = strippedWhitespaceChars;

            // After stripping, the offsets in the index refer to the unstripped text, so an
            // index-only parse of the box text (doRtfUpdate false) rebuilds them.
            if (strippedWhitespaceChars != 0)
            {
                Colorize(targetRtb, targetRtb.Text, true, false, -1, -1, -1);
            }

            ShowTree(elementTree, 2);

            // The selection moves back by the number of characters stripped in the first pass.
            targetRtb.Select(selStart - pastedStripped, selLength);

            parentEditor.RtbScroller.ResetScroll();

            SlimFlex.unFreezeControl(targetRtb);
            targetRtb.Refresh();
            targetRtb.Tag = "";

            return strippedChars;
        }

        /// <summary>
        /// Timer callers requests with one change not just the final
        /// Performs an update of the text of the rich text box when new text has arrived
        /// and the text update is needed, as (if there is a queue of)
        /// incoming txt, we only want to perform the update side (the process of colorizing
        /// is expensive) on the last. This function is timer driven
        /// ... it is a mechanism used for incoming thread-based text, but have
        /// started to also use it with embedded code.
        /// </summary>
        public void UpdateRichTextBoxA()
        {
            // Runs one chunk of the background pass into the hidden flashRtb. cachedNextTagIndex 0
            // starts the pass; a higher value resumes at that piece; the flash colorer's own
            // cached index, copied back afterwards, says whether more remains.
            try
            {
                // Pending keystrokes mean the text is about to change, so the whole pass is
                // dropped.
                if (parentEditor.unhandledKeyChangesRemain())
                {
                    cachedNextTagIndex = -1;
                    return;
                }

                // Recorded so typing during this chunk can be detected afterwards.
                handledKeydownCount = parentEditor.TextChangeKeyCount;

                bool wasCancelled = false;
                // Start of a pass: a new hidden box with the editor's zoom and wrap settings,
                // colored from the start of the target text with a fixed window of 100 lines.
                if (cachedNextTagIndex == 0)
                {
                    XmlTester.XmlEditor.debugBuilderAppendLine("---------> UpdateRichTextBoxA started");
                    // A new hidden box is made for every pass, while the flash colorer is made
                    // once and keeps its state.
                    flashRtb = new XmlTester.MyInkedit();
                    flashRtb.ZoomFactor = parentEditor.RichXmlBox.ZoomFactor;
                    XmlTester.XmlEditor.SetRtbProperties(flashRtb, parentEditor.XForm.WrapXml);
                    // Flash colorer has isReal false, so its parse stops when its window is full
                    // and ChangeRtbRtf appends each chunk to the end of flashRtb.
                    if (flashColorer == null)
                    {
                        flashColorer = new XmlColorer(flashRtb, null, parentEditor, false);
                    }
                    SlimFlex.freezeControl(flashRtb); // otherwise will get ugly flicker it seems (from the empty ending in each flashred)
                    parentEditor.XmlPreserveWhitespace = true;
                    // selStartPosition 0 places the window at the first piece; selLineCount 100
                    // sets the window size.
                    wasCancelled =
                        flashColorer.Colorize(flashRtb, targetRtb.Text, true, true, 0, 100, -1);
                }
                else
                {
                    // Resumes at the cached piece with empty text; DoColorize keeps the pieces
                    // from the first chunk, so the text argument is not read.
                    wasCancelled =
                        flashColorer.Colorize(flashRtb, "", false, true, -1, -1, cachedNextTagIndex);
                }
                // A higher key count than at the start means typing happened, and the chunk counts
                // as cancelled.
                if (!wasCancelled)
                {
                    wasCancelled = (parentEditor.TextChangeKeyCount > handledKeydownCount);
                }

                if (wasCancelled)
                {
                    try
                    {
                        // Cancelling drops the hidden box, clears the pending index and marks the
                        // update disabled, so the tick loop stops.
                        flashRtb.Dispose();
                        flashRtb = null;
                        cachedNextTagIndex = -1;
                        updateWasDisabled = true;
                    }
                    catch { /*no can do after form is closed, so dispose throws error*/ }
                }
                else
                {
                    // Takes the flash colorer's resume index: a piece index if more remains, -1
                    // when all pieces were written.
                    cachedNextTagIndex = flashColorer.cachedNextTagIndex;

                    // When nothing remains, the hidden box is unfrozen and handed to the editor to
                    // show.
                    if (cachedNextTagIndex < 0)
                    {
                        SlimFlex.unFreezeControl(flashRtb);
                        flashRtb.Refresh();
                        long waitVal1 = parentEditor.TcSw.ElapsedMilliseconds;

                        // waitVal records the time taken by ShowRtf for the debug log.
                        parentEditor.ShowRtf(flashRtb);
                        long waitVal = waitVal1 - parentEditor.TcSw.ElapsedMilliseconds;

                        XmlTester.XmlEditor.debugBuilderAppendLine("ShowRtf Delay: " + waitVal);
                        flashRtb = null;
                    }
                }
            }
            catch { /* caller may close form while waiting */ }



        }

        /// <summary>
        /// Performs an update of the text of the rich text box when new text has arrived
        /// and the text update is needed, as (if there is a queue of)
        /// incoming txt, we only want to perform the update side (the process of colorizing
        /// is expensive) on the last. This function is timer driven but there may be a gain
        /// in moving the update
        /// to either (a) only update on ?odd? time span between incoming text requests
        /// to improve even more, or (b) perform the update on only part of the incoming text
        /// </summary>
        public int UpdateRichTextBox(bool doRtfUpdate, bool doNewTree, int selStartPosition, int selLineCount, int inNextTagIndex, int textOffset, out bool wasCancelled)
        {
            // doRtfUpdate false parses only for the index and optionally rebuilds the tree; true
            // writes the colored window too.
            int strippedChars = 0;
            wasCancelled = false;
            // Index-only parse of the box text; a cancelled parse skips the tree rebuild and
            // records that it was skipped.
            if (!doRtfUpdate)
            {
                wasCancelled = Colorize(targetRtb, "", false, doRtfUpdate, selStartPosition, selLineCount, -1);
                if (doNewTree)
                {
                    if (wasCancelled)
                    {
                        updateOfTreeDisabled = true;
                        return strippedChars;
                    }
                    ShowTree(elementTree, 2);
                }
                return strippedChars;
            }
            else
            {
                // The RTF update keeps selection and scroll through the freeze in Colorize.
                bool freeze = true;
                wasCancelled = Colorize(targetRtb, "", false, doRtfUpdate, selStartPosition, selLineCount, inNextTagIndex, freeze);
                // The tree is rebuilt only after a full run, not after a resumed chunk.
                if (doRtfUpdate && doNewTree == true && inNextTagIndex < 0)
                {
                    if (wasCancelled)
                    {
                        updateOfTreeDisabled = true;
                    }
                    else
                    {
                        XmlTester.XmlEditor.debugBuilderAppendLine("Show Tree");
                        ShowTree(elementTree, 2);
                    }
                }
                if (!parentEditor.unhandledKeyChangesRemain())
                {
                    updateWasDisabled = false;
                    // When the window left pieces uncolored and no typing is pending, the index is
                    // set to 0 so UpdateRichTextBoxA starts a background pass over the whole
                    // document.
                    if (cachedNextTagIndex > -1)
                    {
                        CachedNextTagIndex = 0; // allow caller to immediatley run updaterichtextboxA
                    }
                }
                return strippedChars;
            }
        }

        #endregion  Utilities

        #region Parser (colorizer)
      
       /// <summary>
        /// performs the function of colorizing a RichTextBox control's text
        /// mostly called by another function that sets up a rtb
        /// to get custom node level values
        /// </summary>
        /// <param name="newText"></param>
        /// <param name="doInsertLines"></param>
        public int UpdateRichTextBox(string newText, bool doInsertLines)
        {
            // Recolors the whole text with no paste range.
            return UpdateRichTextBox(newText, doInsertLines, new WhiteSpaceBlock(-1, -1));
        }
        /// <summary>
        /// Colors the given text fully and returns the number of characters stripped; inPastedData
        /// marks a range to strip like stripWhitespace.
        /// </summary>
        public int UpdateRichTextBox(string newText, bool doInsertLines, WhiteSpaceBlock inPastedData)
        {
            // Tag is "x" while the box is updated and "" afterwards.
            targetRtb.Tag = "x";
            bool doRtfUpdate = true;
            parentEditor.DrawnBoxCached = false; // otherwise it will wipe out what has already been updated in the prelim 
            pasteData = inPastedData;

            // Full colorize with no window, so all text gets RTF.
            bool wasCancelled =
                Colorize(targetRtb, newText, true, doRtfUpdate, -1, -1, -1);


            int strippedChars = strippedWhitespaceChars;

            // A second, index-only parse of the box text runs when the first was cancelled with
            // line insertion wanted, when stripping changed the text, or when the options ask for
            // a repeat.
            if ((wasCancelled && doInsertLines) || strippedWhitespaceChars != 0
                || usedColorizeOptions.RepeatColorize)
            {
                Colorize(targetRtb, targetRtb.Text, true, false, -1, -1, -1);
            }
           
            targetRtb.Tag = "";
            updateWasDisabled = false;
            return strippedChars;
        }
        public List<int> ListAllDblLineElements
        {
            get { return listAllDblLineElements; }
        }
        public List<int> ListAllMainNodes
        {
            get { return listAllMainNodes; }
        }
        public List<int> ListAllElements
        {
            get { return listAllElements; }
        }
        /// <summary>
        /// The setter lets a caller replace the index; offsets in it must match localTextCopy for
        /// lookups to work.
        /// </summary>
        public List<AllNodes> ListAllNodes
        {
            get { return listAllNodes; }
            set { listAllNodes = value; }
        }
        public bool UpdateNamespacesRequest
        {
            set { updateNamespacesRequest = value; }
        }

        #region utilities for rtb appending

        /// <summary>
        /// Plain append, only while the piece is inside the RTF window.
        /// </summary>
        private void sbAppend(string newText)
        {
            if (localDoRtfUpdate)
            {
                sb.Append(newText);
            }
        }
        private void sbAppend(char ch)
        {
            if (localDoRtfUpdate)
            {
                sb.Append(ch);
            }
         }
        /// <summary>
        /// Two colored runs in a row.
        /// </summary>
        private void sbAppend(int inCol1, string newText1, int inCol2, string newText2)
        {
            sbAppend(inCol1, newText1);
            sbAppend(inCol2, newText2);
        }
        private void sbAppend(int inCol, string newText, EntityColorType colorType)
        {
            sbAppend(inCol, newText, colorType, false);
        }
        /// <summary>
        /// Colored run with entity handling. Inside an open comment the color is forced to 5.
        /// Outside the window the text is still passed through ConvertToRtf so comment closes and
        /// line counts are tracked. With ignoreOffset the last line break gets no special level
        /// offset.
        /// </summary>
        private void sbAppend(int inCol, string newText, EntityColorType colorType, bool ignoreOffset)
        {
            if (localDoRtfUpdate)
            {
                int printColor;
                if (!commentTagOpenRtf)
                {
                    printColor = inCol;
                }
                else
                {
                    printColor = 5;
                }
                // Without line numbers the color word is written here; the line-numbered converter
                // writes its own color words.
                if (!doLineNumbers)
                {
                    sb.Append(@"\cf" + printColor.ToString() + ' ');
                    newText = ConvertToRtf(newText, colorType, ignoreOffset, printColor);
                }
                else
                {
                    newText = ConvertToRtfWithLineNumbers(newText, colorType, ignoreOffset, printColor);
                }
                sb.Append(newText);
            }
            else
            {
                ConvertToRtf(newText, colorType, ignoreOffset, -1);// not appended!! just updating tracking

            }
            // Once the comment close has been consumed, later runs lose the comment color.
            if (commentTagOpenCloseNext)
            {
                commentTagOpenRtf = false;
            }
        }

        /// <summary>
        /// Colored run without entity handling; inCol -1 writes no color word, so the previous
        /// color continues unless a comment forces color 5.
        /// </summary>
        private void sbAppend(int inCol, string newText)
        {
            if (localDoRtfUpdate)
            {
                if (inCol > -1 || commentTagOpenRtf)
                {
                    if (!commentTagOpenRtf)
                    {
                        sb.Append(@"\cf");
                        sb.Append(inCol.ToString());
                        sb.Append(' ');
                    }
                    else
                    {
                        sb.Append(@"\cf5 ");
                    }
                }
                sb.Append(newText);
            }
            if (commentTagOpenCloseNext)
            {
                commentTagOpenRtf = false;
            }
        }
        #endregion

        #region utilities for rtb  building

        /// <summary>
        /// While resuming, the index already holds the nodes from the first pass, so they are not
        /// added again; nodes inside comments never count as main nodes.
        /// </summary>
        private void listAllMainNodesAdd(int xIndex)
        {
            if (!isUsingCachedTagIndex && !commentTagOpen)
            {
                listAllMainNodes.Add(xIndex);
            }
        }


        /// <summary>
        /// SelfIndex is set from the count before adding, so it equals the node's list position.
        /// </summary>
        private void listAllNodesAdd(AllNodes nItem)
        {
            if (!isUsingCachedTagIndex)
            {
                nItem.SelfIndex = listAllNodesCount;// NB: Must be before add is called;
                listAllNodes.Add(nItem);
            }
            // The count grows even when resuming, so indexes computed from it stay in step with
            // the stored list.
            listAllNodesCount++;
        }

        #endregion

        #region utililities (for caching some key values)

        /// <summary>
        /// Read by the editor to decide whether to start the chunk timer; UpdateRichTextBox sets it
        /// to 0 to request a background pass.
        /// </summary>
        public int CachedNextTagIndex
        {
            get { return cachedNextTagIndex; }
            set { cachedNextTagIndex = value; }
        }

        public int IndentationMultiple
        {
            get { return indentationMultiple; }
            set { indentationMultiple = value; }
        }

        public int FirstIndexOfUnMatchedTag
        {
            get { return firstIndexOfUnMatchedTag; }
        }

        public WhiteSpaceBlock PasteData
        {
            get { return pasteData; }
            set { pasteData = value; }
        }

        public XmlTester.AsyncContext SyncContext
        {
            get { return _syncContext; }
        }

        /// <summary>
        /// Colorize without freezing the box.
        /// </summary>
        public bool Colorize(RichTextBox rtbSource, string newText, bool useNewText, bool doRtfUpdate, int selStartPosition, int selLineCount, int nextTagIndex)
        {
            return Colorize(rtbSource, newText, useNewText, doRtfUpdate, selStartPosition, selLineCount, nextTagIndex, false);
        }


        /// <summary>
        /// Exposes the colorizeOptions used on last colorize 
        /// which caller may print
        /// </summary>
        public XmlTester.ColorizeOptions UsedColorizeOptions
        {
            get { return usedColorizeOptions; }
        }

       

        /// <summary>
        /// Colors text with caller-supplied options, for example print layout, and always writes
        /// the whole result into the target box.
        /// </summary>
        public void PrintToRtb(string newText, XmlTester.ColorizeOptions cOptions)
        {
            _syncContext = new XmlTester.AsyncContext();
            multiColorize mc = new multiColorize(DoColorize);
            // The parse runs through the delegate's BeginInvoke while this thread pumps UI
            // messages every 10 ms until it ends.
            IAsyncResult ar = mc.BeginInvoke(_syncContext, cOptions, newText, true, true, -1, -1, -1, null, null);
            while (!ar.AsyncWaitHandle.WaitOne(10, false))
            {
                Application.DoEvents();
            }
            bool wasCancelled = false;
            try
            {
                wasCancelled = mc.EndInvoke(ar);
            }
            catch (Exception)
            {
            }

            SlimFlex.freezeControl(targetRtb); 

            // selStartPosition -1 with no window writes the full RTF.
            ChangeRtbRtf(targetRtb, -1, -1);

            SlimFlex.unFreezeControl(targetRtb); 

            targetRtb.Refresh();
        }

        /// <summary>
        /// Gets the text of a file or of the TextBox (indicated by boolean)  and colors it
        /// </summary>
        /// <param name="useNewText">indicates whether to get text from the textbox or new text entered</param>
        public bool Colorize(RichTextBox rtbSource, string newText, bool useNewText, bool doRtfUpdate, int selStartPosition, int selLineCount, int nextTagIndex, bool doFreeze)
        {
            // Gets text, either the passed text or the box's, builds the options, runs DoColorize
            // in the background, then writes the RTF unless the run was cancelled. Returns whether
            // it was cancelled.
            colorizeKeyCount = parentEditor.TextChangeKeyCount;
            if (useNewText)
            {
                // Empty new text clears the box and counts as not cancelled.
                if (newText.Length == 0)
                {
                    rtbSource.Text = "";
                    return false;
                }
            }
            else
            {
                // Coloring the box's own text drops any paste range; fewer than 2 characters leave
                // nothing to color.
                pasteData.Reset();
                if (rtbSource.TextLength < 2)
                {
                    return false; // nothing to colorize
                }
                newText = rtbSource.Text; // need text to work with so we can later pass it to the treeview
            }

            // Options are read from the editor on each call, so indent size and margin follow the
            // current settings.
            XmlTester.ColorizeOptions cOptions = new XmlTester.ColorizeOptions(parentEditor, true);
            localIndentMultiplier = cOptions.IndentationMultiple;
            indentationMultiple = cOptions.IndentationMultiple;
            leftMargin = cOptions.LeftMargin;
            // An options selection replaces any paste range set by the caller.
            if (cOptions.SelectionStart > -1)
            {
                pasteData = new WhiteSpaceBlock(cOptions.SelectionStart, cOptions.SelectionEnd);
            }
            usedColorizeOptions = cOptions;
            // A new cancellation object per run; the editor can cancel through SyncContext while
            // DoColorize runs.
            _syncContext = new XmlTester.AsyncContext();
            multiColorize mc = new multiColorize(DoColorize);
            // DoColorize runs through the delegate's BeginInvoke; it builds only the string sb and
            // the index, and the box is written afterwards on this thread by ChangeRtbRtf.
            IAsyncResult ar = mc.BeginInvoke(_syncContext, cOptions, newText, useNewText, doRtfUpdate, selStartPosition, selLineCount, nextTagIndex, null, null);
            // Waits in 10 ms steps and pumps messages in between, so the form stays responsive and
            // can request cancellation.
            while (!ar.AsyncWaitHandle.WaitOne(10, false))
            {
                Application.DoEvents();
            }
            bool wasCancelled = false;
            // An exception from DoColorize is swallowed and the run counts as not cancelled.
            try
            {
                wasCancelled = mc.EndInvoke(ar);
            }
            catch (Exception)
            {
            }

            int selStart = -1;
            int selLength = -1;
            int lineCount = -1;

            // Cancelled runs leave the box as it was.
            if (doRtfUpdate && !_syncContext.IsCancelling && !wasCancelled)
            {
                // With doFreeze, selection, line count and scroll position are saved and painting
                // is suspended, then restored after the RTF is written.
                if (doFreeze)
                {
                    targetRtb.Tag = "x";
                    selStart = targetRtb.SelectionStart;
                    selLength = targetRtb.SelectionLength;
                    lineCount = targetRtb.Lines.Length;

                    parentEditor.RtbScroller.SaveScroll(parentEditor);
                    SlimFlex.freezeControl(targetRtb);

                }

                // Writes either the whole box or only the windowed range, depending on
                // localSelStart.
                ChangeRtbRtf(rtbSource, selStartPosition, nextTagIndex);

                if (doFreeze)
                {
                    targetRtb.Select(selStart, selLength);
                    parentEditor.RtbScroller.ResetScroll();

                    SlimFlex.unFreezeControl(targetRtb);
                    targetRtb.Refresh();

                    targetRtb.Tag = "";
                }
                XmlTester.XmlEditor.debugBuilderAppendLine("Colorize-Updated Rtb");
            }

            else
            {
                XmlTester.XmlEditor.debugBuilderAppendLine("Colorize-Cancelled");
            }

            return wasCancelled;
        }

        /// <summary>
        /// Parses the text split by start tag characters, builds the rtf for it
        /// and indexes every node; returns true when cancelled
        /// </summary>
        public bool DoColorize(XmlTester.AsyncContext syncContext, XmlTester.ColorizeOptions inOptions, string newText, bool useNewText, bool doRtfUpdate, int selStartPosition, int selLineCount, int nextTagIndex)
        {
            // Per-run counters are reset here whether the run is fresh or resumed.
            lineCountForPrint = 0;
            int frontPadding = 0;
            printPreviewFormat = inOptions.PrintPreviewFormat;
            nextTagCurrentLevel = -1;
            quitForLoopForUpdateFinish = false;
            doLineNumbers = inOptions.LineNumbers;
            // A fresh run takes the new text and splits it on '<', so every piece after the first
            // starts right after a '<'. Example: "<a>x</a>" gives "", "a>x" and "/a>". A resumed
            // run keeps the earlier pieces.
            if (nextTagIndex < 0)
            {
                localTextCopy = newText;
                tags = localTextCopy.Split('<');
            }
            if (syncContext.IsCancelling)
            {
                return true;
            }

            respectXmlSpace = inOptions.RespectSpace;
            listAllDblLineElements = new List<int>();
            listXmlSpaceFound = new List<bool>();
            listXmlSpaceFound.Add(false);
            autoPadEstimate = 0;
            paddingCheckCount = 0;
            doFinalCheckForWhiteSpace = true;
            commentMixedTextTag = false;
            resetStripWhiteSpace = false;
            strippedWhitespaceChars = 0;
            localSelEnd = -1;

            // Window size in lines: the caller's count when a selection position is given (70 if
            // none), 70 for fresh or early timer runs, 400 once the chunk timer has run twice.
            int maxRtfLines;
            if (selStartPosition > -1)
            {
                if (selLineCount > -1)
                {
                    maxRtfLines = selLineCount;
                }
                else
                {
                    maxRtfLines = 70;
                }
            }
            else if (UpdaterTimerCounter < 2)
            {
                maxRtfLines = 70;
            }
            else
            {
                maxRtfLines = 400;
            }

            // A fresh run resets comment and window state; a resumed run keeps them and restores
            // the rest from the cache below.
            if (nextTagIndex < 0)
            {
                localIndentMultiplier = indentationMultiple;
                doLineNeedCheck = true;
                commentTagOpenCloseNext = false;
                localDoRtfUpdate = doRtfUpdate;
                localSelStart = -1;
                rtfLineAddition = 0;
                commentTagOpen = false;
                commentTagOpenRtf = false;
                isUsingCachedTagIndex = false;
            }
            else
            {
                isUsingCachedTagIndex = true;
            }
            localRtfUpdateLines = 0;
            localRtfUpdateStarted = false;
            localRtfUpdateStopped = false;
            tagTypeWhenRtfStopped = TagType.Closed;
            tagClosePosAfterRtfStopped = -1;
            // Stripping follows the options, and the one-time indentation detection is tied to the
            // same setting.
            stripWhitespace = !inOptions.PreserveXmlWhitespace;
            doFinalCheckForWhiteSpace = !inOptions.PreserveXmlWhitespace;
            // ReformatSpaceTrim without a selection switches the indentation detection off.
            if (inOptions.ReformatSpaceTrim && inOptions.SelectionStart < 0)
            {
                doFinalCheckForWhiteSpace = false;
            }
            // Resumed runs and runs over the box's own text never strip, since the text must keep
            // the offsets already in the box and the index.
            if (isUsingCachedTagIndex || !useNewText)
            {
                doLineNeedCheck = false;
                stripWhitespace = false;
                doFinalCheckForWhiteSpace = false;
            }
            if (!isUsingCachedTagIndex)
            {
                insertLines = false;
            }
            try
            {
                int startTagIndex;
                // Fresh run: every list starts with one entry for level 0, whose parent is -1, so
                // the root has no parent.
                if (!isUsingCachedTagIndex)
                {
                    startTagIndex = 0;
                    firstIndexOfUnMatchedTag = -1;
                    iteration = new List<Dictionary<string, KeyValuePair<AllNodes, int>>>();
                    iteration.Add(new Dictionary<string, KeyValuePair<AllNodes, int>>());
                    listParentIndex = new List<int>();
                    listNodePointers = new List<int>();
                    listMixedContent = new List<bool[]>();
                    listInsertedLInes = new List<List<int[]>>();
                    // Node pointer for level 0 starts at -1.
                    listNodePointers.Add(-1);
                    listParentIndex.Add(-1);
                    listMixedContent.Add(new bool[2]);
                    listInsertedLInes.Add(new List<int[]>());
                    stackedNodeIndex = new Stack<int>();
                    stackedNodeIndexCom = new Stack<int>();
                    currentNode = null;
                    listAllNodes = new List<AllNodes>();
                    listAllNodesCount = 0;
                    listAllElements = new List<int>();
                    listAllMainNodes = new List<int>();
                    colElementIndex = 0;
                    aggStringLength = 0;
                    rtfConv = new RtfConverter();
                    currentLevel = 0;
                    // Regexes are rebuilt for every fresh run.
                    GetRegex(out splitQuotes, out embeddedDtd, out externalDtd);
                    stateOfPrevTag = TagType.Closed;
                    localTextCopyIsDirty = false;
                    commentBlockPadding = 0;
                    cachedStateOfPrevTag = TagType.Closed;
                }
                else
                {
                    // Resume: all state saved by CacheCurrentState is restored; listAllNodes,
                    // listAllElements, tags and localTextCopy are fields and stay from the earlier
                    // run.
                    stateOfPrevTag = cachedStateOfPrevTag;
                    startTagIndex = nextTagIndex;
                    stackedNodeIndex = cachedstackedNodeIndex;
                    stackedNodeIndexCom = cachedstackedNodeIndexCom;
                    currentNode = cachedcurrentNode;
                    currentLevel = cachedCurrentLevel;
                    commentLevel = cachedcommentLevel;
                    nextOffset = cachednextOffset;
                    nextCommentOffset = cachednextCommentOffset;
                    aggStringLength = cachedaggStringLength;
                    listAllNodesCount = cachedlistAllNodesCount;
                    respectXmlSpace = cachedrespectXmlSpace;
                    iteration = cachediteration;
                    listParentIndex = cachedlistParentIndex;
                    listNodePointers = cachedlistNodePointers;
                    colElementIndex = cachedcolElementIndex;
                    commentTagOpen = cachedcommentTagOpen;
                    commentTagOpenRtf = cachedcommentTagOpenRtf;
                    commentTagOpenCloseNext = cachedcommentTagOpenCloseNext;
                    commentTag = cachedcommentTag;
                    commentOpenNode = cachedcommentOpenNode;
                    commentBlockPadding = cachedcommentBlockPadding;
                }
                // sb is new for each run, so a resumed run's RTF holds only its own chunk.
                sb = new StringBuilder();
                // Resuming the pending chunk opens the window immediately, starting at the offset
                // cached when the last window closed.
                if (nextTagIndex > -1 && nextTagIndex == cachedNextTagIndex)
                {
                    localRtfUpdateStarted = true;
                    localRtfUpdateStopped = false;
                    localDoRtfUpdate = true;
                    localSelStart = cachedNextLocalSelStart;
                }
                if (doLineNumbers)
                {
                    sbAppend(6, "1".PadRight(5));
                }
                // Main loop: one iteration per '<'-separated piece, from 0 or from the resume
                // index.
                for (int i = startTagIndex; i < tags.Length; i++)
                {
                    if (syncContext.IsCancelling)
                    {
                        return true;
                    }
                    // Cancellation is checked on each piece.
                    prevLineAdded = lineAdded;
                    lineAdded = false;
                    if (quitForLoopForUpdateFinish)
                    {
                        break;
                    }
                    attNameIndent = 0;
                    string tag = tags[i];
                    inOptions.SetWithinRange(aggStringLength - 1);
                    // Example for the paste check below: with a block from 100 to 200, a piece
                    // whose '<' is at 150 and which is 30 characters long counts (150 and 180 both
                    // lie in it); one 60 long does not.
                    if (inOptions.RepeatColorize && !inOptions.ReformatSpaceTrim)
                    {
                        pastedBlock = false;
                    }
                    else
                    {
                        // The piece counts only when its '<', at aggStringLength - 1, and its last
                        // character both lie in the block.
                        pastedBlock = pasteData.IsWithinPasteBlock(aggStringLength - 1) && pasteData.IsWithinPasteBlock(aggStringLength - 1 + tag.Length);
                    }
                    // When a comment is open, the piece after the one that held "-->" clears all
                    // comment flags; otherwise the piece is remembered so the comment end can be
                    // located in it.
                    if (commentTagOpen)
                    {
                        if (commentTagOpenCloseNext)
                        {
                            commentTagOpen = false;
                            commentTagOpenRtf = false;
                            commentTagOpenCloseNext = false;
                        }
                        else
                        {
                            commentTag = tag;
                        }
                    }

                    #region decide which part of the text gets rtf
                    // Window logic applies only to partial updates: a selection position or a
                    // resume index.
                    if (doRtfUpdate && (selStartPosition > -1 || nextTagIndex > -1))
                    {
                        // The level at the first resumed piece is recorded for the indent of the
                        // joining line.
                        if (nextTagIndex > -1 && localRtfUpdateStarted && nextTagCurrentLevel < 0)
                        {
                            nextTagCurrentLevel = currentLevel + nextOffset;
                        }
                        // Before the window opens, each piece is tested; the first matching piece
                        // opens it and its '<' offset becomes localSelStart.
                        if (!localRtfUpdateStarted)
                        {
                            if (selStartPosition > -1)
                            {
                                // With a selection position, the window opens at the piece that
                                // contains it. Example: a piece whose '<' is at 40 and which is 15
                                // long matches positions 40 to 56.
                                localDoRtfUpdate = selStartPosition >= aggStringLength - 1 && selStartPosition <= aggStringLength + tags[i].Length;
                            }
                            else
                            {
                                // Otherwise it opens at the first piece whose '<' is at or after
                                // localSelStart.
                                localDoRtfUpdate = aggStringLength - 1 >= localSelStart;
                            }
                            if (localDoRtfUpdate)
                            {
                                if (aggStringLength < 1)
                                {
                                    localSelStart = 0;
                                }
                                else
                                {
                                    localSelStart = aggStringLength - 1;
                                }
                                localRtfUpdateStarted = true;
                            }
                        }
                        else if (localRtfUpdateLines > maxRtfLines + rtfLineAddition && !localRtfUpdateStopped)
                        {
                            // Window full: later pieces get no RTF, and the stop offset is
                            // recorded for ChangeRtbRtf.
                            localDoRtfUpdate = false;
                            localRtfUpdateStopped = true;
                            tagTypeWhenRtfStopped = stateOfPrevTag;
                            // The stop offset is the '<' of this piece, which is not yet emitted.
                            localSelEnd = aggStringLength - 1;
                            // State is cached before this piece is processed so a resumed run
                            // begins with it. The real colorer caches only when pieces remain and
                            // no fixed line count was given, and it goes on parsing to finish the
                            // index; the hidden colorer and resumed runs stop at the next piece.
                            if ((i + 1 < tags.Length && selLineCount < 0) || !isRealColorer)
                            {
                                CacheCurrentState(i);
                                if (isUsingCachedTagIndex || !isRealColorer)
                                {
                                    quitForLoopForUpdateFinish = true;
                                }
                            }
                            else
                            {
                                // Nothing left to resume: the cache is cleared so
                                // cachedNextTagIndex is -1.
                                ResetCachedState();
                            }
                        }
                    }
                    #endregion

                    // Piece 0 is the text before the first '<'.
                    if (i == 0)
                    {
                        // An empty first piece means the text starts with '<'; the offset becomes
                        // 1 so the '<' is at 0.
                        if (tag == "")
                        {
                            aggStringLength++;
                        }
                        else
                        {
                            string leadText = tag;
                            // Leading spaces and tabs are removed when stripping, unless the next
                            // piece is an XML declaration.
                            if ((stripWhitespace || pastedBlock) && localDoRtfUpdate && tags.Length > 1)
                            {
                                if (!tags[i + 1].ToLower().StartsWith("?xml"))
                                {
                                    int leadLength = leadText.Length;
                                    leadText = tag.TrimStart(' ', '\t');
                                    strippedWhitespaceChars += leadLength - leadText.Length;
                                    frontPadding = strippedWhitespaceChars;
                                }
                            }
                            sbAppend(0, leadText, EntityColorType.Element);
                            // The +1 covers the '<' that ends this piece.
                            aggStringLength += tag.Length + 1;
                        }
                    }
                    else if (tag == "")
                    {
                        // A second '<' right after a '<' gives an empty piece; it is written as a
                        // bare '<', colored 1 only when no block is open.
                        if (stateOfPrevTag == TagType.Closed)
                        {
                            sbAppend(1, "<");
                        }
                        else
                        {
                            sbAppend("<");
                        }
                        aggStringLength++;
                    }
                    else
                    {
                        // Line-insertion check only for the first 1000 pieces, and only until
                        // insertLines is decided.
                        if (doLineNeedCheck)
                        {
                            if (i < 1000 && doRtfUpdate && !insertLines && i + 1 < tags.Length)
                            {
                                string nextTag = tags[i + 1];
                                CheckInsertLineNeed(doRtfUpdate, nextTag, tag, ref doLineNeedCheck);
                            }
                        }
                        // Each piece starts with no level correction for its following line.
                        nextOffset = 0;
                        // A block left open by an earlier piece (CDATA, DTD, PI): this piece's '<'
                        // is part of that block's content.
                        if (stateOfPrevTag != TagType.Closed && !commentTagOpen)
                        {
                            #region continue a block left open by a previous tag
                            int closePos = -1;
                            int closeColor = 0;
                            int openColor = -1;
                            string closer = "";
                            // Closing text and colors for each kind of open block; an open comment
                            // is not handled here, since commentTagOpen sends those pieces down
                            // the tag path.
                            if (stateOfPrevTag == TagType.OpenCData)
                            {
                                closer = "]]>";
                                closeColor = 10;
                                openColor = 6;
                            }
                            else if (stateOfPrevTag == TagType.OpenDTDWhole)
                            {
                                closer = "]>";
                                closeColor = 1;
                                openColor = 1;
                            }
                            else if (stateOfPrevTag == TagType.OpenDTDPart)
                            {
                                closer = ">";
                                openColor = 1;
                                closeColor = 1;
                            }
                            else if (stateOfPrevTag == TagType.OpenPI)
                            {
                                closer = "?>";
                                closeColor = 1;
                                openColor = 12;
                            }
                            // With no closer for the state, closePos stays -1 and the piece counts
                            // as content.
                            if (closer != "")
                            {
                                closePos = tag.IndexOf(closer);
                            }
                            // The closer is in this piece: the block ends, the node's End is set
                            // and the node is stored; text after the closer is written as normal
                            // text.
                            if (closePos > -1)
                            {
                                // Block content before the closer; CDATA content keeps the fixed
                                // padding removed from its first line.
                                string blockText = tag.Remove(closePos);
                                if (stateOfPrevTag == TagType.OpenCData && (stripWhitespace || inOptions.NormalizeTextNodes))
                                {
                                    blockText = stripWhitespaceIfWanted(blockText, false, commentBlockPadding);
                                }
                                else if (stripWhitespace || inOptions.NormalizeTextNodes)
                                {
                                    blockText = stripWhitespaceIfWanted(blockText);
                                }
                                CheckNextTagOffset(tags, i, tag, cachedStateOfPrevTag);
                                // Text after the closer up to the next '<'.
                                string followText = tag.Substring(closePos + closer.Length);
                                followText = stripWhitespaceIfWanted(followText);
                                sbAppend(openColor, "<");
                                string rtfText = ConvertToRtf(blockText, -1);
                                sbAppend(rtfText);
                                sbAppend(closeColor, closer);
                                string rtfFollow = ConvertToRtf(followText, 0);
                                sbAppend(0, rtfFollow);
                                // Example: a CDATA continuation "more]]>tail" at offset 500 has
                                // the closer at 4, so End is 507, just past "]]>".
                                currentNode.End = aggStringLength + closePos + closer.Length;
                                // Records the first block close after the window stopped.
                                if (tagTypeWhenRtfStopped != TagType.Closed && tagClosePosAfterRtfStopped < 0)
                                {
                                    tagClosePosAfterRtfStopped = currentNode.End;
                                }
                                aggStringLength += tag.Length + 1;
                                // Processing instructions closed in a later piece are added as
                                // main nodes like those closed at once.
                                if (stateOfPrevTag == TagType.OpenPI)
                                {
                                    listAllMainNodesAdd(listAllNodesCount);
                                }
                                listAllNodesAdd(currentNode);
                                stateOfPrevTag = TagType.Closed;
                            }
                            else
                            {
                                // No closer yet: the whole piece is block content and the state
                                // stays open for the next piece.
                                sbAppend(openColor, "<");
                                CheckNextTagOffset(tags, i, tag, stateOfPrevTag);
                                string blockText = tag;
                                if (stateOfPrevTag == TagType.OpenCData && stripWhitespace)
                                {
                                    blockText = stripWhitespaceIfWanted(blockText, false, commentBlockPadding);
                                }
                                sbAppend(ConvertToRtf(blockText, -1));
                                aggStringLength += tag.Length + 1;
                            }
                            #endregion
                        }
                        else
                        {
                            // '!' starts a comment, CDATA, a DOCTYPE or another declaration.
                            if (tag[0] == '!')
                            {
                                int closeIndex = -1;
                                // A comment's node is stored at once, before its end is known, so
                                // nodes inside it get later indexes.
                                if (tag.StartsWith("!--"))
                                {
                                    #region comment
                                    string body = tag.Substring(3);
                                    // The AllNodes constructor receives the current comment flag,
                                    // so a comment inside a comment is marked as such.
                                    currentNode = new AllNodes(aggStringLength, colElementIndex, AllNodes.NodeType.Comment, currentLevel, commentTagOpen);
                                    AddChildToListAllNodes(isUsingCachedTagIndex);
                                    UpdateParentIndex(listParentIndex, currentNode);
                                    // The close is searched only in this piece; a comment
                                    // containing '<' spans several pieces.
                                    closeIndex = body.IndexOf("-->");
                                    listAllMainNodesAdd(listAllNodesCount);
                                    listAllNodesAdd(currentNode);
                                    if (closeIndex > -1)
                                    {
                                        stateOfPrevTag = TagType.Closed;
                                        // End is past "-->": 3 characters for "!--" plus 3 for
                                        // "-->". Example: "!-- hi -->x" at offset 200 has the
                                        // close at 4 in the body, so End is 210.
                                        currentNode.End = aggStringLength + closeIndex + 6;
                                        CheckNextTagOffset(tags, i, tag, stateOfPrevTag);
                                        string followText = body.Substring(closeIndex + 3);
                                        followText = stripWhitespaceIfWanted(followText);
                                        string commentText = body.Remove(closeIndex);
                                        bool doEndLine = false;
                                        // Comment text is stripped but gets no added line break.
                                        commentText = stripWhitespaceIfWanted(commentText, doEndLine);
                                        string rtfComment = ConvertToRtfNoOffset(commentText, 5);
                                        string rtfFollow = ConvertToRtf(followText, EntityColorType.Element, 0);
                                        sbAppend(1, "<!--", 5, rtfComment);
                                        sbAppend(1, "-->", 0, rtfFollow);
                                    }
                                    else
                                    {
                                        // Open comment: level, offset and mixed flag are saved so
                                        // ConvertToRtf can restore them at "-->", and the state
                                        // before the comment is kept in cachedStateOfPrevTag.
                                        commentOpenNode = currentNode;
                                        commentLevel = currentLevel;
                                        nextCommentOffset = nextOffset;
                                        commentMixedTextTag = mixedTextTag;
                                        cachedStateOfPrevTag = stateOfPrevTag;
                                        stateOfPrevTag = TagType.OpenComment;
                                        CheckNextTagOffset(tags, i, tag, stateOfPrevTag);
                                        body = stripWhitespaceIfWanted(body);
                                        body = ConvertToRtf(body, 5);
                                        sbAppend(1, "<!--");
                                        sbAppend(5, body);
                                        // From here pieces are parsed as tags with comment
                                        // coloring until ConvertToRtf sees "-->" in some piece's
                                        // text, for example "<!-- <a>x</a> -->" gives pieces "!--
                                        // ", "a>x" and "/a> -->", and the last one closes it.
                                        commentTagOpen = true;
                                        commentTagOpenRtf = true;
                                    }
                                    #endregion
                                }
                                else if (tag.StartsWith("![CDATA["))
                                {
                                    #region cdata
                                    // CDATA body follows the 8 characters of "![CDATA[".
                                    string body = tag.Substring(8);
                                    currentNode = new AllNodes(aggStringLength, colElementIndex, AllNodes.NodeType.CDATA, currentLevel, commentTagOpen);
                                    AddChildToListAllNodes(isUsingCachedTagIndex);
                                    closeIndex = body.IndexOf("]]>");
                                    int markColor = 10;
                                    int textColor = 6;
                                    int followColor = 0;
                                    // Inside a comment all parts are colored 5.
                                    if (commentTagOpenRtf)
                                    {
                                        markColor = 5;
                                        textColor = 5;
                                        followColor = 5;
                                    }
                                    if (closeIndex > -1)
                                    {
                                        stateOfPrevTag = TagType.Closed;
                                        // End is past "]]>": 8 characters for "![CDATA[" plus 3.
                                        currentNode.End = aggStringLength + closeIndex + 11;
                                        listAllNodesAdd(currentNode);
                                        CheckNextTagOffset(tags, i, tag, stateOfPrevTag);
                                        string followText = body.Substring(closeIndex + 3);
                                        followText = stripWhitespaceIfWanted(followText);
                                        string cdataText = body.Remove(closeIndex);
                                        cdataText = stripWhitespaceIfWanted(cdataText);
                                        body = ConvertToRtfNoOffset(cdataText, 6);
                                        sbAppend(markColor, "<![CDATA[", textColor, body);
                                        string rtfFollow = ConvertToRtf(followText, EntityColorType.Element, followColor);
                                        sbAppend(markColor, "]]>", followColor, rtfFollow);
                                    }
                                    else
                                    {
                                        stateOfPrevTag = TagType.OpenCData;
                                        CheckNextTagOffset(tags, i, tag, stateOfPrevTag);
                                        // For an open CDATA section with stripping, if the content
                                        // starts with a line break, the spaces after it are
                                        // removed and their number is kept as the padding to
                                        // remove from each later CDATA line.
                                        if (stripWhitespace || pastedBlock)
                                        {
                                            int bodyLength = body.Length;
                                            string trimmed = body;
                                            commentBlockPadding = 0;
                                            if (trimmed.Length > 1)
                                            {
                                                // Only spaces directly after the first line break
                                                // are counted; other content is left as is.
                                                if (trimmed[0] == '\n')
                                                {
                                                    trimmed = trimmed.Substring(1).TrimStart(' ');
                                                    body = "\n" + trimmed;
                                                    commentBlockPadding = bodyLength - body.Length;
                                                    strippedWhitespaceChars += commentBlockPadding;
                                                }
                                            }
                                        }
                                        body = ConvertToRtf(body, textColor);
                                        sbAppend(markColor, "<![CDATA[", textColor, body);
                                    }
                                    #endregion
                                }
                                else if (embeddedDtd.IsMatch(tag))
                                {
                                    #region dtd with internal subset
                                    // DOCTYPE with an internal subset: ends at "]>" rather than at
                                    // the first '>'.
                                    string body = tag;
                                    currentNode = new AllNodes(aggStringLength, colElementIndex, AllNodes.NodeType.DTD, currentLevel, commentTagOpen);
                                    UpdateParentIndex(listParentIndex, currentNode);
                                    closeIndex = body.IndexOf("]>");
                                    int followColor = 0;
                                    int dtdColor = 1;
                                    if (commentTagOpenRtf)
                                    {
                                        followColor = 5;
                                        dtdColor = 5;
                                    }
                                    if (closeIndex > -1)
                                    {
                                        // End is set at the offset of "]>" in the text.
                                        currentNode.End = aggStringLength + closeIndex;
                                        listAllNodesAdd(currentNode);
                                        stateOfPrevTag = TagType.Closed;
                                        CheckNextTagOffset(tags, i, tag, stateOfPrevTag);
                                        string dtdText = ConvertToRtf(body.Remove(closeIndex), dtdColor);
                                        string followText = body.Substring(closeIndex + 2);
                                        followText = stripWhitespaceIfWanted(followText);
                                        string rtfFollow = ConvertToRtf(followText, EntityColorType.Element, followColor);
                                        sbAppend(dtdColor, "<");
                                        sbAppend(dtdText + "]>");
                                        sbAppend(followColor, rtfFollow);
                                    }
                                    else
                                    {
                                        stateOfPrevTag = TagType.OpenDTDWhole;
                                        CheckNextTagOffset(tags, i, tag, stateOfPrevTag);
                                        body = ConvertToRtf(body, dtdColor);
                                        sbAppend(dtdColor, "<");
                                        sbAppend(body);
                                    }
                                    #endregion
                                }
                                else if (externalDtd.IsMatch(tag))
                                {
                                    #region dtd without internal subset
                                    // DOCTYPE without an internal subset ends at the first '>'.
                                    string body = tag;
                                    currentNode = new AllNodes(aggStringLength, colElementIndex, AllNodes.NodeType.DTD, currentLevel, commentTagOpen);
                                    UpdateParentIndex(listParentIndex, currentNode);
                                    closeIndex = body.IndexOf(">");
                                    int followColor = 0;
                                    int dtdColor = 1;
                                    if (commentTagOpenRtf)
                                    {
                                        followColor = 5;
                                        dtdColor = 5;
                                    }
                                    if (closeIndex > -1)
                                    {
                                        // End is set at the offset of that '>'.
                                        currentNode.End = aggStringLength + closeIndex;
                                        listAllNodesAdd(currentNode);
                                        stateOfPrevTag = TagType.Closed;
                                        CheckNextTagOffset(tags, i, tag, stateOfPrevTag);
                                        string dtdText = ConvertToRtf(body.Remove(closeIndex), dtdColor);
                                        dtdText += ">";
                                        string followText = body.Substring(closeIndex + 1);
                                        followText = stripWhitespaceIfWanted(followText);
                                        string rtfFollow = ConvertToRtf(followText, EntityColorType.Element, followColor);
                                        sbAppend(dtdColor, "<");
                                        sbAppend(dtdText);
                                        sbAppend(followColor, rtfFollow);
                                    }
                                    else
                                    {
                                        stateOfPrevTag = TagType.OpenDTDPart;
                                        CheckNextTagOffset(tags, i, tag, stateOfPrevTag);
                                        body = ConvertToRtf(body, dtdColor);
                                        sbAppend(dtdColor, "<");
                                        sbAppend(body);
                                    }
                                    #endregion
                                }
                                else
                                {
                                    // Any other '!' declaration: its node is created but stored
                                    // only if it is closed in a later piece.
                                    int markColor = 3;
                                    int dtdColor = 1;
                                    if (commentTagOpenRtf)
                                    {
                                        markColor = 5;
                                        dtdColor = 5;
                                    }
                                    currentNode = new AllNodes(aggStringLength, colElementIndex, AllNodes.NodeType.DTD, currentLevel, commentTagOpen);
                                    UpdateParentIndex(listParentIndex, currentNode);
                                    // Before any element, the declaration stays open until a '>'
                                    // in a later piece; after the root has started it is taken as
                                    // closed.
                                    if (listAllElements.Count > 0)
                                    {
                                        stateOfPrevTag = TagType.Closed;
                                    }
                                    else
                                    {
                                        stateOfPrevTag = TagType.OpenDTDPart;
                                    }
                                    CheckNextTagOffset(tags, i, tag, stateOfPrevTag);
                                    string body = ConvertToRtf(tag, dtdColor);
                                    sbAppend(markColor, "<");
                                    sbAppend(dtdColor, body);
                                }
                            }
                            else if (tag[0] == '?')
                            {
                                #region processing instruction
                                // Processing instruction: the piece starts with '?'.
                                int markColor = 1;
                                if (commentTagOpenRtf)
                                {
                                    markColor = 5;
                                }
                                string body = tag.Substring(1);
                                currentNode = new AllNodes(aggStringLength, colElementIndex, AllNodes.NodeType.PI, currentLevel, commentTagOpen);
                                UpdateParentIndex(listParentIndex, currentNode);
                                int closeIndex = body.IndexOf("?>");
                                if (closeIndex > -1)
                                {
                                    bool isXmlDeclaration = false;
                                    // "xml" followed by whitespace marks the XML declaration, so
                                    // "?xml-stylesheet" is an ordinary PI.
                                    if (body.Length > 4)
                                    {
                                        if (body.Remove(3).ToLower() == "xml" && char.IsWhiteSpace(body[3]))
                                        {
                                            isXmlDeclaration = true;
                                        }
                                    }
                                    // The declaration is not a main node and not a child of
                                    // anything.
                                    if (!isXmlDeclaration)
                                    {
                                        listAllMainNodesAdd(listAllNodesCount);
                                        AddChildToListAllNodes(isUsingCachedTagIndex);
                                    }
                                    // End is past "?>": 1 for '?', plus the close offset, plus 2.
                                    currentNode.End = aggStringLength + closeIndex + 3;
                                    listAllNodesAdd(currentNode);
                                    stateOfPrevTag = TagType.Closed;
                                    CheckNextTagOffset(tags, i, tag, stateOfPrevTag);
                                    string followText = body.Substring(closeIndex + 2);
                                    followText = stripWhitespaceIfWanted(followText);
                                    body = body.Remove(closeIndex);
                                    // ColorPi colors target, data, "?>" and the text after it.
                                    body = ColorPi(body, followText, true);
                                    sbAppend(markColor, "<?" + body);
                                }
                                else
                                {
                                    // PI without "?>" here stays open, and the next pieces are its
                                    // content until "?>".
                                    stateOfPrevTag = TagType.OpenPI;
                                    CheckNextTagOffset(tags, i, tag, stateOfPrevTag);
                                    body = ColorPi(body, "", false);
                                    sbAppend(markColor, "<?" + body);
                                }
                                #endregion
                            }
                            else
                            {
                                #region element start or end tag
                                // Element start, end or empty tag; every such piece closes any
                                // open state.
                                bool isUnmatched = false;
                                stateOfPrevTag = TagType.Closed;
                                mixedTextTag = false;
                                int markColor = 1;
                                if (commentTagOpenRtf)
                                {
                                    markColor = 5;
                                }
                                int closePos = -1;
                                int partIndex = 0;
                                string rtfFollow = "";
                                string emptyMark = "";
                                int nameEnd = -1;
                                ElementTagType elementTagType = ElementTagType.unknown;
                                // Level before this tag changes it: the element's own level for a
                                // start tag, one above the closed element for an end tag.
                                int tagLevel = currentLevel;
                                bool isNameStart = false;
                                int closedNodeIndex = -1;
                                // Padding detection looks at this piece before the next piece's
                                // start tag.
                                if (doFinalCheckForWhiteSpace || stripWhitespace)
                                {
                                    CheckForPadding(useNewText, i, tag);
                                }
                                string body;
                                // End tag: the top start tag is peeked first so its level is known
                                // before UpdateMatchingStartTag pops it.
                                if (tag[0] == '/')
                                {
                                    elementTagType = ElementTagType.close;
                                    // An empty stack gives -1, and a lookup with it later fails
                                    // inside a try.
                                    if (stackedNodeIndex.Count > 0)
                                    {
                                        closedNodeIndex = stackedNodeIndex.Peek();
                                    }
                                    else
                                    {
                                        closedNodeIndex = -1;
                                    }
                                    // Inside a comment the comment stack is used, so commented-out
                                    // tags never pop real start tags.
                                    if (commentTagOpen)
                                    {
                                        isUnmatched = UpdateMatchingStartTag(stackedNodeIndexCom, aggStringLength, tag);
                                    }
                                    else
                                    {
                                        isUnmatched = UpdateMatchingStartTag(stackedNodeIndex, aggStringLength, tag);
                                    }
                                    body = tag.Substring(1);
                                    sbAppend(markColor, "</");
                                    // Level drops for the end tag itself, so it is indented like
                                    // its start tag.
                                    currentLevel--;
                                    // If the closed element's content turned out mixed, line
                                    // breaks inserted into it are cut out of sb.
                                    if (insertLines)
                                    {
                                        try
                                        {
                                            int closedLevel = listAllNodes[closedNodeIndex].Level;
                                            if (listMixedContent[closedLevel][1])
                                            {
                                                // mixed content: take back the lines that were inserted
                                                List<int[]> inserted = listInsertedLInes[closedLevel];
                                                // Removal runs from the last insert to the first, so
                                                // earlier sb positions stay valid.
                                                for (int k = inserted.Count - 1; k > -1; k--)
                                                {
                                                    int[] insertedLine = inserted[k];
                                                    sb.Remove(insertedLine[0], insertedLine[1]);
                                                    lineCountForPrint--;
                                                }
                                                listInsertedLInes[closedLevel].Clear();
                                            }
                                        }
                                        catch { }
                                    }
                                }
                                else
                                {
                                    // Start or empty tag: node created now, stored after the tag
                                    // has been read.
                                    body = tag;
                                    currentNode = new AllNodes(aggStringLength, colElementIndex, AllNodes.NodeType.Element, currentLevel, commentTagOpen);
                                    // Elements inside comments and on resume are not added to the
                                    // element list.
                                    if (!isUsingCachedTagIndex && !commentTagOpen)
                                    {
                                        listAllElements.Add(listAllNodesCount);
                                    }
                                    colElementIndex++;
                                    sbAppend(markColor, "<");
                                    // A name must start with a letter or '_'; isNameStart decides
                                    // whether the tag counts as an element for levels.
                                    if (tag.Length > 1)
                                    {
                                        char firstChar = tag[0];
                                        if (char.IsLetter(firstChar) || firstChar == '_')
                                        {
                                            isNameStart = true;
                                        }
                                    }
                                }

                                // splitQuotes yields quoted strings, runs without quotes, and lone
                                // quotes, so in a well-formed tag even parts lie outside quotes.
                                // Example: `a x="1" y='>'>` gives `a x=`, `"1"`, ` y=`, `'>'`,
                                // `>`; the '>' in part 3 is inside quotes and the tag close is
                                // found at 0 in part 4.
                                MatchCollection parts = splitQuotes.Matches(body);
                                bool hasClose = false;
                                int closeInPart = -1;
                                int closePartIndex = -1;
                                char[] scriptChars = null;
                                bool maybeScript = false;
                                bool checkScript = false;
                                // Inside a comment, characters typical of script are checked so
                                // commented-out code is not treated as nested tags.
                                if (commentTagOpen)
                                {
                                    checkScript = true;
                                    scriptChars = new char[] { ';', '+', '{', '}' };
                                }
                                int partCount = -1;
                                // First pass over the parts: finds the first part outside quotes
                                // holding '>' and notes whether script characters occur before it.
                                foreach (Match part in parts)
                                {
                                    if (syncContext.IsCancelling)
                                    {
                                        return true;
                                    }
                                    partCount++;
                                    if (partCount % 2 == 0)
                                    {
                                        closeInPart = part.Value.IndexOf('>');
                                        if (closeInPart > -1)
                                        {
                                            if (checkScript)
                                            {
                                                string beforeClose = part.Value;
                                                if (closeInPart > 0 && closeInPart < beforeClose.Length - 1)
                                                {
                                                    beforeClose = beforeClose.Remove(closeInPart);
                                                }
                                                if (closeInPart > 0)
                                                {
                                                    if (beforeClose.IndexOfAny(scriptChars) > -1)
                                                    {
                                                        maybeScript = true;
                                                    }
                                                }
                                            }
                                            closePartIndex = partCount;
                                            break;
                                        }
                                        if (checkScript)
                                        {
                                            if (part.Value.IndexOfAny(scriptChars) > -1)
                                            {
                                                maybeScript = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (closePartIndex > -1)
                                {
                                    hasClose = true;
                                }
                                // A '>' at the start of its part also counts as a valid name
                                // start.
                                if (closeInPart == 0)
                                {
                                    isNameStart = true;
                                }
                                // Only a start tag with a '>' and a valid name raises the level;
                                // empty tags lower it again when their '/' is found.
                                if (hasClose && isNameStart && elementTagType != ElementTagType.close && !maybeScript)
                                {
                                    currentLevel++;
                                }
                                // Tags with no '>' or with an invalid name are handled like
                                // script: ResolveIndent returns 0 for them.
                                if (!maybeScript)
                                {
                                    maybeScript = !hasClose || !isNameStart;
                                }
                                // xml:space handling: the preserve flag is taken from the parent's
                                // level and copied to this element's level.
                                if (respectXmlSpace)
                                {
                                    int spaceLevel;
                                    // For a start tag the parent is at tagLevel - 1; for an end
                                    // tag tagLevel is one above the closed element, so its parent
                                    // is at tagLevel - 2.
                                    if (elementTagType != ElementTagType.close)
                                    {
                                        spaceLevel = tagLevel - 1;
                                    }
                                    else
                                    {
                                        spaceLevel = tagLevel - 2;
                                    }
                                    bool spaceFound;
                                    if (spaceLevel > -1 && spaceLevel < listXmlSpaceFound.Count)
                                    {
                                        spaceFound = listXmlSpaceFound[spaceLevel];
                                    }
                                    else
                                    {
                                        spaceFound = false;
                                    }
                                    xmlSpaceIsCurrent = spaceFound;
                                    if (elementTagType != ElementTagType.close)
                                    {
                                        ResetXmlSpaceFound(listXmlSpaceFound, tagLevel, spaceFound);
                                    }
                                }

                                string attName = "";
                                int equalsPos = -1;
                                bool commentEndsInTag = false;
                                int nameIndent = 0;
                                string namePrefix = "";
                                // lineSoFar holds the text of the current line of the tag as far
                                // as it is known; ResolveIndent and CalculateIndent use only its
                                // length.
                                string lineSoFar = "";
                                bool nameOnOwnLine = false;
                                int namePadding = 0;
                                // Second pass writes the parts, stopping after the part that holds
                                // the tag's '>'.
                                foreach (Match part in parts)
                                {
                                    if (syncContext.IsCancelling)
                                    {
                                        return true;
                                    }
                                    string partText = part.Value;
                                    // The last part never gets an attribute indent.
                                    if (partIndex == parts.Count - 1)
                                    {
                                        attNameIndent = 0;
                                    }
                                    if (partIndex % 2 == 0)
                                    {
                                        // outside quotes: name, attribute names and tag close
                                        if (partIndex == closePartIndex)
                                        {
                                            // The '>' position is taken only in the part found by
                                            // the first pass.
                                            closePos = closeInPart;
                                        }
                                        if (closePos > -1)
                                        {
                                            attNameIndent = 0;
                                            // A '/' right before '>' makes the tag empty: the node
                                            // type changes, its error flag is cleared, and the
                                            // level goes back down.
                                            if (closePos > 0)
                                            {
                                                if (partText[closePos - 1] == '/')
                                                {
                                                    elementTagType = ElementTagType.empty;
                                                    currentNode.Type = AllNodes.NodeType.EmptyElement;
                                                    currentNode.Error = false;
                                                    emptyMark = "/";
                                                    currentLevel--;
                                                    partText = partText.Remove(closePos - 1);
                                                }
                                                else
                                                {
                                                    partText = partText.Remove(closePos);
                                                }
                                                // "--" right before '>' inside a comment means the
                                                // comment closes inside this tag; the '>' is then
                                                // written with the name or text.
                                                if (commentTagOpen)
                                                {
                                                    if (partText.EndsWith("--"))
                                                    {
                                                        commentEndsInTag = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                partText = "";
                                            }
                                            // Start tag confirmed: pushed on its stack, and the
                                            // per-level tables for its children are reset, with
                                            // this node as their parent.
                                            if (elementTagType != ElementTagType.close && elementTagType != ElementTagType.empty && hasClose && isNameStart)
                                            {
                                                elementTagType = ElementTagType.open;
                                                // The mixed-content test is skipped after a piece
                                                // that got an inserted line break.
                                                if (!prevLineAdded)
                                                {
                                                    mixedTextTag = CheckForMixedContent(closePos, tag, stateOfPrevTag, i);
                                                }
                                                if (commentTagOpen)
                                                {
                                                    stackedNodeIndexCom.Push(listAllNodesCount);
                                                }
                                                else
                                                {
                                                    // currentLevel is already the child level here, so
                                                    // level currentLevel - 1 is this element's own
                                                    // level.
                                                    if (currentLevel > -1)
                                                    {
                                                        try
                                                        {
                                                            // Exceptions from the table resets are swallowed;
                                                            // the node is pushed regardless.
                                                            ResetParent(listParentIndex, currentLevel, listAllNodesCount);
                                                            ResetNodePointers(listNodePointers, currentLevel);
                                                            ResetIteration(iteration, currentLevel);
                                                            ResetMixed(listMixedContent, currentLevel - 1);
                                                            ResetInsertLines(listInsertedLInes, currentLevel - 1);
                                                        }
                                                        catch { }
                                                    }
                                                    stackedNodeIndex.Push(listAllNodesCount);
                                                }
                                            }
                                        }
                                        // Part 0 holds the element name, maybe followed by
                                        // whitespace and attribute names.
                                        if (partIndex == 0)
                                        {
                                            // The name ends at the first space, line break or tab.
                                            nameEnd = partText.IndexOfAny(new char[] { ' ', '\n', '\t' });
                                            string elName = "";
                                            if (nameEnd > 0)
                                            {
                                                elName = partText.Substring(0, nameEnd);
                                            }
                                            // Whitespace after the name is skipped; spaces after a
                                            // line break are counted in namePadding, which starts
                                            // over at each break.
                                            if (nameEnd > -1 && nameEnd + 1 < partText.Length)
                                            {
                                                char nextChar = partText[nameEnd + 1];
                                                while (char.IsWhiteSpace(nextChar))
                                                {
                                                    if (nextChar == '\n')
                                                    {
                                                        namePadding = 0;
                                                    }
                                                    else
                                                    {
                                                        namePadding++;
                                                    }
                                                    nameEnd++;
                                                    if (!(nameEnd + 1 < partText.Length))
                                                    {
                                                        break;
                                                    }
                                                    nextChar = partText[nameEnd + 1];
                                                }
                                            }
                                            // Name color 2; inside a comment 8, or 5 for an
                                            // unmatched end tag.
                                            int nameColor;
                                            if (commentTagOpenRtf)
                                            {
                                                if (isUnmatched)
                                                {
                                                    nameColor = 5;
                                                }
                                                else
                                                {
                                                    nameColor = 8;
                                                }
                                            }
                                            else
                                            {
                                                nameColor = 2;
                                            }
                                            if (nameEnd > -1)
                                            {
                                                // Padding after the name is kept only when stripping
                                                // inside the window.
                                                if ((!stripWhitespace && !pastedBlock) || !localDoRtfUpdate)
                                                {
                                                    namePadding = 0;
                                                }
                                                // Example: part "a\n    x=" ends the name at 1 and
                                                // counts 4 spaces, so nameText is "a\n", 4
                                                // characters count as stripped, and "x=" is left for
                                                // the attributes.
                                                string nameText = partText.Substring(0, nameEnd + 1 - namePadding);
                                                strippedWhitespaceChars += namePadding;
                                                // Where the first line break falls decides how the
                                                // indent of following lines is measured: one inside
                                                // the name text gives a fixed-width prefix, one
                                                // later measures from the text before it.
                                                int lineBreak = partText.IndexOf('\n');
                                                bool breakInName = false;
                                                if (lineBreak > -1)
                                                {
                                                    if (lineBreak < nameText.Length)
                                                    {
                                                        breakInName = true;
                                                        namePrefix = "----";
                                                        attNameIndent = ResolveIndent(tag, -1, closeInPart, maybeScript, namePrefix);
                                                        nameOnOwnLine = true;
                                                    }
                                                    else
                                                    {
                                                        namePrefix = '<' + partText.Substring(0, lineBreak);
                                                        attNameIndent = ResolveIndent(tag, lineBreak, closeInPart, maybeScript, partText);
                                                    }
                                                }
                                                else
                                                {
                                                    namePrefix = '<' + nameText;
                                                    attNameIndent = ResolveIndent(tag, -1, closeInPart, maybeScript, nameText);
                                                }
                                                // lineSoFar is set to a string whose length is the
                                                // width of the line so far.
                                                if (lineBreak > -1)
                                                {
                                                    if (breakInName)
                                                    {
                                                        int nextBreak = partText.IndexOf('\n', nameText.Length);
                                                        if (nextBreak > -1)
                                                        {
                                                            lineSoFar = namePrefix + new string('&', 4);
                                                        }
                                                        else
                                                        {
                                                            lineSoFar = namePrefix + new string('*', 1 + (partText.Length - nameText.Length));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        lineSoFar = namePrefix;
                                                    }
                                                }
                                                else
                                                {
                                                    lineSoFar = '<' + partText;
                                                }
                                                // The indent after the name is kept so each
                                                // attribute part can return to it.
                                                nameIndent = attNameIndent;
                                                attsOk = true;
                                                // parts[Count - 2] is the quoted part before the
                                                // last; length 1 means a lone quote. Example: `a
                                                // x="abc>` gives `a x=`, `"`, `abc>`, so attsOk is
                                                // false.
                                                if (parts.Count > 1)
                                                {
                                                    string lastValue = parts[parts.Count - 2].Value;
                                                    attsOk = lastValue.Length > 1;
                                                }
                                                sbAppend(nameColor, nameText, EntityColorType.None);
                                                // With a line break inside the name, the indent is
                                                // measured again from the adjusted line.
                                                if (breakInName)
                                                {
                                                    attNameIndent = ResolveIndent(tag, -1, closeInPart, maybeScript, lineSoFar);
                                                }
                                                // What remains of part 0 after the name is handled
                                                // as attribute text below.
                                                partText = partText.Substring(nameEnd + 1);
                                            }
                                            else
                                            {
                                                // Part 0 with no whitespace is all name, as in "a"
                                                // from "a>".
                                                elName = partText;
                                                if (commentEndsInTag)
                                                {
                                                    sbAppend(nameColor, partText + ">", EntityColorType.None);
                                                }
                                                else
                                                {
                                                    sbAppend(nameColor, partText, EntityColorType.None);
                                                }
                                                partText = "";
                                            }
                                            // Start and empty tags register the element: preserve
                                            // detection, parent, sibling pointer, child link and
                                            // name number.
                                            if (elementTagType != ElementTagType.close)
                                            {
                                                if (localDoRtfUpdate && currentLevel - 1 < listXmlSpaceFound.Count && (stripWhitespace || insertLines || inOptions.NormalizeTextNodes))
                                                {
                                                    try
                                                    {
                                                        // With RespectSpace, an element named text or pre,
                                                        // with any prefix removed and compared in lower
                                                        // case, makes its level preserve whitespace.
                                                        if (respectXmlSpace && !listXmlSpaceFound[currentLevel - 1])
                                                        {
                                                            string localName = elName.ToLower();
                                                            int colonPos = localName.IndexOf(':');
                                                            if (colonPos > -1 && colonPos + 1 < localName.Length)
                                                            {
                                                                localName = localName.Substring(colonPos + 1);
                                                            }
                                                            if (localName == "text" || localName == "pre")
                                                            {
                                                                listXmlSpaceFound[currentLevel - 1] = true;
                                                                xmlSpaceIsCurrent = true;
                                                            }
                                                        }
                                                    }
                                                    catch { }
                                                }
                                                // Parent and sibling position come from the
                                                // per-level tables at this tag's level; nodes inside
                                                // comments get none.
                                                if (tagLevel > -1 && tagLevel < listParentIndex.Count && !commentTagOpen)
                                                {
                                                    try
                                                    {
                                                        currentNode.ParentIndex = listParentIndex[tagLevel];
                                                        currentNode.NodePointer = listNodePointers[tagLevel];
                                                    }
                                                    catch { }
                                                    // The next element at this level gets the next
                                                    // position.
                                                    listNodePointers[tagLevel] = listNodePointers[tagLevel] + 1;
                                                    AddChildToListAllNodes(isUsingCachedTagIndex, tagLevel);
                                                }
                                                if (!commentTagOpen)
                                                {
                                                    // Same-named siblings get 0, 1, 2 in document order.
                                                    currentNode.NameNumber = UpdateIteration(iteration, elName, tagLevel, currentNode);
                                                }
                                                currentNode.NameLength = elName.Length;
                                            }
                                            // An empty tag is checked for a valid first name
                                            // character, since it has no end tag to do that check.
                                            if (elementTagType == ElementTagType.empty)
                                            {
                                                CheckFirstTagChar(currentNode);
                                            }
                                        }
                                        else
                                        {
                                            // A later part outside quotes: lineSoFar restarts when
                                            // its leading whitespace holds a line break, keeping
                                            // the width of the name prefix when there is one.
                                            if (partText != string.Empty)
                                            {
                                                int partLength = partText.Length;
                                                string trimmedPart = partText.TrimStart(' ', '\t', '\n');
                                                int leadSpace = partLength - trimmedPart.Length;
                                                int leadBreak = -1;
                                                string linePrefix = lineSoFar;
                                                // LastIndexOf searches back from the end of the
                                                // leading whitespace, so it finds the last break
                                                // before the attribute text.
                                                if (leadSpace > 0 && leadSpace < partText.Length)
                                                {
                                                    leadBreak = partText.LastIndexOf('\n', leadSpace);
                                                    if (leadBreak > -1)
                                                    {
                                                        if (namePrefix == string.Empty)
                                                        {
                                                            linePrefix = "";
                                                        }
                                                        else
                                                        {
                                                            linePrefix = new string('P', namePrefix.Length - 1);
                                                        }
                                                    }
                                                }
                                                // lineSoFar gets the text up to the first line break
                                                // of the trimmed part.
                                                int trimmedBreak = trimmedPart.IndexOf('\n');
                                                if (trimmedBreak > -1)
                                                {
                                                    lineSoFar = linePrefix + trimmedPart.Substring(0, trimmedBreak);
                                                }
                                                else
                                                {
                                                    lineSoFar = linePrefix + trimmedPart;
                                                }
                                            }
                                            // Each attribute part returns to the indent saved
                                            // after the name.
                                            attNameIndent = nameIndent;
                                        }
                                        // An '=' marks an attribute name; the value comes in the
                                        // next, quoted part.
                                        equalsPos = partText.IndexOf('=');
                                        if (equalsPos > -1 && !commentEndsInTag)
                                        {
                                            attName = partText.Remove(equalsPos) + "=";
                                            // stripAttName normalizes whitespace in the name part
                                            // and counts what it removes.
                                            attName = stripAttName(partIndex, attName);
                                            string attValue = partText.Substring(equalsPos + 1);
                                            sbAppend(3, attName, EntityColorType.None);
                                            string indentText = lineSoFar;
                                            // On part 0 the measuring text is one shorter than
                                            // lineSoFar.
                                            if (partIndex == 0 && lineSoFar.Length > 1)
                                            {
                                                indentText = new string('p', lineSoFar.Length - 1);
                                            }
                                            attNameIndent = ResolveIndent(tag, -1, closeInPart, maybeScript, indentText);
                                            sbAppend(1, attValue, EntityColorType.Attribute);
                                        }
                                        else if (partText != "")
                                        {
                                            // Text outside quotes without '=' is written as is,
                                            // stripped when stripping is on.
                                            string otherText = partText;
                                            if (stripWhitespace)
                                            {
                                                otherText = stripWhitespaceIfWanted(otherText, false);
                                            }
                                            if (commentEndsInTag)
                                            {
                                                sbAppend(3, otherText + ">", EntityColorType.None);
                                            }
                                            else
                                            {
                                                sbAppend(3, otherText, EntityColorType.None);
                                            }
                                        }
                                        if (closePos > -1)
                                        {
                                            #region tag close and following text
                                            // The next piece is checked for an end tag so the next
                                            // line gets the closer's level.
                                            CheckNextTagOffset(tags, i, tag, stateOfPrevTag);
                                            if (i > 1 && localDoRtfUpdate)
                                            {
                                                string prevTag = tags[i - 1];
                                                if (stripWhitespace && !xmlSpaceIsCurrent)
                                                {
                                                    prevTag = prevTag.TrimEnd(' ', '\t');
                                                    if (prevTag.Length > 0)
                                                    {
                                                        // An open tag that follows text on the same line
                                                        // undoes a negative offset set by an earlier piece.
                                                        if (prevTag[prevTag.Length - 1] != '\n' && elementTagType == ElementTagType.open && stillOnOffsetLine && nextOffset < 0)
                                                        {
                                                            nextOffset++;
                                                        }
                                                    }
                                                }
                                            }
                                            // End for start and empty tags is past the '>': offset
                                            // of the piece, plus the part's offset, plus the '>'
                                            // position, plus 1.
                                            if (elementTagType != ElementTagType.close)
                                            {
                                                currentNode.End = part.Index + aggStringLength + 1 + closePos;
                                                currentNode.StartTagLength = currentNode.End - currentNode.Start;
                                            }
                                            // Text after the '>' is everything left in the piece,
                                            // up to the next '<'.
                                            StringBuilder followBuilder = new StringBuilder();
                                            attNameIndent = 0;
                                            followBuilder.Append(part.Value.Substring(closePos + 1));
                                            for (int k = partIndex + 1; k < parts.Count; k++)
                                            {
                                                followBuilder.Append(parts[k].Value);
                                            }
                                            string followText = followBuilder.ToString();
                                            int parentLevel = -1;
                                            bool addLine = false;
                                            // With line insertion and no text after the tag, a
                                            // line break is added unless the content is mixed or
                                            // preserves whitespace.
                                            if (insertLines && followText == string.Empty)
                                            {
                                                try
                                                {
                                                    // After a start tag, a break is added only if the
                                                    // next piece is not an end tag, so "<a></a>" stays
                                                    // on one line.
                                                    if (elementTagType == ElementTagType.open)
                                                    {
                                                        if (i + 1 < tags.Length)
                                                        {
                                                            if (tags[i + 1][0] != '/')
                                                            {
                                                                addLine = true;
                                                                parentLevel = tagLevel;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // After empty and end tags the parent's mixed flags
                                                        // decide.
                                                        if (elementTagType == ElementTagType.empty)
                                                        {
                                                            parentLevel = listAllNodes[currentNode.ParentIndex].Level;
                                                        }
                                                        else if (elementTagType == ElementTagType.close)
                                                        {
                                                            AllNodes closedNode = listAllNodes[closedNodeIndex];
                                                            if (closedNode.ParentIndex > -1)
                                                            {
                                                                parentLevel = listAllNodes[closedNode.ParentIndex].Level;
                                                            }
                                                        }
                                                        if (parentLevel > -1)
                                                        {
                                                            bool[] mixed = listMixedContent[parentLevel];
                                                            if (!mixed[0] && !mixed[1])
                                                            {
                                                                addLine = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // An end tag with no parent (the root) always gets
                                                            // the break.
                                                            addLine = true;
                                                        }
                                                    }
                                                    if (addLine)
                                                    {
                                                        bool preserveSpace;
                                                        if (respectXmlSpace && parentLevel > -1 && parentLevel < listXmlSpaceFound.Count)
                                                        {
                                                            preserveSpace = listXmlSpaceFound[parentLevel];
                                                        }
                                                        else
                                                        {
                                                            preserveSpace = false;
                                                        }
                                                        // Preserved whitespace gets no break.
                                                        if (!preserveSpace)
                                                        {
                                                            followText = "\n";
                                                            // One added character counts as -1 stripped.
                                                            strippedWhitespaceChars--;
                                                            lineAdded = true;
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                    // Any lookup failure above still adds the break.
                                                    addLine = true;
                                                }
                                            }
                                            else
                                            {
                                                // Text follows the tag: with line insertion, the
                                                // content is marked mixed so no breaks are inserted
                                                // in it.
                                                if (insertLines)
                                                {
                                                    try
                                                    {
                                                        // After a start tag it is the element's own content;
                                                        // after an empty or end tag it is the parent's
                                                        // content.
                                                        if (elementTagType == ElementTagType.open)
                                                        {
                                                            listMixedContent[tagLevel][0] = true;
                                                        }
                                                        else if (currentNode.ParentIndex > -1)
                                                        {
                                                            listMixedContent[listAllNodes[currentNode.ParentIndex].Level][1] = true;
                                                        }
                                                    }
                                                    catch { }
                                                }
                                                // frontPadding returns the padding found in the text
                                                // for use by later attribute values.
                                                followText = stripWhitespaceIfWanted(followText, false, -1, out frontPadding);
                                                if (inOptions.NormalizeTextNodes && !xmlSpaceIsCurrent && localDoRtfUpdate)
                                                {
                                                    followText = normalizeText(followText);
                                                }
                                            }
                                            // The '>' is written unless a comment close inside the
                                            // tag already wrote it.
                                            if (!commentEndsInTag)
                                            {
                                                if (commentTagOpen)
                                                {
                                                    sbAppend(-1, emptyMark + ">");
                                                }
                                                else
                                                {
                                                    sbAppend(1, emptyMark + ">");
                                                }
                                            }
                                            else
                                            {
                                                commentEndsInTag = false;
                                            }
                                            // Color -1 keeps the comment color when a comment is
                                            // open.
                                            int followColor = 0;
                                            if (commentTagOpenRtf)
                                            {
                                                followColor = -1;
                                            }
                                            rtfFollow = ConvertToRtf(followText, EntityColorType.Element, followColor);
                                            // LinePaddingLevel adds a blank line after tags at
                                            // that level when their following text ends in a
                                            // single line break.
                                            if (followText != string.Empty && inOptions.LinePaddingLevel > -1 && elementTagType != ElementTagType.unknown)
                                            {
                                                if (currentLevel == inOptions.LinePaddingLevel)
                                                {
                                                    if (followText[followText.Length - 1] == '\n')
                                                    {
                                                        bool doPadLine = true;
                                                        // No extra line when the text already ends with an
                                                        // empty line.
                                                        if (followText.Length > 1)
                                                        {
                                                            string beforeBreak = followText.Remove(followText.Length - 1).TrimEnd(' ', '\t');
                                                            if (beforeBreak.Length > 0)
                                                            {
                                                                doPadLine = beforeBreak[beforeBreak.Length - 1] != '\n';
                                                            }
                                                        }
                                                        if (doPadLine)
                                                        {
                                                            // With line numbers, paragraph spacing (\sb300) is
                                                            // used instead of an extra line, so numbering is
                                                            // unchanged.
                                                            if (doLineNumbers)
                                                            {
                                                                rtfFollow = rtfFollow.TrimEnd(' ') + @"\sb300 ";
                                                            }
                                                            else
                                                            {
                                                                rtfFollow += ConvertToRtf("\n", 0);
                                                                lineAdded = true;
                                                                if (elementTagType == ElementTagType.open)
                                                                {
                                                                    // After a start tag the recorded index is one past
                                                                    // this node, that is, its first child; otherwise it
                                                                    // is listAllNodesCount.
                                                                    listAllDblLineElements.Add(listAllNodesCount + 1);
                                                                }
                                                                else
                                                                {
                                                                    listAllDblLineElements.Add(listAllNodesCount);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Inserted breaks are recorded so they can be cut out
                                            // if the parent turns mixed.
                                            if (lineAdded && parentLevel > -1 && parentLevel < listInsertedLInes.Count)
                                            {
                                                // The length includes 5 for the "\cf0 " written
                                                // before the follow text by sbAppend.
                                                int[] insertedLine = new int[] { sb.Length, rtfFollow.Length + 5 };
                                                listInsertedLInes[parentLevel].Add(insertedLine);
                                            }
                                            sbAppend(0, rtfFollow);
                                            // All later parts are already in the follow text, so
                                            // the part loop ends here.
                                            break;
                                            #endregion
                                        }
                                    }
                                    else
                                    {
                                        // inside quotes: attribute value
                                        string attValue;
                                        // Inside quotes: the attribute value with its quotes. When
                                        // stripping, TrimAttValue removes indentation after line
                                        // breaks in the value.
                                        if ((stripWhitespace || pastedBlock) && localDoRtfUpdate)
                                        {
                                            // The kept indent is the padding found plus the width
                                            // of the line before the value.
                                            attValue = TrimAttValue(partText, frontPadding, lineSoFar.Length + 1);
                                            strippedWhitespaceChars += partText.Length - attValue.Length;
                                        }
                                        else
                                        {
                                            attValue = stripWhitespaceIfWanted(partText, false);
                                        }
                                        string valueText = "";
                                        // lineSoFar grows by the value's first line; a value with
                                        // a line break sets the attribute indent from the line so
                                        // far.
                                        string trimmedValue = partText.TrimStart(' ', '\t', '\n');
                                        int valueBreak = trimmedValue.IndexOf('\n');
                                        if (valueBreak > -1)
                                        {
                                            string indentText;
                                            if (namePadding > 0)
                                            {
                                                indentText = lineSoFar.Substring(namePadding);
                                            }
                                            else
                                            {
                                                indentText = lineSoFar;
                                            }
                                            // From the second attribute on, the measuring text is
                                            // two characters longer.
                                            if (partIndex > 1)
                                            {
                                                if (nameOnOwnLine)
                                                {
                                                    indentText = lineSoFar + "xx";
                                                }
                                                else
                                                {
                                                    indentText = lineSoFar + '"';
                                                }
                                            }
                                            attNameIndent = ResolveIndent(tag, -1, closeInPart, maybeScript, indentText);
                                            // One level is taken off, since continuation lines
                                            // already get one level in ConvertToRtf.
                                            attNameIndent -= localIndentMultiplier;
                                            lineSoFar += trimmedValue.Remove(valueBreak);
                                        }
                                        else
                                        {
                                            lineSoFar += trimmedValue;
                                        }
                                        // The closing quote is written apart, colored 1, while the
                                        // rest of the value is colored 11.
                                        string quoteEnd = "";
                                        if (attValue.Length >= 2)
                                        {
                                            valueText = attValue.Remove(attValue.Length - 1);
                                            quoteEnd = attValue.Substring(attValue.Length - 1, 1);
                                        }
                                        else
                                        {
                                            valueText = attValue;
                                        }
                                        // Normalization is skipped while whitespace is preserved.
                                        if (inOptions.NormalizeAttValues && !xmlSpaceIsCurrent)
                                        {
                                            valueText = normalizeText(valueText);
                                        }
                                        sbAppend(11, valueText, EntityColorType.Attribute, true);
                                        sbAppend(1, quoteEnd, EntityColorType.None);
                                        // xml:space="preserve" on this element sets preserve for
                                        // its level.
                                        if (localDoRtfUpdate && currentLevel - 1 < listXmlSpaceFound.Count && (stripWhitespace || insertLines || inOptions.NormalizeTextNodes))
                                        {
                                            try
                                            {
                                                if (respectXmlSpace && !listXmlSpaceFound[currentLevel - 1] && valueText.Length > 7)
                                                {
                                                    int attEquals = attName.IndexOf('=');
                                                    if (attEquals > -1)
                                                    {
                                                        string attLocal = attName.Substring(0, attEquals);
                                                        // valueText still starts with the opening quote,
                                                        // which Substring(1) removes: `"preserve` becomes
                                                        // `preserve`.
                                                        if (attLocal.Trim() == "xml:space" && valueText.Substring(1).Trim() == "preserve")
                                                        {
                                                            listXmlSpaceFound[currentLevel - 1] = true;
                                                            xmlSpaceIsCurrent = true;
                                                        }
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                    partIndex++;
                                }
                                // No '>' in the piece: the start tag is marked open and its End is
                                // placed at the piece end, past the next '<'.
                                if (closePos < 0)
                                {
                                    currentNode.ErrorType = AllNodes.NodeErrorType.StartTagOpen;
                                    currentNode.End = currentNode.Start + tag.Length + 1;
                                }
                                // End tags create no node; their start tag's End was set by
                                // UpdateMatchingStartTag.
                                if (elementTagType != ElementTagType.close)
                                {
                                    listAllMainNodesAdd(listAllNodesCount);
                                    listAllNodesAdd(currentNode);
                                }
                                #endregion
                            }
                            // The +1 covers the '<' of the next piece.
                            aggStringLength += tag.Length + 1;
                            // On the last piece, a final paragraph is added if the document does
                            // not end in a line break.
                            if (i == tags.Length - 1)
                            {
                                string lastTag = tag.TrimEnd(' ', '\t');
                                if (lastTag != string.Empty)
                                {
                                    if (lastTag[lastTag.Length - 1] != '\n')
                                    {
                                        lineCountForPrint++;
                                        sbAppend(@"\par\pard\li" + leftMargin + @"\par ");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception ends the run and clears the resume cache; the run is still
                // reported as not cancelled.
                ResetCachedState();
            }
            // A run that ends normally, or breaks out at the window, is reported as not cancelled.
            return false;
        }

        /// <summary>
        /// Removes indentation after line breaks in an attribute value, keeping only spaces beyond
        /// keepAfter. Example: "\"a\n        b\"" with padLength 2 and attNameLength 5 keeps 8 - 7
        /// = 1 space, giving "\"a\n b\"".
        /// </summary>
        private static string TrimAttValue(string tst, int padLength, int attNameLength)
        {
            StringBuilder sbValue = new StringBuilder();
            bool afterBreak = false;
            int spaceCount = 0;
            int keepAfter = padLength + attNameLength;
            int charCount = 0;
            foreach (char ch in tst)
            {
                charCount++;
                if (ch == '\n')
                {
                    sbValue.Append(ch);
                    spaceCount = 0;
                    afterBreak = true;
                    // A line break as the second character, right after the opening quote, sets
                    // keepAfter to padLength + 4.
                    if (charCount == 2)
                    {
                        keepAfter = padLength + 4;
                    }
                }
                else if (ch == ' ' || ch == '\t')
                {
                    // Spaces before the first line break are always kept.
                    if (afterBreak)
                    {
                        spaceCount++;
                        if (spaceCount > keepAfter)
                        {
                            sbValue.Append(ch);
                        }
                    }
                    else
                    {
                        sbValue.Append(ch);
                    }
                }
                else
                {
                    afterBreak = false;
                    sbValue.Append(ch);
                }
            }
            return sbValue.ToString();
        }

        /// <summary>
        /// Indent for continuation lines of a tag, in twips: the width of the label minus one level
        /// when the tag has no '&gt;' but has text after its first line break, or minus two levels
        /// when the tag is closed. Zero when the tag is in mixed content, when indenting is off,
        /// outside the window, or for script-like tags.
        /// </summary>
        private int ResolveIndent(string tag, int elLabelPos, int foundClosePos, bool commentMaybeScript, string plainName)
        {
            int indent = 0;
            if (plainName == "")
            {
                return 0;
            }
            try
            {
                // Script-like text and mixed content are left unindented.
                if (!mixedTextTag && localIndentMultiplier > 0 && localDoRtfUpdate && !commentMaybeScript)
                {
                    string label;
                    if (elLabelPos > -1)
                    {
                        label = plainName.Remove(elLabelPos);
                    }
                    else
                    {
                        label = plainName;
                    }
                    // Example: label "a " gives "<a " of length 3; with Consolas above size 17
                    // that is 611, and with 300 per level a closed tag yields 611 - 600 = 11.
                    int labelIndent = CalculateIndent('<' + label, printPreviewFormat);
                    // A tag with no '>' gets extra indent only when non-blank text follows its
                    // first line break.
                    if (foundClosePos < 0)
                    {
                        int lineBreak = tag.IndexOf('\n');
                        if (lineBreak > 0 && lineBreak < tag.Length - 1)
                        {
                            string afterBreak = tag.Substring(lineBreak);
                            if (afterBreak.Trim() != string.Empty)
                            {
                                indent = labelIndent - localIndentMultiplier;
                            }
                        }
                    }
                    else
                    {
                        // A closed tag takes two levels off the width.
                        indent = labelIndent - 2 * localIndentMultiplier;
                    }
                }
            }
            catch { }
            return indent;
        }

        /// <summary>
        /// Estimates the width of a string in twips from its length alone, with factors per font
        /// and size. Example: length 2 gives 3 × 6.7968731 ≈ 20.39; Consolas above size 17 gives
        /// 190 + round(15.5 × 20.39) = 190 + 316 = 506. Fonts and sizes not listed give 0.
        /// </summary>
        private int CalculateIndent(string tstVal, bool forPrintPreview)
        {
            int indent = 0;
            // The character content is ignored; only Length counts.
            double charWidth = (tstVal.Length + 1) * 6.7968731;
            if (XmlTester.Form1.XmlEditorFontType == RtfFormatter.RtfFont.Consolas)
            {
                if (XmlTester.Form1.XmlEditorFontSize > 17)
                {
                    indent = 190 + Convert.ToInt32(Math.Round(15.5 * charWidth));
                }
                else if (XmlTester.Form1.XmlEditorFontSize == 17)
                {
                    indent = 195 + Convert.ToInt32(Math.Round(13.3 * charWidth));
                }
            }
            else if (XmlTester.Form1.XmlEditorFontType == RtfFormatter.RtfFont.CourierNew)
            {
                if (XmlTester.Form1.XmlEditorFontSize == 18 || XmlTester.Form1.XmlEditorFontSize == 17)
                {
                    indent = 190 + Convert.ToInt32(Math.Round(15.5 * charWidth));
                }
                else if (XmlTester.Form1.XmlEditorFontSize == 19 || XmlTester.Form1.XmlEditorFontSize == 20)
                {
                    indent = 190 + Convert.ToInt32(Math.Round(17.8 * charWidth));
                }
            }
            else if (XmlTester.Form1.XmlEditorFontType == RtfFormatter.RtfFont.Arial)
            {
                if (XmlTester.Form1.XmlEditorFontSize == 18 || XmlTester.Form1.XmlEditorFontSize == 17)
                {
                    indent = 140 + Convert.ToInt32(Math.Round(14.3 * charWidth));
                }
                else if (XmlTester.Form1.XmlEditorFontSize == 19 || XmlTester.Form1.XmlEditorFontSize == 20)
                {
                    indent = 190 + Convert.ToInt32(Math.Round(17.8 * charWidth));
                }
            }
            // Print layout scales the result by 0.95.
            if (forPrintPreview)
            {
                double previewScale = 0.95;
                indent = Convert.ToInt32(indent * previewScale);
            }
            return indent;
        }
  
        private void ChangeRtbRtf(RichTextBox rtbSource, int selStartPosition, int nextTagIndex)
        {
            // More end tags than start tags take the level below the root and its \li below 0.
            // No line starts left of the box's edge: Mono's box would put it there, out of sight,
            // and never end scrolling to a caret on it.
            sb = new StringBuilder(Regex.Replace(sb.ToString(), @"(?<!\\)((\\\\)*)\\li-\d+", @"$1\li0"));
            // The header is rebuilt for each write from the current font, size and margin.
            StringBuilder sb1 = new StringBuilder();
            AppendRtfHeader(ref sb1, XmlTester.Form1.XmlEditorFontSize, XmlTester.Form1.XmlEditorFontType, leftMargin);
            // No window: the whole box is replaced. Setting Rtf can change the zoom, so the zoom
            // read before is set again.
            if (localSelStart < 0) // otherwise update entire box
            {
                float zoomFactor = rtbSource.ZoomFactor;
                try
                {
                    rtbSource.Rtf = sb1.ToString() + sb.ToString();
                }
                catch
                {
                    // A failed assignment is retried once after pumping messages.
                    Application.DoEvents();
                    rtbSource.Rtf = sb1.ToString() + sb.ToString();
                }
                rtbSource.ZoomFactor = zoomFactor;
            }
            else
            {
                // Hidden colorer: the chunk is appended at the end of the box, and the joining
                // line's indent is set from the line before or from the resume level.
                if (!isRealColorer)
                {  // localSelStart is prev tag's end, localSelEnd is next tag's start (or same if one tag), sb1 is prev tag's content
                    if (localSelEnd < 0)
                    {
                        localSelEnd = rtbSource.TextLength;
                    }
                    int eInd = 0;
                    int indentOffset = 0;
                    int startOffset = 0;
                    // On a fresh parse the line start is one past the line break found.
                    if (nextTagIndex < 0)
                    {
                        startOffset = 1;
                    }
                    if (localSelStart > 1 && selStartPosition > -1)
                    {
                        eInd = rtbSource.Text.LastIndexOf('\n', localSelStart - 1);
                        if (eInd > -1)
                        {
                            rtbSource.Select(eInd + startOffset, 0);
                            indentOffset = rtbSource.SelectionIndent;
                        }
                    }
                    else if (nextTagIndex > -1)
                    {
                        // Resuming: the joining line gets level times 20.
                        eInd = localSelStart - 1;
                        indentOffset = nextTagCurrentLevel * 20;
                    }
                    if (rtbSource.TextLength > 0)
                    {
                        rtbSource.Select(rtbSource.TextLength, 0);
                    }
                    rtbSource.SelectedRtf = sb1.ToString() + sb.ToString();
                    // The pass is finished when the box holds as many characters as the parsed
                    // text or when the loop was not cut at a window.
                    if (rtbSource.TextLength == localTextCopy.Length || !quitForLoopForUpdateFinish)
                    {
                        cachedNextTagIndex = -1; // i.e. all tags have been checked
                    }
                    // The indent is applied to the line where the chunk joined.
                    rtbSource.Select(eInd + 1, 0);
                    rtbSource.SelectionIndent = indentOffset;
                }
                else
                {
                       
                    // Visible box: the windowed range is replaced and the indent of the line where
                    // it starts is kept.
                    int selStart = rtbSource.SelectionStart;

                    if (localSelEnd < 0)
                    {
                        localSelEnd = rtbSource.TextLength;
                    }
                    int eInd = 0;
                    int indentOffset = 0;
                    int lineIndent = 0;
                    int startOffset = 0;
                    if (nextTagIndex < 0)
                    {
                        startOffset = 1;
                    }
                    if (localSelStart > 1 && selStartPosition > -1)
                    {
                        eInd = rtbSource.Text.LastIndexOf('\n', localSelStart - 1);
                        if (eInd > -1)
                        {
                            rtbSource.Select(eInd + startOffset, 0);
                            indentOffset = rtbSource.SelectionIndent;
                            lineIndent = rtbSource.SelectionHangingIndent;
                        }
                    }
                    else if (nextTagIndex > -1)
                    {
                        eInd = localSelStart - 1;
                        indentOffset = nextTagCurrentLevel * 20;
                    }

                    // Replaces the text from the window start to its stop with the new chunk.
                    rtbSource.Select(localSelStart, localSelEnd - localSelStart);

                    // The chunk carries its own header, so it is inserted as a complete RTF
                    // document.
                    XmlTester.RtbCalls.SetSelectedRtf(rtbSource, sb1.ToString() + sb.ToString());
                    // A window that reached the box end leaves nothing pending.
                    if (localSelEnd == rtbSource.TextLength)
                    {
                        cachedNextTagIndex = -1; // i.e. all tags have been checked
                    }
                    rtbSource.Select(eInd + 1, 0);
                    rtbSource.SelectionIndent = indentOffset;
                    rtbSource.SelectionHangingIndent = lineIndent;
                }
            }
            // Tells the editor which font the box now uses.
            parentEditor.CurrentFont = new KeyValuePair<RtfFormatter.RtfFont, int>(XmlTester.Form1.XmlEditorFontType, XmlTester.Form1.XmlEditorFontSize);
        }

        #endregion end of region rtf begging

        /// <summary>
        /// Adds the next node as a child of the parent at the current level.
        /// </summary>
        private void AddChildToListAllNodes(bool usingCachedTagIndex)
        {
            AddChildToListAllNodes(usingCachedTagIndex, -1);
        }
        /// <summary>
        /// The node is linked by listAllNodesCount, the index it will get when it is stored;
        /// nothing is linked while resuming or inside a comment.
        /// </summary>
        private void AddChildToListAllNodes(bool usingCachedTagIndex, int level)
        {
            if (level == -1)
            {
                level = currentLevel;
            }
            if (!usingCachedTagIndex)
            {
                if (level > -1 && level < listParentIndex.Count)
                {
                    int parentListIndex = listParentIndex[level];
                    // The parent index must lie in the list, so the root's -1 links nothing.
                    if (parentListIndex > -1 && parentListIndex < listAllNodes.Count && !commentTagOpen)
                    {
                        listAllNodes[parentListIndex].AddChild(listAllNodesCount);
                    }
                }
            }
        }

        /// <summary>
        /// Looks at the end of this piece when the next piece starts an element name: spaces or
        /// tabs after a line break there show the document's indentation, which turns on stripping
        /// and sets autoPadEstimate.
        /// </summary>
        private void CheckForPadding(bool useNewText, int i, string tag)
        {
            if (localDoRtfUpdate)
            {
                if (i + 1 < tags.Length)  // there's a following tag string
                {
                    try
                    {
                        string followTag = tags[i + 1];
                        // An empty next piece, from "<<", is skipped.
                        if (followTag.Length == 0)
                        {
                            return;
                        }

                        char nextStartOfNewElement = tags[i + 1][0];
                        // Only pieces followed by a name start are checked.
                        if (Char.IsLetter(nextStartOfNewElement) || nextStartOfNewElement == '_')
                        {
                            char[] wsInc = { ' ', '\t' };
                            string tst = tag;
                            int len = tst.Length;
                            int whitesToStrip = 0;
                            int k = 0;
                            bool foundFrontLine = false;
                            // Counts spaces and tabs backwards from the end of the piece down to
                            // index 1; the first other character ends the count, and only a line
                            // break there counts as a padded line. Example: piece "x>\n    "
                            // before "b>" counts 4.
                            for (int j = len - 1; j - k > 0; j--)
                            {
                                char fch = tst[j - k];
                                if (fch == wsInc[0] || fch == wsInc[1])
                                {
                                    whitesToStrip++;
                                }
                                else
                                {
                                    if (fch == '\n')
                                    {
                                        foundFrontLine = true;
                                    }
                                    break;
                                }
                            }
                            // Padding found: stripping turns on if the final check was still
                            // enabled, and the check ends.
                            if (whitesToStrip > 0 && foundFrontLine)
                            {
                                if (doFinalCheckForWhiteSpace)
                                {
                                    stripWhitespace = true;
                                }
                                autoPadEstimate = whitesToStrip;
                                doFinalCheckForWhiteSpace = false;
                            }
                            else if (foundFrontLine)
                            {
                                paddingCheckCount++;
                            }
                            // More than 10 lines without padding end the check.
                            if (paddingCheckCount > 10)
                            {
                                doFinalCheckForWhiteSpace = false;
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Normalizes whitespace in an attribute-name part when stripping, and counts the
        /// characters it removes. Example: " \n   y=" becomes "\ny=", removing 4.
        /// </summary>
        private string stripAttName(int q, string attName)
        {
            if (stripWhitespace || pastedBlock)
            {
                if (attName.Length > 1)
                {
                    int tstLen = attName.Length;
                    int whiteSpanPos = attName.IndexOf('\n');
                    // A leading line break is kept, two if there are two, and the indentation
                    // after it is removed.
                    if (whiteSpanPos == 0)
                    {
                        if (attName[1] == '\n')
                        {
                            attName = "\n\n" + attName.TrimStart('\n', ' ', '\t');
                        }
                        else
                        {
                            attName = "\n" + attName.Substring(1).TrimStart(' ', '\t');
                        }
                    }
                    else if (whiteSpanPos > 0)
                    {
                        // A break inside keeps the break and trims spaces on both sides of it.
                        attName = attName.Substring(0, whiteSpanPos).TrimStart(' ', '\t') + "\n" + attName.Substring(whiteSpanPos + 1).TrimStart(' ', '\t');
                    }
                    else if (q == 0)
                    {
                        // In part 0 all leading whitespace goes.
                        attName = attName.TrimStart(' ', '\t');
                    }
                    else
                    {
                        // In later parts, leading whitespace becomes a single space.
                        if (attName[0] == ' ' || attName[0] == '\t')
                        {
                            attName = " " + attName.TrimStart(' ', '\t');
                        }
                    }
                    // The difference in length is added to the stripped count.
                    strippedWhitespaceChars += tstLen - attName.Length;
                }
            }
            return attName;
        }

        /// <summary>
        /// Writes each node's text and fields to the debug output.
        /// </summary>
        private void DiagnosticsData(RichTextBox rtbSource)
        {
            StringBuilder sbElementDebugger = new StringBuilder();
            int st = 0;
            foreach (AllNodes x in listAllNodes)
            {
                sbElementDebugger.AppendLine(rtbSource.Text.Substring(x.Start, x.End - x.Start));
                sbElementDebugger.AppendLine("********************");
                sbElementDebugger.AppendLine("List Index: " + st);
                sbElementDebugger.AppendLine("Elname Length: " + x.NameLength);
                sbElementDebugger.AppendLine("Elname Number: " + x.NameNumber);
                sbElementDebugger.AppendLine("Type: " + x.Type);
                sbElementDebugger.AppendLine("El Index: " + x.ElementIndex);
                sbElementDebugger.AppendLine("Level: " + x.Level);
                sbElementDebugger.AppendLine("Parent: " + x.ParentIndex);
                sbElementDebugger.AppendLine("Unique: " + x.UniqueName);
                sbElementDebugger.AppendLine("*************************************************");
                st++;
            }
            Debug.Print(sbElementDebugger.ToString());
        }

        /// <summary>
        /// Clears the resume snapshot; cachedNextTagIndex -1 means no chunk is pending.
        /// </summary>
        public void ResetCachedState()
        {
            cachedlistAllNodesCount = 0;
            cachedlistParentIndex = null;
            cachedlistNodePointers = null;
            cachediteration = null;
            // With -1, AutoUpdateRichTextBox has nothing to run.
            cachedNextTagIndex = -1;
            cachedNextLocalSelStart = -1;
            cachedstackedNodeIndex = null;
            cachedrespectXmlSpace = false;
            cachedstackedNodeIndexCom = null;
            cachedcurrentNode = null;
            cachedCurrentLevel = 0;
            cachedcommentLevel = 0;
            cachednextOffset = 0;
            cachednextCommentOffset = 0;
            cachedaggStringLength = 0;
            cachedcolElementIndex = 0;
        }

        /// <summary>
        /// Saves everything a later DoColorize needs to resume at piece i.
        /// </summary>
        private void CacheCurrentState(int i)
        {
            cachedStateOfPrevTag = stateOfPrevTag;
            cachedrespectXmlSpace = respectXmlSpace;
            cachedNextTagIndex = i;
            // The resume offset is in the stripped text, since stripping shortened what was
            // written before it.
            cachedNextLocalSelStart = localSelEnd - strippedWhitespaceChars;
            // ToArray lists a stack from top to bottom, and the Stack constructor pushes in list
            // order, so reversing first keeps the top on top. Example: top 7 over 3 gives [7, 3],
            // reversed [3, 7], pushed as 3 then 7.
            int[] stack3 = stackedNodeIndex.ToArray();
            Array.Reverse(stack3); // be sure to work backward when this list gets reversed
            cachedstackedNodeIndex = new Stack<int>(stack3);
            int[] stack4 = stackedNodeIndexCom.ToArray();
            Array.Reverse(stack4); // be sure to work backward when this list gets reversed
            cachedstackedNodeIndexCom = new Stack<int>(stack4);
            cachedcurrentNode = currentNode;
            cachedCurrentLevel = currentLevel;
            cachedcommentLevel = commentLevel;
            cachednextOffset = nextOffset;
            cachednextCommentOffset = nextCommentOffset;
            cachedaggStringLength = aggStringLength;
            cachedlistAllNodesCount = listAllNodesCount;
            // The per-level lists are copied into new lists.
            cachediteration = new List<Dictionary<string, KeyValuePair<AllNodes, int>>>(iteration.ToArray());
            cachedlistParentIndex = new List<int>(listParentIndex.ToArray());
            cachedlistNodePointers = new List<int>(listNodePointers.ToArray());
            cachedcolElementIndex = colElementIndex;
            cachedcommentTagOpen = commentTagOpen;
            cachedcommentTagOpenRtf = commentTagOpenRtf;
            cachedcommentTagOpenCloseNext = commentTagOpenCloseNext;
            cachedcommentTag = commentTag;
            cachedcommentOpenNode = commentOpenNode;
            cachedcommentBlockPadding = commentBlockPadding;
        }

        /// <summary>
        /// if the node previous to the start tag slash ended with an own-line,
        /// the node itself, may not have one but the closing node can, and will
        /// set the insert lines bool to true and change
        /// so this function will change the defaults to take this into consideration
        /// </summary>
        private void CheckFirstTagChar(AllNodes inNode)
        {
            // elements without a name have no start char to check
            if (currentNode.NameLength == 0)
            {
                inNode.Error = true;
                return;
            }
            // The character after '<' must be a letter or '_'; the node's error flag is set
            // otherwise.
            char ch = localTextCopy[currentNode.Start + 1];
            if (ch != '_' && !Char.IsLetter(ch))
            {
                inNode.Error = true;
            }
        }

        /// <summary>
        /// Decides from the end of this piece whether the document puts tags on their own lines,
        /// and may change stripping and padding settings; returns insertLines.
        /// </summary>
        private bool CheckInsertLineNeed(bool doRtfUpdate, string nextTag, string tag, ref bool doLineFeedCheck)
        {
            // Trailing spaces and tabs are ignored when looking at how the piece ends.
            string tagCopy = tag.TrimEnd(' ', '\t');
            bool lastLineEndsWithEol = false;
            if (tagCopy.Length > 0)
            {
                lastLineEndsWithEol = tagCopy[tagCopy.Length - 1] == '\n';
            }
            // When the next piece starts with '!' or '?', nothing is decided for this piece.
            bool nextIsNotBang = false;
            nextTag = nextTag.Trim();
            if (nextTag.Length > 1)
            {
                nextIsNotBang = (nextTag[0] == '!' || nextTag[0] == '?');
            }
            // Only applies outside comments and open blocks, and only to pieces with more than 2
            // characters.
            if (tagCopy.Length > 2 && nextTag.Length > 1 && !nextIsNotBang && !commentTagOpen && stateOfPrevTag == TagType.Closed)
            {
                try
                {
                    // A piece ending in '>' means a tag sits directly before the next '<' with no
                    // line break, so line breaks are inserted.
                    insertLines = (tagCopy[tagCopy.Length - 1] == '>');
                    // Inserting lines with no trailing whitespace turns stripping off.
                    if (insertLines && tag.Length == tagCopy.Length)
                    { // isn't autopadding, isn't floating end element in pi, cdata, comment
                        stripWhitespace = false;
                    }
                    else
                    {
                        // A piece ending in a line break sets the padding estimate from its
                        // trailing whitespace, if none was set yet.
                        if (lastLineEndsWithEol)
                        {
                            if (autoPadEstimate == 0)
                            {
                                autoPadEstimate = tag.Length - tagCopy.Length;
                                // No trailing whitespace while stripping: the attribute area of
                                // the first tag in the piece is checked for a line break followed
                                // by a space.
                                if (autoPadEstimate == 0 && stripWhitespace)
                                {
                                    // check one more time
                                    int frontCloser = tag.IndexOf('>');
                                    bool foundPad = false;
                                    if (frontCloser > -1)
                                    {
                                        // Text before the first '>' of the piece, where the last
                                        // quoted value and the quote before it are found.
                                        string closeEndFront = tag.Substring(0, frontCloser);
                                        // The last quote found is taken as the end of the last
                                        // value; the same quote character before it starts that
                                        // value.
                                        int sngDblQuoteParent = closeEndFront.LastIndexOfAny(new char[] { '\'', '"' });
                                        char matchMeChar = '\0';
                                        if (sngDblQuoteParent > 0)
                                        {
                                            matchMeChar = closeEndFront[sngDblQuoteParent];
                                            sngDblQuoteParent = closeEndFront.LastIndexOf(matchMeChar, sngDblQuoteParent - 1);
                                        }
                                        if (sngDblQuoteParent > -1)
                                        {
                                            // The text from the previous matching quote up to the
                                            // value's opening quote holds the whitespace and name
                                            // between values.
                                            int attNameStrt = closeEndFront.LastIndexOf(matchMeChar, sngDblQuoteParent - 1);
                                            if (attNameStrt > -1)
                                            {
                                                string attName = closeEndFront.Substring(attNameStrt, sngDblQuoteParent - attNameStrt);
                                                int lastBr = attName.LastIndexOf('\n');
                                                if (lastBr > -1)
                                                {
                                                    // insure the br does not occur in att's value, but att-name
                                                    // eg, <x style= 'div{padding:4px; 'texture: 10px;
                                                    if (attName[lastBr + 1] == ' ')
                                                    {
                                                        foundPad = true;
                                                        autoPadEstimate = 1;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // No padding found: stripping is turned off, and
                                    // resetStripWhiteSpace remembers this so it can be undone
                                    // later.
                                    if (!foundPad && doFinalCheckForWhiteSpace)
                                    {
                                        resetStripWhiteSpace = true;
                                        stripWhitespace = false;
                                    }
                                }
                                else if (resetStripWhiteSpace && autoPadEstimate > 0)
                                {
                                    // so after checking for padding in !xmlspace area, and cancel it
                                    // then find xmlspace returns later on, restore padding checking
                                    stripWhitespace = true;
                                }
                            }
                        }
                    }
                    // Once more than one element is seen, checking continues until a piece ends
                    // with '>' followed by a line break.
                    if (listAllElements.Count > 1)
                    {
                        doLineFeedCheck = (!(tagCopy[tagCopy.Length - 2] == '>' && tagCopy[tagCopy.Length - 1] == '\n'));
                    }
                }
                catch { }
            }
            // The decision is kept in insertLines; the return value repeats it.
            return insertLines;
        }

        /// <summary>
        /// Called after a close, when most sure, we don't need a white stripped
        /// </summary>
        private string stripWhitespaceIfWanted(string followText)
        {
            // Strips and may add a closing line break.
            return stripWhitespaceIfWanted(followText, true, -1);
        }

        /// <summary>
        /// Strips with padding to be detected.
        /// </summary>
        private string stripWhitespaceIfWanted(string followText, bool doEndLine)
        {
            return stripWhitespaceIfWanted(followText, doEndLine, -1);
        }

        /// <summary>
        /// Drops the padding result.
        /// </summary>
        private string stripWhitespaceIfWanted(string inText, bool doEndLine, int padding)
        {
            int lenSSD;
            return stripWhitespaceIfWanted(inText, doEndLine, padding, out lenSSD);
        }

        // foundpadding will be length of front padding if and only if stuff gets deleted
        // outside of the range (padding ... padding + size of line)
        private string stripWhitespaceIfWanted(string inText, bool doEndLine, int padding, out int foundPadding)
        {

            #region reset return value
            // Strips indentation from text between tags. A padding of -1 is measured from the
            // second line; a padding of 0 or more is removed from each line after the first. With
            // insertLines and doEndLine a line break is added when the text neither starts nor
            // ends with one.
            bool addedWhiteLine = false;
            int lenS = inText.Length;
            foundPadding = 0;
            #endregion

            #region return string unchanged for xml:space="preserve"
            // Preserved whitespace is returned untouched, with nothing counted.
            if (xmlSpaceIsCurrent)
            {
                return inText;
            }
            #endregion

            string s = inText;

            // strip white space if need be
            if (lenS > 1 && (stripWhitespace || pastedBlock) && localDoRtfUpdate)
            {
                #region front linestrip
                // When the last line starts with a space or tab, trailing spaces and tabs are
                // removed: that is the indentation of the next tag.
                int frontLineStop = s.LastIndexOf('\n');
                if (frontLineStop > -1 && frontLineStop < s.Length - 1 && padding < 0)
                {
                    char ch = s[frontLineStop + 1];
                    if (ch == '\t' || ch == ' ')
                    {
                        s = s.TrimEnd(' ', '\t');
                    }
                }
                #endregion
                // foundPadding is first the number of characters that step removed, if there are
                // several lines.
                string[] strSSD = s.Split('\n');
                if (strSSD.Length > 1)
                {
                    foundPadding = lenS - s.Length;
                }
                // This builder is local and does not touch the RTF field sb.
                var sb = new StringBuilder();
                int j = 0;
                bool hasConstantFrontPadding = (padding > -1);
                int frontPadCheck = 0;
                int x = 0;

                #region line-by-line stripping
                foreach (string s0 in strSSD)
                {
                    string s1 = s0;
                    int tstLen = s0.Length;
                    // The first line is kept; its leading whitespace is measured so later lines
                    // are compared with it.
                    if (j == 0)
                    {
                        string tst = s0.TrimStart(' ', '\t');
                        frontPadCheck = (s0.Length - tst.Length);
                        s1 = s0;
                        if (foundPadding == 0)
                        {
                            foundPadding = frontPadCheck;
                        }
                    }
                    else if (j == 1 && padding < 0)
                    {
                        string tst = s1.TrimStart(' ', '\t');
                        // Padding is the second line's indentation beyond the first line's; below
                        // autoPadEstimate it is treated as 0.
                        padding = tstLen - (tst.Length + frontPadCheck);
                        if (padding < 0 || padding < autoPadEstimate)
                        {
                            padding = 0;
                        }
                        s1 = PaddingRemove(padding, s0);
                    }
                    else if (padding > 0)
                    {
                        // A fixed or found padding is removed from every later line.
                        s1 = PaddingRemove(padding, s0);
                    }
                    sb.Append(s1);

                    x++;
                    if (x < strSSD.Length)
                        sb.Append('\n');
                    j++;
                }
                s = sb.ToString();
                #endregion
            }

            // Example: "\n      hello\n      world\n    " with stripping becomes
            // "\nhello\nworld\n": trailing spaces go, padding 6 is found on the second line, and
            // 16 characters count as stripped.
            if (insertLines && doEndLine)
            {
                if (s.Length > 0)
                {
                    // A text starting or ending with a line break gets none added.
                    doEndLine = (!(s[s.Length - 1] == '\n' || s[0] == '\n')); // for docs who use Cr/Lf
                }
                if (doEndLine)
                {
                    s += "\n";
                    addedWhiteLine = true;
                }
            }
            // The net change is added to the run's stripped count.
            strippedWhitespaceChars += (lenS - s.Length);
            if (addedWhiteLine)
            {
                lineAdded = true;
            }
            return s;
        }

        /// <summary>
        /// Removes exactly padding leading spaces or tabs, or nothing if the line has fewer.
        /// Example: padding 4 turns "    x" into "x" and leaves "  x" as is.
        /// </summary>
        private string PaddingRemove(int padding, string line)
        {
            string outString = line;
            int lineLen = line.Length;
            int totalSub = 0;
            for (int j = 0; j < padding; j++)
            {
                if (j == lineLen)
                {
                    break;
                }
                if (line[j] == ' ' || line[j] == '\t')
                {
                    totalSub++;
                }
                else
                {
                    break;
                }
            }
            // totalSub never exceeds padding, so this removes the whole padding or nothing.
            if (totalSub > 0 && totalSub >= padding)
            {
                outString = outString.Substring(totalSub);
            }
            return outString;
        }

        /// <summary>
        /// Removes up to padding trailing spaces or tabs, but leaves a line that is all whitespace
        /// unchanged. Example: "ab   " with padding 2 becomes "ab ".
        /// </summary>
        private static string PaddingRemoveEnd(int padding, string line)
        {
            string outString = line;
            int lineLen = line.Length;
            int totalSub = 0;
            int count = 0;
            for (int j = lineLen - 1; j > -1; j--)
            {
                if (count == padding)
                {
                    break;
                }
                if (line[j] == ' ' || line[j] == '\t')
                {
                    totalSub++;
                }
                else
                {
                    break;
                }
                count++;
            }
            if (totalSub > 0 && totalSub < lineLen)
            {

                outString = outString.Remove(lineLen - totalSub);
            }
            return outString;
        }
        /// <summary>
        /// Important hit to speed for large docs
        /// </summary>
        /// <param name="tvw"></param>
        public void BeginTreeUpdate(TreeView tvw)
        {
            // The flag makes repeated calls issue a single BeginUpdate.
            if (!beginUpdateOn)
            {
                beginUpdateOn = true;
                tvw.BeginUpdate();
            }
        }
        /// <summary>
        /// Important hit to speed for large docs
        /// </summary>
        /// <param name="tvw"></param>
        public void EndTreeUpdate(TreeView tvw)
        {
            // EndUpdate is called only if BeginTreeUpdate started an update.
            if (beginUpdateOn)
            {
                tvw.EndUpdate();
                beginUpdateOn = false;
            }
        }

        /// <summary>
        /// Per-node tree states, read and written by the tree-building methods.
        /// </summary>
        internal TreeNodeState[] ListNodeState
        {
            get { return listNodeState; }
            set { listNodeState = value; }
        }

        /// <summary>
        /// This is made so it forces overwrite the old state with a new value regardless
        /// of antecends
        /// </summary>
        /// <param name="nodeIndex"></param>
        /// <param name="newState"></param>
        public void setNewNodeState(int nodeIndex, TreeNodeState.ChildNodesState newState)
        {
            // Replaces the entry with a new state regardless of what was there; failures, such as
            // an index past the array, are swallowed.
            try
            {
                if (nodeIndex > -1)
                {
                    listNodeState[nodeIndex] = new TreeNodeState();
                    listNodeState[nodeIndex].SelfAdded = true;
                    listNodeState[nodeIndex].AnyChildNodesAdded = newState;
                }
            }
            catch { }
        }

        /// <summary>
        /// True only when the node's state says all its children were added.
        /// </summary>
        public bool AllChildNodesAdded(int nodeIndex)
        {
            bool isFullChildren = false;
            if (listNodeState[nodeIndex] != null)
            {
                if (listNodeState[nodeIndex].AnyChildNodesAdded == TreeNodeState.ChildNodesState.All)
                {
                    isFullChildren = true;
                }
            }
            return isFullChildren;
        }

        /// <summary>
        /// Flag kept for the caller.
        /// </summary>
        public bool NormalizeDoc
        {
            get { return normalizeDoc; }
            set { normalizeDoc = value; }
        }

        // utility to bring consistency on text content
        // by trimming the outer whitespaces and replacing
        // inner whitespaces with single spaces
        private string normalizeText(string inString)
        {
            // Trims the outer whitespace and turns each inner run of whitespace into one space,
            // keeping one line break at each end where the trimmed whitespace had one. Example: "
            // a \t b \n" becomes "a b\n".
            if (inString == string.Empty)
            {
                return inString;
            }

            string normalize = @"\s+";
            // A lone line break is returned as is.
            if (inString[0] == '\n' && inString.Length == 1)
            {
                return inString;
            }

            // All-whitespace text becomes a single line break if it had one, otherwise a single
            // space.
            string leftTrimmed = inString.TrimStart('\x20', '\n', '\t');
            if (leftTrimmed == "")
            {
                if (inString.IndexOf('\n') > -1)
                {
                    return "\n";
                }
                else
                {
                    return "\x20";
                }
            }
            string bothTrimmed = leftTrimmed.TrimEnd('\x20', '\n', '\t');

            // lPadLen counts leading whitespace and rPadStrt is where trailing whitespace begins.
            int lPadLen = inString.Length - leftTrimmed.Length;
            int rPadStrt = bothTrimmed.Length + lPadLen;

            bool doLeftLine = false;
            // LastIndexOf from lPadLen searches the leading whitespace backwards for a line break.
            if (lPadLen > 0 && lPadLen < inString.Length)
            {
                doLeftLine = inString.LastIndexOf('\n', lPadLen) > -1;
            }
            bool doRightLine = false;
            // IndexOf from rPadStrt searches the trailing whitespace for a line break.
            if (rPadStrt > 0 && rPadStrt < inString.Length)
            {
                doRightLine = inString.IndexOf('\n', rPadStrt) > -1;
            }
            // \s+ matches runs of any whitespace, so tabs and line breaks inside become single
            // spaces.
            string outTxt = Regex.Replace(bothTrimmed, normalize, "\x20");
            if (doLeftLine)
            {
                outTxt = '\n' + outTxt;
            }
            if (doRightLine)
            {
                outTxt = outTxt + '\n';
            }
            return outTxt;
        }


        /// <summary>
        /// This function displays the treeview NodeTree control given a
        /// set of SelfElementIndex already sorted by hierarchy level
        /// </summary>
        public void ShowTree(TreeView tvw, int maxLevel)
        {
            // Without elements the tree is cleared.
            if (listAllElements == null)
            {
                tvw.Nodes.Clear();
                return;
            }
            if (ListAllElements.Count == 0)
            {
                tvw.Nodes.Clear();
                return;
            }
            // The first element outside comments is the root.
            AllNodes rootNode = listAllNodes[ListAllElements[0]];
            SlimFlex.freezeControl(tvw.Parent);
            // A root with no name or an error leaves the tree as it was.
            if (rootNode.NameLength > 0 && !rootNode.Error)
            {
                // Node states are reset to match the current index size.
                listNodeState = new TreeNodeState[listAllNodes.Count];
                TreeNode tRoot = new TreeNode(localTextCopy.Substring(rootNode.Start + 1, rootNode.NameLength));
                tRoot.Name = Convert.ToString(listAllElements[0]);
                // The root's state is All, since its children are added right away.
                setNewNodeState(0, TreeNodeState.ChildNodesState.All);
                addTreeNode(tRoot, rootNode, maxLevel);
                // The tree is built off-screen, then swapped in and expanded to the editor's
                // default.
                BeginTreeUpdate(tvw);
                tvw.Nodes.Clear();

                tvw.Nodes.Add(tRoot);
                parentEditor.XForm.ExpandTreeNodesToDefault();

                tvw.EndUpdate();
            }
            SlimFlex.unFreezeControl(tvw.Parent);
            tvw.Parent.Refresh();
        }

        

        /// <summary>
        /// Looks up the index node named by the tree node and adds its children.
        /// </summary>
        public void addTreeNode(TreeNode tn, int maxLevel)
        {
            int nIndex = Convert.ToInt32(tn.Name);
            AllNodes nd = listAllNodes[nIndex];
            addTreeNode(tn, nd, maxLevel);
        }
        /// <summary>
        /// Adds tree nodes for element children down to maxLevel; nodes inside comments and nodes
        /// at maxLevel get none. Each new tree node's Name is its index in listAllNodes.
        /// </summary>
        public void addTreeNode(TreeNode tn, AllNodes inNode, int maxLevel)
        {
            // Children is null for nodes without children.
            if (inNode.Children == null || inNode.Level == maxLevel || inNode.InsideComment) return;
            bool hasMoreThanMax = false;
            for (int i = 0; i < inNode.Children.Count; i++)
            {
                try
                {
                    int cIndex = inNode.Children[i];
                    AllNodes childNode = listAllNodes[cIndex];
                    // Only element and empty-element children with a name count, and those with an
                    // error only if the error is an unclosed start tag.
                    if (childNode.NameLength >= 1 &&
                        (!childNode.Error || childNode.ErrorType == AllNodes.NodeErrorType.StartTagOpen) &&
                        (childNode.Type == AllNodes.NodeType.Element || childNode.Type == AllNodes.NodeType.EmptyElement))
                    {
                        TreeNode tChildTemp = null;
                        // A child whose state already exists is reused only if its tree node is
                        // under this one; otherwise it is skipped.
                        if (listNodeState[cIndex] != null)
                        {
                            if (tn.Nodes.ContainsKey(cIndex.ToString()))
                            {
                                tChildTemp = tn.Nodes[cIndex.ToString()]; // same as ChildNodes[cIndex];
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // A new child starts with state None and is filled by the recursive
                            // call.
                            setNewNodeState(cIndex, TreeNodeState.ChildNodesState.None);
                            tChildTemp = new TreeNode(localTextCopy.Substring(childNode.Start + 1, childNode.NameLength));
                            tChildTemp.Name = cIndex.ToString();
                            tn.Nodes.Add(tChildTemp);
                        }
                        // Recursion goes to the child's own children before the level check below.
                        addTreeNode(tChildTemp, childNode, maxLevel);

                        // check here for level because otherwise the node will check for the 
                        // states of grand children and overwrite the node's antecedent state
                        if (inNode.Level + 1 >= maxLevel)
                        {
                            // One level above maxLevel, only the first qualifying child is added
                            // when there are more children; the node is then marked PlaceHolder so
                            // the rest can be added later.
                            if (inNode.Children.Count > 1)
                            {
                                hasMoreThanMax = true;
                                break;
                            }
                        }
                    }
                }
                catch { }
            }


            // The node's state is set after its children, overwriting the state set when it was
            // created.
            int nIndex = Convert.ToInt32(tn.Name);
            if (hasMoreThanMax)
            {
                setNewNodeState(nIndex, TreeNodeState.ChildNodesState.PlaceHolder);
            }
            else
            {
                setNewNodeState(nIndex, TreeNodeState.ChildNodesState.All);
            }
        }

        /// <summary>
        /// Sets the node's parent from the table at the current level, when that level exists.
        /// </summary>
        private void UpdateParentIndex(List<int> listParentIndex, AllNodes currentNode)
        {
            if (currentLevel > -1 && currentLevel < listParentIndex.Count)
            {
                currentNode.ParentIndex = listParentIndex[currentLevel];
            }
        }

        /// <summary>
        /// Pops the open start tag for an end tag, sets its End, and compares names; returns true
        /// when the names differ or no start tag is open.
        /// </summary>
        private bool UpdateMatchingStartTag(Stack<int> inStackedNodeIndex, int aggStringLength, string tag)
        {
            bool isError = false;
            if (inStackedNodeIndex.Count > 0)
            {
                // The start tag is popped even when the names do not match.
                int nodeIndex = inStackedNodeIndex.Pop();
                int tagCloser = tag.IndexOf('>');
                AllNodes startNode = null;
                if (nodeIndex < listAllNodes.Count && nodeIndex > -1)
                {
                    startNode = listAllNodes[nodeIndex];
                }
                else
                {
                    return false;
                }

                // End is past the end tag's '>'. Example: "/a>" at offset 20 has '>' at 2, so End
                // is 23.
                startNode.End = aggStringLength + tagCloser + 1;

                string openTag = localTextCopy.Substring(startNode.Start + 1, startNode.NameLength);

                string closeTag = "";
                // The end tag's name lies between '/' and '>'.
                if (tagCloser > -1)
                {
                    closeTag = tag.Substring(1, tagCloser - 1);
                }

                // Example: "<a>" closed by "</b>" is a mismatch; the first such start tag is
                // recorded during a fresh parse.
                if (openTag != closeTag.Trim())// need trim now because of asserted whitespace in repair
                {
                    if (firstIndexOfUnMatchedTag < 0 && !isUsingCachedTagIndex)
                    {
                        firstIndexOfUnMatchedTag = nodeIndex;
                    }

                    isError = true; // nonmatched tag
                }
                else
                {
                    // A matched pair clears the node's error only when its name starts with a
                    // letter or '_'.
                    if (startNode.NameLength == 0)
                    {
                        startNode.ErrorType = AllNodes.NodeErrorType.NotValidElementName;
                    }
                    else
                    {
                        char sch = openTag[0];
                        if (sch != '_' && !Char.IsLetter(sch))
                        {
                            startNode.ErrorType = AllNodes.NodeErrorType.NotValidElementName;
                        }
                        else
                        {
                            startNode.Error = false;
                            startNode.ErrorType = AllNodes.NodeErrorType.None;
                        }
                    }
                }
            }
            else
            {
                // An end tag with no open start tag.
                isError = true; // end tag with no matching start
            }
            return isError;
        }

        /// <summary>
        /// Prepares the name table for a new level: a new dictionary the first time the level is
        /// reached, otherwise the existing one is cleared.
        /// </summary>
        private void ResetIteration(List<Dictionary<string, KeyValuePair<AllNodes, int>>> iteration, int newLevel)
        {
            if (iteration.Count < newLevel + 1)
            {
                iteration.Add(new Dictionary<string, KeyValuePair<AllNodes, int>>());
            }
            else
            {
                iteration[newLevel].Clear(); // clear instead of new saves dealing with storing the pointer to the dict
            }
        }
        /// <summary>
        /// Sets the parent for a level, growing the list by one when the level is new.
        /// </summary>
        private void ResetParent(List<int> parentList, int newLevel, int parentIndex)
        {
            if (parentList.Count < newLevel + 1)
            {
                parentList.Add(parentIndex);
            }
            else
            {
                parentList[newLevel] = parentIndex;
            }
        }
        /// <summary>
        /// Fresh mixed flags for a level.
        /// </summary>
        private void ResetMixed(List<bool[]> mixedList, int newLevel)
        {
            if (mixedList.Count < newLevel + 1)
            {
                mixedList.Add(new bool[2]);
            }
            else
            {
                mixedList[newLevel] = new bool[2];
            }
        }
        /// <summary>
        /// Fresh insert list for a level; a negative level adds an entry.
        /// </summary>
        private void ResetInsertLines(List<List<int[]>> insertList, int newLevel)
        {
            if (insertList.Count < newLevel + 1 || newLevel < 0)
            {
                insertList.Add(new List<int[]>());
            }
            else
            {
                insertList[newLevel] = new List<int[]>();
            }
        }
        /// <summary>
        /// Sets the preserve flag for a level, or adds a flag when the level is new or negative.
        /// </summary>
        private void ResetXmlSpaceFound(List<bool> foundList, int newLevel, bool newVal)
        {
            if (newLevel < foundList.Count && newLevel > -1)
            {
                foundList[newLevel] = newVal;
            }
            else
            {
                foundList.Add(newVal);
            }
        }
        /// <summary>
        /// Resets the sibling counter for a level to 0.
        /// </summary>
        private void ResetNodePointers(List<int> nodePointerList, int newLevel)
        {
            if (nodePointerList.Count < newLevel + 1)
            {
                nodePointerList.Add(0);
            }
            else
            {
                nodePointerList[newLevel] = 0;
            }
        }
        /// <summary>
        /// Updates the iteration dictionary that is calculating hte name-number of every element
        /// </summary>
        /// <param name="iteration">the dictionary list that hold names</param>
        /// <param name="plainName">the local name, without < and without > and preceding / for closing tags</param>
        /// <param name="level">the level of the current element</param>
        /// <param name="cachedNode">provides pointer to the AllNodesObject, so can set not-unique</param>
        /// <returns></returns>
        private int UpdateIteration(List<Dictionary<string, KeyValuePair<AllNodes, int>>> iteration, string plainName, int level, AllNodes cachedNode)
        {
            // Level 0 and levels past the table always give 0.
            int iterationNumber = 0;
            try
            {
                // The first element of a name at a level gets 0; each later one gets the last
                // number plus one. Example: three b siblings get 0, 1 and 2.
                if (level > 0 && level < iteration.Count)
                {
                    if (!iteration[level].ContainsKey(plainName))
                    {
                        iteration[level].Add(plainName, new KeyValuePair<AllNodes, int>(cachedNode, 0));
                    }
                    else
                    {
                        // A repeated name marks the first node with that name as not unique.
                        KeyValuePair<AllNodes, int> kvp = iteration[level][plainName];
                        AllNodes grabbedObject = kvp.Key;
                        grabbedObject.UniqueName = false;
                        int newVal = kvp.Value + 1;
                        kvp = new KeyValuePair<AllNodes, int>(grabbedObject, newVal);
                        iteration[level][plainName] = kvp;
                        iterationNumber = newVal;
                    }
                }
            }
            catch
            {
            }
            return iterationNumber;
        }

        /// <summary>
        /// Builds the regexes used by the parser.
        /// </summary>
        private void GetRegex(out Regex splitQuotes, out Regex embeddedDtd, out Regex externalDtd)
        {
            // Alternatives in order: a double-quoted string, a single-quoted string, a run without
            // quotes, a single quote. Singleline lets quoted values span lines.
            splitQuotes = new Regex(@"(?:"".*?""|'.*?'|[^'""]+|['""])", RegexOptions.Singleline);
            // "!DOCTYPE" followed anywhere in the piece by '[' marks an internal subset.
            embeddedDtd = new Regex(@"!DOCTYPE.*\[", RegexOptions.Singleline);
            externalDtd = new Regex(@"!DOCTYPE\s+");
            regUfindEntity = new Regex(@"&(((\\u[0-9]*\?)+)|(_?\w+[\w\-_\.]?|#x?w*))*;?");
        }


        /// <summary>
        /// Lowers nextOffset by one when the next piece is an end tag and this piece ends in a line
        /// break or lines are being inserted, so the closer's line gets its own level.
        /// </summary>
        private void CheckNextTagOffset(string[] tags, int i, string currentTag, TagType prevTagState)
        {
            if (i + 1 < tags.Length)
            {
                string nextTag = tags[i + 1];
                // When stripping, trailing spaces and tabs are ignored.
                if (stripWhitespace)
                {
                    currentTag = currentTag.TrimEnd(' ', '\t');
                }

                if (nextTag.Length > 0 && currentTag.Length > 0)
                {
                    // Only applies when no block is left open.
                    if (nextTag[0] == '/' && (currentTag[currentTag.Length - 1] == '\n' || insertLines))
                    {
                        if (prevTagState == TagType.Closed)
                        {
                            nextOffset--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when a start tag follows text on the same line: the previous piece does not
        /// end in a line break (trailing spaces ignored when stripping) and no negative offset is
        /// set. Tags in the first 10 characters and tags after open blocks are not checked.
        /// </summary>
        private bool CheckForMixedContent(int tagClose, string tagPart, TagType prevTagState, int i)
        {
            bool mixedStatusDetermined = false;
            if (localDoRtfUpdate)
            {
                // The test only runs inside the window.
                if (i > 0 && aggStringLength > 10 && prevTagState == TagType.Closed && localDoRtfUpdate)
                {
                    string prevTag = tags[i - 1];
                    int iLength = prevTag.Length - 1;
                    if (iLength > -1)
                    {
                        char linearPreviousTag = prevTag[iLength];

                        // Trailing spaces and tabs are skipped backwards when stripping.
                        if (stripWhitespace)
                        {
                            while ((linearPreviousTag == ' ' || linearPreviousTag == '\t') && iLength > 0)
                            {
                                iLength--;
                                linearPreviousTag = prevTag[iLength];
                            }
                        }
                        // A previous piece ending in a line break means the tag starts its own
                        // line, so the content is not mixed.
                        if (linearPreviousTag != '\n' && nextOffset > -1)
                        {
                            mixedStatusDetermined = true;
                        }

                    }
                }
            }
            return mixedStatusDetermined;
        }
        /// <summary>
        /// Colors a processing instruction: target before the first space in color 1, the rest in
        /// 12, "?&gt;" in 1, and the following text in 0; inside a comment everything is 5.
        /// </summary>
        private string ColorPi(string mainTag, string postTag, bool isClosed)
        {
            string s = mainTag;
            // The target ends at the first space; without one the whole body is the target.
            int loc = s.IndexOf(' ');
            string atts = "";
            string closeTag = "";
            // "?>" is written only for a closed PI, with no color change inside a comment.
            if (isClosed)
            {
                if (commentTagOpenRtf)
                {
                    closeTag = "?>";
                }
                else
                {
                    closeTag = @"\cf1 ?>\cf0 ";
                }
            }
            if (loc > -1)
            {
                int printColor = 5;
                if (!commentTagOpenRtf)
                {
                    printColor = 12;
                }
                atts = ConvertToRtfNoOffset(s.Substring(loc), printColor);

                s = s.Remove(loc);
            }
            int piPrintColor = 5;
            int postPrintColor = 5;
            if (!commentTagOpenRtf)
            {
                postPrintColor = 0;
                piPrintColor = 1;
            }
            s = ConvertToRtfNoOffset(s, piPrintColor);
            postTag = ConvertToRtf(postTag, EntityColorType.Element, postPrintColor);
            // Target, data, close and following text are joined in that order.
            s = s + atts + closeTag + postTag;
            return s;
        }

        /// <summary>
        /// No entity coloring, with the level offset.
        /// </summary>
        private string ConvertToRtf(string s, int printColor)
        {
            return ConvertToRtf(s, EntityColorType.None, false, printColor);
        }

        /// <summary>
        /// No entity coloring and no level offset for the last line break.
        /// </summary>
        private string ConvertToRtfNoOffset(string s, int printColor)
        {
            return ConvertToRtf(s, EntityColorType.None, true, printColor);
        }

        /// <summary>
        /// Entity coloring with the level offset.
        /// </summary>
        private string ConvertToRtf(string s, EntityColorType colorType, int printColor)
        {
            return ConvertToRtf(s, colorType, false, printColor);
        }
        /// <summary>
        /// Last color used by the line-numbered converter; a color of -1 reuses it.
        /// </summary>
        int cachedPrintColor = -1;
        /// <summary>
        /// Same conversion as ConvertToRtf, but every line break also writes the next line number
        /// in color 6, padded to 5 characters, before the text color is restored.
        /// </summary>
        private string ConvertToRtfWithLineNumbers(string s, EntityColorType colorType, bool ignoreOffset, int printColor)
        {

            int endCommentIndex = -1;
            // Outside the window and outside comments there is nothing to track, so "" is
            // returned.
            if (!localDoRtfUpdate && endCommentIndex < 0 && !commentTagOpen)
            {
                return "";
            }
            // Color -1 keeps the last color, since every numbered line has to switch the color
            // back.
            if (printColor < 0)
            {
                printColor = cachedPrintColor;
            }
            else
            {
                cachedPrintColor = printColor;
            }
            string commentTagCont = "";
            // In a comment, a "-->" here closes it: the comment node's End is set from the
            // closer's place in the stored piece, and the saved level, offset and mixed flag come
            // back.
            if (commentTagOpen)
            {
                endCommentIndex = s.IndexOf("-->");
                if (endCommentIndex > -1)
                {
                    // End is past "-->" in the stored piece.
                    int commentTagCount = commentTag.IndexOf("-->");
                    commentOpenNode.End = aggStringLength + commentTagCount + 3;
                    int sLessCmnt = s.Length - (endCommentIndex + 3);
                    if (sLessCmnt > 0)
                    {
                        // add additional tags after the close of the comment
                        commentTagCont = s.Substring(endCommentIndex + 3, sLessCmnt);
                    }
                    s = s.Substring(0, endCommentIndex);
                    if (!localDoRtfUpdate)
                    {
                        commentTagOpenCloseNext = true;
                    }
                    bool somethingAlsoClosed = currentLevel > commentLevel;
                    // The level saved when the comment opened is restored.
                    currentLevel = commentLevel;
                    nextOffset = nextCommentOffset;
                    mixedTextTag = commentMixedTextTag;
                    AdjustNextOffset();
                }
                if (!localDoRtfUpdate)
                {
                    return "";
                }
            }


            // Non-ASCII characters are escaped for RTF before any line handling.
            string newText = rtfConv.EscapeRtfUnicodeChars(s);
           
            int lastBreak = newText.LastIndexOf("\n");
            string[] newLines;
            if (lastBreak > -1)
            {
                // Each line after the first starts with its number.
                newLines = newText.Split('\n');
                System.Text.StringBuilder newText1 = new System.Text.StringBuilder();
                string printNumbers = @"\cf6 ";
                int j = 0;
                foreach (string cText in newLines)
                {
                    // The counter goes up once per line of the chunk.
                    lineCountForPrint++;
                    if (j > 0)
                    {
                        newText1.Append('\n');
                        newText1.Append(printNumbers);
                        newText1.Append(lineCountForPrint.ToString().PadRight(5));
                        newText1.Append(@"\cf" + printColor.ToString() + ' ');
                    }
                    else
                    {
                        newText1.Append(@"\cf" + printColor.ToString() + ' ');
                    }
                    newText1.Append(cText);
                    j++;
                }
                // A chunk ending with a line break gives that number back, so the next chunk's
                // first line gets it.
                if (j > 1)
                {
                    lineCountForPrint--; // end chunk with newline 
                                         // added so its
                                         // line gets counted before this chunks are picked up next
                                         // if we don't do this, first chunk gets the number for
                                         // this node's first token. 
                }
                newText = newText1.ToString();
            }
            else
            {
                newText = @"\cf" + printColor.ToString() + ' ' + newText;
            }
            lastBreak = newText.LastIndexOf("\n");
            int s0Len = 0;
            // \fi of minus one level pulls the first line back while wrapped lines stay indented
            // one level more.
            int lineNudge = -localIndentMultiplier;
            if (!ignoreOffset)
            {
                if (lastBreak > -1)
                {
                    int mixedOffset = 0;
                    if (mixedTextTag)
                    {

                        if (localIndentMultiplier > 0)
                        {
                            mixedOffset -= localIndentMultiplier;
                        }
                        else // this means dont format
                        {
                            mixedOffset = 0;
                        }
                    }

                    if (localRtfUpdateStarted && !localRtfUpdateStopped)
                    {
                        localRtfUpdateLines++;
                    }
                    if (endCommentIndex > -1 && lastBreak == newText.Length - 1)
                    {
                        stillOnOffsetLine = false;
                        s0Len = mixedOffset + leftMargin + attNameIndent + currentLevel * localIndentMultiplier;
                        s0Len += localIndentMultiplier;
                        newText = newText.Remove(lastBreak) + @"\par\pard\fi" + lineNudge + @"\li" + s0Len + ' ' + newText.Substring(lastBreak + 1);
                    }
                    else
                    {
                        stillOnOffsetLine = true;
                        s0Len = mixedOffset + leftMargin + attNameIndent + (currentLevel + nextOffset) * localIndentMultiplier;
                        s0Len += localIndentMultiplier;
                        newText = newText.Remove(lastBreak) + @"\par\pard\fi" + lineNudge + @"\li" + s0Len + ' ' + newText.Substring(lastBreak + 1);
                    }
                }
            }
            // end for comments at new lines
            int mixedChildTest = 0;
            // Continuation lines of an attribute list get one extra level.
            if (attNameIndent > 0 && attsOk)
            {
                mixedChildTest = localIndentMultiplier;
            }
            if (mixedTextTag)
            {
                mixedChildTest -= localIndentMultiplier;
            }


            // Inside the window every line break gets \fi and \li and is counted against the
            // window.
            if (localRtfUpdateStarted && !localRtfUpdateStopped)
            {
                s0Len = leftMargin + attNameIndent + mixedChildTest + currentLevel * localIndentMultiplier;
                s0Len += localIndentMultiplier;
                string linePrefix = @"\par\pard\fi" + lineNudge + @"\li" + s0Len + ' ';
                StringBuilder sbReplace = new StringBuilder();
                string[] newStrSSD = newText.Split('\n');
                localRtfUpdateLines += (newStrSSD.Length - 1);
                int str = 0;
                foreach (string s1 in newStrSSD)
                {
                    if (str > 0)
                    {
                        sbReplace.Append(linePrefix);
                    }
                    sbReplace.Append(s1);
                    str++;
                }
                newText = sbReplace.ToString();
            }
            else
            {
                // Outside the window breaks get only a left indent.
                newText = newText.Replace("\n", @"\par\pard\li" + (leftMargin + attNameIndent + mixedChildTest + currentLevel * localIndentMultiplier) + ' ');
            }
            // replace in full text tab is > than space
            newText = newText.Replace("\t", @"\tab ");
            if (colorType != EntityColorType.None)
            {
                newText = ColorEntities(newText, colorType);
            }

            // A comment closed here gets its text in color 5, "-->" in 1, then the rest of the
            // piece converted normally.
            if (endCommentIndex > -1)
            {
                string newCommentCont = ConvertToRtf(commentTagCont, EntityColorType.Element, printColor);
                commentTagOpenCloseNext = true;
                newText = @"\cf5 " + newText + @"\cf1 -->\cf0" + newCommentCont;
                currentLevel = commentLevel;
                nextOffset = nextCommentOffset;
                mixedTextTag = commentMixedTextTag;
                stateOfPrevTag = TagType.Closed;
            }
            return newText;
        }

        /// <summary>
        /// Turns plain text into RTF: escapes characters, turns line breaks into paragraphs
        /// indented by the current level, tabs into \tab, colors entities, ends a comment when
        /// "--&gt;" appears, and prefixes the color. Also counts lines for the window.
        /// </summary>
        private string ConvertToRtf(string s, EntityColorType colorType, bool ignoreOffset, int printColor)
        {
            if (doLineNumbers)
            {
                return ConvertToRtfWithLineNumbers(s, colorType, ignoreOffset, printColor);
            }

            int endCommentIndex = -1;
            // Outside the window and outside comments nothing is tracked, so "" is returned.
            if (!localDoRtfUpdate && endCommentIndex < 0 && !commentTagOpen)
            {
                return "";
            }
            string commentTagCont = "";
            // In a comment a "-->" closes it here, even outside the window, so levels stay right
            // for later pieces.
            if (commentTagOpen)
            {
                endCommentIndex = s.IndexOf("-->");
                if (endCommentIndex > -1)
                {
                    int commentTagCount = commentTag.IndexOf("-->");
                    // commentTag is the stored piece; End is past its "-->".
                    commentOpenNode.End = aggStringLength + commentTagCount + 3;
                    int sLessCmnt = s.Length - (endCommentIndex + 3);
                    if (sLessCmnt > 0)
                    {
                        // add additional tags after the close of the comment
                        commentTagCont = s.Substring(endCommentIndex + 3, sLessCmnt);
                    }
                    // Text after "-->" is converted separately below with normal color.
                    s = s.Substring(0, endCommentIndex);
                    if (!localDoRtfUpdate)
                    {
                        commentTagOpenCloseNext = true;
                    }
                    bool somethingAlsoClosed = currentLevel > commentLevel;
                    // The level, offset and mixed flag saved at the comment's start are restored,
                    // and AdjustNextOffset checks whether an end tag follows.
                    currentLevel = commentLevel;
                    nextOffset = nextCommentOffset;
                    mixedTextTag = commentMixedTextTag;
                    AdjustNextOffset();
                }
                // Outside the window the tracking is done and no RTF is needed.
                if (!localDoRtfUpdate)
                {
                    return "";
                }
            }
            // Level and offset are read once here, after any comment close.
            int curLevel = this.currentLevel;
            int nxtOffset = this.nextOffset;
            // Negative first-line indent of one level; \li below adds that level back for wrapped
            // lines.
            int lineNudge = -localIndentMultiplier;
            // Escaping comes first so the RTF words added later are not escaped.
            string newText = rtfConv.EscapeRtfUnicodeChars(s);
            int s0Len;
           
            // For a single line text, most optimum to format here
            if (!ignoreOffset)
            {
                // The last line break starts the line holding the next tag, so it takes level plus
                // nextOffset. Example: level 2, offset -1, 300 per level, no margin: \li is 1 ×
                // 300 + 300 = 600 and \fi -300, so the line starts at 300.
                int lastBreak = newText.LastIndexOf("\n");
                if (lastBreak > -1)
                {
                    int mixedOffset = 0;
                    if (mixedTextTag)
                    {

                        if (localIndentMultiplier > 0)
                        {
                            mixedOffset -= localIndentMultiplier;
                        }
                        else // this means dont format
                        {
                            mixedOffset = 0;
                        }
                    }

                    // Each line break counts once against the window.
                    if (localRtfUpdateStarted && !localRtfUpdateStopped)
                    {
                        localRtfUpdateLines++;
                    }
                    // Text ending a comment with a break at the very end uses the level without
                    // the offset.
                    if (endCommentIndex > -1 && lastBreak == newText.Length - 1)
                    {
                        stillOnOffsetLine = false;
                        s0Len = mixedOffset + leftMargin + attNameIndent + currentLevel * localIndentMultiplier;
                        s0Len += localIndentMultiplier;
                        newText = newText.Remove(lastBreak) + @"\par\pard\fi" + lineNudge + @"\li" + s0Len + ' ' + newText.Substring(lastBreak + 1);
                    }
                    else
                    {
                        // Other text uses the offset, and the closer on the next line gets the
                        // parent's level.
                        stillOnOffsetLine = true;
                        s0Len = mixedOffset + leftMargin + attNameIndent + (curLevel + nxtOffset) * localIndentMultiplier;
                        s0Len += localIndentMultiplier;
                        newText = newText.Remove(lastBreak) + @"\par\pard\fi" + lineNudge + @"\li" + s0Len + ' ' + newText.Substring(lastBreak + 1);
                    }
                }
            }
            // end for comments at new lines
            int mixedChildTest = 0;
            // Attribute continuation lines get one more level, mixed content one less.
            if (attNameIndent > 0 && attsOk)
            {
                mixedChildTest = localIndentMultiplier;
            }
            // Mixed content is pulled back one level.
            if (mixedTextTag)
            {
                mixedChildTest -= localIndentMultiplier;
            }


            // Inside the window every other break gets the same paragraph prefix, counted against
            // the window.
            if (localRtfUpdateStarted && !localRtfUpdateStopped)
            {
                s0Len = leftMargin + attNameIndent + mixedChildTest + curLevel * localIndentMultiplier;
                s0Len += localIndentMultiplier;
                string linePrefix = @"\par\pard\fi" + lineNudge + @"\li" + s0Len + ' ';
                StringBuilder sbReplace = new StringBuilder();
                string[] newStrSSD = newText.Split('\n');
                // Split count minus one is the number of breaks.
                localRtfUpdateLines += (newStrSSD.Length - 1);
                int str = 0;
                foreach (string s1 in newStrSSD)
                {
                    if (str > 0)
                    {
                        sbReplace.Append(linePrefix);
                    }
                    sbReplace.Append(s1);
                    str++;
                }
                newText = sbReplace.ToString();
            }
            else
            {
                // Outside the window, breaks get only a left indent, with no first-line offset.
                newText = newText.Replace("\n", @"\par\pard\li" + (leftMargin + attNameIndent + mixedChildTest + curLevel * localIndentMultiplier) + ' ');
            }
            // replace in full text tab is > than space
            newText = newText.Replace("\t", @"\tab ");
            // Entities get their own color, returning afterwards to the color of their context.
            if (colorType != EntityColorType.None)
            {
                newText = ColorEntities(newText, colorType);
            }

            // A closed comment's text gets color 5, then "-->" in 1 and the rest of the piece in
            // its normal color; comment flags are cleared from the next append on.
            if (endCommentIndex > -1)
            {
                string newCommentCont = ConvertToRtf(commentTagCont, EntityColorType.Element, printColor);
                commentTagOpenCloseNext = true;
                newText = @"\cf5 " + newText + @"\cf1 -->\cf0" + newCommentCont;
                currentLevel = commentLevel;
                nextOffset = nextCommentOffset;
                mixedTextTag = commentMixedTextTag;
                stateOfPrevTag = TagType.Closed;
            }
            // Color -1 writes no color word, keeping the current color.
            if (printColor > -1)
            {
                newText = @"\cf" + printColor.ToString() + ' ' + newText;
            }
            return newText;
        }

        /// <summary>
        /// for case when comment ends back at level to which it was created when in case of incorrect structure
        /// it will be doubly subtracted in checking the end comment function in the appendtext functions
        /// because of a delay in RtfUpdateLines ... so do it here instead
        /// </summary>
        private void AdjustNextOffset()
        {
            #region control string size
            // Start of the piece after the comment-closing piece; if it is past the end of the
            // text there is nothing to check.
            int nCmntIndex = aggStringLength + commentTag.Length + 1;
            if (nCmntIndex > localTextCopy.Length)
            {
                return;
            }
            #endregion
            // The next piece ends at the following '<', or at the end of the text.
            int closingClose = localTextCopy.IndexOf('<', nCmntIndex);

            if (closingClose < 0)// adjust for case where file ends in comment
            {
                closingClose = localTextCopy.Length;
            }
            // s is the text of the next piece.
            string s = localTextCopy.Substring(aggStringLength + commentTag.Length + 1, closingClose - nCmntIndex);
            string t = commentTag;
            if (stripWhitespace)
            {
                t = t.TrimEnd(char.Parse(" "), char.Parse("\t"));
            }
            if (s.Length > 0 && t.Length > 0)
            {
                // An end tag next, after a piece ending in a line break or with lines inserted,
                // gets the parent's level.
                if (s[0] == '/' && (t[t.Length - 1] == '\n' || insertLines))
                {
                    nextOffset--;
                }
            }
        }

        /// <summary>
        /// functions for replace de entities with prefix and esuffix strings
        /// </summary>   
        public string ReplaceAttEntity(Match m)
        {
            // Entity in an attribute value: color 9, then back to the value color 11.
            return @"\cf9 " + m.Value + @"\cf11 ";
        }

        /// <summary>
        /// Entity in text: color 9, then back to 0.
        /// </summary>
        public string ReplaceElEntity(Match m)
        {
            return @"\cf9 " + m.Value + @"\cf0 ";
        }
        /// <summary>
        /// Entity in a PI: color 9, then back to 12.
        /// </summary>
        public string ReplacePiEntity(Match m)
        {
            return @"\cf12 " + m.Value + @"\cf0 ";
        }

        /// <summary>
        /// Wraps each matched entity in color words chosen by the context type.
        /// </summary>
        private string ColorEntities(string text, EntityColorType colType)
        {
            MatchEvaluator replEntityEval = new MatchEvaluator(ReplaceAttEntity);
            string rtninStr = "";
            // Text without '&' is returned as is, without running the regex.
            if (text.IndexOf('&') < 0)
            {
                return text;
            }
            // Attribute, text or other (PI) decides which color follows each entity.
            if (colType == EntityColorType.Attribute)
                replEntityEval = new MatchEvaluator(ReplaceAttEntity);
            else if (colType == EntityColorType.Element || colType == EntityColorType.None)
            {
                replEntityEval = new MatchEvaluator(ReplaceElEntity);
            }
            else
            {
                replEntityEval = new MatchEvaluator(ReplacePiEntity);
            }
            // Every match is replaced by the evaluator's result.
            rtninStr = regUfindEntity.Replace(text, replEntityEval);
            return rtninStr;
        }

        /// <summary>
        /// Writes the RTF header: a font table with one font, a color table with entries 1 to 13
        /// after the default entry 0, and the base paragraph with the left margin. The \cfN numbers
        /// used in this class index this table.
        /// </summary>
        public static void AppendRtfHeader(ref StringBuilder sb, int fontSize, RtfFormatter.RtfFont fontType, int inLeftMargin)
        {
            string textSize = Convert.ToString(fontSize);
            string fontName = RtfFormatter.GetFontName(fontType);
            // fontSize is written as \fs, which RTF reads in half-points.
            sb.Append(@"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fswiss\fcharset0 " + fontName + ";}}");
            // Entry 0 is the empty default before the first ';'; the entries that follow are
            // colors 1 onward.
            sb.Append(@"{\colortbl;\red0\green0\blue255;\red128\green0\blue0;\red255\green0\blue0;\red255\green255\blue0;\red0\green128\blue0;");
            sb.Append(@"\red128\green128\blue128;\red255\green0\blue255;\red0\green45\blue0;");
            sb.Append(@"\red0\green128\blue128;\red128\green128\blue0;\red72\green72\blue142;");
            sb.Append(@"\red80\green113\blue167;\red228\green200\blue200;}");
            // The body that follows starts in color 1 and font 0, at the given left margin.
            sb.Append(@"\viewkind4\uc1\cf1\f0\fs" + textSize + @"\pard\li" + inLeftMargin);
        }

        #endregion Parser (colorizer)

        #region Delegates and Enumerations

        /// <summary>
        /// What the previous piece left open, deciding how the next piece is read.
        /// </summary>
        public enum TagType
        {
            Closed,
            OpenComment,
            OpenPI,
            OpenCData,
            OpenDTDWhole,
            OpenDTDPart,
            OpenAttValue1,
            OpenAttValue2
        }

        /// <summary>
        /// Context of an entity, deciding which color follows it.
        /// </summary>
        public enum EntityColorType
        {
            None,
            Attribute,
            Element,
            Pi
        }

        /// <summary>
        /// Signature matching DoColorize, so it can run through the delegate's BeginInvoke and
        /// EndInvoke.
        /// </summary>
        delegate bool multiColorize(
           XmlTester.AsyncContext syncContext, XmlTester.ColorizeOptions inOptions, string newText,
           bool useNewText,
           bool doRtfUpdate, int selStartPosition, int selLineCount, int nextTagIndex);

        #endregion enum's and delegates
    }
}
