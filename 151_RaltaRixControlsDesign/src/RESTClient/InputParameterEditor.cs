/*
 * Collection editor for input parameters with the same setup as the header editor, except that
 * once the base edit finishes it asks the owning RestClientBase, if any, to refresh its dynamic
 * members.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms.Design;
using RaltaRix.Design;
using System.Windows.Forms;
using RaltaRix.Controls;
using System.Drawing.Design;
using RaltaRix.Diagnostics;

namespace RaltaRix.Controls.Design.RESTClient
{
  public class InputParameterEditor : RaltaRix.Design.CustomCollectionEditor
  {
    public InputParameterEditor(Type type) : base(type)
    {
      this.AllowItemsEdit = true;
      this.AllowMultiSelect = false;
      this.Text = "Input Parameter Editor";
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      object p = base.EditValue(context, provider, value);

      RestClientBase _restClient = context.Instance as RestClientBase;
      if (_restClient != null)
      {
        // This runs only after the base dialog has closed, so the refresh sees the edited
        // parameters; other instance types skip it.
        _restClient.RefreshDynamicMembers();
      }

      return p;
    }
  }
}
