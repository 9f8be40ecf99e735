namespace XmlTester
{
    /// <summary>
    /// What a folder-tree node's Tag holds: the kind of node and its index into the group lists.
    /// A value type, so a change is written back to the Tag.
    /// </summary>
    struct FolderTreeNodeData
    {
        private Form1.FolderTreeNodeType nodeType;
        private int groupIndex;

        public Form1.FolderTreeNodeType NodeType
        {
            get { return nodeType; }
            set { nodeType = value; }
        }

        public int GroupIndex
        {
            get { return groupIndex; }
        }
    }
}
