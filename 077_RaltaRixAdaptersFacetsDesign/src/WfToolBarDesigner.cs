/*
 * Pairs the virtual container-window designer with the shared ToolBar control type, which
 * GetControlType reports.
 */
using System;

namespace RaltaRix.Adapters.Facets.Design
{
  public class WfToolBarDesigner : RaltaRix.Adapters.Virtual.Design.VirtualControlContainerWindowDesigner
  {
    public override Type GetControlType()
    {
      return typeof (RaltaRix.Adapters.Controls.ToolBar);
    }
  }
}
