using System;
using System.IO;
using System.Linq;
using RaltaRix.Adapters.Design;
using Xunit;

namespace Torrovio.Tests
{
    public class RaltaRixAdaptersDesignTests
    {
        [Fact]
        public void FactorySearchMatchesModuleAndVersionByTheirMatchModes()
        {
            File.WriteAllText(TargetFactoryConfigurationCache.CachePath,
                "<Cache version='1.0'><Factories>" +
                "<Factory file='a.dll' type='A.Note,a' description='Note' module='notepad.exe' moduleMatchMode='Simple' allowManualAssociation='False' invokeAfterAll='False' />" +
                "<Factory file='b.dll' type='B.Calc,b' description='Calc' module='calc*' moduleMatchMode='Wildcard' version='2.*' versionMatchMode='Wildcard' allowManualAssociation='False' invokeAfterAll='False' />" +
                "</Factories><Translators /></Cache>");
            try
            {
                Assert.Equal(new[] { "Note" }, TargetFactoryConfigurationCache.SearchFactories("NOTEPAD.EXE", null).Select(f => f.Description));
                Assert.Equal(new[] { "Calc" }, TargetFactoryConfigurationCache.SearchFactories("calc.exe", new Version(2, 1)).Select(f => f.Description));
                Assert.Empty(TargetFactoryConfigurationCache.SearchFactories("calc.exe", new Version(3, 0)));
                Assert.Equal(2, TargetFactoryConfigurationCache.AllFactories.Count);
            }
            finally
            {
                File.Delete(TargetFactoryConfigurationCache.CachePath);
            }
        }
    }
}
