/*
 * Reads and saves an AssetSettingsModel keyed by id; GetSettings calls get initializeIfMissing set
 * to true unless the caller passes false.
 */
using System.Text.Json;

using Torrovio.Core.Shared;
using Torrovio.Deployment.Design.Contributors;
using Torrovio.Deployment.Design.Models;

namespace Torrovio.Deployment.Design.Services;

public interface IAssetSettingsService
{
    AssetSettingsModel GetSettings(string id, bool initializeIfMissing = true);

    void SaveSettings(string id, AssetSettingsModel settings);
}
