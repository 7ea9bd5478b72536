/*
 * Links design surfaces to the native control explorer. When a design component finishes loading,
 * its selection service and design surface are recorded under the component's unique id. Selecting
 * an adapter control whose target is an IControlTarget then pushes that target into the explorer.
 * Handlers are detached when the surface unloads or the designer closes, and the explorer is
 * hidden when the workspace closes. Initialize must run at startup for any of this to be
 * subscribed, and every access to mDesignerServices locks on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Torrovio.RaltaRix;
using RaltaRix.ExpressTranslators.Design.Services;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Targets;
using Torrovio.RaltaRix.Design;
using Torrovio.Studio.Shared;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Shared;
using RaltaRix.Utils.Extensions;
using System.Linq;

namespace Torrovio.ExpressTranslators.Design
{
    [Service(typeof(IExpressTranslatorToolsController), ServiceType.Singleton, SupportedContainers.Studio)]
    public class ExpressTranslatorToolsController : IExpressTranslatorToolsController, IStartupInitialization
    {
        private readonly IDesignComponentLoader mDesignComponentLoader;
        private readonly INativeControlExplorerService mNativeControlExplorerService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly ILogger mLogger;
        /// <summary>
        /// Entries are keyed by the component's UniqueId as a string. DesignerClosed looks entries
        /// up by the closed file's Id, so the two keys must agree for cleanup to find the entry.
        /// </summary>
        private readonly Dictionary<string, DesignerInfo> mDesignerServices = new Dictionary<string, DesignerInfo>();

        public ExpressTranslatorToolsController(
            IDesignComponentLoader designComponentLoader,
            INativeControlExplorerService nativeControlExplorerService,
            IDesignerIndexService designerIndexService,
            IWorkspaceIndexService workspaceIndexService,
            ILogger logger)
        {
            this.mDesignComponentLoader = designComponentLoader;
            this.mNativeControlExplorerService = nativeControlExplorerService;
            this.mDesignerIndexService = designerIndexService;
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mLogger = logger;
        }

        /// <summary>
        /// This class never removes these three subscriptions, so the singleton keeps listening for
        /// the life of the container.
        /// </summary>
        public void Initialize()
        {
            this.mDesignComponentLoader.Initialized += this.DesignComponentLoader_Initialized;
            this.mDesignerIndexService.DesignerClosed += this.DesignerIndexService_DesignerClosed;
            this.mWorkspaceIndexService.Closed += this.WorkspaceIndexService_Closed;
        }

        public void ShowNativeControlExplorer()
        {
            this.mNativeControlExplorerService.Show();
        }

        public void HideNativeControlExplorer()
        {
            this.mNativeControlExplorerService.Hide();
        }

        private void WorkspaceIndexService_Closed(object sender, EventArgs e)
        {
            this.HideNativeControlExplorer();
        }

        private void DesignComponentLoader_Initialized(object sender, global::RaltaRix.Design.DesignComponentEventArgs e)
        {
            // Type-info loads are ignored; only real design components are tracked.
            if (e.IsTypeInfo) return;

            lock (this.mDesignerServices)
            {
                // A second Initialized event for an id already tracked is logged and ignored, so
                // handlers are never attached twice.
                if (this.mDesignerServices.TryGetValue(e.DesignComponent.UniqueId.ToString(), out var info))
                {
                    this.mLogger.LogWarning<ExpressTranslatorToolsController>(StudioLoggerConsts.EXPRESS_TRANSLATORS, $"Received {nameof(IDesignComponentLoader.Initialized)} event but is already listening to that Selection Service.  Id: {e.DesignComponent.UniqueId}");
                    return;
                }

                // The selection handler feeds the explorer. The unloading handler lets the
                // selection subscription be dropped before the designer closes.
                var selectionService = e.DesignComponent.Site.GetService<ISelectionService>(true);
                selectionService.SelectionChanged += this.OnSelectionChanged;

                var designSurface = e.DesignComponent.Site.GetService<DesignSurface>(true);
                designSurface.Unloading += this.OnDesignSurfaceUnloading;

                this.mDesignerServices.Add(e.DesignComponent.UniqueId.ToString(), new DesignerInfo()
                {
                    SelectionService = selectionService,
                    DesignSurface = designSurface
                });
            }
        }

        private void DesignerIndexService_DesignerClosed(object sender, DesignerClosedFileInformationEventArgs e)
        {
            lock (this.mDesignerServices)
            {
                // Only Design-type files are handled. A null FileInfo also returns here, because
                // the null-conditional comparison yields null.
                if (e.FileInfo?.Type != Torrovio.Core.Shared.DesignerType.Design)
                {
                    return;
                }

                if (!this.mDesignerServices.TryGetValue(e.FileInfo.Id, out var info))
                {
                    this.mLogger.LogWarning<ExpressTranslatorToolsController>(StudioLoggerConsts.EXPRESS_TRANSLATORS, $"Received {nameof(IDesignComponentLoader.Initialized)} event but is already listening to that Selection Service.  File: {e.FileInfo.Path}");
                    return;
                }

                // SelectionService is null if the surface has already unloaded. The surface
                // handler is still detached and the entry removed.
                if (info.SelectionService != null)
                {
                    info.SelectionService.SelectionChanged -= this.OnSelectionChanged;
                }
                info.DesignSurface.Unloading -= this.OnDesignSurfaceUnloading;
                this.mDesignerServices.Remove(e.FileInfo.Id);
            }
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            var selectionService = (ISelectionService)sender;
            // Only a primary selection that is an adapter IControl with an IControlTarget updates
            // the explorer. Any other selection leaves the explorer showing the previous control.
            if (selectionService.PrimarySelection is global::RaltaRix.Adapters.IControl ospanControl)
            {
                if (ospanControl.Target is IControlTarget controlTarget)
                {
                    this.mNativeControlExplorerService.SetControl(controlTarget);
                }
            }
        }

        private void OnDesignSurfaceUnloading(object sender, EventArgs e)
        {
            // The entry is found by comparing design surface references, since the unloading event
            // carries no id.
            var designSurface = sender as DesignSurface;

            lock (this.mDesignerServices)
            {
                var info = this.mDesignerServices.Values.FirstOrDefault(v => v.DesignSurface == designSurface);
                if (info != null && info.SelectionService != null)
                {
                    var selectionService = info.SelectionService;
                    selectionService.SelectionChanged -= this.OnSelectionChanged;
                    // Clearing SelectionService keeps the entry, so a later DesignerClosed still
                    // finds it, skips the selection step and removes it.
                    info.SelectionService = null;
                }
            }
        }

        /// <summary>
        /// Per-designer record of the subscribed services, kept so the same instances can be
        /// unsubscribed later.
        /// </summary>
        private class DesignerInfo
        {
            public ISelectionService SelectionService { get; set; }

            public DesignSurface DesignSurface { get; set; }
        }
    }
}
