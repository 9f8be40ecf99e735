/*
 * Unpacks zip packages and reads single entries through the ionic zip library. OpenPackage checks
 * every entry path against the target folder before extracting anything, so one escaping entry
 * aborts the whole package with no files written. The other helpers split a combined zip-and-entry
 * path, buffer one entry in memory, or copy it to a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ionic.utils.zip;

namespace XmlTester
{
    internal static class ZipHandler
    {
        public static void OpenPackage(string zipPath, string resourceDirectory)
        {
            using (ionic.utils.zip.ZipFile zip1 = ZipFile.Read(zipPath))
            {
                string basePath = GetBaseFolder(resourceDirectory);
                foreach (ZipEntry entry in zip1)
                {
                    if (!IsInsideFolder(basePath, resourceDirectory, entry.FileName))
                    {
                        throw new IOException("The package entry '" + entry.FileName + "' lies outside the target directory.");
                    }
                }
                zip1.ExtractAll(resourceDirectory);
            }
          
        }

        /// <summary>
        /// Adds exactly one trailing separator so the prefix test matches only paths inside the
        /// folder. For example, "C:\data\res" becomes "C:\data\res\", and an entry resolving to
        /// "C:\data\res2\x" fails even though it shares the text "C:\data\res". A null or empty
        /// directory means the current directory.
        /// </summary>
        private static string GetBaseFolder(string directory)
        {
            string full = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            return full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Rooted entry names are rejected outright. Others are combined with the base and
        /// normalized by GetFullPath, so ".." segments are resolved before the case-insensitive
        /// prefix check; the second test accepts an entry that resolves to the base folder itself.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string directory, string entryName)
        {
            string relative = entryName.Replace('/', Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(relative))
            {
                return false;
            }
            string combined = Path.Combine(basePath, relative);
            string full = Path.GetFullPath(combined);
            return full.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)
                || (full + Path.DirectorySeparatorChar).Equals(basePath, StringComparison.OrdinalIgnoreCase);
        }

        #region public static bool GetZipFileDetails(string fullPath, ref string zipFileName, ref string innerPath)
        /// <summary>
        /// Example: "C:\a\pkg.zip\/docs/x.xml" yields zipFileName "C:\a\pkg.zip" and innerPath
        /// "docs/x.xml". Without the marker, IndexOf returns -1, length is 0, and both ref
        /// arguments stay unchanged.
        /// </summary>
        public static bool GetZipFileDetails(string fullPath, ref string zipFileName, ref string innerPath)
        {
            // The path is split at its "\/" marker; everything after it becomes innerPath.
            int length = fullPath.IndexOf("\\/") + 1;
            if (length < 1)
            {
                return false;
            }
            else
            {
                zipFileName = fullPath.Remove(length-1);
                innerPath = fullPath.Substring(length+1);
                return true;
            }

        }
        #endregion

        #region public static void CopyStream(Stream input, Stream output)
        /// <summary>
        /// Copies in 8 KB chunks until Read returns 0; neither stream is closed or rewound here.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[8 * 1024];
            int len;
            while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, len);
            }
        }
        #endregion

        #region public static void ExtractEntryToFile(string zipFilePath, string zipEntryPath, string targetPath)
        /// <summary>
        /// The whole entry is read into memory first. The target's folder is created if missing,
        /// and File.Create overwrites an existing file.
        /// </summary>
        public static void ExtractEntryToFile(string zipFilePath, string zipEntryPath, string targetPath)
        {
            Stream s = OpenZipFile(zipFilePath, zipEntryPath);
            if (!Directory.Exists(Path.GetDirectoryName(targetPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
            }
            using (Stream target = File.Create(targetPath))
            {
                CopyStream(s, target);
                s.Close();
            }

        }
        #endregion

        #region public static Stream OpenZipFile(string zipFilePath, string zipEntryPath)
        /// <summary>
        /// The entry is copied into a MemoryStream and rewound to position 0, so the returned
        /// stream stays readable after the zip file is disposed. The caller owns it and must close
        /// it.
        /// </summary>
        public static Stream OpenZipFile(string zipFilePath, string zipEntryPath)
        {
            MemoryStream ms = null;
            try
            {
                using (ZipFile zip1 = ZipFile.Read(zipFilePath))
                {
                    ms = new MemoryStream();
                    zip1.Extract(zipEntryPath, ms);
                    ms.Seek(0, SeekOrigin.Begin);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
            return ms;
        }
        #endregion

        #region WriteZipFile
        private static void WriteZipFile(string zipFilePath, string fileLocation, string targetLocation)
        {
            try
            {
                using (ZipFile zip1 = ZipFile.Read(zipFilePath))
                {
                    // Forward slashes in the entry name are turned into backslashes before
                    // extraction.
                    zip1.Extract(fileLocation.Replace('/', '\\'));
                }
            }
            
            catch (Exception)
            {}
        }
        #endregion
    }
}
