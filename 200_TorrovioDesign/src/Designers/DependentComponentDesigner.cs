/*
 * Base designer for components tied to a separate file and designer, which subclasses describe
 * through GetFileInformation. Initialize fetches the component info and designer index services
 * and subscribes to save, closing and component-removing events; Dispose drops the services and
 * unsubscribes, so the two must pair. When the parent designer, matched by Id.ParentId, is saved
 * or closed, the dependent designer is saved if dirty, and on close it is also closed. Removing
 * the component saves and closes its designer; the removal is stopped with
 * OperationCanceledException if closing fails or OnRemoving refuses.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using JetBrains.Annotations;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
#nullable enable

namespace Torrovio.Design.Designers
{    public abstract class DependentComponentDesigner : ComponentDesigner
    {
        /// <summary>
        /// Kept so Dispose can unsubscribe from the same instance it subscribed to.
        /// </summary>
        private IComponentChangeService? mComponentChangeService;
        /// <summary>
        /// Cached unique id, filled lazily by the Id property.
        /// </summary>
        private ComponentIdentity? mId;

        /// <summary>
        /// The save handler passes true for addIfMissing, while the closing and removal handlers
        /// pass false.
        /// </summary>
        protected internal abstract FileInformation? GetFileInformation(bool addIfMissing);

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // Services come from the component's site, which exists only after base initialization
            // has set Component.
            ComponentInfoService = Component.Site.GetService<IComponentInfoService>(true);
            DesignerIndexService = Component.Site.GetService<IDesignerIndexService>(true);
            DesignerIndexService.DesignerSaved += DesignerIndexService_DesignerSaved;
            DesignerIndexService.DesignerClosing += DesignerIndexService_DesignerClosing;
            mComponentChangeService = Component.Site.GetService<IComponentChangeService>(true);
            mComponentChangeService.ComponentRemoving += ComponentChangeService_ComponentRemoving;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ComponentInfoService = null;
                if (DesignerIndexService != null)
                {
                    DesignerIndexService.DesignerSaved -= DesignerIndexService_DesignerSaved;
                    DesignerIndexService.DesignerClosing -= DesignerIndexService_DesignerClosing;
                    DesignerIndexService = null;
                }
                if (mComponentChangeService != null)
                {
                    mComponentChangeService.ComponentRemoving -= ComponentChangeService_ComponentRemoving;
                    mComponentChangeService = null;
                }
            }

            base.Dispose(disposing);
        }

        protected internal Studio.Shared.IDesignerIndexService? DesignerIndexService { get; private set; }

        protected internal ComponentIdentity Id
        {
            get
            {
                // The lookup is retried on each access while the id is null or empty; once a
                // non-empty id is obtained it is cached.
                if (ComponentIdentity.IsNullOrEmpty(mId))
                {
                    mId = ComponentInfoService?.GetUniqueId(Component);
                }

                return mId!;
            }
        }

        protected internal bool IsReadOnly
        {
            get
            {
                // A component without an id counts as editable; otherwise read-only state comes
                // from the designer identified by its parent id.
                if (ComponentIdentity.IsNullOrEmpty(Id)) return false;

                return DesignerIndexService!.IsDesignerReadOnly(Id.ParentId!.ToString());
            }
        }

        protected internal IComponentInfoService? ComponentInfoService { get; private set; }

        protected DependentComponentDesigner()
        {
        }

        /// <summary>
        /// Called after a save of another designer whose file path matches this component's file;
        /// it does nothing by default.
        /// </summary>
        protected internal virtual void OnSaved(string path)
        {
        }

        /// <summary>
        /// Called during removal; returning false cancels the removal with
        /// OperationCanceledException.
        /// </summary>
        protected internal virtual bool OnRemoving(string path)
        {
            return true;
        }

        private void DesignerIndexService_DesignerSaved(object? sender, FileInformationEventArgs e)
        {
            // Read-only components skip all save handling.
            if (IsReadOnly) return;

            var info = GetFileInformation(true);
            if (info == null) return;

            /*
             *  If the saved item is the X-Ray parent, save its corresponding designer
             *  
             * */

            if (e.FileInfo!.Id == Id.ParentId!.ToString())
            {
                // Only an open, dirty dependent designer is saved, so saving the parent never
                // opens or rewrites a clean one.
                if (DesignerIndexService!.IsDesignerOpen(info.Id!) && DesignerIndexService.IsDesignerDirty(info.Id!))
                {
                    DesignerIndexService.SaveDesigner(info.Id!);
                }
            }
            /*
             *  The item is something other than the X-Ray parent, look for a file with the same file path
             * 
             * */
            else if (string.Compare(e.FileInfo!.Path, info.Path, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Paths are compared ordinally and ignoring case, so "C:\A.txt" and "c:\a.txt"
                // count as the same file.
                OnSaved(info.Path!);
            }
        }

        private void DesignerIndexService_DesignerClosing(object? sender, FileInformationEventArgs e)
        {
            // Closing never asks for missing file information to be added; a dependent without any
            // is left alone.
            var info = GetFileInformation(false);
            if (info == null) return;

            /*
             *  If the closed item is the X-Ray parent, save/close its corresponding designer
             *  
             * */
            if (e.FileInfo!.Id == Id.ParentId!.ToString())
            {
                // Dirty changes are saved before the dependent designer is closed; the close
                // result is ignored here, unlike on removal.
                if (DesignerIndexService!.IsDesignerOpen(info.Id!))
                {
                    if (DesignerIndexService.IsDesignerDirty(info.Id!))
                    {
                        DesignerIndexService.SaveDesigner(info.Id!);
                    }

                    DesignerIndexService.CloseDesigner(info.Id!);
                }
            }
        }

        private void ComponentChangeService_ComponentRemoving(object? sender, ComponentEventArgs e)
        {
            // The removing event fires for any component in the container, so only this designer's
            // own component is handled.
            if (Component != e.Component) return;

            var info = GetFileInformation(false);
            if (info == null) return;

            if (DesignerIndexService!.IsDesignerOpen(info.Id!))
            {
                if (DesignerIndexService.IsDesignerDirty(info.Id!))
                {
                    DesignerIndexService.SaveDesigner(info.Id!);
                }

                // If the designer will not close, the removal is cancelled by throwing, with the
                // file path in the message.
                if (!DesignerIndexService.CloseDesigner(info.Id!))
                {
                    throw new OperationCanceledException("Designer cannot be closed: " + info.Path!);
                }
            }

            // OnRemoving is consulted even when no designer is open for the file.
            if (!OnRemoving(info.Path!)) throw new OperationCanceledException();
        }
    }
}
