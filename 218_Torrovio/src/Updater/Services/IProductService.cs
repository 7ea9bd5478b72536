/*
 * Declares per-product calls by name: whether the service is configured, the manifest, the splash
 * screen file, download state, downloading, and the latest version.
 */
using Torrovio.Updater.Models;
using System;

namespace Torrovio.Updater.Services
{
    /// <summary>
    /// Interface for class that communicates with the Updater Service.
    /// </summary>
    public interface IProductService
    {
        bool IsConfigured();

        ProductManifest GetProductManifest(string productName);

        string GetProductSplashScreenFile(string productName);

        bool IsProductDownloaded(string productName, string productVersion);

        bool DownloadProduct(string productName, string productVersion);

        Version GetLatestVersion(string productName);
    }
}
