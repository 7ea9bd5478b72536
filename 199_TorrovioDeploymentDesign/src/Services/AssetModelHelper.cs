/*
 * Converts PackageAsset and PackageAssetVersion records into the app's AssetItemModel and
 * AssetVersionItemModel. CreateModel copies the identifying fields and also works out a readable
 * package type. A description that starts with the util-asset prefix is shown as an automation
 * set. A type name that matches PackageType is shown by its enum description, and any other type
 * string is shown unchanged. CreateVersionModel copies every field as is.
 */
using RaltaRix;
using RaltaRix.Server;
using Torrovio.Core;
using Torrovio.Deployment.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared.Extensions;
using System;

namespace Torrovio.Deployment.Design.Services
{
    /// <summary>
    /// Provides methods to map clarapi asset models to app asset models.
    /// </summary>
    [Service(typeof(IAssetModelHelper), ServiceType.Singleton, SupportedContainers.All)]
    public class AssetModelHelper : IAssetModelHelper
    {
        /// <inheritdoc />
        public AssetItemModel CreateModel(PackageAsset packageAsset)
        {
            if (packageAsset == null)
            {
                throw new ArgumentNullException(nameof(packageAsset));
            }
            // IndexOf returns 0 only when the description begins with the prefix, ignoring case. A
            // prefix found later in the text (index above 0) or not found at all (-1) falls
            // through to the type-name lookup. Example: "util asset: Login" gives 0, so the
            // automation set description is shown.
            int index = packageAsset.Description.IndexOf("Util Asset: ", StringComparison.OrdinalIgnoreCase);
            string displayPackageType;
            if (index == 0)
            {
                displayPackageType = KnownFileType.AutomationSet.GetEnumDescription();
            }
            else
            {
                // Enum.TryParse is case-sensitive here, so "Project" resolves to its description
                // while an unrecognized string such as "Custom" is kept verbatim as the display
                // type. The raw PackageType string is still stored separately on the model.
                if (Enum.TryParse(packageAsset.PackageType, out PackageType packageType))
                {
                    displayPackageType = packageType.GetEnumDescription();
                }
                else
                {
                    displayPackageType = packageAsset.PackageType;
                }
            }
            AssetItemModel model = new AssetItemModel
            {
                PackageId = packageAsset.PackageId,
                PackageName = packageAsset.PackageName,
                PackageType = packageAsset.PackageType,
                DisplayPackageType = displayPackageType,
                PackageVersion = packageAsset.PackageVersion,
                RuntimeVersion = packageAsset.RuntimeVersion,
                Description = packageAsset.Description
            };
            return model;
        }

        /// <summary>
        /// Version entries get no display type, and the publish details are copied without change.
        /// </summary>
        public AssetVersionItemModel CreateVersionModel(PackageAssetVersion packageAssetVersion)
        {
            if (packageAssetVersion == null)
            {
                throw new ArgumentNullException(nameof(packageAssetVersion));
            }
            AssetVersionItemModel model = new AssetVersionItemModel
            {
                PackageName = packageAssetVersion.PackageName,
                PackageType = packageAssetVersion.PackageType,
                PackageId = packageAssetVersion.PackageId,
                PublishedOn = packageAssetVersion.PublishedOn,
                PublishedBy = packageAssetVersion.PublishedBy,
                PackageVersion = packageAssetVersion.PackageVersion,
                RuntimeVersion = packageAssetVersion.RuntimeVersion,
                Description = packageAssetVersion.Description
            };
            return model;
        }
    }
}
