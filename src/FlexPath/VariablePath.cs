namespace FlexPath {
    /// <summary>
    /// Holds one path in relative and full form; the public fields and read-only properties expose
    /// the same values.
    /// </summary>
    public class VariablePath {
        public string relative;
        public string full;
        public VariablePath(string relativePath, string fullPath) {
            relative = relativePath;
            full = fullPath;
        }
        public string Relative { get { return relative; } }
        public string Full { get { return full; } }
    }
}
