using System;
using System.IO;
using System.Reflection;
using Torrovio.Updater.TypeManagement;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The product assembly resolver as the programs' Mains make it (product folder = the program's folder):
    /// names of the product's former assemblies resolve to the one library.
    /// </summary>
    public class ProductAssemblyResolverTests : IDisposable
    {
        private readonly string mTemp = Path.Combine(Path.GetTempPath(), "resolver-" + Guid.NewGuid().ToString("N"));

        public ProductAssemblyResolverTests()
        {
            Directory.CreateDirectory(mTemp);
            Environment.SetEnvironmentVariable("TORROVIO_PRODUCT_Runtime3", AppDomain.CurrentDomain.BaseDirectory);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TORROVIO_PRODUCT_Runtime3", null);
            Environment.SetEnvironmentVariable("TORROVIO_PRODUCT_Extra", null);
            Directory.Delete(mTemp, true);
        }

        [Fact]
        public void OldProductAssemblyNameResolvesToTheLibraryWhileTheResolverLives()
        {
            const string automator = "RaltaRix.Automation.Automator, RaltaRix.Automation";
            using (new ProductAssemblyResolver("Runtime3", "NativeFoundation"))
            {
                Assert.Same(typeof(global::RaltaRix.Automation.Automator), Type.GetType(automator));
                Assert.Same(typeof(ProductAssemblyResolver).Assembly, Assembly.Load("RaltaRix.Controls.Design"));
                // not a product name: nothing answers it
                Assert.Throws<FileNotFoundException>(() => Assembly.Load("Foo.Bar"));
            }
            Assert.Null(Type.GetType(automator));
        }

        [Fact]
        public void AFileInTheFolderOfAResolverMadeLaterComesBeforeTheLibrary()
        {
            // a product of its own with a file for the name, as the runtime's resolver for an add-on product makes it
            File.Copy(typeof(Moq.Mock).Assembly.Location, Path.Combine(mTemp, "Torrovio.Extra.dll"));
            Environment.SetEnvironmentVariable("TORROVIO_PRODUCT_Extra", mTemp);
            using (new ProductAssemblyResolver("Runtime3", "NativeFoundation"))
            using (new ProductAssemblyResolver("Runtime3", "Extra"))
            {
                Assert.Equal("Moq", Assembly.Load("Torrovio.Extra").GetName().Name);
            }
        }

        [Fact]
        public void ACachePathSetInTheConfigurationHoldsTheCacheOfEachProduct()
        {
            var configuration = new Moq.Mock<Torrovio.Updater.Configuration.IConfiguration>();
            configuration.Setup(c => c.GetValue("cachePath")).Returns(mTemp);
            var environmentType = typeof(ProductAssemblyResolver).Assembly.GetType("Torrovio.Updater.TypeManagement.ProductEnvironment");
            var environment = (IProductEnvironment)Activator.CreateInstance(environmentType, configuration.Object);

            Assert.Equal(Path.Combine(mTemp, "Runtime3"), environment.GetCachePath("Runtime3"));
        }
    }
}
