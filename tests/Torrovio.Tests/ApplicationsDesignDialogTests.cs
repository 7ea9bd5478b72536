using System.Linq;
using Moq;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Design;
using Torrovio.Applications.Design.ViewModels;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix.Applications.Models;
using Torrovio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The application designer's dialogs run as the dialog service runs them: the window's view model gets the
    /// arguments (InitializeDialog), a command closes it (CloseWindow), and the service reads its Result. The
    /// designer views' view models do not load under Mono (their bases name WPF's Visibility and ContentControl).
    /// </summary>
    public class ApplicationsDesignDialogTests
    {
        private readonly ICommandFactory mCommands = new CommandFactory(Mock.Of<IMessageService>(), Mock.Of<ILogger>());

        // MatchStatesEditorWindow for a control (the match states viewer service's call): it lists the control's states;
        // closed without OK its result is canceled (the service reads Canceled at once), OK gives the states back.
        // No dialog service: it names WPF's Window (Mono cannot mock it), and Add/Rename, which show the name dialogs, are not run.
        [Fact]
        public void MatchStatesEditor_ListsTheControlsStates_CanceledUnlessOk()
        {
            var control = new TabStrip();
            ((IMatchStateControl)control).AddMatchState(new RootMatchState { CompId = "root" });

            var dialog = new MatchStatesEditorViewModel(mCommands, null, Mock.Of<IMatchStateGenerator>());
            dialog.InitializeDialog(control);
            Assert.Equal(new[] { "MatchState1" }, dialog.MatchStates.Select(m => m.FriendlyName));
            Assert.True(dialog.Result.Canceled);
            dialog.CancelCommand.Execute(null);
            Assert.True(dialog.CloseWindow);
            Assert.True(dialog.Result.Canceled);

            dialog = new MatchStatesEditorViewModel(mCommands, null, Mock.Of<IMatchStateGenerator>());
            dialog.InitializeDialog(control);
            dialog.SubmitCommand.Execute(null);
            Assert.True(dialog.CloseWindow);
            Assert.False(dialog.Result.Canceled);
            Assert.Equal(control.MatchStates, dialog.Result.MatchStates);
        }

        // QueryEditorWindow for a match control (the query editor window service's call, which writes back any result
        // that differs from the control's query): Cancel gives the control's own query, OK the edited one.
        [Fact]
        public void QueryEditor_CancelGivesTheControlsQuery_OkTheEditedOne()
        {
            var control = new TabStrip { Query = "Text = 'a'" };

            var dialog = new QueryEditorViewModel(mCommands);
            dialog.InitializeDialog(control);
            Assert.Equal("Text = 'a'", dialog.Query);
            dialog.Query = "Text = 'b'";
            dialog.CancelCommand.Execute(null);
            Assert.True(dialog.CloseWindow);
            Assert.Equal("Text = 'a'", dialog.Result);

            dialog = new QueryEditorViewModel(mCommands);
            dialog.InitializeDialog(control);
            dialog.Query = "Text = 'b'";
            dialog.SubmitCommand.Execute(null);
            Assert.Equal("Text = 'b'", dialog.Result);
        }
    }
}
