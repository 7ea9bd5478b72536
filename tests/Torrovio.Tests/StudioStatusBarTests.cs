using System.Linq;
using Moq;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Models;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.ViewModels;
using Xunit;

namespace Torrovio.Tests
{
    // The studio status bar's message stack (StatusBarMessageStack), as StatusBarViewModel feeds it.
    public class StudioStatusBarTests
    {
        private static StatusBarMessage Msg(string session, string text, StatusMode mode) =>
            new StatusBarMessage(session, text, mode, mode == StatusMode.Processing);

        [Fact]
        public void StateMessagesReplaceEachOtherWhileProcessingStays()
        {
            var stack = new StatusBarMessageStack();
            stack.Push(Msg("s1", "Loading options...", StatusMode.Processing));
            stack.Push(Msg(null, "Debugging", StatusMode.Debugging));
            stack.Push(Msg(null, "Running", StatusMode.Running));

            Assert.Equal(new[] { "Running", "Loading options..." }, stack.Select(m => m.Message));

            // Leaving the debugger (None) drops the state message and pushes nothing.
            stack.Push(Msg(null, "None", StatusMode.None));
            Assert.Equal("Loading options...", stack.Single().Message);
        }

        [Fact]
        public void RemoveBySessionIdKeepsTheOthersInOrder()
        {
            var stack = new StatusBarMessageStack();
            stack.Push(Msg("s1", "a", StatusMode.Processing));
            stack.Push(Msg("s2", "b", StatusMode.Processing));
            stack.Push(Msg("s1", "c", StatusMode.Processing));
            stack.Push(Msg("s3", "d", StatusMode.Processing));

            stack.RemoveBySessionId(" ");
            Assert.Equal(4, stack.Count);

            stack.RemoveBySessionId("s1");
            Assert.Equal(new[] { "d", "b" }, stack.Select(m => m.Message));
        }

        // A run starts while a processing message shows: clearing that message leaves the run's state on the bar, and
        // the busy indicator goes.
        [Fact]
        public void ClearingTheIndicatorUnderARunsStateLeavesTheState()
        {
            var indicator = new ProcessingIndicator();
            var state = new Mock<IStateChangeService>();
            var bar = new StatusBarViewModel(Mock.Of<IDIProvider>(), state.Object, Mock.Of<ICommandFactory>(), indicator, Mock.Of<IAutopilotService>());
            indicator.Show("Loading options...");
            state.Raise(s => s.StateChanged += null, new StateChangeEventArgs(ShellState.Design, ShellState.DebuggerStarted));

            indicator.Clear();
            Assert.Equal(StatusMode.Running, bar.StatusMode);
            Assert.False(bar.ShowIndicator);
        }
    }
}
