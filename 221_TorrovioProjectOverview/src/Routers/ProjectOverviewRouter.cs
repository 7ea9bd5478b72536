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
            if (connection.Visibility != Visibility.Visible)
                return (IList<Point>) new List<Point>();
            List<IConnection> connectionList = connection.Source.OutgoingLinks.Where<IConnection>((System.Func<IConnection, bool>) (c => c.Visibility == Visibility.Visible)).OrderBy<IConnection, OverviewLink>((System.Func<IConnection, OverviewLink>) (l => l as OverviewLink)).ToList<IConnection>();
            int index = connectionList.IndexOf(connection);
            int num1 = 25;
            double num2;
            if (index == 0)
            {
                if (connection.SourceConnectorPosition == "BottomPort")
                    return new List<Point>()
                    {
                        new Point(connection.StartPoint.X, connection.StartPoint.Y + 10.0),
                        new Point(connection.Source.Position.X + connection.Source.ActualBounds.Width + num1, connection.StartPoint.Y + 10.0),
                        new Point(connection.Source.Position.X + connection.Source.ActualBounds.Width + num1, connection.EndPoint.Y)
                    };
                if (System.Math.Abs(connection.StartPoint.Y - connection.EndPoint.Y) < 0.5)
                    return new List<Point>();
                num2 = connection.StartPoint.X + (connection.EndPoint.X - connection.StartPoint.X) / 2.0;
                return new List<Point>()
                {
                    new Point(num2, connection.StartPoint.Y),
                    new Point(num2, connection.EndPoint.Y)
                };
            }
            double num3 = (double) (num1 / index);
            double num4 = 14.0 * (double) index;
            List<Point> pointList = new List<Point>();
            if ((connection as OverviewLink)?.AllowExtraRoutePoints ?? false)
            {
                pointList.Add(new Point(connection.StartPoint.X + num3, connection.StartPoint.Y + num4));
                pointList.Add(new Point(connection.StartPoint.X + num3, connection.EndPoint.Y));
            }
            else
                pointList.Add(new Point(connection.StartPoint.X, connection.EndPoint.Y));
            return (IList<Point>) pointList;
        }
    }
}
