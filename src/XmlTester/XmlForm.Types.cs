/*
 * Nested enums of the XmlForm partial class name the error grid source, find/replace focus,
 * completion list modes, expression table cell flags, option list entries, error kinds, form roles
 * and XSD display modes. Two small classes follow. SchemaSetResults pairs an XmlSchemaSet with a
 * map from qualified names to lists of schema elements.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Media;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Security;
using FlexPath;
using System.Drawing.Imaging;
using ionic.utils.zip;
using System.Web;
using System.Windows.Forms.Design;

using System.Xml.Xsl;
using System.Xml.Schema;
using System.Management;
using System.Text.RegularExpressions;
using System.Security.Permissions;


#endregion


namespace XmlTester
{
    /// <summary>
    /// Summary description for XmlForm.
    /// </summary>
    /// 

    public partial class XmlForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Static, so one value is shared by every XmlForm instance; it starts as true.
        /// </summary>
        private static bool inhibitDataBindingCompleteHandler = true;
        /// <summary>
        /// Static text shared by all forms.
        /// </summary>
        public static string findXPathResultsText = "{ XPath Results }";

        public enum ErrorGridState
        {
            none,
            xml,
            xslt
        };


        private enum FindFocus
        {
            none,
            find,
            replace
        };

        public enum IntelliMode
        {
            Nodes,
            Attributes,
            Functions,
            Operators,
            XsTypes,
            Axes
        };

        /// <summary>
        /// Members combine bitwise; no member uses 0x0001. ValueComment is 0x30 and Value2inOrOut
        /// is 0xC0, so (flags &amp; Value2inOrOut) != 0 holds when either Value2in or Value2out is
        /// set.
        /// </summary>
        [Flags]
        public enum ExpressionTableFlags
        {
            None = 0x0000,
            Group = 0x0002,
            Expression = 0x0004,
            Context = 0x0008,
            Comment = 0x0010,
            Value = 0x0020,
            Value2in = 0x0040,
            Value2out = 0x0080,
            ValueComment = Value | Comment,
            Value2inOrOut = Value2in | Value2out
        };

        public enum ListOptionItems
        {
            TrimWhiteSpace,
            RespectXmlSpace,
            EnableWordWrap,
            XsdValidationOn,
            DtdValidationOn,
            XsdUseSchemaLocation,
            ShowDropDownExpectedParticles,
            ShowSideExpectedParticles,
            XmlModeForXPath,
            ShowXPathFileButtons,
            IncludeXaml
        }

        //enum from the xmlEditor for error reporting - added xsd

        public enum XmlErrorType
        {
            XML,
            DTD,
            File,
            None,
            XSD,
            XSLT
        }

        public enum XmlFormType
        {
            Xslt, LeftXml, RightXml, Param
        }
        public enum XsdDisplayType
        {
            Type, Annotation
        };

 
        
    }

    class SubmitStateInterpreter
    {
        public SubmitStateInterpreter()
        {
        }
    }
    /// <summary>
    /// Holds a compiled schema set together with a per-name list of schema elements; both stay null
    /// until assigned.
    /// </summary>
    public class SchemaSetResults
    {
        private XmlSchemaSet schemaSet;
        public XmlSchemaSet SchemaSet
        {
            get
            {
                return schemaSet;
            }
            set
            {
                schemaSet = value;
            }
        }
        /// <summary>
        /// Keyed by XmlQualifiedName, so lookups compare namespace and local name together.
        /// </summary>
        private Dictionary<XmlQualifiedName, List<XmlSchemaElement>> 
            substitutionGroups;

        public Dictionary<XmlQualifiedName, List<XmlSchemaElement>> SubstitutionGroups
        {
            get
            {
                return this.substitutionGroups;
            }
            set
            {
                substitutionGroups = value;
            }
        }

    }
}
