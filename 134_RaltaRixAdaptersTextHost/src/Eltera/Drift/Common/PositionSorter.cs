/*
 * Comparer that orders boxed `AxFieldInfo` values by `StartOffset`, largest first.
 */
using System;
using System.Collections;

namespace RaltaRix.Adapters.Text.Host.Eltera.Drift.Common
{
    internal class PositionSorter : IComparer
    {
        #region IComparer Members

        int IComparer.Compare(Object x, Object y)
        {
            AxFieldInfo field1 = (AxFieldInfo)x;
            AxFieldInfo field2 = (AxFieldInfo)y;
            // Comparing y's offset against x's reverses the order: offsets 5 and 20 give a
            // positive result, so 20 sorts ahead of 5.
            return field2.StartOffset.CompareTo(field1.StartOffset);
        }

        #endregion
    }
}
