/*
 * Reports SGML parse failures and can carry a text context taken from the Entity being parsed when
 * the error was found. That context survives binary serialization: GetObjectData writes it under
 * the key "entityContext" and the protected constructor reads it back under the same key, so the
 * two must change together.
 */
using System;
using Sgml;

namespace Sgml
{
    /// <summary>
    /// An exception fired by <see cref="SgmlReader"/> when a parse error has been detected.
    /// </summary>
    /// 
    [Serializable]
    public class SgmlParseException: Exception {
        string m_entityContext;
        public SgmlParseException() : base() {}
        public SgmlParseException( string message ) : base(message) {}
        public SgmlParseException( string message, Entity e ) : base(message) 
        {
            // A null entity is allowed and simply leaves EntityContext null.
            if (e != null) m_entityContext = e.Context();
        }
        public SgmlParseException( string message, Exception innerException ) : base(message, innerException) {}
#pragma warning disable 1591
        protected SgmlParseException( System.Runtime.Serialization.SerializationInfo streamInfo, System.Runtime.Serialization.StreamingContext streamCtx ) : base(streamInfo, streamCtx) 
        {
            // Null info is tolerated here, unlike GetObjectData, which throws on it.
            if (streamInfo != null)     m_entityContext = streamInfo.GetString("entityContext");
        }
#pragma warning restore 1591
        /// <summary>
        /// Nearest <see cref="Entity"/> context that caused the error.
        /// </summary>
        public string EntityContext {
            get {return m_entityContext;}
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
#pragma warning disable 1591
        public override void GetObjectData (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
            if (info == null) {throw new ArgumentNullException("info");}
            // The base call still stores the message and inner exception, so only the extra field
            // is added here.
            info.AddValue("entityContext", m_entityContext);
            base.GetObjectData (info, context);
        }
    }
}
