/*
 * Holds two pieces of state for a tree node: whether the node itself has been added, and whether
 * all, a placeholder, or none of its child nodes have been added. A new instance starts as not
 * added, with no children.
 */
namespace XmlTester
{
    public class TreeNodeState
    {
        public enum ChildNodesState
        {
            All,
            PlaceHolder,
            None
        }

        public bool SelfAdded
        {
            get
            {
                return selfAdded;
            }
            set
            {
                selfAdded = value;
            }
        }

        public ChildNodesState AnyChildNodesAdded
        {
            get 
            {
                return anyChildNodesAdded;
            }
            set
            {
                anyChildNodesAdded = value;
            }
        }

        bool selfAdded = false;
        ChildNodesState anyChildNodesAdded = ChildNodesState.None;
    }
}
