using System.Collections.Generic;
using System.Threading;
using Moq;
using Torrovio.AI.Services;
using Torrovio.Autopilot.Design.Capabilities.DocumentationHelp;
using Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenLogs;
using Torrovio.Autopilot.Design.Capabilities.Save.SaveProjectItem;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.AssemblyServices;
using Torrovio.Design.Services;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The autopilot's resources in the library: the capability library (Torrovio.Autopilot.Design), read in the studio's container, and the
    /// prompt map with its prompts (Torrovio.AI), read from the library as the former Torrovio.Autopilot.Design assembly.
    /// </summary>
    public class AIResourcesTests
    {
        [Fact]
        public void StudioContainer_FindsACapabilityAndItsCommandInTheCapabilityLibrary() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.FindCapabilityInLibrary));

        [Fact]
        public void StudioContainer_AsksTheAIServerForTheCapabilityNoCommandMatches() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.DetectIntentThroughTheAIServer));

        [Fact]
        public void ThePromptMapGivesTheAutopilotItsPrompts()
        {
            // where a product assembly resolver lives the former assembly's name loads the library
            var assemblies = Mock.Of<IAssemblyLoaderService>(l => l.LoadByName("Torrovio.Autopilot.Design") == new AssemblyWrapper(typeof(PromptHelper).Assembly));
            var map = new PromptMapService(new PromptMapResourceLoaderService(new Torrovio.Shared.Persistence.SerializerService()),
                new PromptHelper(Mock.Of<Torrovio.Shared.IFileService>(), assemblies, Mock.Of<ILogger>()), Mock.Of<ILogger>());

            string prompt = map.GetUserPrompt("Autopilot", "DetectIntent", new Dictionary<string, string>
                { ["capabilities"] = "{\"SaveAll\": {}}", ["request"] = "save everything", ["defaultCapability"] = "DocumentationHelp" });

            Assert.Contains("{\"SaveAll\": {}}", prompt);
            Assert.Contains("save everything", prompt);
            Assert.Contains("Answer with JSON only: {\"CapabilityName\": \"<name>\", \"Inputs\": {\"<input>\": \"<value>\"}}", prompt);
            Assert.Contains("when none fits, it is DocumentationHelp.", prompt);
            Assert.Equal(new[] { "RaslSyntax" }, map.GetRequiredClassifierFiles("GenerateRASL"));
            Assert.StartsWith("RASL is the text form of a Torrovio automation", map.GetSystemPrompt(new[] { "RaslSyntax" }));
        }

        [Fact]
        public void AnAutomationChangedByDetailsAloneHasTheDetailsInItsPrompt()
        {
            var assemblies = Mock.Of<IAssemblyLoaderService>(l => l.LoadByName("Torrovio.Autopilot.Design") == new AssemblyWrapper(typeof(PromptHelper).Assembly));
            var map = new PromptMapService(new PromptMapResourceLoaderService(new Torrovio.Shared.Persistence.SerializerService()),
                new PromptHelper(Mock.Of<Torrovio.Shared.IFileService>(), assemblies, Mock.Of<ILogger>()), Mock.Of<ILogger>());
            Torrovio.AI.Models.PromptData sent = null;
            var engine = new Mock<IAutopilotPromptEngine>();
            engine.Setup(e => e.ExecutePrompt(It.IsAny<Torrovio.AI.Models.PromptData>())).Callback<Torrovio.AI.Models.PromptData>(p => sent = p);
            var generator = new RaslGenerator(engine.Object, Mock.Of<IAutomationAIHelper>(), Mock.Of<ISerializerService>(), Mock.Of<Torrovio.Core.ComponentServices.IComponentInfoService>(),
                Mock.Of<Torrovio.RaltaRix.Design.IStudioScopedAutomationHelper>(), Mock.Of<IControlTypePromptService>(), Mock.Of<IPromptClassifierService>(), Mock.Of<Torrovio.RASL.Parser.Services.IParser>(), Mock.Of<ILogger>());

            // the summary is kept, only the details say what to change
            generator.UpdateRasl(new global::RaltaRix.Design.ComponentIdentity[0], "entryPoint Main\n{\n}", "Greets the user.", "", "Log the greeting before showing it.");

            Assert.Contains("Log the greeting before showing it.", map.GetUserPrompt(sent.Area, sent.PromptKey, sent.Placeholders));
        }

        [Fact]
        public void ARaslReplyIsCleanedOfStrayBracesAndOutParameters()
        {
            var helper = new PromptHelper(Mock.Of<Torrovio.Shared.IFileService>(), Mock.Of<IAssemblyLoaderService>(), Mock.Of<ILogger>());
            string Sanitize(string rasl) => helper.SanitizeResponse("{\"Rasl\": \"" + rasl, "json");

            // an extra closing brace is dropped, the braces after it are kept
            Assert.Equal("{\"Rasl\": \"entryPoint Main\\n{\\n  Save();\\n}\\nlabel Done\\n{\\n  Close();\\n}\", \"Name\": \"Orders\"}",
                Sanitize("entryPoint Main\\n{\\n  Save(out ok);\\n}}\\nlabel Done\\n{\\n  Close();\\n}\", \"Name\": \"Orders\"}"));
            // a reply cut off before its closing quote
            Assert.Equal("{\"Rasl\": \"entryPoint Main\\n{\\n  Go(a);\\n}", Sanitize("entryPoint Main\\n{\\n  Go(a, out b);\\n}}"));
            // two blocks each missing their closing brace
            Assert.Equal("{\"Rasl\": \"x\\nlabel A\\n{\\n  Go();\\n}\\n  label B\\n{\\n  Stop();}\\n  \", \"Name\": \"N\"}",
                Sanitize("x\\nlabel A\\n{\\n  Go();\\nlabel B\\n{\\n  Stop();\", \"Name\": \"N\"}"));
        }
    }

    internal partial class StudioStart
    {
        public void FindCapabilityInLibrary()
        {
            Start();
            var capability = mContainer.GetInstance<ICapabilityProvider>().GetCapability("SaveProjectItem");
            var profile = mContainer.GetInstance<ICapabilityProfileService>().GetCapabilityProfile(capability);

            Assert.IsType<SaveProjectItemCapability>(capability);
            Assert.Equal(new object[] { "Save", AutopilotRequirement.ProjectOpen, "DesignCompName" }, new object[] { profile.DisplayName, profile.Requires, string.Join(",", profile.Inputs) });
            Assert.True(mContainer.GetInstance<ICapabilityMatchService>().IsMatch("save Invoices", "SaveProjectItem", out string input, out string value));
            Assert.Equal(new[] { "DesignCompName", "Invoices" }, new[] { input, value });
        }

        // a request no command matches goes, while the Robot Manager server is connected, as the DetectIntent prompt to the
        // generative AI stand-in (AutopilotTests.StartServer), which the connection, logged in, names
        public void DetectIntentThroughTheAIServer()
        {
            var server = AutopilotTests.StartServer(out string url);
            try
            {
                mContainer.AddSingleton(() => AIBuddyServerTests.Connection(url));
                Start();
                // the plug-in's service load (PluginService.RegisterServices), which LoadPlugin reaches after its exports (WPF under Mono)
                new Torrovio.Studio.Plugin.Imports.PluginService(mContainer).RegisterServices();
                var capabilities = mContainer.GetInstance<ICapabilityManager>();

                Assert.IsType<OpenStudioLogCapability>(capabilities.GetCapability("I want to see the studio's log", CancellationToken.None));
                Assert.IsType<DocumentationHelpCapability>(capabilities.GetCapability("Good morning", CancellationToken.None));
            }
            finally
            {
                server.StandardInput.Close();
                server.WaitForExit(10000);
            }
        }
    }
}
