/*
 * Tracks which command invoker currently owns shell commands. Whenever that invoker changes, it
 * logs the change, asks WPF to re-query command availability and raises ContextChanged. The
 * constructor subscribes the service to workspace events, so closing a workspace resets the
 * context to null; every other workspace notification is ignored.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Services
{
    [Registration(RegistrationType.Singleton, typeof(ICommandContextService))]
    public class CommandContextService : ICommandContextService, IWorkspaceEvents
    {
        public event EventHandler ContextChanged;
        public ICommandInvoker Context { get; private set; }
        private readonly ILogger mLogger;

        public CommandContextService(ILogger logger, IWorkspaceService workspaceService)
        {
            mLogger = logger;
            workspaceService.Subscription.SubscribeEvents(this);
        }

        public void ChangeContext(ICommandInvoker context)
        {
            // Comparison is by reference, so passing the current invoker again logs nothing,
            // requests no requery and raises no event.
            if (Context == context)
            {
                return;
            }
            Context = context;
            if (context == null)
            {
                mLogger.LogDebug<CommandContextService>(ShellLoggerConsts.SHELL, "Shell command invoker context is reset");
            }
            else
            {
                mLogger.LogDebug<CommandContextService>(ShellLoggerConsts.SHELL, "Shell command invoker context set to " + context.GetType().Name);
            }
            // The requery is requested before ContextChanged is raised, so command state is
            // invalidated by the time listeners react to the new context.
            UpdateCommands();
            ContextChanged?.Invoke(this, EventArgs.Empty);
        }

        public void NotifyWorkspaceOpening(string workspace)
        {
        }

        public void NotifyWorkspaceOpened(string workspace)
        {
        }

        /// <summary>
        /// Always returns true, so this service never blocks a workspace from closing.
        /// </summary>
        public bool NotifyWorkspaceClosing(string workspace)
        {
            return true;
        }

        public void NotifyWorkspaceClosingCancelled(string workspace)
        {
        }

        public void NotifyWorkspaceClosed(string workspace)
        {
            // The reset goes through ChangeContext so listeners are told about it; if no context
            // was set, the equality check makes this a no-op.
            ChangeContext(null);
        }

        public void NotifyWorkspaceRenamed(string oldWorkspace, string newWorkspace)
        {
        }

        public void NotifyWorkspaceItemAdded(string path, ItemType type)
        {
        }

        public void NotifyWorkspaceItemRenamed(string oldPath, string newPath, ItemType type)
        {
        }

        public void NotifyWorkspaceItemDeleted(string path, ItemType type)
        {
        }

        [ExcludeFromCodeCoverage]
        private void UpdateCommands()
        {
            // CommandManager.InvalidateRequerySuggested makes WPF raise RequerySuggested, so
            // commands re-evaluate CanExecute against the new context.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
