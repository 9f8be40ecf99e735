/*
 * Loads an XML file into the editor, records parse and validation errors, and maps positions in
 * the rich text box to nodes and to the element tree. LoadXmlFile resets the editor and reads the
 * file through XmlHandler. It colours the text, then parses the displayed text with a checking
 * reader; the parse runs a second time if a missing DTD was added. It then fills the tree and
 * context, restores the saved caret and scroll, and can run XSD validation. Errors go through
 * RecordXmlTypeException and GetParseError into currentXmlParseError and
 * ExprHandler.XmlErrorTable, which the error grid shows. HandleSelectionChange finds the element
 * that holds the caret or a node index, and UpNodePointerList with GetEditTreeNode finds that
 * element's tree node.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Text;


namespace XmlTester
{
    public partial class XmlEditor
    {
        /// <summary>
        /// Returns the collected error text, or "" when loading and checking found nothing. An
        /// empty filePath only blanks the editor. Two goto labels allow one retry each: checkAgain
        /// reruns initialisation if colouring throws, and reloadReaderAfterDownloadingMissingDtd
        /// parses again after a missing DTD reference was appended.
        /// </summary>
        public string LoadXmlFile(string filePath, AppContext appContext, List<string> pathList, int sflexNum, FlexPath.SlimFlex.XPathType xpType, LoadXmlType typeOfLoad = LoadXmlType.NewFile)
        {
            // initialising stays true for the whole load and is reset on both exit paths, in the
            // blank-file branch and after the error handling.
            initialising = true;
            realSelectionChangeOnly = true;

            this.currentXmlParseError = null;
            string sourceText = "";
            xForm.ElementMarkerVisible = false;
            // Undo and redo history belongs to the previous document, so both are emptied before
            // any new text arrives.
            undoStack.Clear();
            ClearRedoStack();
            multiLineIndentOffset = 0;

            xmlNamespaces = new XmlNamespaces();
            string errorMessages = "";
            int lastStage = 0;

            // The blank-path branch returns before freezeControl is called, so it has no matching
            // unFreezeControl to make.
            if (filePath == "") // blank out existing file
            {
                if (richTextBox1 != null)
                    richTextBox1.Text = "";
                if (this.sFlex != null)
                    this.sFlex.ClearControls();
                loadedFilePath = "";
                if (xForm != null)
                    if (sflexNum == 1)
                        xForm.Panel2InputToggled();

                initialising = false;
                return "";
            }

            // Freezes the form so the many updates below do not repaint one by one; it is matched
            // by unFreezeControl near the end, after every catch has run.
            FlexPath.SlimFlex.freezeControl(this.xForm);

            // These two flags make sure that each retry label is jumped to at most once per call.
            bool alreadyCorrectedRootNamespace = false;
            bool alreadyCorrectedDtdPath = false;

            // store end selection for last selected document
            if (richTextBox1 != null)
                if (loadedFilePath != null)
                    if (this.LoadedFilePath != string.Empty)
                    {
                        // Stores the caret, both selection stacks and the scroll position under
                        // the path of the file being left, so that InitSelectionStacks can give
                        // them back when that file is shown again.
                        XmlFileInfo.FileData fd = frmMainLocal.OpenedFileInfo.Add(loadedFilePath);
                        fd.SelectionStart = richTextBox1.SelectionStart;
                        fd.PreviousSelections = selStack;
                        fd.NextSelections = prevSelStack;
                        fd.ScrollPosition = RtbCalls.GetScrollPosition(richTextBox1);
                    }




        // Target of the single retry after a colouring failure, so the editor and the sFlex
        // controls are set up again from scratch.
        checkAgain:
            InitialiseEditor(xForm, sflexNum, xpType);
            sFlex.ClearControls();

            xForm.Cursor = Cursors.WaitCursor;

            xh = null;
            // Starts from the main form's DTD reference text and gains one line for each missing
            // DTD that handleMissingDtdException accepts.
            StringBuilder appendedDtdDefinitions = new StringBuilder(frmMainLocal.DtdRefText);

            try
            {
                lastStage = 0;
                xForm.DisableGrids = true;
                xh = new XmlHandler(appContext, pathList);

                XmlReader quickReader = null;
                sFlex.Xhandler1 = xh;
                sFlex.ExprHandler.InitialiseXmlErrorTable();
                dtdListAddition = 0;
                Exception quickReaderEx;
                // A read failure is returned through quickReaderEx rather than thrown. It is
                // rethrown inside the inner try below, so an XmlException reaches the inner catch
                // and any other type reaches the outer catches.
                string fileText = xh.GetQuickStringFromFile(filePath, frmMainLocal, out quickReaderEx);
                // Carriage returns are removed so that every line ends with a single LF;
                // GetParseError counts lines by character 10, and its offsets must match this
                // text.
                fileText = fileText.Replace("\r", "");

                xmlColorer.UpdateNamespacesRequest = true;
                xmlPreserveWhitespace = xForm.PreserveWhiteSpaceOption;
                try
                {
                    // If colouring throws the first time, control jumps back to checkAgain; a
                    // second failure is ignored and the load carries on with whatever text the box
                    // holds.
                    xmlColorer.UpdateRichTextBox(fileText, true);
                }
                catch (Exception exc)
                {
                    if (alreadyCorrectedRootNamespace == false)
                    {
                        alreadyCorrectedRootNamespace = true;
                        goto checkAgain;
                    }
                }
                xmlColorer.UpdateNamespacesRequest = false;
                // The parse works on the text as displayed after colouring, not on fileText, so
                // error lines and columns refer to what the user sees.
                sourceText = richTextBox1.Text;

            // Target of the single re-parse after a missing DTD was added to the reference list.
            reloadReaderAfterDownloadingMissingDtd:

                int xmlErrLine = -1;
                int xmlErrPos = -1;

                string checkEditTreeErrorMessage = "";
                string alternativeText = "";

                try
                {
                    lastStage = 1;
                    // New error lists for each parse pass, so messages from a failed first pass
                    // are not carried into the retry.
                    xh.NewXsdValidationErrorList();
                    xh.NewDtdValidationErrorList();

                    quickReader = xh.GetQuickReaderFromString(filePath,
                frmMainLocal, sourceText, xForm.DtdValidateOption);

                    // A new resolver is made for each pass; CheckXmlReader fills it, and it is
                    // then shared with SFlex.
                    dtdEntityResolver = new Dictionary<string, string>();
                    if (quickReaderEx == null)
                    {
                        xh.EnableChecker = true;
                        xh.CheckXmlReader(quickReader, dtdEntityResolver, false, xmlNamespaces, xmlColorer);
                        checkEditRootNamespace = xh.CheckEditRootNamespace;


                        SFlex.DtdEntityResolver = dtdEntityResolver;
                        dtdListAddition = 0;
                        // The validation text is kept apart and is used only if no XmlException
                        // was raised on this pass.
                        checkEditTreeErrorMessage = CheckValidationErrors(true);
                    }
                    else
                        throw quickReaderEx;
                }
                catch (System.Xml.XmlException xe)
                {
                    // lastStage is 1 here, which tells the reader that the fault arose while
                    // parsing, not while building the tree.
                    errorMessages += "Xml exception at: " + lastStage + " - " + xe.Message;
                    xmlErrLine = xe.LineNumber;
                    xmlErrPos = xe.LinePosition;

                    // When the exception is accepted as a missing DTD, the count goes up and the
                    // extended reference text is passed to the main form. Otherwise the exception
                    // is written to the error table as it stands.
                    if (xh.handleMissingDtdException(xe))
                    {
                        dtdListAddition++;
                        appendedDtdDefinitions.Append(xh.AppendedDtdLine());
                        frmMainLocal.UpdateReferenceList(appendedDtdDefinitions.ToString());
                    }
                    else
                        RecordXmlTypeException(xe);


                }

                // Parses again only when 1 to 19 DTD lines were added and no earlier retry took
                // place. errorMessages is cleared so that the first pass's failure is not
                // reported. Example: pass one misses a DTD and the count becomes 1, so the code
                // retries; if pass two also fails, the flag stops a third pass.
                if (dtdListAddition > 0 && dtdListAddition < 20 && alreadyCorrectedDtdPath == false)
                {
                    alreadyCorrectedDtdPath = true;
                    errorMessages = "";
                    goto reloadReaderAfterDownloadingMissingDtd;
                }



                if (errorMessages != "")
                {
                    // The error offset is worked out from the exception's line and column in the
                    // displayed text. Its message is the whole text collected so far, which
                    // replaces any message RecordXmlTypeException set.
                    XmlParseError xpe = GetErrorPosDetails(xmlErrLine, xmlErrPos);
                    xpe.Message = errorMessages;
                    this.currentXmlParseError = xpe;
                    xForm.SetXmlErrorButtonVisible(XmlForm.XmlErrorType.XML);
                }
                else
                {
                    // With no parse exception, the result becomes the validation text from
                    // CheckValidationErrors.
                    errorMessages = checkEditTreeErrorMessage;
                    if (checkEditTreeErrorMessage == string.Empty)
                        errorMessages = alternativeText;
                }

                lastStage = 2;
                // Builds the element tree from the coloured node list to depth 2; deeper levels
                // are added later by ExpandTreeNode.
                xmlColorer.ShowTree(xForm.ElementTree, 2);

                lastStage = 3;

                this.CurrentFont = new KeyValuePair<FlexPath.RtfFormatter.RtfFont, int>(Form1.XmlEditorFontType, Form1.XmlEditorFontSize);

                if (sflexNum == 1 || sflexNum == 2)
                {
                    xmlNamespaces.ExternalRootNamespace = "";
                }
                else
                {
                    xmlNamespaces.ExternalRootNamespace = "";
                }

                lastStage = 4;

                lastStage = 5;
                xForm.ExpandTreeNodesToDefault();
                string contextText = "";

                lastStage = 6;
                sFlex.SourceXmlFilePath = filePath;
                xForm.UpdateFileLabel(filePath);
                // The context is set up in both cases; when there are errors, the error grid is
                // also reset for XML.
                if (errorMessages == "")
                {
                    this.currentXmlParseError = null;
                    sFlex.InitializeContext(this, contextText);
                }
                else
                {
                    sFlex.InitializeContext(this, contextText);
                    xForm.ResetErrorGridForXml();
                }

                lastStage = 8;
                bool isXmlError = false;
                // Variables are cleared only for a well-formedness error of type XML, not for DTD
                // or XSLT errors.
                if (this.currentXmlParseError != null)
                    isXmlError = this.currentXmlParseError.ErrorType == XmlForm.XmlErrorType.XML;
                if (isXmlError)
                    sFlex.ClearVariables();

            }
            catch (System.Xml.XmlException xe)
            {

                // A parse failure outside the inner try is written to the error table, and its
                // message is appended with the stage at which it happened.
                RecordXmlTypeException(xe);

                loadedFilePath = "";
                errorMessages += "Xml exception at: " + lastStage + " - " + xe.Message;
                loadedFilePath = "";
            }
            catch (System.Xml.Schema.XmlSchemaException xso)
            {
                // Schema exceptions are recorded as DTD-type errors by RecordXmlTypeException.
                errorMessages += xso.Message;
                this.RecordXmlTypeException(xso);

                loadedFilePath = "";

            }
            catch (Exception exs)
            {
                errorMessages += "Error loading XML at stage: " + lastStage + " " + exs.Message;

                // A general failure has no usable position, so the error marks offset 0 with
                // length 0. The table gets a single row with line and column 0.
                XmlParseError xpe = new XmlParseError(0, 0, 0, 0);
                xpe.Message = errorMessages;
                this.currentXmlParseError = xpe;

                ExprHandler.XmlErrorTable.BeginLoadData();
                ExprHandler.XmlErrorTable.Rows.Clear();
                ExprHandler.XmlErrorTable.Rows.Add(new object[] {
                    exs.Message,
                    0, 0,
                    filePath,
                    Path.GetFileName(filePath)
                    });




                ExprHandler.XmlErrorTable.EndLoadData();

                loadedFilePath = "";
            }


            // Runs after every outcome. Clearing the XSLT-output flag makes schema lookups use the
            // normal schema set unless the editor is an XSLT editor.
            loadedFilePath = filePath;
            this.isLoadFileFromXsltOutput = false;
            SFlex.FillFreshNodeList();

            if (sflexNum == 1)
            {
                xForm.Panel2InputToggled();
            }

            initialising = false;

            // When saved data exists for this path, the caret is restored first.
            // HandleSelectionChange then syncs the tree before the scroll position is put back, so
            // the stored scroll is the one left in place.
            XmlFileInfo.FileData NewFile
                    = InitSelectionStacks(loadedFilePath);
            if (NewFile != null)
            {
                Point scrollpos = NewFile.ScrollPosition;
                richTextBox1.SelectionStart = NewFile.SelectionStart;
                HandleSelectionChange(false);
                RtbCalls.SetScrollPosition(richTextBox1, ref scrollpos);
            }

            FlexPath.SlimFlex.unFreezeControl(this.xForm);
            xForm.Refresh();
            // A freshly loaded document counts as saved, and the main form is told so.
            SetXmlIsSaved(true);

            XmlIsRefreshed = true;
            frmMainLocal.IndicateXmlFileSaved(this);
            xForm.DisableGrids = false;

            xForm.Cursor = Cursors.Default;


            // XSD validation runs only when the option is on and nothing earlier failed. Any
            // exception thrown inside it leaves errorMessages at "".
            if (errorMessages == string.Empty)
                if (xForm.XmlSchemaValidateOption == true)
                    try
                    {
                        XmlReader testM = xh.GetXsdValidatingReaderFromString(filePath,
                            frmMainLocal, sourceText, GetXmlSchemaSetFromMainForm());
                        xh.CheckXsdFile(testM);
                        errorMessages = CheckValidationErrors(false);
                    }
                    catch
                    {
                    }

            // Any error shows the message and the marker; no errors hides the error button and the
            // grid.
            if (errorMessages != "")
            {
                xForm.ShowAnyXmlErrorMessage(true);
                ShowErrorMarker(false);
            }
            else
            {
                xForm.SetXmlErrorButtonVisible(XmlForm.XmlErrorType.None);
                xForm.HideErrorGrid();
            }
            return errorMessages;
        }

        /// <summary>
        /// Takes either an XmlSchemaException, recorded as a DTD error with its Source as the path,
        /// or else casts to XmlException, recorded as an XML error with its SourceUri; any other
        /// exception type fails the cast. The error table is replaced by a single row of message,
        /// line, column, path and file name.
        /// </summary>
        private void RecordXmlTypeException(Exception xso)
        {
            int errorLineNumber;
            int errorLinePos;
            string errorPath;
            XmlForm.XmlErrorType outputErrorType = XmlForm.XmlErrorType.None;
            if (xso is System.Xml.Schema.XmlSchemaException)
            {
                System.Xml.Schema.XmlSchemaException schemaError = (System.Xml.Schema.XmlSchemaException)xso;
                errorLineNumber = schemaError.LineNumber;
                errorLinePos = schemaError.LinePosition;
                outputErrorType = XmlForm.XmlErrorType.DTD;
                errorPath = schemaError.Source;
            }
            else
            {
                System.Xml.XmlException xmlError = (System.Xml.XmlException)xso;
                errorLineNumber = xmlError.LineNumber;
                errorLinePos = xmlError.LinePosition;
                outputErrorType = XmlForm.XmlErrorType.XML;
                errorPath = xmlError.SourceUri;
            }

            // Converts the one-based line and column into an offset and a highlight length within
            // the displayed text.
            XmlParseError xpe = GetErrorPosDetails(errorLineNumber, errorLinePos);

            xpe.Message = xso.Message;
            this.currentXmlParseError = xpe;
            xForm.SetXmlErrorButtonVisible(outputErrorType);


            ExprHandler.XmlErrorTable.BeginLoadData();
            ExprHandler.XmlErrorTable.Rows.Clear();
            ExprHandler.XmlErrorTable.Rows.Add(new object[] { 
                        xso.Message, 
                        errorLineNumber, 
                        errorLinePos, 
                        errorPath,
                        Path.GetFileName(errorPath)
            });

            ExprHandler.XmlErrorTable.EndLoadData();
            xForm.ResetErrorGridForXml();
        }


        /// <summary>
        /// Replaces the error table with one row for a given parse error. The column is written as
        /// -1, and the file name column stays "" when the error has no source URI.
        /// </summary>
        private void AddXmlError(XmlParseError inParseError)
        {
            ExprHandler.XmlErrorTable.BeginLoadData();
            ExprHandler.XmlErrorTable.Rows.Clear();
            string filename = "";
            if (inParseError.ErrorSourceUri != string.Empty)
                filename = Path.GetFileName(inParseError.ErrorSourceUri);

            ExprHandler.XmlErrorTable.Rows.Add(new object[] { 
                                inParseError.Message, 
                                inParseError.LineNum, 
                                -1, 
                                inParseError.ErrorSourceUri,
                                filename
            });

            ExprHandler.XmlErrorTable.EndLoadData();
            xForm.ResetErrorGridForXml();
        }


        public XmlParseError CurrentXmlParseError
        {
            get
            {
                return this.currentXmlParseError;
            }
        }


        /// <summary>
        /// Removes the current error and shows the XSLT button again.
        /// </summary>
        public void ResetXsltCompileError()
        {
            currentXmlParseError = null;
            xForm.SetXsltButtonVisible(true);
        }


        /// <summary>
        /// The offset is computed against the editor's current text, typed as XSLT, and the marker
        /// is shown at once with ShowErrorMarker(true).
        /// </summary>
        public void SetXsltCompileError(int errLineNumber, int errLinePosition, string message)
        {
            XmlForm.XmlErrorType errorType = XmlForm.XmlErrorType.XSLT;
            string alltext = richTextBox1.Text;
            currentXmlParseError = GetParseError(alltext, errLineNumber, errLinePosition);
            currentXmlParseError.ErrorType = errorType;
            currentXmlParseError.Message = message;
            xForm.SetXmlErrorButtonVisible(errorType);
            ShowErrorMarker(true);

        }

        public static XmlParseError GetParseError(string targetText, int errLineNumber, int errLinePosition)
        {
            // work out the overall position into the text

            int lineCount = 1;
            int charIndex = -1;
            int charPos = -1;
            int wordLen = -1;

            int searchStart = 0;

            if (errLineNumber == 1)
            {
                charPos = 0;
            }
            else
            {
                foreach (char c in targetText)
                {
                    if (c == 10)
                    {
                        lineCount++;
                    }
                    else
                        charIndex++;
                    if (lineCount == errLineNumber)
                    {
                        searchStart = charIndex + lineCount;
                        break;
                    }
                }
            }

            charPos = searchStart + (errLinePosition - 1);
            wordLen = 0;

            try
            {
                // At least two characters must remain from charPos. The window is ten characters,
                // or the rest of the text near the end, and counting stops at the first character
                // that is not a letter, digit, '_', ':' or '-'. Example: at "xsl:template>" the
                // ten-character window "xsl:templa" gives a length of 10.
                if (charPos + 1 < targetText.Length && charPos > -1)
                {
                    string subText;
                    if (charPos + 11 < targetText.Length)
                        subText = targetText.Substring(charPos, 10);
                    else
                        subText = targetText.Substring(charPos, targetText.Length - charPos);
                    foreach (char c in subText)
                    {
                        if (char.IsLetterOrDigit(c) || c == '_' || c == ':' || c == '-')
                            wordLen++;
                        else
                            break;
                    }
                }
            }

            catch
            {
            }

            // A zero length, such as an error at '<' or at the end of text, is widened to 2 so
            // that the highlight stays visible.
            if (wordLen == 0)
            {
                wordLen = 2;
            }


            XmlParseError xpe = new XmlParseError(charPos, wordLen, errLineNumber, errLinePosition);
            return xpe;
        }

        /// <summary>
        /// Makes sure a resolver exists and is shared with SFlex before the offset is computed, in
        /// case an error comes before the first parse made one.
        /// </summary>
        private XmlParseError GetErrorPosDetails(int errLineNumber, int errLinePosition)
        {
            string alltext = richTextBox1.Text;

            if (dtdEntityResolver == null)
            {
                dtdEntityResolver = new Dictionary<string, string>();
                SFlex.DtdEntityResolver = dtdEntityResolver;
            }

            return GetParseError(alltext, errLineNumber, errLinePosition);
        }







        /// <summary>
        /// Clears the XPath location box, then shows the message in black regular Arial 10 in place
        /// of the coloured path.
        /// </summary>
        public void ShowMessageInLocationBox(string textMessage)
		{
			float fsize =  this.xForm.XPathLocationBox.SelectionFont.Size;

			this.xForm.XPathLocationBox.Text = "";
			this.xForm.XPathLocationBox.SelectionColor = Color.Black;
			this.xForm.XPathLocationBox.Font = new Font("Arial", 10, FontStyle.Regular);
			this.xForm.XPathLocationBox.Text = textMessage;
		}


        public bool IsLoadFileFromXsltOutput
        {
            get
            {
                return this.isLoadFileFromXsltOutput; // indicates the file was loaded from xslt output, and DTDs should not be validated.
            }
            set
            {
                this.isLoadFileFromXsltOutput = value;
            }
        }

        /// <summary>
        /// Passes the XSLT-output flag so that the main form picks the matching list of schema
        /// URIs.
        /// </summary>
        public List<string[]> GetSchemaUriSetFromMainForm()
        {
            return this.frmMainLocal.GetSchemaUriList(isLoadFileFromXsltOutput);
        }

        /// <summary>
        /// Same as the overload below, without forcing a recompile.
        /// </summary>
        public XmlSchemaSet GetXmlSchemaSetFromMainForm()
        {
            return GetXmlSchemaSetFromMainForm(false);
        }
        /// <summary>
        /// The XSLT schema set is chosen for text loaded from XSLT output and for every XSLT
        /// editor; the substitution group list the main form returns is not used.
        /// </summary>
        public XmlSchemaSet GetXmlSchemaSetFromMainForm(bool forceRecompile)
        {
            Dictionary<XmlQualifiedName, List<XmlSchemaElement>> dummy;
            bool effectiveSchemaSet = this.isLoadFileFromXsltOutput;
            if (this.EditorType == Form1.EditorType.XsltEditor)
                effectiveSchemaSet = true;
            return this.frmMainLocal.InvokeGetSchemaSet(effectiveSchemaSet, forceRecompile, out dummy);
        }

        #region Get Schema Components

        /// <summary>
        /// Returns the same schema set as above, plus the main form's element, attribute and
        /// element-pointer lists for that set. When literal result elements are on and
        /// xsltLiteralResultAttributes is still null, it also fills that field from the schema
        /// whose target namespace is the XSLT namespace. Any exception raised while filling it is
        /// swallowed.
        /// </summary>
        public XmlSchemaSet GetXmlSchemaSetFromMainForm(
            out Dictionary<XmlQualifiedName,List<XmlSchemaElement>> subGroupList,
            out List<XmlSchemaObject> allElements,
            out Dictionary<string, int> allElementPointers,
            out List<XmlSchemaAttribute> allAttributes
            )
        {
            bool effectiveSchemaSet = this.isLoadFileFromXsltOutput;
            if (this.EditorType == Form1.EditorType.XsltEditor)
                effectiveSchemaSet = true;

            XmlSchemaSet resultSet = this.frmMainLocal.InvokeGetSchemaSet(effectiveSchemaSet, false, out subGroupList);
            allElements = this.frmMainLocal.GetXseList(effectiveSchemaSet);
            allAttributes = this.frmMainLocal.GetXsaList(effectiveSchemaSet);
            allElementPointers = frmMainLocal.GetAllElementPointers(effectiveSchemaSet);

            if (this.frmMainLocal.XsltLiteralResultElement)
            {
                try
                {
                    if (xsltLiteralResultAttributes == null)
                        if (frmMainLocal.XsltLiteralResultElement)
                            foreach (XmlSchema xds in resultSet.Schemas())
                                if (xds.TargetNamespace == Form1.xsltNamespace)
                                {

                                    // These four attributes may appear on a literal result element
                                    // in the XSLT namespace. For XSLT 1.0 each is looked up as a
                                    // global attribute of that schema; an entry is null if the
                                    // lookup returns no XmlSchemaAttribute.
                                    string[] attNames = new string[4] { "exclude-result-prefixes", "extension-element-prefixes", "use-attribute-sets", "version" };
                                    if (frmMainLocal.XsltIsVersion1)
                                    {
                                        xsltLiteralResultAttributes = new XmlSchemaAttribute[4];
                                        for (int i = 0; i < 4; i++)
                                        {
                                            XmlQualifiedName fl = new XmlQualifiedName(attNames[i], xds.TargetNamespace);
                                            xsltLiteralResultAttributes[i] = xds.Attributes[fl] as XmlSchemaAttribute;
                                        }
                                    }
                                    else
                                    {
                                        // For later XSLT versions the attributes are copied in
                                        // order from the schema's
                                        // literal-result-element-attributes attribute group.
                                        XmlSchemaAttributeGroup litAttGroup = (XmlSchemaAttributeGroup)xds.AttributeGroups[new XmlQualifiedName("literal-result-element-attributes", Form1.xsltNamespace)];
                                        xsltLiteralResultAttributes = new XmlSchemaAttribute[litAttGroup.Attributes.Count];

                                        int i = 0;
                                        foreach (var litAtt in litAttGroup.Attributes)
                                        {
                                            XmlSchemaAttribute schAtt = (XmlSchemaAttribute)litAtt;
                                            xsltLiteralResultAttributes[i] = schAtt;
                                            i++;
                                        }

                                    }
                                    break;
                                }
                }
                catch (Exception)
                {
                }
            }
            else
                this.xsltLiteralResultAttributes = new XmlSchemaAttribute[0];
            return resultSet;
        }

        #endregion



        public bool IsLocked
        {
            get
            {
                return this.isLocked;
            }
            set
            {
                this.isLocked = value;
            }
        }




        public RichTextBox RichXmlBox
        {
            get
            {
                return richTextBox1;
            }
        }


        /// <summary>
        /// Moves the cached start positions back by adjust characters and restores the selected
        /// text from the copy taken in CacheCurrentSelectionData.
        /// </summary>
        void ResetCachedSelectionData(int adjust)
        {
            currentSelectionStart -= adjust;
            currentSelectionText = currentSelectionTextP;
            prevSelectionStart -= adjust;
        }

        /// <summary>
        /// prevSelectionStart changes only when the caret has moved, so repeated calls at one
        /// position keep the older previous position. The P copies are taken only when debugKey is
        /// 1.
        /// </summary>
        void CacheCurrentSelectionData()
        {
            try
            {// there are two versions because of the way selections can be cancelled when the edit goes through
                if (currentSelectionStart != richTextBox1.SelectionStart)
                    prevSelectionStart = currentSelectionStart;

                currentSelectionStart = richTextBox1.SelectionStart;
                currentSelectionText = richTextBox1.SelectedText;
                if (debugKey == 1)
                {
                    currentSelectionStartP = currentSelectionStart;
                    currentSelectionTextP = currentSelectionText;
                    prevSelectionStartP = prevSelectionStart;
                }
            }
            catch
            { }
        }


        public List<int> SelectedNodePointers
        {
            get
            {
                return this.selectedNodePointers;
            }
        }



        public AllNodes SelectedHoldingElement
        {
            get
            {
                return this.selectedHoldingElement;
            }
            set
            {
                this.selectedHoldingElement = value;
            }
        }

        public int SelectedLineCharPos
        {
            get
            {
                return this.selectedLineCharPos;
            }
        }


        public string CurrentXPathLocation
        {
            get
            {
                return this.currentXPathLocation;
            }
        }


        /// <summary>
        /// Counts the main nodes that come before the first element or empty element. Example: a
        /// declaration, a comment and then the root element give 2. If no element exists, the
        /// result is the count of all main nodes.
        /// </summary>
        public int GetMainIndexForRootNode()
        {
            int result = 0;
            foreach (int pi in xmlColorer.ListAllMainNodes)
            {
                AllNodes.NodeType x = xmlColorer.ListAllNodes[pi].Type;
                if (x == AllNodes.NodeType.Element || x == AllNodes.NodeType.EmptyElement)
                    break;
                result++;
            }
            return result;
        }

        /// <summary>
        /// An element index of 0 is taken as the root element. The path of node pointers is built
        /// from the node upward and reversed so it runs from the root down, then the matching tree
        /// node is found from the top tree node and scrolled into view. If anything throws, null is
        /// returned.
        /// </summary>
        public TreeNode GetTreeNodeFromElementIndex(int elIndex)
        {
            TreeNode resultTreeNode = null;
            if (elIndex == 0)
            {
                elIndex = this.GetMainIndexForRootNode();
            }
            int p = xmlColorer.ListAllMainNodes[elIndex];
            AllNodes al = xmlColorer.ListAllNodes[p];
            try
            {
                List<int> selectedNodePointers = new List<int>();
                UpNodePointerList(ref selectedNodePointers, al);
                selectedNodePointers.Reverse();
                bool addedNodes;
                resultTreeNode = GetEditTreeNode(selectedNodePointers, xForm.ElementTree.Nodes[0], out addedNodes);
                if (resultTreeNode.IsVisible == false)
                    resultTreeNode.EnsureVisible();

                xmlColorer.EndTreeUpdate(this.xForm.ElementTree);
            }
            catch
            {
            }
            return resultTreeNode;
        }

        /// <summary>
        /// With prevSelection true, entries move from selStack to prevSelStack; with false, they
        /// move the other way. If the popped entry is where the caret already is and more entries
        /// remain, it is moved across and the next one is popped, so the step does not land on the
        /// position already shown.
        /// </summary>
        public void ChangeSelectionFromStack(bool prevSelection)
        {
            try
            {
                // try to avoid full evaluation
                realSelectionChangeOnly = true;
                tcSw.Reset();
                tcSw.Start();
                debugBuilderTimeLine("Started Change Selection: ");

                ChangedText selectionData;
                SelectionStack entryStack;
                SelectionStack exitStack;
                if (prevSelection == true)
                {
                    entryStack = selStack;
                    exitStack = prevSelStack;
                }
                else
                {
                    entryStack = prevSelStack;
                    exitStack = selStack;
                }
                selectionData = entryStack.Pop();

                if (richTextBox1.SelectionStart == selectionData.Start && entryStack.Count > 0)
                {
                    exitStack.Push(selectionData);
                    selectionData = entryStack.Pop();
                }
                int foistSelectionStart = selectionData.Start;
                // The box's Tag holds "x" while the caret is moved here and is set back to ""
                // afterwards.
                richTextBox1.Tag = "x";
                richTextBox1.SelectionStart = foistSelectionStart;
                richTextBox1.ScrollToCaret();
                richTextBox1.SelectionStart = selectionData.Start;
                richTextBox1.Tag = "";
                exitStack.Push(selectionData);
                richTextBox1.Focus();
                debugBuilderTimeLine("HandleSelectionChange Start: ");
                // -1 makes HandleSelectionChange find the node from the caret position instead of
                // from a node index.
                this.HandleSelectionChange(-1);
                debugBuilderTimeLine("HandleSelectionChange End: ");

            }
            catch
            {
            }
        }
        public SelectionStack SelStack
        {
            get
            {
                return selStack;
            }
        }

        /// <summary>
        /// Passing -1 as the node index means the node is located from the caret.
        /// </summary>
        public void HandleSelectionChange(bool doInner)
        {
            HandleSelectionChange(doInner, false, -1, true);
        }


        public void HandleSelectionChange(int inNodeIndex)
        {
            HandleSelectionChange(false, false, inNodeIndex, true);
        }

        public List<AllNodes> ListAllNodesXmlC
        {
            get
            {
                return xmlColorer.ListAllNodes;
            }
        }

        public void HandleSelectionChange(bool doInner, bool hideMarkerPanel, int inNodeIndex)
        {
            HandleSelectionChange(doInner, hideMarkerPanel, inNodeIndex, true);
        }

        /// <summary>
        /// When onKeyDownTimer is set, the cached start is used instead of the live caret. doInner
        /// moves the start one character on, so it falls inside the element's tag.
        /// </summary>
        public void HandleSelectionChange(bool doInner, bool hideMarkerPanel, int inNodeIndex, bool initPopulateAttributes)
        {
            int thisSelectionStart = currentSelectionStart;
            if (onKeyDownTimer == false)
                thisSelectionStart = richTextBox1.SelectionStart;

            if (doInner == true)
                thisSelectionStart += 1; // initialise the selstart one character down
            try
            {
                // Pending events are processed first; if key changes are still waiting, the update
                // is dropped, and this check is made again before the tree work.
                Application.DoEvents();
                if (unhandledKeyChangesRemain())
                    return;
                debugBuilderAppendLine(
                    "------ handle selection change ----------");
                debugBuilderAppendLine(
                    "start: " + tcSw.ElapsedMilliseconds);

                this.cachedDragData = new DragData();

                Form1.CurrentXmlEditor = this.xForm; // needs to change
                xForm.EnableCutButton(richTextBox1.SelectionLength != 0);

                bool cancelled;
                int indexOfMain = 0;
                int indexOfSelectedNode;
                // A negative index means lookup by character position; otherwise
                // GetSelectedDetails finds the element around the given node.
                if (inNodeIndex < 0)
                {
                    indexOfMain = xmlColorer.GetIndexFromCharPosition(thisSelectionStart, out indexOfSelectedNode, out cancelled);
                    // A cancelled search leaves all selection state as it was.
                    if (cancelled)
                        return;
                }
                else
                {
                    GetSelectedDetails(inNodeIndex, out indexOfMain, out indexOfSelectedNode);
                }
                debugBuilderAppendLine(
                    "after GetSelectedDetails: " + tcSw.ElapsedMilliseconds);



                if (!onKeyDownTimer)
                    CacheCurrentSelectionData();
                // A negative main index means the caret is not in an element. Positions, the
                // location text, the holding element and the pointer list are cleared, but the
                // selected node is still set when one was found.
                if (indexOfMain < 0)
                {
                    // clear all information
                    selectedLineCharPos = -1;
                    selectedLineCharPosEnd = -1;
                    if (indexOfSelectedNode > -1)
                        this.selectedNode = xmlColorer.ListAllNodes[indexOfSelectedNode];

                    xForm.XPathLocationBox.Text = "";
                    selectedHoldingElement = null;
                    xForm.HideElementMarker();
                    UpdateCommentButtons();
                    ShowElementMarker(hideMarkerPanel);

                    this.initPopulateAttsTimer();

                    if (selectedNodePointers == null)
                        selectedNodePointers = new List<int>();
                    else
                        selectedNodePointers.Clear();
                }
                else
                {
                    AllNodes al = xmlColorer.ListAllNodes[indexOfMain];
                    selectedHoldingElement = al;
                    this.selectedNode = xmlColorer.ListAllNodes[indexOfSelectedNode];
                    selectedLineCharPos = al.Start;
                    selectedLineCharPosEnd = al.End;

                    UpdateCommentButtons();
                    Application.DoEvents();
                    if (unhandledKeyChangesRemain())
                        return;
                    ShowElementMarker(hideMarkerPanel);

                    try
                    {
                        debugBuilderAppendLine(
                            "Before ShowEditTreeNode: " + tcSw.ElapsedMilliseconds);
                        // Nodes inside a comment get no tree selection; the tree is changed only
                        // when a different node is found.
                        if (al.InsideComment == false)
                        {
                            TreeNode tn = this.ShowEditTreeNode(al);
                            debugBuilderAppendLine(
                                "After ShowEditTreeNode: " + tcSw.ElapsedMilliseconds);
                            this.currentTreeNode = tn;
                            if (xForm.ElementTree.SelectedNode != tn)
                            {
                                xForm.ElementTree.SelectedNode = tn;
                                if (tn.IsVisible == false)
                                    tn.EnsureVisible();
                            }
                        }


                    }
                    catch
                    {
                    }

                    xmlColorer.EndTreeUpdate(this.xForm.ElementTree);

                    // Only this branch can skip starting the attribute timer; the branch with no
                    // element above always starts it.
                    if (initPopulateAttributes)
                        this.initPopulateAttsTimer();
                }


                // Not reached on the early returns, so selectionChangeOnly is set only after a
                // full update.
                selectionChangeOnly = true;
            }
            catch
            {
                // Even after a failure the caret data is cached, so the next call compares against
                // the latest position.
                if (!onKeyDownTimer)
                    CacheCurrentSelectionData();
            }
        }


        /// <summary>
        /// Unlike GetTreeNodeFromElementIndex, this stores the root-first path in
        /// selectedNodePointers for other members to read.
        /// </summary>
        public TreeNode ShowEditTreeNode(AllNodes al)
        {
            List<int> selectedNodes = new List<int>();
            UpNodePointerList(ref selectedNodes, al);
            selectedNodes.Reverse();
            selectedNodePointers = selectedNodes;

            bool addedNodes;
            TreeNode resultantNode
                = GetEditTreeNode(selectedNodes, xForm.ElementTree.Nodes[0], out addedNodes);

            return resultantNode;
        }

        /// <summary>
        /// An element or empty element is its own container. For any other node the list is scanned
        /// backwards for the nearest element whose End is past the node's End. Example: a text node
        /// at index 7 ending at 120 and an element at index 4 ending at 300 give a container of 4.
        /// If nothing matches, the container stays the node itself; if the index lookup throws,
        /// both outputs stay -1.
        /// </summary>
        void GetSelectedDetails(int inNodeIndex, out int elementContainerIndex, out int nodeIndex)

        {
            elementContainerIndex = -1;
            nodeIndex = -1;

            try
            {

                AllNodes selected = xmlColorer.ListAllNodes[inNodeIndex];
                if (selected.Type == AllNodes.NodeType.Element || selected.Type == AllNodes.NodeType.EmptyElement)
                {
                    elementContainerIndex = inNodeIndex;
                    nodeIndex = inNodeIndex;
                    return;
                }

                nodeIndex = inNodeIndex;
                int currEnd = selected.End;

                elementContainerIndex = inNodeIndex;
                for (int i = inNodeIndex; i > -1; i--)
                {
                    AllNodes a = xmlColorer.ListAllNodes[i];
                    if (a.Type == AllNodes.NodeType.EmptyElement || a.Type == AllNodes.NodeType.Element)
                        if (a.End > currEnd)
                        {
                            elementContainerIndex = i;
                            break;
                        }
                }
            }
            catch
            { }

        }

        /// <summary>
        /// Adds the node's pointer and then, by recursion, its parents' pointers, giving a list
        /// ordered leaf first that callers reverse. It stops at a negative NodePointer or a
        /// ParentIndex of -1. The check only stops a node that names itself as its own parent.
        /// </summary>
        void UpNodePointerList(ref List<int> tgtList, AllNodes tgtNode)
        {
            if (tgtNode.NodePointer < 0)
                return;

            int current = tgtNode.NodePointer;
            tgtList.Add(current);
            if (tgtNode.ParentIndex > -1)
            {
                // check to ensure there is no cyclical node structure
                AllNodes parentNode = xmlColorer.ListAllNodes[tgtNode.ParentIndex];
                if (parentNode != tgtNode)
                    UpNodePointerList(ref tgtList, xmlColorer.ListAllNodes[tgtNode.ParentIndex]);
            }
        }

        /// <summary>
        /// Fills in tree children two levels below the node's own level.
        /// </summary>
        public void ExpandTreeNode(TreeNode tn)
        {
            xmlColorer.addTreeNode(tn, tn.Level + 2);
        }

        /// <summary>
        /// The tree node's Name holds its index in ListAllNodes. Painting is held off while the
        /// text scrolls, the element's full range is highlighted yellow, and then the caret is set
        /// one character into the start tag, which replaces the selection. The same index is passed
        /// to the selection timer.
        /// </summary>
        public void SelectFromTreeNode(TreeNode tn)
        {
            if (this.xmlColorer.ListAllNodes == null)
                return;

            AllNodes al = xmlColorer.ListAllNodes[Convert.ToInt32(tn.Name)];

            richTextBox1.Tag = "x";
            MyInkedit myInk = (MyInkedit)richTextBox1;
            myInk.InhibitPaint = true;
            FlexPath.SlimFlex.freezeControl(this.richTextBox1);
            sFlex.DoScrollNoFreeze(al.Start, al.End);
            sFlex.ClearYellowHighlighting();
            richTextBox1.Select(al.Start, (al.End - al.Start));
            sFlex.HighlightWithYellow();
            richTextBox1.SelectionStart = al.Start + 1;
            FlexPath.SlimFlex.unFreezeControl(this.richTextBox1);
            richTextBox1.Refresh();
            this.selectionChangeOnly = true;

            int ne = Convert.ToInt32(tn.Name);
            myInk.InhibitPaint = false;
            initSelectionTimer(new object[] { true, true, ne });

            richTextBox1.Tag = "";
        }


        public void ShowElementMarker()
        {
            ShowElementMarker(false);
        }

        /// <summary>
        /// Draws four faint vertical guide lines at x = 21, 43, 65 and 87 (22 * i - 1) down the
        /// full height of the box, using a pen with alpha 20.
        /// </summary>
        void UpdateLines()
        {
            Font myFont = new Font(FlexPath.RtfFormatter.GetFontName(Form1.XmlEditorFontType),
                Form1.XmlEditorFontSize, FontStyle.Regular);

            int fontSpace = myFont.Height;
            Pen myPen = new Pen(Color.FromArgb(20, 20, 20, 20));
            Graphics g = richTextBox1.CreateGraphics();
            for (int i = 1; i < 5; i++)
                g.DrawLine(myPen, 22 * i - 1, 0, 22 * i - 1, richTextBox1.Height);

            myPen.Dispose();
            g.Dispose();
        }

        /// <summary>
        /// Calls the full overload with -1 for every position and size, false for both flags and
        /// black.
        /// </summary>
        public void HideBox()
        {
            HideBox(-1, -1, -1, -1, false, false, Color.Black, -1);
        }

    }
}
