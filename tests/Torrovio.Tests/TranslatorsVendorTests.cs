using System;
using System.IO;
using System.Linq;
using Moq;
using RaltaRix.ExpressTranslators;
using RaltaRix.ExpressTranslators.Design.Services;
using RaltaRix.Translators.DotNet.Virtual;
using Xunit;

namespace Torrovio.Tests
{
    public class TranslatorsVendorTests
    {
        // An express translator written as the designer writes it: its code file and the metadata beside it.
        private static void WriteTranslator(string directory, string name, string id, string version, string target, string nativeType, string min, string max)
        {
            string codeFile = Path.Combine(directory, name + ".cs");
            File.WriteAllText(codeFile, "namespace Vendor.Translators { public class " + name + " { } }");
            var metadata = new ExpressTranslatorMetadata { Id = id, Version = version, Author = "tests", ControlTargetTypeName = target };
            metadata.SupportedTypes.Add(new SupportedTypeInfo(nativeType, min, max));
            ExpressTranslatorMetadataHelper.WriteMetadata(metadata, codeFile + ".json");
        }

        private static ExpressTranslatorStore LoadStore(string directory)
        {
            var directories = new Mock<IExpressTranslatorDirectoryProvider>();
            directories.Setup(d => d.GetExpressTranslatorDirectories()).Returns(new[] { directory, Path.Combine(directory, "missing") });
            var store = new ExpressTranslatorStore(directories.Object);
            store.Initialize();
            return store;
        }

        [Fact]
        public void StoreFindsTheTranslatorOfANativeTypeAndANewerVersionOfIt()
        {
            string directory = Path.Combine(Path.GetTempPath(), "trvendor-store-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                WriteTranslator(directory, "SuperGridTranslator", "vendor.supergrid", "1.2.0.0", "RaltaRix.Adapters.Targets.IGridTarget", "Vendor.Controls.SuperGrid", "1.0", "3.0");
                WriteTranslator(directory, "FancyTreeTranslator", "vendor.fancytree", "2.0.0.0", "RaltaRix.Adapters.Targets.ITreeViewTarget", "Vendor.Controls.FancyTree", "1.0", "1.9");
                // a harmless mistake: metadata without an id is no translator
                File.WriteAllText(Path.Combine(directory, "Broken.cs"), "class Broken { }");
                File.WriteAllText(Path.Combine(directory, "Broken.cs.json"), "{ \"Version\": \"1.0.0.0\" }");

                using (ExpressTranslatorStore store = LoadStore(directory))
                {
                    var grid = store.GetMatchingEntries("Vendor.Controls.SuperGrid", new Version(2, 0)).Single();
                    Assert.Equal("vendor.supergrid", grid.Id);
                    Assert.Equal(new Version(1, 2, 0, 0), grid.Version);
                    Assert.Equal("RaltaRix.Adapters.Targets.IGridTarget", grid.TargetType);
                    Assert.Equal(new Version(3, 0), grid.MaximumNativeVersion);
                    Assert.Equal(Path.Combine(directory, "SuperGridTranslator.cs"), grid.FileLocation);

                    // an assembly-qualified type name finds it by its simple name
                    Assert.Single(store.GetMatchingEntries("Vendor.Controls.SuperGrid, Vendor.Controls, Version=2.0.0.0", new Version(2, 0)));
                    Assert.Equal("vendor.fancytree", store.GetMatchingEntries("Vendor.Controls.FancyTree", new Version(1, 0)).Single().Id);
                    Assert.Empty(store.GetMatchingEntries("Vendor.Controls.Other", new Version(1, 0)));

                    // an update is offered only while the store holds a newer version
                    Assert.Equal(new Version(1, 2, 0, 0), store.GetMatchingNewEntry("vendor.supergrid", new Version(1, 0)).Version);
                    Assert.Null(store.GetMatchingNewEntry("vendor.supergrid", new Version(1, 2, 0, 0)));
                    Assert.Null(store.GetMatchingNewEntry("vendor.unknown", new Version(1, 0)));

                    Assert.Throws<ArgumentNullException>(() => store.GetMatchingEntries(null, new Version(1, 0)));
                }
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void BrokerObjectIdsFollowTheObjectNotItsEquality()
        {
            var objects = new ObjectCollectionManager(7);
            var first = new Version(1, 0);
            var equalButOther = new Version(1, 0);

            ulong id = objects.GetObjectId(first);
            Assert.NotEqual(0UL, id);
            Assert.Equal(id, objects.GetObjectId(first));
            Assert.NotEqual(id, objects.GetObjectId(equalButOther));
            Assert.Same(first, objects.GetObject(id));
            Assert.Equal(0UL, objects.GetIdFromExistingObject(new Version(2, 0)));

            objects.RemoveObject(first);
            Assert.False(objects.ContainsObject(first));
            Assert.Null(objects.GetObject(id));
            Assert.Equal(1, objects.Count);
        }
    }
}
