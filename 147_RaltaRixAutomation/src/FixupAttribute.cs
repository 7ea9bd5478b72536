/*
 * Attribute, for classes only, that records a FixupMode value, set once by the constructor.
 */
using System;

namespace RaltaRix.Automation
{
    [AttributeUsage(AttributeTargets.Class)]
    public class FixupAttribute : Attribute
    {
        public FixupMode FixupMode
        {
            get;
            private set;
        }

        public FixupAttribute(FixupMode fixupMode)
        {
            FixupMode = fixupMode;
        }
    }
}
