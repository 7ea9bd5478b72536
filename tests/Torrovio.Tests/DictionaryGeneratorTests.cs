using System.IO;
using Torrovio.Brokers.Framework.DotNetWinforms;
using Torrovio.Xray;
using Torrovio.Xray.DataLoaders;
using Torrovio.Xray.Service;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The master type-attribute dictionary generator's -winforms job (the dictionary generator's Main calls it with a
    /// DirectFileContentBridgeService): the dictionary is written beside the Xray library.
    /// </summary>
    public class DictionaryGeneratorTests
    {
        [Fact]
        public void WinformsWritesTheMasterDictionaryOfTheStandardControls()
        {
            var bridge = new DirectFileContentBridgeService();
            Assert.True(WinformsMasterTypeAttributeDictionary.GenerateMasterTAD(bridge));

            string file = Path.Combine(Path.GetDirectoryName(typeof(MasterTypeAttributeDictionaryBase).Assembly.Location),
                                       TypeAttributeDictionary.GetMasterFileName("WinForms"));
            var tad = new FileDataLoader<TypeAttributeDictionary>(bridge).LoadData(file);

            Assert.Contains("System.Windows.Forms.Button", tad.TypeAttributes.Keys);
            Assert.Contains("System.Windows.Forms.TextBox", tad.TypeAttributes.Keys);
            Assert.Contains("System.Windows.Forms.Form", tad.TypeAttributes.Keys);
        }
    }
}
