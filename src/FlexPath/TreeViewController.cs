/*
 * Tracks what the user has picked in a tree view that mirrors an XML document: the context node's
 * element index and text, the selected attribute or node properties, the element path and node,
 * and the state of an expanded external DTD node. It marks tree nodes through Checked,
 * StateImageIndex and background colours, working recursively over child collections.
 * PredicateText turns the selected properties into an XPath predicate. GetTreeNodeFromRelPath
 * resolves a slash-separated relative path by matching child node text. Lookups by element index
 * go through XmlEditor.GetTreeNodeFromElementIndex.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using XmlTester;

#endregion



namespace FlexPath
{
    /// <summary>
    /// Summary description for TreeViewController.
    /// </summary>
    /// 
    public class TreeViewController
    {
        /// <summary>
        /// Element index of the current context node; starts at 0, and SetContextNode replaces it
        /// after unmarking the node at the old index.
        /// </summary>
        private int contextIndex;
        private string contextName;
        private XmlEditor xmlEditor;
        private ArrayList elements;

        /// <summary>
        /// Null until SelectedAttributeProperties is set; PredicateText returns an empty string
        /// while it is null.
        /// </summary>
        private AttributeProperties.XmlAttItem properties;
        private string elementPath;
        private int elementNodeIndex;
        private TreeNode currentElementNode;


        /// <summary>
        /// State for an expanded external DTD node, held here for callers through the matching
        /// properties; starts as false, null, -1 and an empty string.
        /// </summary>
        private bool currentExpandedNodeisDtdExternal = false;
        private TreeNode currentExpandedDtdNode = null;
        private int currentDtdExternalInsertPos = -1;
        private string currentDtdExternalRef = "";

        public TreeViewController(XmlEditor inEditor)
        {
            xmlEditor = inEditor;
            elements = null;
        }

        /// <summary>
        /// Clears the state image on the node itself, then on every descendant; -1 means no state
        /// image in a WinForms TreeNode.
        /// </summary>
        public void ResetNodeColours(TreeNode tNode)
        {
            tNode.StateImageIndex = -1;
            ResetNodeColours(tNode.Nodes);
        }

        public void ResetNodeColours(TreeNodeCollection tNodes)
        {
            foreach (TreeNode childNode in tNodes)
            {
                childNode.StateImageIndex = -1;
                // Recursion only descends into nodes that have children.
                if (childNode.Nodes.Count > 0) ResetNodeColours(childNode.Nodes);
            }
        }

        /// <summary>
        /// Gives the node the faded result background, then fades its descendants through the
        /// collection overload.
        /// </summary>
        public void FadeNodeColours(TreeNode tNode)
        {
            if (tNode.BackColor != RtfFormatter.NullBackground || tNode.BackColor.Name != "Window")
            {
                tNode.BackColor = RtfFormatter.FadedTreeResultBackground;	
            }
            FadeNodeColours(tNode.Nodes);
            ResetContextNode(tNode);
        }

        public void FadeNodeColours(TreeNodeCollection tNodes)
        {
            // A level is skipped when it is empty or when its first node has no explicit
            // background (Color.Empty), so nothing below that level is faded either.
            if (tNodes.Count == 0 || tNodes[0].BackColor.IsEmpty) return;
            foreach (TreeNode childNode in tNodes)
            {
                // Nodes on NullBackground keep it; only nodes with some other colour become faded.
                if (childNode.BackColor != RtfFormatter.NullBackground) childNode.BackColor = RtfFormatter.FadedTreeResultBackground;
                if (childNode.Nodes.Count > 0) FadeNodeColours(childNode.Nodes);
            }
        }

        public AttributeProperties.XmlAttItem SelectedAttributeProperties
        {
            get
            {
                return properties;
            }
            set
            {
                properties = value;
            }
        }

        public string ElementPath
        {
            get
            {
                return elementPath;
            }
            set
            {
                elementPath = value;
            }
        }

        public int ElementNodeIndex
        {
            get
            {
                return elementNodeIndex;
            }
            set
            {
                elementNodeIndex = value;
            }
        }

        public TreeNode CurrentElementNode
        {
            get
            {
                return currentElementNode;
            }
            set
            {
                currentElementNode = value;
            }
        }

        public string AttributeText
        {
            get
            {
                if (properties.Name.StartsWith("./"))
                {
                    return properties.Name.Substring(1);
                }
                else
                {
                    return "/" + properties.Name;
                }
            }
        }

        /// <summary>
        /// Builds an XPath predicate that matches the selected node by its value; an empty string
        /// comes back when nothing is selected or the name is empty.
        /// </summary>
        public string PredicateText
        {
            get
            {
                if (properties == null)
                {
                    return "";
                }
                string quoteToUse;

                // A value holding a double quote or &quot; is wrapped in apostrophes, otherwise in
                // double quotes; for example, name "@id" and value a"b give [@id='a"b'].
                if (properties.Value.Contains("&quot;") || properties.Value.Contains("\""))
                {
                    quoteToUse = "'";
                }
                else
                {
                    quoteToUse = "\"";
                }

                // At the root path "/" the bare name is returned, with no brackets and no value.
                if (this.ElementPath == "/")
                {
                    return properties.Name;
                }
                else if (properties.Name.StartsWith("processing-instruction(") || this.ElementPath == "/")
                {
                    // Processing-instruction names are only tested for existence, without
                    // comparing a value.
                    return "[" + properties.Name + "]";
                }
                else if (properties.Name.StartsWith("text(") || properties.Name.StartsWith("comment("))
                {
                    // A normalised, truncated value is matched by prefix: name "text()" and value
                    // "Hello" give [starts-with(normalize-space(), "Hello")].
                    if (properties.TextNodeNormalized && properties.Truncated)
                    {
                        // A name with a position predicate, or a comment test, is passed to
                        // normalize-space; otherwise the context node's own string value is
                        // normalised.
                        if (properties.Name.Contains("[") || properties.Name.StartsWith("comment("))
                        {							
                            return "[starts-with(normalize-space(" + properties.Name + "), " + quoteToUse + properties.Value + quoteToUse + ")]";
                        }
                        else
                        {
                            return "[starts-with(normalize-space(), " + quoteToUse + properties.Value + quoteToUse + ")]";
                        }
                    }
                    else if (properties.TextNodeNormalized)
                    {
                        if (properties.Name.Contains("[") || properties.Name.StartsWith("comment("))
                        {
                            return "[normalize-space(" + properties.Name + ") =" + quoteToUse + properties.Value + quoteToUse + "]";
                        }
                        else
                        {
                            return "[normalize-space() =" + quoteToUse + properties.Value + quoteToUse + "]";
                        }
                    }
                    else
                    {						
                        if (properties.Name.Contains("[") )
                        {
                            return "[normalize-space(" + properties.Name + ") =" + quoteToUse  + properties.Value + quoteToUse + "]";
                        }
                        else if (properties.TextNodeNormalized)
                        {
                            return "[normalize-space() =" + quoteToUse + properties.Value + quoteToUse + "]";
                        }
                        else
                        {
                            // Plain text or comment test compared directly: name "text()" and
                            // value "Hello" give [text()="Hello"].
                            return "[" + properties.Name + "=" + quoteToUse + properties.Value + quoteToUse + "]";
                        }
                    }
                }
                else if (properties.Name.StartsWith("@"))
                {
                    //always add quotes even if they are already there. avoid error with &quot;
                    return "[" + properties.Name + "=" + quoteToUse + properties.Value + quoteToUse + "]";
                }
                else if (properties.Name != string.Empty)
                {
                    string name = properties.Name;

                    return "[" + name + "=" + quoteToUse + properties.Value + quoteToUse + "]";
                }
                else
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// Moves the context mark: the node at the old index is unchecked and loses its state
        /// image, the node at the new index is checked and gets state image 1.
        /// </summary>
        public void SetContextNode(int index, TreeNode tNode)
        {
            TreeNode oldNode;
            try
            {
                // Any exception while unmarking the old node is swallowed, so a missing old node
                // does not stop the new one being marked.
                oldNode = GetTreeNode(contextIndex, tNode);
                oldNode.Checked = false;
                oldNode.StateImageIndex = -1;
            }
            catch
            {
            }
            // Not guarded; if this lookup or marking fails, contextIndex and contextName keep
            // their old values because they are assigned afterwards.
            TreeNode indexNode = GetTreeNode(index, tNode);
            indexNode.Checked = true;
            indexNode.StateImageIndex = 1;

            contextIndex = index;
            contextName = indexNode.Text;
        }

        public string ContextName
        {
            get
            {
                return contextName;
            }
        }

        public void ResetContextNode(TreeNode tNode)
        {
        }

        public int ContextIndex
        {
            get
            {
                return contextIndex;
            }
        }

        /// <summary>
        /// The tNode argument is not used; the node comes from the editor by element index alone.
        /// </summary>
        public TreeNode GetTreeNode(int elIndex, TreeNode tNode)
        {
            return xmlEditor.GetTreeNodeFromElementIndex(elIndex);
        }

        public bool CurrentExpandedNodeisDtdExternal
        {
            get
            {
                return currentExpandedNodeisDtdExternal;
            }

            set
            {
                currentExpandedNodeisDtdExternal = value;
            }
        }

        public TreeNode CurrentExpandedDtdNode
        {
            get
            {
                return currentExpandedDtdNode;
            }

            set
            {
                currentExpandedDtdNode = value;
            }
        }

        public int CurrentDtdExternalInsertPos
        {
            get
            {
                return currentDtdExternalInsertPos;
            }

            set
            {
                currentDtdExternalInsertPos = value;
            }
        }

        public string CurrentDtdExternalRef
        {
            get
            {
                return currentDtdExternalRef;
            }

            set
            {
                currentDtdExternalRef = value;
            }
        }
        public TreeNode GetTreeNodeFromRelPath(TreeNode tNode, string path)
        {
            TreeNode resultNode = null;
            try
            {
                resultNode = tNode;
                string[] paths = path.Split('/');
                foreach (string nextPath in paths)
                {
                    // A step with "(" or starting with "@" names no tree node, so the walk ends
                    // and the node reached so far is returned.
                    if (nextPath.Contains("(") || nextPath.StartsWith("@"))
                    {
                        break;
                    }
                    // An empty step, as from a leading or doubled slash, looks for a child with
                    // empty text.
                    string testPath = nextPath;
                    int bracketPosition = testPath.LastIndexOf('[');
                    int elementPos = 1;
                    if (bracketPosition > -1)
                    {
                        int bracketClosePosition = nextPath.LastIndexOf(']');
                        string predicate = testPath.Substring(bracketPosition + 1, bracketClosePosition - (bracketPosition + 1));
                        // A non-numeric predicate such as [@x='1'] throws here; the outer catch
                        // then returns the node reached before this step.
                        elementPos = Convert.ToInt32(predicate);
                        testPath = testPath.Remove(bracketPosition);
                        // Position 0 can never match a 1-based count, so the path is rejected with
                        // null.
                        if (elementPos == 0)
                        {
                            return null;
                        }
                    }
                    try
                    {
                        int tc = 0;
                        foreach (TreeNode childNode in resultNode.Nodes)
                        {
                            if (childNode.Text == testPath)
                            {
                                tc++;
                            }
                            // The count only rises on a match, so this test picks exactly the nth
                            // child with the wanted text.
                            if(tc == elementPos)
                            {
                                resultNode = childNode;
                                break;
                            }
                        }
                        // Fewer matching children than the requested position means the path does
                        // not exist, so null is returned.
                        if (tc < elementPos)
                        {
                            return null;
                        }
                    }
                    catch
                    {
                        // An exception while scanning children ends the walk and keeps the current
                        // node.
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return resultNode;
        }

    }
}
