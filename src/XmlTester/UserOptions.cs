/*
 * Serializable user preferences for RTF display, defaulting to the Consolas font at size 18
 * through the constructor.
 */
using System;
using System.Xml.Xsl;

namespace XmlTester
{
  [Serializable]
  public class UserOptions
  {
    private FlexPath.RtfFormatter.RtfFont rtfFont;
    /// <summary>
    /// The size is stored as given; no range is checked.
    /// </summary>
    private int rtfFontSize;

    public UserOptions()
    {
      rtfFont = FlexPath.RtfFormatter.RtfFont.Consolas;
      rtfFontSize = 18;
    }

    public FlexPath.RtfFormatter.RtfFont RtfFont
    {
      get
      {
        return rtfFont;
      }
      set
      {
        rtfFont = value;
      }
    }
    public int RtfFontSize
    {
      get
      {
        return rtfFontSize;
      }
      set
      {
        rtfFontSize = value;
      }
    }
  }
}
