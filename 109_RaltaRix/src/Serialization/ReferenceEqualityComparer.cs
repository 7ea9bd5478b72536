using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RaltaRix.Serialization
{
    /// <summary>
    /// Compares objects by reference identity, ignoring any Equals/GetHashCode overrides.
    /// </summary>
    public sealed class ReferenceEqualityComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();

        private ReferenceEqualityComparer()
        {
        }

        public new bool Equals(object x, object y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode(object obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
