using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using Moq;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Autopilot.Design.Capabilities.Automate;
using Torrovio.Autopilot.Design.Capabilities.ModifySummary;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Autopilot.Design.UI.TasksHubUI;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The autopilot's Automate, Modify summary and update review in the studio's container as its start builds it, with the
    /// sample project open and the generative AI stand-in answering each prompt from its text. The chat (the controller's UI)
    /// is a double giving the user's answers; the designer tabs are WPF: a file opening loads into a designer container as
    /// ContentProvider loads it, and the automation's view model (WPF) stands in on its site as the designer's UI service.
    /// </summary>
    public class ComputerUseFlowTests
    {
        [Fact]
        public void Automate_MakesTheAutomationOfTheAcceptedSteps_NoneWhenTheUserDeclinesThem() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.AutomateTheGoal));

        [Fact]
        public void ModifySummary_UpdatesTheAutomationsSummary() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.ModifyTheSummary));

        [Fact]
        public void AnUpdateReviewLocksTheDesignerTabsUntilItEnds() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.LockTheTabsForAReview));
    }

    internal partial class StudioStart
    {
        private readonly Mock<IAutopilotUIService> mChat = new Mock<IAutopilotUIService>();
        private readonly List<string> mMessages = new List<string>();
        private readonly Mock<IAutomationDesignerUIService> mDesignerUI = new Mock<IAutomationDesignerUIService>();

        public void AutomateTheGoal()
        {
            // the flow's session, the class the container makes, kept to be read
            var sessions = new List<ComputerUseSession>();
            mContainer.AddTransient(typeof(IComputerUseSession), () => { sessions.Add(new ComputerUseSession()); return sessions.Last(); });
            WithTheAIServer(project =>
            {
                // a new project: the default template's, with its global container
                string folder = Path.GetDirectoryName(project);
                Assert.True(File.Exists(Path.Combine(folder, "Globals.pGlobals")));
                mChat.Setup(c => c.GetUserInput("What do you want the automation to do?")).Returns("log the greeting");
                mChat.Setup(c => c.AddControl<IReviewTasksControl>(It.IsAny<object>())).Callback<object>(review =>
                {
                    var data = (ReviewTasksData)review;
                    data.AcceptedTasks = data.TaskResult.Tasks.ToList();
                    data.Complete();
                });
                var steps = new List<VerifyAutomationStep>();
                int answer = 2;
                mChat.Setup(c => c.GetUserChoice("Here are the steps to 'log the greeting'. Shall I create the automation?", It.IsAny<IEnumerable<VerifyAutomationStep>>(), It.IsAny<string[]>()))
                    .Callback<string, IEnumerable<VerifyAutomationStep>, string[]>((q, s, c) => steps = s.ToList()).Returns(() => answer);

                // "No": no automation
                mContainer.GetInstance<IAutomateCapability>().Execute();
                Assert.Equal(new[] { "log the greeting" }, steps.Select(s => s.StepDescription));
                Assert.Empty(Directory.GetFiles(folder, "*.pAutomation"));
                Assert.Empty(sessions.Single().CreatedAutomationFiles);

                // "Yes": the automation, with its summary; the user does not test it
                answer = 0;
                mContainer.GetInstance<IAutomateCapability>().Execute();
                var created = sessions.Last().CreatedAutomationFiles.Single();
                Assert.Equal(Path.Combine(folder, "LogTheGreeting.pAutomation"), created.Path);
                Assert.True(File.Exists(created.Path));
                Assert.Equal(created.Id, mContainer.GetInstance<IWorkspaceIndexService>().GetFile(created.Path).Id);
                Assert.Equal("log the greeting", mContainer.GetInstance<IAutomationSummaryService>().GetExistingSummary(new ComponentIdentity(created.Id)));
                Assert.Contains("Created automation named ‘LogTheGreeting’.", mMessages);
                Assert.True(sessions.Last().ComponentTasks.Single().TaskCompleted);
                mChat.Verify(c => c.GetConfirmation("Do you want to test 'LogTheGreeting'?"));
            }, NewProject);
        }

        // the user changes the summary and has the automation changed to match it: Main's RASL is made (the syntax creation
        // session asks the studio's container for every block syntax creator) and sent with both summaries to the AI, whose
        // answer goes to the automation's diagram (IAutomationDesigner) to be made anew. The diagram is WPF and makes the blocks:
        // Main has none here, its RASL and the AI's answer are empty, and the update ends in the message service's error
        public void ModifyTheSummary()
        {
            WithTheAIServer(project =>
            {
                var main = mContainer.GetInstance<IWorkspaceIndexService>().GetFile(Path.Combine(Path.GetDirectoryName(project), "Main.pAutomation"));
                mContainer.GetInstance<IFileInformationService>().SetFileDescription(main.Path, "Does nothing yet.");
                mChat.Setup(c => c.GetUserInput("Please update the summary below.")).Returns("Logs a greeting.");
                mChat.Setup(c => c.GetConfirmation("Update automation to match summary?")).Returns(true);

                var capability = mContainer.GetInstance<IModifySummaryCapability>();
                capability.AutomationId = new ComponentIdentity(main.Id);
                capability.Execute();

                mDesignerUI.Verify(d => d.ShowSummaryView());
                mChat.Verify(c => c.SetUserPrompt("Does nothing yet."));
                Assert.Equal("Logs a greeting.", mContainer.GetInstance<IAutomationSummaryService>().GetExistingSummary(new ComponentIdentity(main.Id)));
                Assert.Equal(new[] { "Please review the automation changes." }, mMessages);
            });
        }

        public void LockTheTabsForAReview()
        {
            Start();
            var locks = new List<bool>();
            mContainer.GetInstance<IDesignerTabSelectionService>().LockChanged += (sender, e) => locks.Add(e.IsLocked);
            var review = mContainer.GetInstance<IAutomationSplitViewService>();

            review.StartReview("main-id", new UpdateAutomationResponse());
            Assert.Equal(new[] { true }, locks);
            review.FinishReview(true);
            Assert.Equal(new[] { true, false }, locks);
        }

        // the studio started against the AI stand-in, the sample project (or the one newProject makes) open, the chat the
        // controller's UI
        private void WithTheAIServer(System.Action<string> scenario, System.Func<string> newProject = null)
        {
            var server = AutopilotTests.StartServer(out string url);
            try
            {
                mContainer.AddSingleton(() => AIBuddyServerTests.Connection(url));
                // the studio's UI is updated through WPF, and its UI thread is WPF's dispatcher: here the calling thread
                mContainer.AddService(typeof(IApplicationUIService), Mock.Of<IApplicationUIService>());
                var uiThread = new Mock<IUIThreadInvoker>();
                uiThread.Setup(i => i.Invoke(It.IsAny<System.Action>(), It.IsAny<object[]>())).Callback<System.Action, object[]>((action, args) => action()).Returns(true);
                mContainer.AddService(typeof(IUIThreadInvoker), uiThread.Object);
                OpenSampleProject(newProject);
                mContainer.GetInstance<IDesignerIndexService>().DesignerOpening += (sender, e) =>
                {
                    var automation = Load(d => d.Initialize(e.FileInfo.Path), e.FileInfo.Id);
                    automation.Site.GetService<IDesignerHost>(true).AddService(mDesignerUI.Object, false);
                    mContainer.GetInstance<IWorkspaceIndexService>().UpdateData(e.FileInfo.Path, automation);
                };
                mChat.Setup(c => c.AddResponse(It.IsAny<string>())).Callback<string>(mMessages.Add).Returns(() => new AutopilotResponse());
                mContainer.GetInstance<IAutopilotController>().Initialize(mChat.Object);
                scenario(mContainer.GetInstance<IWorkspaceService>().WorkspaceFile);
            }
            finally
            {
                server.StandardInput.Close();
                server.WaitForExit(10000);
            }
        }
    }
}
