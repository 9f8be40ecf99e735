using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace XmlTester
{
    /// <summary>
    /// Resolver for documents, DTDs and schemas. A reference is looked up first in the DTD id map
    /// (public or system id to a file in DtdFileLocation), then against its base URI, then by its
    /// relative path and its bare file name in each search location in order. A failure is added
    /// to ErrorLog and thrown as an XmlException naming the reference and then the missing file in
    /// single quotes: XmlHandler.handleMissingDtdException takes the first quoted text as the key
    /// and the last as the file name.
    /// </summary>
    public class NetResolver : XmlResolver
    {
        private List<string> locations = new List<string>();
        private Dictionary<string, string> idToDtdFile;
        private Dictionary<string, byte[]> cachedDtds;
        private bool useInMemoryDtds;
        private string basePath = "";
        private string dtdFileLocation = "";
        private StringBuilder errorLog = new StringBuilder();
        private Form1 mainForm;
        private XmlUrlResolver urlResolver = new XmlUrlResolver();
        // resolved address -> the reference as the document wrote it
        private Dictionary<string, string> requestedIds = new Dictionary<string, string>();

        public NetResolver()
        {
        }

        /// <summary>
        /// locations: folders (or file paths, whose folder is used) in priority order.
        /// idToDtdFile: public/system id to DTD file name; shared with the caller, which adds to it
        /// later. cachedDtds: DTD bytes keyed by the lower-cased path DtdFileLocation\file.
        /// basePath: the base for references read without a base URI ("" for none).
        /// </summary>
        public void LoadLocationData(List<string> locations, ref Dictionary<string, string> idToDtdFile, ref Dictionary<string, byte[]> cachedDtds, string basePath, bool useInMemoryDtds)
        {
            if (idToDtdFile == null)
            {
                idToDtdFile = new Dictionary<string, string>();
            }
            if (cachedDtds == null)
            {
                cachedDtds = new Dictionary<string, byte[]>();
            }
            this.idToDtdFile = idToDtdFile;
            this.cachedDtds = cachedDtds;
            this.useInMemoryDtds = useInMemoryDtds;
            this.basePath = basePath == null ? "" : basePath;

            this.locations = new List<string>();
            if (locations == null)
            {
                return;
            }
            foreach (string location in locations)
            {
                if (location == null || location.Trim() == "")
                {
                    continue;
                }
                string folder = LocalPath(location.Trim());
                try
                {
                    if (File.Exists(folder))
                    {
                        folder = Path.GetDirectoryName(folder);
                    }
                }
                catch
                {
                    continue;
                }
                if (!this.locations.Contains(folder))
                {
                    this.locations.Add(folder);
                }
            }
        }

        /// <summary>
        /// The folder of the DTD files named in the id map. Read at resolve time, since callers set
        /// it after LoadLocationData.
        /// </summary>
        public string DtdFileLocation
        {
            get { return dtdFileLocation; }
            set { dtdFileLocation = value == null ? "" : value; }
        }

        /// <summary>
        /// One line per failed look-up since the last ClearErrorLog; "" when there is none.
        /// </summary>
        public string ErrorLog
        {
            get { return errorLog.ToString(); }
        }

        public void ClearErrorLog()
        {
            errorLog.Length = 0;
        }

        /// <summary>
        /// The main form, told of each failed look-up.
        /// </summary>
        public Form1 MainForm
        {
            get { return mainForm; }
            set { mainForm = value; }
        }

        public override ICredentials Credentials
        {
            set { urlResolver.Credentials = value; }
        }

        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            if (relativeUri == null)
            {
                return base.ResolveUri(baseUri, relativeUri);
            }
            Uri result = FindUri(baseUri, relativeUri);
            if (result != null)
            {
                requestedIds[result.AbsoluteUri] = relativeUri;
            }
            return result;
        }

        private Uri FindUri(Uri baseUri, string relativeUri)
        {
            // a public or system id in the DTD map
            Uri mapped = MapToDtdFile(relativeUri);
            if (mapped != null)
            {
                return mapped;
            }

            if (baseUri == null && basePath != "")
            {
                baseUri = ToFileUri(basePath + Path.DirectorySeparatorChar);
            }

            Uri resolved = null;
            try
            {
                resolved = urlResolver.ResolveUri(baseUri, LocalPath(relativeUri));
            }
            catch (Exception)
            {
            }

            if (resolved != null)
            {
                // the resolved address was added to the map after a failed load
                mapped = MapToDtdFile(resolved.OriginalString);
                if (mapped == null)
                {
                    mapped = MapToDtdFile(resolved.AbsoluteUri);
                }
                if (mapped != null)
                {
                    return mapped;
                }
                if (resolved.IsFile && EntityExists(resolved.LocalPath))
                {
                    return resolved;
                }
            }

            string found = SearchLocations(relativeUri);
            if (found != null)
            {
                return ToFileUri(found);
            }
            return resolved;
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            string failure;
            if (absoluteUri == null)
            {
                throw new XmlException("Could not resolve a null address.");
            }
            if (absoluteUri.IsFile)
            {
                string path = absoluteUri.LocalPath;
                byte[] cached = CachedDtd(path);
                if (cached != null)
                {
                    return new MemoryStream(cached, false);
                }
                if (File.Exists(path))
                {
                    return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                failure = "could not find file '" + FileName(path) + "'.";
            }
            else
            {
                // http, ftp and the like: fetched by the framework's resolver
                try
                {
                    return urlResolver.GetEntity(absoluteUri, role, ofObjectToReturn);
                }
                catch (Exception ex)
                {
                    failure = ex.Message + " - could not load file '" + FileName(absoluteUri.AbsolutePath) + "'.";
                }
            }

            string id = absoluteUri.ToString();
            if (requestedIds.ContainsKey(absoluteUri.AbsoluteUri))
            {
                id = requestedIds[absoluteUri.AbsoluteUri];
            }
            failure = "Could not resolve '" + id + "': " + failure;
            // An unmapped public id is only a first try: the reader goes on to the system id.
            if (!IsPublicId(id))
            {
                errorLog.Append(failure + "\r\n");
                if (mainForm != null)
                {
                    mainForm.ShowErrorInStatusBar("Resolver", failure);
                }
            }
            throw new XmlException(failure, new FileNotFoundException(failure, absoluteUri.ToString()));
        }

        /// <summary>
        /// A formal public identifier, such as "-//W3C//DTD XHTML 1.0 Strict//EN".
        /// </summary>
        private static bool IsPublicId(string id)
        {
            return id.IndexOf("//") > 0 && id.IndexOf("://") < 0;
        }

        /// <summary>
        /// The file URI of the DTD mapped to id, or null when the id is not in the map.
        /// </summary>
        private Uri MapToDtdFile(string id)
        {
            if (idToDtdFile == null || id == null || !idToDtdFile.ContainsKey(id))
            {
                return null;
            }
            string file = idToDtdFile[id];
            if (file == null || file.Trim() == "" || file.Trim() == "*")
            {
                return null;
            }
            return ToFileUri(Path.Combine(LocalPath(dtdFileLocation), FileName(file.Trim())));
        }

        /// <summary>
        /// The first existing file for relativeUri under the search locations and then the DTD
        /// folder: the reference as written first, then its bare file name.
        /// </summary>
        private string SearchLocations(string relativeUri)
        {
            string relative = relativeUri;
            Uri asUri;
            if (Uri.TryCreate(relativeUri, UriKind.Absolute, out asUri))
            {
                // an absolute address is looked for by its file name alone
                relative = FileName(asUri.IsFile ? asUri.LocalPath : asUri.AbsolutePath);
            }
            relative = LocalPath(relative);
            if (relative == "" || relative.IndexOfAny(Path.GetInvalidPathChars()) > -1)
            {
                return null;
            }
            string bareName = FileName(relative);

            List<string> folders = new List<string>(locations);
            if (dtdFileLocation != "")
            {
                folders.Add(LocalPath(dtdFileLocation));
            }
            foreach (string folder in folders)
            {
                try
                {
                    string candidate = Path.Combine(folder, relative.TrimStart(Path.DirectorySeparatorChar));
                    if (EntityExists(candidate))
                    {
                        return Path.GetFullPath(candidate);
                    }
                    candidate = Path.Combine(folder, bareName);
                    if (bareName != "" && EntityExists(candidate))
                    {
                        return Path.GetFullPath(candidate);
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        private bool EntityExists(string path)
        {
            return CachedDtd(path) != null || File.Exists(path);
        }

        /// <summary>
        /// The in-memory bytes for a DTD path when in-memory DTDs are in use, else null.
        /// </summary>
        private byte[] CachedDtd(string path)
        {
            if (!useInMemoryDtds || cachedDtds == null || path == null)
            {
                return null;
            }
            string key = path.ToLower();
            if (cachedDtds.ContainsKey(key))
            {
                return cachedDtds[key];
            }
            // the keys are built with '\' separators; compare them as local paths
            string wanted = LocalPath(key);
            foreach (KeyValuePair<string, byte[]> entry in cachedDtds)
            {
                if (LocalPath(entry.Key) == wanted)
                {
                    return entry.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// The path with '\' read as the directory separator where that is '/'.
        /// </summary>
        private static string LocalPath(string path)
        {
            if (Path.DirectorySeparatorChar == '/' && path.IndexOf("://") < 0)
            {
                return path.Replace('\\', '/');
            }
            return path;
        }

        private static string FileName(string path)
        {
            return Path.GetFileName(LocalPath(path));
        }

        private static Uri ToFileUri(string path)
        {
            return new Uri(Path.GetFullPath(LocalPath(path)));
        }
    }
}
