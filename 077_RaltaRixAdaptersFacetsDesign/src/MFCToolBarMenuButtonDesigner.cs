/*
 * Pairs the virtual button designer with MFCToolBarMenuButtonControl by overriding GetControlType;
 * the base class handles everything else.
 */
namespace RaltaRix.Adapters.Facets.Design
{
  public class MFCToolBarMenuButtonDesigner : RaltaRix.Adapters.Virtual.Design.VirtualButtonDesigner
  {
    public override System.Type GetControlType()
    {
      return typeof (RaltaRix.Adapters.Facets.Controls.MFCToolBarMenuButtonControl);
    }
  }
}
