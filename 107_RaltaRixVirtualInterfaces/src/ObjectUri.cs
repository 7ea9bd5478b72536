/*
 * Wraps one ulong Id naming the object a call targets; every interface passes it by reference.
 */
using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("253A1552-A97E-4cb6-8D80-B94D54327BD8")]
    public struct ObjectUri
    {
        public ulong Id;

        public ObjectUri(ulong id)
        {
            Id = id;
        }
    }
}
