/*
 * Reports the shared Grid type from GetControlType, the same type the FmtText designer reports.
 */
using RaltaRix.Adapters.Windows.Design;
using System;

namespace RaltaRix.Adapters.Facets.Design
{
  public class UserdefListboxDesigner : WindowDesigner
  {
    public override Type GetControlType()
    {
      return typeof (RaltaRix.Adapters.Controls.Grid);
    }
  }
}
