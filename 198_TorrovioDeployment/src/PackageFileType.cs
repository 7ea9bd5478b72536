using System;

namespace Torrovio.Deployment
{
    /// <summary>
    /// Enum values define the part within the Package(.zip)
    /// </summary>
    public enum PackageFileType
    {
        /// <summary>
        /// Within the Asset folder of the package
        /// </summary>
        DesignComponent,
        /// <summary>
        /// Within the root folder of the package
        /// </summary>
        Context,
        /// <summary>
        /// Within the ProjectSettings folder of the package
        /// </summary>
        ProjectSettings,
        /// <summary>
        /// Within the root folder of the package
        /// </summary>
        Manifest,
        Asset,
        ProjectAsset,
        Binary,
        Text,
        Overrides,
        Miscellaneous,
        Resource,
    }
}
