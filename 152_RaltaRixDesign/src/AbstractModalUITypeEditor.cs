/*
 * Gives property grids a modal editor. GetEditStyle reports Modal whenever a context is supplied.
 * EditValue fetches the Windows Forms editor service from the provider and passes it, the edited
 * object (context.Instance) and the current value to the subclass's ShowDialog, returning whatever
 * that returns.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace RaltaRix.Design
{
  public abstract class AbstractModalUITypeEditor : UITypeEditor
  {
    protected abstract object ShowDialog(IWindowsFormsEditorService editorService, object parent, object value);

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      if (context != null)
      {
        return UITypeEditorEditStyle.Modal;
      }
      return base.GetEditStyle(context);
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      var rc = value;
      if (context != null && provider != null)
      {
        var editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
        // If the provider lacks the editor service, the original value is returned unchanged.
        if (editorService != null)
        {
          rc = this.ShowDialog(editorService, context.Instance, value);
        }
      }
      else
      {
        rc = base.EditValue(context, provider, value);
      }

      return rc;
    }
  }
}
