/*
 * Attribute that carries an order number for an upgrader class or interface. Zero or negative
 * values throw in the constructor.
 */
using System;

namespace Torrovio.Upgrade
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
    public class UpgraderOrderAttribute : Attribute
    {
        #region Constructors
        public UpgraderOrderAttribute(int order)
        {
            // The lowest accepted order is therefore 1.
            if (order <= 0)
            {
                throw new ArgumentOutOfRangeException("order");
            }
            Order = order;
        }
        #endregion

        #region Properties
        public int Order { get; }
        #endregion
    }
}
