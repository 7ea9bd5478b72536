/*
 * Modal property-grid editor that edits a Version in a VersionWindow through IDialogService.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Windows;

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;

using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.Plugin.Imports.Data
{
	[ExcludeFromCodeCoverage]
	public class ProjectVersionEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) => UITypeEditorEditStyle.Modal;

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (provider == null)
			{
				return value;
			}

			IDialogService dialog = provider.GetService<IDialogService>();

			// The caption and the current value are passed as window arguments, and a null dialog
			// result keeps the current value.
			return dialog.ShowDialog<VersionWindow, Version> ( new object[] { "Deployment version" , value } ) ?? value;
		}
	}
}
