/*
 * Pairs the virtual container-window designer with FmtListTextControl, which GetControlType
 * reports; all other behaviour stays in the base class.
 */
namespace RaltaRix.Adapters.Facets.Design
{
  public class FmtListTextDesigner : RaltaRix.Adapters.Virtual.Design.VirtualControlContainerWindowDesigner
  {
    public override System.Type GetControlType()
    {
      return typeof (RaltaRix.Adapters.Facets.Controls.FmtListTextControl);
    }
  }
}
