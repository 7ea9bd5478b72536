/*
 * Marks a class with a default ConnectableScope and two flags, read-only and whether moving to
 * globals is allowed; the shorter constructors chain into the full one.
 */
using System;

namespace RaltaRix.Design
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ScopeAttribute : Attribute
    {
        public ConnectableScope DefaultScope { get; }
        public bool IsReadOnly { get; }
        public bool CanMoveToGlobals { get; }

        public ScopeAttribute(ConnectableScope defaultScope, bool isReadonly, bool canMoveToGlobals)
        {
            DefaultScope = defaultScope;
            IsReadOnly = isReadonly;
            CanMoveToGlobals = canMoveToGlobals;

        }
        /// <summary>
        /// Leaving out the last flag makes CanMoveToGlobals true.
        /// </summary>
        public ScopeAttribute(ConnectableScope defaultScope, bool isReadonly) : this(defaultScope, isReadonly, true) { }
        /// <summary>
        /// Given only a scope, IsReadOnly becomes false and, through the two-argument overload,
        /// CanMoveToGlobals becomes true.
        /// </summary>
        public ScopeAttribute(ConnectableScope defaultScope) : this(defaultScope, false) { }
    }
}
