using System.Windows.Forms;
using FlexPath;

namespace XmlTester
{
    /// <summary>
    /// Lets control.freezeControl() and control.unFreezeControl() be written on any control.
    /// </summary>
    static class ControlExtensions
    {
        /// <summary>
        /// Stops redrawing; pair with unFreezeControl.
        /// </summary>
        public static void freezeControl(this Control control)
        {
            SlimFlex.freezeControl(control);
        }

        public static void unFreezeControl(this Control control)
        {
            SlimFlex.unFreezeControl(control);
        }
    }
}
