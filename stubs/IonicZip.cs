// Stand-in for ZipFile and ZipEntry of the early zip library in namespace ionic.utils.zip
// (its CRC32 is in src/ionic/utils/zip). Only the members the program calls; the zip format
// is handed on to the framework's System.IO.Compression.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace ionic.utils.zip
{
    public class ZipEntry
    {
        internal readonly ZipArchiveEntry Entry;

        internal ZipEntry(ZipArchiveEntry entry)
        {
            Entry = entry;
        }

        /// <summary>
        /// The entry's path inside the archive, with '/' between folders.
        /// </summary>
        public string FileName
        {
            get { return Entry.FullName; }
        }
    }

    public class ZipFile : IEnumerable<ZipEntry>, IDisposable
    {
        private readonly string name;
        private readonly byte[] bytes;
        private readonly ZipArchive archive;
        private readonly List<ZipEntry> entries = new List<ZipEntry>();

        private ZipFile(string zipFileName, byte[] zipBytes)
        {
            name = zipFileName;
            bytes = zipBytes;
            archive = new ZipArchive(new MemoryStream(bytes, false), ZipArchiveMode.Read);
            foreach (ZipArchiveEntry e in archive.Entries)
            {
                entries.Add(new ZipEntry(e));
            }
        }

        public static ZipFile Read(string zipFileName)
        {
            // Read from a copy in memory, so the file is not held open.
            return new ZipFile(zipFileName, File.ReadAllBytes(zipFileName));
        }

        /// <summary>
        /// Reads a zip held in a stream, such as one downloaded; it has no file to Save to.
        /// </summary>
        public static ZipFile Read(Stream zipStream)
        {
            MemoryStream copy = new MemoryStream();
            zipStream.CopyTo(copy);
            return new ZipFile(null, copy.ToArray());
        }

        /// <summary>
        /// Writes the named entry's content to outputStream.
        /// </summary>
        public void Extract(string fileName, Stream outputStream)
        {
            using (Stream s = Find(fileName).Entry.Open())
            {
                s.CopyTo(outputStream);
            }
        }

        /// <summary>
        /// Writes the named entry under the current directory, at its path in the archive.
        /// </summary>
        public void Extract(string fileName)
        {
            ExtractTo(Find(fileName), Directory.GetCurrentDirectory());
        }

        /// <summary>
        /// Writes every entry under path, replacing files that exist.
        /// </summary>
        public void ExtractAll(string path)
        {
            foreach (ZipEntry e in entries)
            {
                ExtractTo(e, path);
            }
        }

        /// <summary>
        /// No member changes the entries, so the archive is written back as it was read.
        /// </summary>
        public void Save()
        {
            File.WriteAllBytes(name, bytes);
        }

        private ZipEntry Find(string fileName)
        {
            string wanted = fileName.Replace('\\', '/');
            foreach (ZipEntry e in entries)
            {
                if (string.Equals(e.FileName, wanted, StringComparison.OrdinalIgnoreCase))
                {
                    return e;
                }
            }
            throw new FileNotFoundException("The entry '" + fileName + "' is not in the zip file " + name + ".", fileName);
        }

        private static void ExtractTo(ZipEntry e, string path)
        {
            string target = Path.Combine(path, e.FileName.Replace('/', Path.DirectorySeparatorChar));
            // A name ending in '/' is a folder entry.
            if (e.FileName.EndsWith("/"))
            {
                Directory.CreateDirectory(target);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            e.Entry.ExtractToFile(target, true);
        }

        public IEnumerator<ZipEntry> GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }
}
