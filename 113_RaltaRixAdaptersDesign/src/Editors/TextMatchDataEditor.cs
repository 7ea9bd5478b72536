/*
 * Edits a TextMatchData property through a modal dialog obtained from the IDialogService in the
 * service provider. A null value or a value of another type is replaced by TextMatchData.Empty
 * before it is shown. Whatever the dialog returns becomes the property's new value.
 */
using RaltaRix.Adapters;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
namespace RaltaRix.Adapters.Design.Editors {
    using System.Windows.Forms;
    using Torrovio.Core.Shared.Services;

    public class TextMatchDataEditor : UITypeEditor {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
            TextMatchData textMatchData = value as TextMatchData ?? TextMatchData.Empty;
            IDialogService dialogService = provider.GetService<IDialogService>(true);
            TextMatchData newData = dialogService.ShowDialog<ITextMatchRuleEditorWindow, TextMatchData>(textMatchData);
            return newData;
        }
    }
}
