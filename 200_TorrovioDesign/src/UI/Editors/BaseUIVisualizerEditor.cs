/*
 * Opens a dialog that shows the visualizer registered for the edited value. EditValue gets the
 * visualizer, dialog, window and DI services from the provider it is given. Derived editors only
 * choose the edit style.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.UI.Windows;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Design.UI.Editors
{
	/// <summary>
	/// BaseUIVisualizerEditor for the design time UI Visualizer.
	/// </summary>
	public abstract class BaseUIVisualizerEditor : UITypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (provider == null || context == null || context.Instance == null || value == null)
			{
				return value;
			}

			IUIVisualizerService uiVisualizerService = provider.GetService<IUIVisualizerService>(throwOnNull: true);

			IUIVisualizer uiVisualizer = uiVisualizerService.GetUIVisualizer(value);
			if (uiVisualizer == null)
			{
				// A value with no registered visualizer is an error, not a silent pass-through.
				throw new ApplicationException($"{value.GetType()} does not have a UI visualizer setup.");
			}

			IDialogService dialogService = provider.GetService<IDialogService>(throwOnNull: true);
			var diProvider = provider.GetService<Torrovio.Shared.IDIProvider>(throwOnNull: true);
			var windowManagementService = provider.GetService<IWindowManagementService>(throwOnNull: true);
			// The value and its visualizer are passed to the dialog as one argument array, and the
			// dialog is owned by the top-most window.
			dialogService.ShowDialog<UIVisualizerWindow, object>(windowManagementService.GetTopMostWindow(), diProvider, new object[]
			{
				value,
				uiVisualizer,
			}, new Dictionary<string, object>());

			// The same reference is returned whatever the dialog did, so any change must be made
			// on the object itself.
			return value;
		}
	}
}
