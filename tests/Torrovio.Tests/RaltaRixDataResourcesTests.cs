using System;
using System.IO;
using System.Xml.XPath;
using Moq;
using RaltaRix.Design;
using RaltaRix.Dialogs;
using Torrovio.LegacyUpgrade.Shared;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.LegacyUpgrade.Shared.Steps;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The data files and .resx of RaltaRix, Torrovio.RpaService.Common and Torrovio.LegacyUpgrade.Shared that the code loads by name from the library.
    /// </summary>
    public class RaltaRixDataResourcesTests
    {
        // A form of the WinForms designer takes its icon from RaltaRix.Properties.Resources; the About dialog its copyright
        // text from its own .resx.
        [Fact]
        public void DesignFormAndAboutFormOpenWithTheirResources()
        {
            using (var form = new DesignForm())
            {
                Assert.NotNull(form.Icon);
            }
            using (var about = new AboutForm())
            {
                Assert.StartsWith("Copyright", about.Controls["tbxCopyright"].Text);
            }
        }

        // Both serialization helpers strip the namespaces with their embedded XSLT, so that XPath without prefixes
        // finds the nodes and their attributes.
        [Fact]
        public void RemoveXmlNamespacesLetsPlainXPathFindTheNodes()
        {
            const string xml = "<Config xmlns='urn:settings' xmlns:x='urn:extra'><Item Name='a' x:Kind='b'>text</Item></Config>";
            foreach (Func<XPathDocument, XPathDocument> remove in new Func<XPathDocument, XPathDocument>[]
                { global::RaltaRix.Serialization.SerializationHelper.RemoveXmlNamespaces, Torrovio.RpaService.Common.SerializationHelper.RemoveXmlNamespaces })
            {
                XPathNavigator item = remove(new XPathDocument(new StringReader(xml))).CreateNavigator().SelectSingleNode("/Config/Item");
                Assert.Equal("text", item.Value);
                Assert.Equal("a", item.GetAttribute("Name", ""));
                Assert.Equal("b", item.GetAttribute("Kind", ""));
            }
        }

        // The legacy upgrade gives each framework assembly a design file references the full name it has in the GAC.
        [Fact]
        public void AssemblyReferencesCleanupGivesFrameworkReferencesTheirGacNames()
        {
            string saved = null;
            var persistence = new Mock<IPersistenceService>();
            persistence.Setup(p => p.Load("Main.pAutomation")).Returns(
                "<Automation><ComponentInfo><AssemblyReferences><Assembly Value=\"System.Xml\" /><Assembly Value=\"Vendor.Controls\" /></AssemblyReferences></ComponentInfo></Automation>");
            persistence.Setup(p => p.Save("Main.pAutomation", It.IsAny<string>())).Callback<string, string>((_, content) => saved = content).Returns(true);
            var step = new AssemblyReferencesCleanupStep(persistence.Object, Mock.Of<IConsoleLogger>(),
                Mock.Of<IProjectHelper>(h => h.GetDesignComponentProjectFiles() == new[] { "Main.pAutomation" }), new UpgradeHelper(null, null),
                Mock.Of<ILegacySolutionParser>(p => p.GetLegacyProjectAssemblyNames(It.IsAny<string>()) == new System.Collections.Generic.List<string>()));
            step.Initialize(new UpgradeOptions { SolutionFile = "Legacy.sln" });

            Assert.Equal(StepResult.Success, step.Run());
            Assert.Contains("<Assembly Value=\"System.Xml, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\" />", saved);
            Assert.Contains("<Assembly Value=\"Vendor.Controls\" />", saved);
        }
    }
}
