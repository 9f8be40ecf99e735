using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.Collections.Specialized;

namespace FlexPath
{
    /// <summary>
    /// One instance holds one loaded document, its current context, and the state of the latest
    /// colouring and evaluation. Methods read and write these fields in place, so calls on one
    /// instance depend on the order in which they are made.
    /// </summary>
    public class XPathEditor
    {
        /// <summary>
        /// Kind of completion list produced by the last failed evaluation: element names with
        /// prefixes, names after a typed prefix, attribute names, or none. The exception handler in
        /// evalXpath1 sets it, and callers read it through NameStatus.
        /// </summary>
        public enum NameReturnStatus
        {
            NoNames = 0,
            PrefixedNames = 1,
            UnPrefixedNames = 2,
            UnPrefixedAttributes = 3,
            PrefixedAttributes = 4,
        }

        #region RegularExpressions
        /// <summary>
        /// Every pattern below is built once by InitRegularExpressions, which both constructors
        /// call; many are handed out through the Reg... properties.
        /// </summary>
        Regex regQuoted;
        Regex regListQuote;
        Regex regListWhitespace;
        Regex regFunctionName;
        Regex regLegalVariableName;
        Regex regFindVariable;
        Regex regIsVariable;
        Regex regForVariable;
        Regex regSplitQuotedAreas;
        Regex regSpecialOp;
        Regex regFor;
        Regex regForSomeEvery;
        Regex regRevSplitQuotedAreas;
        Regex regCharacterReference;
        Regex regEntityDtdReference;
        Regex regVariableName;
        Regex regWildVariableName;
        Regex regBrackets;
        Regex regOperatorWhitespace;
        Regex regSpecialOperatorWhitespace;
        Regex regFindLastOperator;
        Regex elEnd;
        Regex cdata;
        Regex nextTag;
        Regex startCdata;
        Regex endCdata;
        Regex startTagRev;
        Regex endTagRev;
        Regex onlyCdata;

        #endregion
        #region Variables

        /// <summary>
        /// Receives the completion names from the evalXpath overloads that take no list of their
        /// own; NodeNames returns it.
        /// </summary>
        ArrayList availNames = new ArrayList();
        /// <summary>
        /// Context node for every compile and evaluation. It starts at the document root, and
        /// ManageNamespaces1 moves it to the first element the context path selects.
        /// </summary>
        XPathNavigator xnav;
        /// <summary>
        /// elementIndex is the document-order index of the first node of the last node-set result,
        /// and -1 before one is found; cachedElementIndex holds it while a result row is written.
        /// </summary>
        int elementIndex, cachedElementIndex;
        string result;
        string strContext;
        /// <summary>
        /// Document-order index of the context element, counted like elementIndex, and 0 at the
        /// root.
        /// </summary>
        int contextElementIndex;
        DataTable dtResult;
        DataRow variableDataRow;
        NameReturnStatus getNameStatus;
        /// <summary>
        /// One less than the number of nodes bookmarked in the current evaluation; evalXpath1
        /// resets it to -1 and Bookmark increments it before use, so the first mark sees 0.
        /// </summary>
        int bookmarkCount = -1;
        /// <summary>
        /// The prefix typed before ':' during prefix completion, set by GetNames1 and read through
        /// NamedPrefixValue; it stays null until such a lookup runs.
        /// </summary>
        string namePrefix;
        SlimFlex flex;
        RichTextBox rtbUpdate;
        /// <summary>
        /// Prefix bindings attached to every compiled expression; it is rebuilt on the navigator's
        /// name table whenever the context navigator is replaced.
        /// </summary>
        XmlNamespaceManager rootNamespace;
        /// <summary>
        /// Read by QualifyXpathExpression: together with the XPath 1 setting it decides whether
        /// unprefixed names get 'def:'.
        /// </summary>
        bool hasDefaultNamespace;
        DataSet xmlnsDataSet;
        /// <summary>
        /// Holds names declared by '$name in' while colouring; it survives across calls until
        /// ClearInternalVariables.
        /// </summary>
        StringCollection forVariables = new StringCollection();
        int forVariablesCounter = -1;
        /// <summary>
        /// Variable tables passed to the last evalXpath1 call, kept so GetNames1 can qualify its
        /// own paths with the same substitutions.
        /// </summary>
        Hashtable cacheVariablesList;
        Hashtable cacheVariablesPathList;
        RtfConverter rtfConvert;
        SlimFlex.XPathType xpathSetting;
        TreeViewController treeController;
        string xmlText;
        Hashtable variablesData;
        Hashtable vpData;
        private bool useXsltExtensions;

        /// <summary>
        /// Start and length of the tail that evalXpath1 cut from an expression whose caret was not
        /// at its end; -1 when no cut was made.
        /// </summary>
        int insertPos = -1;
        int insertLen = -1;

        /// <summary>
        /// Local variables found by ExpressionCompleter, keyed by name without '$' and used by
        /// InsertVariables for expansion.
        /// </summary>
        Dictionary<string, VariablePath> forVarD = new Dictionary<string, VariablePath>();
        List<string> resultsList = new List<string>();
        /// <summary>
        /// Depth of open '(:' comments while colouring; reset to 0 at the start of each
        /// QualifyXpathExpression pass and changed by checkReservedWords.
        /// </summary>
        int isWithinComments = 0;
        StringBuilder rsb; //RTF string builder for XPath colouring
        /// <summary>
        /// Root position taken once at load; ResetNavigator1toRoot returns xnav to it.
        /// </summary>
        XPathNavigator rootNavigator1;
        /// <summary>
        /// Raw result of the last evaluation: an unread clone of the node iterator, a bool, a
        /// string, a double, or an empty string for other result types. It is null from the start
        /// of each evaluation until one of those is stored.
        /// </summary>
        object currentXslt1param;
        int returnedItems = -1; //count of items returned by the last evaluation
        #endregion

        #region Properties
        /// <summary>
        /// Setting this changes the node later evaluations start from, without updating
        /// contextElementIndex, strContext or the namespace manager.
        /// </summary>
        public XPathNavigator CurrentXPath1ContextNav
        {
            get { return xnav; }
            set { xnav = value; }
        }
        #endregion

        #region Constructors and initialisation
        /// <summary>
        /// Lite constructor
        /// </summary>
        /// <param name="newFlex"></param>
        public XPathEditor(SlimFlex newFlex)
        {
            // Only the owner, the regular expressions and the RTF converter are set here; the
            // navigator, namespace data, result table and rsb stay null.
            flex = newFlex;
            InitRegularExpressions();
            rtfConvert = new RtfConverter();
        }
        /// <summary>
        /// Full constructor
        /// </summary>
        /// <param name="mainForm"></param>
        /// <param name="xText"></param>
        /// <param name="contextXpath"></param>
        /// <param name="namespaceData"></param>
        /// <param name="vh"></param>
        /// <param name="vp"></param>
        /// <param name="tableForResult"></param>
        /// <param name="useExtensions"></param>
        public XPathEditor(SlimFlex mainForm, string xText, string contextXpath,
                    DataSet namespaceData, Hashtable vh, Hashtable vp, DataTable tableForResult, bool useExtensions)
        {
            // Loads the XML text, fills the namespace manager from namespaceData and moves the
            // context to contextXpath. vh and vp are kept for ChangeContext, which qualifies with
            // them; vp supplies the paths that '$name' references are replaced with.
            flex = mainForm;
            useXsltExtensions = useExtensions;
            xmlText = xText;
            treeController = flex.TreeInstance;
            //
            xpathSetting = mainForm.XPathSetting;
            //
            rtfConvert = new RtfConverter();
            //

            System.IO.StringReader StrRdr = new System.IO.StringReader(xmlText); 
            variablesData = vh;
            vpData = vp;
            xmlnsDataSet = namespaceData;
            dtResult = tableForResult;
            string xContext = contextXpath;
            // Must run before QualifyXpathExpression below, which splits the context text with
            // these patterns.
            InitRegularExpressions();
            // QualifyXpathExpression appends its RTF output to rsb, so rsb has to exist before the
            // context path is qualified.
            rsb = new StringBuilder();

            XmlReader srcReader = null;
            System.IO.TextReader txtReader = new System.IO.StringReader(xmlText);

            // Given to the reader as the base URI, so each node's BaseURI names the source file;
            // UpdateResultList later turns it into the file column of a result row.
            string srcUri = flex.SourceXmlFilePath;

            try
            {
                srcReader = XmlReader.Create(txtReader, flex.XReaderSettings, srcUri);
            }
            catch (Exception xEX)
            {
                Exception newEX = new Exception("XPathEditor failed to initialise XmlReader\r\n" + xEX.Message);
                throw newEX;
            }

            try
            {
                // Any error while building the XPathDocument is discarded and construction
                // continues; if the document itself failed to load, xnav stays null.
                InitialiseXpathNavigator1(srcReader);
            }
            catch { }

            // A root or empty context leaves the navigator at the document root and skips
            // qualification.
            if (contextXpath == "/" || contextXpath == "")
            {
                strContext = "/";
            }
            else
            {
                // Qualification adds the namespace prefix and expands variables. xContext still
                // holds the text as given, and ManageNamespaces1 keeps that text as strContext
                // once it finds the element.
                contextXpath = this.QualifyXpathExpression(contextXpath, vh, vp);
                ManageNamespaces1(contextXpath, xContext);
                // AcceptChanges marks every namespace row unchanged, so row states compared later
                // start from this point.
                namespaceData.AcceptChanges();
            }
        }

        public void ChangeContext(string contextXpath)
        {
            // rawContext keeps the caller's text, including '' for the root, so XpathContext
            // reports what was passed rather than the qualified form.
            string rawContext = contextXpath;
            string xContext = "";

            if (contextXpath == "/" || contextXpath == "")
            {
                xContext = "/";
            }
            else
            {
                xContext = contextXpath;
            }
            xContext = QualifyXpathExpression(xContext, variablesData , vpData);
            // Starting from the root makes a relative context resolve from the document root
            // instead of from the previous context element; this reset does not rebuild the
            // namespace manager.
            ResetNavigator1toRoot();
            // This qualified text remains as strContext only when ManageNamespaces1 finds no
            // element, as for '/'; otherwise it is replaced by rawContext.
            strContext = xContext;
            ManageNamespaces1(strContext, rawContext);
        }

        public Regex RegDtdEntityRef
        {
            get { return regEntityDtdReference; }
        }

        public void GetLocalVariables(string strIntXPath)
        {
            // On any exception, forVarD keeps its previous contents.
            try
            {
                ExpressionCompleter forCollectr = new ExpressionCompleter(strIntXPath, this);
                forVarD = forCollectr.GetVariables();
            }
            catch { }
        }

        public Dictionary<string, VariablePath> LocalVariables
        {
            get 
            { 
                return forVarD; 
            }
        }
        #endregion

        #region Namespace methods
        private void ManageNamespaces1(string contextXpath, string rawContext)
        {
            try
            {
                // The expression is compiled relative to the current xnav. A result that is not a
                // node-set, or whose first node is not an element, leaves the context unchanged,
                // and so does any exception.
                XPathExpression myExpression = xnav.Compile(contextXpath);
                myExpression.SetContext(rootNamespace);

                if (myExpression.ReturnType == XPathResultType.NodeSet)
                {
                    XPathNodeIterator myIterator1a = (XPathNodeIterator)xnav.Evaluate(myExpression);

                    myIterator1a.MoveNext();

                    if (myIterator1a.Current.NodeType == XPathNodeType.Element)
                    {
                        xnav = myIterator1a.Current.Clone();
                        XPathNavigator tempNav = myIterator1a.Current.Clone();

                        // The index counts every element that starts before this one in document
                        // order, which is its preceding elements plus its ancestors. Example: in
                        // <r><a/><b/></r>, b has preceding a and ancestor r, giving 2, with r at 0
                        // and a at 1.
                        double precedingElements = (double)xnav.Evaluate("count(./preceding::*) + count(./ancestor::*)");
                        double nonElements = (double)xnav.Evaluate("count(./preceding::comment()) + count(./preceding::processing-instruction())");

                        // Preceding comments and processing instructions also count as positions,
                        // the same sum Bookmark receives. Example: in <r><!--c--><b/></r>, b gets
                        // 1 + 1 = 2.
                        contextElementIndex = (int)precedingElements + (int)nonElements;

                        // The new manager is bound to the navigator's name table and refilled from
                        // the namespace DataSet.
                        rootNamespace = new XmlNamespaceManager(xnav.NameTable);
                        manageNamespaces1(rootNamespace, false, tempNav); //suppresses moving navigator to root at end
                        strContext = rawContext; //strContext holds the pre-qualified context XPath
                    }
                }
            }
            catch (XPathException)
            {
            }
            catch (Exception)
            {
            }
        }

        public void ClearInternalVariables()
        {
            // Both collections otherwise keep growing across colouring passes and
            // GetLocalVariables calls.
            forVariables.Clear();
            forVarD.Clear();
        }

        public void ResetNavigator1toRoot()
        {
            // xnav is given the root navigator itself. ManageNamespaces1 later replaces xnav with
            // a clone instead of moving it, so rootNavigator1 keeps pointing at the root.
            xnav = rootNavigator1;
            contextElementIndex = 0;
            strContext = "";
        }

        private void InitialiseXpathNavigator1(XmlReader xReader)
        {
            // The whole document is read into memory; the namespace manager below takes the
            // navigator's name table.
            XPathDocument testDoc = new XPathDocument(xReader);
            xnav = testDoc.CreateNavigator();
            rootNavigator1 = xnav.Clone();
            rootNamespace = new XmlNamespaceManager(xnav.NameTable);
            manageNamespaces1(rootNamespace, true, xnav);
        }
        #endregion

        public string NamedPrefixValue
        {
            get { return namePrefix; }
        }

        public void ClearResultsList()
        {
            try
            {
                // The table is null on instances built with the lite constructor; any error while
                // clearing is ignored.
                if (dtResult != null)
                {
                    dtResult.Rows.Clear();
                }
            }
            catch { }
        }

        public string XpathContext
        {
            get { return strContext; }
        }

        /// <summary>
        /// Returns the XPath string qualified with variable substitution and namespace prefix where appropriate.
        /// </summary>
        /// <param name="strXpath"></param>
        /// <param name="variablesList"></param>
        /// <param name="variablePathList"></param>
        /// <returns>Fully qualified XPathstring</returns>
        private string QualifyXpathExpression(string strXpath, Hashtable variablesList, Hashtable variablePathList)
        {
            // Returns the text with namespace prefixes added and variables replaced, while rsb
            // receives a coloured RTF copy in which each piece's colour index comes from
            // checkReservedWords. Quoted strings pass through unchanged. On any exception the
            // result is a message starting 'Exception: ' instead of a path, so the caller receives
            // a string in every case.
            StringBuilder sbuilder = new StringBuilder();
            // evalXpath1 gives rsb a new builder before calling here, so colouring from earlier
            // evaluations is not carried into this header.
            RtfFormatter.AppendRtfHeader(ref rsb, 18, RtfFormatter.RtfFont.Consolas);//RTF string

            string curElement = "";
            string[] elements;

            // Any of these characters ends a name. The last three are the single characters that
            // '::', '(:' and ':)' are turned into below, so each two-character token splits like
            // one separator.
            char[] separators = { '{', '}', '\r', '\t', '\n', '=', '+', '<', '>', ',', ')', ']', '|', '/', '[', ' ', '@', '$', '(', 'Ü', 'Ý', 'Þ' };

            string stripElement;
            string nameSpacePrefix;

            // XPath 1 has no default element namespace, so an unprefixed name matches only
            // elements in no namespace; adding 'def:' lets such names match when 'def' is bound in
            // the namespace manager.
            if (hasDefaultNamespace && flex.XPathSetting == SlimFlex.XPathType.version1)
                nameSpacePrefix = "def:";
            else nameSpacePrefix = "";

            try
            {
                // Splits the text into runs: a complete "..." or '...' literal, a stretch without
                // quotes, or a lone quote that has no partner. Example: a[@b='x y']/c gives a[@b=,
                // 'x y' and ]/c.
                MatchCollection mcoll = regSplitQuotedAreas.Matches(strXpath);
                int i;
                int nonQCount = 0;
                stripElement = "";
                isWithinComments = 0;
                int mc = 0;
                bool flagEndQuote = false;

                foreach (Match m in mcoll)
                {
                    curElement = m.ToString();
                    mc++;

                    // A lone quote as the next-to-last run sets flagEndQuote. The last run, the
                    // text of an unfinished literal, is then copied and coloured with index 0
                    // without name handling. Example: a[@b='x y gives runs a[@b=, ' and x y, and x
                    // y is treated as string text.
                    if (mc == mcoll.Count && flagEndQuote)
                    {
                        sbuilder.Append(curElement);
                        rsb.Append("\\cf0 " + rtfConvert.EscapeRtfUnicodeChars(curElement));
                    }
                    else if (mc == mcoll.Count - 1 && (m.Value == "\"" || m.Value == "'"))
                    {
                        sbuilder.Append(curElement);
                        rsb.Append("\\cf3 " + rtfConvert.EscapeRtfUnicodeChars(curElement));
                        flagEndQuote = true;
                    }
                    else if (!(regQuoted.IsMatch(curElement)))
                    {
                        // Counts the unquoted runs seen so far; passed to checkReservedWords with
                        // each element.
                        nonQCount++;
                        char x_uRtf = 'Ü';
                        // Turning each two-character token into one character lets Split cut on
                        // it; GetSplitSeparatorList writes the original pair back when the
                        // separators are emitted again.
                        curElement = curElement.Replace("::", x_uRtf.ToString());
                        x_uRtf = 'Ý';
                        curElement = curElement.Replace("(:", x_uRtf.ToString());
                        x_uRtf = 'Þ';
                        curElement = curElement.Replace(":)", x_uRtf.ToString());

                        // Outside XPath 1, a '$name in' pattern declares a range variable, and its
                        // name is recorded so later references to it are recognised. Example: '$x
                        // in' loses the trailing ' in' and the '$', leaving x.
                        if (flex.XPathSetting != SlimFlex.XPathType.version1)
                        {
                            MatchCollection mVars = regForVariable.Matches(curElement);
                            foreach (Match mv in mVars)
                            {
                                string vMatch = mv.Value;
                                vMatch = vMatch.Remove(vMatch.Length - 3);
                                vMatch = vMatch.Substring(1);

                                if (!forVariables.Contains(vMatch))
                                {
                                    forVariables.Add(vMatch);
                                }
                            }
                        }

                        elements = curElement.Split(separators);

                        // elements[n] is the text after sepCounter[n]. sepCounter begins with an
                        // empty entry for the text before the first separator, so both lists have
                        // the same length and index i pairs each element with the separator before
                        // it. Example: 'a/b' gives elements a and b with separators '' and '/'.
                        ArrayList sepCounter = GetSplitSeparatorList(curElement, separators);

                        i = 0;
                        string strColor = "";

                        int prevEleIndex = -1;
                        foreach (string element in elements)
                        {
                            prevEleIndex++;
                            string nextCheckElement = "";
                            string prevDocElement = "";

                            // The neighbouring elements let checkReservedWords recognise two-word
                            // operators from the words around this one.
                            if ((prevEleIndex + 1) < elements.Length)
                                nextCheckElement = elements[prevEleIndex + 1];

                            if (prevEleIndex > 0)
                                prevDocElement = elements[prevEleIndex - 1];

                            bool isStringPrefixMatch = false;

                            if (strColor.EndsWith("# "))
                            {
                                strColor = "";
                                isStringPrefixMatch = true;
                            }

                            // The separator before this element; '{' and '}' are escaped because
                            // they delimit groups in RTF.
                            string token = sepCounter[i].ToString();
                            string subtoken = "";
                            if (token == "{" || token == "}")
                                subtoken = "\\" + token;
                            else subtoken = token;

                            // Index 2 is the default for names; checkReservedWords may replace it
                            // through the reference.
                            strColor = "\\cf2 ";

                            // isReserved is true for functions, axes, operators, attributes,
                            // variables, comments and empty elements, and it blocks the namespace
                            // prefix below.
                            bool isReserved = checkReservedWords(element, token, sepCounter, i, nonQCount, ref strColor, nextCheckElement, prevDocElement);

                            if (element != "")
                            {
                                // A step containing a dot that is not a decimal number, such as
                                // '.' or '..', keeps its colour. Any other default-coloured
                                // element that does not start with a letter or non-ASCII
                                // character, such as '1.5', is recoloured to index 1.
                                bool isDottedStep = (element.Contains(".") || element.Contains("..")) && !Regex.IsMatch(element, @"[0-9]+\.[0-9]+");
                                if (!isDottedStep && strColor == "\\cf2 " && !regLegalVariableName.IsMatch(element[0].ToString()))
                                {
                                    strColor = "\\cf1 ";
                                }
                            }

                            // nextMarginSep is the first separator after this element that is not
                            // whitespace, handed to DoVariablSubstitution. Example: in '$v /a' the
                            // separators after v are ' ' and '/', so it is '/'. When no separator
                            // follows, it stays ' '.
                            i++;
                            int k = i;
                            char nextMarginSep = ' ';
                            for (; k <= elements.GetLength(0) - 1; k++)
                            {
                                nextMarginSep = sepCounter[k].ToString()[0];
                                if (!Regex.IsMatch(nextMarginSep.ToString(), @"\s"))
                                    break;
                            }

                            // Reaching 'return' steps the range-variable counter back, and the
                            // counter drops to -1 once it is below the last index of forVariables.
                            if (element == "return")
                            {
                                forVariablesCounter--;
                                if (forVariablesCounter < forVariables.Count - 1)
                                {
                                    forVariablesCounter = -1;
                                }
                            }

                            // An empty element comes from two adjacent separators or from a
                            // separator at the start; only the separator is kept, with index 1.
                            if (element == string.Empty)
                            {
                                stripElement = token;
                                rsb.Append("\\cf1 " + subtoken);
                            }
                            else if (strColor.EndsWith("# "))
                            {
                                string element1a = element.Remove(element.Length - 1) + " $";
                                stripElement = token + element1a;
                                rsb.Append("\\cf1 " + subtoken + element1a);
                            }
                            else if (strColor.EndsWith("\\cf8#"))
                            {
                                stripElement = "$" + element;
                                rsb.Append("\\cf1 $\\cf0\\b " + element + "\\b0 ");
                            }
                            else if (isStringPrefixMatch) //the element is the complete variable reference
                            {
                                if (!forVariables.Contains(element))
                                {
                                    forVariables.Add(element);
                                }
                                forVariablesCounter++;
                                stripElement = element;
                                rsb.Append("\\b \\cf0 " + element + "\\b0 ");
                            }
                            else if (!element.Contains(":") && regLegalVariableName.IsMatch(element[0].ToString()) && !isReserved)
                            {
                                stripElement = token + nameSpacePrefix + element;
                                rsb.Append("\\cf1 " + subtoken + strColor + rtfConvert.EscapeRtfUnicodeChars(element));
                            }
                            else
                            {
                                stripElement = token + element;
                                rsb.Append("\\cf1 " + subtoken + strColor
                                    + rtfConvert.EscapeRtfUnicodeChars(element));
                            }

                            // Every other non-empty piece passes through DoVariablSubstitution,
                            // which rewrites only the parts that begin with '$'.
                            if (stripElement != "" && !strColor.EndsWith("# ") && !strColor.EndsWith("\\cf8#"))
                            {
                                stripElement = DoVariablSubstitution(stripElement, variablesList, variablePathList, nextMarginSep);
                            }

                            // sbuilder collects the plain expression, and rsb collects its
                            // coloured copy in step with it.
                            sbuilder.Append(stripElement);
                        }
                    }
                    else
                    {
                        // Complete literals are copied verbatim to both outputs and coloured with
                        // index 0.
                        sbuilder.Append(curElement);

                        rsb.Append("\\cf0 " + rtfConvert.EscapeRtfUnicodeChars(curElement));
                    }
                }
                return sbuilder.ToString();
            }
            catch (Exception exc)
            {
                return "Exception: " + exc.Message + "Type: " + exc.GetType().ToString();
            }
            finally
            {
            }
        }

        private string UnescapeXmlCond(string strXpath)
        {
            // Entity and character references are resolved only when the form reports that the
            // expression needs it; otherwise the text is compiled exactly as qualified.
            if (flex.XForm.IsXmlCharResolvingRequired)
            {
                strXpath = UnescapeXmlChars(strXpath, regCharacterReference);
            }

            return strXpath;
        }

        public string InsertVariables(string strXPath)
        {
            // A text shorter than two characters cannot hold a '$' reference with a name, so it is
            // returned unchanged.
            if (strXPath == "" || strXPath.Length < 2)
                return strXPath;

            // Any of '/', '(', '[', whitespace, '+' or '*' shows that the text is a larger
            // expression rather than a lone variable reference.
            Regex variableReplacementTest = new Regex(@"[\/\(\[\s\+\*]");

            // A lone '$name' is replaced by the variable's full path and expanded again, so a
            // variable defined through another is resolved to the end of the chain; an unknown
            // name is returned as given.
            if (strXPath[0] == '$' && !variableReplacementTest.IsMatch(strXPath))
            {
                string varName = strXPath.Substring(1);

                if (forVarD.ContainsKey(varName))
                {
                    strXPath = forVarD[varName].Full;
                    strXPath = InsertVariables(strXPath);
                }

                return strXPath;
            }

            // Only unquoted runs are searched, so a '$' inside a complete string literal is left
            // alone.
            MatchCollection reChecker = RegQuotedAreas.Matches(strXPath);

            foreach (Match m in reChecker)
            {
                if (!RegIsQuoted.IsMatch(m.Value))
                {
                    int offset = 0;
                    int mStart = m.Index;

                    foreach (Match mv in regFindVariable.Matches(m.Value))
                    {
                        // Position of the reference in the whole string: the run's start plus its
                        // index inside the run.
                        int variableIndex = mStart + offset + mv.Index;

                        string varName = mv.Value.Substring(1);

                        // When the text contains '$name in', the name is bound inside the
                        // expression itself, so every reference to it is left as written.
                        if (strXPath.Contains("$" + varName + " in"))
                        {
                            continue;
                        }

                        if (forVarD.ContainsKey(varName))
                        {
                            // Parentheses keep the substituted path a single operand. Example:
                            // with Relative 'a|c', '$v/b' becomes '(a|c)/b'. After one
                            // replacement, the recursive call handles the rest of the string and
                            // the result is returned at once.
                            string varPath = "(" + forVarD[varName].Relative + ")";
                            int preLength = strXPath.Length;

                            strXPath = strXPath.Remove(variableIndex, mv.Length);
                            strXPath = strXPath.Insert(variableIndex, varPath);

                            strXPath = InsertVariables(strXPath);

                            // offset records the length change from the last replacement; the
                            // recursive call has already expanded the rest of the string.
                            offset = strXPath.Length - preLength;
                            return strXPath;
                        }
                    }
                }
            }
            return strXPath;
        }

        public static string UnescapeXmlChars(string strXpath, Regex regCharacterReference)
        {
            #region Parse multi-character entity references

            // "&amp;" is replaced first, so "&amp;lt;" ends as "<" after the next replacement.
            strXpath = strXpath.Replace("&amp;", "&");
            strXpath = strXpath.Replace("&gt;", ">");
            strXpath = strXpath.Replace("&lt;", "<");
            strXpath = strXpath.Replace("&apos;", "'");
            strXpath = strXpath.Replace("&quot;", "\"");

            #endregion

            #region Parse character reference variants

            // regCharacterReference searches right to left, so matches arrive last first. Each
            // replacement changes only text after the positions of the matches still to come, so
            // their indexes stay valid.
            MatchCollection charRefMatches = regCharacterReference.Matches(strXpath);

            foreach (Match m in charRefMatches)
            {
                string cRef = m.Value;
                int pos = m.Index;
                int length = m.Length;
                // Strips "&#" and ";". Example: "&#x3C;" gives "x3C", parsed as hex 3C = 60, and
                // "&#60;" gives "60".
                string code = cRef.Substring(2, length - 3);

                if (code == "")
                    continue; //protects from spurious "&#;" references

                int n = 0;

                if (code.StartsWith("x")) //hex decimal
                {
                    code = code.Substring(1, code.Length - 1);
                    // Digits that fail to parse, such as in '&#xZZ;', which the pattern accepts,
                    // raise an exception out of this method; evalXpath1 reports it as an Error
                    // row.
                    n = int.Parse(code, System.Globalization.NumberStyles.HexNumber);
                }
                else //decimal number
                    n = Convert.ToInt32(code);

                char charRef = (char)n;

                string preStr = strXpath.Substring(0, pos) + charRef;
                string postStr = strXpath.Substring(pos + length, strXpath.Length - (pos + length));
                strXpath = preStr + postStr;
            }
            return strXpath;
            #endregion
        }

        /// <summary>
        /// Returns string where any variable not substitutable is now underlined
        /// </summary>
        /// <param name="strInput"></param>
        /// <param name="variablesData">namespace data table</param>
        /// <param name="variablePathData">variable XPaths data table</param>
        /// <param name="finalSeparator"></param>
        /// <returns></returns>
        private string DoVariablSubstitution(string strInput, Hashtable variablesData, Hashtable variablePathData, char finalSeparator)
        {
            // Splits the piece into '$name' parts and other text, then rebuilds it. A name found
            // in variablePathData becomes its path in parentheses, qualified again so nested
            // variables are expanded. A name with no replacement is underlined in the RTF and kept
            // as written.
            StringBuilder strBuilder = new StringBuilder();
            char temp = finalSeparator;

            MatchCollection matches = regIsVariable.Matches(strInput);
            string mValue, varName, replacementPath, rawRsb;

            foreach (Match m in matches)
            {
                mValue = m.ToString();
                if (mValue[0] == '$')
                {
                    varName = mValue.Substring(1, mValue.Length - 1);
                    replacementPath = "";
                    if (variablePathData.ContainsKey(varName)) // If it's a predefined variable we do a straight substitution:
                    {
                        replacementPath = "(" + variablePathData[varName].ToString() + ")";
                    }
                    else if (forVariables.Contains(varName))
                    {
                        replacementPath = varName;
                    }

                    if (replacementPath == "")
                    {
                        UnderlineVariable(varName);
                    }
                    else
                    {
                        // The nested qualification appends its own colouring to rsb. Saving the
                        // text first and restoring it afterwards discards that output, so the
                        // colouring shows the variable as typed rather than its expansion.
                        rawRsb = rsb.ToString();
                        replacementPath = QualifyXpathExpression(replacementPath, variablesData, variablePathData);
                        rsb = new StringBuilder(rawRsb);
                    }

                    // Only names that start with a letter or non-ASCII character are replaced;
                    // others keep their original text.
                    if (!regLegalVariableName.IsMatch(varName[0].ToString()))
                    {
                    }
                    else
                    {
                        if (replacementPath != "")
                        {
                            mValue = replacementPath;
                        }
                    }
                }
                strBuilder.Append(mValue);
            }
            return strBuilder.ToString();
        }

        private void UnderlineVariable(string strVariable)
        {
            // The variable name is the last text appended to rsb, because QualifyXpathExpression
            // writes the element immediately before substitution. The name is cut off and written
            // again with a wave underline and colour index 7.
            rsb.Remove(rsb.Length - strVariable.Length, strVariable.Length);
            rsb.Append("\\ulwave\\cf7 " + strVariable + "\\ul0 ");
        }

        public DataRow VariableDataRow
        {
            get { return variableDataRow; }
            set { variableDataRow = value; }
        }

        /// <summary>
        /// Colours the expression without evaluating it
        /// </summary>
        /// <param name="xpathBox"></param>
        /// <param name="variablesList"></param>
        /// <param name="variablePathList"></param>
        /// <returns></returns>
        public string ColorXpath(RichTextBox xpathBox, Hashtable variablesList, Hashtable variablePathList)
        {
            // colorOnly makes evalXpath1 return right after qualification, so nothing is compiled,
            // no rows change, and the null tree view is never touched.
            string coloredPath = "";
            evalXpath(xpathBox, null, out coloredPath, variablesList, variablePathList, false, true); //addToList, colorOnly
            return coloredPath;
        }

        public void GetNames(string path, ref ArrayList namesArrayList, bool withPrefix, bool withValue)
        {
            // These overloads set withQuotes and doSort to true by default.
            GetNames(path, ref namesArrayList, withPrefix, withValue, true);
        }
        public void GetNames(string path, ref ArrayList namesArrayList, bool withPrefix, bool withValue, bool withQuotes)
        {
            GetNames(path, ref namesArrayList, withPrefix, withValue, withQuotes, true);
        }
        public void GetNames(string path, ref ArrayList namesArrayList, bool withPrefix, bool withValue, bool withQuotes, bool doSort)
        {
            // Names are collected only under the XPath 1 setting; under any other setting the list
            // is left as passed.
            if (xpathSetting == SlimFlex.XPathType.version1)
            {
                GetNames1(path, ref namesArrayList, withPrefix, withValue, withQuotes, doSort);
            }
        }

        //Looks for valid Xpaths based on current node context with strXPath concatenated.
        public void GetNames1(string path, ref ArrayList namesArrayList, bool withPrefix, bool withValue, bool withQuotes, bool doSort)
        {
            // Evaluates a qualified path from the current context and adds a name, or a value when
            // withValue is set, for each selected node to namesArrayList as AvailableNode entries.
            // Repeats are filtered through namesGate. Any exception ends the collection and keeps
            // whatever was already added.
            int j = 0; 
            int pos = 0; 
            string curName = "";
            string nsURI; //individual namespace URI of nodes in context
            string prefix = "";

            try
            {
                Dictionary<string,string> namesGate = new Dictionary<string, string>();
                
                string editStr = "";

                // Qualification uses the variable tables cached by the last evalXpath1 call, since
                // checkPredicate reaches this method without tables of its own.
                path = QualifyXpathExpression(path, cacheVariablesList, cacheVariablesPathList);

                if (!withPrefix)
                {
                    // In prefix mode the path ends with the typed prefix and ':*', so the text
                    // after the last '/' without its last two characters is the prefix. Example:
                    // 'a/ns:*' gives 'ns', and 'a/@ns:*' gives '@ns', which becomes 'ns'.
                    pos = GetLastCharPos(path, '/');
                    curName = path.Substring(pos + 1, path.Length - (pos + 3)); //removes last 2 extra chars from "*/" initial addition
                    if (curName[0] == '@') curName = curName.Substring(1, curName.Length - 1);
                    namePrefix = curName; //sets 'namePrefix' which would be null otherwise
                }

                XPathExpression myExpression = xnav.Compile(path);
                // When the path itself selects attributes, names are listed without '@'; for other
                // paths, attribute results get '@' so they read as attribute steps.
                bool attribPath = path.EndsWith("@*") || path.EndsWith("attribute::*");
                myExpression.SetContext(rootNamespace);

                if (myExpression.ReturnType == XPathResultType.NodeSet)
                {
                    XPathNodeIterator myIterator2 = (XPathNodeIterator)xnav.Evaluate(myExpression);

                    while (myIterator2.MoveNext()) //Add names
                    {
                        XPathNavigator tempNav = myIterator2.Current.Clone();

                        // Elements, attributes, comments and processing instructions give a name
                        // or value; text nodes are handled in the branch below, and all other node
                        // types are skipped.
                        if (tempNav.NodeType == XPathNodeType.Element | tempNav.NodeType == XPathNodeType.Attribute | tempNav.NodeType == XPathNodeType.Comment | tempNav.NodeType == XPathNodeType.ProcessingInstruction)
                        {
                            j++;

                            // withValue lists the node's string value, quoted as an XPath literal
                            // by EncloseQuotes when withQuotes is set; otherwise the node name is
                            // used.
                            if (withValue && withQuotes)
                            {
                                editStr = EncloseQuotes(tempNav.Value);
                            }
                            else if (withValue && !withQuotes)
                            {
                                editStr = tempNav.Value;
                            }
                            else
                            {
                                editStr = tempNav.Name;
                            }

                            // A prefixed name is rewritten with the prefix rootNamespace binds to
                            // the node's namespace URI, which can differ from the prefix in the
                            // document. Example: a node written x:item whose URI is bound to p is
                            // listed as p:item.
                            if (editStr.Contains(":") && withPrefix != false && !withValue)
                            {
                                pos = editStr.IndexOf(':');
                                nsURI = tempNav.NamespaceURI;
                                prefix = rootNamespace.LookupPrefix(nsURI);
                                editStr = prefix + ":" + editStr.Substring(pos + 1, editStr.Length - (pos + 1));
                            }
                            else if (editStr.Contains(":") && !withPrefix && !withValue)
                            {
                                pos = editStr.IndexOf(':');
                                nsURI = tempNav.NamespaceURI;
                                prefix = rootNamespace.LookupPrefix(nsURI);
                                if (prefix == curName)
                                {
                                    editStr = tempNav.LocalName;
                                }
                                else
                                {
                                    editStr = "";
                                }
                            }
                            else if (withPrefix && !withValue)
                            {
                                nsURI = tempNav.NamespaceURI;
                                if (nsURI != null)
                                {
                                    prefix = rootNamespace.LookupPrefix(nsURI);
                                    if (prefix != string.Empty && prefix != null)
                                    {
                                        editStr = prefix + ":" + editStr;
                                    }
                                }
                            }

                            if (editStr != "")
                            {
                                // Quoted values get no '@' even when they come from attributes,
                                // since they are literals rather than steps.
                                if (tempNav.NodeType == XPathNodeType.Attribute && !attribPath)
                                {
                                    if (editStr[0] != '\'' && editStr[0] != '"')
                                        editStr = "@" + editStr;
                                }

                                // With quotes, repeated entries are skipped. Without quotes, a
                                // repeated entry makes Add throw, which ends the loop through the
                                // outer catch with the list built so far.
                                if (withQuotes)
                                {
                                    if (!namesGate.ContainsKey(editStr))
                                    {
                                        namesGate.Add(editStr, null);
                                        namesArrayList.Add(new AvailableNode(editStr));
                                    }
                                }
                                else
                                {
                                    namesGate.Add(editStr, null);
                                    namesArrayList.Add(new AvailableNode(editStr));
                                }
                            }
                        }
                        else if (tempNav.NodeType == XPathNodeType.Text)
                        {
                            if (withQuotes)
                            {
                                // Text nodes contribute their value as a quoted literal, filtered
                                // for repeats like the names above.
                                editStr = EncloseQuotes(tempNav.Value);
                                if (!namesGate.ContainsKey(editStr))
                                {
                                    namesGate.Add(editStr, null);
                                    namesArrayList.Add(new AvailableNode(editStr));
                                }
                            }
                            else
                            {
                                namesArrayList.Add(new AvailableNode(editStr));
                            }
                        }
                    }
                }

                if (doSort)
                {
                    namesArrayList.Sort();
                }
            }
            catch (Exception)
            {
            }
        }

        public string newStripSpacesFromPath(string strXpath)
        {
            // Spaces around '/' are removed in one pass and around '[' in a second, both through
            // the overload below.
            strXpath = newStripSpacesFromPath(strXpath, '/');
            strXpath = newStripSpacesFromPath(strXpath, '[');
            return strXpath;
        }

        public string newStripSpacesFromPath(string strXpath, char separator)
        {
            // Quoted literals are copied unchanged. Each unquoted run is split on the separator,
            // each piece is trimmed, and the separator is put back between pieces.
            MatchCollection mcoll = RegQuotedAreas.Matches(strXpath);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string element, stripElement;

            char[] separators;
            separators = new char[1];
            separators[0] = separator;
            string[] elements;

            Regex rWs = new Regex(@"\s+");

            foreach (Match m in mcoll)
            {
                element = m.ToString();
                
                if (!(RegIsQuoted.IsMatch(element)))
                {
                    elements = element.Split(separators);
                    int elementsCount = 0;

                    foreach (string s in elements)
                    {
                        elementsCount++;
                        if (s == "")
                            sb.Append(separator);
                        else
                        {
                            stripElement = s;
                            // Tokens are whitespace runs and non-whitespace runs, so the first and
                            // last tokens show whether the piece starts or ends with space and
                            // which word sits next to that space.
                            MatchCollection mTokens = Regex.Matches(s, @"(?:.*?\""|[^\s]+|\s+)");

                            bool headAdd = false;
                            bool tailAdd = false;
                            StringCollection checkColl = null;

                            if (flex.XPathSetting == SlimFlex.XPathType.version1)
                                checkColl = flex.operatorCollection1;
                            else checkColl = flex.operatorCollection2;

                            string firstCheck = "";
                            // headAdd means the piece starts with space followed by an operator
                            // from the current version's list, so its leading space is kept;
                            // tailAdd keeps the space after that operator, or after an operator
                            // that ends the piece. Example: ' and ' keeps both spaces, while ' b '
                            // is trimmed to 'b'.
                            if (rWs.IsMatch(mTokens[0].Value))
                            {
                                if (mTokens.Count > 1)
                                {
                                    firstCheck = mTokens[1].Value;

                                    if (checkColl.Contains(firstCheck))
                                    {
                                        headAdd = true;
                                        if (mTokens.Count == 3)
                                        {
                                            if (rWs.IsMatch(mTokens[2].Value))
                                                tailAdd = true;
                                        }
                                    }
                                }
                            }
                            else if (rWs.IsMatch(mTokens[mTokens.Count - 1].Value))
                            {
                                firstCheck = mTokens[mTokens.Count - 2].Value;
                                if (checkColl.Contains(firstCheck))
                                    tailAdd = true;
                            }

                            if (tailAdd && headAdd) { }
                            else if (headAdd)
                                stripElement = stripElement.TrimEnd();
                            else if (tailAdd)
                                stripElement = stripElement.TrimStart();
                            else stripElement = stripElement.Trim();

                            // No separator goes after the last piece, nor after the piece before
                            // an empty last piece, because that empty piece appends the separator
                            // itself. Example: 'a /b' split on '/' gives 'a ' and 'b', rebuilt as
                            // 'a/b'.
                            bool addSep = true;
                            if (elementsCount == elements.Length - 1)
                            {
                                if (elements[elements.Length - 1] == "")
                                    addSep = false;
                            }

                            if (elementsCount == elements.Length)
                                addSep = false;

                            if (addSep)
                                stripElement += Convert.ToString(separator);

                            sb.Append(stripElement);
                        }
                    }
                }
                else
                {
                    sb.Append(element);
                }
            }

            string outputStr = sb.ToString();

            // 'a//' splits into 'a', '' and '', which rebuild as 'a///'; cutting one slash gives
            // back 'a//'.
            if (outputStr.EndsWith("///")) //test for ending //
            {
                outputStr = outputStr.Remove(outputStr.Length - 1);
            }

            return outputStr;
        }

        public string stripSpacesFromPath(string strXpath)
        {
            // Quoted runs are appended as they are, so spaces inside string literals survive.
            MatchCollection mcoll = RegQuotedAreas.Matches(strXpath);
            string sbuilder = "";
            string element;
            string stripElement;

            foreach (Match m in mcoll)
            {
                element = m.ToString();
                stripElement = m.Value;
                
                if (!(RegIsQuoted.IsMatch(element)))
                {
                    // Whitespace next to '/', '[' or ']' is removed, keeping that character.
                    // Example: "a /b" gives "a/b", and "a[ b]" gives "a[b]".
                    stripElement = Regex.Replace(stripElement, @"([/\[\]])\s+|\s+([/\[\]])", "$1$2");
                }
                sbuilder += stripElement;
            }

            return sbuilder;
        }

        private static string EncloseQuotes(string nodeName)
        {
            // XPath 1 literals have no escape for the quote that delimits them, so a value
            // containing an apostrophe is wrapped in double quotes instead.
            if (nodeName.Contains("'")) nodeName = "\"" + nodeName + "\"";
            else nodeName = "'" + nodeName + "'";
            return nodeName;
        }

        public ArrayList NodeNames
        {
            get { return availNames; }
        }

        /// <summary>
        /// Evaluates the given step path instead of the expression box text
        /// </summary>
        /// <param name="xpathBox"></param>
        /// <param name="xmlTreeView"></param>
        /// <param name="coloredPath"></param>
        /// <param name="variablesList"></param>
        /// <param name="variablePathList"></param>
        /// <param name="strStep">Expression evaluated in place of the box text</param>
        /// <returns></returns>
        public bool evalXpath(RichTextBox xpathBox, System.Windows.Forms.TreeView xmlTreeView, out string coloredPath, Hashtable variablesList, Hashtable variablePathList, string strStep)
        {
            // Evaluates strStep as given instead of the box text, adds result rows and marks the
            // tree; the completion names go into availNames.
            return evalXpath(xpathBox, xmlTreeView, out coloredPath, variablesList, variablePathList, true, false, out availNames, strStep);
        }

        /// <summary>
        /// Execute XPath expression against the loaded XML
        /// </summary>
        /// <param name="xpathBox"></param>
        /// <param name="xmlTreeView"></param>
        /// <param name="coloredPath"></param>
        /// <param name="variablesList"></param>
        /// <param name="variablePathList"></param>
        /// <param name="addToList"></param>
        /// <param name="colorOnly"></param>
        /// <returns></returns>
        public bool evalXpath(RichTextBox xpathBox, System.Windows.Forms.TreeView xmlTreeView, out string coloredPath, Hashtable variablesList, Hashtable variablePathList, bool addToList, bool colorOnly)
        {
            // Uses the box text when listing or colouring, and otherwise the variable row's
            // expression; completion names go into availNames, which NodeNames returns.
            return evalXpath(xpathBox, xmlTreeView, out coloredPath, variablesList, variablePathList, addToList, colorOnly, out availNames, "");
        }

        public bool evalXpath(RichTextBox xpathBox, System.Windows.Forms.TreeView xmlTreeView, out string coloredPath, Hashtable variablesList, Hashtable variablePathList, bool addToList, out ArrayList nodeNames)
        {
            // Evaluates without colorOnly and hands the completion names back through nodeNames.
            return evalXpath(xpathBox, xmlTreeView, out coloredPath, variablesList, variablePathList, addToList, false, out nodeNames, "");
        }

        /// <summary>
        /// Execute XPath expression against the loaded XML
        /// </summary>
        /// <param name="xpathBox"></param>
        /// <param name="xmlTreeView"></param>
        /// <param name="coloredPath"></param>
        /// <param name="variablesList"></param>
        /// <param name="variablePathList"></param>
        /// <param name="addToList"></param>
        /// <param name="colorOnly"></param>
        /// <param name="nodeNames"></param>
        /// <param name="stepPath">Expression evaluated in place of the box text</param>
        /// <returns></returns>
        public bool evalXpath(RichTextBox xpathBox, System.Windows.Forms.TreeView xmlTreeView, out string coloredPath, Hashtable variablesList, Hashtable variablePathList,
                bool addToList, bool colorOnly, out ArrayList nodeNames, string stepPath)
        {
            // Every overload ends in evalXpath1, whatever the version setting.
            return evalXpath1(xpathBox, xmlTreeView, out coloredPath, variablesList, variablePathList, addToList, colorOnly, out nodeNames, stepPath);
        }

        public object CurrentXslt1param
        {
            get
            {
                return currentXslt1param;
            }
        }

        public void ResetInsertPos()
        {
            // -1 in both fields means the last failed evaluation cut no span.
            insertPos = -1;
            insertLen = -1;
        }

        public int InsertPos
        {
            get { return insertPos; }
            set { insertPos = value; }
        }

        public int InsertLen
        {
            get { return insertLen; }
            set { insertLen = value; }
        }

        private bool Xpath2ExceptionHandler(Exception e, bool addToList, TreeView xmlTreeView, string strXpath, ref ArrayList nodeNames)
        {
            if (addToList)
            {
                treeController.ResetNodeColours(xmlTreeView.Nodes[0]);
                xmlTreeView.EndUpdate();
            }

            if (
                e.Message.ToString().Contains("\"<eof>\"") ||
                e.Message.ToString().Contains("must be followed by a NodeTest") ||
                e.Message.ToString().Contains("syntax error") ||
                e.Message.ToString().ToLower().Contains("undeclared")
                )
            {
                if (strXpath.EndsWith("@"))
                {
                    checkPredicate(ref nodeNames, ref strXpath, true);

                    if (nodeNames.Count > 0)
                    {
                        UpdateResultList("Incomplete", "Attribute Name Required", "", -1, addToList);
                        getNameStatus = NameReturnStatus.PrefixedAttributes;
                    }
                    else
                    {
                        UpdateResultList("Incomplete", "No attributes found in current context", "", -1, addToList);
                        getNameStatus = NameReturnStatus.NoNames;
                    }
                }
                else
                {
                    checkPredicate(ref nodeNames, ref strXpath, true);
                    UpdateResultList("Incomplete", e.Message.ToString(), "", -1, addToList);

                    if (nodeNames.Count > 0)
                        getNameStatus = NameReturnStatus.PrefixedNames;
                    else
                        getNameStatus = NameReturnStatus.NoNames;
                }
            }
            else if (e.Message.ToString().Contains("QName cannot end with colon"))
            {
                bool withAxes = GetLastCharPos(strXpath, '@')
                    > GetLastCharPos(strXpath, '/');

                if (strXpath.EndsWith(":"))
                {
                    checkPredicate(ref nodeNames, ref strXpath, false);
                    if (nodeNames.Count > 0)
                    {
                        if (withAxes)
                            getNameStatus = NameReturnStatus.UnPrefixedAttributes;
                        else
                            getNameStatus = NameReturnStatus.UnPrefixedNames;
                        UpdateResultList("Incomplete", "Valid prefix, element name required", "", -1, addToList);
                    }
                    else
                    {
                        getNameStatus = NameReturnStatus.NoNames;
                        UpdateResultList("Incomplete", "No nodes with qualified name in this context", "", -1, addToList);
                    }
                }
            }
            else if (e.Message.ToString().EndsWith("token.") && strXpath.EndsWith("[/"))
            {
                GetNames("/*", ref nodeNames, true, false);
            }
            else if (e.Message.ToString().EndsWith("token.") && strXpath.EndsWith("/"))
            {
                checkPredicate(ref nodeNames, ref strXpath, true);
            }
            else
            {
                UpdateResultList("Error", e.Message.ToString(), e.TargetSite.ToString(), -1, addToList);
            }

            return false;
        }

        //Main XPath1-processing method:
        public bool evalXpath1(RichTextBox xpathBox, System.Windows.Forms.TreeView xmlTreeView, out string coloredPath,
                Hashtable variablesList, Hashtable variablePathList, bool addToList, bool colorOnly, out ArrayList nodeNames, string stepPath)
        {
            // Picks the expression text, qualifies and colours it, compiles it against xnav and
            // reports the result: with addToList as rows in dtResult plus tree bookmarks,
            // otherwise into variableDataRow through UpdateExpressionTable. Returns true only when
            // evaluation ran through without an exception. When compilation fails on an unfinished
            // expression, nodeNames receives completion candidates and NameStatus says what kind
            // they are.
            nodeNames = new ArrayList();
            // Cached so that GetNames1, reached through checkPredicate in the error handler below,
            // qualifies with the same variable tables.
            cacheVariablesList = variablesList;
            cacheVariablesPathList = variablePathList;
            string strXpath;
            bool overrideBox = (stepPath != "");
            returnedItems = -1; //set default for count of returned items
            currentXslt1param = null;

            if (overrideBox) //overrides all conditions under strXpath path evaluation dependencies that might otherwise be used
            {
                strXpath = stepPath;
            }
            else if (addToList || colorOnly)
            {
                strXpath = xpathBox.Text;
            }
            else
            {
                // Column 3 of the variable row holds the expression when neither list nor
                // colouring output is wanted.
                strXpath = variableDataRow.ItemArray[3].ToString();
            }

            // Per-evaluation state is reset; the new rsb drops earlier colouring, so
            // ColoredExpression reflects this call's text.
            elementIndex = -1;
            bookmarkCount = -1;
            rsb = new StringBuilder();

            string rawXPath = strXpath; //unmodified predicate for resets

            strXpath = QualifyXpathExpression(strXpath, variablesList, variablePathList);
            strXpath = strXpath.Trim(); //should ignore tab (\u0009) padding at beginning or end

            // The colouring is taken before compilation, so the caller receives it even when the
            // expression fails.
            coloredPath = ColoredExpression;

            if (colorOnly) return false; //break out once XPath has been coloured and variables substituted

            // Old rows are cleared before the empty check, so an empty expression leaves an empty
            // table.
            if(addToList) dtResult.Rows.Clear();
            if (strXpath == "")
            {
                return false;
            }
            else
            {
                XPathExpression myExpression;
                XPathNodeIterator myIterator;
                string typeName;
                bool updateStarted = false;

                try
                {
                    strXpath = UnescapeXmlCond(strXpath);
                    myExpression = xnav.Compile(strXpath);
                    // SetContext supplies the prefix bindings, including the one the added 'def:'
                    // relies on; a prefix missing from the manager makes evaluation throw an
                    // XPathException.
                    myExpression.SetContext(rootNamespace);
                    result = "";

                    // BeginUpdate and BeginLoadData are paired with the calls after the switch,
                    // and with those in the exception handlers.
                    if (addToList)
                    {
                        xmlTreeView.BeginUpdate();
                        dtResult.BeginLoadData();
                        SlimFlex.freezeControl(xmlTreeView);
                        // updateStarted records that the begin calls ran, so the handlers below
                        // know that the matching end calls are owed.
                        updateStarted = true;
                    }

                    if (myExpression.ReturnType != XPathResultType.NodeSet)
                    {
                        returnedItems = 1; //for all non-node-set results, this provides a default value greater than 0
                    }

                    switch (myExpression.ReturnType)
                    {
                        case XPathResultType.NodeSet:
                            {
                                // The clone gives CurrentXslt1param an unread copy of the
                                // node-set, since the loop below consumes myIterator.
                                myIterator = (XPathNodeIterator)xnav.Evaluate(myExpression);
                                currentXslt1param = myIterator.Clone();
                                // returnedItems feeds VariablesResultCount and the counter column
                                // of the variable row.
                                returnedItems = myIterator.Count;

                                if (myIterator.Count > 0)
                                {
                                    if (addToList)
                                    {
                                        treeController.ResetNodeColours(xmlTreeView.Nodes[0]);
                                    }
                                    string nodeName = "";
                                    int count = 0;
                                    int nodeIndex;

                                    while (myIterator.MoveNext())
                                    {
                                        XPathNavigator tempNav1 = myIterator.Current.Clone();
                                        if (count == 0) result = tempNav1.Value; //return only the first node in result for String and Number

                                        // The same document-order index that ManageNamespaces1
                                        // computes for the context element: preceding elements and
                                        // ancestors, plus the comments and processing instructions
                                        // before the node.
                                        double nonElements = (double)tempNav1.Evaluate("count(./preceding::comment()) + count(./preceding::processing-instruction())");
                                        double precedingElements = (double)tempNav1.Evaluate("count(./preceding::*) + count(./ancestor::*)");

                                        // An attribute has its owner among its ancestors, so one
                                        // is taken off to give the owner's index. Example: for @id
                                        // on c in <r><c id='1'/></r>, the ancestors are r and c,
                                        // so 2 - 1 = 1, which is c's index.
                                        if (tempNav1.NodeType == XPathNodeType.Attribute)
                                        {
                                            precedingElements--;
                                        }

                                        int elementCount = (int)precedingElements + (int)nonElements;

                                        // elementIndex, exposed as ElementIndex, remembers the
                                        // position of the first node only.
                                        if (count == 0) elementIndex = elementCount;

                                        // Nodes without a name, such as text, are listed as
                                        // '{node}'.
                                        if (tempNav1.Name == string.Empty)
                                        {
                                            nodeName = "{node}";
                                        }
                                        else
                                        {
                                            nodeName = tempNav1.Name;
                                        }

                                        nodeIndex = elementCount;

                                        if (addToList)
                                        {
                                            if (tempNav1.NodeType == XPathNodeType.Text)
                                            {
                                                // A text node's count includes its parent among the
                                                // ancestors, so subtracting one bookmarks the parent
                                                // element. Example: for t in <r><a>t</a></r>, 0 + 2
                                                // - 1 = 1, the index of a.
                                                Bookmark(xmlTreeView, precedingElements - 1 + nonElements);
                                            }
                                            else if (tempNav1.NodeType == XPathNodeType.ProcessingInstruction | tempNav1.NodeType == XPathNodeType.Comment)
                                            {
                                                // A comment or instruction is bookmarked at a
                                                // position computed from its parent element's
                                                // preceding elements and ancestors, plus the
                                                // comments and instructions before the node itself.
                                                precedingElements = (double)tempNav1.Evaluate("count(parent::*/preceding::*) + count(parent::*/ancestor::*)");
                                                Bookmark(xmlTreeView, precedingElements + nonElements);
                                            }
                                            else
                                            {
                                                Bookmark(xmlTreeView, precedingElements + nonElements);
                                            }
                                        }

                                        // When listing, every node gets a row. When writing a
                                        // variable row, only the first node is written, so the
                                        // variable receives the first node's value and position.
                                        if (addToList || count <= 0)
                                        {
                                            typeName = "";

                                            if (tempNav1.NodeType == XPathNodeType.Text)
                                            {
                                                // A text node with element siblings is mixed
                                                // content. It keeps the plain Text type only when no
                                                // element sibling precedes it and no comment or
                                                // instruction sibling precedes it either.
                                                if ((double)tempNav1.Evaluate("count(./preceding-sibling::*) + count(./following-sibling::*)") > 0)
                                                {
                                                    //check if direct preceding is text node
                                                    if ((double)tempNav1.Evaluate("count(./preceding-sibling::*)") == 0)
                                                    {
                                                        int precSiblingsCount = System.Convert.ToInt32((double)tempNav1.Evaluate("count(./preceding-sibling::comment()) + count(./preceding-sibling::processing-instruction())"));
                                                        if (precSiblingsCount > 0)
                                                        {
                                                            typeName = "MixedText";
                                                        }
                                                        else
                                                        {
                                                            typeName = tempNav1.NodeType.ToString();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        typeName = "MixedText";
                                                        // Mixed text with no node after it in the document
                                                        // gets the position one past its own computed count.
                                                        if ((double)tempNav1.Evaluate("count(./following::node())") == 0)
                                                        {
                                                            nodeIndex += 1;
                                                        }
                                                        else
                                                        {
                                                            double siblingPrecedingElements = (double)tempNav1.Evaluate("count(./preceding-sibling::*[1]/preceding::*) + count(./ancestor::*)");
                                                            double siblingNonElements = (double)tempNav1.Evaluate("count(./preceding-sibling::*[1]/preceding::processing-instruction()) + count(./preceding-sibling::*[1]/preceding::comment())");
                                                            nodeIndex = (int)siblingPrecedingElements;
                                                            nodeIndex += (int)siblingNonElements;

                                                            //Find last descent sibling:
                                                            string lastNamePrec = (string)tempNav1.Evaluate("name(./preceding-sibling::node()[1])");

                                                            double nonElementCount = 0;
                                                            double multiElementCollector = 0;
                                                            int counter = 0;

                                                            // Walks back over preceding sibling nodes one at a
                                                            // time, adding up comments and instructions, until
                                                            // one of them is an element. Such a sibling exists
                                                            // in this branch, so the loop ends.
                                                            while (true)
                                                            {
                                                                counter++;
                                                                string strCounter = Convert.ToString(counter);
                                                                string precNonElementPath = "count(./preceding-sibling::node()["+strCounter+"][self::processing-instruction()])";
                                                                string precCommentPath = "count(./preceding-sibling::node()["+strCounter+"][self::comment()])";
                                                                string precElementPath = "count(./preceding-sibling::node()["+strCounter+"][self::*])";

                                                                nonElementCount += (double)tempNav1.Evaluate(precNonElementPath);
                                                                nonElementCount += (double)tempNav1.Evaluate(precCommentPath);

                                                                multiElementCollector = (double)tempNav1.Evaluate(precElementPath);

                                                                if (multiElementCollector > 0)
                                                                {
                                                                    break;
                                                                }
                                                            }

                                                            // Comments and instructions between that element and
                                                            // the text add their own count plus two to the
                                                            // position.
                                                            if (nonElementCount > 0)
                                                            {
                                                                nodeIndex += (int)nonElementCount;
                                                                nodeIndex += 2;
                                                            }

                                                            // Example: in <a><b/>t<c/></a>, siblingPrecedingElements = 0 + 1
                                                            // and siblingNonElements = 0, and nothing lies between b and the
                                                            // text, so the text gets 1 + 1 = 2.
                                                            nodeIndex += 1;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    typeName = tempNav1.NodeType.ToString();
                                                }
                                            }
                                            else
                                            {
                                                typeName = tempNav1.NodeType.ToString();
                                            }

                                            // BaseURI names the document the node came from;
                                            // UpdateResultList keeps its file name and path in the
                                            // row.
                                            UpdateResultList(nodeName, tempNav1.Value, typeName, nodeIndex, addToList, tempNav1.BaseURI);
                                        }

                                        count++;
                                    }
                                }
                                else
                                {
                                    // An empty node-set writes one '{empty}' row, which
                                    // ResultCount reports as 0, and clears any earlier tree marks.
                                    UpdateResultList("{empty}", "", "", -1, addToList);
                                    if (addToList)
                                    {
                                        treeController.ResetNodeColours(xmlTreeView.Nodes[0]);
                                    }
                                }
                                break;
                            }
                        case XPathResultType.Boolean:
                            {
                                bool bool1 = (bool)xnav.Evaluate(myExpression);
                                currentXslt1param = bool1;

                                // Boolean results are shown as the XPath calls 'true()' and
                                // 'false()', so the text can be reused as an expression.
                                if (bool1)
                                {
                                    result = "true()";
                                    UpdateResultList("Boolean", "true()", "Value", -1, addToList);
                                }
                                else
                                {
                                    result = "false()";
                                    UpdateResultList("Boolean", "false()", "Value", -1, addToList);
                                }

                                break;
                            }
                        case XPathResultType.String:
                            {
                                result = (string)xnav.Evaluate(myExpression);
                                currentXslt1param = result;
                                UpdateResultList("String", result, "Value", -1, addToList);
                                break;
                            }
                        case XPathResultType.Number:
                            {
                                double number1 = (double)xnav.Evaluate(myExpression);
                                currentXslt1param = number1;
                                // Convert.ToString uses the current culture, so the decimal
                                // separator follows the system settings; NaN and infinities come
                                // out in their .NET text forms.
                                result = Convert.ToString(number1);
                                UpdateResultList("Number", result, "Value", -1, addToList);
                                break;
                            }
                        default:
                            {
                                returnedItems = 0; //overrides default count return = 1
                                currentXslt1param = "";
                                result = "";
                                // The row shows the qualified expression, since no value was
                                // produced.
                                UpdateResultList("No Result", strXpath, "", -1, addToList);
                                break;
                            }
                    }

                    if (addToList)
                    {
                        // Ends the updates begun before the switch, then repaints the tree once.
                        xmlTreeView.EndUpdate();
                        dtResult.EndLoadData();
                        SlimFlex.unFreezeControl(xmlTreeView);
                        xmlTreeView.Refresh();
                    }

                    return true;

                }
                catch (XPathException e)
                {
                    #region exception

                    // EndUpdate runs whenever listing was requested. EndLoadData and
                    // unFreezeControl run only when updateStarted shows that their begin calls
                    // were made before the failure.
                    if (addToList)
                    {
                        treeController.ResetNodeColours(xmlTreeView.Nodes[0]);
                        xmlTreeView.EndUpdate();
                    }
                    if (updateStarted)
                    {
                        dtResult.EndLoadData();
                        SlimFlex.unFreezeControl(xmlTreeView);
                    }

                    // When the caret sits inside the text rather than at its end, the text is cut
                    // back to the position BackStepThreadSafe gives, and insertPos and insertLen
                    // record the span from there to the caret. Example: a back-step to 2 with the
                    // caret at 5 gives insertPos 2 and insertLen 3.
                    if (flex.ExpressionBoxPos != rawXPath.Length && flex.ExpressionBoxPos > 0)
                    {
                        int backTrackedPos = flex.BackStepThreadSafe(rawXPath, flex.ExpressionBoxPos);

                        insertPos = backTrackedPos;
                        insertLen = flex.ExpressionBoxPos - backTrackedPos;

                        try
                        {
                            // Remove throws when the back-step lies outside the text; the text is
                            // then kept whole.
                            rawXPath = rawXPath.Remove(backTrackedPos);
                        }
                        catch { }

                    }

                    // The raw text, shortened or not, is qualified again so the completion queries
                    // below see prefixes and expanded variables.
                    strXpath = QualifyXpathExpression(rawXPath, variablesList, variablePathList);

                    // For these messages, a trailing '@' asks for attribute names, and any other
                    // text asks checkPredicate for names with prefixes; NameStatus records which
                    // kind was found.
                    if (e.Message.ToString() == "Expression must evaluate to a node-set." || e.Message.ToString().Contains("has an invalid token."))
                    {
                        if (strXpath.EndsWith("@"))
                        {
                            checkPredicate(ref nodeNames, ref strXpath, true);
                            if (nodeNames.Count > 0)
                            {
                                UpdateResultList("Incomplete", "Attribute Name Required", "", -1, addToList);
                                getNameStatus = NameReturnStatus.PrefixedAttributes;
                            }
                            else
                            {
                                UpdateResultList("Incomplete", "No attributes found in current context", "", -1, addToList);
                                getNameStatus = NameReturnStatus.NoNames;
                            }
                        }
                        else
                        {
                            checkPredicate(ref nodeNames, ref strXpath, true);
                            UpdateResultList("Incomplete", e.Message.ToString(), "", -1, addToList);

                            if (nodeNames.Count > 0)
                                getNameStatus = NameReturnStatus.PrefixedNames;
                            else
                                getNameStatus = NameReturnStatus.NoNames;
                        }
                    }
                    else if (e.Message.ToString().Contains("has an invalid qualified name."))
                    {
                        // withAxes is true when the last '@' comes after the last '/', so a
                        // trailing 'p:' is an attribute prefix. Example: 'a/@p:' gives 2 > 1.
                        bool withAxes = GetLastCharPos(strXpath, '@')
                            > GetLastCharPos(strXpath, '/');

                        if (strXpath.EndsWith(":"))
                        {
                            // Names are looked up in prefix mode, which keeps only the local names
                            // in the typed prefix's namespace.
                            checkPredicate(ref nodeNames, ref strXpath, false);
                            if (nodeNames.Count > 0)
                            {
                                if (withAxes)
                                    getNameStatus = NameReturnStatus.UnPrefixedAttributes;
                                else
                                    getNameStatus = NameReturnStatus.UnPrefixedNames;
                                UpdateResultList("Incomplete", "Valid prefix, element name required", "", -1, addToList);
                            }
                            else
                            {
                                getNameStatus = NameReturnStatus.NoNames;
                                UpdateResultList("Incomplete", "No nodes with qualified name in this context", "", -1, addToList);
                            }
                        }
                    }
                    else if (e.Message.ToString().EndsWith("token.") && strXpath.EndsWith("[/"))
                    {
                        GetNames("/*", ref nodeNames, true, false);
                    }
                    else if (e.Message.ToString().EndsWith("token.") && strXpath.EndsWith("/"))
                    {
                        checkPredicate(ref nodeNames, ref strXpath, true);
                    }
                    else
                    {
                        // Any other XPath error becomes an Error row naming the method where it
                        // was raised.
                        UpdateResultList("Error", e.Message.ToString(), e.TargetSite.ToString(), -1, addToList);
                    }

                    return false;

                    #endregion
                }
                catch (Exception e)
                {
                    #region exception

                    if (addToList)
                    {
                        treeController.ResetNodeColours(xmlTreeView.Nodes[0]);
                    }

                    if (updateStarted)
                    {
                        xmlTreeView.EndUpdate();
                        dtResult.EndLoadData();
                        SlimFlex.unFreezeControl(xmlTreeView);
                    }

                    string per = e.Message;
                    // Messages beginning with 'Object', such as the one a null reference raises,
                    // are shown with empty text.
                    if (e.Message.StartsWith("Object"))
                        per = "";
                    UpdateResultList("Error", per,
                        e.TargetSite.ToString(), -1, addToList);
                    return false;

                    #endregion
                }
            }
        }

        private void Bookmark(TreeView xmlTreeView, double elementCount)
        {
            // bookmarkCount counts this mark; only the first 100 marks of an evaluation scroll the
            // tree, so large results do not scroll once per node.
            bookmarkCount++;
            try
            {
                TreeNode tempNode = treeController.GetTreeNode((int)elementCount, xmlTreeView.Nodes[0]);
                tempNode.Checked = false;
                // Unchecked shows state image 0 on Windows; Mono draws only StateImageIndex.
                tempNode.StateImageIndex = 0;
                if (bookmarkCount < 100)
                {
                    tempNode.EnsureVisible();
                }
            }
            catch
            {
                treeController.GetTreeNode((int)elementCount - 1, xmlTreeView.Nodes[0]).Checked = false;
                treeController.GetTreeNode((int)elementCount - 1, xmlTreeView.Nodes[0]).EnsureVisible();
            }
        }

        public string completeXpath(string partXpath)
        {
            ArrayList temp = new ArrayList();
            // Returns the text with unfinished predicates closed by ExpressionCompleter, or '/'
            // when the text is only an opening followed by a slash; no names are collected.
            return checkPredicate(ref temp, ref partXpath, false, false);
        }

        private void checkPredicate(ref ArrayList nodeNames, ref string strXpath, bool withPrefix)
        {
            checkPredicate(ref nodeNames, ref strXpath, withPrefix, true);
        }
        private int absoluteAdjustedPos(string valPath, int pos)
        {
            if (pos + 1 < valPath.Length)
            {
                Regex stpRegEx = new Regex(@"^(\s)*\/");
                valPath = valPath.Substring(pos);
                Match stepMatch = stpRegEx.Match(valPath);
                if (stepMatch.Success)
                {
                    int tempPos = stepMatch.Index + stepMatch.Length + pos;
                    return tempPos - 1;
                }
                else
                    return pos;
            }
            else return pos;
        }
        
        private bool isOpPrecedingSlash(string path, int pos)
        {
            if (pos < 0) return false;
            else if (pos + 1 < path.Length)
            {
                if (path[pos + 1] == '/')
                {
                    return true;
                }
                else return false;
            }
            else return false;
        }

        /// <summary>
        /// Turns partial text into completion queries: it closes unfinished predicates, appends a
        /// step that selects elements and attributes, and after a trailing '=' or 'eq' also queries
        /// the values of the compared node. Returns the closed text before any query suffix was
        /// added.
        /// </summary>
        private string checkPredicate(ref ArrayList nodeNames, ref string strXpath, bool withPrefix, bool doGetNames)
        {
            int lastAxisPos;
            string predPath = "";
            bool endQuote = false;
            string extendStrXpath = "";

            // A trailing comparison means a value is expected: the text before the operator, with
            // predicates closed, becomes predPath, whose node values are offered as quoted
            // literals. The '=' is used when present, and 'eq' only when there is no '='.
            if (Regex.IsMatch(strXpath, @"\s*eq\s*\Z") || Regex.IsMatch(strXpath, @"\s*=\s*\Z"))
            {
                endQuote = true;
                int opPos = strXpath.LastIndexOf('=');
                if (opPos < 0)
                    opPos = strXpath.LastIndexOf("eq");
                extendStrXpath = strXpath.Remove(opPos);
                ExpressionCompleter incompTest = new ExpressionCompleter(extendStrXpath, this);
                incompTest.ChangeIncompletePredicates();
                extendStrXpath = incompTest.XPath;
                predPath = extendStrXpath;
            }
            else
            {
                // Text that is only whitespace, or '[' or '(' with spaces, followed by '/' asks
                // for the root's child names, and the completion text becomes '/'. Example: ' /'
                // and '[ /' both match the whole text.
                Match tmMatch = Regex.Match(strXpath, "(\\s+|\\[\\s+|\\(\\s+)\\/(\\s*)\\Z"); //can end with space after predicate bracket
                if (tmMatch.Length == strXpath.Length)
                {
                    if (doGetNames)
                    {
                        GetNames("/*", ref nodeNames, withPrefix, false);
                    }
                    strXpath = @"/";
                    return strXpath;
                }
            }

            ExpressionCompleter exComp = new ExpressionCompleter(strXpath, this);
            exComp.ChangeIncompletePredicates();
            strXpath = exComp.XPath;

            string rawStrXpath = strXpath;

            if (doGetNames)
            {
                if (strXpath == "")
                {
                    strXpath = strXpath + "*";
                }
                else if (strXpath[strXpath.Length - 1] == '@'
                        || strXpath[strXpath.Length - 1] == ':')
                {
                    strXpath = strXpath + "*";
                }
                else if (flex.XPathSetting != SlimFlex.XPathType.version1)
                {
                    if (Regex.IsMatch(strXpath, @"(^|[/\[\(])\s?(not|boolean)$"))
                    {
                        return strXpath;
                    }
                    strXpath = strXpath + "(@*|*)";
                }
                else
                {
                    strXpath = strXpath + "@* | " + strXpath + "*";
                }
            }
            else
            {
                strXpath = strXpath + "*";
            }

            int pos;

            // For value completion, an attribute after the last '/', or a path ending in text(),
            // '.', comment() or processing-instruction(), is queried as it is; any other path gets
            // '/text()' so element text values are listed. Example: 'item/name' becomes
            // 'item/name/text()'.
            if (endQuote)
            {
                lastAxisPos = GetLastCharPos(predPath, '/');
                pos = predPath.LastIndexOf('@');

                if (pos > lastAxisPos)
                { }
                else if (predPath.EndsWith("text()") || predPath.EndsWith(".")
                    || predPath.EndsWith("comment()") || predPath.EndsWith("processing-instruction()"))
                { }
                else
                    predPath += "/text()";
            }

            if (strXpath.EndsWith(":*") && !strXpath.EndsWith("::*"))
            {
                lastAxisPos = GetLastCharPos(strXpath, '/');
                pos = GetLastCharPos(strXpath, ':', strXpath.Length - 2);
                if (pos > lastAxisPos)
                {
                    strXpath = strXpath.Insert(pos + 1, "*/");
                }
            }

            // Names and quoted values go into the same list, names first.
            if (doGetNames)
            {
                GetNames(strXpath, ref nodeNames, withPrefix, false);
                GetNames(predPath, ref nodeNames, withPrefix, true);
            }

            return rawStrXpath;
        }
        private int getExtensionString(string strXpath, int predPos, ref string extendStrXpath)
        {
            int nextElementOffset = GetFirstCharPos(strXpath, ' ', predPos);
            int nextReturn = GetFirstCharPos(strXpath, '\r', predPos);
            int nextBreak = GetFirstCharPos(strXpath, '\n', predPos);
            int nextTabSpace = GetFirstCharPos(strXpath, '\t', predPos);

            if (nextReturn > -1 && nextReturn < nextElementOffset)
                nextElementOffset = nextReturn;
            if (nextBreak > -1 && nextBreak < nextElementOffset)
                nextElementOffset = nextBreak;
            if (nextTabSpace > -1 && nextTabSpace < nextElementOffset)
                nextElementOffset = nextTabSpace;

            nextElementOffset += predPos;
            extendStrXpath = strXpath.Remove(nextElementOffset);

            return nextElementOffset;
        }

        private void GetLastNonPredSeparator(string strXpath, int predPos, out int spacePos)
        {
            int nextComma = -1;
            int refSpace = -1;
            nextComma = GetLastCharOutsidePredicate(strXpath, predPos, ',');

            while (true)
            {
                spacePos = GetLastCharOutsidePredicate(strXpath, predPos, ' ');
                if (strXpath.Length > spacePos + 1)
                {
                    if (strXpath[spacePos + 1] == '$')
                    {
                        predPos = spacePos + 1;
                    }
                    else break;
                }
                else break;
            }

            int nextTabSpace = GetLastCharOutsidePredicate(strXpath, predPos, '\t');
            int nextReturn = GetLastCharOutsidePredicate(strXpath, predPos, '\r');
            int nextBreak = GetLastCharOutsidePredicate(strXpath, predPos, '\n');

            if (refSpace > spacePos)
                spacePos = refSpace;

            if (nextComma > spacePos)
                spacePos = nextComma;

            if (nextTabSpace > spacePos)
                spacePos = nextTabSpace;

            if (nextReturn > spacePos)
                spacePos = nextReturn;

            if (nextBreak > nextReturn)
                spacePos = nextBreak;
        }

        /// <summary>
        /// Strips XPath Functions from left of XPath expression, cuts all text BEFORE the last occurrence of '(' or ',' s.t. only
        /// paths inside of the function are returned (e.g. 'count(children::*' => 'children::*')
        /// </summary>
        /// <param name="strLine"></param>
        /// <returns></returns>
        public string StripXpathFunction(string strLine)
        {
            // Whichever of the last '(' or the last ',' outside quotes comes later wins, and with
            // neither the line is returned whole. Example: 'concat(a, b/c' gives ' b/c'.
            int posN = GetLastCharPos(strLine, '(');
            int posC = GetLastCharPos(strLine, ',');
            if (posC > posN)
                posN = posC;

            if (posN > -1)
            {
                strLine = strLine.Substring(posN + 1);
            }

            return strLine;
        }

        public string StripXpathFunction(string strNew, ref int pos)
        {
            // Cuts the text before pos back to the last unmatched opening that NestingController
            // finds, keeps the text from pos on, and moves pos left by the number of characters
            // removed.
            int origLen = strNew.Length;
            string preStr = strNew.Substring(0, pos);
            string postStr = strNew.Substring(pos);
            int lastStart = -1;
            NestingController nestCntrler, predNestCntrler;
            NestingController.CreateNestingControllers(preStr, this, out nestCntrler, out predNestCntrler);
            lastStart = nestCntrler.GetLastUnmatchedStart(pos);

            if (lastStart > -1)
            {
                int lastAxesPos = GetLastCharPos(preStr, '/', lastStart);
                int lastWsPos = GetLastCharPos(preStr, ' ', lastStart);
                // When the unmatched start directly follows '/', only that character is removed,
                // so 'a/(b' becomes 'a/b'.
                if (lastAxesPos > -1 && lastStart - lastAxesPos == 1)
                {
                    preStr = preStr.Remove(lastAxesPos + 1, lastStart - lastAxesPos);
                }
                else if (lastStart - lastAxesPos == 2
                    && lastStart - lastWsPos == 1
                    && lastStart  > -1
                    && lastAxesPos > -1
                    )
                {
                    preStr = preStr.Remove(lastAxesPos + 1, lastStart - lastAxesPos);
                }
                else
                    preStr = preStr.Substring(lastStart + 1);
            }

            preStr += postStr;
            // pos moves left by exactly the number of characters removed, since only preStr
            // changed.
            pos = pos - (origLen - preStr.Length);

            return preStr;
        }

        public string RemovePrevXpathFunction(int regMatchIndex, string strLine)
        {

            // Removes the function call that opens just before the name matched at regMatchIndex.
            // Example: in 'x count(abc' with the match at 8, the text from after the last space
            // through the '(' is removed, leaving 'x abc'.
            if (regMatchIndex > 0)
            {
                bool nonNCname = false;

                if (regMatchIndex > 1)
                {
                    // When '(/' precedes the match, everything before the '/' is dropped. Example:
                    // 'count(/a' with the match at 7 gives '/a'.
                    nonNCname = strLine[regMatchIndex - 2] == '(';
                    if (nonNCname)
                        if (strLine[regMatchIndex - 1] == '/')
                        {
                            strLine = strLine.Substring(regMatchIndex - 1);
                            return strLine;
                        }
                }

                if (strLine[regMatchIndex - 1] == '('
                    || nonNCname && strLine[regMatchIndex - 1] == '/')
                {
                    // The call starts after the last '[', space or '/' before it, whichever comes
                    // latest; everything from there through the '(' is removed.
                    int prevIDpos = GetLastCharPos(strLine, '[');
                    int prevDeference = GetLastCharPos(strLine, ' ');
                    int prevAxis = GetLastCharPos(strLine.Remove(regMatchIndex - 1), '/');

                    if (prevDeference > prevIDpos)
                    {
                        prevIDpos = prevDeference;
                    }

                    if (prevAxis > prevIDpos)
                    {
                        prevIDpos = prevAxis;
                    }

                    int difInt = regMatchIndex - 2 - prevIDpos;
                    strLine = strLine.Remove(regMatchIndex - 1 - difInt, 1 + difInt);
                }
            }
            return strLine;
        }

        public int GetNonPredicateSpace(string str, int minPos)
        {
            // Last space outside predicates at or after minPos, or -1.
            int result = GetNonPredicateChar(str, minPos, ' ');
            return result;
        }

        public int GetLastCharOutsidePredicate(string strTest, int minPos, char charTest)
        {
            //Eg: str = fn:abc(123, 456, 789), charTest = ','
            return GetLastCharOutsidePredicate(strTest, minPos, charTest, true);
        }

        //outer predicate = 'q' where '/.../.../abc[def(123, 456, 789), q]/.../...'
        //inner predicate = 'q' where '/.../.../abc[def(123, 456, 789), q][q]/.../...'
        public int GetLastCharOutsidePredicate(string strTest, int minPos, char charTest, bool isPred)
        {
            // Returns the index in the full string of the last charTest at or after minPos that
            // lies outside [...] predicates and, between them, outside (...) groups; returns -1 if
            // there is none. Example: 'abc[x,y],z' with ',' gives 8, skipping the comma inside the
            // predicate.
            int result = -1;
            int frontPrd;
            char tryPredStart;
            char tryPredEnd;

            int subLength = strTest.Length;
            if (minPos < 0) minPos = 0;
            else if (minPos > 0)
            {
                strTest = strTest.Substring(minPos);
                subLength -= minPos;
            }
            GetBracketChars(isPred, out tryPredStart, out tryPredEnd);

            // Each pass searches the text after the last closing bracket. When nothing is found
            // there, subLength moves back to that bracket's opening partner and the next pass
            // searches the text before it; the loop ends when no bracket remains or no partner is
            // found.
            while (true)
            {
                // test for last close predicate
                frontPrd = GetLastCharPos(strTest, tryPredEnd, subLength);
                string lastTestStr = strTest.Substring(frontPrd + 1, subLength - (frontPrd + 1));
                if (isPred)
                    result = GetLastCharOutsidePredicate(lastTestStr, 0, charTest, false);
                else
                    result = GetLastCharPos(lastTestStr, charTest);

                if (result > -1)
                {
                    // Offsets are converted back to the full string: minPos for the cut start,
                    // plus the bracket position, plus one for the bracket itself.
                    result = minPos + frontPrd + result + 1;
                    break;
                }

                subLength = GetMatchingOpenPredicate(strTest, frontPrd, isPred);
                if (!(frontPrd > -1 && subLength > 0 && subLength < frontPrd)) break;
            }

            return result;
        }

        public void GetBracketChars(bool isPred, out char openBracket, out char closeBracket)
        {
            if (isPred)
            {
                openBracket = '[';
                closeBracket = ']';
            }
            else
            {
                openBracket = '(';
                closeBracket = ')';
            }
        }

        public int GetMatchingOpenPredicate(string strXpath, int closePredPos, bool isPred)
        {
            int frontPrd;
            char tryPredStart;
            char tryPredEnd;
            GetBracketChars(isPred, out tryPredStart, out tryPredEnd);

            // Walks back from a closing bracket to its opening partner, stepping over nested
            // pairs, and returns -1 when there is none. Example: 'a[b[c]]' from 6 gives 1, and
            // 'a[b][c]' from 6 gives 4.
            frontPrd = GetLastCharPos(strXpath, tryPredStart, closePredPos);
            if (frontPrd < -1) { return frontPrd; }

            while (true)
            {
                closePredPos = GetLastCharPos(strXpath, tryPredEnd, closePredPos);
                if (closePredPos > frontPrd) { frontPrd = GetLastCharPos(strXpath, tryPredStart, frontPrd); }
                if (!(closePredPos > frontPrd && frontPrd > -1)) break;
            }

            return frontPrd;
        }

        public int GetNonPredicateChar(string str, int minPos, char charTest)
        {
            // Finds the last charTest and, while it sits inside a [...] group, searches again
            // before that group's '['; returns -1 when the result is below minPos. Example: 'a b[c
            // d]' with ' ' gives 1.
            int charTestPos;
            int reducedFromPos = -1;
            while (true)
            {
                charTestPos = GetLastCharPos(str, charTest, reducedFromPos);
                if (charTestPos < 0 || charTestPos < minPos) { break; }
                int predStart = GetLastCharPos(str, '[', charTestPos);
                int peredEnd = GetLastCharPos(str, ']', reducedFromPos);
                if (predStart > -1 && predStart < charTestPos && peredEnd > charTestPos)
                { reducedFromPos = predStart; }
                else { break; }
            }
            if (charTestPos < minPos) { charTestPos = -1; }
            return charTestPos;
        }

        /// <summary>
        /// Returns last instance of 'char' before 'int'.
        /// </summary>
        /// <param name="targetStr"></param>
        /// <param name="findChar"></param>
        /// <param name="endPos"></param>
        /// <returns></returns>
        public int GetLastCharPos(string targetStr, char findChar, int endPos)
        {
            string subStr;
            // endPos -1 means the whole string; otherwise only characters before endPos are
            // searched, so any result is below endPos.
            if (endPos == -1)
            {
                subStr = targetStr;
            }
            else
            {
                subStr = targetStr.Substring(0, endPos);
            }

            return GetLastCharPos(subStr, findChar);
        }

        /// <summary>
        /// Returns first instance of 'char' from 'int'
        /// </summary>
        /// <param name="targetStr"></param>
        /// <param name="findChar"></param>
        /// <param name="startPos"></param>
        /// <returns></returns>
        public int GetFirstCharPos(string targetStr, char findChar, int startPos)
        {
            // The result is relative to startPos, not to the whole string; GetAbsFirstCharPos adds
            // startPos back. Example: 'a/b/c' from 2 gives 1, which is 3 in absolute terms.
            string subStr;
            if (startPos == -1)
            {
                subStr = targetStr;
            }
            else
            {
                subStr = targetStr.Substring(startPos, targetStr.Length - startPos);
            }

            return GetFirstCharPos(subStr, findChar);
        }

        /// <summary>
        /// Returns first absolute instance of 'char' from 'int'
        /// </summary>
        /// <param name="targetStr"></param>
        /// <param name="findChar"></param>
        /// <param name="startPos"></param>
        /// <returns></returns>
        public int GetAbsFirstCharPos(string targetStr, char findChar, int startPos)
        {
            int p = GetFirstCharPos(targetStr, findChar, startPos);

            if (p < 0)
            {
                return p;
            }
            else
            {
                return p + startPos;
            }
        }

        /// <summary>
        /// Cleans out contents of string field resultsList
        /// </summary>
        public void ClearCsvResultsList()
        {
            resultsList.Clear();
        }

        public int GetLastCharPos(string targetStr, char findChar)
        {
            return GetCharPos(targetStr, findChar, false);            
        }

        public int GetFirstCharPos(string targetStr, char findChar)
        {
            return GetCharPos(targetStr, findChar, true);
        }

        public int GetLastPatternPos(string targetStr, Regex regPattern, out int matchLength)
        {
            // As soon as some run is unquoted, the pattern is matched against the whole string and
            // its first match is returned with its length; for a pattern built with RightToLeft,
            // that is the rightmost match. All-quoted text or no match gives -1 and a length of
            // -1.
            matchLength = -1;
            MatchCollection quotedBits = regRevSplitQuotedAreas.Matches(targetStr);
            MatchCollection reMatches; //Matches of pattern reg exp

            foreach (Match m in quotedBits)
            {
                if (RegIsQuoted.IsMatch(m.Value))
                    continue;
                else
                {
                    reMatches = regPattern.Matches(targetStr);
                    if (reMatches.Count > 0)
                    {
                        matchLength = reMatches[0].Length;
                        return reMatches[0].Index;
                    }
                }
            }
            return -1;
        }

        public int GetFirstStringPos(string targetStr, params string[] findStrings)
        {
            // Returns the smallest index outside quoted literals at which any of findStrings
            // starts, or -1. Example: 'a or b and c' with 'and' and 'or' gives 2.
            int tempPos = -1;
            int posVal = -1;
            MatchCollection quotedBits = regSplitQuotedAreas.Matches(targetStr);

            foreach (Match m in quotedBits)
            {
                if (RegIsQuoted.IsMatch(m.Value))
                    continue;
                else
                {
                    foreach (string f in findStrings)
                    {
                        tempPos = m.Value.IndexOf(f);
                        if (tempPos > -1) tempPos += m.Index;
                        if (tempPos > -1 && posVal > -1 && tempPos < posVal) { posVal = tempPos; }
                        else if (posVal < 0) { posVal = tempPos; }
                    }
                }
            }
            return posVal;
        }

        private int GetCharPos(string targetStr, char findChar, bool isForwards)
        {
            // With more than one run, literals are skipped, and the first unquoted hit, scanning
            // runs left to right or right to left, is returned as an index into the whole string.
            // A single run uses plain IndexOf or LastIndexOf. Example: the last '/' in "a='x/y'/b"
            // is found at 7, not inside the literal.
            MatchCollection quotedBits;
            if (isForwards)
                quotedBits = regSplitQuotedAreas.Matches(targetStr);
            else
                quotedBits = regRevSplitQuotedAreas.Matches(targetStr);

            int tempPos = -1;
            if (quotedBits.Count > 1)
            {
                foreach (Match m in quotedBits)
                {
                    if (RegIsQuoted.IsMatch(m.Value))
                        continue;
                    else
                    {
                        if (isForwards)
                            tempPos = m.Value.IndexOf(findChar);
                        else
                            tempPos = m.Value.LastIndexOf(findChar);

                        if (tempPos > -1)
                        {
                            tempPos = m.Index + tempPos;
                            break;
                        }
                    }
                    if (tempPos > -1) { break; }
                }
            }
            else if (isForwards) tempPos = targetStr.IndexOf(findChar);
            else tempPos = targetStr.LastIndexOf(findChar);

            return tempPos;
        }

        public void ResetNameStatus()
        {
            // PrefixedNames is the state assumed before a new completion attempt.
            getNameStatus = NameReturnStatus.PrefixedNames;
        }

        public NameReturnStatus NameStatus
        {
            get { return getNameStatus; }
        }

        private void UpdateResultList(string strName, string strValue, string strType, int index, bool addResultRow)
        {
            UpdateResultList(strName, strValue, strType, index, addResultRow, "");
        }

        private void UpdateResultList(string strName, string strValue, string strType, int index, bool addResultRow, string docPath)
        {
            // With addResultRow, adds a row to dtResult holding the name, value, type, a 1-based
            // row number, the document index, and the file name and path from the node's BaseURI,
            // and appends the value to resultsList as a quoted CSV field; otherwise the value goes
            // into the variable row. elementIndex is saved here and restored at the end.
            cachedElementIndex = elementIndex;

            if (addResultRow)
            {
                string sFile = "";
                try
                {
                    if (docPath != "")
                    { 
                        // GetFileName throws on some invalid paths; the file name then stays
                        // empty.
                        sFile = System.IO.Path.GetFileName(docPath); 
                    }
                }
                catch { }
                docPath = XmlTester.Form1.GetPartFwdSlashPath(docPath);

                // The row number is the count before adding plus one, so rows are numbered from 1
                // in insertion order.
                dtResult.Rows.Add(strName, strValue, strType, dtResult.Rows.Count + 1, index, sFile, docPath);

                // CSV quoting: every double quote is doubled, and every whitespace run, line
                // breaks included, becomes one space. Example: a "b" becomes "a ""b""".
                strValue = regListQuote.Replace(strValue, @"""""");
                strValue = regListWhitespace.Replace(strValue, " ");

                resultsList.Add(@"""" + strValue + @"""");
            }
            else
            {
                UpdateExpressionTable(strName, strValue, strType, index);
            }

            elementIndex = cachedElementIndex;
        }

        private void UpdateExpressionTable(string strName, string strValue, string strType, int index)
        {
            // ItemArray returns a copy, so the edited array is assigned back at the end for the
            // changes to reach the row.
            object[] itemArray = variableDataRow.ItemArray;
            // Fixed columns: value at 9, text start at 13, length at 14 and count at 25, each
            // shifted by InstancePosition, with start and length shifted by twice that so each
            // position owns a pair. Example: InstancePosition 1 writes to columns 10, 15, 16 and
            // 26.
            int valSelect = 9;
            int textStartIndex = 13;
            int textLengthIndex = 14;
            int counterPosition = 25;

            valSelect += flex.InstancePosition;
            textStartIndex += flex.InstancePosition * 2;
            textLengthIndex += flex.InstancePosition * 2;
            counterPosition += flex.InstancePosition;

            itemArray[valSelect] = strValue;
            int textNodeStart;
            int textNodeLength;
            SlimFlex.ResultType returnType = flex.GetResultTypeFromString(strType);
            // The count is saved before GetNodeParams and written back after it, so the row gets
            // the count from this evaluation.
            int totalReturned = returnedItems;
            try
            {
                flex.GetNodeParams(index, returnType, strName, out textNodeStart, out textNodeLength, xmlText);
            }
            catch (Exception e)
            {
                throw e;
            }
            returnedItems = totalReturned;
            itemArray[textStartIndex] = textNodeStart;
            itemArray[textLengthIndex] = textNodeLength;
            itemArray[counterPosition] = returnedItems;

            variableDataRow.ItemArray = itemArray;
        }

        public int VariablesResultCount
        {
            // -1 until an evaluation sets it; then the node count for node-sets, 1 for other known
            // types, and 0 for unknown types.
            get { return returnedItems; }
        }

        public int ResultCount
        {
            get
            {
                // Derived from the first row: '{empty}' counts as 0 and 'Error' as -1, and any
                // other first row, including 'Incomplete', gives the number of rows.
                int returnCount = 0;
                if (dtResult.Rows.Count == 0)
                {
                    returnCount = 0;
                }
                else
                {
                    string result = "";

                    result = dtResult.Rows[0].ItemArray[0].ToString();

                    if (result == "{empty}")
                    {
                        returnCount = 0;
                    }
                    else if(result == "Error")
                    {
                        returnCount = -1;
                    }
                    else
                    {
                        returnCount = dtResult.Rows.Count;
                    }
                }

                return returnCount;
            }
        }

        /// <summary>
        /// Allows reset of prefixes in combination with changes to 'xnav'
        /// </summary>
        public void PopulateNamespaces()
        {
            // Adds the enabled bindings to the current manager without removing any;
            // ReloadNamespaces starts from an empty manager instead.
            PopulateNamespaceManager(rootNamespace, xmlnsDataSet);
        }

        //Manage namespaces only - does not initialise navigator
        private void manageNamespaces1(XmlNamespaceManager xmlNM, bool isRoot, XPathNavigator tempNav)
        {
            #region Manage namespaces
            DataSet ds = xmlnsDataSet;

            PopulateNamespaceManager(xmlNM, ds);

            // Only the load-time call moves the navigator to the root; the context call passes
            // false and leaves tempNav on the element.
            if (isRoot)
            {
                tempNav.MoveToRoot();
            }

            #endregion
        }

        private void PopulateNamespaceManager(XmlNamespaceManager nm, DataSet ds)
        {
            // Reads the first table of the DataSet: column 0 enables a row, column 1 is the prefix
            // and column 2 the URI; disabled rows are skipped.
            foreach (DataRow r in ds.Tables[0].Rows)
            {
                if ((bool)r.ItemArray[0] == true)
                {
                    nm.AddNamespace((string)r.ItemArray[1], (string)r.ItemArray[2]);
                }
            }
        }

        public void ReloadNamespaces()
        {
            // A new manager bound to the current navigator's name table starts empty, so bindings
            // disabled since the last load are dropped before the enabled ones are added.
            rootNamespace = new XmlNamespaceManager(xnav.NameTable);
            PopulateNamespaceManager(rootNamespace, xmlnsDataSet);
        }

        public int GetNodeEnd(string fullText, int nodeStart) //Ends the node check at the end of a CDATA if there is one in the path string
        {
            int lastCdataClose, lastCdataOpen;
            int nextElement = -1;

            // Finds the next '<' that does not open CDATA, and searches further on while the text
            // before it has a CDATA opening after its last closing, so a '<' inside a CDATA
            // section is not taken as the node's end. Returns an offset from nodeStart.
            do
            {
                nextElement = RegTagStart.Match(fullText, nodeStart + nextElement + 1).Index;
                nextElement -= nodeStart; //Returned index includes startIndex offset, deduct this.
                string subTest = fullText.Substring(nodeStart, nextElement);
                // The reverse patterns give the last closing and the last opening in the text so
                // far.
                lastCdataClose = RegRevCdataEnd.Match(subTest).Index;
                lastCdataOpen = RegRevCdataStart.Match(subTest).Index;
            } while (lastCdataOpen > lastCdataClose);

            return nextElement;
        }

        public Regex RegForSomeEvery
        {
            get { return regForSomeEvery; }
        }

        public Regex RegFunctionName
        {
            get { return regFunctionName; }
        }

        public Regex RegFindLastOperator
        {
            get { return regFindLastOperator; }
        }

        private void InitRegularExpressions()
        {
            // Matches 'for', 'some' or 'every' followed by '$', at the start or after '(', '[' or
            // whitespace; the first match of the right-to-left variant is the last such clause in
            // the text.
            regFor = new Regex(@"(?<=(\(|\[|^|\s+))(for)\s+\$");
            regForSomeEvery = new Regex(@"(?<=(\(|\[|^|\s+))(for|some|every)\s+\$", RegexOptions.RightToLeft);

            regSpecialOp = new Regex(@"^|[\/\[\(\s]");

            regOperatorWhitespace = new Regex(@"\s\s");
            regSpecialOperatorWhitespace = new Regex(@"\s");

            // Alternatives are tried in order, so a closed literal is one run and a quote without
            // a partner becomes its own run; Singleline lets a literal span line breaks. The
            // right-to-left copy lets GetCharPos and GetLastPatternPos scan runs from the end.
            regSplitQuotedAreas = new Regex(@"(?:"".*?""|'.*?'|[^'""]+|['""])", RegexOptions.Singleline);
            regRevSplitQuotedAreas = new Regex(@"(?:"".*?""|'.*?'|[^'""]+|['""])", RegexOptions.Singleline | RegexOptions.RightToLeft);
            regQuoted = new Regex("[\"']");
            regBrackets = new Regex(@"[\(\)\[\]]");
            // A double quote (character 34), doubled for CSV output.
            regListQuote = new Regex(((char)34).ToString());
            regListWhitespace = new Regex(@"\s+");

            // Tested on one character: an ASCII letter or any non-ASCII character can start a
            // name.
            regLegalVariableName = new Regex(@"[a-zA-Z]|[^\x00-\x7F]");
            // A '$' with what follows it up to '/', whitespace, '*', '+' or '['. Example: '$v/a'
            // finds '$v'.
            regFindVariable = new Regex(@"\$[^/\s\*\+\[]+");
            // Splits text into runs that start with '$' and end at whitespace, and runs without
            // '$'. Example: 'a$b c' gives 'a', '$b' and ' c'.
            regIsVariable = new Regex(@"^*\$[^\s]+|[^$]+");
            // A '$name in' declaration: '$', non-space characters, one space, then 'in'.
            regForVariable = new Regex(@"^*\$[^\s]+[ ]in");
            // Searched right to left for the last operator-like token: a word between whitespace,
            // a comma, '+', '=', '|', or a leading 'if ('.
            regFindLastOperator = new Regex(@"\s([^\s])+\s|\,|\+|\=|\||^if\s?\(", RegexOptions.RightToLeft);

            regFunctionName = new Regex(@"([a-zA-Z]+)\s*");

            // '&#' followed by word characters and ';'; searched right to left, which
            // UnescapeXmlChars relies on when replacing in place.
            regCharacterReference = new Regex(@"(?:&#[^;\W]+;)", RegexOptions.RightToLeft);
            // '&', a character other than '#', then word characters and ';', so named references
            // are told apart from character references.
            regEntityDtdReference = new Regex(@"(?:&[^#][^;\W]+;)", RegexOptions.RightToLeft);

            regVariableName = new Regex(@"[.0-9A-Za-z-_:]+");
            regWildVariableName = new Regex(@"(?<!([a-zA-Z]))\(|\*|(([.0-9A-Za-z-_]+|[^\x00-\xFF]+)(:?)([.0-9A-Za-z-_]+|[^\x00-\xFF]+)?)(:)?");

            // A '>' not preceded by ']]' that closes a tag, an attribute quote, a comment's '--'
            // or a processing instruction's '?'.
            elEnd = new Regex(@"(?<!]])(?<=(</*[\w:\-_]+)/*|[""']\s*/*|--|\?)>", RegexOptions.ExplicitCapture);
            // Splits text into whole CDATA sections and runs of other characters up to the next
            // '<'.
            cdata = new Regex(@"(<!\[CDATA\[.*?]]>)|.[^<]*", RegexOptions.Singleline);
            // The body of a CDATA section, comment or processing instruction up to its final '>',
            // which the lookahead leaves out of the match.
            onlyCdata = new Regex(@"<!\[CDATA\[.*?]](?=>)|<!--.*?--(?=>)|<\?.*?\?(?=>)", RegexOptions.Singleline);
            // A '<' that does not open a CDATA section; the right-to-left versions below find the
            // last tag start and the last '>' that does not end a CDATA section.
            nextTag = new Regex(@"<(?!!\[CDATA\[)");
            startCdata = new Regex(@"<!\[CDATA\[", RegexOptions.RightToLeft);
            endCdata = new Regex(@"]]>", RegexOptions.RightToLeft);

            startTagRev = new Regex(@"<(?!!\[CDATA\[)", RegexOptions.RightToLeft);
            endTagRev = new Regex(@"(?<!]])>", RegexOptions.RightToLeft);
        }

        public Regex RegForVariable
        {
            get { return regForVariable; }
        }

        public Regex RegOnlyCdata
        {
            get { return onlyCdata; }
        }

        public Regex RegRevTagStart
        {
            get { return startTagRev; }
        }

        public Regex RegRevTagEnd
        {
            get { return endTagRev; }
        }

        public Regex RegTagEnd
        {
            get { return elEnd; }
        }

        public Regex RegCdataBlock
        {
            get { return cdata; }
        }

        public Regex RegTagStart
        {
            get { return nextTag; }
        }

        public Regex RegRevCdataStart
        {
            get { return startCdata; }
        }

        public Regex RegRevCdataEnd
        {
            get { return endCdata; }
        }

        public Regex RegBrackets
        {
            get { return regBrackets; }
        }

        public Regex RegQuotedAreas
        {
            get { return regSplitQuotedAreas; }
        }

        public Regex RegIsQuoted
        {
            get { return regQuoted; }
        }

        public Regex RegVariableName
        {
            get { return regVariableName; }
        }

        public Regex RegWildVariableName
        {
            get { return regWildVariableName; }
        }

        private ArrayList GetSplitSeparatorList(string target, char[] separatorList)
        {
            // Lists the separators in the order Split met them, starting with an empty entry for
            // the text before the first one; the single characters for '::', '(:' and ':)' are
            // listed as those pairs again. Entries are chars or strings, so callers convert them
            // with ToString.
            ArrayList sl = new ArrayList();
            int p = 0;

            sl.Add(string.Empty);

            while ((p = target.IndexOfAny(separatorList, p)) >= 0)
            {
                char c = target[p];
                if (c == 'Ü') { sl.Add("::"); }
                else if (c == 'Ý') { sl.Add("(:"); }
                else if (c == 'Þ') { sl.Add(":)"); }
                else { sl.Add(c); }
                p = p + 1;
            }

            return sl;
        }

        /// <summary>
        /// Returns index position for next available variable reference in context of current XPath expression. Only meant
        /// for color resolution of non-for-expression variables.
        /// </summary>
        public int ForVariableCounter
        {
            get { return forVariablesCounter; }
        }

        /// <summary>
        /// Returns list of variables found in comprehension expressions
        /// </summary>
        public StringCollection ForVariablesList
        {
            get { return forVariables; }
        }       

        private bool checkOperator(ArrayList tokenList, int tokenTotal, int currentCount, string token, ref string strColor)
        {
            // An operator word is coloured index 1 only when the separators before and after it
            // join into two whitespace characters, so it stands between spaces. Example: in 'a and
            // b' they give two spaces, while in 'a/and' the word stays a name.
            if (tokenTotal > 1)
            {
                if (currentCount + 1 < tokenTotal)
                {
                    string tryStr = token + tokenList[currentCount + 1];
                    if (regOperatorWhitespace.IsMatch(tryStr))
                    {
                        strColor = "\\cf1 ";
                        return true;
                    }
                    else return false;
                }
                else return false;
            }
            else return false;
        }

        /// <summary>
        /// The word is coloured index 1 when the separator after it is whitespace.
        /// </summary>
        private bool checkSpecialOperator(ArrayList tokenList, int tokenTotal, int currentCount, string token, ref string strColor)
        {
            if (tokenTotal > 1) //See 'checkOperator'
            {
                if (currentCount + 1 < tokenTotal)
                {
                    if (regSpecialOp.IsMatch(token) && regSpecialOperatorWhitespace.IsMatch(tokenList[currentCount + 1].ToString()))
                    {
                        strColor = "\\cf1 ";
                        return true;
                    }
                    else return false;
                }
                else return false;
            }
            else if (tokenTotal == 1) //no preceding whitespace
                {
                    if (currentCount + 1 < tokenTotal)
                    {
                        strColor = "\\cf1 ";
                        return true;
                    }
                    else return false;
                }
            else return false;
        }

        /// <summary>
        /// 'of' or 'as' is coloured index 1 only when the word before it is in
        /// operatorCollectionSpc and a whitespace separator follows.
        /// </summary>
        private bool checkPrevSpaceOperator(ArrayList tokenList, int tokenTotal, int currentCount, string token, ref string strColor, string prevElement)
        {
            if (currentCount + 1 < tokenTotal) //See 'checkOperator'
            {
                if (flex.operatorCollectionSpc.Contains(prevElement))
                {
                    if (regSpecialOp.IsMatch(token) && regSpecialOperatorWhitespace.IsMatch(tokenList[currentCount + 1].ToString()))
                    {
                        strColor = "\\cf1 ";
                        return true;
                    }
                    else return false;
                }
                else return false;
            }
            else return false;
        }

        /// <summary>
        /// A word from operatorCollectionSpc is coloured index 1 only when whitespace and then 'as'
        /// or 'of' follow it, so the pair reads as one operator.
        /// </summary>
        private bool checkSpaceOperator(ArrayList tokenList, int tokenTotal, int currentCount, string token, ref string strColor, string nextElement)
        {
            if (tokenTotal > 1)
            {
                if (currentCount + 1 < tokenTotal)
                {
                    if (regSpecialOp.IsMatch(token) && regSpecialOperatorWhitespace.IsMatch(tokenList[currentCount + 1].ToString()))
                    {
                        //Only for reserved XPath words here:
                        if (nextElement == "as" || nextElement == "of")
                        {
                            strColor = "\\cf1 ";
                            return true;
                        }
                        else return false;
                    }
                    else return false;
                }
                else return false;
            }
            else if (tokenTotal == 1) //no preceding whitespace
                {
                    if (currentCount + 1 < tokenTotal)
                    {
                        strColor = "\\cf1 ";
                        return true;
                    }
                    else return false;
                }
                else return false;
        }

        /// <summary>
        /// Returns output of internal resultsList list of strings
        /// </summary>
        public List<string> ResultsList
        {
            get
            {
                return resultsList;
            }
        }

        /// <summary>
        /// Above 0 after a colouring pass means that an '(:' was left open.
        /// </summary>
        public int IsWithinComments
        {
            get { return isWithinComments; }
        }

        private bool checkReservedWords(string element, string token, ArrayList tokenList, int currentCount, int nonQuotedSectionCount, ref string strColor, string nextElement, string prevElement)
        {
            // Chooses the colour for one element from its separator and neighbours, and returns
            // true when the element must not get a namespace prefix. The checks run in order:
            // comment markers and depth, empty elements, '@', '$', operators for the current
            // version, then a following '(' or '::'.
            int tokenTotal = tokenList.Count;

            // '(:' and ':)' move isWithinComments up and down, so nested comments are tracked and
            // every element inside one keeps colour 5 and no prefix.
            if (token == "(:")
            {
                strColor = @"\cf5";
                isWithinComments++;

                return true;
            }
            else if (token == ":)")
            {
                strColor = @"\cf5";
                isWithinComments--;

                return true;
            }
            else if (element == string.Empty)
            {
                return true; // colour black
            }
            else if (isWithinComments > 0)
            {
                    strColor = @"\cf5";
                    return true;
            }
            else if (token=="@")
            {
                strColor = "\\cf3 ";
                return true;
            }
            else if (token == "$")
            {
                if (forVariables.Contains(element))
                {
                    strColor = "\\cf8#";
                }
                else
                {
                    strColor = "\\cf7 ";
                }
                return true;
            }
            else if (flex.XPathSetting == SlimFlex.XPathType.version1 && flex.operatorCollection1.Contains(element))
            {
                return checkOperator(tokenList, tokenTotal, currentCount, token, ref strColor);
            }
            else if (flex.XPathSetting != SlimFlex.XPathType.version1 && flex.operatorCollection2.Contains(element))
            {
                return checkOperator(tokenList, tokenTotal, currentCount, token, ref strColor);
            }
            else if (flex.XPathSetting != SlimFlex.XPathType.version1 && flex.operatorSpecial.Contains(element))
            {
                return checkSpecialOperator(tokenList, tokenTotal, currentCount, token, ref strColor);
            }
            else if (flex.XPathSetting != SlimFlex.XPathType.version1 && flex.operatorCollectionSpc.Contains(element))
            {
                return checkSpaceOperator(tokenList, tokenTotal, currentCount, token, ref strColor, nextElement);
            }
            else if (element == "of" || element == "as")
            {
                return checkPrevSpaceOperator(tokenList, tokenTotal, currentCount, token, ref strColor, prevElement);
            }
            else if (currentCount + 1 < tokenTotal)
            {
                if (tokenList[currentCount + 1].ToString() == "(")
                {
                    strColor = "\\cf8 ";
                    return true;
                }
                if (tokenList[currentCount + 1].ToString() == "::")
                {
                    strColor = "\\cf5 ";
                    return true;
                }
                else return false;
            }
            else return false;
        }
        public int ElementIndex
        {
            get { return elementIndex; }
        }

        public int ContextElementIndex
        {
            get { return contextElementIndex; }
        }

        public string EvaluationResultText
        {
            get { return result; }
        }

        /// <summary>
        /// Returns finished Rich Text colour coded string built internally by 'QualifyXpathExpression'
        /// </summary>
        public string ColoredExpression
        {
            get 
            {
                // Line feeds become RTF paragraph marks, so multi-line expressions keep their
                // lines.
                string valSt = rsb.ToString();
                valSt = valSt.Replace("\n", "\\par\\pard ");
                return valSt; 
            }
        }
    }
}
