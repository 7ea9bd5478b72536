/*
 * Binds the inherited list-view designer to WarningListCtrlControl through GetControlType; no
 * other behaviour is added here.
 */
using RaltaRix.Adapters.Windows.Design;
using System;

namespace RaltaRix.Adapters.Facets.Design
{
  public class WarningListCtrlDesigner : ListViewDesigner
  {
    public override Type GetControlType()
    {
      return typeof (RaltaRix.Adapters.Facets.Controls.WarningListCtrlControl);
    }
  }
}
