/*
 * Backs the designer for DocumentTypeValue components and guards how they are removed and renamed.
 * Initialize takes naming, change and rename services from the component's site and subscribes to
 * their removing and renaming events, and Dispose undoes this. Removing a value that has a parent
 * shows a warning and then throws DeleteAbortedException out of the removal. Renaming a radio
 * button group also renames every field in the group.
 */
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Services;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using WinFormsMessageBox = System.Windows.Forms.MessageBox;

namespace RaltaRix.Pdf.PdfConnector.Design
{
    public class DocumentTypeValueDesigner : ComponentDesigner
    {
        private DocumentTypeValue mDocumentTypeValue;
        private IComponentRenameService mComponentRenameService;
        private INamingService mNameCreationService;
        private IComponentChangeService mComponentChangeService;

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);

            // Only DocumentTypeValue components are accepted, and any other component throws here
            // before services are looked up or events are subscribed.
            mDocumentTypeValue = component as DocumentTypeValue;
            if (mDocumentTypeValue == null)
                throw new NullReferenceException($"Component {component} is not a {typeof(DocumentTypeValue)}.");

            mNameCreationService = mDocumentTypeValue.Site.GetService<INamingService>(true);
            mComponentChangeService = mDocumentTypeValue.Site.GetService<IComponentChangeService>(true);
            // This event fires for every component in the container, so the handler must check
            // which component is being removed.
            mComponentChangeService.ComponentRemoving += MComponentChangeService_ComponentRemoving;

            //initialize the rename service
            mComponentRenameService = mDocumentTypeValue.Site.GetService<IComponentRenameService>(true);
            // Like ComponentRemoving, this event covers all components, so its handler filters on
            // the designed component.
            mComponentRenameService.ComponentRenaming += MComponentRenameService_ComponentRenaming;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                //release any reference we may have
                mDocumentTypeValue = null;
                mNameCreationService = null;

                // Both handlers are removed so the shared services stop calling into this designer
                // after it is disposed.
                if (mComponentRenameService != null)
                {
                    mComponentRenameService.ComponentRenaming -= MComponentRenameService_ComponentRenaming;
                    mComponentRenameService = null;
                }

                if (mComponentChangeService != null)
                {
                    mComponentChangeService.ComponentRemoving -= MComponentChangeService_ComponentRemoving;
                    mComponentChangeService = null;
                }
            }
            base.Dispose(disposing);
        }

        private void MComponentChangeService_ComponentRemoving(object sender, ComponentEventArgs e)
        {
            // Other components are ignored, and so is this one once it is already disposed.
            if (mDocumentTypeValue != e.Component || mDocumentTypeValue.IsDisposed) return;
            // A value without a parent may be deleted freely, and only child values are blocked.
            if (mDocumentTypeValue.Parent == null) return; //If we are being directly removed make no opinion.

            // The dialog is shown before the throw so the user sees the reason the delete is
            // refused.
            WinFormsMessageBox.Show("Form fields and Landmarks must be added and removed via the Document Type editor.", "Cannot Delete " + e.Component.Site.Name, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            throw new DeleteAbortedException("Form fields and Landmarks must be added and removed via the Document Type editor.");
        }

        #region IComponentRenameService Events

        private void MComponentRenameService_ComponentRenaming(object sender, ComponentRenamingEventArgs e)
        {
            if (mDocumentTypeValue != e.Component) return;
            RadioButtonGroupField radioGroup = e.Component as RadioButtonGroupField;
            if (radioGroup == null) return;
            for (int i = 0; i < radioGroup.AllFields.Count; i++)
            {
                // Each child gets the name CreateRadiobuttonName builds from the new group name
                // and its index (0, 1, 2 …), passed through CreateName for the group's container.
                radioGroup.AllFields[i].Site.Name = mNameCreationService.CreateName(radioGroup.Site.Container, RadioButtonField.CreateRadiobuttonName(e.NewName, i));
            }
        }

        #endregion
    }
}
