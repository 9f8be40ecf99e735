using System;

namespace XmlTester
{
    /// <summary>
    /// Print details passed to a RichPrintEventHandler.
    /// </summary>
    public class RichPrintEventArgs : EventArgs
    {
    }
}
