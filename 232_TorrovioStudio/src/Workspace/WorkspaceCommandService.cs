using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Models;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.UI.Windows;
using Torrovio.Studio.ViewModels;
using Torrovio.Studio.Workspace.Models;

namespace Torrovio.Studio.Workspace {
    /// <summary>
    /// Provides the commands for opening, renaming and deleting workspace items.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class WorkspaceCommandService : IWorkspaceCommandService {
        private readonly ICapabilitiesService mCapabilitiesService;
        private readonly IDesignerService mDesignerService;
        private readonly IWorkspaceService mWorkspaceService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IDebuggerService mDebuggerService;
        private readonly IDialogService mDialogService;
        private readonly IWorkspaceSpecialPathService mWorkspaceSpecialPathService;

        /// <summary>
        /// Constructs a new instance of the <see cref="WorkspaceCommandService"/> class.
        /// </summary>
        /// <param name="capabilitiesService">Used to manage the query and determine capabilties on workspace item type.</param>
        /// <param name="designerService">Used to open designers.</param>
        /// <param name="workspaceService">Provides the workspace.</param>
        /// <param name="workspaceIndexService">The workspace service for getting active workspace.</param>
        /// <param name="debuggerService">The debugger service.</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="workspaceSpecialPathService">Used to provide information about the workspaces' special paths (if any).</param>
        public WorkspaceCommandService(ICapabilitiesService capabilitiesService, IDesignerService designerService, IWorkspaceService workspaceService, IWorkspaceIndexService workspaceIndexService, IDebuggerService debuggerService, IDialogService dialogService, IWorkspaceSpecialPathService workspaceSpecialPathService) {
            this.mCapabilitiesService = capabilitiesService;
            this.mDesignerService = designerService;
            this.mWorkspaceService = workspaceService;
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mDebuggerService = debuggerService;
            this.mDialogService = dialogService;
            this.mWorkspaceSpecialPathService = workspaceSpecialPathService;
        }

        /// <inheritdoc />
        public bool CanOpen(IWorkspaceItem item) {
            // With no workspace open nothing can be opened, whatever item is passed in.
            if (!this.mWorkspaceIndexService.IsOpen()) {
                return false;
            }

            // Every test must pass: a real file of a known type, with a designer for that path,
            // and the designer service willing to open it now.
            return item != null && item.IsFile && item.FileType != Capabilities.FileType.Unknown && this.mCapabilitiesService.SupportsDesigner(item.Path) && this.mDesignerService.CanOpen(item.Path);
        }

        /// <inheritdoc />
        public bool CanOpen() {
            return this.CanOpen(this.mWorkspaceService.SelectedItem);
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "(bug) Known issue.")]
        public bool CanDelete() {
            // With no debugger service every delete is allowed, and none of the checks below run.
            if (this.mDebuggerService == null) {
                // Core only.
                return true;
            }

            // Does not support deleting when debugging.
            if (this.mDebuggerService.State != DebuggerState.Stopped) {
                return false;
            }

            // Does not support rules/text-files or invalid selections.
            if (this.mWorkspaceService.SelectedItem == null || this.mWorkspaceService.SelectedItem.FileType < Capabilities.FileType.Rule) {
                return false;
            }

            // Does not support deleting the workspace file.
            if (!this.mCapabilitiesService.SupportsDelete(this.mWorkspaceService.SelectedItem.Path)) {
                return false;
            }

            // Does not support deleting the special path file (such as Data.Model.js, Integration.json, Logical.Model.js, Model.Config.js, Rules.Model.js, Studio.UserData.json, Widgets.Model.js etc,).
            if (!this.mWorkspaceSpecialPathService.SupportsDelete(this.mWorkspaceService.SelectedItem.Path)) {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "(bug) Known issue.")]
        public bool CanRename() {
            // Mirrors CanDelete: with no debugger service every rename is allowed and the checks
            // below are skipped.
            if (this.mDebuggerService == null) {
                // Core only.
                return true;
            }

            // Does not support renaming when debugging.
            if (this.mDebuggerService.State != DebuggerState.Stopped) {
                return false;
            }

            // Does not support rules/text-files or invalid selections.
            if (this.mWorkspaceService.SelectedItem == null || this.mWorkspaceService.SelectedItem.FileType < Capabilities.FileType.Rule) {
                return false;
            }

            // Does not support renaming the workspace file.
            if (!this.mCapabilitiesService.SupportsRename(this.mWorkspaceService.SelectedItem.Path)) {
                return false;
            }

            // Does not support renaming the children inside the special path file (such as Data.Model.js, Integration.json, Logical.Model.js, Model.Config.js, Rules.Model.js, Studio.UserData.json, Widgets.Model.js etc,).
            if (!this.mWorkspaceSpecialPathService.SupportsChildrenRename(this.mWorkspaceService.SelectedItem.Path)) {
                return false;
            }

            // Does not support renaming the special path file itself (such as Data.Model.js, Integration.json, Logical.Model.js, Model.Config.js, Rules.Model.js, Studio.UserData.json, Widgets.Model.js etc,).
            if (this.mWorkspaceSpecialPathService.IsSpecialPath(this.mWorkspaceService.SelectedItem.Path)) {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public bool Open(IWorkspaceItem item) {
            if (item == null) {
                return false;
            }

            // The true argument is passed on every open; this overload and the one below differ
            // only in where the item comes from.
            return this.mDesignerService.Open(item.Path, true);
        }

        /// <inheritdoc />
        public bool Open() {
            var path = this.mWorkspaceService.SelectedItem?.Path;
            if (string.IsNullOrEmpty(path)) {
                return false;
            }
            return this.mDesignerService.Open(path, true);
        }

        /// <inheritdoc />
        public bool Delete() {
            // Only WorkspaceItemModel items can be removed; any other IWorkspaceItem, or no
            // selection, returns false and nothing changes.
            var rule = this.mWorkspaceService.SelectedItem as WorkspaceItemModel;
            if (rule == null) {
                return false;
            }
            
            this.mWorkspaceService.RemoveItem(rule);
            // Command states depend on the selection, so after a removal WPF is asked to query
            // CanExecute again.
            this.UpdateCommands();
            return true;
        }

        /// <inheritdoc />
        public bool Rename() {
            var rule = this.mWorkspaceService.SelectedItem as WorkspaceItemModel;
            if (rule == null) {
                return false;
            }

            // Path and type are read before the dialog opens; the dialog gets these values, not
            // the item itself.
            var oldPath = this.mWorkspaceService.SelectedItem.ImmutablePath;
            var oldType = this.mWorkspaceService.SelectedItem.ImmutableItemType;
            // Items with no Info pass a null ID to the rename window.
            var oldId = rule.Info?.Id;

            // Show the window to pick a new name.
            var newPath = this.mDialogService.ShowDialog<RenameFileWindow, string>(new object[] { oldPath, oldType, oldId });

            // User cancelled?
            if (string.IsNullOrWhiteSpace(newPath) || oldPath.Equals(newPath, System.StringComparison.OrdinalIgnoreCase)) {
                return false;
            }

            this.mWorkspaceService.RenameItem(rule, newPath);
            return true;
        }

        /// <summary>
        /// Invokes the <see cref="CommandManager.InvalidateRequerySuggested"/> method.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void UpdateCommands() {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
