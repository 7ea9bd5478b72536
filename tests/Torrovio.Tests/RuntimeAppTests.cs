using System;
using System.Windows.Input;
using Moq;
using Torrovio.Core.Shared.Services;
using Torrovio.Runtime.Core.Services;
using Torrovio.Runtime.ViewModels;
using Torrovio.Shared;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The robot runtime's main view model (231_Torrovio): the Load, Unload and Exit commands of its window
    /// and tray icon, driving the runtime controller. WPF itself does not run here.
    /// </summary>
    public class RuntimeAppTests
    {
        private sealed class PlainCommand : ICommand
        {
            private readonly Action<object> mExecute;
            private readonly Func<object, bool> mCanExecute;
            public PlainCommand(Action<object> execute, Func<object, bool> canExecute) { mExecute = execute; mCanExecute = canExecute; }
            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) => mCanExecute == null || mCanExecute(parameter);
            public void Execute(object parameter) => mExecute(parameter);
        }

        private readonly Mock<IRuntimeController> mController = new Mock<IRuntimeController>();
        private readonly Mock<ISelectionDialogService> mSelection = new Mock<ISelectionDialogService>();
        private readonly Mock<IMessageService> mMessages = new Mock<IMessageService>();

        private RuntimeViewModel Create()
        {
            // The main window and dialog services name WPF types, which Mono cannot load: these jobs do not use them.
            var container = new Mock<IDIContainer>();
            container.Setup(c => c.GetInstance<IRuntimeController>()).Returns(mController.Object);
            var commands = new Mock<ICommandFactory>();
            commands.Setup(f => f.CreateCommand(It.IsAny<Action<object>>(), It.IsAny<Func<object, bool>>()))
                .Returns((Action<object> e, Func<object, bool> c) => new PlainCommand(e, c));
            var tasks = new Mock<ITaskRunner>();
            tasks.Setup(t => t.Run(It.IsAny<Action>())).Callback((Action a) => a());
            return new RuntimeViewModel(container.Object, commands.Object, null, mSelection.Object, mMessages.Object,
                new Mock<ILogger>().Object, new Mock<IRuntimeSystemTrayService>().Object, null,
                tasks.Object, new Mock<IApplicationInformation>().Object, new Mock<IFileService>().Object, new Mock<IProcessService>().Object);
        }

        [Fact]
        public void Load_LoadsThePackageChosen_AndNothingWhenTheDialogIsCanceled()
        {
            var viewModel = Create();
            mSelection.Setup(s => s.GetFileName(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>())).Returns("  ");
            viewModel.LoadCommand.Execute(null);
            mController.Verify(c => c.LoadPackage(It.IsAny<string>()), Times.Never);

            mSelection.Setup(s => s.GetFileName(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>())).Returns("/tmp/robot.pkg");
            Assert.True(viewModel.LoadCommand.CanExecute(null));
            viewModel.LoadCommand.Execute(null);
            mController.Verify(c => c.LoadPackage("/tmp/robot.pkg"), Times.Once);
        }

        [Fact]
        public void Unload_AsksFirst_AndExitStaysOfferedWhenTheUnloadIsRefused()
        {
            var viewModel = Create();
            mMessages.Setup(m => m.ShowMessageConfirmation(It.IsAny<string>())).Returns(false);
            viewModel.UnloadCommand.Execute(null);
            mController.Verify(c => c.UnloadPackage(), Times.Never);

            mController.Setup(c => c.UnloadPackage()).Returns(false);
            viewModel.ExitCommand.Execute(null);
            mController.Verify(c => c.UnloadPackage(), Times.Once);
            Assert.True(viewModel.ExitCommand.CanExecute(null));
        }
    }
}
