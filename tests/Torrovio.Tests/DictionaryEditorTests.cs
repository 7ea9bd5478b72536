using System;
using System.IO;
using Torrovio.Xray;
using Torrovio.Xray.DataLoaders;
using Torrovio.Xray.Service;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The Xray dictionary editor's open and save: the calls its window makes on the App's
    /// DirectFileContentBridgeService (WPF itself does not run under Mono).
    /// </summary>
    public class DictionaryEditorTests
    {
        [Fact]
        public void OpenResolvesImportsBesideTheFileAndSaveAsKeepsThem()
        {
            string dir = Path.Combine(Path.GetTempPath(), "de266-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "b.xrayTad"), "{\"TypeAttributes\":{}}");
                string a = Path.Combine(dir, "a.xrayTad");
                File.WriteAllText(a, "{\"Import\":\"b.xrayTad\",\"TypeAttributes\":{}}");

                var bridge = new DirectFileContentBridgeService();
                var loader = new FileDataLoader<TypeAttributeDictionary>(bridge);
                var tad = TypeAttributeDictionary.LoadTadWithOriginalArtifacts(bridge, loader, a, out var withoutImports, out var rawImports);

                Assert.Equal("b.xrayTad", withoutImports.Import);
                Assert.Single(rawImports);

                // Save As to a .gz name goes through the compressed content and reads back the same.
                string saved = Path.Combine(dir, "c.xrayTad.gz");
                loader.SaveData(withoutImports, saved);
                Assert.Equal("b.xrayTad", loader.LoadData(saved).Import);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AnImportNoFolderHoldsIsNotFound()
        {
            var bridge = new DirectFileContentBridgeService();
            Assert.Null(bridge.GetImportTADFileName(Path.Combine(Path.GetTempPath(), "x.xrayTad"), "missing-" + Guid.NewGuid().ToString("N") + ".xrayTad"));
        }
    }
}
