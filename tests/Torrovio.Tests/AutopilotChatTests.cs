using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Moq;
using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.ViewModels;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Workspace;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The autopilot's chat (the autopilot designer's AutopilotChatControl, shown by the autopilot window) on the Studio container as its start
    /// builds it, with the generative AI stand-in (AutopilotTests.StartServer) connected. The control is WPF: its view model
    /// is taken from the locator and initialized as the control service does.
    /// </summary>
    public class AutopilotChatTests
    {
        [Fact]
        public void TheChatSendsTheRequestsAndTakesTheCapabilitiesQuestionsAndAnswers() => StudioStartTests.RunInOwnDomain(nameof(StudioStart.ChatWithTheAutopilot));
    }

    internal partial class StudioStart
    {
        public void ChatWithTheAutopilot()
        {
            var server = AutopilotTests.StartServer(out string url);
            try
            {
                mContainer.AddSingleton(() => AIBuddyServerTests.Connection(url));
                // no WPF dispatcher under Mono: the UI thread's work runs on the caller's thread
                var ui = new Mock<IUIThreadInvoker>();
                ui.Setup(u => u.Invoke(It.IsAny<Action>(), It.IsAny<object[]>())).Callback((Action a, object[] _) => a()).Returns(true);
                mContainer.AddSingleton(() => ui.Object);
                // the capabilities run (Start leaves their executor a stand-in); the debugger service their context asks is WPF's
                mContainer.AddSingleton(() => Mock.Of<IDebuggerService>());
                mContainer.AddSingleton<ICapabilityExecutor, CapabilityExecutor>();
                // the control service gives WPF controls (its type names WPF's ContentControl, so the start's registration
                // leaves it out under Mono); no capability here adds a control
                mContainer.AddSingleton<Torrovio.Core.Shared.Services.IControlService>(() => null, false);
                Start();
                Assert.True(mContainer.GetInstance<IWorkspaceService>().Open(SampleProject.Create(mTemp)));
                var chat = (AutopilotChatViewModel)ViewModelLocator.GetService(typeof(AutopilotChatViewModel));
                chat.InitializeControl();
                var controller = mContainer.GetInstance<IAutopilotController>();
                Assert.True(controller.IsAutopilotActive);

                // an empty request sends nothing (the command reports no error)
                var errors = Mock.Get(mContainer.GetInstance<IMessageService>());
                int shown = errors.Invocations.Count;
                chat.UserPrompt = "  ";
                chat.SendCommand.Execute(null);
                Assert.Empty(chat.Messages);
                Assert.True(chat.IsInputEnabled);
                Assert.Equal(shown, errors.Invocations.Count);

                // a command; then a request no command matches, for which the AI (asked once) names Close all
                var prompts = new System.Collections.Generic.List<string>();
                mContainer.GetInstance<Torrovio.AI.Services.IAutopilotMonitor>().Prompted += (s, e) => prompts.Add(e.Prompt);
                Send(chat, "save all");
                Assert.Equal(new[] { "You: save all", "Autopilot: All project items have been saved successfully." }, chat.Messages.Select(m => m.Sender + ": " + m.Message));
                Send(chat, "I'd like every open item closed");
                Assert.Equal("Autopilot: No files to close.", chat.Messages.Last().Sender + ": " + chat.Messages.Last().Message);
                Assert.Contains("I'd like every open item closed", prompts.Single());

                // the capabilities ask on the task runner's thread: a choice takes the button run, the input the text sent,
                // and a question canceled gets no answer
                var choice = Task.Run(() => controller.GetUserChoice("Do you want to keep these changes?", "Cancel", "Keep Changes"));
                Assert.True(SpinWait.SpinUntil(() => chat.Messages.Last().Buttons.Count == 2, 10000));
                chat.Messages.Last().Buttons[1].Command.Execute(null);
                Assert.True(choice.Wait(10000));
                Assert.Equal(1, choice.Result);
                Assert.Equal("You: Keep Changes", chat.Messages.Last().Sender + ": " + chat.Messages.Last().Message);
                Assert.Empty(chat.Messages[chat.Messages.Count - 2].Buttons);

                var input = Task.Run(() => controller.GetUserInput("What should the automation be called?"));
                Assert.True(SpinWait.SpinUntil(() => chat.Messages.Last().Message == "What should the automation be called?", 10000));
                chat.UserPrompt = "Invoices";
                chat.SendCommand.Execute(null);
                Assert.True(input.Wait(10000));
                Assert.Equal("Invoices", input.Result);

                var confirmation = Task.Run(() => controller.GetConfirmation("Do you want to try again?"));
                Assert.True(SpinWait.SpinUntil(() => chat.Messages.Last().Buttons.Count == 2, 10000));
                controller.CancelUserInput();
                Assert.True(confirmation.Wait(10000));
                Assert.False(confirmation.Result);
            }
            finally
            {
                server.StandardInput.Close();
                server.WaitForExit(10000);
            }
        }

        // sent as typed; the capability has run once the input is enabled again
        private static void Send(AutopilotChatViewModel chat, string request)
        {
            chat.UserPrompt = request;
            chat.SendCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => chat.IsInputEnabled, 60000), request + ": the input is not enabled again");
        }
    }
}
