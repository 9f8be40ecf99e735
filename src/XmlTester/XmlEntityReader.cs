using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace XmlTester
{
    /// <summary>
    /// Reads XML but turns each reference to an undeclared entity into a text node whose value is
    /// looked up in entityList by the entity's name, instead of letting the parse fail.
    /// </summary>
    internal class XmlEntityReader : XmlTextReader
    {
        enum EntityReadState
        {
            NotReading,
            AboutToRead
        }

        private Dictionary<string, string> entityList = null;
        private string entityToResolve = "";
        private string resolvedEntity = "";
        private EntityReadState entityState = EntityReadState.NotReading;

        /// <summary>
        /// Create an Xml entity reader based off the standard
        /// </summary>
        /// <param name="url">url of the xml file to parse</param>
        /// <param name="tr">a textReader for the input</param>
        public XmlEntityReader(string url, TextReader tr) : base(url, tr)
        {
        }

        /// <summary>
        /// Base resolution is skipped; only the state changes, so the next NodeType, Value and Name
        /// calls describe the substituted text node.
        /// </summary>
        public override void ResolveEntity()
        {
            // NOTE: we pick up information from here, but we can't read data in
            entityState = EntityReadState.AboutToRead;
            try
            {
                // do nothing, we don't want default behavior
            }
            catch
            {
                // do nothing, but catch the exception so it doesn't propogate
            }
        }

        // act like there was a text node in the file with the entities value
        public override XmlNodeType NodeType
        {
            get
            {
                // While AboutToRead, callers see character data, so the entity's replacement is
                // copied as plain text.
                if (entityState == EntityReadState.AboutToRead)
                {
                    return XmlNodeType.Text;
                }
                else
                {
                    return base.NodeType;
                }
            }
        }

        public override string Value
        {
            get
            {
                if (entityState == EntityReadState.AboutToRead)
                {
                    return resolvedEntity;
                }
                else
                {
                    return base.Value;
                }
            }
        }
        
        public override string Name
        {
            get
            {
                if (entityState == EntityReadState.AboutToRead)
                {
                    return entityToResolve;
                    
                }
                else
                {
                    return base.Name;
                }
            }
        }
        public override bool Read()
        {
            // did we just finish reading in a node?
            if (entityState == EntityReadState.AboutToRead)
            {
                //put back to default
                entityToResolve = "";
                resolvedEntity = "";
                entityState = EntityReadState.NotReading;
            }

            try
            {
                return base.Read();
            }
            catch (Exception exc)
            {
                // The undeclared entity is recognised only from the exception message text, so
                // this depends on the message wording.
                if (exc.Message.StartsWith("Reference to undeclared entity"))
                {
                    // The name lies between the first and last single quote; with quotes at 30 and
                    // 35, start is 31 and length is 4.
                    int start = exc.Message.IndexOf('\'') + 1;
                    int end = exc.Message.LastIndexOf('\'');
                    int length = end - start;

                    entityToResolve = exc.Message.Substring(start, length);

                    // Set before the lookup, so a failed lookup still leaves the reader reporting
                    // this entity.
                    entityState = EntityReadState.AboutToRead;
                    try
                    {
                        resolvedEntity = entityList[entityToResolve];
                    }
                    catch (Exception e)
                    {
                        // A missing entry becomes a new exception carrying the entity name and the
                        // reader's current line and position.
                        string message = "Failed to resolve entity: " + entityToResolve + " line: " + this.LineNumber + " pos: " + this.LinePosition;
                        Exception rethrow = new Exception(message);
                        throw rethrow;
                    }
                    // True tells the caller a node is available, namely the substituted text node.
                    return true;
                }
                else
                {
                    // Any other parse error goes on to the caller.
                    throw exc;
                }
            }
        }
    }
}
