/*
 * Holds the serializable project settings: input, output, working and XSLT paths, file-selection
 * options, XSLT and Schematron parameters and export options. Each path is kept twice, as entered
 * (possibly starting with {application-data} or {application-path}) and resolved through
 * modifypath or modifyXSLTPath; callers read the resolved copies through the Res*Prop getters.
 * Setting InputPathProp ensures a ProjectSettings entry keyed by the resolved input path, and the
 * file-selection setters write through to that entry, so the input path must be set before them.
 * The per-project cache is not serialized, and InitProperties rebuilds it and the resolved paths
 * after loading.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;

namespace XmlTester
{
  [Serializable]
	public class PropertiesClass
	{
    
    private Dictionary<string, FileNameAndIndex> onlyXmlFiles;

    private Dictionary<string, UInt32> originalOfficeBrowserRegKeys;

    private string xsltParamSource;
    private string xsltParamXpGroup;
    private string prevSchematronSchema;
    private string prevSchematronXslt;
    private string xsltParamXpVariablesFile;

    /// <summary>
    /// Static, so shared by all instances and left out of serialization; the instance property
    /// XsltParamXpFile reads and writes it.
    /// </summary>
    private static string xsltParamXpFile;
    
    /// <summary>
    /// Not serialized, so it is null after deserialization until the InputPathProp setter recreates
    /// it.
    /// </summary>
    [NonSerialized]
    private Dictionary<string, ProjectSettings> cachedProject;
    /// <summary>
    /// Static copy of the last resolved input path set on any instance, exposed through
    /// CachedInputPath.
    /// </summary>
    private static string cachedInputPath;
    private static string cachedOutputPath;

    private bool useCustomXslt2FileResolver;

    private string[,] exportExtensionMapping;

    private bool doCompressOnExport;

    private bool isXsltVersion1;

    /// <summary>
    /// Paths as entered; the Res fields below hold their resolved forms.
    /// </summary>
    private string InputPath;
    private string OutputPath;
    private string WorkingPath;
    private string XsltFilename;

    private string ResInputPath;
    private string ResOutputPath;
    private string ResWorkingPath;
    private string ResXsltFileName;


    public bool UseCachedDtds;

    public PropertiesClass()
    {
      // Created before the property setters below, since IncludeSubFolders and FilePattern index
      // it by the resolved input path.
      cachedProject = new Dictionary<string, ProjectSettings>();

      //initialize default values
      XsltFilenameProp = @"{application-data}\stylesheets" + @"\test.xslt";
      // Setting the input path adds the cache entry those later setters need; modifypath also
      // creates the resolved directory.
      InputPathProp = @"{application-data}\testsite";
      OutputPathProp = @"{application-data}\output";
      WorkingPathProp = @"{application-data}\working";

      DtdRefs = "*";

      IncludeSubFolders = true;

      FilePattern = "*.*";

      // use a custom resolver for XSLT v 2.0 xsl:include and xsl:import URLs
      useCustomXslt2FileResolver = true;

      onlyXmlFiles = new Dictionary<string, FileNameAndIndex>();

    }


    internal Dictionary<string, FileNameAndIndex> OnlyXmlFiles
    {
      get
      {
        return onlyXmlFiles;
      }
    }

    /// <summary>
    /// Reassigning each path property to itself reruns its setter: resolved paths are recomputed,
    /// missing directories created, and after deserialization the per-project cache and its entry
    /// for the input path come back.
    /// </summary>
    public void InitProperties()
    {
      //call properties to reset paths and filenames
      XsltFilenameProp = XsltFilenameProp;
      InputPathProp = InputPathProp;
      OutputPathProp = OutputPathProp;
      WorkingPathProp = WorkingPathProp;
    }

    public Dictionary<string, UInt32> OriginalOfficeBrowserRegKeys
    {
      get
      {
        return originalOfficeBrowserRegKeys;
      }
      set
      {
        originalOfficeBrowserRegKeys = value;
      }
    }

    public string XsltParamSource
    {
      get
      {
        return xsltParamSource;
      }
      set
      {
        xsltParamSource = value;
      }
    }
    public string XsltParamXpGroup
    {
      get
      {
        return xsltParamXpGroup;
      }
      set
      {
        xsltParamXpGroup = value;
      }
    }
	
	//Schematron
    public string PrevSchematronSchema
    {
      get
      {
        return prevSchematronSchema;
      }
      set
      {
        prevSchematronSchema = value;
      }
    }
    public string PrevSchematronXslt
    {
      get
      {
        return prevSchematronXslt;
      }
      set
      {
        prevSchematronXslt = value;
      }
    }

    public string XsltParamXpVariablesFile
    {
      get
      {
        return xsltParamXpVariablesFile;
      }
      set
      {
        xsltParamXpVariablesFile = value;
      }
    }

    public string XsltParamXpFile
    {
      get
      {
        return xsltParamXpFile;
      }
      set
      {
        xsltParamXpFile = value;
      }
    }

    public List<string> GetLocationData()
    {
      return GetLocationData(false);
    }

    /// <summary>
    /// Collects search locations: "..", the resolved XSLT folder, the DTD resource path and the
    /// resolved input path, plus XsdRefs when asked. Pieces joined by ';' or '\r' are split on
    /// both, trimmed, and empty ones dropped.
    /// </summary>
    public List<string> GetLocationData(bool includeXsdPaths)
    {

      List<string> dataList = new List<string>(20);

      string data;
      char[] splitter = {';','\r'};
      string[] container;
      
      data =
                               "..;" +
                               Path.GetDirectoryName(ResXsltFileName) + "\r" +
                               Form1.ResourceFileDtdPath + "\r" +
                               ResInputPathProp + "\r";

      if (includeXsdPaths)
      {
        // Example: XsdRefs of "a.xsd;b.xsd" appends two entries after the input path.
        data += xsdRefs;
      }
      
      container = data.Split(splitter);

      
      try
      {
        foreach (string t in container)
        {
          string paths = t;
          paths = paths.Trim();
          if (paths!="")
            dataList.Add(paths);
        }
      }
      catch
      {
        MessageBox.Show("Error in LoadLocationData: " + dataList.Count);
      }
      return dataList;
    }

    internal Dictionary<string, ProjectSettings> CachedProject
    {
      get
      {
        return cachedProject;
      }
      set
      {
        cachedProject = value;
      }
    }

    static public string CachedInputPath
    {
      get
      {
        return cachedInputPath;
      }
    }


    public bool UseCustomXslt2FileResolver
    {
      get
      {
        return useCustomXslt2FileResolver;
      }
      set
      {
        useCustomXslt2FileResolver = value;
      }
    }

    public string[,] ExportExtensionMapping
    {
      get
      {
        return exportExtensionMapping;
      }
      set
      {
        exportExtensionMapping = value;
      }
    }

    public bool  DoCompressOnExport
    {
      get
      {
        return doCompressOnExport;
      }
      set
      {
        doCompressOnExport = value;
      }
    }

    public bool IsXsltVersion1
    {
      get
      {
        return isXsltVersion1;
      }
      set
      {
        isXsltVersion1 = value;
      }
    }


    #region method declarations
       

    public string InputPathProp
    {
      get
      {
        return InputPath;
      }
      set
      {
        InputPath = value;

        // Resolves tags and creates the directory; cachedInputPath is static, so every instance
        // sees the latest value.
        ResInputPath = modifypath(value);

        cachedInputPath = ResInputPath;

        // Null after deserialization because the field is NonSerialized.
        if (cachedProject == null)
        {
          cachedProject = new Dictionary<string, ProjectSettings>();
        }

        // Existing settings for a path are kept, so switching back to an earlier input folder
        // restores its options.
        if (!cachedProject.ContainsKey(ResInputPathProp))
        {
          ProjectSettings ps = new ProjectSettings();
          cachedProject.Add(ResInputPathProp, ps);
        }
      }
    }

    public string OutputPathProp
    {
      get
      {
        return OutputPath;
      }
      set
      {
        OutputPath = value;
        ResOutputPath = modifypath(value);
      }
    }

    public string WorkingPathProp
    {
      get
      {
        return WorkingPath;
      }
      set
      {
        WorkingPath = value;
        ResWorkingPath = modifypath(value);
      }
    }

    
    public string XsltFilenameProp
    {
      get
      {
        return XsltFilename;
      }
      set
      {
        XsltFilename = value;
        ResXsltFileName = modifyXSLTPath(value);
      }
    }

    public string ResInputPathProp
    {
      get
      {
        return ResInputPath;
      }
    }

    public string ResOutputPathProp
    {
      get
      {
        return ResOutputPath;
      }
    }

    public string ResExportPathProp
    {
      get
      {
        // Appends \export to the resolved output path; no directory is created here.
        return ResOutputPath + @"\export";
      }
    }

    public string ResImportPathProp
    {
      get
      {
        return ResOutputPath + @"\import";
      }
    }

    public string ResWorkingPathProp
    {
      get
      {
        return ResWorkingPath;
      }
    }

    public string ResXsltFileNameProp
    {
      get
      {
        return ResXsltFileName;
      }
    }

    #endregion

    private bool includeSubFolders;
    private string filePattern;

    public bool IncludeSubFolders
    {
      get
      {
        return includeSubFolders;
      }
      set
      {
        includeSubFolders = value;
        // Writes through to the settings for the current resolved input path; throws
        // KeyNotFoundException if InputPathProp has not added that entry.
        cachedProject[ResInputPathProp].IncludeSubFolder = value;
      }
    }
    
    public string FilePattern
    {
      get
      {
        return filePattern;
      }
      set
      {
        filePattern = value;
        cachedProject[ResInputPathProp].FilePattern = value;
      }
    }

    /// <summary>
    /// Not serialized, so it reads false after loading saved settings.
    /// </summary>
    [NonSerialized]
    private bool autoExport;
    public bool AutoExport
    {
      get
      {
        return autoExport;
      }
      set
      {
        autoExport = value;
      }
    }

    public bool OverWrite;

    public string DtdRefs;

    private string xsdRefs;
    public string XsdRefs
    {
      get
      {
        return xsdRefs;
      }
      set
      {
        xsdRefs = value;
      }
    }
    
    public string XsdFilename;
    public string XsdNamespace;
    private bool includeCompressed;
    private bool useExtensions;
    private bool includeHidden;
    public bool IncludeCompressed
    {
      get
      {
        return includeCompressed;
      }
      set
      {
        includeCompressed = value;
        cachedProject[ResInputPathProp].IncludeCompressedFiles = value;
      }
    }
    public bool UseExtensions
    {
      get
      {
        return useExtensions;
      }
      set
      {
        useExtensions = value;
      }
    }
    public bool IncludeHidden
    {
      get
      {
        return includeHidden;
      }
      set
      {
        includeHidden = value;
        cachedProject[ResInputPathProp].IncludeHiddenFolder = value;
      }
    }

    public bool IsValidated;
    public string RestoreData;
    public string SummaryData;
    public string FailData;

    //convert the {application-data} and {application-path} tags
    public string modifyXSLTPath(string path)
    {
      string res = path;
      string directoryTag1 = @"{application-data}";
      string directoryTag2 = @"{application-path}";

      try
      {

        // Example: {application-data}\stylesheets\test.xslt becomes the adjusted application-data
        // folder followed by \stylesheets\test.xslt; {application-path} is replaced by the
        // executable's folder. Both tags have the same length, so one Substring length serves
        // both.
        if (path.StartsWith(directoryTag1))
        {
          res = res.Substring(directoryTag1.Length);
          res = Form1.GetAdjustedAppDataPath() + res;
        }
        else if (path.StartsWith(directoryTag2))
        {
          res = res.Substring(directoryTag1.Length);
          res = Path.GetDirectoryName(Application.ExecutablePath) + res;
        }
      }
      catch (Exception ex)
      {
        string s;
        s = "Error accessing: " + res + "\r\n\r\n Report: " + ex.Message;
      }
      // Paths without either tag come back unchanged; on an exception the value resolved so far is
      // returned.
      return res;
    }

    /// <summary>
    /// Resolves tags the same way as modifyXSLTPath, then makes sure the resolved directory exists.
    /// </summary>
    public string modifypath(string path)
    {
      string res = path;
      string directoryTag1 = @"{application-data}";
      string directoryTag2 = @"{application-path}";
      try
      {
        //substitute strings for production
        if (path.StartsWith(directoryTag1))
        {
          res = res.Substring(directoryTag1.Length);
          res = Form1.GetAdjustedAppDataPath() + res;
        }
        else if (path.StartsWith(directoryTag2))
        {
          res = res.Substring(directoryTag1.Length);
          res = Path.GetDirectoryName(Application.ExecutablePath) + res;
        }

        // Creates the resolved directory when missing, except when the unresolved path is exactly
        // {application-data}\testsite\ with a trailing backslash; CreateDirectory also creates
        // missing parent folders.
        if (!(Directory.Exists(res) || path == @"{application-data}\testsite\"))
        {
          //we are actually creating directory for the resolved path and not for the actual one
          Directory.CreateDirectory(res);
        }
      }
      catch (Exception ex)
      {
        string s;
        s = "Error accessing: " + res + "\r\n\r\n Report: " + ex.Message;
      }
      // Failures such as a null path or a directory that cannot be created are swallowed, and the
      // partly resolved path is returned.
      return res;
    }
	}
}
