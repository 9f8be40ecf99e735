/*
 * Draws and erases the editor's selection markers directly on the rich text box: a bracket or
 * underline around the selected XML element, and a red underline under the current parse error.
 * Lines are drawn with transient Graphics objects and erased by redrawing the same lines in white.
 * Because of this, each drawn box is recorded (geometry plus scroll position) in cachedDrawnBox or
 * cachedErrorBox, so the next call can erase the old one before drawing the new one.
 * ShowElementMarker is the central path: it measures the element, erases the cached box, caches
 * and draws the new one, then redraws the error underline. Debounce timers defer marker, focus,
 * selection and key-repeat work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;

namespace XmlTester
{
    public partial class XmlEditor
    {
        #region box drawing

        /// <summary>
        /// Erases the cached element box and returns false when nothing was erased: no box cached
        /// returns true without drawing, a changed scroll position returns false, and an identical
        /// box returns false so the caller can redraw without flicker.
        /// </summary>
        private bool HideBox(int newLeft, int newTop, int newHeight, int newWidth, bool isVertical, bool newBottomMissing, Color newColor, int bottomExt)
        {
            if (drawnBoxCached)
            {

                Point cachedScrollPosition = cachedDrawnBox.ScrollPosition;
                Point currentScrollPosition = RtbCalls.GetScrollPosition(richTextBox1);

                // The cached coordinates are only valid for the scroll position they were drawn
                // at; after scrolling, the old lines have already moved off, so nothing is erased.
                if(cachedScrollPosition != currentScrollPosition)
                {
                    return false;
                }

                if (cachedScrollPosition == currentScrollPosition && cachedDrawnBox.Left == newLeft && cachedDrawnBox.Top == newTop
                        && cachedDrawnBox.Height == newHeight && cachedDrawnBox.Width == newWidth && cachedDrawnBox.Vertical == isVertical
                        && cachedDrawnBox.BottomMissing == newBottomMissing && cachedDrawnBox.BoxColor == newColor 
                        && bottomExt == cachedDrawnBox.BottomExtended)
                {
                    return false;
                }

                // Same box except height or width: only the parts that change are erased.
                // heightDiff is the new height minus the cached one, so a shrinking box passes a
                // negative difference.
                if (cachedScrollPosition == currentScrollPosition && cachedDrawnBox.Left == newLeft && cachedDrawnBox.Top == newTop
                        && cachedDrawnBox.Vertical == isVertical && cachedDrawnBox.BottomMissing == newBottomMissing
                        && cachedDrawnBox.BoxColor == newColor && bottomExt == cachedDrawnBox.BottomExtended)
                {
                    DrawVertBoxBottomOnly(cachedDrawnBox.Left, cachedDrawnBox.Top, cachedDrawnBox.Height,
                        cachedDrawnBox.Width, cachedDrawnBox.BottomMissing, Color.White, cachedDrawnBox.BottomExtended, (newHeight - cachedDrawnBox.Height));
                    return true;
                }

                // Scroll positions are equal at this point, so both offsets are zero and the
                // adjusted values equal the cached ones.
                int adjustedTop = cachedDrawnBox.Top - (currentScrollPosition.Y - cachedScrollPosition.Y);
                int adjustedLeft = cachedDrawnBox.Left - (currentScrollPosition.X - cachedScrollPosition.X);

                // A box starting below the visible area has nothing on screen to erase.
                if (adjustedTop > richTextBox1.Height)
                {
                    return true;
                }

                // Redrawing the same shape in white erases it; vertical and horizontal boxes have
                // different shapes, so the matching routine must be used.
                if (cachedDrawnBox.Vertical)
                {
                    DrawVertBox(adjustedLeft, adjustedTop, cachedDrawnBox.Height, cachedDrawnBox.Width, cachedDrawnBox.BottomMissing, Color.White,
                        cachedDrawnBox.BottomExtended);
                }
                else
                {
                    DrawHorizBox(adjustedLeft, adjustedTop, cachedDrawnBox.Height, cachedDrawnBox.Width, Color.White);
                }
            }
            return true;
        }

        /// <summary>
        /// Setting this to false makes the next HideBox skip erasing, for example when the old
        /// lines are already gone.
        /// </summary>
        public bool DrawnBoxCached
        {
            get
            {
                return drawnBoxCached;
            }
            set
            {
                drawnBoxCached = value;
            }
        }

        /// <summary>
        /// Records the geometry of the box about to be drawn together with the current scroll
        /// position, which HideBox compares against later. It must run after the old box is erased,
        /// because it replaces cachedDrawnBox.
        /// </summary>
        private void CacheBoxData(int left, int top, int height, int width, bool isVertical,
            bool missBottom, Color inColor, int stretchBottom)
        {
            cachedDrawnBox = new BoxDimensions(left, top, height, width, isVertical, RtbCalls.GetScrollPosition(richTextBox1), inColor);
            cachedDrawnBox.BottomMissing = missBottom;
            cachedDrawnBox.BottomExtended = stretchBottom;
        }

        /// <summary>
        /// Draws a fixed antialiased black S-shaped Bezier curve from (0,100) to (100,100), with
        /// control points at (50,0) and (50,200).
        /// </summary>
        private void DrawWavyLine()
        {
            using (Pen cp = new Pen(Color.Black))
            {
                Graphics graph = richTextBox1.CreateGraphics();
                graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                Point p1 = new Point(0, 100);
                Point p2 = new Point(50, 0);
                Point p3 = new Point(50, 200);
                Point p4 = new Point(100, 100);

                graph.DrawBezier(cp, p1, p2, p3, p4); 
                graph.Dispose();
            }
        }

        /// <summary>
        /// Grows the cached box by one line height less one pixel and redraws it in dark gray. For
        /// example, a line height of 15 adds 14 pixels.
        /// </summary>
        private void DrawTallerVertBox()
        {
            cachedDrawnBox.Height += GetFontHeightSpace() - 1;

            DrawVertBox(cachedDrawnBox.Left, cachedDrawnBox.Top, cachedDrawnBox.Height, cachedDrawnBox.Width,
                cachedDrawnBox.BottomMissing, Color.DarkGray, cachedDrawnBox.BottomExtended);
        }
      
        /// <summary>
        /// Shrinks the cached box by one line height less one pixel and redraws it. Top is then set
        /// to -10 and Height to 0, so later comparisons against the cached box treat it as empty.
        /// </summary>
        private void DrawShorterVertBox()
        {
            cachedDrawnBox.Height -= GetFontHeightSpace() - 1;
            DrawVertBox(cachedDrawnBox.Left, cachedDrawnBox.Top, cachedDrawnBox.Height, cachedDrawnBox.Width,
                cachedDrawnBox.BottomMissing, Color.DarkGray, cachedDrawnBox.BottomExtended);
            cachedDrawnBox.Top = -10;
            cachedDrawnBox.Height = 0;
        }

        /// <summary>
        /// Draws an open bracket: a top line, a left side, and an optional bottom line. Setting
        /// drawnBoxCached tells HideBox there is something to erase.
        /// </summary>
        private void DrawVertBox(int left, int top, int height, int width, bool missBottom, Color inColor, int stretchBottom)
        {
            drawnBoxCached = true;

            Pen cp = new Pen(inColor);
            Graphics graph = richTextBox1.CreateGraphics();

            graph.DrawLine(cp, left, top, left + width, top);
            graph.DrawLine(cp, left, top, left, top + height);

            // stretchBottom of -1 means no stretch: a full-width bottom is drawn unless missBottom
            // is set. Any value of 0 or more draws a bottom of that length even when missBottom is
            // set.
            if (stretchBottom < 0 && !missBottom)
            {
                graph.DrawLine(cp, left, top + height, left + width, top + height);
            }
            else if(stretchBottom > -1)
            {
                graph.DrawLine(cp, left, top + height, left + stretchBottom, top + height);
            }


            cp.Dispose();
            graph.Dispose();
        }

        /// <summary>
        /// Erases only what changes when a box keeps its position but changes height: the old
        /// bottom line and, if the box shrank, the lower part of its left side.
        /// </summary>
        private void DrawVertBoxBottomOnly(int left, int top, int height, int width, bool missBottom, Color inColor, int stretchBottom, int heightDiff)
        {
            drawnBoxCached = true;

            Pen cp = new Pen(inColor);
            Graphics graph = richTextBox1.CreateGraphics();

            // Example: cached height 40 and new height 30 give heightDiff -10, so the white line
            // runs from top+10 to top+40. This erases the part of the side that will no longer be
            // redrawn. A growing box needs no side erase, because the new longer side covers it.
            if (heightDiff < 0)
            {
                int newTop = top - heightDiff;
                int newHeight = height + heightDiff;
                graph.DrawLine(cp, left, newTop, left, newTop + newHeight);
            }

            if (stretchBottom < 0 && !missBottom)
            {
                graph.DrawLine(cp, left, top + height, left + width, top + height);
            }
            else if (stretchBottom > -1)
            {
                graph.DrawLine(cp, left, top + height, left + stretchBottom, top + height);
            }


            cp.Dispose();
            graph.Dispose();
        }

        /// <summary>
        /// Draws a U shape (left side, bottom, right side, no top), used as a short underline for
        /// elements that fit on one line.
        /// </summary>
        private void DrawHorizBox(int left, int top, int height, int width, Color inColor)
        {
            drawnBoxCached = true;

            Pen cp = new Pen(inColor);
            Graphics graph = richTextBox1.CreateGraphics();
            graph.DrawLine(cp, left, top, left, top + height);
            graph.DrawLine(cp, left, top + height, left + width, top + height);
            graph.DrawLine(cp, left + width, top, left + width, top + height);
            cp.Dispose();
            graph.Dispose();         
        }

        /// <summary>
        /// Erases the error underline. When a horizontal element marker lies on the same text line
        /// and reaches at least as far right, the erase restores that marker's edge instead of
        /// leaving a white gap.
        /// </summary>
        private void HideErrorBox()
        {
            ErrorBoxColor boxColor = ErrorBoxColor.hide;

            if (!cachedDrawnBox.Vertical)
            {
                // The horizontal element box is cached 3 pixels higher than the line-height offset
                // used for the error underline (see topPos.Y -= 3 in ShowElementMarker), so +3
                // means both sit under the same text line.
                if (cachedDrawnBox.Top + 3 == cachedErrorBox.Top)
                {
                    if (cachedDrawnBox.Left + cachedDrawnBox.Width >= (cachedErrorBox.Left + cachedErrorBox.Width))
                    {
                        boxColor = ErrorBoxColor.hideButShowelementMarker;
                    }
                }
            }

            Point cachedScrollPosition = cachedErrorBox.ScrollPosition;
            Point currentScrollPosition = RtbCalls.GetScrollPosition(richTextBox1);

            // After scrolling, the cached pixel position no longer matches the screen, so no erase
            // is attempted.
            if (cachedScrollPosition != currentScrollPosition)
            {
                return;
            }

            int adjustedTop = cachedErrorBox.Top - (currentScrollPosition.Y - cachedScrollPosition.Y);
            int adjustedLeft = cachedErrorBox.Left - (currentScrollPosition.X - cachedScrollPosition.X);

            this.DrawErrorBox(adjustedLeft, adjustedTop, cachedErrorBox.Width, boxColor);
            
        }

        /// <summary>
        /// True when the error panel still has the bounds and scroll position recorded when it was
        /// shown.
        /// </summary>
        private bool ErrorPanelUnMoved()
        {
            Panel ep = xForm.ErrorMarker;
            return (ep.Left == cachedErrorBox.Left) && (ep.Top == cachedErrorBox.Top) && (ep.Width == cachedErrorBox.Width) 
                && RtbCalls.GetScrollPosition(richTextBox1) == cachedErrorBox.ScrollPosition;
        }

        /// <summary>
        /// Draws, erases, or erases-but-restores the 2-pixel error underline. A shown underline is
        /// semi-transparent red (alpha 155).
        /// </summary>
        private void DrawErrorBox(int left, int top, int width, ErrorBoxColor inBoxColor)
        {
            Color boxColor = Color.FromArgb(155, 255, 0, 0);
            bool sameAsCachedBox = false;

            if (inBoxColor == ErrorBoxColor.hide)
            {
                boxColor = Color.White;
            }
            else if (inBoxColor == ErrorBoxColor.hideButShowelementMarker)
            {
                boxColor = cachedDrawnBox.BoxColor;
            }
            else
            {
                // When a different underline is already on screen, it is erased first. This works
                // because ShowErrorMarker replaces cachedErrorBox only after this call, so
                // HideErrorBox still sees the old box.
                if (errorBoxIsCached)
                {
                    sameAsCachedBox = left == cachedErrorBox.Left && top == cachedErrorBox.Top && width == cachedErrorBox.Width
                      && RtbCalls.GetScrollPosition(richTextBox1) == cachedErrorBox.ScrollPosition;

                    if(!sameAsCachedBox)
                    {
                        HideErrorBox();
                    }
                }

                errorBoxIsCached = true;
            }

            int bottomLinePen = 2;

            Pen cp;
            Graphics graph = richTextBox1.CreateGraphics();


            // The shown and hidden modes draw one 2-pixel line in the chosen colour.
            if (inBoxColor != ErrorBoxColor.hideButShowelementMarker)
            {
                Debug.Print("show top: " + top);
                cp = new Pen(boxColor, 2);
                graph.DrawLine(cp, left, top, left + width, top);
            }
        
            else
            {
               
                Debug.Print("hide top: " + top);

                // The 2-pixel white line also covers the element marker's bottom edge, so a
                // 1-pixel line in the marker's colour is redrawn just above it.
                cp = new Pen(Color.White, 2);
                graph.DrawLine(cp, left, top, left + width, top);

                Pen p = new Pen(boxColor, 1);
                graph.DrawLine(p, left, top - 1, left + width, top - 1);
                p.Dispose();
            }

            cp.Dispose();
            graph.Dispose();
        }

        #endregion

        /// <summary>
        /// Resolves the reported line and position into a character-based error against the current
        /// text and keeps the original message. It then updates the form's error button and message
        /// before drawing the underline.
        /// </summary>
        public void ShowAnyError(XmlParseError inParseError, XmlForm.XmlErrorType errType)
        {
            currentXmlParseError = GetParseError(richTextBox1.Text, inParseError.LineNum, inParseError.LinePos);
            currentXmlParseError.Message = inParseError.Message;
            xForm.SetXmlErrorButtonVisible(errType);
            xForm.ShowAnyXmlErrorMessage();
            ShowErrorMarker(false);
        }

        /// <summary>
        /// Shows the underline for the current error, or erases it when there is none.
        /// </summary>
        public void ShowErrorMarker(bool hidePanel)
        {
            ShowErrorMarker(hidePanel, true);
        }

        /// <summary>
        /// When hideIfNoError is false and there is no error, nothing is changed; ShowElementMarker
        /// uses this to redraw the underline over its box without erasing anything.
        /// </summary>
        public void ShowErrorMarker(bool hidePanel, bool hideIfNoError)
        {
            try
            {
                hidePanel = true;

                if(currentXmlParseError == null && hideIfNoError)
                {
                    HideErrorBox();
                    // A width of -1 marks the cached error box as no longer shown.
                    cachedErrorBox.Width = -1;
                    return;
                }

                if (currentXmlParseError != null)
                {
                    int wordLen = currentXmlParseError.WordLen;

                    // Reducing the length by one makes endPos the position of the word's last
                    // character rather than the one after it. Single-character words keep length
                    // 1.
                    if (wordLen > 1)
                    {
                        wordLen--;
                    }

                    Point startPos = richTextBox1.GetPositionFromCharIndex(currentXmlParseError.CharPos);
                    Point endPos = richTextBox1.GetPositionFromCharIndex(wordLen + currentXmlParseError.CharPos);

                    int len = endPos.X - startPos.X;

                    // A negative length means the end position lies on a later visual line. A
                    // newline gets a fixed 7-pixel mark; otherwise the underline runs to 20 pixels
                    // short of the right edge, capped at 7 pixels per remaining character (for
                    // example, WordLen 5 becomes 4, giving a cap of 28).
                    if (len < 0)
                    {
                        char cChar = richTextBox1.Text[currentXmlParseError.CharPos];

                        if (cChar == '\n')
                        {
                            len = 7;
                        }
                        else
                        {
                            
                            len = richTextBox1.Width - 20 - startPos.X;

                            if (len > (wordLen * 7))
                            {
                                len = wordLen * 7;
                            }
                        }
                    }

                    int heightOfLine = GetFontHeightSpace();

                    // The underline is moved below the text line; for RtfFont.Arial it sits one
                    // pixel higher. The 2-pixel X offset is undone when drawing.
                    if (currentFont.Key == FlexPath.RtfFormatter.RtfFont.Arial)
                    {
                        startPos.Offset(2, heightOfLine - 1);
                    }
                    else
                    {
                        startPos.Offset(2, heightOfLine);
                    }


                    // Drawing mode paints the line and caches it. Panel mode shows the form's
                    // ErrorMarker panel and caches the panel's bounds, which ErrorPanelUnMoved
                    // compares against.
                    if (hidePanel)
                    {
                        DrawErrorBox(startPos.X - 2, startPos.Y, len, ErrorBoxColor.show);
                        cachedErrorBox = new ErrorBoxData(startPos.X - 2, startPos.Y, len, RtbCalls.GetScrollPosition(richTextBox1));
                    }
                    else
                    {
                        xForm.ErrorMarker.Visible = true;
                        Panel panel =  xForm.ErrorMarker;
                        xForm.ErrorMarker.BringToFront();
                        cachedErrorBox = new ErrorBoxData(panel.Left, panel.Top, panel.Width, RtbCalls.GetScrollPosition(richTextBox1));
                    }
                }
            }
            catch { }
        }

        #region timers

        /// <summary>
        /// Reports false when the key-down timer has not been created yet.
        /// </summary>
        private bool keyDownTimerEnabled
        {
            get
            {
                if (keyDownTimer == null)
                    return false;
                return keyDownTimer.Enabled;
            }
        }

        /// <summary>
        /// Measures the selected element's text span and shows a marker sized to it. A multi-line
        /// element gets a vertical bracket in the left margin; a single-line element gets an
        /// underline. Each call erases the cached box, caches the new one, draws it, and redraws
        /// the error underline on top.
        /// </summary>
        public void ShowElementMarker(bool hidePanel)
        {
            // While a deferred marker update is pending, direct calls are ignored; the timer's
            // tick stops the timer before calling here, so the deferred call goes through.
            if (markerTimer != null)
            {
                if (markerTimer.Enabled)
                {
                    return;
                }
            }

            hidePanel = true;

            if (initialising || keyDownTimerEnabled)
            {
                return;
            }

            try
            {
                int hscrollValue = RtbCallsStatic.GetHscroll(richTextBox1.Handle);

                bool showWavyBox = false;
                int inWavyBoxAreaScrollPos = 0;

                // DTD nodes get no marker; any existing box is removed.
                if (selectedHoldingElement != null)
                {
                    if (selectedHoldingElement.Type == AllNodes.NodeType.DTD)
                    {
                        HideBox();
                        return;
                    }
                }

                // Reset here and set to true only when the extra bottom-line panel ElementMarker2
                // is positioned below.
                xForm.ElementMarker.Tag = false;

                if (selectedHoldingElement == null)
                {
                    ShowErrorMarker(hidePanel);
                    return;
                }

                

                // The element's first character gives the marker's top-left point. initTop keeps
                // this Y so a later call can tell whether the cached box belongs to the same
                // element start.
                Point topPos = richTextBox1.GetPositionFromCharIndex(selectedLineCharPos + 1);

                if (richTextBox1.ZoomFactor != 1)
                {
                    float zoom = richTextBox1.ZoomFactor;

                    if (zoom > 1.3 && currentFont.Key == FlexPath.RtfFormatter.RtfFont.Arial)
                    {
                        topPos.Offset(-2, 1);
                    }
                }

                int initTop = topPos.Y;

                // With no indentation, elements listed as double-line are moved down 18 pixels.
                if (xmlColorer.IndentationMultiple == 0)
                {
                    if (xmlColorer.ListAllDblLineElements.Contains(selectedHoldingElement.SelfIndex))
                    {
                        topPos.Offset(0, 18);
                    }
                }



                // When the element's start has scrolled above the view, the top is clamped to -100
                // so the bracket runs off the top edge. The original Y is kept to detect a
                // one-line element.
                if (topPos.Y < -10)
                {
                    showWavyBox = true;
                    inWavyBoxAreaScrollPos = topPos.Y;
                    topPos.Y = -100;
                }

                Point bottomPos = richTextBox1.GetPositionFromCharIndex(selectedLineCharPosEnd - 1);

                if (richTextBox1.ZoomFactor != 1)
                {
                    float zoom = richTextBox1.ZoomFactor;

                    if (zoom > 1.3 && currentFont.Key == FlexPath.RtfFormatter.RtfFont.Arial)
                    {
                        topPos.Offset(-2, 1);
                    }
                }

                bool bottomExtended = false;


      

                // Checks the character NameLength + 4 positions before the element's End. When it
                // is not a newline, bottomExtended is set and the bracket later gets a longer
                // bottom line drawn by the second panel.
                int locToCheckn = selectedHoldingElement.End - selectedHoldingElement.NameLength - 4;

                if (locToCheckn > 0)
                {
                    char cc = richTextBox1.Text[locToCheckn];

                    if (cc != '\n')
                    {
                        bottomExtended = true;
                    }
                }

                #region debug output

                debugBuilderAppendLine("*ShowElementMarker Top: " + topPos.Y);

                debugBuilderAppendLine("*ShowElementMarker Bottom: " + bottomPos.Y);

                #endregion

                // -1 is the no-stretch value that DrawVertBox and DrawVertBoxBottomOnly expect.
                int lineStretch = -1;

                int heightAdjust = this.AdjustSize();

                int initHeight = bottomPos.Y;
                int height;

                // Example for a clamped top: original top -200 and bottom 50 give height 150,
                // spanning from -100 to 50. If the bottom is at the original top Y, the element is
                // one line, and height 0 selects the horizontal underline.
                if (showWavyBox)
                {
                    if (inWavyBoxAreaScrollPos == bottomPos.Y)
                    {
                        height = 0;
                    }
                    else
                    {
                        height = initHeight + 100;
                    }
                }
                else
                {
                    height = initHeight - topPos.Y;
                }


                Color markerColor = Color.DarkGray;

                // Red marks an erroneous element outside comments, light green anything inside a
                // comment, and dark gray everything else. The panel colour is only assigned when
                // it changes.
                if (selectedHoldingElement.Error && !selectedHoldingElement.InsideComment && (selectedHoldingElement.Type == AllNodes.NodeType.Element
                    || selectedHoldingElement.Type == AllNodes.NodeType.EmptyElement))
                {
                    markerColor = Color.Red;
                }

                else if (selectedHoldingElement.InsideComment)
                {
                    markerColor = Color.LightGreen;
                }

                if (xForm.ElementMarker.BackColor != markerColor)
                {
                    xForm.ElementMarker.BackColor = markerColor;
                }





                int markerWidth = 0;
                int markerHeight = 0;
                bool markerMissBottom = false;
                bool markerIsVertical = true;

                // With horizontal scrolling, the panel is positioned instead of drawing lines.
                if(hscrollValue > 0)
                {
                    hidePanel = false;
                }

                if (height > 0)
                {
                    
                    // Elements starting at the left margin, or the root element, have no room to
                    // the left. In this case the bracket is shortened by 20 pixels plus the extra
                    // height of a wrapped first line, measured from the end of that line.
                    if(hscrollValue == 0 && (topPos.X < 14 || selectedHoldingElement.SelfIndex < 1
                        || selectedHoldingElement.SelfIndex == xmlColorer.ListAllElements[0]))
                    {
                        int rightSideLocation = richTextBox1.Lines[richTextBox1.GetLineFromCharIndex(selectedLineCharPos)].Length + selectedLineCharPos;

                        Point EOL = richTextBox1.GetPositionFromCharIndex(rightSideLocation);

                        int offsetX = (int)(EOL.Y) - topPos.Y;
                        int finalWidth = 0;

                        if (offsetX > 0)
                        {
                            finalWidth = offsetX;
                        }

                        markerWidth = 1;
                        markerHeight = height - (20 + finalWidth);
                        int offsetY = -7;

                        xForm.ElementMarker.Size = new Size(6, height - (20 + finalWidth));
                        xForm.ElementMarker.Padding = new Padding(0, 0, 1, 0);

                        // In drawing mode, a -1 width and X of -10 keep this bracket out of view.
                        if (hidePanel)
                        {
                            topPos.X = -10;
                            markerWidth = -1;
                        }
                        else
                        {
                            if (xmlColorer.IndentationMultiple == 0)
                            {
                                topPos.Offset(offsetY, 20 + finalWidth + heightAdjust);
                                topPos.X = 5;
                            }
                            else
                            {
                                topPos.Offset(offsetY, 20 + finalWidth + heightAdjust);
                                if (topPos.X < 2 || topPos.X > 14)
                                    topPos.X = 2;
                            }
                        }
                    }
                    else
                    {
                        bool errorTagOpenSet = true;

                        // The bracket goes into the margin just left of the tag only when the
                        // element begins a line. A start at position 0 or 1 also counts as a line
                        // start.
                        if(selectedLineCharPos > 1)
                        {
                            char ccc = richTextBox1.Text[selectedLineCharPos - 1];

                            if (ccc != '\n')
                            {
                                errorTagOpenSet = false;
                            }
                        }
                        

                        if (errorTagOpenSet)
                        {

                            int leftAdjust = -13;

                            if (richTextBox1.ZoomFactor > 1)
                            {
                                leftAdjust = -15;
                            }

                            markerWidth = 6;
                            // Erroneous elements get a bracket 10 pixels shorter with no bottom
                            // line.
                            if (selectedHoldingElement.Error)
                            {
                                markerHeight = height - 10;
                                markerMissBottom = true;
                                xForm.ElementMarker.Size = new Size(6, height - 10);
                                xForm.ElementMarker.Padding = new Padding(1, 1, 0, 0);
                                topPos.Offset(leftAdjust, 10 + heightAdjust);
                            }
                            else
                            {
                                topPos.Offset(leftAdjust, 10 + heightAdjust);

                                if (bottomExtended)
                                {
                                    // The bracket is lengthened by half the line height (rounded
                                    // down to an even value), minus one. For example, a line
                                    // height of 15 becomes 14, adding 6 pixels. The bottom line is
                                    // stretched to the end of the element's last text, and
                                    // ElementMarker2 draws the same line as a panel.
                                    int fontHeightSpace = GetFontHeightSpace();

                                    if (fontHeightSpace % 2 == 1)
                                    {
                                        fontHeightSpace--;
                                    }

                                    height = height + fontHeightSpace/2;
                                    height = height - 1;
                                   
                                    xForm.ElementMarker2.Height = 1;

                                    int mel = topPos.X + 5;

                                    xForm.ElementMarker.Tag = true;
                                    xForm.ElementMarker2.Location = new Point(mel - 1, topPos.Y - 3 + height);

                                    lineStretch = bottomPos.X - topPos.X;

                                    xForm.ElementMarker2.Width = bottomPos.X - mel;
                                    xForm.ElementMarker2.BringToFront();
                                }

                                xForm.ElementMarker.Size = new Size(6, height);
                                xForm.ElementMarker.Padding = new Padding(1, 1, 0, 1);
                                markerHeight = height;
                            }
                        }
                        else
                        {
                            markerHeight = height;

                            markerWidth = 8;
                            xForm.ElementMarker.Size = new Size(8, height);
                            xForm.ElementMarker.Padding = new Padding(1, 1, 0, 1);
                            topPos = new Point(5, topPos.Y + 10 + heightAdjust);
                        }
                    }
                }
                else
                {
                    // A single-line element is underlined from its first to its last character,
                    // one line height below its top (one pixel less for RtfFont.Arial), matching
                    // the error underline.
                    int width = bottomPos.X - topPos.X;
                    markerWidth = width;
                    markerHeight = 2;
                    markerIsVertical = false;
                    xForm.ElementMarker.Size = new Size(width, 2);
                    xForm.ElementMarker.Padding = new Padding(1, 0, 1, 1);
                    int heightOfLine = GetFontHeightSpace();
                    
                    if (currentFont.Key == FlexPath.RtfFormatter.RtfFont.Arial)
                    {
                        topPos.Offset(0, heightOfLine - 1);
                    }
                    else
                    {
                        topPos.Offset(0, heightOfLine);
                    }
                }

                xForm.ElementMarker.Location = new Point(topPos.X - 1, topPos.Y - 2);

             

                // Without a parse error, any leftover error underline is erased before the new box
                // is drawn.
                if (currentXmlParseError == null)
                {
                    HideErrorBox();
                    cachedErrorBox.Width = -1;
                }

               
                    int fontHeightSpacex;

                    // Drawing coordinates are shifted one pixel left and up, and the size is
                    // reduced by one pixel, so the lines sit just inside the panel bounds.
                    if (markerIsVertical)
                    {
                        topPos.Y -= 2;
                        topPos.X -= 1;

                        markerHeight -= 1;
    
                        markerWidth = markerWidth - 1;

                        // When the same element was last shown as a horizontal underline, that
                        // underline is erased at its own position. The cached top is then moved
                        // down one line height less one pixel before the general erase below.
                        if (!cachedDrawnBox.Vertical && initTop == cachedDrawnBox.InitialTop)
                        {
                            HideBox(topPos.X, topPos.Y, markerHeight, markerWidth,
                                markerIsVertical, markerMissBottom, markerColor, lineStretch);
                            fontHeightSpacex = GetFontHeightSpace();
                            cachedDrawnBox.Top += (fontHeightSpacex - 1);

                        }
                    }
                    else
                    {
                        topPos.X -= 1;
                        topPos.Y -= 3;

                        if (!cachedDrawnBox.Vertical && initTop == cachedDrawnBox.InitialTop)
                        {
                            HideBox(topPos.X, topPos.Y, markerHeight, markerWidth,
                                markerIsVertical, markerMissBottom, markerColor, lineStretch);
                            fontHeightSpacex = GetFontHeightSpace();
                            cachedDrawnBox.Top += (fontHeightSpacex - 1);
                        }
                    }

                   

                    // The erase must run before CacheBoxData, which overwrites the only record of
                    // where the old lines are. InitialTop is set separately because the
                    // BoxDimensions constructor does not take it.
                    HideBox(topPos.X, topPos.Y, markerHeight, markerWidth,
                    markerIsVertical, markerMissBottom, markerColor, lineStretch);
                    CacheBoxData(topPos.X, topPos.Y, markerHeight, markerWidth,
                    markerIsVertical, markerMissBottom, markerColor, lineStretch);
                    cachedDrawnBox.InitialTop = initTop;

                if (hidePanel)
                {
                    // Elements whose error is an open start tag get no drawn box.
                    if (selectedHoldingElement.ErrorType != AllNodes.NodeErrorType.StartTagOpen)
                    {
                        if (markerIsVertical)
                        {
                            DrawVertBox(topPos.X, topPos.Y, markerHeight, markerWidth, markerMissBottom, markerColor, lineStretch);
                        }
                        else
                        {
                            DrawHorizBox(topPos.X, topPos.Y, markerHeight, markerWidth, markerColor);
                        }
                    }
                }


                // Redraws the error underline last so it stays visible over the element box;
                // passing false keeps it from erasing when there is no error.
                ShowErrorMarker(hidePanel, false);

                MyInkedit myRtb = (MyInkedit)richTextBox1;
                myRtb.InhibitPaint = false;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Extra vertical pixels for larger fonts and zoom: 1 for sizes 21–23, 2 for 24 and above,
        /// plus ZoomFactor×2.3 rounded when zoomed in. For example, size 24 at zoom 1.5 gives 2 + 3
        /// (3.45 rounds to 3), so 5.
        /// </summary>
        private int  AdjustSize()
        {
            int adjust = 0;
            int fontSize = currentFont.Value;

            if (fontSize > 0x14 && fontSize < 0x18)
            {
                adjust = 1;
            }
            else if (fontSize >= 0x18)
            {
                adjust = 2;
            }

            if (richTextBox1.ZoomFactor > 1)
            {
                adjust += Convert.ToInt32(richTextBox1.ZoomFactor * 2.3);
            }

            return adjust;
        }

        public Font CurrentFontInstance
        {
            get
            {
                return currentFontInstance;
            }
        }

        public KeyValuePair<FlexPath.RtfFormatter.RtfFont, int> CurrentFont
        {
            get
            {
                return currentFont;
            }
            // The Font object is rebuilt only when the face or size actually changes.
            set
            {
                if (currentFont.Value != value.Value || currentFont.Key != value.Key)
                {
                    UpdateCurrentFontInstance(value);
                    currentFont = value;
                }
            }
        }

        private KeyValuePair<FlexPath.RtfFormatter.RtfFont, int> UpdateCurrentFontInstance(KeyValuePair<FlexPath.RtfFormatter.RtfFont, int> value)
        {
            // The stored size is halved for the Font object; a value of 20 gives a 10-point font.
            currentFontInstance = new Font(FlexPath.RtfFormatter.GetFontName(value.Key), (value.Value / 2));
            return value;
        }

        /// <summary>
        /// Looks up the pixel height of one text line from a table covering sizes 16–26, with
        /// per-face values for some sizes; any other size gives 0. The result is scaled by the zoom
        /// factor. For example, size 18 with RtfFont.Consolas gives 15, and at zoom 1.5 gives 22
        /// (Convert.ToInt32 rounds 22.5 to even).
        /// </summary>
        private int GetFontHeightSpace()
        {
            int fSize = currentFont.Value;
            FlexPath.RtfFormatter.RtfFont fName = currentFont.Key;
            int retVal = 0;


            if(fSize == 16)
            {
                if (fName == FlexPath.RtfFormatter.RtfFont.Consolas)
                {
                    retVal = 14;
                }
                else if (fName == FlexPath.RtfFormatter.RtfFont.Arial)
                {
                    retVal = 16;
                }
                else
                {
                    retVal = 15;
                }
            }

            if (fSize == 17)
            {
                retVal = 15;
                if (fName == FlexPath.RtfFormatter.RtfFont.Arial)
                {
                    retVal = 16;
                }
            }

            // Sizes 16 and 17 are handled by the separate ifs above; this chain starts at 18, so
            // their values are not overwritten.
            if(fSize == 18)
            {
                if (fName == FlexPath.RtfFormatter.RtfFont.Consolas)
                {
                    retVal = 15;
                }
                else if (fName == FlexPath.RtfFormatter.RtfFont.Arial)
                {
                    retVal = 17;
                }
                else
                {
                    retVal = 16;
                }
            }
            else if (fSize == 19)
            {
                retVal = 17;

                if (fName == FlexPath.RtfFormatter.RtfFont.Arial)
                {
                    retVal = 19;
                }
            }
            else if (fSize == 20)
            {
                retVal = 17;
                if (fName == FlexPath.RtfFormatter.RtfFont.Arial)
                {
                    retVal = 19;
                }
            }
            else if (fSize == 21)
            {
                retVal = 18;
                if (fName == FlexPath.RtfFormatter.RtfFont.Arial)
                {
                    retVal = 19;
                }
            }
            else if (fSize == 22)
            {
                retVal = 20;
            }
            else if (fSize == 23)
            {
                retVal =  20;
            }
            else if (fSize == 24)
            {
                retVal =  21;
            }
            else if (fSize == 25)
            {
                retVal = 22;
            }
            else if (fSize == 26)
            {
                retVal =  22;
            }

            return Convert.ToInt32(retVal * richTextBox1.ZoomFactor);
        }

        public Stack<ChangedText> UndoStack
        {
            get
            {
                return undoStack;
            }
            set
            {
                undoStack = value;
            }
        }

        /// <summary>
        /// Restores the previous/next selection stacks saved for a file and refreshes their
        /// buttons, or creates empty ones bound to the form's buttons. Returns the file's data so
        /// the caller can reuse it.
        /// </summary>
        private XmlFileInfo.FileData InitSelectionStacks(string newFile)
        {
            XmlFileInfo.FileData xfd = frmMainLocal.OpenedFileInfo[newFile];

            if (xfd != null)
            {
                selStack = xfd.PreviousSelections;
                selStack.updateButton();
                prevSelStack = xfd.NextSelections;

                if (prevSelStack == null)
                {
                    prevSelStack = new SelectionStack(xForm.NextSelectionButton);
                }
                else
                {
                    prevSelStack.updateButton();
                }
            }
            else
            {
                selStack = new SelectionStack(xForm.PrevSelectionButton);
                prevSelStack = new SelectionStack(xForm.NextSelectionButton);
            }

            return xfd;
        }
     
        /// <summary>
        /// Restarts the timer on every call, so a burst of calls produces one marker update after
        /// the last one. Reusing one timer avoids attaching the Tick handler more than once.
        /// </summary>
        private void initmarkerTimer(int interval)
        {
            if (markerTimer == null)
            {
                markerTimer = new Timer();
                markerTimer.Tick += new EventHandler(markerTimer_Tick);
            }

            markerTimer.Stop();
            markerTimer.Interval = interval;
            markerTimer.Start();
        }

        private void markerTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first is required, because ShowElementMarker returns early while this timer
            // is enabled.
            markerTimer.Stop();
            ShowElementMarker(true);
        }

        /// <summary>
        /// Defers a focus-related action: element-marker actions wait 300 ms, all others 1 ms,
        /// which runs them after the current event finishes. The action type travels in the timer's
        /// Tag.
        /// </summary>
        public void initfocusTimer(FocusType focusType, int selectionLength)
        {
            if(focusTimer == null)
            {
                focusTimer = new Timer();
                focusTimer.Tick += new EventHandler(focusTimer_Tick);
            }

            if(focusType == FocusType.elementMarker)
            {
                focusTimer.Interval = 300;
            }
            else
            {
                focusTimer.Interval = 1;
            }

            focusSelectionLength = selectionLength;

            // Only the element-marker and refocus actions leave the colorer's update timer
            // running.
            if (!(focusType == FocusType.elementMarker || focusType == FocusType.reFocus))
            {
                xmlColorer.DisableUpdaterTimer();
            }
            

            focusTimer.Stop();
            focusTimer.Tag = focusType;
            focusTimer.Start();
        }

        public void StopFocusTimer()
        {
            if(focusTimer != null)
            {
                focusTimer.Stop();
            }
        }

        private void focusTimer_Tick(object sender, EventArgs e)
        {
            focusTimer.Stop();

            FocusType ftType = (FocusType)focusTimer.Tag;

            // The editor receives focus for every action except the element-marker one, and its
            // selection length is restored to the current selection text, except when refocusing
            // with the stored length.
            if(ftType != FocusType.elementMarker)
            {
                richTextBox1.Focus();
            }

            if (!(ftType == FocusType.reFocus || ftType == FocusType.elementMarker))
            {
                richTextBox1.SelectionLength = currentSelectionText.Length;
            }

            switch (ftType)
            {
                case FocusType.elementMarker:
                    xForm.MouseLeaveElementMarker();
                    break;
                case FocusType.unIndent:
                    // Indent, unindent and cut are replayed by calling the key-down handler with a
                    // synthetic key and a null sender.
                    richTextBox1_KeyDown(null, new KeyEventArgs(Keys.Tab | Keys.Shift));
                    break;
                case FocusType.indent:
                    richTextBox1_KeyDown(null, new KeyEventArgs(Keys.Tab));
                    break;
                case FocusType.toggleAllIndents:
                    toggleIndentMultipler();
                    break;
                case FocusType.reFocus:
                    richTextBox1.Select(currentSelectionStart, focusSelectionLength);
                    HandleSelectionChange(false);
                    break;
                case FocusType.cut:
                    richTextBox1_KeyDown(null, new KeyEventArgs(Keys.X | Keys.Control));
                    break;
            }
        }

        /// <summary>
        /// Each call restarts the 200 ms countdown, so the repeat counters below are reset only
        /// once calls have stopped for 200 ms.
        /// </summary>
        public void initRepeatKeyTimer(RepeatKeyType functionArgument)
        {
            if (repeatKeyTimer == null)
            {
                repeatKeyTimer = new Timer();
                repeatKeyTimer.Tick += new EventHandler(repeatKeyTimer_Tick);
                repeatKeyTimer.Interval = 200;
            }

            repeatKeyTimer.Stop();
            repeatKeyTimer.Tag = functionArgument;
            repeatKeyTimer.Start();
        }
        private void repeatKeyTimer_Tick(object sender, EventArgs e)
        {
            repeatKeyTimer.Stop();

            switch ((RepeatKeyType)repeatKeyTimer.Tag)
            {
                case RepeatKeyType.none:
                    break;
                case RepeatKeyType.back:
                    repeatBackKey = 0;
                    suspendBackspaceRepeat = false;
                    break;                   
                case RepeatKeyType.delete:
                    repeatDelKey = 0;
                    suspendDeleteRepeat = false;
                    break;			
                case RepeatKeyType.sQuote:
                    break;					
                case RepeatKeyType.dQuote:
                    break;
            }
        }

        /// <summary>
        /// Defers a selection change by 50 ms and flags it as pending. The tick reads the arguments
        /// as bool, bool, int in that order, so callers must pass exactly those three values.
        /// </summary>
        public void initSelectionTimer(params object[] changeArg)
        {
            if (selectionTimer == null)
            {
                selectionTimer = new Timer();
                selectionTimer.Tick += new EventHandler(selectionTimer_Tick);
                selectionTimer.Interval = 50;
            }

            selectionTimer.Stop();
            selectionTimer.Tag = changeArg;
            onSelectionTimer = true;
            selectionChangeOnly = true;
            selectionTimer.Start();
        }

        private void selectionTimer_Tick(object sender, EventArgs e)
        {
            selectionTimer.Stop();
            object[] changeArg = (object[])selectionTimer.Tag;
            HandleSelectionChange((bool)changeArg[0], (bool)changeArg[1], (int)changeArg[2]);
            onSelectionTimer = false;
        }

        /// <summary>
        /// Pending window messages are processed first. If key changes are still unhandled, the
        /// attribute timer is not restarted, so attribute population waits for a later call.
        /// </summary>
        private void initPopulateAttsTimer()
        {          
            bool unhandledRemains = true;

            if (populateAttsTimer == null)
            {
                populateAttsTimer = new Timer();
                populateAttsTimer.Tick += new EventHandler(populateAttsTimer_Tick);
                populateAttsTimer.Interval = 100;
            }

            Application.DoEvents();

            if (unhandledKeyChangesRemain())
            {
                return;
            }

            populateAttsTimer.Stop();
            populateAttsTimer.Start();
        }

        #endregion

        public int GetAbsLineNumber(int position, string str, out int colPos)
        {
            colPos = 0;

            if (position < 1 || str == "" || position >= str.Length)
            {
                return 0;
            }

            int lNum = 0;
            bool exTest = false;
            string fullStrBefore = "";

            try
            {
                fullStrBefore = str.Substring(0, position);
            }
            catch
            {
                exTest = true;
            }

            if (exTest)
            {
                return 0;
            }

            int len = fullStrBefore.Length;

            lNum = 1;
            char cChar = '\n';


            // With no newline before the position, the column is position + 1. For example,
            // position 1 in "abc" is column 2.
            colPos = position + 1;

            for (int i = len - 1; i > -1; i--)
            {
                if (fullStrBefore[i] == cChar)
                {
                    lNum++;

                    // Every tenth line, pending messages are processed. If key changes are then
                    // unhandled, the scan stops early and returns a partial count.
                    if (lNum % 10 == 0)
                    {
                        Application.DoEvents();

                        if (unhandledKeyChangesRemain())
                        {
                            break;
                        }


                    }

                    if (lNum == 2)
                    {
                        colPos = len - i;
                    }
                }

            }

            fullStrBefore = null;

            return lNum;
        }

        /// <summary>
        /// Builds a prefixed name for a qualified name. A URI equal to the parent's takes the
        /// parent's prefix; the xmlNamespaceConst URI gets "xml"; a URI known to xmlNamespaces gets
        /// its recorded prefix; the XML Schema namespace gets "xs". Any other URI, or an empty
        /// prefix, leaves the bare name. The parent check comes first, so it wins over the later
        /// cases.
        /// </summary>
        private string GetPrefixedNameFromQ(XmlQualifiedName qName, string parentPrefix, string parentUri)
        {
            string theName = qName.Name;
            string theUri = qName.Namespace;

            if (theUri == string.Empty)
            {
                // no namespace: the name is returned without a prefix
                return theName;
            }
            else if (theUri == parentUri)
            {
                if (parentPrefix != string.Empty)
                {
                    theName = (parentPrefix + ':' + theName);
                }
            }
            else if (theUri == xmlNamespaceConst)
            {
                theName = "xml" + ":" + theName;
            }
            else if (xmlNamespaces.NamespaceUris.ContainsKey(theUri))
            {
                string thePrefix = xmlNamespaces.NamespaceUris[theUri].Prefix;
                if (thePrefix != string.Empty)
                {                    

                    theName = (thePrefix + ':' + theName);
                }
            }
            else if (theUri == "http://www.w3.org/2001/XMLSchema")
            {
                theName = "xs:" + theName;
            }

            return theName;
        }
    }
}
