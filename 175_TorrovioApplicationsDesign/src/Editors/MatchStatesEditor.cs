using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using RaltaRix.Adapters;
using RaltaRix.Utils.Extensions;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Design.UI.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI;
using System.ComponentModel;

namespace Torrovio.Applications.Design.Editors
{
    /// <summary>
    /// Implements a designer for editing a target's MatchStates
    /// </summary>
    [ExcludeFromCodeCoverage]
    [ReadOnlyEditor]
    public class MatchStatesEditor : UITypeEditor
    {
        /// <summary>
        /// Provides support for the match states editing dialog box
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Implements a designer for editing a target's MatchStates
        /// </summary>
        /// <param name="context"></param>
        /// <param name="provider"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // context is not checked here. Only a missing provider throws.
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }
            IDialogService dialogService = provider.GetService<IDialogService>(true);
            // The edited instance is handed to the match states window as its input.
            ControlBase control = context.Instance as ControlBase;
            MatchStatesEditorResult result = dialogService.ShowDialog<MatchStatesEditorWindow, MatchStatesEditorResult>(control);
            // On cancel, the property is set back to the control's current MatchStates rather than
            // the incoming value.
            if (!result.Canceled)
            {
                value = result.MatchStates;
            }
            else
            {
                value = control.MatchStates; //cancel
            }
            return value;
        }
    }
}
