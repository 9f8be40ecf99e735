namespace XmlTester
{
    /// <summary>
    /// Collects the xsl:message output of one transform. Callers hold their own lock.
    /// </summary>
    class SyncString
    {
        private string message = "";

        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }
}
