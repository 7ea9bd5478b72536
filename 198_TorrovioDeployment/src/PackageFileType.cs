/*
 * Names the kind and place of each file inside a deployment package, so code that adds files to a
 * package can tag each one with its role. The values are plain sequential integers, and Package is
 * an alias that shares ProjectAsset's value.
 */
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
        /// <summary>
        /// A child package (.zip) nested in the package: a project asset
        /// </summary>
        Package = ProjectAsset,
        /// <summary>
        /// Numbering resumes after the alias, so Binary takes the value after ProjectAsset and no
        /// member other than Package repeats a value.
        /// </summary>
        Binary,
        Text,
        Overrides,
        Miscellaneous,
        Resource,
        /// <summary>
        /// An assembly (.dll) of the project, such as its scripts assembly
        /// </summary>
        Assembly,
        /// <summary>
        /// A project package started with the package
        /// </summary>
        ProjectPackage,
        /// <summary>
        /// The message manifest (MessageManifest.json) of the project or of an asset
        /// </summary>
        MessageManifest,
        /// <summary>
        /// A file the designer uses and the runtime does not (such as an X-Ray database)
        /// </summary>
        DesignTimeOnly,
        /// <summary>
        /// A file that stands beside the design components of an asset
        /// </summary>
        SupportFile,
    }
}
