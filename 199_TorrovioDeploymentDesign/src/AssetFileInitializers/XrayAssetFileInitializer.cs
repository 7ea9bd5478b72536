/*
 * Builds an AssetItemInfo only for package items whose relative path contains "_xray_" and returns
 * null for every other item. Before building it, the item's bytes are copied out of the asset
 * reader into the project's _xray_ folder. Path resolution and the root check work as in
 * DefaultAssetFileInitializer. The directory service is resolved lazily on the first copy, while
 * existence checks and writes go through the injected file service. All five arguments, projectDir
 * included, must be non-null.
 */
using System;
using System.IO;
using Torrovio.RaltaRix;
using Torrovio.Deployment.Design.Services;
using Torrovio.Studio.Exports;

namespace Torrovio.Deployment.Design.AssetFileInitializers;

[Service(typeof(IXrayAssetFileInitializer), ServiceType.SingletonType, SupportedContainers.Studio | SupportedContainers.Designer)]
public class XrayAssetFileInitializer : IXrayAssetFileInitializer
{
    private IOriginalServiceProvider mOriginalServiceProvider;
    /// <summary>
    /// Stays null until GetCoreDirectoryService first runs, then holds the instance it resolved.
    /// </summary>
    private Torrovio.Shared.IDirectoryService mOriginalDirectoryService;
    private Torrovio.Shared.IFileService mFileService;
    
    public XrayAssetFileInitializer(IOriginalServiceProvider originalServiceProvider,
        Torrovio.Shared.IFileService fileService)
    {
        mOriginalServiceProvider = originalServiceProvider;
        mFileService = fileService;
    }
    
    public AssetItemInfo InitializeFile(IAssetReader reader, string assetFile, string itemFile, string assetDir,
        string projectDir)
    {
        if (reader == null)
        {
            throw new ArgumentNullException(nameof(reader));
        }

        if (assetFile == null)
        {
            throw new ArgumentNullException(nameof(assetFile));
        }

        if (itemFile == null)
        {
            throw new ArgumentNullException(nameof(itemFile));
        }

        if (assetDir == null)
        {
            throw new ArgumentNullException(nameof(assetDir));
        }

        if (projectDir == null)
        {
            throw new ArgumentNullException(nameof(projectDir));
        }

        // The test is ordinal and case-sensitive, so an item named with "_XRAY_" is not treated as
        // an X-Ray item and yields null.
        var isXrayAsset = itemFile.Contains("_xray_");
        if (isXrayAsset)
        {
            var assetFileNoExt = Path.GetFileNameWithoutExtension(assetFile);
            var assetDirUri = new Uri(assetDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar, UriKind.Absolute);
            var itemUri = new Uri(assetDirUri, itemFile);
            var itemFilePath = itemUri.LocalPath;
            
            // Runs before the AssetItemInfo is built, so any copy it writes is already on disk
            // when the caller receives the item; it does not affect ItemFile or IsRoot.
            MountXrayAssetIfNotAlreadyPresent(reader, itemFile, projectDir);
            
            var itemNoExt = itemFilePath;
            var itemExt = Path.GetExtension(itemFile);
            if (!string.IsNullOrEmpty(itemExt))
            {
                itemNoExt = itemNoExt.Substring(0, itemNoExt.Length - itemExt.Length);
            }

            return new AssetItemInfo
            {
                AssetFile = assetFile,
                ItemFile = itemFilePath,
                RelativeItemPath = itemFile,
                IsRoot = itemNoExt.Equals(Path.Combine(assetDir, assetFileNoExt), StringComparison.OrdinalIgnoreCase),
                Reader = reader,
            };
        }

        // Null tells the caller this initializer does not handle the item.
        return null;
    }
    
    /// <summary>
    /// Resolves the directory service on the first call and reuses it afterwards.
    /// </summary>
    private Torrovio.Shared.IDirectoryService GetCoreDirectoryService()
    {
        if (mOriginalDirectoryService == null)
        {
            mOriginalDirectoryService = mOriginalServiceProvider.GetInstance<Torrovio.Shared.IDirectoryService>();
        }

        return mOriginalDirectoryService;
    }
    
    private void MountXrayAssetIfNotAlreadyPresent(IAssetReader reader, string xrayAssetRelativePath, string projectDir)
    {
        // The X-Ray folder is created up front, even when the item later resolves outside it and
        // nothing is written.
        var xrayFolder = Path.Combine(projectDir, "_xray_");

        if (!GetCoreDirectoryService().DirectoryExists(xrayFolder))
        {
            GetCoreDirectoryService().CreateDirectory (xrayFolder);
        }

        // Example with projectDir C:\P: "_xray_/abc.xrayDb.gz" already names the subfolder and is
        // joined to C:\P, while "abc_xray_.bin" is joined to C:\P\_xray_; both end up under
        // C:\P\_xray_.
        bool isXrayAssetInSubFolder = xrayAssetRelativePath.StartsWith("_xray_\\", StringComparison.OrdinalIgnoreCase) ||
            xrayAssetRelativePath.StartsWith("_xray_/", StringComparison.OrdinalIgnoreCase);

        string absXrayDesignTimeFileonDisk;
        //we need to handle assets packaged from \\_xray_\\<file name>
        //When extraction is done, it must go into the /pxAssets/<current asset>/_xray_/<file name> folder
        if (isXrayAssetInSubFolder)
        {
            absXrayDesignTimeFileonDisk = Path.Combine(projectDir, xrayAssetRelativePath);    
        } 
        else
        {
            absXrayDesignTimeFileonDisk = Path.Combine(xrayFolder, xrayAssetRelativePath);
        }

        // GetFullPath resolves ".." segments and normalizes separators, so the prefix test below
        // compares real locations; for example "_xray_/../other.bin" becomes C:\P\other.bin.
        absXrayDesignTimeFileonDisk = Path.GetFullPath(absXrayDesignTimeFileonDisk);

        var xrayFolderFullPath = Path.GetFullPath(xrayFolder);
        if (!xrayFolderFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            xrayFolderFullPath += Path.DirectorySeparatorChar;
        }

        // The added trailing separator makes the prefix test reject sibling folders such as
        // C:\P\_xray_old. Any path that resolved outside the X-Ray folder returns here without
        // reading or writing anything.
        if (!absXrayDesignTimeFileonDisk.StartsWith(xrayFolderFullPath, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        
        // if there is no local copy of the file then read it from the asset, we do not overwrite the local asset on purpose
        if (!mFileService.FileExists(absXrayDesignTimeFileonDisk))
        {
            var xrayData = reader.GetFileBytes(xrayAssetRelativePath); //load the content from the *.torrovio package

            // The bytes go to the resolved location, while GetFileBytes receives the relative path
            // exactly as stored in the package.
            mFileService.WriteAllBytes(absXrayDesignTimeFileonDisk, xrayData);
        }
    }
}
