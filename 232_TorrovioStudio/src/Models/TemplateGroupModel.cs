/*
 * Groups the template items of one wizard type and tracks which item is chosen. Setting
 * SelectedItemModel raises its change and then rebuilds SelectedTemplateObject through
 * GetTemplateObject. That method merges the item's parameters with the group-wide Parameters list,
 * so a value entered for one item carries over to another item that has a parameter of the same
 * name.
 */
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Workspace.Templates;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Torrovio.Studio.Models
{
	/// <summary>Represents the template group.</summary>
	[DebuggerDisplay("{WizardType}")]
	public class TemplateGroupModel : BindableBase
	{
		private TemplateItemModel mSelectedItemModel;
		private TemplateObject mSelectedTemplateObject;

		/// <summary>Gets or sets the type of the wizard.</summary>
		/// <value>The type of the wizard.</value>
		public TemplateWizardType WizardType { get; set; }

		/// <summary>Gets or sets the items.</summary>
		/// <value>The items.</value>
		public List<TemplateItemModel> Items { get; set; }

		/// <summary>Gets or sets the selected item model.</summary>
		/// <value>The selected item model.</value>
		public TemplateItemModel SelectedItemModel
		{
			get
			{
				return mSelectedItemModel;
			}
			set
			{
				mSelectedItemModel = value;
				RaisePropertyChanged(nameof(SelectedItemModel));
				// Runs after the field is set; a null selection clears SelectedTemplateObject.
				SelectedTemplateObject = GetTemplateObject(mSelectedItemModel);
			}
		}

		public TemplateObject SelectedTemplateObject
		{
			get
			{
				return mSelectedTemplateObject;
			}
			set
			{
				mSelectedTemplateObject = value;
				RaisePropertyChanged(nameof(SelectedTemplateObject));
			}
		}

		/// <summary>
		/// False when nothing is selected; the two validation messages are discarded.
		/// </summary>
		public bool IsSelectedTemplateValid { get => SelectedTemplateObject?.IsValid(out string _, out string _) ?? false; }

		protected internal TemplateObject GetTemplateObject(TemplateItemModel selectedItemModel)
		{
			if (selectedItemModel == null)
			{
				return null;
			}

			// The first selected item that has parameters seeds the shared list; later items only
			// borrow from it.
			if (Parameters.Count == 0)
			{
				Parameters.AddRange(selectedItemModel.Parameters);
			}

			// Rebuilds the item's list in its own order, swapping in the shared parameter of the
			// same name when one exists. Example: shared holds Name; the item has Name and Path,
			// so it ends with the shared Name and its own Path.
			List<TemplateParameter> customParameters = new List<TemplateParameter>(selectedItemModel.Parameters);
			selectedItemModel.Parameters.Clear();
			foreach (TemplateParameter templateParameter in customParameters)
			{
				TemplateParameter newParameter = Parameters.FirstOrDefault(op => op.Name == templateParameter.Name);
				selectedItemModel.Parameters.Add(newParameter ?? templateParameter);
			}
			
			return new TemplateObject(selectedItemModel.Parameters);
		}

		public List<TemplateParameter> Parameters { get; } = new List<TemplateParameter>();
	}
}
