/*
 * Turns an item path stored relative to an asset directory into an AssetItemInfo. It resolves the
 * path to an absolute local path and marks the item as root when that path, without its extension,
 * equals the asset directory joined with the asset file's name without its extension. Every
 * argument except projectDir must be non-null.
 */
using System;
using System.IO;
using Torrovio.RaltaRix;
using Torrovio.Deployment.Design.Services;

namespace Torrovio.Deployment.Design.AssetFileInitializers;

[Service(typeof(IDefaultAssetFileInitializer), ServiceType.SingletonType, SupportedContainers.Studio | SupportedContainers.Designer)]
public class DefaultAssetFileInitializer : IDefaultAssetFileInitializer
{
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

        var assetFileNoExt = Path.GetFileNameWithoutExtension(assetFile);

        // Trailing separators are trimmed and exactly one is added so the Uri treats assetDir as a
        // folder; without it, resolving itemFile would replace the folder's last segment instead
        // of appending to it.
        var assetDirUri = new Uri(assetDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar, UriKind.Absolute);
        var itemUri = new Uri(assetDirUri, itemFile);
        var itemFilePath = itemUri.LocalPath;

        var itemNoExt = itemFilePath;
        var itemExt = Path.GetExtension(itemFile);
        if (!string.IsNullOrEmpty(itemExt))
        {
            itemNoExt = itemNoExt.Substring(0, itemNoExt.Length - itemExt.Length);
        }

        // Example: assetDir C:\A, assetFile pkg.dat and itemFile pkg.xml give ItemFile
        // C:\A\pkg.xml, then C:\A\pkg once .xml is removed, which matches, so IsRoot is true;
        // itemFile sub/pkg.xml gives C:\A\sub\pkg and false.
        return new AssetItemInfo
        {
            AssetFile = assetFile,
            ItemFile = itemFilePath,
            RelativeItemPath = itemFile,
            IsRoot =  itemNoExt.Equals(Path.Combine(assetDir, assetFileNoExt), StringComparison.OrdinalIgnoreCase),
            Reader = reader
        };
    }
}
