using System;

namespace Torrovio.Deployment.Design.Services;

/// <summary>
/// One file of a registered asset: where it stands in the project and how to read it from the asset package.
/// </summary>
public class AssetItemInfo
{
    /// <summary>The asset package file the item comes from.</summary>
    public string AssetFile { get; set; }

    /// <summary>The full path of the item in the project.</summary>
    public string ItemFile { get; set; }

    /// <summary>The path of the item inside the asset package.</summary>
    public string RelativeItemPath { get; set; }

    /// <summary>True for the item named after the asset itself.</summary>
    public bool IsRoot { get; set; }

    /// <summary>The reader of the asset package.</summary>
    public IAssetReader Reader { get; set; }

    public bool IsNested { get; set; }

    public string AssetId { get; set; }

    public Version AssetVersion { get; set; }

    public bool IsProjectAsset { get; set; }
}

/// <summary>
/// A folder holding asset items, nested when it lies below another asset folder.
/// </summary>
public class AssetDirectoryInfo
{
    public string Path { get; set; }

    public bool IsNested { get; set; }
}
