/*
 * Builds a package file with System.IO.Packaging. Initialize opens the target stream and seeds a
 * PackageManifest from DeploymentInfo. Each AddFile overload writes one file as a compressed part
 * and records it in the manifest. Dispose then writes the manifest as the final part and closes
 * the package and the stream. Initialize must run before AddFile, and the manifest is written only
 * on Dispose.
 */
using RaltaRix.Utils.Extensions;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.Deployment;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net.Mime;
using System.Text;

namespace Torrovio.Deployment.Services;

[Service(typeof(IPackageCreator), ServiceType.Factory, SupportedContainers.Design | SupportedContainers.Studio)]
public class PackageCreator : IPackageCreator, IPackageCreatorInitialize {
    private const CompressionOption COMPRESS_OPTION = CompressionOption.Fast;
    private readonly ISerializerService mSerializerService;
    private readonly IStreamProviderFactory mStreamProviderFactory;
    private readonly ILogger mLogger;

    /// <summary>
    /// These four fields are null until Initialize runs. Dispose resets mPackage and mPackageStream
    /// to null, so a second Dispose does nothing.
    /// </summary>
    private PackageManifest mManifest;
    private DeploymentInfo mDeploymentInfo;
    private Stream mPackageStream;
    private Package mPackage;

    public PackageCreator(ISerializerService serializerService, IStreamProviderFactory streamProviderFactory, ILogger logger) {
        mSerializerService = serializerService;
        mStreamProviderFactory = streamProviderFactory;
        mLogger = logger;
    }

    public void Initialize(string packageUri, DeploymentInfo deploymentInfo) {
        if (string.IsNullOrWhiteSpace(packageUri)) {
            throw new ArgumentNullException(nameof(packageUri));
        }

        mDeploymentInfo = deploymentInfo ?? throw new ArgumentNullException(nameof(deploymentInfo));

        var streamProvider = mStreamProviderFactory.CreateFileStreamProvider(packageUri);
        mPackageStream = streamProvider.CreateStream();
        mPackage = Package.Open(mPackageStream, FileMode.Create);
        mManifest = new PackageManifest {
            Id = mDeploymentInfo.Id,
            Name = mDeploymentInfo.Name,
            PackageType = mDeploymentInfo.PackageType,
            Version = mDeploymentInfo.DeploymentVersion,
            BasedOnVersion = deploymentInfo.BasedOnVersion,
            VersionHistory = deploymentInfo.VersionHistory,
            RuntimeVersion = mDeploymentInfo.RuntimeVersion,
            RuntimeProductName = mDeploymentInfo.RuntimeProductName,
            ProjectUpgradeVersion = mDeploymentInfo.ProjectUpgradeVersion,
            XmlTransformationVersion = mDeploymentInfo.XmlTransformationVersion,
            SuppressErrorBehavior = mDeploymentInfo.SuppressErrorBehavior
        };
    }

    public void AddFile(string fileUri, string fileId, PackageFileType fileType, PackageCreatorFileInfo fileInfo = null, string description = null) => AddFile(fileUri, null, fileId, fileType, fileInfo, description);

    /// <summary>
    /// Adds a file from disk, or from PackageCreatorFileInfo.VirtualContents when Virtual is set.
    /// The relative path is also the manifest id unless fileId is given. A relative path already in
    /// the manifest, compared ignoring case, is logged and skipped.
    /// </summary>
    public void AddFile(string fileUri, string relativePath, string fileId, PackageFileType fileType, PackageCreatorFileInfo fileInfo = null, string description = null) {
        if (string.IsNullOrWhiteSpace(fileUri)) {
            throw new ArgumentNullException(nameof(fileUri));
        }

        if (mPackage is null) {
            throw new ApplicationException("Package has not been opened.");
        }

        // GetRelativePath parses both mDeploymentInfo.Path and fileUri as absolute URIs, so both
        // must be absolute.
        if (string.IsNullOrEmpty(relativePath)) {
            relativePath = GetRelativePath(mDeploymentInfo.Path, fileUri);
        }

        // This check runs before CreatePart because the package rejects a second part with the
        // same URI, and part URIs compare without case, just like OrdinalIgnoreCase here.
        if (mManifest.Files.Any(i => string.Compare(i.File, relativePath, StringComparison.OrdinalIgnoreCase) == 0)) {
            mLogger.LogInformation<PackageCreator>(RuntimeLoggerConsts.DEPLOYMENT, $"Cannot add '{relativePath}' since it already exists in package.");
            return;
        }

        if (fileInfo is null || !fileInfo.Virtual) {
            var fileStreamProvider = mStreamProviderFactory.CreateFileStreamProvider(fileUri);
            using (Stream stream = fileStreamProvider.OpenStream()) {
                CreatePart(stream, relativePath, fileType);
            }
        }
        else {
            using MemoryStream stream = new();
            // Flush pushes the written text into the MemoryStream before it is copied, and
            // CreatePart then rewinds the stream to position 0.
            using var sw = new StreamWriter(stream);
            sw.Write(fileInfo.VirtualContents);
            sw.Flush();

            CreatePart(stream, relativePath, fileType);
        }

        // An empty fileId falls back to the relative path, which is the value SetFileContextId
        // later matches against.
        if (string.IsNullOrEmpty(fileId)) {
            fileId = relativePath;
        }

        var fileManifest = new FileManifest {
            File = relativePath,
            Id = fileId,
            FileType = fileType,
            IsStartupFile = fileInfo != null && fileInfo.IsStartupFile,
            IsAsoEnabled = fileInfo != null && fileInfo.IsAsoEnabled,
            Description = description
        };

        mManifest.Files.Add(fileManifest);
    }

    /// <summary>
    /// Writes the stream as a part from position 0 and records it with Id equal to relativePath and
    /// IsAsoEnabled left false.
    /// </summary>
    public void AddFile(Stream stream, string relativePath, PackageFileType fileType, string description = null) {
        ArgumentNullException.ThrowIfNull(stream);
        if (string.IsNullOrWhiteSpace(relativePath)) {
            throw new ArgumentNullException(nameof(relativePath));
        }

        CreatePart(stream, relativePath, fileType);

        FileManifest fileManifest = new() {
            File = relativePath,
            Id = relativePath,
            FileType = fileType,
            IsStartupFile = false,
            Description = description
        };

        mManifest.Files.Add(fileManifest);
    }

    public void AddFile(byte[] fileData, string relativePath, PackageFileType fileType, string description = null) {
        ArgumentNullException.ThrowIfNull(fileData);
        if (string.IsNullOrWhiteSpace(relativePath)) {
            throw new ArgumentNullException(nameof(relativePath));
        }

        using MemoryStream stream = new(fileData);
        AddFile(stream, relativePath, fileType, description);
    }

    public void SetFileContextId(string id, string contextId) {
        if (string.IsNullOrWhiteSpace(id)) {
            throw new ArgumentNullException(nameof(id));
        }

        // Ids are matched without case; if ids repeat, only the first matching entry gets the
        // context id.
        var file = mManifest.Files.FirstOrDefault(f => f.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

        if (file is null) {
            throw new ApplicationException($"Package manifest does not contain a file with Id: {id}");
        }

        file.ContextId = contextId;
    }

    public PackageManifest GetManifest() => mManifest;

    /// <summary>
    /// Order matters here. The manifest is serialized only now so it lists every added file. Its
    /// part is created while the package is still open. The package is disposed before the
    /// underlying stream so its contents are flushed into that stream.
    /// </summary>
    public void Dispose() {
        if (mPackage is not null) {
            var manifestJson = mSerializerService.Serialize(mManifest);
            var manifestStream = new MemoryStream(Encoding.UTF8.GetBytes(manifestJson));

            CreatePart(manifestStream, PackageManifest.FileName, PackageFileType.Manifest);

            ((IDisposable)mPackage).Dispose();
            mPackage = null;
        }

        if (mPackageStream != null) {
            mPackageStream.Close();
            mPackageStream.Dispose();
            mPackageStream = null;
        }
    }

    /// <summary>
    /// Builds a path relative to the project folder, with forward slashes. A trailing separator is
    /// added first so the folder itself is the base. For example, C:\proj and
    /// C:\proj\Flows\Main.xml give Flows/Main.xml; without the separator the result would be
    /// proj/Flows/Main.xml.
    /// </summary>
    private string GetRelativePath(string projectPath, string filePath) {
        if (!projectPath.EndsWith(Path.DirectorySeparatorChar.ToString())) {
            projectPath = projectPath + Path.DirectorySeparatorChar;
        }

        var pathUri = new Uri(projectPath, UriKind.Absolute);
        var relativeUri = new Uri(filePath, UriKind.Absolute);
        var relativePath = pathUri.MakeRelativeUri(relativeUri);

        // MakeRelativeUri escapes characters such as spaces, so unescaping turns %20 back into a
        // space.
        return Uri.UnescapeDataString(relativePath.ToString());
    }

    private void CreatePart(Stream stream, string relativePath, PackageFileType fileType) {
        var partUri = PackUriHelper.CreatePartUri(new Uri(relativePath, UriKind.Relative));
        var part = mPackage.CreatePart(partUri, GetContentType(fileType), COMPRESS_OPTION);
        // Rewinding makes sure the whole stream is copied even if it was just written to or read
        // from.
        stream.Position = 0;
        stream.CopyTo(part.GetStream());
    }

    /// <summary>
    /// DesignComponent maps to text/xml; Manifest, ProjectSettings and Text map to text/plain;
    /// Binary and any other value map to the zip media type.
    /// </summary>
    private string GetContentType(PackageFileType fileType) {
        switch (fileType) {
            case PackageFileType.DesignComponent:
                return "text/xml";
            case PackageFileType.Manifest:
                return "text/plain";
            case PackageFileType.ProjectSettings:
                return "text/plain";
            case PackageFileType.Binary:
                return MediaTypeNames.Application.Zip;
            case PackageFileType.Text:
                return "text/plain";
            default:
                return MediaTypeNames.Application.Zip;
        }
    }
}
