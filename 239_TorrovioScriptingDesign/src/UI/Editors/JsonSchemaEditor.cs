/*
 * Property-grid editor for a JSON schema string. It reports a drop-down edit style. When editing,
 * it resolves the dialog service from the provider and hands the schema editor window the owning
 * component's site name and the current value. It then returns whatever text the dialog produced.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Scripting.Design.UI.Windows;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;

namespace Torrovio.Scripting.Design.UI.Editors
{
    [ExcludeFromCodeCoverage]
    public class JsonSchemaEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext? context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object? EditValue(System.ComponentModel.ITypeDescriptorContext? context, IServiceProvider provider, object? value)
        {
            // With no service provider there is no dialog service to resolve, so the value comes
            // back untouched.
            if (provider == null)
                return value;

            // Get target object
            string? target = context?.Instance is System.ComponentModel.Component component
                ? component.Site?.Name
                : null;

            IDialogService patternService = provider.GetService<Core.Shared.Services.IDialogService>(true);
            var result = patternService.ShowDialog<JsonSchemaEditorWindow, string>(new string[] { target, value?.ToString() });
            // A null dialog result leaves the existing value in place.
            return result ?? value;
        }
    }
}
