/*
 * Property-grid drop-down editor that lists the names of the environments from
 * IEnvironmentOverrideService and returns the one picked.
 */
using Torrovio.Design.Services;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.Plugin.Imports.Data
{
	[ExcludeFromCodeCoverage]
	public class EnvironmentOverrideEditor : UITypeEditor
	{
		public override bool IsDropDownResizable => true;

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) => UITypeEditorEditStyle.DropDown;

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (provider == null)
			{
				return value;
			}

			IWindowsFormsEditorService edSvc = provider.GetService<IWindowsFormsEditorService>();

			IEnvironmentOverrideService environmentService = provider.GetService<IEnvironmentOverrideService>();

			ListBox listBox = new ListBox
			{
				Width = 150
			};

			// Picking an entry closes the drop-down, which lets the blocking DropDownControl call
			// below return.
			listBox.SelectedIndexChanged += delegate
			{
				edSvc.CloseDropDown();
			};

			listBox.Items.AddRange(environmentService.GetEnvironments().Select(i => i.Name).ToArray());
			// Preselects the current value; a value not among the names leaves nothing selected.
			listBox.SelectedItem = value;

			edSvc.DropDownControl(listBox);

			// Closing without a pick returns the preselected name, or null if none matched.
			value = listBox.SelectedItem;

			return value;
		}
	}
}
