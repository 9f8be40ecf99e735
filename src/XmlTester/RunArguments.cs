namespace XmlTester
{
    /// <summary>
    /// Command-line arguments: -t stylesheet, -p XPath file, then input and output folders.
    /// </summary>
    class RunArguments
    {
        public string XsltFile;
        public string XPathFile;
        public string InputFolder;
        public string OutputFolder;
    }
}
