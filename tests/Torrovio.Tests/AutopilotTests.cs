using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Moq;
using RaltaRix.Server;
using RaltaRix.Server.Client.Services;
using Torrovio.AI.Models;
using Torrovio.AI.Services;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.Services;
using Torrovio.Design.Services;
using Torrovio.RobotManager.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The autopilot's prompt engine (Torrovio.Autopilot.Design) asking the AI through the autopilot engine (Torrovio.AI) and the Robot Manager client
    /// (Torrovio.RobotManager), against the generative AI stand-in (stubs/GenerativeAIServer) started on a free loopback port: the
    /// connection's ServerUrl names it and the endpoint cache holds what its details answer; the call tracker keeps the
    /// history. The connection (login) and the prompt map are mocks.
    /// </summary>
    public class AutopilotTests : IDisposable
    {
        private readonly Process mServer;
        private readonly string mUrl;
        private readonly Mock<IAutopilotController> mController = new Mock<IAutopilotController>();
        private readonly AICallTrackerHistoryService mHistory;
        private readonly AutopilotPromptEngine mPromptEngine;
        private string mRequest;

        /// <summary>
        /// Starts the generative AI stand-in on a free loopback port and fills the endpoint cache with what its details answer.
        /// </summary>
        internal static Process StartServer(out string url)
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            string testDir = AppDomain.CurrentDomain.BaseDirectory;
            string exe = Path.Combine(testDir, "..", "..", "..", "..", "..", "stubs", "GenerativeAIServer", "bin",
                Path.GetFileName(Path.GetDirectoryName(testDir.TrimEnd('/'))), "net48", "GenerativeAIServer.exe");
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --url {url}")
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            Assert.StartsWith("Listening on", server.StandardOutput.ReadLine());
            using (var details = new HttpClient())
                RobotManagerEndpointHelper.UpdateCache(url, details.GetStringAsync(url + "api/robotics/v1/RM/details").Result);
            return server;
        }

        public AutopilotTests()
        {
            mServer = StartServer(out mUrl);

            var logger = Mock.Of<ILogger>();
            var serializer = new Torrovio.Shared.Persistence.SerializerService();
            HttpClientHandler handler;
            var connection = new Mock<IServerConnectionService>();
            connection.Setup(c => c.ServerUrl).Returns(mUrl);
            connection.Setup(c => c.GetAuthenticatedHttpClient(out handler)).Returns(() => new HttpClient());
            var autopilotConnection = Mock.Of<IAutopilotConnectionService>(c => c.IsConnected);
            var configuration = Mock.Of<IAutopilotConfigurationService>(c => c.Model == "gpt-4o");
            var monitor = new AutopilotMonitor();
            var diProvider = Mock.Of<IDIProvider>(p => p.TryGetInstance<IAutopilotMonitor>() == monitor);
            var client = new RobotManagerClientService(logger, connection.Object, new RobotManagerEndpointsService());
            var engine = new AutopilotEngine(diProvider, logger, autopilotConnection, client);

            mHistory = new AICallTrackerHistoryService(serializer, Mock.Of<IConfigurationService>(), Mock.Of<Torrovio.Shared.IFileService>(),
                Mock.Of<IProjectInformationService>(), monitor, configuration, Mock.Of<IWorkspaceIndexService>());
            mHistory.Initialize();

            var promptMap = new Mock<IPromptMapService>();
            promptMap.Setup(m => m.GetUserPrompt("Automate", "GetAutomationSteps", It.IsAny<Dictionary<string, string>>())).Returns(() => mRequest);
            promptMap.Setup(m => m.GetSystemPrompt("Automate", "GetAutomationSteps")).Returns("List the steps of the request.");
            string noError;
            var validator = Mock.Of<IAutopilotPromptValidator>(v => v.ValidatePrompt(It.IsAny<string>(), It.IsAny<string>(), out noError));
            mPromptEngine = new AutopilotPromptEngine(engine, promptMap.Object, Mock.Of<IFeatureSwitchService>(),
                new PromptHelper(Mock.Of<Torrovio.Shared.IFileService>(), Mock.Of<Torrovio.Core.AssemblyServices.IAssemblyLoaderService>(), logger),
                serializer, logger, configuration, validator, mController.Object, autopilotConnection);
        }

        public void Dispose()
        {
            mServer.StandardInput.Close();
            if (!mServer.WaitForExit(10000))
                mServer.Kill();
            mServer.Dispose();
        }

        private CreateStepsResponse Ask(string request)
        {
            mRequest = request;
            return mPromptEngine.ExecutePrompt<CreateStepsResponse>(new PromptData { Area = "Automate", PromptKey = "GetAutomationSteps" });
        }

        [Fact]
        public void ARequestComesBackAsStepsAndIsKeptInTheHistory()
        {
            var answer = Ask("open the invoice portal\nenter the invoice number\nsave the invoice");

            Assert.Equal("OpenTheInvoicePortal", answer.AutomationName);
            Assert.Equal(new[] { "1 open: open the invoice portal", "2 enter: enter the invoice number", "3 save: save the invoice" },
                answer.Steps.Select(s => $"{s.StepNumber} {s.StepName}: {s.StepDescription}"));
            var history = mHistory.AICallsTrackerHistory.ToArray();
            Assert.Equal(new[] { "Prompt", "gpt-4o" }, history.Select(h => h.Sender));
            Assert.Equal("open the invoice portal\nenter the invoice number\nsave the invoice", history[0].Message);
            Assert.Contains("\"Requested\":\"gpt-4o\"", history[1].Message);
            mController.Verify(c => c.AddResponse(It.IsAny<string>()), Times.Never());
        }

        [Fact]
        public void ARefusedPromptGivesNoStepsAndTellsTheUser()
        {
            Assert.Null(Ask(" \n "));

            mController.Verify(c => c.AddResponse("Unrecognized response from AI, unable to continue."));
            Assert.Equal(new[] { "Prompt" }, mHistory.AICallsTrackerHistory.Select(h => h.Sender));
        }
    }
}
