using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Text;
using Moq;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Environments;
using Torrovio.Core.Services;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Deployment;
using Torrovio.Deployment.Design.AssetFinalizers;
using Torrovio.Deployment.Design.Contributors;
using Torrovio.Deployment.Design.Models;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix.Settings;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.Persistence;
using Torrovio.Shared.System.Services;
using Torrovio.Studio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    public class DeploymentTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "DeploymentTests-" + Guid.NewGuid().ToString("N"));
        private readonly DIContainer mContainer = new DIContainer();

        public DeploymentTests()
        {
            Directory.CreateDirectory(mFolder);
            // the part's writer and reader as their [Service] attributes register them, over the stream providers they open files with
            mContainer.AddSingleton<ILogger>(() => new Mock<ILogger>().Object);
            mContainer.AddSingleton<ISerializerService, SerializerService>();
            mContainer.AddSingleton<IStreamProviderFactory, StreamProviderFactory>();
            mContainer.AddTransient<IFileStreamProvider, FileStreamProvider>();
            mContainer.AddTransient<IRuntimePackage, RuntimePackage>();
            mContainer.AddTransient<IRuntimePackageFactory, RuntimePackageFactory>();
            mContainer.AddTransient<IPackageCreator, PackageCreator>();
            mContainer.AddSingleton<IPackageCreatorFactory, PackageCreatorFactory>();
            mContainer.AddSingleton<IPackageLoader, PackageLoader>();
        }

        public void Dispose()
        {
            mContainer.Dispose();
            try { Directory.Delete(mFolder, true); } catch (IOException) { }
        }

        private DeploymentInfo Info(string projectPath, Version runtimeVersion = null) => new DeploymentInfo
        {
            Id = "project-1",
            Name = "Invoices",
            Path = projectPath,
            PackageType = PackageType.Project,
            DeploymentVersion = new Version(1, 2),
            BasedOnVersion = new Version(1, 1),
            VersionHistory = { new Version(1, 0), new Version(1, 1) },
            RuntimeVersion = runtimeVersion ?? new Version(25, 1, 0, 0),
            RuntimeProductName = "Runtime",
        };

        private string WriteFile(string relativePath, string text)
        {
            var path = Path.Combine(mFolder, "Project", relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private string WritePackage(string name, Version runtimeVersion = null)
        {
            var file = WriteFile("Automations/Main.xml", "<automation/>");
            var packagePath = Path.Combine(mFolder, name + DeploymentConsts.PACKAGE_EXTENSION);
            using (var creator = mContainer.GetInstance<IPackageCreatorFactory>().GetCreator(packagePath, Info(Path.Combine(mFolder, "Project"), runtimeVersion)))
            {
                creator.AddFile(file, "main-id", PackageFileType.DesignComponent);
            }
            return packagePath;
        }

        [Fact]
        public void PackageWrittenByTheCreatorIsReadBackByTheLoader()
        {
            var projectPath = Path.Combine(mFolder, "Project");
            var main = WriteFile("Automations/Main.xml", "<automation name=\"Main\"/>");
            var test = WriteFile("Automations/Test Main.xml", "<automation name=\"Test\"/>");
            var packagePath = Path.Combine(mFolder, "Invoices" + DeploymentConsts.PACKAGE_EXTENSION);

            using (var creator = mContainer.GetInstance<IPackageCreatorFactory>().GetCreator(packagePath, Info(projectPath)))
            {
                creator.AddFile(main, "main-id", PackageFileType.DesignComponent, new PackageCreatorFileInfo(main) { IsStartupFile = true }, "the start");
                creator.AddFile(test, "test-id", PackageFileType.DesignComponent);
                // a virtual file is written from the text it carries, not read from its path
                creator.AddFile(Path.Combine(projectPath, "Settings/project.settings"), "settings-id", PackageFileType.ProjectSettings,
                    new PackageCreatorFileInfo("settings") { Virtual = true, VirtualContents = "{ \"a\": 1 }" });
                creator.AddFile(new byte[] { 1, 2, 3 }, "bin/Scripts.dll", PackageFileType.Assembly);
                creator.SetFileContextId("TEST-ID", "context-7");
            }

            Assert.True(mContainer.GetInstance<IPackageLoader>().TryLoadPackage(packagePath, out var package, out var error), error);
            using (package)
            {
                Assert.Equal("Invoices", package.Name);
                var manifest = package.GetManifest();
                Assert.Equal(new object[] { "project-1", "Invoices", PackageType.Project, new Version(1, 2), new Version(1, 1), new Version(25, 1, 0, 0), "Runtime" },
                    new object[] { manifest.Id, manifest.Name, manifest.PackageType, manifest.Version, manifest.BasedOnVersion, manifest.RuntimeVersion, manifest.RuntimeProductName });
                Assert.Equal(new[] { new Version(1, 0), new Version(1, 1) }, manifest.VersionHistory);
                // files stand under their path relative to the project; an id left out is the path
                Assert.Equal(new[] { "Automations/Main.xml", "Automations/Test Main.xml", "Settings/project.settings", "bin/Scripts.dll" }, manifest.Files.Select(f => f.File));
                Assert.Equal(new[] { "main-id", "test-id", "settings-id", "bin/Scripts.dll" }, manifest.Files.Select(f => f.Id));
                Assert.True(manifest.Files[0].IsStartupFile);
                Assert.Equal("the start", manifest.Files[0].Description);
                Assert.Equal("context-7", manifest.Files[1].ContextId);
                Assert.Equal(PackageFileType.Assembly, manifest.Files[3].FileType);

                Assert.Equal("<automation name=\"Main\"/>", package.GetTextContentById("main-id"));
                Assert.True(package.TryGetTextContent("Automations/Test Main.xml", out var testText));
                Assert.Equal("<automation name=\"Test\"/>", testText);
                Assert.Equal("{ \"a\": 1 }", package.GetTextContentById("SETTINGS-ID"));
                Assert.True(package.TryGetBinaryContentById("bin/Scripts.dll", out var bytes));
                Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
                Assert.True(package.TryGetStreamById("main-id", out var stream));
                Assert.Equal(25, stream.Length);

                // what the package does not hold is answered with false, or an error where the caller asks for it outright
                Assert.False(package.TryGetTextContentById("missing-id", out _));
                Assert.False(package.TryGetBinaryContent("Automations/Missing.xml", out _));
                Assert.Throws<ApplicationException>(() => package.GetTextContentById("missing-id"));
            }
        }

        [Fact]
        public void CreatorKeepsTheFirstFileOfAPathAndRefusesAContextForAnUnknownId()
        {
            var projectPath = Path.Combine(mFolder, "Project");
            var first = WriteFile("Rules/Rule.xml", "first");
            var packagePath = Path.Combine(mFolder, "Rules" + DeploymentConsts.PACKAGE_EXTENSION);

            using (var creator = mContainer.GetInstance<IPackageCreatorFactory>().GetCreator(packagePath, Info(projectPath)))
            {
                creator.AddFile(first, "rule", PackageFileType.DesignComponent);
                File.WriteAllText(first, "second");
                creator.AddFile(first, "rule-again", PackageFileType.DesignComponent);
                Assert.Single(creator.GetManifest().Files);
                Assert.Throws<ApplicationException>(() => creator.SetFileContextId("rule-again", "context"));
            }

            Assert.True(mContainer.GetInstance<IPackageLoader>().TryLoadPackage(packagePath, out var package));
            using (package)
            {
                Assert.Equal("first", package.GetTextContentById("rule"));
            }
        }

        [Fact]
        public void LoaderReportsAMissingFileAPlainFileAndAPackageWithoutManifest()
        {
            var loader = mContainer.GetInstance<IPackageLoader>();
            var missing = Path.Combine(mFolder, "missing" + DeploymentConsts.PACKAGE_EXTENSION);
            Assert.False(loader.TryLoadPackage(missing, out var package, out var error));
            Assert.Null(package);
            Assert.Equal($"Error loading package from '{missing}'.", error);

            var plain = Path.Combine(mFolder, "plain" + DeploymentConsts.PACKAGE_EXTENSION);
            File.WriteAllText(plain, "not a package");
            Assert.False(loader.TryLoadPackage(plain, out package));

            // a zip package that lacks the manifest the creator writes last
            var bare = Path.Combine(mFolder, "bare" + DeploymentConsts.PACKAGE_EXTENSION);
            using (var zip = Package.Open(bare, FileMode.Create))
            {
                using (var part = zip.CreatePart(PackUriHelper.CreatePartUri(new Uri("a.txt", UriKind.Relative)), "text/plain").GetStream())
                {
                    part.Write(Encoding.UTF8.GetBytes("a"), 0, 1);
                }
            }
            Assert.False(loader.TryLoadPackage(File.OpenRead(bare), bare, out package));
            Assert.Throws<ArgumentNullException>(() => loader.TryLoadPackage(" ", out package));
        }

        [Fact]
        public void OnlyAPackageForRuntime25IsValid()
        {
            var loader = mContainer.GetInstance<IPackageLoader>();
            Assert.True(loader.IsValidPackage(WritePackage("current")));
            Assert.False(loader.IsValidPackage(WritePackage("older", new Version(24, 3, 0, 0))));
            Assert.False(loader.IsValidPackage(Path.Combine(mFolder, "missing" + DeploymentConsts.PACKAGE_EXTENSION)));
        }

        [Fact]
        public void CheckingAPackageLeavesItsFileFreeToBeReplaced()
        {
            var loader = mContainer.GetInstance<IPackageLoader>();
            var current = WritePackage("current");
            var plain = Path.Combine(mFolder, "plain" + DeploymentConsts.PACKAGE_EXTENSION);
            File.WriteAllText(plain, "not a package");
            Assert.True(loader.IsValidPackage(current));
            Assert.False(loader.IsValidPackage(plain));
            // the check holds no handle: the file opens for writing with no sharing
            using (new FileStream(current, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            using (new FileStream(plain, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void LocalCacheCopiesThePackageIntoTheFolderOfItsRuntimeVersionAndRenewsAChangedCopy()
        {
            var downloads = Path.Combine(mFolder, "Downloads");
            var config = new Mock<IRuntimeConfigService>();
            config.Setup(c => c.GetPackageDownloadBaseDirectory()).Returns(downloads);
            config.Setup(c => c.GetPackageDownloadDirectory(It.IsAny<Version>())).Returns((Version v) => Path.Combine(downloads, v.ToString()));
            var logger = mContainer.GetInstance<ILogger>();
            var cache = new LocalPackageCacheService(config.Object, new HashService(), new FileService(logger),
                new DirectoryService(logger), mContainer.GetInstance<IRuntimePackageFactory>(), mContainer.GetInstance<IStreamProviderFactory>(), logger);
            var deployed = WritePackage("Invoices");
            var local = Path.Combine(downloads, "25.1.0.0", "Invoices" + DeploymentConsts.PACKAGE_EXTENSION);

            Assert.Equal(local, cache.GetUserPackageLocation(deployed));
            Assert.Equal(File.ReadAllBytes(deployed), File.ReadAllBytes(local));
            // the temporary copy that told the runtime version is gone
            Assert.False(File.Exists(Path.Combine(downloads, "Invoices" + DeploymentConsts.PACKAGE_EXTENSION)));

            // a local copy that differs from the deployed package is replaced; one already in the folder is used as it is
            File.WriteAllText(local, "changed");
            Assert.Equal(local, cache.GetUserPackageLocation(deployed));
            Assert.Equal(File.ReadAllBytes(deployed), File.ReadAllBytes(local));
            Assert.Equal(local, cache.GetUserPackageLocation(local));

            // without a download folder the deployed package is used where it stands
            config.Setup(c => c.GetPackageDownloadBaseDirectory()).Returns((string)null);
            Assert.Equal(deployed, cache.GetUserPackageLocation(deployed));
        }
            private string OpenProject(Mock<IAssetFinalizer> finalizer = null)
        {
            // the open project as the studio's services present it: its workspace index, information and settings; the
            // deployment services and contributors of the deployment designer are registered as their [Service] attributes say
            var projectDirectory = Path.Combine(mFolder, "Project");
            var projectPath = Path.Combine(projectDirectory, "Invoices" + ProjectSettingsConsts.PROJECT_EXTENSION);
            var files = new[]
            {
                new FileInformation(WriteFile("Automations/Main.xml", "<automation name=\"Main\"/>"), "main", DesignerType.DesignComponent),
                new FileInformation(WriteFile("Automations/Test Main.xml", "<automation name=\"Test\"/>"), "test", DesignerType.DesignComponent),
                new FileInformation(WriteFile("Contexts/Web.xml", "<context/>"), "web", DesignerType.DesignComponent),
                new FileInformation(WriteFile(EnvironmentConsts.ENVIRONMENTS_FILE, "{ \"Environments\": [] }"), "overrides", DesignerType.Xml),
            };
            WriteFile("Miscellaneous Files/Notes/readme.txt", "notes");

            mContainer.AddSingleton(() => Mock.Of<IWorkspaceIndexService>(w => w.GetAllFiles() == files));
            mContainer.AddSingleton(() => Mock.Of<IProjectInformationService>(p => p.ProjectPath == projectPath && p.ProjectId == "project-1"));
            mContainer.AddSingleton(() => Mock.Of<IProjectSettingsService>(p => p.GetSettingValue<Version>(ProjectSettingsConsts.DEPLOYMENT_VERSION) == new Version(1, 3)));
            mContainer.AddSingleton(() => Mock.Of<IAssetSettingsService>(a => a.GetSettings("project-1", true) == new AssetSettingsModel { Version = "2.1", BasedOnVersion = "2.0", VersionHistory = { "1.0", "2.0" } }));
            mContainer.AddSingleton(() => Mock.Of<IApplicationInformation>(a => a.ProductVersion == new Version(25, 1, 0, 0)));
            mContainer.AddSingleton(() => Mock.Of<IRuntimeProductNameService>(r => r.RuntimeProductName == "Runtime"));
            mContainer.AddSingleton(() => Mock.Of<IContextHelperService>(c => c.IsContext("web") && c.GetContextId("main") == "web"));
            mContainer.AddSingleton(() => Mock.Of<IStartupFileAnalyzer>(a => a.IsStartupFile("main")));
            mContainer.AddSingleton(() => Mock.Of<IWorkspaceFileInformationService>(w => w.GetSettingsContent() == "{ \"DeploymentVersion\": \"1.3\" }"));
            foreach (var type in new[] { typeof(IPublicAssemblyHelperService), typeof(IAssetManager), typeof(IAssistedSignOnAnalyzer), typeof(IFileInformationService), typeof(IComponentInfoService), typeof(IDirectoryFileCollector) })
            {
                var mock = (Mock)Activator.CreateInstance(typeof(Mock<>).MakeGenericType(type));
                mContainer.AddSingleton(type, () => mock.Object);
            }
            mContainer.AddSingleton<IFileService, FileService>();
            mContainer.AddSingleton<IDirectoryService, DirectoryService>();
            var finalizers = new AssetFinalizerManager();
            if (finalizer != null)
            {
                finalizers.RegisterPrimaryFinalizer(finalizer.Object);
            }
            mContainer.AddSingleton<IAssetFinalizerManager>(() => finalizers);

            mContainer.AddSingleton<IDeploymentContributorManager, DeploymentContributorManager>();
            mContainer.AddSingleton<IPackageBuilder, PackageBuilder>();
            mContainer.AddTransient<IDeploymentCreator, DeploymentCreator>();
            mContainer.AddTransient<IDeploymentFileResolver, DeploymentFileResolver>();
            mContainer.AddTransient<IDesignComponentContributor, DesignComponentContributor>();
            mContainer.AddTransient<INonDesignComponentContributor, NonDesignComponentContributor>();
            mContainer.AddTransient<IProjectSettingsContributor, ProjectSettingsContributor>();
            mContainer.AddTransient<IMiscellaneousContributor, MiscellaneousContributor>();
            return projectDirectory;
        }

        [Fact]
        public void ProjectIsDeployedThroughItsContributorsIntoAPackageTheLoaderReads()
        {
            var projectDirectory = OpenProject();

            // no output folder or file name: the project's bin folder and its name with the package extension
            Assert.True(mContainer.GetInstance<IDeploymentCreator>().Deploy(null, null, false, true, out var created, out var error), error);
            Assert.Equal(Path.Combine(projectDirectory, "bin", "Invoices" + DeploymentConsts.PACKAGE_EXTENSION), created);

            Assert.True(mContainer.GetInstance<IPackageLoader>().TryLoadPackage(created, out var package));
            using (package)
            {
                var manifest = package.GetManifest();
                Assert.Equal(new object[] { "project-1", "Invoices", PackageType.Project, new Version(1, 3), new Version(25, 1, 0, 0), SuppressErrorBehavior.AlwaysSuppress },
                    new object[] { manifest.Id, manifest.Name, manifest.PackageType, manifest.Version, manifest.RuntimeVersion, manifest.SuppressErrorBehavior });
                // design components by id (a context as one), the environment overrides, the project settings and the miscellaneous files
                Assert.Equal(new[] { "Automations/Main.xml DesignComponent", "Automations/Test Main.xml DesignComponent", "Contexts/Web.xml Context",
                    EnvironmentConsts.ENVIRONMENTS_FILE + " Overrides", ProjectSettingsConsts.PROJECT_SETTINGS_FILE + " ProjectSettings", "Miscellaneous Files/Notes/readme.txt Miscellaneous" },
                    manifest.Files.Select(f => f.File + " " + f.FileType));
                Assert.Equal(new[] { "main" }, manifest.Files.Where(f => f.IsStartupFile).Select(f => f.Id));
                Assert.Equal("web", manifest.Files[0].ContextId);
                Assert.Equal("<automation name=\"Test\"/>", package.GetTextContentById("test"));
                Assert.True(package.TryGetTextContent(ProjectSettingsConsts.PROJECT_SETTINGS_FILE, out var settings));
                Assert.Equal("{ \"DeploymentVersion\": \"1.3\" }", settings);
            }
        }

        [Fact]
        public void ProjectDeployedAsAnAssetCarriesItsAssetVersionsAndADeploymentThatCannotBeWrittenFails()
        {
            var finalizer = new Mock<IAssetFinalizer>();
            finalizer.Setup(f => f.Supports(PackageType.ProjectAsset)).Returns(true);
            OpenProject(finalizer);
            var creator = mContainer.GetInstance<IDeploymentCreator>();
            var output = Path.Combine(mFolder, "out");

            Assert.True(creator.Deploy(output, null, true, false, out var created, out var error), error);
            Assert.Equal(Path.Combine(output, "Invoices" + DeploymentConsts.ASSET_EXTENSION), created);
            finalizer.Verify(f => f.FinalizeAsset(new ComponentIdentity("project-1")));
            Assert.True(mContainer.GetInstance<IPackageLoader>().TryLoadPackage(created, out var package));
            using (package)
            {
                var manifest = package.GetManifest();
                Assert.Equal(new object[] { PackageType.ProjectAsset, new Version(2, 1), new Version(2, 0), SuppressErrorBehavior.Default },
                    new object[] { manifest.PackageType, manifest.Version, manifest.BasedOnVersion, manifest.SuppressErrorBehavior });
                Assert.Equal(new[] { new Version(1, 0), new Version(2, 0) }, manifest.VersionHistory);
            }

            // an output folder that cannot be made (a file stands in its path) fails with its reason
            var blocked = Path.Combine(WriteFile("blocked", "a file"), "bin");
            Assert.False(creator.Deploy(blocked, "Invoices.torrovio", out error));
            Assert.Equal($"Unable to create the output directory '{blocked}'.", error);
        }

        [Fact]
        public void AssetThatIsTheProjectItselfOrHoldsAScriptOfTheProjectIsRefused()
        {
            // a project package holding one script, validated as an asset about to be added to the open project
            var script = WriteFile("Scripts/Helpers.cs", "<RaltaRixDesignDocument><Component><Script Id=\"helpers\"/></Component></RaltaRixDesignDocument>");
            var assetFile = Path.Combine(mFolder, "Helpers" + DeploymentConsts.ASSET_EXTENSION);
            using (var creator = mContainer.GetInstance<IPackageCreatorFactory>().GetCreator(assetFile, Info(Path.Combine(mFolder, "Project"))))
            {
                creator.AddFile(script, "helpers", PackageFileType.DesignComponent);
            }

            var projectId = "project-1";
            FileInformation projectScript = null;
            var project = new Mock<IProjectInformationService>();
            project.Setup(p => p.ProjectId).Returns(() => projectId);
            var workspace = new Mock<IWorkspaceIndexService>();
            workspace.Setup(w => w.GetFileById("helpers")).Returns(() => projectScript);
            var validation = new AssetValidationService(new DesignComponentHelperService(null, null, null, null), Mock.Of<ILogger>(), mContainer.GetInstance<IPackageLoader>(),
                project.Object, Mock.Of<IFileSupportService>(f => f.GetFileType(It.Is<string>(u => u.EndsWith(".cs"))) == KnownFileType.Code), new EnumService(),
                workspace.Object, Mock.Of<IAssetManager>(a => a.GetAssetsFolder() == Path.Combine(mFolder, "Project", "Assets")), Mock.Of<IAssetSettingsService>());

            // the open project is the one the asset was made from
            Assert.False(validation.IsValidAsset(assetFile, out var error));
            Assert.Equal("The asset 'Helpers' contains the local project. A project cannot use itself as an asset.", error);

            // another project, which has a script of the same id
            projectId = "project-2";
            projectScript = new FileInformation(Path.Combine(mFolder, "Project", "Scripts", "Shared.cs"), "helpers", DesignerType.DesignComponent);
            Assert.False(validation.IsValidAsset(assetFile, out error));
            Assert.Equal("The asset 'Helpers' contains code 'Shared', which is already present in the current project. An code cannot be added to a project twice.", error);

            projectScript = null;
            Assert.True(validation.IsValidAsset(assetFile, out error));
            Assert.Null(error);
        }

        [Fact]
        public void ReadersOfTwoAssetsEachKeepTheirOwnPackageWhenTheOtherIsDisposed()
        {
            // the reader registered as its [Service] attribute says; AssetManager reads one asset while it checks a nested one
            var kind = typeof(AssetReader).GetCustomAttribute<Torrovio.RaltaRix.ServiceAttribute>().ServiceType;
            if (kind == Torrovio.RaltaRix.ServiceType.Singleton) mContainer.AddSingleton<IAssetReader, AssetReader>(); else mContainer.AddTransient<IAssetReader, AssetReader>();
            var factory = new AssetReaderFactory(mContainer);

            var first = factory.CreateReader(WritePackage("First"));
            factory.CreateReader(WritePackage("Second")).Dispose();

            Assert.Equal(new[] { "Automations/Main.xml" }, first.GetFiles());
            first.Dispose();
        }
    }
}
