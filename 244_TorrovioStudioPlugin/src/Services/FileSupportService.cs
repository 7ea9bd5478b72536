/*
 * Maps file extensions to the designer views that handle them, built once from
 * DesignerViewAttribute markings on types discovered beside this assembly. The constructor fills a
 * case-insensitive dictionary keyed by each attribute's FileType, and every later lookup reads
 * that dictionary. Path or extension queries go through TryGetDesignerInfo, while queries by
 * KnownFileType or designer ID scan the stored attributes and take the first match. Nothing
 * rebuilds the dictionary after construction, so designers added later are not seen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using Torrovio.Core;
using Torrovio.Core.Shared;
using Torrovio.Core.TypeManagement;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Studio.Plugin.Services
{
  /// <summary>
  /// Registered as a singleton, so the discovery scan in the constructor runs once per container.
  /// </summary>
  [Service(typeof(IFileSupportService), ServiceType.Singleton, SupportedContainers.All)]
  public class FileSupportService : IFileSupportService
  {
    private readonly ILogger mLogger;
    private readonly ITypeAttributeDiscoveryService mTypeAttributeDiscoveryService;
    /// <summary>
    /// Keyed by attribute FileType with OrdinalIgnoreCase, so ".XYZ" and ".xyz" find the same
    /// entry; only PopulateDictionary assigns it.
    /// </summary>
    private Dictionary<string, FileDesignerInfo> mDictionary;

    public FileSupportService(ITypeAttributeDiscoveryService typeAttributeDiscoveryService, ILogger logger)
    {
      mTypeAttributeDiscoveryService = typeAttributeDiscoveryService;
      mLogger = logger;
      PopulateDictionary();
    }

    #region IFileDesignerService Interface

    public bool TryGetDesignerInfo(string uriOrExtension, out FileDesignerInfo designerInfo)
    {
      if (string.IsNullOrWhiteSpace(uriOrExtension))
      {
        throw new ArgumentNullException(nameof(uriOrExtension));
      }

      var extension = Path.GetExtension(uriOrExtension);
      // The argument's extension is tried first, so a full path such as "a/b/form.xyz" resolves
      // through ".xyz"; if that misses, the whole argument is tried as a key, which lets a caller
      // pass a registered FileType directly.
      return mDictionary.TryGetValue(extension, out designerInfo) || mDictionary.TryGetValue(uriOrExtension, out designerInfo);
    }

    public bool TryGetDesignerViewAttribute(string uri, out DesignerViewAttribute attribute)
    {
      if (string.IsNullOrWhiteSpace(uri))
      {
        throw new ArgumentNullException(nameof(uri));
      }

      if (!TryGetDesignerInfo(uri, out var designerInfo))
      {
        attribute = null;
        return false;
      }

      attribute = designerInfo.Attribute;
      return true;
    }

    public bool TryGetDesignerViewAttribute(KnownFileType fileType, out DesignerViewAttribute attribute)
    {
      // Several entries can share a KnownFileType; this returns the attribute of whichever one the
      // dictionary enumeration reaches first, and null when none match.
      attribute = mDictionary.Values.FirstOrDefault(f => f.Attribute.KnownFileType == fileType)?.Attribute;
      return attribute != null;
    }

    public KnownFileType GetFileType(string uri)
    {
      if (string.IsNullOrWhiteSpace(uri))
      {
        throw new ArgumentNullException(nameof(uri));
      }

      // Paths with no registered extension map to KnownFileType.Unknown instead of throwing.
      return TryGetDesignerViewAttribute(uri, out var attribute) ? attribute.KnownFileType : KnownFileType.Unknown;
    }

    public KnownFileType GetFileType(uint designerId)
    {
      var designerInfo = GetDesignerInfo(designerId);
      return designerInfo == null ? KnownFileType.Unknown : designerInfo.Attribute.KnownFileType;
    }

    public IEnumerable<KnownFileType> GetXmlDesignerFileTypes()
    {
      var fileTypes = new List<KnownFileType>();
      // Walks every enum value and keeps those whose first matching attribute is flagged
      // XmlDesignerFile, so each type appears at most once and in enum order.
      foreach (KnownFileType fileType in Enum.GetValues(typeof(KnownFileType)))
      {
        var attribute = mDictionary.Values.Where(v => v.Attribute.KnownFileType == fileType).Select(v => v.Attribute).FirstOrDefault();
        if (attribute != null && attribute.XmlDesignerFile)
        {
          fileTypes.Add(fileType);
        }
      }

      return fileTypes;
    }

    public bool IsContainerFileType(KnownFileType fileType)
    {
      return mDictionary.Values.Where(v => v.Attribute.KnownFileType == fileType).Select(v => v.Attribute).FirstOrDefault()?.IsContainer ?? false;
    }

    public bool IsXmlDesignerFileType(KnownFileType fileType)
    {
      return mDictionary.Values.Where(v => v.Attribute.KnownFileType == fileType).Select(v => v.Attribute).FirstOrDefault()?.XmlDesignerFile ?? false;
    }

    public bool IsXmlDesignerFile(string uri)
    {
      if (string.IsNullOrWhiteSpace(uri))
      {
        throw new ArgumentNullException(nameof(uri));
      }

      // An unregistered path becomes Unknown here, and Unknown counts as an XML designer file only
      // if some designer registers that type.
      var fileType = GetFileType(uri);
      return IsXmlDesignerFileType(fileType);
    }

    public string GetFileTypeExtension(KnownFileType fileType)
    {
      // Returns the FileType key of the first designer registered for this type, or null when none
      // is.
      return mDictionary.Values.Where(v => v.Attribute.KnownFileType == fileType).Select(v => v.Attribute).FirstOrDefault()?.FileType;
    }

    #endregion

    #region Private Members

    private FileDesignerInfo GetDesignerInfo(uint designerId)
    {
      // At most one entry can match, because PopulateDictionary skips any attribute whose designer
      // ID was already taken.
      return mDictionary.Values.FirstOrDefault(d => d.Attribute.DesignerId == designerId);
    }

    private void PopulateDictionary()
    {
      mDictionary = new Dictionary<string, FileDesignerInfo>(StringComparer.OrdinalIgnoreCase);

      var folder = Path.GetDirectoryName(GetType().Assembly.Location);
      // Only the named assembly in the folder holding this assembly is scanned for types carrying
      // DesignerViewAttribute.
      var assemblyTypes = mTypeAttributeDiscoveryService.GetAttributedTypes(folder, "Torrovio.Product.dll", typeof(DesignerViewAttribute), false);

      // Maps each designer ID accepted so far to the type that claimed it, so a later duplicate
      // can be reported against that type.
      var designerIds = new Dictionary<uint, Type>();

      foreach (var assemblyType in assemblyTypes)
      {
        var attributes = assemblyType.GetCustomAttributes<DesignerViewAttribute>(false);

        if (attributes != null)
        {
          foreach (var attribute in attributes)
          {
            // Conflicts resolve in favour of the first registration: a repeated designer ID is
            // logged and skipped, then a repeated FileType is too. The ID check runs first, so an
            // attribute skipped for its file type never reserves its ID.
            if (designerIds.TryGetValue(attribute.DesignerId, out var existingType))
            {
              mLogger.LogError<FileSupportService>(RuntimeLoggerConsts.CONFIGURATION, $"Cannot register designer type: {assemblyType.FullName}. Type: {existingType.FullName} is already registered with ID: {attribute.DesignerId}");
              continue;
            }

            if (mDictionary.TryGetValue(attribute.FileType, out var existingDesignerInfo))
            {
              mLogger.LogError<FileSupportService>(RuntimeLoggerConsts.CONFIGURATION, $"Cannot register multiple designers for file type: {attribute.FileType}. Designer: {assemblyType.FullName} skipped.  {existingDesignerInfo.ViewType} already loaded.");
              continue;
            }

            //is / does the attribute's container support embedded assets, if so make sure our FileType is in the list / add it
            if (attribute.ContainerSupportsAssets)
            {
              // Worked case: a null list becomes an empty array and is grown to length one holding
              // DesignElementResource; a list that already contains it is stored back unchanged.
              var fileTypes = attribute.ContainerSupportedFileTypes ?? new KnownFileType[0];
              if (!fileTypes.Contains(KnownFileType.DesignElementResource))
              {
                Array.Resize(ref fileTypes, fileTypes.Length + 1);
                fileTypes[fileTypes.Length - 1] = KnownFileType.DesignElementResource;
              }
              // The attribute object itself is updated, so the stored FileDesignerInfo and every
              // later Attribute lookup see the extended list.
              attribute.ContainerSupportedFileTypes = fileTypes;
            }

            mDictionary.Add(attribute.FileType, new FileDesignerInfo(attribute, assemblyType));
            designerIds.Add(attribute.DesignerId, assemblyType);
            mLogger.LogDebug<FileSupportService>(RuntimeLoggerConsts.CONFIGURATION, "Added supported file type: " + attribute.FileType + ".  Designer: " + assemblyType.FullName);
          }
        }
      }
    }

    #endregion
  }
}
