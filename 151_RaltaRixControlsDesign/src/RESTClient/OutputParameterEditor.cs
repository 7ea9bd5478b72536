/*
 * Modal type editor that opens an output-parameter form on a RestClientBase and returns the value;
 * errors are reported through the designer's UI service instead of being thrown.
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
  public class OutputParameterEditor : AbstractModalUITypeEditor
  {
    #region AbstractModalUITypeEditor Members

    protected override object ShowDialog(IWindowsFormsEditorService editorService, object parent, object value)
    {

      RestClientBase _authenticationControl = parent as RestClientBase;
      string method = value as string;

      // Anything that is not a RestClientBase gets no dialog and keeps its value.
      if (_authenticationControl == null)
        return value;

      try
      {
        string newMethod = null;
        using (OutputParameterEditorForm f = new OutputParameterEditorForm(_authenticationControl))
        {
          f.ShowDialog();
        }

        return newMethod ?? value;
      }
      catch (Exception ex)
      {
        // The error service is found through the component's site; with no site or service the
        // error is dropped silently.
        IUIService ui = ((parent as IComponent)?.Site?.GetService(typeof(IUIService)) as IUIService);
        if (ui != null)
          ui.ShowError(ex);
        return value;
      }
    }
    #endregion
  }
}
