using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace XmlTester
{
    /// <summary>
    /// Sorts the expected elements and attributes by the name the list shows: QualifiedName, else
    /// RefName, else Name. Lower-cased names are compared by character, the order in which
    /// XmlEditor.GetQSelectionIndex scans them.
    /// </summary>
    class XsdComparer : IComparer<XmlSchemaObject>
    {
        public int Compare(XmlSchemaObject x, XmlSchemaObject y)
        {
            string xName = GetName(x);
            string yName = GetName(y);
            int result = string.CompareOrdinal(xName.ToLower(), yName.ToLower());
            if (result == 0)
            {
                result = string.CompareOrdinal(xName, yName);
            }
            return result;
        }

        internal static string GetName(XmlSchemaObject xso)
        {
            XmlQualifiedName qName = null;
            XmlQualifiedName refName = null;
            string name = null;
            if (xso is XmlSchemaElement)
            {
                XmlSchemaElement xse = (XmlSchemaElement)xso;
                qName = xse.QualifiedName;
                refName = xse.RefName;
                name = xse.Name;
            }
            else if (xso is XmlSchemaAttribute)
            {
                XmlSchemaAttribute xsa = (XmlSchemaAttribute)xso;
                qName = xsa.QualifiedName;
                refName = xsa.RefName;
                name = xsa.Name;
            }
            if (qName != null && qName.Name != "")
            {
                return qName.Name;
            }
            if (refName != null && refName.Name != "")
            {
                return refName.Name;
            }
            return name == null ? "" : name;
        }
    }

    /// <summary>
    /// Orders schema elements by qualified name: namespace, then local name.
    /// </summary>
    class XsdElementComparer : IComparer<XmlSchemaElement>
    {
        public int Compare(XmlSchemaElement x, XmlSchemaElement y)
        {
            int result = string.CompareOrdinal(x.QualifiedName.Namespace, y.QualifiedName.Namespace);
            if (result == 0)
            {
                result = string.CompareOrdinal(XsdComparer.GetName(x), XsdComparer.GetName(y));
            }
            return result;
        }
    }
}
