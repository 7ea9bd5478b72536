/*
 * Supplies the modal property-grid editor for a list of dismissal specifications. EditValue
 * requires a service provider, resolves the dialog service and passes the current value into
 * DialogDismissalEditorWindow. The dialog returns a DialogDismissalEditorResult whose Edited flag
 * decides whether the new list replaces the value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Citrix.Design.UI.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix.Citrix;

namespace Torrovio.Citrix.Design
{
    public class DialogDismissalEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            var dialogService = provider.GetService<IDialogService>(true);
            var result = dialogService.ShowDialog<DialogDismissalEditorWindow, DialogDismissalEditorResult>(value);
            // When the dialog was not confirmed, the original object comes back unchanged, so the
            // property grid records no edit.
            if (result.Edited)
            {
                return result.DismissalSpecifications;
            }

            return value;
        }
    }

    public class DialogDismissalEditorResult
    {
        public List<DismissalSpecification> DismissalSpecifications { get; } = new List<DismissalSpecification>();

        public bool Edited { get; set; }
    }
}
