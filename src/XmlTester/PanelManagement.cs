/*
 * Tracks a recorded collapse state for each of four named SplitContainers and toggles the panel
 * holding a given control, coordinating its container with the outer container two parents up.
 * TogglePanels reads the recorded states through GetOwnerSplitterPanels, sets collapsed flags,
 * minimum sizes and splitter distances, then records the change through SetCollapsedPanelChange.
 * The dictionary, not the controls' own collapsed flags, drives every decision, so it must be
 * updated after each visual change. Container names other than the four seeded ones make the
 * lookups throw KeyNotFoundException.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace XmlTester
{
  class PanelManagement
  {
    /// <summary>
    /// Keyed by SplitContainer.Name; each value says which of that container's panels are recorded
    /// as collapsed.
    /// </summary>
    Dictionary<String, PanelState> IsSplitContainerCollapsedList;

    public PanelManagement()
    {
      IsSplitContainerCollapsedList = new Dictionary<string, PanelState>(10);
      IsSplitContainerCollapsedList.Add("splitContainer1", PanelState.None);
      IsSplitContainerCollapsedList.Add("splitContainer2", PanelState.None);
      IsSplitContainerCollapsedList.Add("splitContainer6", PanelState.None);
      IsSplitContainerCollapsedList.Add("splitContainer7", PanelState.None);
    }


    /// <summary>
    /// ctl must sit inside sc1, and sc1 must itself sit in a SplitterPanel of another
    /// SplitContainer; both containers need dictionary entries, otherwise a cast or lookup throws
    /// and the catch below reports it.
    /// </summary>
    public void TogglePanels(Control ctl, Control sc1)
    {
      try
      {
        //ctl: the control whose panel is toggled
        //sc1: the splitcontainer holding that control

        SplitContainer panelContainer = (SplitContainer)sc1;
        SplitterPanel spActive = null;
        SplitterPanel spPassive = null;
        bool isActiveCollapsed = false;
        bool isOtherCollapsed = false;
        bool isInPanel1 = false;

        // The out values describe sc1 relative to ctl: whether ctl's panel and its sibling are
        // recorded as collapsed, and whether ctl is in Panel1.
        GetOwnerSplitterPanels(ctl, panelContainer, out spActive, out spPassive, out isActiveCollapsed, out isOtherCollapsed, out isInPanel1);

        //outer splitcontainer that contains panelContainer
        SplitterPanel spActive6 = null;
        SplitterPanel spPassive6 = null;
        bool isActiveCollapsed6 = false;
        bool isOtherCollapsed6 = false;
        bool m_isInPanel1 = false;

        // The first Parent is the SplitterPanel holding panelContainer; the second is the outer
        // SplitContainer that owns that panel.
        SplitContainer spContainer6 = (SplitContainer)panelContainer.Parent.Parent;        

        GetOwnerSplitterPanels(ctl, spContainer6, out spActive6, out spPassive6, out isActiveCollapsed6, out isOtherCollapsed6, out m_isInPanel1);

        // Layout is suspended on both containers so the size and splitter changes below are
        // applied together at ResumeLayout.
        panelContainer.SuspendLayout();
        spContainer6.SuspendLayout();

        // First reapply the recorded state of the sibling panel in each container, so the controls
        // match the dictionary before ctl's panel is toggled.
        collapsePanel(panelContainer, !isInPanel1, isOtherCollapsed);
        collapsePanel(spContainer6, !m_isInPanel1, isOtherCollapsed6);
        
        
        //Expand
        if (isActiveCollapsed == true) 
        {
          // Expanding: the outer Panel1 minimum becomes 221 when ctl's outer panel was collapsed
          // and ctl is in the inner Panel1, 190 when ctl is in the inner Panel2, and 417 when the
          // outer panel was open.
          if (isActiveCollapsed6 == true)
          {
            if (isInPanel1 == true)
              spContainer6.Panel1MinSize = 190 + 31;
            else
              spContainer6.Panel1MinSize = 190 ;
          }
          else
          {
          spContainer6.Panel1MinSize = 190 + 227 ;
          }

          // A collapsed outer panel is shown and recorded first so the inner panel has room; when
          // that outer panel is Panel1 the splitter goes to 223 for an inner Panel1 control or 193
          // otherwise.
          if (isActiveCollapsed6 == true)
          {                                       
            collapsePanel(spContainer6, m_isInPanel1, false);
            SetCollapsedPanelChange(spContainer6, m_isInPanel1, false);

            if (m_isInPanel1 == true)
            {
              if (isInPanel1 == true)
                spContainer6.SplitterDistance = 190 + 33;
              else
                spContainer6.SplitterDistance = 190 + 3;
            }
          }
          else
          {
            if (isInPanel1 == true)
              panelContainer.Panel1MinSize = 190 + 31;
            else
            {
              panelContainer.Panel2MinSize = 190;
              if (!isInPanel1 && !isActiveCollapsed6)
              {
                // Example: an inner width of 500 exceeds 417, so the splitter goes to 500 - 190 -
                // 4 = 306; narrower containers put it at 221.
                if (panelContainer.Width > 190 + 227)
                  panelContainer.SplitterDistance = panelContainer.Width - 190 - 4;
                else
                  panelContainer.SplitterDistance = 190 + 31;
              }
            }                
          }
          collapsePanel(panelContainer, isInPanel1, false);
          SetCollapsedPanelChange(panelContainer, isInPanel1, false);
        }
        else //isActiveCollapsed == false
        {
          // Collapsing: ctl's current width is stored in its Tag before the panel hides it.
          SetCachedControlWidth(ctl);

          //minimum width available
          if (isInPanel1 == true)
            panelContainer.Panel1MinSize = 0;
          else
            panelContainer.Panel2MinSize = 0;

          // If the sibling inner panel is already recorded as collapsed, the outer panel holding
          // the whole container is collapsed instead; ctl's inner panel is then only marked
          // collapsed in the dictionary below.
          if (isOtherCollapsed == true)
          {
            collapsePanel(spContainer6, m_isInPanel1, true);
            SetCollapsedPanelChange(spContainer6, m_isInPanel1, true);
          }
          else
          {
            if (m_isInPanel1 == true)
            {
              if (isInPanel1 == true)
              {
                spContainer6.Panel1MinSize = 190;
                spContainer6.SplitterDistance = 0;
              }
              else
              {
                spContainer6.Panel1MinSize = 190 + 31;
                spContainer6.SplitterDistance = 0;
              }
            }
            // Whichever branch ran above, the outer splitter and Panel1 minimum end at 190 for an
            // inner Panel1 control or 221 for an inner Panel2 control.
            if (isInPanel1 == true)
            {
              spContainer6.Panel1MinSize = 190;
              spContainer6.SplitterDistance = 190;
            }
            else
            {
              spContainer6.Panel1MinSize = 190 + 31;
              spContainer6.SplitterDistance = 190 + 31;
            }
            collapsePanel(panelContainer, isInPanel1, true);
          }
          SetCollapsedPanelChange(panelContainer, isInPanel1, true);        
        }

        // Only for the outer container named splitContainer6: its splitter is fixed while the
        // inner container's Panel1 alone is recorded as collapsed, and freed in every other state.
        if (spContainer6.Name == "splitContainer6")
        {
          if (IsSplitContainerCollapsedList[panelContainer.Name] == PanelState.Panel1)
          {
            spContainer6.IsSplitterFixed = true;
          }
          else
          {
            spContainer6.IsSplitterFixed = false;
          }
        }
        
        panelContainer.ResumeLayout();
        spContainer6.ResumeLayout();
      }
      catch (Exception ex)
      {
        // Any failure, including an unknown container name or a failed cast, is reported with its
        // stack trace.
        MessageBox.Show("Panel Resize Error:\r\n" + ex.StackTrace);
      }
    }

    /// <summary>
    /// Returns the container name plus both, none, p1 or p2 for its recorded state, e.g.
    /// "splitContainer2 p1".
    /// </summary>
    public string SplitPanelState(SplitContainer sc)
    {
      PanelState isCollapsed = IsSplitContainerCollapsedList[sc.Name];
      string message = "";
      if (isCollapsed == PanelState.Both)
      {
        message = sc.Name + " both";
      }
      else if (isCollapsed == PanelState.None)
      {
        message = sc.Name + " none";
      }
      else if (isCollapsed == PanelState.Panel1)
      {
        message = sc.Name + " p1";
      }
      else if(isCollapsed == PanelState.Panel2)
      {
        message = sc.Name + " p2";
      }
      return message;
    }

    private void SetCollapsedPanelMode(SplitContainer sc, PanelState val)
    {
      IsSplitContainerCollapsedList[sc.Name] = val;
    }
    
    //Get the size mode (isPanel1, isPanel2, Both or None) of panel1 or panel2 in the splitcontainer
    //if panel1 only is collapsed, isPanelCollapsed = panel1
    //if panel2 only is collapsed, isPlanelCollapsed = panel2
    //if panel1 and panel2 arre collapsed, isPanelCollapsed = both
    //else, isPanelCollapsed = none 
    private PanelState GetCollapsedPanelMode(SplitContainer sc, out bool isPanel1, out bool isPanel2)
    {
      isPanel1 = false;
      isPanel2 = false;

      PanelState isCollapsed = IsSplitContainerCollapsedList[sc.Name];
      if (isCollapsed == PanelState.Both)
      {
        isPanel1 = true;
        isPanel2 = true;
      }
      else if (isCollapsed == PanelState.Panel1)
      {
        isPanel1 = true;
      }
      else if (isCollapsed == PanelState.Panel2)
      {
        isPanel2 = true;
      }

      return isCollapsed;
    }

    private int GetCachedControlWidth(Control ctl)
    {
      return Convert.ToInt32(ctl.Tag);
    }
    private void SetCachedControlWidth(Control ctl)
    {
      ctl.Tag = ctl.Width;
    }
    
    //Collapse or uncollapse Panel1 or Panel2 in splitcontainer
    private void collapsePanel(Control sc1, bool doPanel1, bool doCollapse)
    {
      SplitContainer panelContainer = (SplitContainer)sc1;
      if (doPanel1 == true)
      {
        panelContainer.Panel1Collapsed = doCollapse;
      }
      else
      {
        panelContainer.Panel2Collapsed = doCollapse;
      }
    }

    // Set Collapse or uncollapse to Panel1 or Panel2 in splitcontainer to save the option
    private void SetCollapsedPanelChange(SplitContainer sc, bool doPanel1, bool doCollapse)
    {
      // State table: None plus collapsing Panel2 gives Panel2, Panel1 plus collapsing Panel2 gives
      // Both, Both plus uncollapsing Panel1 gives Panel2, and uncollapsing the only collapsed
      // panel gives None; combinations with no branch keep the None default.
      PanelState currState = IsSplitContainerCollapsedList[sc.Name];
      PanelState newState = PanelState.None;

      if (doCollapse == true) //collapse
      {
        if (currState == PanelState.None)
        {
          if (doPanel1 == true)
          {
            newState = PanelState.Panel1;
          }
          else
          {
            newState = PanelState.Panel2;
          }
        }
        else if (currState == PanelState.Panel1)
        {
          if (doPanel1 == false)
          {
            newState = PanelState.Both;
          }
        }
        else if (currState == PanelState.Panel2)
        {
          if (doPanel1 == true)
          {
            newState = PanelState.Both;
          }
        }
        else //Both
        {
          newState = PanelState.Both;
        }
      }
      else //uncollapse
      {
        if (currState == PanelState.None)
        {
        }
        else if (currState == PanelState.Both)
        {
          if (doPanel1 == true)
          {
            newState = PanelState.Panel2;
          }
          else
          {
            newState = PanelState.Panel1;
          }
        }
        else if (currState == PanelState.Panel1)
        {
          if (doPanel1 == false)
          {
            newState = currState;
          }
        }
        else if (currState == PanelState.Panel2)
        {
          if (doPanel1 == true)
          {
            newState = currState;

          }
        }
      }
      IsSplitContainerCollapsedList[sc.Name] = newState;
    }

    
    private void GetOwnerSplitterPanels(Control ctl, SplitContainer spContainer, out SplitterPanel spActive, 
                                        out SplitterPanel spPassive, out bool isActiveCollapsed, 
                                        out bool isOtherCollapsed, out bool isInPanel1)
    {
      // In Panel1 the recorded flags map straight to active and other; otherwise the out arguments
      // are swapped so isActiveCollapsed always refers to ctl's panel.
      if (spContainer.Panel1.Contains(ctl)) 
      {      
        spActive = spContainer.Panel1;
        spPassive = spContainer.Panel2;
        GetCollapsedPanelMode(spContainer, out isActiveCollapsed, out isOtherCollapsed);
        isInPanel1 = true;
      }
      else
      {
        spActive = spContainer.Panel2;
        spPassive = spContainer.Panel1;
        GetCollapsedPanelMode(spContainer, out isOtherCollapsed, out isActiveCollapsed);
        isInPanel1 = false;
      }
    }

    //collapse/expand panel state
    public enum PanelState
    {
      None,  //none
      Both,   //both
      Panel1, //panel 1
      Panel2 //panel 2
    }

  }

}
