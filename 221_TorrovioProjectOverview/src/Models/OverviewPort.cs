/*
 * A diagram connector whose position is exactly its Offset, whatever the shape size, so
 * OverviewBlock sets each port's place itself.
 */
using System.Windows;
using Telerik.Windows.Controls.Diagrams;

namespace Torrovio.ProjectOverview.Models
{
    /// <summary>
    /// Class that represents a port on <see cref="OverviewBlock"/>s.
    /// </summary>
    /// <seealso cref="Telerik.Windows.Controls.Diagrams.RadDiagramConnector" />
    public class OverviewPort : RadDiagramConnector
    {
        public override Point CalculateRelativePosition(Size shapeSize)
        {
            //We want to connect a bit further
            return Offset;
        }
    }
}
