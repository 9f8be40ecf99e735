using System;
using System.Windows.Forms;

namespace XmlTester
{
    /// <summary>
    /// XPath function-help window (XmlForm.xpathHelperTool). XmlForm tells it which function the
    /// XPath editor is on; nothing in the program creates one yet.
    /// </summary>
    public class XPathHelperTool : Form
    {
        public void NavigateToFunction(string functionName)
        {
            this.Text = functionName;
        }
    }
}
