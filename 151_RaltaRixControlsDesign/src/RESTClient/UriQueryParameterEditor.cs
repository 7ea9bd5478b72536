using System;

namespace RaltaRix.Controls.Design.RESTClient
{
  /// <summary>
  /// The query parameters of a REST client: like its input parameters, they become inputs of its dynamic members
  /// (SetUriQueryWithParameters), which are refreshed once they are edited.
  /// </summary>
  public class UriQueryParameterEditor : InputParameterEditor
  {
    public UriQueryParameterEditor(Type type) : base(type)
    {
      this.Text = "Uri Query Parameter Editor";
    }
  }
}
