/*
 * A designer menu command service that builds and shows its own context menu, and routes Delete to
 * a separate invoker. On the first ShowContextMenu call it fetches and caches the verb provider,
 * host, selection, capabilities and workspace index services. A menu appears only when all five
 * services exist, the primary selection is a Control, and the root component's file supports
 * modification. The menu lists this service's own verbs, then a separator, then the provider's
 * verbs. Each item either routes through GlobalInvoke or calls its verb directly.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;

using RaltaRix.Design;

using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.Plugin.DesignerServices
{
    [ExcludeFromCodeCoverage]
    public class DesignerMenuCommandService : MenuCommandService
    {
        #region Fields

        private IDesignerContextMenuVerbProvider mDesignerContextMenuVerbProvider;
        private IDesignerHost mDesignerHost;
        private ISelectionService mSelectionService;
        private ICapabilitiesService mCapabilitiesService;
        private IWorkspaceIndexService mWorkspaceIndexService;
        private IDeleteCommandInvoker mDeleteCommandInvoker;

        /// <summary>
        /// Set before the lookups run, so services are fetched only once. A service missing on the
        /// first call stays null, and every later call returns early.
        /// </summary>
        private bool mInitialized;

        #endregion

        #region Constructors

        public DesignerMenuCommandService(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        #endregion

        #region Methods

        public override void ShowContextMenu(CommandID menuID, int x, int y)
        {
            if (!mInitialized)
            {
                this.mInitialized = true;

                this.mDesignerContextMenuVerbProvider = this.GetService(typeof(IDesignerContextMenuVerbProvider))
                    as IDesignerContextMenuVerbProvider;

                this.mDesignerHost = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
                this.mSelectionService = this.GetService(typeof(ISelectionService)) as ISelectionService;
                this.mCapabilitiesService = this.GetService(typeof(ICapabilitiesService)) as ICapabilitiesService;
                this.mWorkspaceIndexService = this.GetService(typeof(IWorkspaceIndexService)) as IWorkspaceIndexService;
            }

            // Context menu service can't be loaded, or no host, or no selection service
            if ((this.mDesignerContextMenuVerbProvider == null)
                || (this.mDesignerHost == null)
                || (this.mSelectionService == null)
                || (this.mCapabilitiesService == null)
                || (this.mWorkspaceIndexService == null))
            {
                return;
            }

            if (this.mSelectionService.PrimarySelection == null || !(this.mSelectionService.PrimarySelection is Control))
            {
                // Nothing selected (or not a UI element)
                return;
            }

            // The root is cast directly, so a root component that is not an IDesignComponent
            // throws. Its UniqueId finds the workspace file whose path decides whether editing is
            // allowed.
            var component = (IDesignComponent)this.mDesignerHost.RootComponent;
            var file = this.mWorkspaceIndexService.GetFileById(component.UniqueId.ToString());
            if (!this.mCapabilitiesService.SupportsModification(file.Path))
            {
                // Can't make changes to this file at this time
                return;
            }

            // The second argument tells the provider whether the right-clicked selection is the
            // root component itself.
            var verbs =
                mDesignerContextMenuVerbProvider.GetVerbs
                    (mDesignerHost, mDesignerHost.RootComponent == mSelectionService.PrimarySelection);

            // A null provider result counts as zero. For example, no provider verbs and no verbs
            // of this service give 0, and no menu is shown.
            var count = (verbs?.Count() ?? 0) + this.Verbs.Count;

            if (count == 0)
            {
                return;
            }

            var contextMenu = new ContextMenuStrip();

            this.Verbs.Cast<DesignerVerb>().ForEach(
                v =>
                {
                    var item = CreateItem(v);
                    contextMenu.Items.Add(item);
                },
                false);

            // The separator is added only when both groups have items. For example, 2 own verbs
            // and 3 provider verbs give 6 items: 2, the separator, then 3.
            if (this.Verbs.Count > 0 && (verbs != null) && (verbs.Count() > 0))
            {
                contextMenu.Items.Add(CreateItem(null));
            }

            verbs?.ForEach(
                v =>
                {
                    var item = CreateItem(v);
                    contextMenu.Items.Add(item);
                },
                false);

            // The menu is placed at offset (10, 10) within the selected control.
            contextMenu.Show(this.mSelectionService.PrimarySelection as Control, new System.Drawing.Point(10, 10));
        }

        public override bool GlobalInvoke(CommandID commandID)
        {
            // Delete is always handled here, not by the base class. The invoker is fetched once,
            // cached, and true is returned after it runs.
            if (commandID == StandardCommands.Delete)
            {
                if (mDeleteCommandInvoker == null)
                {
                    mDeleteCommandInvoker = GetService(typeof(IDeleteCommandInvoker)) as IDeleteCommandInvoker;
                }

                this.mDeleteCommandInvoker.InvokeDelete();

                return true;
            }

            return base.GlobalInvoke(commandID);
        }

        private ToolStripItem CreateItem(DesignerVerb verb)
        {
            ToolStripItem item;
            // A null verb or one with empty text becomes a separator. ShowContextMenu passes null
            // to get the divider between groups.
            if ((verb == null) || string.IsNullOrEmpty(verb.Text))
            {
                item = new ToolStripSeparator();
            }
            else
            {
                var menuItem = new ToolStripMenuItem();
                menuItem.Enabled = verb.Enabled;
                menuItem.Visible = verb.Visible;
                menuItem.Text = verb.Text;
                item = menuItem;

                // Verbs whose command ID is at or below VerbLast's ID are dispatched through
                // GlobalInvoke, so Delete reaches the delete invoker. Higher IDs call the verb's
                // own Invoke.
                if (verb.CommandID.ID <= StandardCommands.VerbLast.ID)
                {
                    item.Click += (s, e) => this.GlobalInvoke(verb.CommandID);
                }
                else
                {
                    item.Click += (s, e) => verb.Invoke();
                }
            }

            return item;
        }

        #endregion
    }
}
