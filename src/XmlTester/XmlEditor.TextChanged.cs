/*
 * Handles edits in the rich text XML editor and the controls around it. The text-changed handler
 * compares the caret with the cached selection to find the typed or removed text. It asks
 * AllNodes.IsUpdateRequired whether the change needs a re-render, then either starts a full RTF
 * update through InitiateRtfUpdate or shifts offsets and recolours locally, after letting queued
 * messages run. ShowRtf swaps a new editor control in place of the old one, carrying over
 * selection, scroll and focus. Other members collect enumeration values from schema objects for
 * completion lists, size and place the intellisense popup, and map update reasons to preset line
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Ink;
using System.Text;
using FlexPath;
using System.Security.Cryptography;
using System.Data;
using System.Xml.Schema;


namespace XmlTester
{
    public partial class XmlEditor 
    {
        public void ShowRtf(System.Windows.Forms.RichTextBox rtb)
        { 
            // Baseline for the elapsed-time messages written during the control swap below.
            long debugTcSw = tcSw.ElapsedMilliseconds;
            // Selection is read from the old control now, because that control is disposed further
            // down and its values are restored on the new one afterwards.
            int currentselLength = richTextBox1.SelectionLength;
            int selStart = richTextBox1.SelectionStart;

            // Stores the current scroll state; ResetScroll later applies it to the new control's
            // handle.
            rtbScroller.SaveScroll(this);
            #region more dbg etc
            
            debugBuilderAppendLine("Delay before GetScrollPosition: " + (tcSw.ElapsedMilliseconds - debugTcSw));
            Point scrollPos = RtbCalls.GetScrollPosition(richTextBox1);
            // Character nearest the point (5,5), i.e. the top-left of the visible text; its pixel
            // position before and after the swap gives the vertical shift in diff.
            int topChar1 = richTextBox1.GetCharIndexFromPosition(new Point(5, 5));
            Point pos1 = richTextBox1.GetPositionFromCharIndex(topChar1);
            
            debugBuilderAppendLine("Delay before doFocus: " + (tcSw.ElapsedMilliseconds - debugTcSw));
            // Focus is recorded before disposal so it can be given back to the replacement control
            // only if the old one had it.
            bool doFocus = richTextBox1.Focused;
            
            debugBuilderAppendLine("Delay before freeze: " + (tcSw.ElapsedMilliseconds - debugTcSw));
            // Paired with unFreezeControl after the new control is inserted and scrolled.
            SlimFlex.freezeControl(xForm);

            #endregion
            try
            {
                // Any exception thrown while disposing the old control is swallowed and the swap
                // carries on.
                richTextBox1.Dispose();
            }
            catch
            {
            }
            // The argument must be a MyInkedit; any other RichTextBox throws InvalidCastException
            // here, after the old control is already disposed.
            richTextBox1 = (MyInkedit)rtb;
            
            #region something useful
            
            debugBuilderAppendLine("Delay before SetRtbProperties: " + (tcSw.ElapsedMilliseconds - debugTcSw));
            // Handlers are attached to the new instance, and it takes the old control's name.
            SetupRtbEventHandlers();
            richTextBox1.Name = "richTextBox1";
            #endregion
            debugBuilderAppendLine("Delay before InsertNewInkedit: " + (tcSw.ElapsedMilliseconds - debugTcSw));
            InsertNewInkEdit(xForm);
            debugBuilderAppendLine("Delay after InsertNewInkedit: " + (tcSw.ElapsedMilliseconds - debugTcSw));
            // The shared holder and the colourer are pointed at the new control so later colouring
            // and lookups act on it rather than on the disposed one.
            sFlex.RichXmlEditorBox3 = richTextBox1;
            xmlColorer.TargetRtb = richTextBox1;

            // Restores the selection captured before the swap; it is applied again at the end,
            // after the optional Focus call.
            richTextBox1.Select(selStart, currentselLength);

           
            // Applies the saved scroll to the new handle, so the view lands where it was before.
            rtbScroller.ResetScroll(richTextBox1.Handle);
            Point pos2 = richTextBox1.GetPositionFromCharIndex(topChar1);
            // Pixel shift of the former top character; e.g. pos1.Y 2 and pos2.Y -3 give diff -5.
            int diff = pos2.Y - pos1.Y;

            SlimFlex.unFreezeControl(xForm);

            // Repaints the form now that drawing is allowed again.
            xForm.Refresh();

            int topChar2 = richTextBox1.GetCharIndexFromPosition(new Point(5, 5));

            #region doFocus

            if (doFocus)
            {
                richTextBox1.Focus();
            }
            #endregion

            richTextBox1.Select(selStart, currentselLength);
        }

        /// <summary>
        /// Scales diff through refactorDiff, moves the scroller by that amount and reapplies the
        /// scroll, then measures topChar again, so on return p2 and diff hold the new position and
        /// the offset still remaining against p.
        /// </summary>
        private void CorrectScrollDiff(int topChar, ref Point p, ref Point p2, ref int diff)
        {
            // e.g. a measured diff of -9 becomes -5 before OffsetScroll.
            diff = refactorDiff(diff);
            rtbScroller.OffsetScroll(diff);
            rtbScroller.ResetScroll(richTextBox1.Handle, true);
            p2 = richTextBox1.GetPositionFromCharIndex(topChar);
            diff = p2.Y - p.Y; 
        }

        /// <summary>
        /// Maps negative offsets from -2 to -13 to about half their size, rounded away from zero
        /// (-5 gives -3, -8 gives -4). -14 gives -10, and any other value, including -1, 0 and all
        /// positive values, is returned unchanged.
        /// </summary>
        private int refactorDiff(int inVal)
        {
            int refactored = inVal;
            switch (inVal)
            {
                case -2:
                    refactored = -1;
                    break;
                case -3:
                    refactored = -2;
                    break;
                case -4:
                    refactored = -2;
                    break;
                case -5:
                    refactored = -3;
                    break;
                case -6:
                    refactored = -3;
                    break;
                case -7:
                    refactored = -4;
                    break;
                case -8:
                    refactored = -4;
                    break;
                case -9:
                    refactored = -5;
                    break;
                case -10:
                    refactored = -5;
                    break;
                case -11:
                    refactored = -6;
                    break;
                case -12:
                    refactored = -6;
                    break;
                case -13:
                    refactored = -7;
                    break;
                case -14:
                    refactored = -10;
                    break;
            }
            return refactored;

        }

        #region RtbProperties
        public static void SetRtbProperties(RichTextBox inRtb, bool doWrap)
        {
            // The box passed in must be an InkEdit, or this cast throws; ink input is switched off
            // so the control takes keyboard text only.
            Microsoft.Ink.InkEdit inkEdit = (Microsoft.Ink.InkEdit)inRtb;
            inkEdit.InkMode = InkMode.Disabled;
            inRtb.Cursor = Cursors.IBeam;
            inRtb.BorderStyle = System.Windows.Forms.BorderStyle.None;
            // Tag is set to an empty string, so it is non-null for any code that reads it.
            inRtb.Tag = "";
            inRtb.WordWrap = doWrap;
            inRtb.EnableAutoDragDrop = true;
            inRtb.AcceptsTab = true;
            inRtb.TabIndex = 0;
            // HideSelection false keeps the selection highlighted when the editor loses focus.
            inRtb.HideSelection = false;
            inRtb.AutoWordSelection = false;
            inRtb.Margin = new Padding(0);
            inRtb.LanguageOption = RichTextBoxLanguageOptions.AutoFont;
            // URL detection is off, so text that looks like a link keeps the formatting the
            // colourer gives it.
            inRtb.DetectUrls = false;

        }
        #endregion
#region FindThings
        /// <summary>
        /// The text-changed handler sets this to true on each change it handles, marking earlier
        /// find results as stale.
        /// </summary>
        public bool FindTextIsDirty
        {
            get
            {
                return findTextIsDirty;
            }
            set
            {
                findTextIsDirty = value;
            }
        }

        /// <summary>
        /// Reads columns 2, 3 and 4 of the row by position. The first two go through
        /// Convert.ToInt32, and the third is cast straight to string, so a DBNull in that column
        /// throws InvalidCastException.
        /// </summary>
        private static void GetDetails(DataRow dr, out int regMatchIndex, out int regMatchLength,
            out String regReplace)
        {
            regMatchIndex = System.Convert.ToInt32(dr.ItemArray[2]);
            regMatchLength = System.Convert.ToInt32(dr.ItemArray[3]);
            regReplace = (string)dr.ItemArray[4];
        }

#endregion


        /// <summary>
        /// Builds the candidate values for an attribute or element. Boolean simple types give
        /// "true" and "false", other simple types give their enumeration facets, and complex types
        /// with simple content give the enumeration facets of their restriction. Null input, or an
        /// element type that is neither simple nor complex, gives an empty list.
        /// </summary>
        private List<string> ExpectedEnumValues(XmlSchemaObject xsso)
        {
            XmlSchemaSimpleType xst = null;
            XmlSchemaComplexType xct = null;
            List<string> intelliListEntries = new List<string>();

            if (xsso == null)
            {
                return intelliListEntries;
            }

            else
                if (xsso is XmlSchemaAttribute)
                {
                    XmlSchemaAttribute xsAtt = (XmlSchemaAttribute)xsso;
                    // AttributeSchemaType is set by schema compilation; if it is null, neither
                    // branch below adds anything and the list stays empty.
                    xst = xsAtt.AttributeSchemaType;
                }
                else
                {
                    // Anything that is not an attribute is cast to XmlSchemaElement; any other
                    // schema object kind throws InvalidCastException.
                    XmlSchemaElement xsElement = (XmlSchemaElement)xsso;
                    XmlSchemaType xsst = xsElement.ElementSchemaType;

                    if (xsst is XmlSchemaSimpleType)
                    {
                        xst = (XmlSchemaSimpleType)xsst;
                    }
                    else if (xsst is XmlSchemaComplexType)
                    {
                        xct = (XmlSchemaComplexType)xsst;
                    }
                    else
                    {
                        return intelliListEntries;
                    }
                }

            if (xst != null)
            {
                // different handling for boolean type
                if (xst.TypeCode == XmlTypeCode.Boolean)
                {
                    intelliListEntries.Add("true");
                    intelliListEntries.Add("false");
                }
                else
                {
                    ProcessXmlSimpleType(xst, intelliListEntries);
                }
            }
            else if (xct != null)
            {
                // get content type and content model
                XmlSchemaContentType scType = xct.ContentType;
                XmlSchemaContentModel scModel = xct.ContentModel;
                // process only if it has word values
                // i.e. if Content Type is xstTextOnly
                if (scModel is XmlSchemaSimpleContent)
                {
                    // Simple content is a text-only value on a type that may carry attributes;
                    // only a restriction of it lists enumeration facets, so an extension adds
                    // nothing.
                    XmlSchemaSimpleContent xscModel = (XmlSchemaSimpleContent)scModel;
                    XmlSchemaContent xsContent = xscModel.Content;
                    if (xsContent != null)
                    {
                        if (xsContent is XmlSchemaSimpleContentRestriction)
                        {
                            XmlSchemaSimpleContentRestriction xscRestriction =
                                (XmlSchemaSimpleContentRestriction)xsContent;

                            // Facets are added in schema order, and non-enumeration facets such as
                            // length or pattern are skipped.
                            foreach (XmlSchemaObject xso in xscRestriction.Facets)
                            {
                                if (xso is XmlSchemaEnumerationFacet)
                                {
                                    XmlSchemaEnumerationFacet xseFacet = (XmlSchemaEnumerationFacet)xso;

                                    intelliListEntries.Add(xseFacet.Value);
                                }
                            }//end of foreach (XmlSchemaObject xso in xscRestriction.Facets){...}
                        }//end of if (xsContent is XmlSchemaSimpleContentRestriction)
                    }//if (xsContent != null)
                }
                else if (scModel is XmlSchemaComplexContent)
                {
                    XmlSchemaComplexContent xccModel = (XmlSchemaComplexContent)scModel;
                    // choose either restriction or extension
                    XmlSchemaContent xsContent = xccModel.Content;
                    if (xsContent != null)
                    {
                        if (xsContent is XmlSchemaComplexContentRestriction)
                        {
                            XmlSchemaComplexContentRestriction xccRestriction = (XmlSchemaComplexContentRestriction)xsContent;
                        }// if (xsContent is XmlSchemaComplexContentRestriction)
                        else if (xsContent is XmlSchemaComplexContentExtension)
                        {
                            XmlSchemaComplexContentExtension xccExtension = (XmlSchemaComplexContentExtension)xsContent;
                        }// else if (xsContent is XmlSchemaComplexContentExtension)
                    }//end of if (xsContent != null)
                }//end of if (scModel is XmlSchemaSimpleContent){...}
            }//end of else if (xct != null){...}

            return intelliListEntries;

        }

        /// <summary>
        /// Recursive collector: a restriction adds its own enumeration facets, a list recurses into
        /// its item type, and a union recurses into each member type in order. Null returns at
        /// once, so a missing item type ends that branch.
        /// </summary>
        private static void ProcessXmlSimpleType(XmlSchemaSimpleType xst, List<string> values)
        {
            if (xst == null)
            {
                return;
            }

            XmlSchemaSimpleTypeContent xstContent = xst.Content;

            if (xstContent is XmlSchemaSimpleTypeRestriction)
            {
                XmlSchemaSimpleTypeRestriction xstrRestriction = (XmlSchemaSimpleTypeRestriction)xstContent;

                XmlSchemaObjectCollection xsoFacets = xstrRestriction.Facets;

                XmlSchemaSimpleType xstBaseType = xstrRestriction.BaseType;

                //read the enumerators
                foreach (XmlSchemaObject xso in xsoFacets)
                {
                    if (xso is XmlSchemaEnumerationFacet)
                    {
                        XmlSchemaEnumerationFacet xseFacet = (XmlSchemaEnumerationFacet)xso;

                        values.Add(xseFacet.Value);
                    }
                }
            }
            else if (xstContent is XmlSchemaSimpleTypeList)
            {
                XmlSchemaSimpleTypeList xstlList = (XmlSchemaSimpleTypeList)xstContent;

                XmlSchemaSimpleType xstBaseItemType = xstlList.BaseItemType;
                ProcessXmlSimpleType(xstBaseItemType, values);
            }
            else if (xstContent is XmlSchemaSimpleTypeUnion)
            {
                XmlSchemaSimpleTypeUnion xstuUnion = (XmlSchemaSimpleTypeUnion)xstContent;

                XmlSchemaSimpleType[] xstBaseMemberTypes = xstuUnion.BaseMemberTypes;
                // e.g. a union of enums {a,b} and {c} appends a, b, c; duplicate values across
                // members are kept.
                foreach (XmlSchemaSimpleType xstMemType in xstBaseMemberTypes)
                {
                    ProcessXmlSimpleType(xstMemType, values);
                }
            }
        }//end of processXmlSimpleType(...)
        public AutoExpectedType CurrentExpectedReason
        {
            get
            {
                return currentExpectedReason;
            }
            set
            {
                currentExpectedReason = value;
            }
        }

        /// <summary>
        /// Treats the change as having no simulated length, so the caret position is used as it
        /// stands.
        /// </summary>
        public void richTextBox1_TextChanged()
        {
            richTextBox1_TextChanged(0);
        }

        /// <summary>
        /// Closes off one change. When newer keys were still pending, the cached selection data is
        /// reset by adjust so the next pass measures from the right place. Otherwise the debug key
        /// and the delete and backspace buffers are cleared, so the next keydown starts with empty
        /// buffers.
        /// </summary>
        private void readyForNextKeydown(bool textChangedCancelled, int adjust)
        {
            textChangeWasCancelled = textChangedCancelled;
            if (textChangedCancelled)
            {
                ResetCachedSelectionData(adjust);
            }
            else
            {
                debugKey = 0;
                ClearDeletedBackspacedText();
            }
        }

        public bool unhandledKeyChangesRemain()
        {
            // handledTextChangeKeyCount is set to textChangeKeyCount at the start of each handled
            // change, so this is true when more changes were counted since then, e.g. during the
            // DoEvents call in the text-changed handler.
            return textChangeKeyCount > handledTextChangeKeyCount;
        }

        /// <summary>
        /// Restarted at the start of each handled text change, so readers see milliseconds since
        /// the current change began.
        /// </summary>
        public Stopwatch TcSw
        {
            get
            {
                return tcSw;
            }
        }

        // ReSharper disable once CyclomaticComplexity
        public void richTextBox1_TextChanged(int simulatedTextLength)
        {
            #region we have a user changing the text
            
                // Any exception in this handler is caught by the empty catch at the end, so
                // handling of the current change stops silently, leaving state as far as it got.
                try
                {
                #region reset time
             
                   // start the clock for this change
                   tcSw.Reset();
                   tcSw.Start();
                   debugBuilder.AppendLine();

                #endregion

                #region select the typed text

                // Marks every key change counted so far as handled; unhandledKeyChangesRemain
                // compares against this.
                handledTextChangeKeyCount = textChangeKeyCount;
                
                // With nothing selected, the selection is extended by multiLineIndentOffset
                // characters; when that offset is 0 this changes nothing.
                if (richTextBox1.SelectionLength == 0)                                                                       
                {
                    richTextBox1.SelectionLength = multiLineIndentOffset;
                }
                
                findTextIsDirty = true;
                selectionChangeOnly = false;

                #endregion

                #region setup reference variables
                
                CompleteType completeType = CompleteType.none;
                String completerText = "";
    
                int tbLinesBeforeEmptyElementChange = 0;
                bool tbLineCountIsViable = true;
                
                // lastText is the selection text cached before this change, used to work out what
                // the action replaced.
                String lastText = currentSelectionText;
                // Position after the change, e.g. caret 120 with indent offset 0 and simulated
                // length 3 gives 123.
                int rtbSelStart = (richTextBox1.SelectionStart + multiLineIndentOffset ) + simulatedTextLength;
                textChangedSelPos = rtbSelStart;
                // e.g. cached start 118 and rtbSelStart 121 give difference 3, so newText is the
                // three characters from 118. A zero or negative difference, as for a deletion,
                // leaves newText empty, and the bound check keeps Substring inside the text.
                int difference = rtbSelStart - currentSelectionStart;
                String newText = "";
                if (difference > 0 && (currentSelectionStart + difference) <= richTextBox1.TextLength)
                {
                    newText = richTextBox1.Text.Substring(currentSelectionStart, difference);
                }
                // Text removed by Delete and Backspace, gathered during keydown; both buffers are
                // cleared again once this change is finished.
                String deletedText = keyDownDeletedText.ToString();
                String bspcText = keyDownBackSpacedText.ToString();

                #endregion

                #region check we arent ignoring the current attempted change

                // The action comes from the top undo entry; with an empty stack it stays none, the
                // analysis below is skipped and doUpdate stays true.
                ChangedText.Action actionType = ChangedText.Action.none;
                if (undoStack.Count > 0)
                {
                    actionType = undoStack.Peek().ActionType;
                    // The undo entry records where this change starts, shifted by
                    // autoTypeUndoOffset.
                    undoStack.Peek().ChangeStart = rtbSelStart + autoTypeUndoOffset;
                }

                if (suspendPopUdatetimer)
                {
                    suspendPopUdatetimer = false;
                }

                // With an empty document the controls are cleared and nothing is left to analyse,
                // so the buffers are emptied and the handler returns early.
                if (ClearControlsIfNoText())                   
                {
                    // we have no text, and all controls are cleared, nothing else to do cos we aint got anything to check
                    debugKey = 0;
                    ClearDeletedBackspacedText();
                    return;
                }
                #endregion

                // ReSharper disable once TooWideLocalVariableScope
                bool doUpdate = true;

                // Stays unspecified when the analysis below is skipped, which
                // GetLineCountFromReason treats as no preset line count.
                AllNodes.UpdateReason reason = AllNodes.UpdateReason.unspecified;
                AllNodes.SubType subType = AllNodes.SubType.None;

                bool selectedNodeWasIrregular = false;
                // Filled by ConvertForAction from the action and the texts; later used to shift
                // the selection stacks and the cached positions.
                int adjusterOffset = 0;
                String actionText = "";
                CoupleType coupleType = CoupleType.none;

                if (actionType != ChangedText.Action.none)
                {
                    int adjusterStart = 0;

                    // Without a node list there is nothing to compare against, so doUpdate keeps
                    // its default of true.
                    if (xmlColorer.ListAllNodes != null)
                    {
                        ConvertForAction(lastText, newText, deletedText, bspcText, actionType, ref adjusterOffset, ref adjusterStart, ref actionText);

                        debugBuilderAppendLine("* bspcText " + bspcText + " adjusterOffset " + adjusterOffset);
                        
                        #region needUpdate
                        // With no selected node, or no nodes yet, the else branch forces a full
                        // update and flags the node as irregular.
                        if (selectedNode != null && xmlColorer.ListAllNodes.Count > 0)
                        {
                            int ixUmatchedTag = xmlColorer.FirstIndexOfUnMatchedTag;
                            
                            AllNodes unMatchedNode = null;
                            // The unmatched-tag index is used only when it lies within the list;
                            // -1 or an index past the end leaves unMatchedNode null.
                            if (ixUmatchedTag < xmlColorer.ListAllNodes.Count && ixUmatchedTag > -1)
                            {
                                unMatchedNode = xmlColorer.ListAllNodes[ixUmatchedTag];
                            }

                            AllNodes parentElement = GetParentElement();

                            string parentName = GetDisplayedElementName(parentElement);

                            debugBuilderAppendLine("b4 updateReason: " + tcSw.ElapsedMilliseconds);

                            bool checkUpdateReason = true;

                            // Shortcut: plain typing while keyDownColor is black, with none of
                            // '<', '&', ';' or newline in the new text, needs no re-render. e.g.
                            // typing "abc" gives reason none, skips IsUpdateRequired and leaves
                            // completeType as none.
                            if (keyDownColor == TextColor.black && actionType == ChangedText.Action.type)
                            {
                                if (newText.IndexOfAny(new[] { '<', '&', ';', '\n' }) < 0)
                                {
                                    reason = AllNodes.UpdateReason.none;
                                    checkUpdateReason = false;
                                }   
                            }

                            if (checkUpdateReason)
                            {
                                // Decides the update reason, and through its out parameters sets
                                // the sub type, the irregular flag and any completion to apply;
                                // parentElement may be replaced through the ref.
                                reason = AllNodes.IsUpdateRequired(selectedNode, adjusterStart, rtbSelStart, actionText, lastText, actionType,  richTextBox1, keyDownColor, this, parentName, unMatchedNode, ref parentElement, out subType, out selectedNodeWasIrregular, out completeType, out completerText);
                            }

                            debugBuilderAppendLine("*UpdateReason: " + reason.ToString() + " ActionText: " + (actionText == "\n" ? "lf" : "nlf"));

                            debugBuilderAppendLine("*CompleteType: " + completeType.ToString());
                            debugBuilderAppendLine("*newText: " + newText);

                            debugBuilderAppendLine("after updateReason: " + tcSw.ElapsedMilliseconds);

                            // May turn a root or close-root completion back into none when the
                            // document already has what it would add.
                            completeType = CheckRootComplete(completeType, completerText);
             
                            // Only reason none suppresses the full update; every other reason,
                            // including unspecified, keeps doUpdate true.
                            doUpdate = (reason != AllNodes.UpdateReason.none);
                            
                            // Completion runs only for typing, never for deletions or backspaces.
                            if (actionType == ChangedText.Action.type)
                            {
                                DoAutoComplete(completerText, completeType);
                            }
                        }
                        else
                        {
                            doUpdate = true;
                            selectedNodeWasIrregular = true;
                        }

                        #endregion
                    }//end if
                }

                UpdateLastTypedData(rtbSelStart, newText);


                // Captured before the updates below can change the current tree node and the
                // selected node.
                TreeNode tn = currentTreeNode;
                AllNodes selNode = selectedNode;

                // set new offsets where appropriate
                if (adjusterOffset != 0)
                {
                    // The selection history stacks are shifted by adjusterOffset from rtbSelStart;
                    // both stacks are shifted only when prevSelStack exists.
                    if (prevSelStack != null)
                    {
                        prevSelStack.Offset(rtbSelStart, adjusterOffset);
                        selStack.Offset(rtbSelStart, adjusterOffset);
                    }
                }

                if (!doUpdate)
                {
                    // Without a full update the colourer's copy of the text is refreshed, so later
                    // comparisons see the edited text.
                    xmlColorer.refreshLocalTextCopy();
                }
                bool doTree = false;
                bool tagJustCoupled=false;

                // The full path also runs when a previous update was disabled, even if this change
                // alone needs none.
                if (doUpdate || xmlColorer.UpdateWasDisabled)
                {
                    #region get line count before empty tag update
                    // Preset line count and the doTree flag come from the reason; e.g.
                    // closedElement gives 2 with doTree true.
                    tbLinesBeforeEmptyElementChange = GetLineCountFromReason(reason, out doTree);
                    #endregion

                    int adjustingSelectionStart = currentSelectionStart;

                    // Only for backspace is the update start moved by adjusterOffset.
                    if (actionType == ChangedText.Action.back)                                  // BS
                    {
                        adjustingSelectionStart += adjusterOffset;
                    }

                    #region render rtf

                    #region get caret position for the refresh

                    String myNewText = "";
                    bool cancelString = false;
                    // True when there is no node list; it is also set true below when the list is
                    // empty. Either way the line count becomes -1, the same no-preset value that
                    // GetLineCountFromReason returns.
                    tbLineCountIsViable = xmlColorer.ListAllNodes == null;
                    int cacheStart = currentSelectionStart;
                    int cacheStart2 = currentSelectionStart;

                    #region cache current sel start
                    
                    // Refreshes the cached selection; cacheStart and cacheStart2 keep the start as
                    // it was before this call.
                    CacheCurrentSelectionData();
                    
                    #endregion
                    
                    if (textChangeWasCancelled)
                    {
                        debugBuilderAppendLine("* textChangeWasCancelled");
                        cacheStart = cacheStart2;
                    }
                    // see if we need to add closing tag here
                    if (completeType == CompleteType.coupleTag)
                    {
                        tagJustCoupled = true;
                        coupleType = CoupleType.start;
                        // Adds the coupled tag at the cached start minus the offset, and marks the
                        // tag as coupled for the tree update at the end.
                        NewCoupleTags(cacheStart - adjusterOffset, newText, adjusterOffset, actionType);
                    }

                    #endregion

                    if (!tbLineCountIsViable)
                    {
                        tbLineCountIsViable = xmlColorer.ListAllNodes.Count < 1;
                    }

                      
                    // A middle newline inside an element being closed needs one more line in the
                    // preset, e.g. 2 becomes 3.
                    if (completeType == CompleteType.middelNewLine && reason == AllNodes.UpdateReason.closedElement)
                    {
                        tbLinesBeforeEmptyElementChange++;
                    }
                    if (tbLineCountIsViable || xmlColorer.UpdateWasDisabled)
                    {
                        tbLinesBeforeEmptyElementChange = -1;

                    }
                    else
                    {
                        #region calcLine

                        // For a new element tag the update starts one character earlier.
                        if (reason == AllNodes.UpdateReason.newElementTag)
                        {
                            adjustingSelectionStart--;
                            cancelString = true;
                        }
                        else if (completeType == CompleteType.closeRootTag ||
                            reason == AllNodes.UpdateReason.currentLineIndent ||
                            reason == AllNodes.UpdateReason.emptyElementChange ||
                            reason == AllNodes.UpdateReason.newLineBeforeClose ||
                            reason == AllNodes.UpdateReason.elementNameInvalid ||
                            reason == AllNodes.UpdateReason.closedElement)
                        {
                            // Counts the lines from the start position to the selected node's end,
                            // plus the new text, and raises the preset to that count. e.g.
                            // "<a>\n</a>" with newText "\n" holds two newlines, giving 3, which
                            // replaces a preset of 2.
                            bool error = false;
                            int myCacheStart = richTextBox1.SelectionStart;
                            if (reason == AllNodes.UpdateReason.elementNameInvalid || reason == AllNodes.UpdateReason.currentLineIndent ||
                                completeType == CompleteType.totalCloseTag || completeType == CompleteType.closeEmptyElement)
                            {
                                // For these cases counting starts at the selected node's start,
                                // and the RTF update starts there too.
                                myCacheStart = selectedNode.Start;
                                adjustingSelectionStart = myCacheStart;
                            }
                            try
                            {
                                // A node ending before the start, or a Substring exception, drops
                                // the preset to -1; a span of 5000 or more characters sets error
                                // instead.
                                if (selectedNode.End < myCacheStart)
                                {
                                    tbLinesBeforeEmptyElementChange = -1;
                                }
                                else if (selectedNode.End - myCacheStart < 5000)
                                {
                                    myNewText = richTextBox1.Text.Substring(myCacheStart, (selectedNode.End - myCacheStart)) + newText;
                                }
                                else
                                {
                                    error = true;
                                }
                            }
                            catch
                            {
                                tbLinesBeforeEmptyElementChange = -1;
                            }
                            if (error)
                            {
                                // Oversized spans use a fixed preset of 99 rather than counting.
                                tbLinesBeforeEmptyElementChange = 99;
                            }
                            else
                            {
                                int lines = 1;

                                for (int i = 0; i < myNewText.Length; i++)
                                {
                                    if (myNewText[i] == '\n') lines++;
                                }
                                if (lines > tbLinesBeforeEmptyElementChange)
                                {
                                    tbLinesBeforeEmptyElementChange = lines;
                                }
                            }
                            cancelString = true;
                        }
                        else if (completeType == CompleteType.closeTag)
                        {
                            cancelString = true;
                        }
                        #endregion
                    }


                    // Caches the selection again after any coupling so the next change measures
                    // from here.
                    CacheCurrentSelectionData();

                    // A pending disabled-update flag is consumed here and forces the no-preset
                    // line count.
                    if (xmlColorer.UpdateWasDisabled)
                    {
                        xmlColorer.UpdateWasDisabled = false;
                        tbLinesBeforeEmptyElementChange = -1;
                    }

                    debugBuilderAppendLine("Before InitRtfUpdate: " + tcSw.ElapsedMilliseconds);
                    InitiateRtfUpdate(doUpdate, doTree, tbLinesBeforeEmptyElementChange, adjusterOffset,
                            cancelString, adjustingSelectionStart);

                    debugBuilderAppendLine("After InitRtfUpdate: " + tcSw.ElapsedMilliseconds);
                    #endregion
                }
                else
                {
                    // The light path does work only when the change moved text; with a zero offset
                    // it falls through with nothing more to do.
                    if (adjusterOffset != 0)
                    {
                        if (completeType == CompleteType.indentSpaces)
                        {
                            // Indent completion inserts completerText, so the offset grows by its
                            // length, e.g. 1 plus four spaces gives 5.
                            adjusterOffset += completerText.Length;
                        }
                        else if (completeType == CompleteType.attValueQuotes)
                        {
                            // Quote completion adds 2 to the offset, e.g. 1 becomes 3.
                            adjusterOffset += 2;
                        }
                    
                        #region cache current sel start

                        debugBuilderAppendLine("[Pre-Cache CurrentSelectionStart " + currentSelectionStart.ToString() + "]");

                        int cacheStart2 = currentSelectionStart;
                        CacheCurrentSelectionData();
                        
                        #endregion

                        // now delay refresh

                        #region does this add slowdown. comment out for faster??????
                        debugBuilderAppendLine("b4 adjust-elapsed ms: " + tcSw.ElapsedMilliseconds);
             
                        int cacheStart = currentSelectionStart;

                        if (textChangeWasCancelled)
                        {
                            debugBuilderAppendLine("* textChangeWasCancelled");
                            cacheStart = cacheStart2;
                        }
                        
                        // The cached start is shifted by the offset only while a multi-line indent
                        // offset is active.
                        if (multiLineIndentOffset > 0)
                        {
                            cacheStart += adjusterOffset;
                        }
                        #endregion 

                        #region DoEvents Danger

                        // DoEvents runs queued messages, including any keystrokes typed meanwhile,
                        // which can enter these handlers again before this call returns; pending
                        // changes are checked right after it.
                        Application.DoEvents();

                        #endregion

                        bool changedKeysPending = unhandledKeyChangesRemain();

						// When newer key changes are waiting, coupling, colouring and checking are
						// skipped; readyForNextKeydown then resets the cache by the offset so the
						// next pass starts from the right point.
						if (!changedKeysPending)
                        {
                            if (completeType == CompleteType.coupleTag)
                            {
                                tagJustCoupled = true;
                                coupleType = CoupleType.start;
                                NewCoupleTags(cacheStart - adjusterOffset, newText, adjusterOffset, actionType);
                            }
                            else if (selectedNode.Type == AllNodes.NodeType.Tag && subType == AllNodes.SubType.Start)
                            {
                                tagJustCoupled = true;
                            }

                            
     debugBuilderAppendLine("* [RtbStart " + richTextBox1.SelectionStart.ToString() + " AdjusterStart " + cacheStart.ToString() + " AdjusterOffset " + adjusterOffset.ToString() + " newText: " + newText + "]");
                            // The selected node's start is saved and put back around AdjustLight,
                            // so the adjustment moves other positions but not this start.
                            int calcStart = selectedNode.Start;

                            AdjustLight(subType, adjusterOffset, coupleType, cacheStart);
                            
                            selectedNode.Start = calcStart;
                                
                                #region color updates when we should not do xmlColorer.UpdateRichTextBox()
                                
                                // Together with the two checks below, this means the colourer runs
                                // only when a node follows the selected one and that node's first
                                // character is not '<'; for the last node no recolour happens.
                                bool cancelUpdate = true;

                                if (cancelUpdate)
                                {
                                    if (selectedNode.SelfIndex + 1 < xmlColorer.ListAllNodes.Count)
                                    {
                                        AllNodes nextNode = xmlColorer.ListAllNodes[selectedNode.SelfIndex + 1];
                                        cancelUpdate = richTextBox1.Text[nextNode.Start] == '<';

                                    }

                                    if (cancelUpdate)
                                    {
                                        if (selectedNode.SelfIndex > 0 && selectedNode.SelfIndex + 1 < xmlColorer.ListAllNodes.Count)
                                        {
                                            AllNodes nextNode = xmlColorer.ListAllNodes[selectedNode.SelfIndex + 1];
                                            cancelUpdate = richTextBox1.Text[nextNode.Start] == '<';
                                        }
                                    }
                                }
                                if (!cancelUpdate)
                                {
                                    bool wasCancelled;
                                    xmlColorer.UpdateRichTextBox(false, false, 0, -1, -1, -1,  out wasCancelled);
                                }
                                #endregion
                        }

                        int adjOffset = adjusterOffset;

                        debugBuilderAppendLine("[CurrentSelectionStart " + currentSelectionStart.ToString() + "]");
                        debugBuilderAppendLine("[deleted: " + deletedText + "]");
                        debugBuilderAppendLine("*[keydownOffset: " + adjOffset.ToString() + "]");
                        debugBuilderAppendLine("[cancelled: " + changedKeysPending.ToString() + "]");
                        debugBuilderAppendLine("[total KPs: " + textChangeKeyCount.ToString() + "]");
                        debugBuilderAppendLine("[handled KPs: " + handledTextChangeKeyCount.ToString() + "]");
                        debugBuilderAppendLine("[selectedNode.end: " + selectedNode.End + "]");
                        debugBuilderAppendLine("elapsed ms: " + tcSw.ElapsedMilliseconds);

                        // Passes the pending flag so the cache is reset or the key buffers
                        // cleared.
                        readyForNextKeydown(changedKeysPending, adjOffset);

                        if (!changedKeysPending)
                        {
                            // Checks the edited XML. When the checker is on, selection handling
                            // runs, either without a holding element or using the selected node's
                            // index.
                            XmlParseError cachedParseError = CheckEditedXml();
                                
                            if (xh.EnableChecker)
                            {
                                if (selectedHoldingElement == null)
                                {
                                    HandleSelectionChange(false);
                                }
                                else
                                {
                                    HandleSelectionChange(selectedNode.SelfIndex);
                                }
                            }
                        }
                    }
                }

                // ReSharper disable once ComplexConditionExpression
                if (selectedNode != null)
                {
                    // The minor tree update runs only when all of these hold: the node is a tag or
                    // empty element outside a comment; it has no error, or only an open start tag;
                    // a tag was just coupled; and doTree is false. tn and selNode hold
                    // the node captured before this change.
                    if (!selectedNode.InsideComment && (selectedNode.Type == AllNodes.NodeType.Tag || selectedNode.Type == AllNodes.NodeType.EmptyElement))
                    {
                        if((!selectedNode.Error || selectedNode.ErrorType == AllNodes.NodeErrorType.StartTagOpen || selectedNode.InsideComment) && !doTree)
                        {
                            if (tagJustCoupled && !doTree && tn != null)
                            {
                                MinorTreeUpdates(tn, selNode);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Intellisense
        /// <summary>
        /// Creates the popup once, bound to this editor; DemoShowIntellisense fills and places it.
        /// </summary>
        private void InitialiseIntellisense()
        {
            intForm = new Intellisense(this);
        }



        private void DemoShowIntellisense()
        {
            
            int caret = richTextBox1.SelectionStart;
            Point caretPoint = richTextBox1.GetPositionFromCharIndex(caret);

            // True when the caret's line moved vertically since the last call; it then forces a
            // reposition even if the list is already filled.
            bool cancelOperation = (caretPoint.Y != intelliFormY);

            intelliFormY = caretPoint.Y;

            Control rtb = richTextBox1;
            Control mainForm = rtb.Parent;
            bool reposition = false;

            // Fills and sizes the popup only when its list is empty and there are cloned items to
            // add.
            if (intForm.IntelliList.Items.Count == 0)
            {
                if (cloneLviArray.Length > 0)
                {
                    reposition = true;

                    intForm.IntelliList.Items.AddRange(cloneLviArray);
                    
                    ColumnHeader ch = new ColumnHeader();
                    ListViewItem firstLvi = intForm.IntelliList.Items[0];
                    if (intForm.Visible)
                    {
                        intForm.Visible = false;
                    }

                    // Height limit is the editor height minus 200, capped at 450; e.g. a 700 px
                    // editor gives 450, a 500 px one 300.
                    int autoHeight = richTextBox1.Height - 200;
                    if (autoHeight > 450)
                    {
                        autoHeight = 450;
                    }

                    intForm.MaximumSize = new Size(400, autoHeight);
                    intForm.Size = intForm.MaximumSize;
                    int autoWidth = intForm.ClientRectangle.Width;
                    intForm.IntelliList.Columns.Add(ch);
                    intForm.IntelliList.HeaderStyle = ColumnHeaderStyle.None;
                    ch.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                    // Width shrinks to the column width plus 35 when that is narrower, but not
                    // below 100; e.g. column 150 gives 185, column 50 gives 100.
                    if (ch.Width + 35 < intForm.Width)
                    {
                        if (ch.Width > 100)
                        {
                            intForm.Width = ch.Width + 35;
                        }
                        else
                        {
                            intForm.Width = 100;
                        }
                    }
                    intForm.IntelliList.View = View.Details;
                    // e.g. 10 items of 16 px rows give 180, capped at the maximum height.
                    int autoArgHeight = firstLvi.Bounds.Height * cloneLviArray.Length + 20;

                    if (autoArgHeight > intForm.MaximumSize.Height)
                    {
                        intForm.Height = intForm.MaximumSize.Height;
                    }
                    else
                    {
                        intForm.Height = autoArgHeight;
                    }
                }
            }

            if (reposition || cancelOperation)
            {
                Point mainScrPos = rtb.PointToScreen(rtb.Location);
                int topHeight = GetFontHeightSpace();
                // Within 100 px of the editor's bottom, the popup goes above the caret, its own
                // height plus 2 px up; otherwise it goes one font height plus 2 px below.
                bool shouldBreak = (richTextBox1.Height - caretPoint.Y < 100);

                if (shouldBreak)

                {
                    caretPoint.Offset(-13 + mainScrPos.X, mainScrPos.Y - (2 + intForm.Height)); 
                }
                else
                {
                    caretPoint.Offset(-13 + mainScrPos.X, (topHeight) + 2 + mainScrPos.Y);
#region limit-height

                    Form pform = HostingForm;
                    // Below the caret, the height is trimmed so the popup ends 10 px short of the
                    // limit taken from the hosting form; e.g. limit 800 and caret Y 700 give
                    // height 90.
                    Point parentTopScr = pform.PointToClient(pform.PointToScreen(pform.Location));
                    int maxHeight = parentTopScr.Y + pform.Height;
                    if (caretPoint.Y + intForm.Height > maxHeight - (10))
                    {
                        intForm.Height = (maxHeight - caretPoint.Y) - (10);
                    }
                        
                    #endregion
                }
                // plonk it on the form now
                if (reposition || cancelOperation)
                {
                    intForm.Location = caretPoint;
                }
            }

            // Owned by xForm; it is shown here only when the autocomplete popup option is on.
            intForm.Owner = xForm;
            if (xForm.AutocompletePopupOn)
            {
                RtbCallsStatic.ShowInactiveTopmost(intForm);
            }

        }
        #endregion


        private void ClearDeletedBackspacedText()
        {
            // ReSharper disable once ConvertIfStatementToConditionalReturnStatement
            if (keyDownDeletedText != null)
            {
                // Setting Length to 0 empties both builders and keeps the instances; only
                // keyDownDeletedText is tested for null.
                keyDownDeletedText.Length = 0;
                keyDownBackSpacedText.Length = 0;
            }

        }

        /// <summary>
        /// Cancels a completion the document already has. Root: the text after the last node ends
        /// in "&lt;/name&gt;" for the completer text, e.g. "root" with trailing "\n&lt;/root&gt;"
        /// gives none. Close-root: the first element has no error flag while its error type is
        /// StartTagOpen.
        /// </summary>
        private CompleteType CheckRootComplete(CompleteType completeType, string completerText)
        {
            if (completeType == CompleteType.root && xmlColorer.ListAllNodes.Count > 0)
            {
                AllNodes nd = xmlColorer.ListAllNodes[xmlColorer.ListAllNodes.Count - 1];
                // Substring throws when the last node's End is past the text length; the
                // text-changed handler's catch absorbs that.
                string rmdText = richTextBox1.Text.Substring(nd.End);
                int rslash = rmdText.LastIndexOf("</");
                if (rslash > -1)
                {
                    string slashClose = rmdText.Substring(rslash);
                    if (slashClose.Trim() == ("</" + completerText + ">"))
                    {
                        completeType = CompleteType.none;
                    }
                }
            }
            else if (completeType == CompleteType.closeRootTag && xmlColorer.ListAllElements.Count > 0)
            {
                AllNodes nd = xmlColorer.ListAllNodes[xmlColorer.ListAllElements[0]];
                if (!nd.Error && nd.ErrorType == AllNodes.NodeErrorType.StartTagOpen)
                {
                    completeType = CompleteType.none;
                }
            }
            return completeType;
        }

        #region bd
        public int TextChangeKeyCount
        {
            get
            {
               return textChangeKeyCount;
            }
        }

        public static void debugBuilderAppendLine(string msg)
        {
        }

        /// <summary>
        /// Appends the message with milliseconds since the current change began.
        /// </summary>
        public void debugBuilderTimeLine(string msg)
        {
            debugBuilder.AppendLine(msg + ": " + tcSw.ElapsedMilliseconds);
        }

        public StringBuilder DebugBuilder
        {
            get
            {
                return debugBuilder;
            }
            set
            {
                debugBuilder = value;
            }
        }

        #endregion

        /// <summary>
        /// Returns -1 (no preset) unless the reason sets 2, or 1 for startElementTag. The out flag
        /// defaults to true and is cleared for indent, attribute, PI, entity, invalid-name and
        /// follows-close-tag reasons; the caller stores it as doTree.
        /// </summary>
        private int GetLineCountFromReason(AllNodes.UpdateReason inReason, out bool doTree)
        {
            int lineCount = -1;
            doTree = true;

            switch (inReason)
            {
                case AllNodes.UpdateReason.currentLineIndent:
                    doTree = false;
                    break;
                case AllNodes.UpdateReason.none:
                    break;
                case AllNodes.UpdateReason.emptyElementChange:
                    lineCount = 2;
                    doTree = true;
                    break;
                case AllNodes.UpdateReason.unspecified:
                    break;
                case AllNodes.UpdateReason.newXml:
                    break;
                case AllNodes.UpdateReason.rootXmlTagClose:
                    break;
                case AllNodes.UpdateReason.foundCdata:
                    break;
                case AllNodes.UpdateReason.nonValidAttName:
                    lineCount = 2;
                    doTree = false;
                    break;
                case AllNodes.UpdateReason.attValueChar:
                    lineCount = 2;
                    doTree = false;
                    break;
                case AllNodes.UpdateReason.notTagBodyOrElement:
                    break;
                case AllNodes.UpdateReason.closePiTag:
                    break;
                case AllNodes.UpdateReason.closeCommentTag:
                    break;
                case AllNodes.UpdateReason.commentIndent:
                    doTree = false;
                    break;
                case AllNodes.UpdateReason.newElementTag:
                    break;
                case AllNodes.UpdateReason.tagMarkerFound:
                    break;
                case AllNodes.UpdateReason.followsCloseTag:
                    doTree = false;
                    lineCount = 2;
                    break;
                case AllNodes.UpdateReason.piNameSpacer:
                    doTree = false;
                    lineCount = 2;
                    break;
                case AllNodes.UpdateReason.firstTagChar:
                    lineCount = 2;
                    break;
                case AllNodes.UpdateReason.followsFwdSlash:
                    lineCount = 2;
                    break;
                case AllNodes.UpdateReason.withinDtd:
                    break;
                case AllNodes.UpdateReason.elementNameInvalid:
                    lineCount = 2;
                    doTree = false;
                    break;
                case AllNodes.UpdateReason.dtdIsComment:
                    break;
                case AllNodes.UpdateReason.entityRef:
                    doTree = false;
                    lineCount = 2;
                    break;
                case AllNodes.UpdateReason.closedElement:
                    lineCount = 2;
                    break;
                case AllNodes.UpdateReason.startElementTag:
                    lineCount = 1;
                    break;
                case AllNodes.UpdateReason.newLineBeforeClose:
                    doTree = false;
                    break;
            }
            return lineCount;
        }
        /// <summary>
        /// True for a Tag node that has no error or an empty name, with sub type None or End, an
        /// error type other than StartTagOpen, and non-empty action text. In addition, either the
        /// text is a valid name part starting with a letter or '_', or the offset removed exactly
        /// the name length (e.g. offset -3 for a 3-character name) and the text holds no '&lt;' or
        /// '&gt;'.
        /// </summary>
        private bool needsCouple(AllNodes inNode, AllNodes.SubType subType, string actionText, int adjusterOffset, char firstChar)
        {
            return inNode != null && (inNode.Type == AllNodes.NodeType.Tag && (!inNode.Error || inNode.NameLength == 0) && (subType == AllNodes.SubType.None || subType == AllNodes.SubType.End) && (inNode.ErrorType != AllNodes.NodeErrorType.StartTagOpen && actionText != "")
            && (!(!AllNodes.IsValidElementNamePart(actionText) || (firstChar != '_' && !Char.IsLetter(firstChar)))
                || (((-adjusterOffset) == inNode.NameLength) && actionText.IndexOfAny(new[] { '<', '>' }) == -1)));
        }
    }
}
