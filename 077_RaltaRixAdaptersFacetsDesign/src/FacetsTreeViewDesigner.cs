/*
 * Ties the inherited tree-view designer to FacetsTreeViewControl by overriding GetControlType;
 * everything else comes from the base class.
 */
namespace RaltaRix.Adapters.Facets.Design
{
  public class FacetsTreeViewDesigner : RaltaRix.Adapters.Windows.Design.TreeViewDesigner
  {
    public override System.Type GetControlType()
    {
      return typeof (RaltaRix.Adapters.Facets.Controls.FacetsTreeViewControl);
    }
  }
}
