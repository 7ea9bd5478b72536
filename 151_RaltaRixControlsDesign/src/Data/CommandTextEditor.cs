using RaltaRix.Adapters.Design;

namespace RaltaRix.Controls.Design.Data
{
    /// <summary>
    /// Edits the text command of a query (or of a SQL command) in a dialog large enough for several lines.
    /// </summary>
    public class CommandTextEditor: System.Drawing.Design.UITypeEditor{

        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context) {
        return System.Drawing.Design.UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value) {
            // Cancel gives back the text as it was.
            return LongTextValueEditor.ShowEditor(context?.PropertyDescriptor?.DisplayName, value as string);
        }
    }
}
