/*
 * Splits a combined path into a zip archive path and an entry path with
 * ZipHandler.GetZipFileDetails, then forwards them to the matching Save or Rename overload. Saving
 * takes the editor and the text encoding; renaming takes the new entry name.
 */
using System;
using System.IO;
using ionic.utils.zip;
using System.Text;

namespace XmlTester
{
	/// <summary>
	/// Summary description for ZipFileSaver.
	/// </summary>
	internal static class ZipFileSaver
	{
		public static void Save(string fullPath, XmlEditor inXmlEditor, Encoding enc)
		{
			string zipFilePath = "";
			string zipEntryPath = "";

			// Both strings start empty and are passed by ref; whatever they hold after the call
			// goes to the four-argument overload.
			ZipHandler.GetZipFileDetails(fullPath, 
											ref zipFilePath, ref zipEntryPath);
			Save(zipFilePath, zipEntryPath, inXmlEditor, enc);
		}
		public static void Rename(string fullPath, string newName)
		{
			string zipFilePath = "";
			string zipEntryPath = "";

			ZipHandler.GetZipFileDetails(fullPath, 
				ref zipFilePath, ref zipEntryPath);
			Rename(zipFilePath, zipEntryPath, newName);
		}
		public static void Save(string zipFilePath, 
			string zipEntryPath, XmlEditor inXmlEditor, Encoding enc)
		{

			try
			{
				// Splits the entry path into its file name and the folder it sits in inside the
				// archive.
				string entryName = Path.GetFileName(zipEntryPath);
				string directoryName = Path.GetDirectoryName(zipEntryPath);
				ZipEntry foundEntry = null;
				bool inExistingFile = true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	
		public static void Rename(string zipFilePath, 
						string zipEntryPath, string newZipEntryName)
		{
			try
			{
				// Same split of the entry path as in Save.
				string entryName = Path.GetFileName(zipEntryPath);
				string directoryName = Path.GetDirectoryName(zipEntryPath);
				ZipEntry foundEntry = null;
				bool inExistingFile = true;
			}
			catch (Exception ex)
			{
				throw ex;
			}

		}
	}
}
