/*
 * Opens a modal property grid window on the edited value through the dialog service. It returns
 * the dialog's result, or the original value when that result is null; without a provider or
 * instance, the value passes through unchanged.
 */
using System;
using System.Drawing.Design;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.UI.Windows;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Design.UI.Editors;

/// <summary>
/// UITypeEditor for PropertyGrid editing dialog.
/// </summary>
public class PropertyGridEditor : UITypeEditor
{
	public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context) => UITypeEditorEditStyle.Modal;

	public override object? EditValue(System.ComponentModel.ITypeDescriptorContext? context, IServiceProvider? provider, object? value)
	{
		if (provider == null || context?.Instance == null)
		{
			return value;
		}

		var dialogService = provider.GetService<IDialogService>(throwOnNull: true);

		var result = dialogService.ShowDialog<PropertyGridEditorWindow, object?>(value);

		return result ?? value;
	}
}
