/*
 * Design-time designer for a DocumentType: its one verb hands editing to the parent PdfConnector's
 * designer, undo re-attaches a re-added document type to its connector, and removal is intercepted
 * to warn about dependent automations. Initialize must run first, since it reads every service
 * from the component's site and subscribes to ComponentRemoving; Dispose unsubscribes and clears
 * those references. On removal of this document type, the text from DependencyHelper is shown, and
 * if the user declines, a DeleteAbortedException is thrown to cancel the delete.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Pdf.PdfConnector.Design
{
    public class DocumentTypeDesigner : ComponentDesigner, IPostUndo
    {
        private DocumentType mDocumentType = null;
        private IDesignerHost mDesignerHost = null;
        private IDesignerShell mDesignerShell = null;
        private IComponentChangeService mComponentChangeService = null;
        private IConnectableIndexService mConnectableIndexService = null;
        /// <summary>
        /// Site name of the host's root component, passed to DependencyHelper so the root is never
        /// listed as a dependent.
        /// </summary>
        private string mHostName = null;

        #region Designer

        public override DesignerVerbCollection Verbs
        {
            get
            {
                // The shell is null before Initialize and after Dispose, so no verbs are offered
                // then.
                if (mDesignerShell == null)
                    return null;

                var verbs = new DesignerVerbCollection();
                verbs.Add(new DesignerVerb("Modify &Document Type", new EventHandler(ModifyDocumentType)));
                return verbs;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mDesignerShell = null;
                mDesignerHost = null;
                mConnectableIndexService = null;

                // Unsubscribing stops a disposed designer from reacting to later removals in the
                // same host.
                if (mComponentChangeService != null)
                {
                    mComponentChangeService.ComponentRemoving -= MComponentChangeService_ComponentRemoving;

                    mComponentChangeService = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the designer with the specified component.
        /// </summary>
        /// <param name="component">The component to edit.</param>
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);

            // Any component that is not a DocumentType is rejected here, so the rest of the
            // designer can assume mDocumentType is set.
            mDocumentType = component as DocumentType;
            if (mDocumentType == null)
                throw new NullReferenceException($"Component {component} is not a {typeof(DocumentType)}.");

            mDesignerShell = mDocumentType.Site.GetService<IDesignerShell>(true);
            mDesignerHost = mDocumentType.Site.GetService<IDesignerHost>(true);
            mConnectableIndexService = mDocumentType.Site.GetService<IConnectableIndexService>(true);
            mComponentChangeService = mDocumentType.Site.GetService<IComponentChangeService>(true);
            mComponentChangeService.ComponentRemoving += MComponentChangeService_ComponentRemoving;
            var host = mDocumentType.Site.GetService<IDesignerHost>(true);
            mHostName = host.RootComponent.Site.Name;
        }
        #endregion
        #region IPostUndo Implementation

        /// <summary>
        /// Implementation of the IPostUndo OnUndo method (should you wish to take over the undo/redo processing of your DesignerAction's properties)
        /// </summary>
        /// <param name="sender">Object that has raised the event</param>
        /// <param name="obj">Object that the action is being performed on</param>
        /// <param name="member">Property that was changed</param>
        /// <param name="undoType">Type of action being performed</param>
        /// <param name="serviceProvider">Allows you to access anything in the host's serviceProvider implementation</param>
        public void OnUndo(object sender, object obj, MemberDescriptor member, UndoType undoType, IServiceProvider serviceProvider)
        {
            // Only undo steps that add an object back are handled; every other undo type is
            // ignored.
            if (undoType != UndoType.AddObject)
                return;

            // Restore the document type on its connector.
            if (obj is not DocumentType documentType)
                return;

            // The document type is restored only if its Parent still refers to a PdfConnector.
            if (documentType.Parent is not PdfConnector pdfConnector)
                return;

            pdfConnector.AddDocumentType(documentType);
        }
        #endregion

        private void ModifyDocumentType(object sender, EventArgs e)
        {
            var component = mDocumentType.Parent;

            if (component == null)
                return;

            // If the parent has no PdfConnectorDesigner, the verb does nothing.
            var designer = mDesignerHost.GetDesigner(component) as PdfConnectorDesigner;
            designer?.EditDocumentType(mDocumentType, false);
        }

        private void MComponentChangeService_ComponentRemoving(object sender, ComponentEventArgs e)
        {
            // The event fires for every component removed from the host, so only this designer's
            // own document type is handled, and not once it is disposed.
            if (mDocumentType != e.Component || mDocumentType.IsDisposed)
                return;

            var warning = DependencyHelper.GetDeletionWarning(mDocumentType, mHostName, mConnectableIndexService);

            if (string.IsNullOrEmpty(warning))
                return;

            // Collects the ids of the document type and all its descendants, the same components
            // the warning was built from.
            var componentIdentities = new List<ComponentIdentity>();
            var uniqueId = RaltaRix.Design.ExtendedProperty.GetUniqueId(mDocumentType);

            if (uniqueId != null)
                componentIdentities.Add(uniqueId);

            foreach (var child in HierarchyHelper.GetAllChildren(mDocumentType))
            {
                uniqueId = RaltaRix.Design.ExtendedProperty.GetUniqueId(child);

                if (uniqueId != null)
                    componentIdentities.Add(uniqueId);
            }

            // Suppression is applied before the dialog appears, so it is already in place whatever
            // the user answers.
            mConnectableIndexService.SuppressDependencyCheck(componentIdentities);

            if (MessageBox.Show(
                warning,
                "Microsoft Visual Studio",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning)
                != MessageBoxResult.Yes)
            {
                // Throwing from the ComponentRemoving handler is what aborts the removal;
                // returning normally lets it go ahead.
                throw new DeleteAbortedException("Form fields must be added and removed via the Document Type editor.");
            }
        }
    }
}
