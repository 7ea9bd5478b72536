/*
 * Class-level attribute that can be applied several times to one class and adds an unsigned Order
 * value to a display name.
 */
using System;
using System.ComponentModel;

namespace Torrovio.Testing
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RelationshipAttribute : DisplayNameAttribute
    {
        public RelationshipAttribute(uint order)
        {
            Order = order;
        }
        public uint Order { get;  }
    }
}
