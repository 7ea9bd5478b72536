using System;
using System.Collections.Generic;
using Torrovio.Core;
using RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix.Design.Models;

namespace Torrovio.RaltaRix.Design;

/// <summary>
/// Paths are plain strings; many queries also have a ComponentIdentity overload.
/// </summary>
public interface IAssetManager
{
    public string GetAssetsFolder();

    public bool IsAssetsFolder(string path);

    public IEnumerable<string> GetAllAssetFiles();

    public IEnumerable<string> GetAllAssetFiles(string path);

    /// <summary>
    /// fileTypes is params, so it may be passed as an array or as separate arguments.
    /// </summary>
    public IEnumerable<string> GetAllAssetFiles(string path, params KnownFileType[] fileTypes);

    public IEnumerable<string> GetAllAssetRootFiles();

    /// <summary>
    /// excludeProjectAssets defaults to false, so project assets are included unless asked.
    /// </summary>
    public IEnumerable<string> GetAllAssetScriptAssemblyFiles(bool excludeProjectAssets = false);

    public IAssembly GetAssetScriptAssembly(ComponentIdentity itemId);

    public IAssembly GetAssetScriptAssembly(string assetFile);

    public IEnumerable<string> GetAllAssets();

    public IEnumerable<string> GetAllRootAssets();

    public string GetAssetDirectory(string assetFile);

    /// <summary>
    /// throwIfNotFound defaults to true; pass false to handle a missing item yourself.
    /// </summary>
    public string GetItemPath(ComponentIdentity itemId, string callingPath, bool throwIfNotFound = true);

    /// <summary>
    /// Asset items are files or folders that are found inside an asset folder
    /// </summary>
    public bool IsAssetItem(string projectItemFile);

    public bool IsAssetItem(ComponentIdentity id);

    /// <summary>
    /// Indicates whether the path is the full path to an asset manifest file.
    /// </summary>
    public bool IsAssetRoot(string path);

    public bool IsAssetPackage(string path);

    public bool IsAssetDirectory(string path);

    /// <summary>
    /// assetPath is an out value; check the return value before using it.
    /// </summary>
    public bool IsAssetDirectory(string path, out string assetPath);
    public bool IsAssetRootDirectory(string path);


    /// <summary>
    /// The (non-nested) asset folder name is the same as its id,
    /// so the parent folder calls this method with its parent folder
    /// name as the id.
    /// </summary>
    public bool IsProjectAsset(string path);
                           
    /// <summary>
    /// Each overload adds one out result: assetVersion, then isNested.
    /// </summary>
    public bool IsProjectAsset(string path, out Version assetVersion);

    public bool IsProjectAsset(string path, out Version assetVersion, out bool isNested);

    public bool IsProjectAssetItem(string path);

    public bool IsProjectAssetItem(string path, out string projectAssetName);

    public bool IsProjectAssetItem(ComponentIdentity designCompId);

    /// <summary>
    /// This should only be called on asset directory members, or else the
    /// behaviour is not guaranteed.  If it is a release asset acting as
    /// a builder, this method does not detect this type of asset.
    /// </summary>
    public bool IsNestedAssetItem(string path);

    public IEnumerable<string> GetProjectAssetPackageFiles();

    /// <summary>
    /// recursive selects whether subdirectories are included too.
    /// </summary>
    public IEnumerable<string> GetFiles(string path, bool recursive);

    public IEnumerable<string> GetDirectoriesInDirectory(string path, bool recursive);

    public string ReadAllText(string path);

    /// <summary>
    /// Reads the whole file into memory, so large assets cost their full size.
    /// </summary>
    public byte[] ReadAllBytes(string path);

    public Version GetAssetVersion(string id);

    public Version GetAssetFileVersion(string path);

    public AssetInformation GetAssetInfo(string path);

    public AssetInformation GetAssetInfoById(string id);

    public string GetAssetPath(ComponentIdentity assetId);

    public string GetFileDescription(string path);

    /// <summary>
    /// DeleteAsset returns nothing, while DeleteAssetDirectory reports its outcome as a bool.
    /// </summary>
    public void DeleteAsset(string path);

    public bool DeleteAssetDirectory(string path);

    public string GetAssetRootPath(string path);

    public string GetAssetFile(ComponentIdentity itemId);

    public string GetAssetFile(string path);

    public string GetRootAsset(ComponentIdentity itemId);

    public string GetRootAsset(string path);

    public string GetContainerItemPath(string path);

    public bool IsUpdateAvailable(string path);
}
