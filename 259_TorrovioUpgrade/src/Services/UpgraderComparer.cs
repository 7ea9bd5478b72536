/*
 * Orders upgraders by UpgraderOrderAttribute, then by type name.
 */
using Torrovio.Upgrade.Upgraders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Torrovio.Upgrade.Services
{
    public class UpgraderComparer : IComparer<IUpgrader>
    {
        public int Compare(IUpgrader x, IUpgrader y)
        {
            var xOrder = x.GetType().GetCustomAttribute<UpgraderOrderAttribute>();
            var yOrder = y.GetType().GetCustomAttribute<UpgraderOrderAttribute>();
            // An upgrader with the attribute always comes before one without it.
            if (xOrder != null && yOrder == null)
            {
                return -1;
            }
            if (xOrder == null && yOrder != null)
            {
                return 1;
            }
            if (xOrder != null && yOrder != null)
            {
                // Two attributed upgraders sort by ascending Order, so 2 comes before 7. Equal
                // Orders give 0, so their relative position depends on the sort algorithm.
                return xOrder.Order.CompareTo(yOrder.Order);
            }
            // Upgraders without the attribute compare by type name string.
            return x.GetType().Name.CompareTo(y.GetType().Name);
        }
    }
}
