/*
 * Modal property-grid editor that opens the message manifest dialog and returns the message it
 * yields.
 */
using Torrovio.Studio.Exports;

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;

using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.Plugin.Imports.Data
{
	[ExcludeFromCodeCoverage]
	public class MessageManifestEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) => UITypeEditorEditStyle.Modal;

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (provider == null)
			{
				return value;
			}

			IMessageManifestDialogService svc = provider.GetService<IMessageManifestDialogService>();

			// A dialog that returns false gives null rather than the incoming value, while a null
			// provider keeps the value.
			return svc.ShowMessageManifestDialog(out var message) ? message : null;
		}
	}
}
