/*
 * Reads an asset package file. The factory opens a reader on a file, and the reader exposes the
 * manifest, the file list and each file's text or bytes, found by relative path or by id.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;

using Torrovio.Deployment.Design.Contributors;

namespace Torrovio.Deployment.Design.Services;

/// <summary>
/// Readers are disposable, so each reader returned by CreateReader should be disposed after use.
/// </summary>
public interface IAssetReader : IDisposable
{
    /// <summary>
    /// Gets the package manifest from the asset.
    /// </summary>
    PackageManifest GetManifest();

    /// <summary>
    /// Gets the files from the asset.
    /// </summary>
    IEnumerable<string> GetFiles();

    string GetFileContents(string relativePath);

    string GetFileContentsById(string fileId);

    byte[] GetFileBytes(string relativePath);

    byte[] GetFileBytesById(string relativePath);
}

public interface IAssetReaderFactory
{
    IAssetReader CreateReader(string assetPackageFile);
}

public interface IAssetReaderInitialization
{
    void Initialize(string assetPackageFile);
}
