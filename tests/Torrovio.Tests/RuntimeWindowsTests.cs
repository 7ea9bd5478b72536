using System;
using System.Security;
using Moq;
using RaltaRix.Services;
using Torrovio.Applications.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Credentials.UI.ViewModels;
using Torrovio.NotificationManager;
using Torrovio.Notifications.Models;
using Torrovio.Notifications.ViewModels;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using Torrovio.Runtime.ViewModels;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The view models of the runtime's main window (Torrovio.Runtime), the notification (Torrovio.Notifications) and credentials (Torrovio.Credentials.UI) windows as their
    /// windows take them from the container (ViewModelLocator asks it), and the driver events stand-in the studio registers
    /// (stubs/Torrovio.NotificationManager) as the adapter info service (Torrovio.Applications.Design) asks it. WPF itself does not run here.
    /// </summary>
    public class RuntimeWindowsTests
    {
        private static DIContainer CreateContainer()
        {
            var container = new DIContainer();
            container.AddSingleton<ICommandFactory>(() => new CommandFactory(Mock.Of<IMessageService>(), Mock.Of<ILogger>()));
            return container;
        }

        [Fact]
        public void RuntimeWindow_LoadedInitializesTheControllerWithTheRuntimeOptions()
        {
            var container = CreateContainer();
            // as the App's registrations give them: the options of the command line (RegisterStartupServices), the view
            // models (RegisterUI); the main window and dialog services name WPF types, which Mono cannot load: none here
            var options = new RuntimeOptions { PackagePath = "/tmp/robot.torrovio" };
            container.AddSingleton(() => options);
            var controller = new Mock<IRuntimeController>();
            container.AddSingleton(() => controller.Object);
            var tray = new Mock<IRuntimeSystemTrayService>();
            container.AddSingleton(() => tray.Object);
            container.AddSingleton<IMainWindowService>(() => null, false);
            container.AddSingleton<IDialogService>(() => null, false);
            container.AddSingleton(() => Mock.Of<ISelectionDialogService>());
            container.AddSingleton(() => Mock.Of<IMessageService>());
            container.AddSingleton(() => Mock.Of<ILogger>());
            container.AddSingleton(() => Mock.Of<ITaskRunner>());
            container.AddSingleton(() => Mock.Of<IApplicationInformation>());
            container.AddSingleton(() => Mock.Of<IFileService>());
            container.AddSingleton(() => Mock.Of<IProcessService>());
            container.AddTransient(typeof(RuntimeViewModel));

            var viewModel = (RuntimeViewModel)container.TryGetInstance(typeof(RuntimeViewModel));
            viewModel.LoadedCommand.Execute(null);

            controller.Verify(c => c.Initialize(options), Times.Once);
            tray.Verify(t => t.RegisterHotkey(), Times.Once);
        }

        [Fact]
        public void CredentialsWindow_LogsInWithWhatWasEnteredAndStaysOpenWithoutAPassword()
        {
            var container = CreateContainer();
            container.AddTransient(typeof(CredentialsViewModel));
            var viewModel = (CredentialsViewModel)container.TryGetInstance(typeof(CredentialsViewModel));
            // CredentialDialogService's arguments: the initial user name and password
            viewModel.InitializeDialog(new object[] { "operator", null });

            viewModel.LoginCommand.Execute(null);
            Assert.False(viewModel.Result.IsSuccess);
            Assert.False(viewModel.CloseWindow);

            var password = new SecureString();
            password.AppendChar('x');
            viewModel.Password = password;
            viewModel.LoginCommand.Execute(null);
            Assert.True(viewModel.Result.IsSuccess);
            Assert.Equal("operator", viewModel.Result.UserName);
            Assert.Same(password, viewModel.Result.Password);
            Assert.True(viewModel.CloseWindow);
        }

        [Fact]
        public void NotificationWindow_CloseRunsTheNotificationsCloseActionAndClosesTheWindow()
        {
            var container = CreateContainer();
            var timer = new Mock<ITimerService>();
            timer.Setup(t => t.RunDelayedAction(It.IsAny<Action>(), It.IsAny<int>())).Callback((Action action, int delay) => action());
            container.AddSingleton(() => timer.Object);
            container.AddTransient(typeof(NotificationViewModel));
            var viewModel = (NotificationViewModel)container.TryGetInstance(typeof(NotificationViewModel));
            bool closedByUser = false;
            // NotificationManager.ShowNotification's argument
            viewModel.InitializeDialog(new NotificationModel { Message = "Saved.", ManualCloseAction = () => closedByUser = true });

            viewModel.CloseCommand.Execute(null);

            Assert.True(closedByUser);
            Assert.True(viewModel.Hide);
            Assert.True(viewModel.CloseWindow);
        }

        [Fact]
        public void AdapterInfoService_AnswersFromTheProcessHandlersRegisteredWithTheDriverEventsStandIn()
        {
            var container = new DIContainer();
            // as the studio's App registers it
            container.AddSingleton<IDriverEventServiceEx, DriverEventService>();
            container.AddSingleton(() => Mock.Of<IComponentDictionaryService>());
            container.AddSingleton(() => Mock.Of<IHierarchyHelperService>());
            container.AddSingleton(() => Mock.Of<IComponentInfoService>());
            var adapterInfo = container.GetInstance<AdapterInfoService>();
            var handler = new Mock<IDriverProcessHandler>();
            handler.SetupGet(h => h.InjectedProcessName).Returns("IExplore.exe");
            handler.SetupGet(h => h.IsPrimaryHandler).Returns(true);

            Assert.False(adapterInfo.UwaListeningToIe());
            container.GetInstance<IDriverEventServiceEx>().RegisterProcess(handler.Object);
            Assert.True(adapterInfo.UwaListeningToIe());
            container.GetInstance<IDriverEventServiceEx>().RemoveProcess(handler.Object);
            Assert.False(adapterInfo.UwaListeningToIe());
        }
    }
}
