/*
 * Maps this window designer to the shared Grid control type, not to a Facets-specific control.
 */
using RaltaRix.Adapters.Windows.Design;
using System;

namespace RaltaRix.Adapters.Facets.Design
{
  public class FmtTextDesigner : WindowDesigner
  {
    public override Type GetControlType()
    {
      return typeof (RaltaRix.Adapters.Controls.Grid);
    }
  }
}
