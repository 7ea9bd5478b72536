using System;
using System.ComponentModel;
using RaltaRix.Controls;

namespace RaltaRix.Controls.Design.RESTClient
{
  public class UriQueryParameterEditor : RaltaRix.Design.CustomCollectionEditor
  {
    public UriQueryParameterEditor(Type type) : base(type)
    {
      this.AllowItemsEdit = true;
      this.AllowMultiSelect = false;
      this.Text = "Uri Query Parameter Editor";
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      object p = base.EditValue(context, provider, value);

      // The query parameters become the inputs of the dynamic SetUriQueryWithParameters method.
      RestClientBase _restClient = context.Instance as RestClientBase;
      if (_restClient != null)
      {
        _restClient.RefreshDynamicMembers();
      }

      return p;
    }
  }
}
