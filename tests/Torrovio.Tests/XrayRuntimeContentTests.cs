using System;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Text;
using Torrovio.Deployment;
using Torrovio.Shared.Persistence;
using Torrovio.Xray.Service;
using Xunit;

namespace Torrovio.Tests
{
    public class XrayRuntimeContentTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "xrayrt-" + Guid.NewGuid().ToString("N"));

        public XrayRuntimeContentTests() => Directory.CreateDirectory(mFolder);

        public void Dispose() => Directory.Delete(mFolder, true);

        private string WritePackage()
        {
            var path = Path.Combine(mFolder, "robot.Torrovio");
            var manifest = new PackageManifest { Name = "robot" };
            manifest.Files.Add(new FileManifest { Id = "1", File = "Xray/apps.tad" });
            manifest.Files.Add(new FileManifest { Id = "2", File = "Xray/apps.gz" });
            manifest.Files.Add(new FileManifest { Id = "3", File = "Backup/import.tad" });
            var gz = new MemoryStream();
            using (var zip = new GZipStream(gz, CompressionMode.Compress, true))
            {
                var bytes = Encoding.UTF8.GetBytes("<packed/>");
                zip.Write(bytes, 0, bytes.Length);
            }
            using (var package = Package.Open(path, FileMode.Create))
            {
                void Part(string name, byte[] data)
                {
                    using (var s = package.CreatePart(PackUriHelper.CreatePartUri(new Uri(name, UriKind.Relative)), "application/octet-stream").GetStream())
                    {
                        s.Write(data, 0, data.Length);
                    }
                }
                Part(PackageManifest.FileName, Encoding.UTF8.GetBytes(new SerializerService().Serialize(manifest)));
                Part("Xray/apps.tad", Encoding.UTF8.GetBytes("<tad/>"));
                Part("Xray/apps.gz", gz.ToArray());
                Part("Backup/import.tad", Encoding.UTF8.GetBytes("<import/>"));
            }
            return path;
        }

        [Fact]
        public void ReadsPlainAndCompressedContentOfTheFilesListedInThePackage()
        {
            var service = new RuntimeFileContentBridgeService(WritePackage());
            Assert.Equal("<tad/>", service.GetTADContent(@"Xray\apps.tad"));
            Assert.Equal("<packed/>", service.GetCompressedContent(@"Xray\apps.gz"));
            Assert.Equal(string.Empty, service.GetCompressedContent("Xray/none.gz"));
            Assert.True(service.RelativeFileExists(@"Xray\apps.tad"));
            Assert.False(service.RelativeFileExists("Xray"));
            Assert.True(service.RelativePathExists("Xray"));
            Assert.Equal(new[] { "Xray/apps.tad", "Xray/apps.gz" }, service.GetContentFileNames("Xray"));
        }

        [Fact]
        public void AnImportedTadIsFoundAsNamedOrBesideTheOriginalElseNull()
        {
            var service = new RuntimeFileContentBridgeService(WritePackage());
            Assert.Equal("Xray/apps.tad", service.GetImportTADFileName(@"Backup\main.tad", @"Xray\apps.tad"));
            Assert.Equal("Backup/import.tad", service.GetImportTADFileName(@"Backup\main.tad", "import.tad"));
            Assert.Null(service.GetImportTADFileName(@"Xray\main.tad", "import.tad"));
        }

        [Fact]
        public void AMissingPackagePathIsRefused()
        {
            Assert.Throws<ArgumentNullException>(() => new RuntimeFileContentBridgeService(""));
            Assert.Throws<InvalidOperationException>(() => new RuntimeFileContentBridgeService(Path.Combine(mFolder, "none.Torrovio")));
        }
    }
}
