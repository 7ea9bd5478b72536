/*
 * Computes the bend points for overview diagram connections through the diagram control's IRouter
 * interface. Each call ranks the connection among its source's visible outgoing links, ordered as
 * OverviewLink values, and picks a route shape from that rank. The first link gets either a detour
 * around the right side of the source or a step at the horizontal midpoint. Later links get a
 * small stair offset that grows with their rank.
 */
using Torrovio.ProjectOverview.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace Torrovio.ProjectOverview.Routers
{
    public class ProjectOverviewRouter : IRouter
    {
        public IList<Point> GetRoutePoints(IConnection connection, bool showLastLine)
        {
            // Hidden connections get no bend points.
            if (connection.Visibility != Visibility.Visible)
                return new List<Point>();
            List<IConnection> connectionList = connection.Source.OutgoingLinks.Where<IConnection>(c => c.Visibility == Visibility.Visible).OrderBy<IConnection, OverviewLink>(l => l as OverviewLink).ToList<IConnection>();
            int index = connectionList.IndexOf(connection);
            int sideGap = 25;
            if (index == 0)
            {
                // From a bottom port, the route drops 10 units below the start, runs to 25 units
                // past the source's right edge, then turns to the end point's height.
                if (connection.SourceConnectorPosition == "BottomPort")
                    return new List<Point>()
                    {
                        new Point(connection.StartPoint.X, connection.StartPoint.Y + 10.0),
                        new Point(connection.Source.Position.X + connection.Source.ActualBounds.Width + sideGap, connection.StartPoint.Y + 10.0),
                        new Point(connection.Source.Position.X + connection.Source.ActualBounds.Width + sideGap, connection.EndPoint.Y)
                    };
                // When the start and end lie within half a unit vertically, the line is drawn
                // straight with no bend points.
                if (System.Math.Abs(connection.StartPoint.Y - connection.EndPoint.Y) < 0.5)
                    return new List<Point>();
                // Otherwise the route steps vertically at the horizontal midpoint, for example at
                // X 150 between 100 and 200.
                double middleX = connection.StartPoint.X + (connection.EndPoint.X - connection.StartPoint.X) / 2.0;
                return new List<Point>()
                {
                    new Point(middleX, connection.StartPoint.Y),
                    new Point(middleX, connection.EndPoint.Y)
                };
            }
            // Integer division: rank 2 gives 12 rather than 12.5 and rank 3 gives 8, while stepY
            // grows by 14 per rank, for example 28 at rank 2.
            double stepX = sideGap / index;
            double stepY = 14.0 * index;
            List<Point> pointList = new List<Point>();
            // The offset stair is used only for links flagged to allow extra points; other links
            // bend once, directly below or above the start.
            if ((connection as OverviewLink)?.AllowExtraRoutePoints ?? false)
            {
                pointList.Add(new Point(connection.StartPoint.X + stepX, connection.StartPoint.Y + stepY));
                pointList.Add(new Point(connection.StartPoint.X + stepX, connection.EndPoint.Y));
            }
            else
                pointList.Add(new Point(connection.StartPoint.X, connection.EndPoint.Y));
            return pointList;
        }
    }
}
