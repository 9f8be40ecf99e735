/*
 * An XmlTextReader opened from a URI whose overrides each pass straight to the base
 * implementation, so it reads exactly as XmlTextReader does; every property and method shown
 * returns or performs the base result unchanged.
 */
using System.Xml;

namespace XmlTester
{
    class ExtensionXsltReader : XmlTextReader
    {
        /// <summary>
        /// The URI is handed to XmlTextReader, which opens and reads the resource it names; nothing
        /// else is set up.
        /// </summary>
        public ExtensionXsltReader(string inUri) : base(inUri)
        {
        }


        /// <summary>
        /// The count is as reported by the base reader for the current node; no attribute is added
        /// or hidden.
        /// </summary>
        public override int AttributeCount
        {
            get
            {
                return base.AttributeCount;
            }
        }

        public override string BaseURI
        {
            get
            {
                return base.BaseURI;
            }
        }

        public override void Close()
        {
            base.Close();
        }

        public override int Depth
        {
            get { return base.Depth; }
        }

        public override bool EOF
        {
            get { return base.EOF; }
        }

        /// <summary>
        /// The index runs from 0 to AttributeCount minus one, with out-of-range handling left to
        /// the base.
        /// </summary>
        public override string GetAttribute(int i)
        {
            return base.GetAttribute(i);
        }

        public override string GetAttribute(string name, string namespaceURI)
        {
            return base.GetAttribute(name, namespaceURI);
        }

        public override string GetAttribute(string name)
        {
            return base.GetAttribute(name);
        }

        public override bool HasValue
        {
            get { return base.HasValue; }
        }

        public override bool IsEmptyElement
        {
            get { return base.IsEmptyElement; }
        }

        public override string LocalName
        {
            get { return base.LocalName; }
        }

        public override string LookupNamespace(string prefix)
        {
            return base.LookupNamespace(prefix);
        }

        /// <summary>
        /// Moves the base reader itself, so later Value and LocalName calls see the attribute until
        /// the reader moves again.
        /// </summary>
        public override bool MoveToAttribute(string name, string ns)
        {
            return base.MoveToAttribute(name, ns);
        }

        public override bool MoveToAttribute(string name)
        {
            return base.MoveToAttribute(name);
        }

        public override bool MoveToElement()
        {
            return base.MoveToElement();
        }

        public override bool MoveToFirstAttribute()
        {
            return base.MoveToFirstAttribute(); 
        }

        public override bool MoveToNextAttribute()
        {
            return base.MoveToNextAttribute();
        }

        public override System.Xml.XmlNameTable NameTable
        {
            get { return base.NameTable; }
        }

        public override string NamespaceURI
        {
            get { return base.NamespaceURI; }
        }

        public override XmlNodeType NodeType
        {
            get { return base.NodeType; }
        }

        public override string Prefix
        {
            get { return base.Prefix; }
        }

        /// <summary>
        /// Advances the one shared cursor; Depth, NodeType, Value and EOF all describe the node
        /// this call lands on.
        /// </summary>
        public override bool Read()
        {
            return base.Read();
        }

        public override bool ReadAttributeValue()
        {
            return base.ReadAttributeValue();
        }

        public override ReadState ReadState
        {
            get { return base.ReadState; }
        }

        /// <summary>
        /// Entity handling is whatever XmlTextReader does for the current entity reference node.
        /// </summary>
        public override void ResolveEntity()
        {
            base.ResolveEntity();
        }

        public override string Value
        {
            get { return base.Value; }
        }

    }
}
