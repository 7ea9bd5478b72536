/*
 * Lets a designer user add or re-edit the PDF document types of a PdfConnector, and guards against
 * deleting a connector that other components depend on. The "Add Document Type" verb creates a
 * DocumentType and passes it to EditDocumentType. That method checks the template file, loads it
 * into the connector, runs DocumentTypeEditorForm, and then syncs the edited fields with the
 * design container: existing components are kept, updated or removed, and new ones are added and
 * parented. The connector's threshold and file settings are saved before the load and always
 * restored afterwards. A ComponentRemoving handler, subscribed in Initialize and removed in
 * Dispose, asks the user to confirm deleting a connector that still has dependencies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using Torrovio.RaltaRix.Design;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using Windows=System.Windows;

namespace RaltaRix.Pdf.PdfConnector.Design
{
    /// <summary>
    /// Designer for the <see cref="PdfConnector"/> component.
    /// </summary>
    public class PdfConnectorDesigner : ComponentDesigner
    {
        /// <summary>
        /// Services taken from the connector's site in Initialize; all are null until then and
        /// again after Dispose.
        /// </summary>
        IDesignerShell mDesignerShell;
        IDesignerHost mDesignerHost;
        IConnectableIndexService mConnectableIndexService;
        IComponentChangeService mComponentChangeService;
        
        /// <summary>
        /// The component this designer serves, set in Initialize; every other member reads its
        /// state and settings.
        /// </summary>
        PdfConnector mConnector;

        #region Designer rules
        /// <summary>
        /// Adds the Edit Document Types verb
        /// </summary>
        public override DesignerVerbCollection Verbs
        {
            get
            {
                // The shell is only set by Initialize, so before initialization or after disposal
                // no verbs are offered at all.
                if (mDesignerShell == null)
                    return null;

                var verbs = new DesignerVerbCollection();

                // The ampersand marks D as the verb's access key in menus.
                verbs.Add(new DesignerVerb("Add &Document Type", CreateDocumentType));

                return verbs;
            }
        }

        /// <summary>
        /// Initializes the designer.
        /// </summary>
        /// <param name="component">The component to initialize the designer for.</param>
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);

            // A failed cast leaves this null, and the next line rejects it before any service
            // lookup runs.
            mConnector = component as PdfConnector;

            if (mConnector == null)
                throw new NullReferenceException($"Component {component} is not a PdfConnector.");

            // Every later step uses these four services without null checks, so they are all
            // fetched here, once, through the connector's own site.
            mDesignerShell = mConnector.Site.GetService<IDesignerShell>(true);
            mDesignerHost = mConnector.Site.GetService<IDesignerHost>(true);
            mConnectableIndexService = mConnector.Site.GetService<IConnectableIndexService>(true);
            mComponentChangeService = mConnector.Site.GetService<IComponentChangeService>(true);

            // The change service raises this event for every component removed from the design, so
            // the handler filters for this connector.
            mComponentChangeService.ComponentRemoving += MComponentChangeService_ComponentRemoving;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mConnector = null;
                mDesignerShell = null;
                mDesignerHost = null;
                mConnectableIndexService = null;

                // Unsubscribing releases the designer from the shared service, so a disposed
                // designer is no longer called when components are removed.
                if (mComponentChangeService != null)
                {
                    mComponentChangeService.ComponentRemoving -= MComponentChangeService_ComponentRemoving;

                    mComponentChangeService = null;
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Edit the specified DocumentType
        /// </summary>
        /// <param name="documentType"></param>
        /// <param name="isNew"></param>
        public void EditDocumentType(DocumentType documentType, bool isNew)
        {
            // Null input does nothing and shows no message.
            if (documentType == null)
                return;

            // A document type with no template path takes the connector's current file; a new one
            // from the verb already holds that same file name.
            if (string.IsNullOrWhiteSpace(documentType.TemplateFilePath))
                documentType.TemplateFilePath = mConnector.FileName;

            // Records whether the path came from the file dialog, so each failure path below
            // clears only a path set here and keeps one the caller supplied.
            bool didAssignTemplateFilePath = false;

            if (string.IsNullOrWhiteSpace(documentType.TemplateFilePath))
            {
                // The dialog appears only when neither the document type nor the connector has a
                // file; cancelling it returns with nothing changed.
                using (var fileDlg = new System.Windows.Forms.OpenFileDialog())
                {
                    fileDlg.Filter = "PDF files (*.pdf)|*.pdf|All files (*.*)|*.*";

                    if (fileDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        return;

                    documentType.TemplateFilePath = fileDlg.FileName;
                    didAssignTemplateFilePath = true;
                }
            }

            // A missing file stops the edit with an error message, before any connector state has
            // been touched.
            if (!File.Exists(documentType.TemplateFilePath))
            {
                Windows.MessageBox.Show("The specified file does not exist.", "File Does Not Exist", Windows.MessageBoxButton.OK, Windows.MessageBoxImage.Error);
                if (didAssignTemplateFilePath)
                    documentType.TemplateFilePath = string.Empty;

                return;
            }

            // ToUpper makes the extension check case-insensitive: "Form.pdf" and "FORM.PDF" both
            // pass, while "form.txt", or a name with no extension, is rejected.
            if (Path.GetExtension(documentType.TemplateFilePath).ToUpper() != ".PDF")
            {
                Windows.MessageBox.Show("The specified file is not a Pdf.", "Invalid File Type", Windows.MessageBoxButton.OK, Windows.MessageBoxImage.Error);
                if (didAssignTemplateFilePath)
                    documentType.TemplateFilePath = string.Empty;

                return;
            }

            // These five connector settings are saved because the finally block below writes them
            // back after the load and the editor, whichever way the try block exits.
            var oldFilename = mConnector.FileName;
            var oldLineThreshold = mConnector.LineThreshold;
            var oldSegmentThreshold = mConnector.SegmentThreshold;
            var oldWordThreshold = mConnector.WordThreshold;
            var oldIncludeRectangles = mConnector.IncludeRectangles;
            string name;

            List<DocumentTypeValue> allFields;
            
            try
            {
                //Force loading the file, treat as new DocumentType
                try
                {
                    // The true argument forces a fresh load; a false result ends the edit
                    // silently, and an exception is reported with its message.
                    if (mConnector.LoadDocumentType(documentType, true) == false)
                        return;
                }
                catch (Exception ex)
                {
                    Windows.MessageBox.Show(ex.Message ?? "", "Unable to open file", Windows.MessageBoxButton.OK, Windows.MessageBoxImage.Error);
                    return;
                }

                // A PDF with neither text nor form fields gives the editor nothing to work with,
                // so the edit stops here.
                if (string.IsNullOrWhiteSpace(mConnector.Text) && mConnector.HasFormFields == false)
                {
                    Windows.MessageBox.Show("There is no text or form fields in this Pdf.", "No Pdf Content", Windows.MessageBoxButton.OK, Windows.MessageBoxImage.Error);

                    //If this is a DocType created from this dialog, remove this DocType & template.
                    if (didAssignTemplateFilePath)
                    {
                        // Clearing the saved name makes the finally block leave the connector's
                        // FileName empty as well, so a dialog-chosen file with no content is
                        // dropped from both.
                        oldFilename = string.Empty;
                        documentType.TemplateFilePath = string.Empty;
                    }
                    return;
                }

                //Edit form fields
                var ret = DocumentTypeEditorForm.EditDocumentType(mConnector, documentType, out name, isNew, out allFields);

                // The editor hands back the new document type name and the full list of edited
                // values; any result other than Ok leaves the existing components untouched.
                if (ret != FormResult.Ok)
                    return; //Cancel button clicked - nothing else to be done here.
            }
            finally
            {
                //Restore the settings for the PdfConnector in the Studio
                mConnector.LineThreshold = oldLineThreshold;
                // This block also runs on every early return above, so a cancelled or failed edit
                // still leaves the connector with the settings it had before.
                mConnector.SegmentThreshold = oldSegmentThreshold;
                mConnector.WordThreshold = oldWordThreshold;
                mConnector.IncludeRectangles = oldIncludeRectangles;
                mConnector.FileName = oldFilename;
            }
            
            // For a new document type, every edited value is new; they are all added and parented
            // to it by the loop after this branch.
            if (isNew)
            {
                //Add the DocType and all its children and template to the Studio, nesting all under the PdfConnector.
                documentType.ParentId = ExtendedProperty.GetUniqueId(mConnector);
                
                // Adding to the container gives the document type its Site, which the name
                // assignment after this branch depends on.
                mDesignerHost.Container.Add(documentType);
                // The document type and the loop below share this one list, so it holds every
                // value the editor returned.
                documentType.AllValuesList = allFields;
                mConnector.AddDocumentType(documentType);
            }
            else
            {
                //Update the all DocTypes and children, adding and removing components to/from the Studio.

                //Process all existing DocumentType fields in reverse order so that items can be removed
                //during one completed pass through all items prior to adding any new fields.
                for (int i = documentType.AllValuesList.Count - 1; i >= 0; i--)
                {
                    // A value that is neither a Landmark nor a FormField matches neither branch
                    // and is left in place unchanged.
                    var landmark = documentType.AllValuesList[i] as Landmark;

                    //Does this Studio landmark exist?
                    if (landmark != null)
                    {
                        Landmark landmarkMatch = null;

                        //We need the same type and a friendly name matching the Studio name.
                        foreach (DocumentTypeValue newValue in allFields)
                        {
                            landmarkMatch = newValue as Landmark;
                            // A landmark counts as the same only if it has the same runtime type
                            // and its edited FriendlyName equals the existing site name, ignoring
                            // case; for example "Total" matches a site named "TOTAL".
                            if (landmarkMatch != null
                                && landmarkMatch.GetType() == landmark.GetType()
                                && landmarkMatch.FriendlyName.Equals(landmark.Site.Name, StringComparison.InvariantCultureIgnoreCase))
                                break;

                            landmarkMatch = null;   //Not a match
                        }

                        //Did we find a match?  If so, update the settings and remove from further comparison.
                        if (landmarkMatch != null)
                        {
                            // On a match the existing component keeps its identity and takes the
                            // edited settings and name; taking the edited copy out of allFields
                            // stops the add loop from adding it a second time.
                            landmarkMatch.CopyTo(landmark);
                            landmark.Site.Name = landmarkMatch.FriendlyName;

                            allFields.Remove(landmarkMatch);
                            continue;
                        }

                        // An unmatched landmark was deleted in the editor, so it is removed from
                        // the list, the design container and the dependency index.
                        documentType.AllValuesList.Remove(landmark);

                        var landmarkUniqueId = ExtendedProperty.GetUniqueId(landmark);
                        // Dependency checks for its id are suppressed so that removing a landmark
                        // deliberately deleted in the editor does not trip the dependency check.
                        if (landmarkUniqueId != null)
                            mConnectableIndexService.SuppressDependencyCheck(new[] { landmarkUniqueId });

                        landmark.Dispose();
                        mDesignerHost.Container.Remove(landmark);
                        continue;
                    }

                    var formField = documentType.AllValuesList[i] as FormField;

                    //Does this Studio form field exist?
                    if (formField != null)
                    {
                        FormField match = null;

                        //We need _Name, _Type and _Index to be the same.
                        foreach (DocumentTypeValue newFormField in allFields)
                        {
                            match = newFormField as FormField;
                            // Form fields are matched by IsSameAcroField rather than by name, so a
                            // field whose name changed in the editor still keeps its existing
                            // component.
                            if (match != null && match.IsSameAcroField(formField))
                                break;
                            
                            match = null;   //Not a match
                        }

                        //Did we find a match?  If so, update the settings and remove from further comparison.
                        if (match != null)
                        {
                            // For a matched form field only the name is carried over; the rest of
                            // its settings stay on the existing component.
                            formField.FriendlyName = match.FriendlyName;
                            formField.Site.Name = match.FriendlyName;

                            allFields.Remove(match);
                            continue;
                        }

                        //Remove any whack formfields - make sure we remove any children if it's a group.
                        var nodeGroup = formField as RadioButtonGroupField;
                        // A radio group's child buttons are also container components, so each is
                        // suppressed, disposed and removed before the group itself.
                        if (nodeGroup != null)
                        {
                            foreach (RadioButtonField item in nodeGroup.AllFields)
                            {
                                var itemUniniqueId = ExtendedProperty.GetUniqueId(item);
                                if (itemUniniqueId != null)
                                    mConnectableIndexService.SuppressDependencyCheck(new[] { itemUniniqueId });

                                item.Dispose();
                                mDesignerHost.Container.Remove(item);
                            }
                        }

                        // The list is walked from the end, so removing this item does not move any
                        // index the loop has still to visit.
                        documentType.AllValuesList.Remove(formField);

                        var uniqueId = ExtendedProperty.GetUniqueId(formField);
                        if (uniqueId != null)
                            mConnectableIndexService.SuppressDependencyCheck(new[] { uniqueId });

                        formField.Dispose();
                        mDesignerHost.Container.Remove(formField);
                    }
                }

                //Do the easy thing and add any left over items as new fields.
                //The Add loop below will take care of adding to the Studio and nesting.
                foreach (var newFormField in allFields)
                {
                    // Whatever is left in allFields matched no existing component; it joins the
                    // document type's list here and is added to the container in the loop below.
                    documentType.AllValuesList.Add(newFormField);
                }
            }

            //Update the DocumentTypes name
            documentType.Site.Name = name;

            //Add or Update any remaining [new]DocType children to the Studio.
            foreach (DocumentTypeValue item in allFields)
            {
                // Every remaining value is nested under the document type by its unique id and
                // then placed in the container, which gives it a Site to name.
                item.ParentId = ExtendedProperty.GetUniqueId(documentType);
                mDesignerHost.Container.Add(item);

                // The component's site name is taken from the name given in the editor.
                item.Site.Name = item.FriendlyName;

                var itemAdded = item as RadioButtonGroupField;
                if (itemAdded != null)
                {
                    // Each child button is copied with the copy constructor, given the group as
                    // parent and added to the container; the group's list then holds only these
                    // copies.
                    var radioButtonFields = new List<RadioButtonField>();

                    foreach (RadioButtonField radioButtonField in itemAdded.AllFields)
                    {
                        RadioButtonField copyRadioButtonField = new RadioButtonField(radioButtonField)
                        {
                            FriendlyName = radioButtonField.FriendlyName,
                            ParentId = ExtendedProperty.GetUniqueId(itemAdded)
                        };
                        radioButtonFields.Add(copyRadioButtonField);

                        mDesignerHost.Container.Add(copyRadioButtonField);
                        copyRadioButtonField.Site.Name = copyRadioButtonField.FriendlyName;
                    }

                    // The old child list is emptied only after every copy exists, and the copies
                    // then take its place.
                    itemAdded.AllFields.Clear();
                    itemAdded.AllFields.AddRange(radioButtonFields);
                }
            }

            // Reports a change on this designer's component, with no member or values given, so
            // the design surface knows it was modified.
            RaiseComponentChanged(null, null, null);
        }

        private void CreateDocumentType(object sender, EventArgs e)
        {
            // The new document type starts with the connector's current file as its template, and
            // the true flag takes the add path in EditDocumentType.
            EditDocumentType(new DocumentType(mConnector.FileName), true);
        }

        private void MComponentChangeService_ComponentRemoving(object sender, ComponentEventArgs e)
        {
            // The event fires for every component removed from the design; only removal of this
            // connector is handled.
            if (mConnector != e.Component)
                return; //Not the object being removed

            // An empty warning means nothing depends on the connector or its children, so removal
            // goes ahead without a prompt.
            var warning = DependencyHelper.GetDeletionWarning(mConnector, mDesignerHost.RootComponent.Site.Name, mConnectableIndexService);

            if (string.IsNullOrEmpty(warning))
                return; //No dependencies

            //Generate a collection of unique ids for each child in the tree
            var components = new List<ComponentIdentity>();

            // The ids cover the connector and everything nested under it, since all of these are
            // removed together.
            ComponentIdentity uniqueId = ExtendedProperty.GetUniqueId(mConnector);

            if (uniqueId != null)
                components.Add(uniqueId);

            foreach (IComponent item in HierarchyHelper.GetAllChildren(mConnector))
            {
                ComponentIdentity childUniqueId = ExtendedProperty.GetUniqueId(item);

                if (childUniqueId != null)
                    components.Add(childUniqueId);
            }

            // Checks are suppressed for the whole tree before the prompt appears, so this happens
            // whether or not the user goes on to confirm.
            mConnectableIndexService.SuppressDependencyCheck(components);

            //Dialog for deleting item
            var msgResult = Windows.MessageBox.Show(warning, "Microsoft Visual Studio", Windows.MessageBoxButton.YesNo, Windows.MessageBoxImage.Warning);

            // Throwing from ComponentRemoving stops the removal, so any answer other than Yes
            // keeps the connector and its children.
            if (msgResult != Windows.MessageBoxResult.Yes)
                throw new DeleteAbortedException("Form fields must be added and removed via the Document Type editor.");
        }
    }
}
