/*
 * Property grid that, at construction, adds IDesignComponent to the base grid's
 * ExcludedNamePropertyTypes list.
 */
using RaltaRix.Design;
using Torrovio.Studio.UI.Controls;

namespace Torrovio.PropertyViewer.UI.Controls
{
    public class CustomPropertyGrid : TelerikPropertyGrid
    {
        public CustomPropertyGrid()
        {
            this.ExcludedNamePropertyTypes.Add(typeof(IDesignComponent));
        }
    }
}
