/*
 * Orders upgrade verifiers, mostly by type name.
 */
using Torrovio.Upgrade.Upgraders;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torrovio.Upgrade.Services
{
    public class UpgradeVerifierComparer : IComparer<IUpgradeVerifier>
    {
        private readonly UpgraderComparer mComparer = new UpgraderComparer();

        public int Compare(IUpgradeVerifier x, IUpgradeVerifier y)
        {
            // The UpgraderComparer is used only when both verifiers have the same runtime type and
            // that type also implements IUpgrader.
            if (x.GetType() == y.GetType() && typeof(IUpgrader).IsAssignableFrom(x.GetType()))
            {
                return mComparer.Compare((IUpgrader)x, (IUpgrader)y);
            }
            // Verifiers of different types always sort by type name, whatever order attributes
            // they carry.
            return x.GetType().Name.CompareTo(y.GetType().Name);
        }
    }
}
