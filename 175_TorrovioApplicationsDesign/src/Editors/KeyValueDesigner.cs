using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Windows.Forms;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using Torrovio.Core.UI;

namespace Torrovio.Applications.Design.Editors
{
    /// <summary>
    /// Property editor for KeyValue Property
    /// </summary>
    [ExcludeFromCodeCoverage]
    [ReadOnlyEditor]
    public class KeyValueDesigner : UITypeEditor
    {
        /// <summary>
        /// Provides support for key value editing dialog box
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Implements a designer for editing key value items
        /// </summary>
        /// <param name="context"></param>
        /// <param name="provider"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
        {
            // When the value is null or its string form is empty, the dialog starts from an empty
            // JSON object. Otherwise the value's string form is passed to the form as JSON.
            string jsonString = "{}";
            if(value is not null && !string.IsNullOrEmpty(value.ToString()))
            {
                jsonString = value.ToString();
            }
            using (KeyValueEditorForm form = new(jsonString))
            {
                // Only OK returns the form's KeyValueItems. Any other dialog result returns the
                // JSON string that was handed to the form.
                if (form.ShowDialog() == DialogResult.OK)
                {
                    return form.KeyValueItems;
                }
            }
            return jsonString;
        }
    }
}
