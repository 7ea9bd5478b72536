/*
 * Modal property editor for process identifier values that hands the editing to the emulator
 * details window service.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using RaltaRix.Adapters.Windows.Models;
using RaltaRix.Utils.Extensions;
using Torrovio.Applications.Design.Services;
using Torrovio.Core.UI;

namespace Torrovio.Applications.Design.UI.Editors;

[ReadOnlyEditor]
public class WindowStartupConfigEditor : UITypeEditor
{
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
        return UITypeEditorEditStyle.Modal;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        // A null value, or one that is not a ProcessIdentifierModel, is replaced with a new empty
        // model, so the window always receives a model.
        ProcessIdentifierModel processIdentifier = (value as ProcessIdentifierModel);
        if (processIdentifier == null)
            processIdentifier = new ProcessIdentifierModel();

        var editor = provider.GetService<IEmulatorDetailsWindowService>(true);
        // Whatever the window returns becomes the property's new value.
        return editor.Show(processIdentifier);
    }
}
