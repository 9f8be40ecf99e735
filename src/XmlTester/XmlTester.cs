/*
 * Declares delegate signatures for the namespace. There are three internal string-returning
 * callbacks, taking file indexes, paths or contents with an AsyncContext, or a StreamReader. One
 * returns SchemaSetResults and takes recompile flags. Two public event handlers cover print
 * progress as a percentage and print events.
 */
using System.Data.Common;
using System.IO;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Management;
using Microsoft.Ink;
using net.xmlcatalog;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using FlexPath;
using System.Runtime.InteropServices.ComTypes;


namespace XmlTester
{
    internal delegate SchemaSetResults multiGetSchemaSet(AsyncContext aContext, bool isForXsltOutput, bool forceReCompile);
    internal delegate string multicall(int realIndex, int fileIndex, AsyncContext context, string fileString, string fileName);
    internal delegate string multicallAll(int fileListIndex, AsyncContext context, string filePath);
    internal delegate string multismtpcall(StreamReader fileStream, string fileName);


    public delegate void RichPrintProgressEventHandler(object sender, int percentComplete);
    public delegate void RichPrintEventHandler(object sender, RichPrintEventArgs args);
}
