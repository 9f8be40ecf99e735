using System;

namespace FlexPath
{
    /// <summary>
    /// A name offered in the node list: an element name, "@attribute", "prefix:name" or a quoted
    /// value. Shown by ToString and sorted alphabetically.
    /// </summary>
    class AvailableNode : IComparable
    {
        private string name;

        public AvailableNode(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The name as given; AutoSelect strips any quote or prefix itself.
        /// </summary>
        public string LocalName
        {
            get { return name; }
        }

        public override string ToString()
        {
            return name;
        }

        public int CompareTo(object obj)
        {
            AvailableNode other = obj as AvailableNode;
            return name.CompareTo(other == null ? null : other.name);
        }
    }
}
