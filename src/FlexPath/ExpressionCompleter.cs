using System;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;

namespace FlexPath
{
    /// <summary>
    /// Builds a tree of bracket and predicate pairs over one XPath, then uses it to cut unfinished
    /// predicates and brackets out of the text and to work out variable bindings. Pair positions
    /// index into the xpath field, so every rewrite of that field before the pairs are used must
    /// keep the string's length.
    /// </summary>
    class ExpressionCompleter
    {
        /**
         * To complete an xpath that is incomplete. This could be because
         * the editing of the text makes it temporarily incomplete, or because
         * the user has deliberately simplified the path to make it easier and quicker to
         * type.
         * 
         **/


        int pairCounter;
        /// <summary>
        /// Every pair in the order it was opened. A pair's position is its index here, and
        /// RemoveAt/Insert in AddNesting and CompleteNesting depend on that.
        /// </summary>
        ArrayList nestedPairs = new ArrayList();
        /// <summary>
        /// Open pairs, innermost on top. The top-level pair is pushed back whenever it is popped,
        /// so it is always at the bottom.
        /// </summary>
        Stack<NestingPair> nestStack = new Stack<NestingPair>();
        string xpath;
        XPathEditor xpe;

        /// <summary>
        /// These are fields, so a value left here by one ChangeIncompletePredicates call carries
        /// into the next. cachedNp is always set together with cachedOpPosition.
        /// </summary>
        int cachedOpPosition = -1;
        NestingPair cachedNp = null;


        /// <summary>
        /// Constructor for Expression completer. Xpath is passed in the constructor, and also at
        /// the CompleteXpath method - they may look the same, but the CompleteXpath version can be
        /// different due to the editing process.
        /// </summary>
        /// <param name="strXpath"></param>
        public ExpressionCompleter(string strXpath, XPathEditor xp)
        {
            strXpath = xp.newStripSpacesFromPath(strXpath); // safe at this stage
            this.xpath = strXpath;
            // The top pair must be added before xpe is assigned. This only works because the top
            // type skips the bracket branch, which is the only branch that uses xpe.
            this.AddNesting(0, NestingPair.predType.top);
            // Popping the top pair empties the stack, so CompleteNesting pushes it back. The top
            // pair ends up spanning the whole path and stays as the parent of every later pair.
            this.CompleteNesting(strXpath.Length);
            xpe = xp;

            strXpath = xp.newStripSpacesFromPath(strXpath); 
            Regex reg = xp.RegQuotedAreas;

            MatchCollection quotedmc = reg.Matches(strXpath);

            string tocheck;
            foreach (Match quotes in quotedmc)
            {
                tocheck = quotes.ToString();
                // Brackets inside areas that RegIsQuoted matches are ignored, so a literal like
                // '//a/' does not open or close pairs.
                if (!xp.RegIsQuoted.IsMatch(tocheck))
                {
                    MatchCollection mc = xp.RegBrackets.Matches(quotes.Value);

                    foreach (Match m in mc)
                    {
                        // m.Index is relative to the quoted-area match, so quotes.Index is added
                        // to get a position in the whole path.
                        FillNestingControllers(Convert.ToChar(m.Value), m.Index + quotes.Index);
                    }
                }
            }
        }

        /// <summary>
        /// Reflects the rewrites made by ChangeIncompletePredicates and CheckPairsForwards, not
        /// only the text passed in.
        /// </summary>
        public string XPath
        {
            get { return this.xpath; }
        }

        /// <summary>
        /// Find the last match to the operator not in a predicate
        /// </summary>
        /// <param name="pattern"></param>
        /// <param name="beforePosition"></param>
        /// <param name="matchLength"></param>
        /// <returns></returns>
        public int GetLastNonPredMatch(string pattern, int beforePosition, out int matchLength, int nestedPairPosition)
        {
            // RightToLeft makes the search return the match nearest the end first.
            Regex testRegex = new Regex(pattern, RegexOptions.RightToLeft);
            return GetLastNonPredMatch(testRegex, beforePosition, out matchLength, nestedPairPosition);
        }


        public int GetLastNonPredMatch(string pattern, int beforePosition, out int matchLength)
        {
            Regex testRegex = new Regex(pattern, RegexOptions.RightToLeft);
            return GetLastNonPredMatch(testRegex, beforePosition, out matchLength, 0);
        }

        public int GetLastNonPredMatch(Regex testRegex, int beforePosition, out int matchLength)
        {
            return GetLastNonPredMatch(testRegex, beforePosition, out matchLength, 0);
        }




        /// <summary>
        /// Finds the last pattern match not within a predicate. Takes this from the
        /// end of the xpath, or from beforePosition if has been given.
        /// </summary>
        /// <param name="testRegex"></param>
        /// <param name="beforePosition"></param>
        /// <param name="matchLength"></param>
        /// <returns></returns>
        public int GetLastNonPredMatch(Regex testRegex, int beforePosition, out int matchLength, int nestedPairPosition)
        {
            matchLength = -1;

            // if there's the beforePosition parameter set, remove it
            string useXpath = "";
            // A negative or out-of-range limit means the whole path is searched. This covers -1
            // from GetFirstUnmatchedStart.
            if (beforePosition < 0 || beforePosition >= xpath.Length)
            {
                useXpath = xpath;
            }
            else
            {
                useXpath = xpath.Remove(beforePosition);
            }

            NestingPair np = (NestingPair)nestedPairs[nestedPairPosition];
            // np is not necessarily a complete pair at this stage - all depends on the 
            // type of control (slash or operator)

            // deal with the idea of pairs of square brackets
            // that are not just end to end - such as where there is an operator
            // between them, or where there isn't a start to the xpath before the
            // first one
            ArrayList interrupts = new ArrayList();
            // Text inside complete nested pairs is skipped, so an operator inside a finished
            // predicate is never returned.
            addInterrupts(np, interrupts);

            if (interrupts.Count == 0)
            {
                int returnValue = xpe.GetLastPatternPos(useXpath, testRegex, out matchLength);
                return returnValue;
            }
            else
            {
                // add an extra one to work backwards from
                NestingPair lastPair = new NestingPair(xpath.Length, 0);
                // Zero-length marker at the end of the path, so the gap after the last nested pair
                // is searched first. With one complete pair spanning 1..5 in an 8-character path,
                // the gaps searched are 5..7 and then 0..0.
                lastPair.End = lastPair.Start;
                interrupts.Add(lastPair);

                for (int i = interrupts.Count - 1; i > -1; i--)
                {
                    int chopOffset = 0;
                    string strChop = "";
                    NestingPair np2 = (NestingPair)interrupts[i];
                    // The first gap runs from the start of the path to the first nested pair.
                    if (i == 0)
                    {
                        if (np2.Start < useXpath.Length)
                        {
                            strChop = useXpath.Remove(np2.Start);
                        }
                        else
                        {
                            strChop = useXpath;
                        }
                    }
                    else
                    {
                        NestingPair np3 = (NestingPair)interrupts[i - 1];
                        // Gaps that overlap or touch are skipped. The pairs are expected in
                        // ascending start order, which holds because they are added in opening
                        // order.
                        if (np2.Start > np3.End)
                        {

                            if (np2.Start < useXpath.Length)
                            {
                                strChop = useXpath.Substring(np3.End, np2.Start - np3.End);
                                chopOffset = np3.End;
                            }
                            else if (np3.End < useXpath.Length && np3.End > -1)
                            {
                                strChop = useXpath.Substring(np3.End, useXpath.Length - np3.End);
                                chopOffset = np3.End;
                            }
                        }
                        else continue;
                    }

                    int testIndex = -1;
                    testIndex = xpe.GetLastPatternPos(strChop, testRegex, out matchLength);
                    if (testIndex > -1)
                    {
                        // Converts the position within the gap back to a position in the whole
                        // path.
                        testIndex += chopOffset;
                        return testIndex;
                    }
                }

                return -1;
            }
        }

        /// <summary>
        /// A complete pair masks its whole span. An incomplete pair does not, but its complete
        /// children still do.
        /// </summary>
        private static void addInterrupts(NestingPair sp, ArrayList interrupts)
        {
            for (int i = 0; i < sp.NestedList.Count; i++)
            {
                NestingPair npInner = (NestingPair)sp.NestedList[i];
                if (npInner.IsComplete)
                {
                    interrupts.Add(npInner);
                }
                else
                {
                    ExpressionCompleter.addInterrupts(npInner, interrupts);
                }
            }
        }



        /// <summary>
        /// Given a string, returns a VariablePath dictionary. The dictionary key
        /// is the variable name, and the xpath and path are in the VariablePath object
        /// for that variable.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, VariablePath> GetVariables()
        {
            // Mutates shared state: incomplete pairs get their End set, and every pair gets a
            // zero-length end marker added to its NestedList.
            Dictionary<string, VariablePath> returnDict = new Dictionary<string, VariablePath>();
            // Any exception ends the scan and returns whatever entries were gathered so far.
            // Examples are a variable with no preceding for/some/every, which makes a lookup fail,
            // or a duplicate variable name.
            try
            {
                Regex regForVar = new Regex(@"^*\$[^\s]+\sin");

                // last variable values for increasing forth clause
                Dictionary<string, string> dictVariableFullpaths = new Dictionary<string, string>();


                for (int i = 0; i < nestedPairs.Count; i++)
                {
                    NestingPair npCurrent = (NestingPair)nestedPairs[i];

                    if (!npCurrent.IsComplete)
                    {
                        // An open pair is treated as running to the last index of the path.
                        npCurrent.End = xpath.Length - 1;
                    }

                    ArrayList nestedLists = npCurrent.NestedList;

                    // pair to leave on index incomplete pairs
                    NestingPair npEnd;

                    // deal with 'what's left'
                    if (nestedLists.Count > 0)
                    {
                        // The zero-length end marker makes the text after the last nested pair
                        // count as a final clause.
                        if (npCurrent.IsComplete)
                        {
                            npEnd = new NestingPair(npCurrent.End - npCurrent.Start, 0);
                            npEnd.End = npEnd.Start;
                            nestedLists.Add(npEnd);
                        }
                        else
                        {
                            npEnd = new NestingPair(npCurrent.End, 0);
                            npEnd.End = npEnd.Start;
                            nestedLists.Add(npEnd);
                        }
                    }
                    else
                    {
                        npEnd = new NestingPair(npCurrent.End, 0);
                        npEnd.End = npEnd.Start;
                        nestedLists.Add(npEnd);
                    }

                    // select just this part of the path
                    string strProc = xpath.Substring(npCurrent.Start, npCurrent.End - npCurrent.Start);

                    bool incomplete = false;
                    // counter for the nested pair last output
                    int cntr = 0;
                    int cntr2 = 0;
                    string varName = "";
                    int distinctStart = -1;

                    for (int j = 0; j < nestedLists.Count; j++)
                    {
                        NestingPair np5 = (NestingPair)nestedLists[j];
                        if (!np5.IsComplete)
                        {
                            np5.End = xpath.Length - 1;
                            incomplete = true;
                        }
                        else
                        {
                            if (incomplete)
                            {
                                continue;
                            }
                        }

                        if (j > 0)
                        {
                            cntr = cntr2;
                        }

                        cntr2 = np5.End - npCurrent.Start;
                        string strSub;
                        // A variable whose 'in' expression ran past an earlier nested pair is
                        // finished here, once its return or comma shows up.
                        if (varName != "")
                        {
                            // look for 'satisfies' for 'some and every'
                            // look for return for 'for'
                            strSub = strProc.Substring(cntr, np5.Start - cntr);
                            int pos;
                            pos = xpe.GetFirstStringPos(strSub, "return", ",");

                            if (pos > 0)
                            {
                                // taking current xpath, and all in first clause
                                string tempXpath = xpath.Substring(distinctStart, 
                                    npCurrent.Start + cntr + pos - distinctStart);
                                string original = tempXpath;
                                // The variable's base path, taken from before its for/some/every
                                // keyword, is put in front of the bound expression before
                                // completion.
                                tempXpath = dictVariableFullpaths[varName] + tempXpath.Trim();
                                tempXpath = xpe.completeXpath(tempXpath);
                                tempXpath = xpe.completeXpath(tempXpath);

                                VariablePath vp = new VariablePath(original, tempXpath);
                                returnDict.Add(varName, vp);
                            }
                            else
                            {
                                // Don't add anything to the dictionary - as this means
                                // that we won't fill in the xpath in the return clause, which
                                // is all that we need to do in the case where the for clause
                                // is not finished writing at the moment of completion
                                continue;
                            }
                        }

                        string strSubJustForwardClause = "";
                        if (j + 1 == nestedLists.Count)
                        {
                            strSubJustForwardClause = strProc.Substring(cntr);
                        }
                        else
                        {
                            strSubJustForwardClause = strProc.Substring
                                (cntr, np5.Start - (cntr + npCurrent.Start));
                        }



                        MatchCollection vars = regForVar.Matches(strSubJustForwardClause);

                        foreach (Match m in vars)
                        {
                            string varsubpath = m.Value;
                            // Strips the leading "$" and the trailing " in". For "$x in" (length
                            // 5) this gives Substring(1, 1), which is "x".
                            string locVarName = varsubpath.Substring(1, varsubpath.Length - 4);

                            string tempXpathFull = "";
                            // Skips the space after "in".
                            int indexSecondPart = m.Index + m.Length + 1;
                            string strIn = strSubJustForwardClause.Substring
                                (indexSecondPart);
                            // precedingXpath stops just before the matched variable, so "$" is
                            // added back for RegForSomeEvery.
                            int stindex = m.Index + cntr + npCurrent.Start;
                            string precedingXpath = xpath.Remove(stindex);

                            if (xpe.RegForSomeEvery.IsMatch(precedingXpath + "$"))
                            {
                                Match mTemp = xpe.RegForSomeEvery.Match(precedingXpath + "$");
                                string preXp = precedingXpath.Remove(mTemp.Index);

                                // The first binding of a name keeps its base path.
                                if (!dictVariableFullpaths.ContainsKey(locVarName))
                                {
                                    dictVariableFullpaths.Add(locVarName, preXp);
                                }
                                
                            }

                            // The expression ends at the first return, comma or satisfies. If none
                            // is found in this clause, the variable is left pending for the next
                            // clause.
                            int firstcomma = xpe.GetFirstStringPos(strIn, "return", ",", "satisfies");

                            if (firstcomma > 0)
                            {
                                if (!returnDict.ContainsKey(locVarName))
                                {
                                    tempXpathFull = strSubJustForwardClause.Substring
                                        (indexSecondPart, firstcomma).Trim();

                                    string completedXpath = xpe.completeXpath
                                        (dictVariableFullpaths[locVarName] + tempXpathFull);

                                    VariablePath vp = new VariablePath(tempXpathFull, completedXpath);
                                    returnDict.Add(locVarName, vp);
                                }
                            }
                            else
                            {
                                // distinctStart is absolute in the path, so later clauses can
                                // slice the bound expression directly.
                                varName = locVarName;
                                distinctStart = indexSecondPart + npCurrent.Start + cntr;
                            }
                        }
                    }
                }

            }
            catch
            {
                // in case syntax error
            }
            return returnDict;
        }


        /// <summary>
        /// A closing ']' or ')' closes the innermost open pair whatever its kind. Other characters
        /// are ignored.
        /// </summary>
        private void FillNestingControllers(char separator, int separatorPosition)
        {
            if (separator == '(')
            {
                AddNesting(separatorPosition, NestingPair.predType.bracket);
            }
            else if (separator == '[')
            {
                AddNesting(separatorPosition, NestingPair.predType.predicate);
            }
            else if (separator == ']')
            {
                CompleteNesting(separatorPosition);
            }
            else if (separator == ')')
            {
                CompleteNesting(separatorPosition);
            }
        }



        /// <summary>
        /// Adds nesting to control the 'nesting pair pushes' and 'pops'. Eg with
        /// the string [//path1[sorg2[path2[srok, then we want to push on the end of 
        /// the stack 3 nested pairs. After the first has ended, well remove that and the
        /// rest will be left on the stack. 
        /// </summary>
        /// <param name="startPos"></param>
        public void AddNesting(int startPos, NestingPair.predType pairType)
        {
            // Needs this.xpath to be set already. For bracket pairs it also needs xpe.
            NestingPair curNestPair = new NestingPair(startPos, this.pairCounter, pairType);
            
            // do the check here whether it's a predicate or a bracket
            // to see if this is part of a function or not
            bool isAlpha = false;
            if (pairType == NestingPair.predType.bracket)
            {
                string strBeforeBrac;
                if (startPos > 0)
                {
                    strBeforeBrac = xpath.Substring(startPos - 1, 1);
                    // A letter straight before '(' marks the bracket as a function call.
                    if (Regex.IsMatch(strBeforeBrac, "[a-zA-Z]"))
                    {
                        curNestPair.isFunction = true;
                    }   
                }

                string strTemp = xpath.Remove(startPos);
                int lastSlashPos = xpe.GetLastCharPos(strTemp, '/');
                int lastSqBracketPos = xpe.GetLastCharPos(strTemp, '[');
                string strTemp2 = strTemp.TrimEnd();
                if (strTemp2.Length > 0)
                {
                    if (strTemp2[strTemp2.Length - 1] == '[')
                    {
                        isAlpha = true;
                        // A bracket opened straight after '[' gets no function start.
                        curNestPair.FunctionPos = -1;
                    }
                    else if (strTemp2[strTemp2.Length - 1] == '/')
                    {
                        curNestPair.FunctionPos = lastSlashPos + 1;
                    }
                }
                // Only whitespace before the bracket means the function starts at 0.
                if (!isAlpha && strTemp.TrimStart() == "")
                {
                    curNestPair.FunctionPos = 0;
                }
                else
                {
                    if (lastSqBracketPos > lastSlashPos)
                    {
                        lastSlashPos = lastSqBracketPos;
                    }
                    if (lastSlashPos > -1)
                    {
                        strTemp = strTemp.Substring(lastSlashPos + 1);
                    }
                    // The text after the last '/' or '[' must be entirely a name. For "a/count("
                    // the name is "count", so FunctionPos is 2.
                    Match m = Regex.Match(strTemp, "[a-zA-Z\\-]+\\Z");
                    if (m.Success && m.Length == strTemp.Length)
                    {
                        curNestPair.FunctionPos = lastSlashPos+1;
                    }
                }
            }
                    
            // The pair keeps the counter value from before this increment and is appended to
            // nestedPairs, so pair n sits at index n.
            this.pairCounter++;
            if (nestStack.Count > 0)
            {
                // The innermost open pair becomes the parent. The top pair guarantees there is one
                // after construction.
                NestingPair npPre = nestStack.Peek();
                npPre.AddNesting(curNestPair);
                nestedPairs.RemoveAt(npPre.position);
                nestedPairs.Insert(npPre.position, npPre);
            }
            this.nestStack.Push(curNestPair);
            this.nestedPairs.Add(curNestPair);
        }

        public int GetLastUnmatchedStart(NestingPair.predType typeOfBracket)
        {
            return GetLastUnmatchedStart(xpath.Length - 1, typeOfBracket);
        }

        /// <summary>
        /// Scans newest first and returns the start of the latest open pair of the requested kind,
        /// or -1.
        /// </summary>
        public int GetLastUnmatchedStart(int upperLimit, NestingPair.predType typeOfBracket)
        {
            int returnValue = -1;
            for (int i = nestedPairs.Count - 1; i > -1; i--)
            {
                NestingPair np = (NestingPair)nestedPairs[i];
                // Pairs reaching the limit stop the scan. A limit of 0 or below disables this
                // check.
                if (upperLimit > 0 && (np.End >= upperLimit || np.Start > upperLimit))
                {
                    // Now we just get the last predicate
                    // theory is that this is the latest, and so the correct one to close
                    break;
                }
                if (typeOfBracket == NestingPair.predType.any && !np.IsComplete)
                {
                    returnValue = np.Start;
                    break;
                }
                if (!np.IsComplete && np.PairType == typeOfBracket)
                {
                    returnValue = np.Start;
                    break;
                }
            }
            return returnValue;
        }

        public int GetFirstUnmatchedStart(NestingPair.predType typeOfBracket)
        {
            return GetFirstUnmatchedStart(-1, typeOfBracket);
        }

        /// <summary>
        /// Scans oldest first. A lowerLimit of 0 or below disables the limit.
        /// </summary>
        public int GetFirstUnmatchedStart(int lowerLimit, NestingPair.predType typeOfBracket)
        {
            int returnValue = -1;

            for (int i = 0; i < nestedPairs.Count; i++)
            {
                NestingPair np = (NestingPair)nestedPairs[i];

                // if the start is before the limit
                if (lowerLimit > 0 && np.Start < lowerLimit) continue;

                if (!np.IsComplete && np.PairType == typeOfBracket || 
                        !np.IsComplete && typeOfBracket == NestingPair.predType.any)
                {
                    // if it's a bracket it might be a function, so we should open
                    // the section before
                    if (typeOfBracket == NestingPair.predType.bracket)
                    {
                        // Only brackets at position 3 or later qualify, because the three
                        // characters ending at the bracket must match RegFunctionName.
                        if (np.Start > 2)
                        {
                            string strBeforePos = xpath.Substring(np.Start - 2, 3);


                            if (xpe.RegFunctionName.IsMatch(strBeforePos))
                            {
                                returnValue = np.Start;
                                break;
                            }
                        }
                    }
                    else
                    {
                        returnValue = np.Start;
                        break;
                    }
                }
                
            }
            return returnValue;
        }
        
        

        /// <summary>
        /// True when the slash at or after pairStart opens a new path rather than a step. For
        /// "a[//b" and pairStart 1, '[' is followed by '/', so the result is true. Position 0 is
        /// never treated as absolute.
        /// </summary>
        private bool CheckAbsolute(int pairStart)
        {
            bool vertexSelect = false;
            if (pairStart == 0)
            {
                return vertexSelect;
            }
            if (pairStart + 1 < xpath.Length)
            {
                if (xpath[pairStart + 1] == '/')
                {
                    string str = xpath[pairStart].ToString();
                    // The character before the slash must not be one that can end a step, such as
                    // a letter, digit, closing bracket, dot or non-ASCII character.
                    if (!Regex.IsMatch(str,
                        "[a-zA-Z0-9-\\]\\)\\.]|[^\\x00-\\x7F]"))
                    {
                        vertexSelect = true;
                    }
                }
            }
            else if (pairStart + 1 == xpath.Length) 
            {
                // At the last index the slash itself is checked, against the character before it.
                if (xpath[pairStart] == '/')
                {
                    string str = xpath[pairStart-1].ToString();
                    if (!Regex.IsMatch(str,
                        "[a-zA-Z0-9-\\]\\)\\.]|[^\\x00-\\x7F]"))
                    {
                        vertexSelect = true;
                    }
                }
            }

            return vertexSelect;
        }

        private int TestIsSlash(int curPos)
        {
            int returnPos = -1;
            if (curPos + 2 < xpath.Length & curPos > 1)
            {
                // we don't have to do this for whole xpath - when there are 2 nested pairs
                // can just test that one
                string currentxpath = xpath.Remove(curPos);
                Match m = Regex.Match(currentxpath, @"^/s*//");
                if (m.Length > 0)
                {
                    returnPos = m.Index + m.Length;
                }
            }
            return returnPos;
        }


        /// <summary>
        /// Creates the list of nested nodes that need to be checked as to whether
        /// they need completing or not.
        /// </summary>
        /// <returns></returns>
        private ArrayList CreateCompleterNodeList()
        {
            // Lists the pairs that may need part of their text cut. ErasePos marks where a cut
            // starts.
            ArrayList completeList = new ArrayList();
            for (int i = 0; i < nestedPairs.Count; i++)
            {
                NestingPair np2 = (NestingPair)nestedPairs[i];
                if (np2.PairType == NestingPair.predType.top)
                {
                    // the top level predicate is not ignored in the completion checking
                    np2.ErasePos = 0;
                    completeList.Add(np2);
                }
                else if (np2.Start == 0 && !np2.IsComplete ||
                    np2.PairType == NestingPair.predType.predicate && 
                    !np2.IsComplete || np2.FunctionPos > 0 && !np2.IsComplete ||
                    np2.LastOpPosition > -1)
                {
                    // incomplete pair, so need to fill something in, at
                    // either the start bracket, or at a forward slash
                    // position

                    // any predicates not matched are erased completely
                    if (np2.PairType == NestingPair.predType.predicate)
                    {
                        // With an operator inside the predicate, the cut starts just after '['.
                        // Otherwise ErasePos takes LastOpPosition, which is -1 when no operator
                        // was found, and the cut is deferred in ChangeIncompletePredicates.
                        if (np2.Start > np2.LastOpPosition)
                        {
                            np2.ErasePos = np2.LastOpPosition;
                        }
                        else
                        {
                            np2.ErasePos = np2.Start + 1;
                        }
                    }
                    else if (np2.PairType == NestingPair.predType.bracket)
                    {
                        // if it's a bracket that has finished it might be
                        // only a bracket, or it might be a function which could
                        // need reopening in a different statement.
                        np2.ErasePos = np2.FunctionPos;
                    }
                    completeList.Add(np2);
                }
                else if (!np2.IsComplete && this.CheckAbsolute(np2.Start))
                {
                    // this deals with the situation where there is an absolute
                    // path, and a predicate, but both are unmatched
                    completeList.Add(np2);
                }
            }
            return completeList;
        }

        /// <summary>
        /// Returns 1 when the span is bounded by slashes on both sides, so the cut shifts one left
        /// and one slash remains. In "x/ab/c" with checkPos 2 and length 3, Remove(1, 3) gives
        /// "x/c" rather than "x//c".
        /// </summary>
        public int AdjustForDoubleSlash(int checkPos, int length)
        {
            // this bit is in place to fix problems created by constantly opening and closing
            // test handles, but erasing the wrong spots. Sometimes it gets slashslash, and
            // sometimes just slash.
            int returnVal = 0;
            if (checkPos > 0 && length > 0)
            {
                if (xpath[checkPos-1] == '/' && xpath[checkPos-1 + length] == '/')
                {
                    returnVal = 1;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Runs CheckPairsForwards first, which rewrites open '[' and '(' in place and sets
        /// operator positions. Candidates are then handled from the newest back to the top pair.
        /// Several branches cut the head of the path and return at once.
        /// </summary>
        public void ChangeIncompletePredicates()
        {
            // could be for /node[test-pred and path[test-pred - ie pair up predicates from outside
            // and also for /node[test-pred//path[test-pred - ie pair up bracket types too (could have to be aware of quotes as well so
            // as to not get baffled by //node[child::node='//nood/']

            this.CheckPairsForwards();
            ArrayList completeList = this.CreateCompleterNodeList();
            int functionPos = -1;
            int cntr;
            for (int i = completeList.Count - 1; i > -1; i--)
            {
                string strChop;
                NestingPair np2 = (NestingPair)completeList[i];

                // The newest function bracket seen sets the lowest start for the next cut, so the
                // cut reaches past its '('.
                if (np2.isFunction && functionPos < 0)
                {
                    functionPos = np2.Start + 1;
                }

                // only if this is after
                // cachedOpPosition and cachedNp already set have we got to go down the
                // cachedOpPositon road
                if (cachedOpPosition > -1 && np2.ErasePos > -1)
                {
                    // A deferred operator position from a later pair is cut back to this pair's
                    // ErasePos.
                    strChop = xpath.Substring(np2.ErasePos, cachedOpPosition - np2.ErasePos);
                    cntr = this.AdjustForDoubleSlash(np2.ErasePos, cachedOpPosition - np2.ErasePos);
                    xpath = xpath.Remove(np2.ErasePos - cntr, cachedOpPosition - np2.ErasePos);
                    functionPos = -1;
                    cachedOpPosition = -1;
                }
                else if (cachedOpPosition > -1 && 
                    cachedNp.PairType == NestingPair.predType.bracket && 
                    np2.PairType == NestingPair.predType.predicate)
                {
                    // special case: a predicate containing a bracket with no operators
                    // in it (such as a function call) will automatically open with the bracket too
                    // so need to remove it
                    int cPos = np2.Start + 1;
                    // A predicate holding only a bracket would reopen with that bracket, so the
                    // cut starts just after '['.
                    strChop = xpath.Substring(cPos, cachedOpPosition - cPos);
                    cntr = this.AdjustForDoubleSlash(np2.ErasePos, cachedOpPosition - cPos);
                    xpath = xpath.Remove(cPos -cntr, cachedOpPosition - cPos);
                    functionPos = -1;
                    cachedOpPosition = -1;
                }
                else
                {
                    // restore the start position, after checking for functions etc
                    // if we've been in a function (start position > -1) and then come to something with an operator,
                    // then we're out of that line and it can start now, rather than at the position of the function
                    int slashEnd = np2.LastOpPosition;
                    // A pending function start overrides an earlier operator position.
                    if (functionPos > slashEnd)
                    {
                        slashEnd = functionPos;
                    }
                    if (slashEnd > 0)
                    {
                        // if unmatched start char is a slash, then erase the start bracket
                        if (this.CheckAbsolute(slashEnd))
                        {
                            // An absolute path starting here makes everything before it
                            // irrelevant.
                            xpath = xpath.Substring(slashEnd);
                            return;
                        }
                        if (np2.ErasePos > -1)
                        {
                            
                            strChop = xpath.Substring(np2.ErasePos, slashEnd - np2.ErasePos);
                            cntr = this.AdjustForDoubleSlash(np2.ErasePos, slashEnd - np2.ErasePos);
                            xpath = xpath.Remove(np2.ErasePos - cntr, slashEnd - np2.ErasePos);
                            // A cut that reached the start of the path leaves nothing earlier to
                            // process.
                            if (np2.ErasePos == 0)
                            {
                                return;
                            }
                            functionPos = -1;
                        }
                        else
                        {
                            // cache it for the normal situation where we don't have an
                            // ErasePos set - that comes in after
                            if (cachedOpPosition < 0)
                            {
                                // With no ErasePos, only the first operator position is kept until
                                // a pair with an ErasePos arrives.
                                cachedOpPosition = slashEnd;
                                cachedNp = np2;
                            }
                        }
                    }
                    else if (np2.FunctionPos == 0 || this.CheckAbsolute(np2.Start))
                    {
                        // if the bracket is unmatched, has no operators, and it's a function
                        // can just erase it. This will help get rid of erroneous predicates
                        strChop = xpath.Substring(0, np2.Start + 1);
                        // An open bracket or absolute pair with no operators is dropped together
                        // with everything before it.
                        xpath = xpath.Substring(np2.Start + 1);
                        return;
                    }
                }

                // if not falling into the if statement to erase, should check whether still could be
                // needing to erase, because there are 2 predicates in a row and none of them have been
                // checked yet. Only erase brace if the next one is not an incomplete predicate
                // after checking the predicate position.
                int checkStart = np2.Start;
                // Two open predicates in a row: an absolute predicate with no operator after its
                // start is dropped along with the text before it.
                if (this.CheckAbsolute(checkStart))
                {
                    // ok - here we have a predicate, not complete, but located at an absolute beginning of a path
                    // if this predicate is not registered at eraselevels or operators, 
                    if (!(np2.LastOpPosition > checkStart))
                    {
                        xpath = xpath.Substring(checkStart + 1);
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// Checks the pairs forwards to see whether closing braces are in the correct 
        /// position. Closing braces can be after the last operator point, so we have
        /// to take those that are and move them to the next operator position. This
        /// makes sure that the code won't break when a predicate forwards from the 
        /// start of the xpath is closed incorrectly.
        /// </summary>
        /// <returns></returns>
        private void CheckPairsForwards () 
        {
            // cntr matches the pair's index in nestedPairs, which updateOpPosition uses to pick
            // the pair. Complete pairs other than the first are left unchanged.
            int cntr = 0;
            Regex reg = xpe.RegFindLastOperator;

            
            foreach (NestingPair np in nestedPairs)
            {
                if (cntr == 0)
                {
                    updateOpPosition(np, reg, cntr);
                }
                // XmlTurboTester - have to test whether something is a function 
                // as it would be an error to start
                // getting deliberate predicates open in this case.
                else if (np.PairType == NestingPair.predType.predicate && !np.IsComplete)
                {
                    string part1 = xpath.Remove(np.Start);
                    string part2 = xpath.Substring(np.Start + 1);
                    // Each replacement keeps the length unchanged, so stored positions stay valid.
                    // For example, "a[b" becomes "a/b".
                    xpath = part1 + '/' + part2;
                    updateOpPosition(np, reg, cntr);
                }
                else if (np.PairType == NestingPair.predType.bracket && !np.IsComplete)
                {
                    string part1 = xpath.Remove(np.Start);
                    string part2 = xpath.Substring(np.Start + 1);
                    // An open bracket becomes a space. For example, "count(x" becomes "count x".
                    xpath = part1 + ' ' + part2;
                    updateOpPosition(np, reg, cntr);
                    if (!np.isFunction && np.Start != 0)
                    {
                        // erase because doesn't have any operators inside it 
                        // XmlTurboTester: may create an error when the bracket
                        // is part of a function name
                        if (np.LastOpPosition == np.Start)
                        {
                            // A plain bracket whose only "operator" is its own start is treated as
                            // having none.
                            np.LastOpPosition = -1;
                        }
                    }

                }

                cntr++;
            }
        }

        private void updateOpPosition(NestingPair np, Regex reg, int index)
        {
            // Have to fix this so that there is no penalty for using something
            // like 'if(unapproved_learning_statement) then true() else true()'
            // braces are closing mismatched, but we shouldn't include the if statement
            // in the filling - it's only a bracket. Solution, if it starts with
            // if ( then it should be the first pair, so can't be helped being
            // at the start anyway

            // make sure that braces are included now
            int pos, matchLength;
            int endPosition = xpath.Length;
            // The search stops at the next unmatched opening after this pair. The last pair
            // searches to the end of the path.
            if (index + 1 < nestedPairs.Count)
            {
                endPosition = GetFirstUnmatchedStart(np.Start + 1, NestingPair.predType.any);
            }
            pos = GetLastNonPredMatch(reg, endPosition, out matchLength, index);
            int throwaway;
            int ifPos = this.GetLastNonPredMatch("if", endPosition, out throwaway, index);
            // An "if(" after the last operator counts as the operator, so text after "if (" starts
            // the path.
            if (ifPos > -1 && ifPos > pos)
            {
                // check whether it is a function if statement 'if('
                Match m2 = Regex.Match(xpath.Substring(ifPos), @"^\s*if\s*\(");
                if (m2.Length > 0)
                {
                    // this will be the position of the 'if '
                    matchLength = m2.Length;
                    pos = ifPos;
                }
            }

            // A bracket with no operator inside it uses its own start.
            if (np.PairType == NestingPair.predType.bracket && pos < np.Start)
            {
                np.LastOpPosition = np.Start;
            }
            else if (pos >= np.Start)
            {
                // Points just past the operator. A match at 4 with length 1 gives 5.
                np.LastOpPosition = pos + matchLength;
            }
        }


        /// <summary>
        /// Closes the innermost open pair at endVal.
        /// </summary>
        public void CompleteNesting(int endVal)
        {
            if (nestStack.Count > 0)
            {
                NestingPair np = nestStack.Pop();
                np.End = endVal;
                // An unmatched closing bracket pops the top pair. The top pair is pushed back, and
                // its End moves to that position.
                if (nestStack.Count == 0)
                {
                    nestStack.Push(np);
                }
                nestedPairs.RemoveAt(np.position);
                nestedPairs.Insert(np.position, np);
            }
        }
    }

}
