namespace XmlTester
{
    /// <summary>
    /// One parse or validation error. CharPos is the 0-based offset in the editor text and
    /// WordLen the length to underline; LineNum and LinePos are the parser's 1-based values. -1
    /// means unknown and 0,0,0,0 a failure with no position.
    /// </summary>
    public class XmlParseError
    {
        private int charPos;
        private int wordLen;
        private int lineNum;
        private int linePos;
        private string message = "";
        private string errorSourceUri = "";
        // XML is 0, so a well-formedness error needs no explicit type
        private XmlForm.XmlErrorType errorType = XmlForm.XmlErrorType.XML;

        public XmlParseError(int charPos, int wordLen, int lineNum, int linePos)
        {
            this.charPos = charPos;
            this.wordLen = wordLen;
            this.lineNum = lineNum;
            this.linePos = linePos;
        }

        public int CharPos
        {
            get { return charPos; }
        }

        public int WordLen
        {
            get { return wordLen; }
        }

        public int LineNum
        {
            get { return lineNum; }
        }

        public int LinePos
        {
            get { return linePos; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public XmlForm.XmlErrorType ErrorType
        {
            get { return errorType; }
            set { errorType = value; }
        }

        /// <summary>
        /// The file the error was found in, when it is not the edited document; "" otherwise.
        /// </summary>
        public string ErrorSourceUri
        {
            get { return errorSourceUri; }
            set { errorSourceUri = value; }
        }
    }
}
