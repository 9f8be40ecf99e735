/*
 * Holds a file pattern string and three boolean flags as plain get/set properties with no checks.
 * Values that are never set stay null and false.
 */
namespace XmlTester
{
    class ProjectSettings
    {
        private string filePattern;
        private bool includeHiddenFolder;
        private bool includeCompressedFiles;
        private bool includeSubFolder;

        public string FilePattern { get { return this.filePattern; } set { this.filePattern = value; } }
        public bool IncludeHiddenFolder { get { return this.includeHiddenFolder; } set { this.includeHiddenFolder = value; } }
        public bool IncludeCompressedFiles { get { return this.includeCompressedFiles; } set { this.includeCompressedFiles = value; } }
        public bool IncludeSubFolder { get { return this.includeSubFolder; } set { this.includeSubFolder = value; } }
    
    }
}
