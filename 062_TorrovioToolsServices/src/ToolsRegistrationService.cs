/*
 * Prepares a dependency container for a console tool in three stages. First it fills in, stubs or
 * nulls the UI, window, robotics and debugger services a tool cannot use. Then it runs the shared
 * base registration, and finally it starts diagnostics and adds the console services. The order
 * matters: the tool-specific entries must exist before ResolveDependencies and the base
 * registration run, and the logger can only be read back after the base registration has finished.
 * The type argument is passed straight to the shared base class.
 */
using System.Reflection;

using IProcessingIndicator = Torrovio.Core.Shared.Services.IProcessingIndicator;

namespace Torrovio.Tools.Services
{
    /// <summary>
    /// Registers the services required by the tools on top of the shared registration.
    /// </summary>
    /// <typeparam name="T">The type of the settings service.</typeparam>
    public class ToolsRegistrationService<T> : Torrovio.Core.Shared.Services.RegistrationService<T>
        where T : new()
    {
        public ToolsRegistrationService(Torrovio.Shared.IDIContainer container) : base(container)
        {

        }

        public override void RegisterRequiredServices(params Assembly[] assemblies)
        {
            Container.StubSingleton<IProcessingIndicator>();
            // The WPF UI, dialog and main window services that the container load and the base registration
            // register cannot load where WPF is missing (Mono): there a do-nothing UI service answers and no
            // dialog or main window service stands (the tools show none); elsewhere those registrations
            // replace them. A console tool has no UI thread: what the services would run on it is not run.
            Container.StubSingleton<System.Windows.Forms.Design.IUIService>();
            // These factories return null, so any code resolving the dialog or main window service
            // gets null and has to handle it.
            Container.AddSingleton<Torrovio.Core.Shared.Services.IDialogService>(() => null, false);
            Container.AddSingleton<Torrovio.Core.Shared.Services.IMainWindowService>(() => null, false);
            Container.StubSingleton<Torrovio.Shared.IUIThreadInvoker>();
            Container.StubSingleton<Torrovio.Shared.IApplicationUIService>();
            // Nor notifications: the notification windows (WPF) are not shown.
            Container.StubSingleton<Torrovio.Core.UI.Services.INotificationMessageService>();
            // The runtime container factory takes these host services: messages go to the console; a tool has
            // no windows to manage and runs no robot (the runtime works without robotic components).
            Container.AddSingleton<Torrovio.Shared.IMessageService, ConsoleMessageService>();
            Container.AddSingleton<Torrovio.Core.Shared.Services.IWindowManagementService>(() => null, false);
            Container.AddSingleton<global::RaltaRix.Robotics.IRoboticComponentService>(() => null, false);
            // Nor does it debug automations: the studio's debugger, the default of the design side's debugger mux, does nothing.
            Container.StubSingleton<Torrovio.Studio.Debugging.Services.IStandardAutomationDebugger>();
            // A tool's container is the tools' (its [Service] mark names no container: the studio's and the runtime's have their own).
            Container.AddTransient<Torrovio.RaltaRix.Services.IContainerTypeService, ToolsContainerTypeService>();

            Container.ResolveDependencies();

            base.RegisterRequiredServices(assemblies);

            // The logger is read from the container only after the base registration, so it is
            // whatever the container holds once the shared registrations are done.
            Torrovio.Shared.ILogger logger = ((Torrovio.Shared.IDIProvider)Container).GetInstance<Torrovio.Shared.ILogger>();

            global::RaltaRix.Diagnostics.Diagnostic.Initialize(logger);

            // Registered last. ConsoleLogger's constructor takes an ILogger and an IConsoleWriter,
            // so the writer is added alongside it, and both are singletons shared by every
            // consumer.
            Container.AddSingleton<IConsoleWriter, ConsoleWriter>();
            Container.AddSingleton<IConsoleLogger, ConsoleLogger>();
        }

        public override bool RegisterPlugin(out string error)
        {
            // Always returns false and sets error to null, whatever state the container is in.
            error = null;

            return false;
        }
    }
}
