/*
 * Holds the command invoker that receives every command the binding service does not handle
 * itself. ChangeContext swaps the invoker, logs the change, asks the command manager to refresh
 * commands and raises ContextChanged, in that order, so refreshed CanExecute queries already see
 * the new invoker. It listens to workspace events only to clear the context when a workspace
 * closes.
 */
using System;
using Torrovio.Shared;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Services
{
    [Registration(RegistrationType.Singleton, typeof(ICommandContextService))]
    public class CommandContextService : ICommandContextService, IWorkspaceEvents
    {
        private readonly ILogger mLogger;
        private readonly ICommandManagerService mCommandManagerService;

        public CommandContextService(ILogger logger, IWorkspaceService workspaceService, ICommandManagerService commandManagerService)
        {
            this.mLogger = logger;
            this.mCommandManagerService = commandManagerService;

            // Subscribing in the constructor means the context is cleared on every workspace close
            // for as long as this instance lives.
            workspaceService.Subscription.SubscribeEvents(this);
        }

        public event EventHandler ContextChanged;

        public ICommandInvoker Context { get; private set; }

        public void ChangeContext(ICommandInvoker context)
        {
            // Setting the same invoker again returns early, so no refresh or ContextChanged event
            // fires; passing null twice is likewise a no-op.
            if (this.Context == context)
            {
                return;
            }

            this.Context = context;
            if (context == null)
            {
                this.mLogger.LogDebug<CommandContextService>(ShellLoggerConsts.SHELL, "Shell command invoker context is reset");
            }
            else
            {
                this.mLogger.LogDebug<CommandContextService>(ShellLoggerConsts.SHELL, "Shell command invoker context set to " + context.GetType().Name);
            }
            
            mCommandManagerService.RefreshCommands();
            ContextChanged?.Invoke(this, EventArgs.Empty);
        }

        public void NotifyWorkspaceOpening(string workspace)
        {

        }

        public void NotifyWorkspaceOpened(string workspace)
        {
            
        }

        /// <summary>
        /// Always lets the workspace close; this service never vetoes it.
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
            // Resetting to null makes every command forwarded to the invoker report that it cannot
            // execute until a new context is set.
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
    }
}
