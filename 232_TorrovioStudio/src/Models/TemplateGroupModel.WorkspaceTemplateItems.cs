using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Workspace.Templates;

namespace Torrovio.Studio.Models
{
    /// <summary>
    /// Template group model
    /// </summary>
    [DebuggerDisplay("{WizardType}")]
    public class TemplateGroupModel : BindableBase
    {
        private TemplateItemModel mSelectedItemModel;
        private TemplateObject mSelectedTemplateObject;

        /// <summary>
        /// Gets the type of the wizard e.g. Adapter
        /// </summary>
        public TemplateWizardType WizardType { get; set; }

        /// <summary>
        /// Gets or sets the items
        /// </summary>
        public List<TemplateItemModel> Items { get; set; }

        /// <summary>
        /// Gets or sets the selected item
        /// </summary>
        public TemplateItemModel SelectedItemModel
        {
            get => mSelectedItemModel;
            set
            {
                mSelectedItemModel = value;
                RaisePropertyChanged(nameof(SelectedItemModel));
                // Runs after the notification, so listeners see the new item before its template
                // object exists.
                SelectedTemplateObject = GetTemplateObject(mSelectedItemModel);
            }
        }

        /// <summary>
        /// Gets or sets the selected template object
        /// </summary>
        public TemplateObject SelectedTemplateObject
        {
            get => mSelectedTemplateObject;
            set
            {
                mSelectedTemplateObject = value;
                RaisePropertyChanged(nameof(SelectedTemplateObject));
            }
        }

        /// <summary>
        /// Gets whether the selected template contains valid properties
        /// </summary>
        public bool IsSelectedTemplateValid
        {
            get
            {
                string output, error;
                // The validation output and error text are discarded; only the result is used.
                return SelectedTemplateObject != null && SelectedTemplateObject.IsValid(out output, out error);
            }
        }

        /// <summary>
        /// Returns a new TemplateObject based on the parameters for the item that remain persistent and have the same name
        /// </summary>
        /// <param name="selectedItemModel"></param>
        /// <returns></returns>
        protected internal TemplateObject GetTemplateObject(TemplateItemModel selectedItemModel)
        {
            if (selectedItemModel == null)
            {
                return null;
            }
            // The first selected item seeds the shared parameter list; later items reuse these
            // instances by name.
            if (Parameters.Count == 0)
            {
                Parameters.AddRange(selectedItemModel.Parameters);
            }

            var oldParams = new List<TemplateParameter>(selectedItemModel.Parameters);
            // The item's own list is rebuilt in place, so shared parameters keep values across
            // selections. For example, a shared "Name" replaces the item's own "Name".
            selectedItemModel.Parameters.Clear();
            foreach (var oldParam in oldParams)
            {
                var newParam = Parameters.FirstOrDefault(op => op.Name == oldParam.Name);
                // Parameters with no shared match keep their own instance and are not added to
                // Parameters.
                selectedItemModel.Parameters.Add(newParam ?? oldParam);
            }
            return new TemplateObject(selectedItemModel.Parameters);
        }

        /// <summary>
        /// Filled only once, from the first selected item; parameters new to later items are never
        /// added.
        /// </summary>
        public List<TemplateParameter> Parameters { get; } = new List<TemplateParameter>();

    }

}
