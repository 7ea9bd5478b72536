/*
 * Connects WPF routed commands to studio actions. RegisterCommands builds one binding per standard
 * or Torrovio command, all sharing CommandExecute and CommandCanExecute. Register stores those
 * bindings once per command in mCommandBindings, and CommandBindings exposes that list. When WPF
 * routes a command, the two handlers turn the command's Name into a CommandType and call Execute
 * or CanExecute. Those methods handle workspace-level commands here and pass every other type to
 * the invoker held by ICommandContextService. The constructor subscribes to the legacy unit test
 * update service, so Dispose must run to detach that handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torrovio.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.UI.Commands;
using Torrovio.Studio.Workspace;
using Torrovio.Core.Shared;

namespace Torrovio.Studio.Services
{
    [Registration(RegistrationType.Singleton)]
    public class CommandBindingService : ICommandBindingService, IDisposable
    {
        private readonly ICommandContextService mCommandContextService;
        private readonly IGlobalCommandController mGlobalCommandController;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IWorkspaceService mWorkspaceService;
        private readonly ILogger mLogger;
        private readonly IProcessService mProcessService;
        private readonly IClipboardService mClipboardService;
        private readonly ICapabilitiesService mCapabilitiesService;
        private readonly IWorkspaceAssetCapabilitiesService mWorkspaceAssetCapabilitiesService;
        private readonly IWorkspaceAssetService mWorkspaceAssetService;
        private readonly IDesignerService mDesignerService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IStateChangeService mStateChangeService;
        private readonly IProcessingIndicator mProcessingIndicator;
        private readonly IDebuggerService mDebuggerService;
        private readonly IMessageService mMessageService;
        private readonly IWorkspaceServerConnectionService mWorkspaceServerConnectionService;
        private readonly IProjectAnalysisService mProjectAnalysisService;
        private readonly IDebuggerToolsDisplayService mDebuggerToolsDisplayService;
        private readonly ILegacyUnitTestsUpdateWindowService mLegacyUnitTestsUpdateWindowService;
        /// <summary>
        /// Not readonly so Dispose can drop it after unsubscribing; a null here marks the
        /// subscription as already removed.
        /// </summary>
        private ILegacyUnitTestsUpdateService mLegacyUnitTestsUpdateService;
        /// <summary>
        /// Registered bindings, at most one per command object; Register keeps the first binding it
        /// sees for each command.
        /// </summary>
        private readonly List<CommandBinding> mCommandBindings = new List<CommandBinding>();

        public CommandBindingService(IDIContainer container)
        {
            mCommandContextService = container.GetInstance<ICommandContextService>();
            mGlobalCommandController = container.GetInstance<IGlobalCommandController>();
            mWorkspaceIndexService = container.GetInstance<IWorkspaceIndexService>();
            mWorkspaceService = container.GetInstance<IWorkspaceService>();
            mLogger = container.GetInstance<ILogger>();
            mProcessService = container.GetInstance<IProcessService>();
            mClipboardService = container.GetInstance<IClipboardService>();
            mCapabilitiesService = container.GetInstance<ICapabilitiesService>();
            mWorkspaceAssetCapabilitiesService = container.GetInstance<IWorkspaceAssetCapabilitiesService>();
            mWorkspaceAssetService = container.GetInstance<IWorkspaceAssetService>();
            mDesignerService = container.GetInstance<IDesignerService>();
            mDesignerIndexService = container.GetInstance<IDesignerIndexService>();
            mStateChangeService = container.GetInstance<IStateChangeService>();
            mProcessingIndicator = container.GetInstance<IProcessingIndicator>();
            mDebuggerService = container.GetInstance<IDebuggerService>();
            mMessageService = container.GetInstance<IMessageService>();
            mWorkspaceServerConnectionService = container.GetInstance<IWorkspaceServerConnectionService>();
            mProjectAnalysisService = container.GetInstance<IProjectAnalysisService>();
            mDebuggerToolsDisplayService = container.GetInstance<IDebuggerToolsDisplayService>();
            mLegacyUnitTestsUpdateWindowService = container.GetInstance<ILegacyUnitTestsUpdateWindowService>();

            mLegacyUnitTestsUpdateService = container.GetInstance<ILegacyUnitTestsUpdateService>();
            // Subscribing here makes the UpdateLegacyUnitTests command's visibility follow the
            // service's state from construction onward; Dispose removes the handler again.
            mLegacyUnitTestsUpdateService.StateChanged += LegacyUnitTestsUpdateService_OnStateChanged;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so callers see bindings added by later
        /// Register calls, and adding while a caller enumerates makes that enumeration throw.
        /// </summary>
        public IEnumerable<CommandBinding> CommandBindings
        {
            get { return mCommandBindings; }
        }

        public void RegisterCommands()
        {
            // Every binding shares the same two handlers, which tell commands apart only by the
            // RoutedUICommand Name. A command listed here does nothing unless CommandType has a
            // member with that exact name.
            CommandBindingCollection commandBindings = new CommandBindingCollection
            {
                new CommandBinding(ApplicationCommands.Open, CommandExecute, CommandCanExecute),
                new CommandBinding(ApplicationCommands.SelectAll, CommandExecute, CommandCanExecute),
                new CommandBinding(ApplicationCommands.Delete, CommandExecute, CommandCanExecute),
                new CommandBinding(ApplicationCommands.Cut, CommandExecute, CommandCanExecute),
                new CommandBinding(ApplicationCommands.Copy, CommandExecute, CommandCanExecute),
                new CommandBinding(ApplicationCommands.Paste, CommandExecute, CommandCanExecute),
                new CommandBinding(ApplicationCommands.Undo, CommandExecute, CommandCanExecute),
                new CommandBinding(ApplicationCommands.Redo, CommandExecute, CommandCanExecute),
                new CommandBinding(TorrovioCommands.Rename, CommandExecute, CommandCanExecute),
                new CommandBinding(TorrovioCommands.OpenFolderInFileExplorer, CommandExecute, CommandCanExecute),
                new CommandBinding(TorrovioCommands.CopyFullPath, CommandExecute, CommandCanExecute),
                new CommandBinding(TorrovioCommands.RunAnalysis, CommandExecute, CommandCanExecute),
                new CommandBinding(TorrovioCommands.DeployAsset, CommandExecute, CommandCanExecute),
                new CommandBinding(TorrovioCommands.AddAsset, CommandExecute, CommandCanExecute),
                new CommandBinding(TorrovioCommands.UpdateAsset, CommandExecute, CommandCanExecute),
                new CommandBinding(TorrovioCommands.SaveAll, CommandExecute, CommandCanExecute),
                new CommandBinding(TorrovioCommands.CloseAll, CommandExecute, CommandCanExecute),
                new CommandBinding(TorrovioCommands.CloseWorkspace, CommandExecute, CommandCanExecute),
                new CommandBinding(TorrovioCommands.UpdateLegacyUnitTests.Command, CommandExecute, CommandCanExecute)
            };

            this.Register(commandBindings);
        }

        /// <summary>
        /// Adds only bindings whose command is not yet registered, comparing command objects by
        /// reference. For example, registering a second Copy binding after RegisterCommands is
        /// ignored, so its handlers never replace the shared ones.
        /// </summary>
        public void Register(CommandBindingCollection commandBindings)
        {
            if (commandBindings == null)
            {
                throw new ArgumentNullException(nameof(commandBindings));
            }

            foreach (CommandBinding binding in commandBindings)
            {
                if (!mCommandBindings.Any(cd => binding.Command == cd.Command))
                {
                    mCommandBindings.Add(binding);
                }
            }
        }

        /// <summary>
        /// Performs workspace-level commands directly and sends any other CommandType to the
        /// current context invoker. Depending on the case, arguments is the routed command
        /// parameter read as a string path or a bool.
        /// </summary>
        public void Execute(CommandType commandType, object arguments)
        {
            switch (commandType)
            {
                case CommandType.SaveAll:
                    mDesignerService.SaveAll();
                    break;
                case CommandType.CloseAll:
                    // Hands the closing of all designers to the processing indicator together with
                    // the status message it shows.
                    mProcessingIndicator.ShowAndClear("Closing open files...", () =>
                    {
                        mDesignerService.CloseAll(true);
                    });
                    break;
                case CommandType.OpenFolderInFileExplorer:
                    // A non-string parameter becomes null through the as cast; when the call comes
                    // through WPF, CanExecute has already rejected null or blank paths.
                    mProcessService.OpenInFileExplorer(arguments as string);
                    break;
                case CommandType.CopyFullPath:
                    mClipboardService.Copy(arguments as string);
                    break;
                case CommandType.AddAsset:
                {
                    mWorkspaceAssetService.AddAsset();
                    break;
                }
                case CommandType.UpdateAsset:
                    mWorkspaceAssetService.UpdateAsset(arguments as string);
                    break;
                case CommandType.CloseWorkspace:
                {
                    // Only a boxed true asks for confirmation; null, false or any other type
                    // closes the workspace without asking. Declining the prompt returns before
                    // Close runs.
                    bool showConfirmation = arguments is bool && (bool)arguments;
                    if (showConfirmation && !mMessageService.ShowMessageConfirmation("Are you sure you want to close the project?"))
                    {
                        return;
                    }
                    mWorkspaceService.Close();
                    break;
                }
                case CommandType.RunAnalysis:
                    // The debugger tools view is shown only when the analysis dialog reports true.
                    if (mProjectAnalysisService.ShowAnalyzeDialog(arguments as string, false))
                    {
                        mDebuggerToolsDisplayService.ShowDebuggerToolsView();
                    }
                    break;
                case CommandType.UpdateLegacyUnitTests:
                    mLegacyUnitTestsUpdateWindowService.Show();
                    break;
                default:
                    // With no context invoker the command is dropped without effect; CanExecute
                    // reports false in that case, so WPF normally keeps it disabled.
                    ICommandInvoker commandInvoker = mCommandContextService.Context;
                    commandInvoker?.InvokeCommand(commandType);
                    break;
            }
        }

        /// <summary>
        /// Two global gates come first. While global commands are paused or no workspace is open,
        /// every command reports false, including those handled by the context invoker.
        /// </summary>
        public bool CanExecute(CommandType commandType, object arguments)
        {
            if(mGlobalCommandController.GlobalCommandsPaused)
            {
                return false;
            }

            if (!mWorkspaceIndexService.IsOpen())
            {
                return false;
            }

            switch (commandType)
            {
                case CommandType.SaveAll:
                    // Saving needs an open designer and an Idle shell; CloseAll below skips the
                    // Idle check, so it stays available in other shell states.
                    return mDesignerIndexService.AnyOpenDesigners() && mStateChangeService.State == ShellState.Idle;
                case CommandType.CloseAll:
                    return mDesignerIndexService.AnyOpenDesigners();
                case CommandType.OpenFolderInFileExplorer:
                case CommandType.CopyFullPath:
                {
                    string target = arguments as string;
                    // Both path commands need a non-blank string parameter that the capabilities
                    // service accepts for modification. For example, a null or whitespace
                    // parameter returns false without calling the service.
                    return !string.IsNullOrWhiteSpace(target) && mCapabilitiesService.SupportsModification(target);
                }
                case CommandType.AddAsset:
                    return mStateChangeService.State == ShellState.Idle && mWorkspaceAssetCapabilitiesService.SupportsAssets();
                // Closing the workspace, running analysis and updating legacy unit tests are each
                // blocked unless the debugger is Stopped.
                case CommandType.CloseWorkspace:
                    return mDebuggerService.State == DebuggerState.Stopped;
                case CommandType.UpdateAsset:
                    // Asset updates need asset support plus a server connection that is either
                    // live or at least configured.
                    return mWorkspaceAssetCapabilitiesService.SupportsAssets() &&
                           (mWorkspaceServerConnectionService.IsConnected || mWorkspaceServerConnectionService.IsConfigured);
                case CommandType.RunAnalysis:
                    return mDebuggerService.State == DebuggerState.Stopped;
                case CommandType.UpdateLegacyUnitTests:
                    return mDebuggerService.State == DebuggerState.Stopped;
                default:
                    ICommandInvoker commandInvoker = mCommandContextService.Context;
                    // Without a context invoker every unlisted command is disabled; otherwise the
                    // invoker decides for each command.
                    return commandInvoker != null && commandInvoker.IsCommandSupported(commandType);
            }
        }

        /// <summary>
        /// This WPF CanExecute handler is shared by all bindings. It resolves the command's
        /// CommandType from its Name and stores CanExecute's answer on the event args. Exceptions
        /// are logged and swallowed, which leaves CanExecute at its default of false.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void CommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // While global commands are paused, the query keeps routing past this binding so
                // an element further up the tree can still answer it.
                e.ContinueRouting = mGlobalCommandController.GlobalCommandsPaused;

                if (!(e?.Command is RoutedUICommand command))
                {
                    e.CanExecute = false;
                    return;
                }

                // This Enum.TryParse overload is case-sensitive, so the command Name must match a
                // CommandType member exactly; an unmatched name disables the command.
                if (!Enum.TryParse(command.Name, out CommandType commandType))
                {
                    e.CanExecute = false;
                    return;
                }

                e.CanExecute = this.CanExecute(commandType, e.Parameter);
            }
            catch (Exception ex)
            {
                mLogger.LogError<CommandBindingService>(ShellLoggerConsts.SHELL, ex, ex.Message);
            }
        }

        /// <summary>
        /// This WPF Executed handler is shared by all bindings. It maps the command Name to a
        /// CommandType as the CanExecute handler does, then runs Execute with the command
        /// parameter. Unknown commands are ignored, and exceptions are logged rather than rethrown.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void CommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (!(e?.Command is RoutedUICommand command))
                {
                    return;
                }

                if (!Enum.TryParse(command.Name, out CommandType commandType))
                {
                    return;
                }

                this.Execute(commandType, e.Parameter);
            }
            catch (Exception ex)
            {
                mLogger.LogError<CommandBindingService>(ShellLoggerConsts.SHELL, ex, ex.Message);
            }
        }

        /// <summary>
        /// Shows the UpdateLegacyUnitTests command when the service reports true and collapses it
        /// otherwise, by setting the visibility held on that command definition.
        /// </summary>
        private void LegacyUnitTestsUpdateService_OnStateChanged(object sender, bool isLegacyUnitTest)
        {
            TorrovioCommands.UpdateLegacyUnitTests.CommandVisibility = isLegacyUnitTest ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Detaches the StateChanged handler so the update service stops calling into this
        /// instance; nulling the field turns a second Dispose into a no-op.
        /// </summary>
        public void Dispose()
        {
            if (mLegacyUnitTestsUpdateService != null)
            {
                mLegacyUnitTestsUpdateService.StateChanged -= LegacyUnitTestsUpdateService_OnStateChanged;
                mLegacyUnitTestsUpdateService = null;
            }
        }
    }
}
