/*
 * Marker attribute with no data; since it declares no AttributeUsage, it may be applied to any
 * target.
 */
using System;


namespace RaltaRix.Virtual.Interfaces
{
    public class IpcAsyncAttribute : Attribute
    {
        public IpcAsyncAttribute()
            : base()
        {
        }
    }
}
