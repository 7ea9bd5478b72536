/*
 * Sorts DynamicParameterInfo objects by ascending Position. For example, positions 2 and 0 compare
 * as 1, so 0 sorts first. Any other argument type throws InvalidCastException.
 */
using System.Collections;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Automation
{
    class ParamComparer: IComparer
    {
        #region IComparer Members

        // IComparer implementation.
        public int Compare(object x, object y)
        {
            DynamicParameterInfo dpix = (DynamicParameterInfo)x;
            DynamicParameterInfo dpiy = (DynamicParameterInfo)y;
            if (dpix.Position == dpiy.Position)
                return 0;
            if (dpix.Position > dpiy.Position)
                return 1;
            return -1;
        }

        #endregion
    }
}
