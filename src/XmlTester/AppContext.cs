using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Xsl;

namespace XmlTester
{
    /// <summary>
    /// Run-time view over the stored settings, plus the switches that live only for one run.
    /// DtdReferences writes through to the settings, so lines appended after a missing DTD reach
    /// Form1.DtdRefText, any later AppContext and the saved settings file.
    /// </summary>
    public class AppContext
    {
        private PropertiesClass settings;

        private XslCompiledTransform transformEngine;
        private XmlSchemaSet bulkSchemaSet;
        private bool bulkSchemaLoaded;

        /// <summary>
        /// Set by XmlHandler after it looks for a DOCTYPE; false makes the readers prohibit DTDs.
        /// </summary>
        public bool doDTDresolving = true;

        private bool xsdUseSchemaLocation = true;
        private bool xsdUseInlineSchemas = true;
        private bool xsdShowWarnings = false;

        /// <summary>
        /// loadTransform compiles the batch stylesheet now; otherwise it is compiled on first use.
        /// </summary>
        public AppContext(PropertiesClass settings, bool loadTransform)
        {
            this.settings = settings;
            if (loadTransform)
            {
                transformEngine = LoadTransform();
            }
        }

        /// <summary>
        /// The folder holding the DTD files named in DtdReferences.
        /// </summary>
        public string DtdFilePath
        {
            get { return Form1.ResourceFileDtdPath; }
        }

        /// <summary>
        /// Lines of "fileName | public-or-system-id".
        /// </summary>
        public string DtdReferences
        {
            get { return settings.DtdRefs; }
            set { settings.DtdRefs = value; }
        }

        /// <summary>
        /// Folders searched for schemas, separated by ';' or CR.
        /// </summary>
        public string XsdReferences
        {
            get { return settings.XsdRefs == null ? "" : settings.XsdRefs; }
        }

        public bool OverWrite
        {
            get { return settings.OverWrite; }
        }

        public bool UseExtensions
        {
            get { return settings.UseExtensions; }
        }

        public bool IsXslt1
        {
            get { return settings.IsXsltVersion1; }
        }

        public bool UseInMemoryDtds
        {
            get { return settings.UseCachedDtds; }
        }

        // Both are joined directly with a file name, so they end with a separator.
        public string XmlOutputPath
        {
            get { return settings.ResOutputPathProp + @"\"; }
        }

        public string XmlWorkingPath
        {
            get { return settings.ResWorkingPathProp + @"\"; }
        }

        public bool XsdUseSchemaLocation
        {
            get { return xsdUseSchemaLocation; }
            set { xsdUseSchemaLocation = value; }
        }

        public bool XsdUseInlineSchemas
        {
            get { return xsdUseInlineSchemas; }
        }

        public bool XsdShowWarnings
        {
            get { return xsdShowWarnings; }
        }

        /// <summary>
        /// A new list on every call: callers insert their own folder at the front.
        /// </summary>
        public List<string> GetXsdLocationData()
        {
            return settings.GetLocationData(true);
        }

        /// <summary>
        /// True when a batch schema is configured and compiles.
        /// </summary>
        public bool DoXsdValidation
        {
            get { return BulkSchemaSet != null; }
        }

        /// <summary>
        /// The schema set for batch validation, from the configured XSD file and namespace; null
        /// when none is configured or it fails to load.
        /// </summary>
        public XmlSchemaSet BulkSchemaSet
        {
            get
            {
                if (!bulkSchemaLoaded)
                {
                    bulkSchemaLoaded = true;
                    string xsdFile = settings.XsdFilename;
                    if (!string.IsNullOrEmpty(xsdFile) && File.Exists(xsdFile))
                    {
                        try
                        {
                            XmlSchemaSet xss = new XmlSchemaSet();
                            xss.Add(string.IsNullOrEmpty(settings.XsdNamespace) ? null : settings.XsdNamespace, xsdFile);
                            xss.Compile();
                            bulkSchemaSet = xss;
                        }
                        catch
                        {
                            bulkSchemaSet = null;
                        }
                    }
                }
                return bulkSchemaSet;
            }
        }

        /// <summary>
        /// The compiled batch stylesheet (settings.ResXsltFileNameProp).
        /// </summary>
        public XslCompiledTransform TransformEngine
        {
            get
            {
                if (transformEngine == null)
                {
                    transformEngine = LoadTransform();
                }
                return transformEngine;
            }
        }

        private XslCompiledTransform LoadTransform()
        {
            XslCompiledTransform xslt = new XslCompiledTransform();
            xslt.Load(settings.ResXsltFileNameProp, new XsltSettings(true, false), new XmlUrlResolver());
            return xslt;
        }
    }
}
