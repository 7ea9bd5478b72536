/*
 * Same layout as ObjectUri but a separate type, so node ids and object ids cannot be swapped at
 * compile time.
 */
using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("E1963033-95A2-4311-B2B9-A744A74DE809")]
    public struct TreeNodeId
    {
        public ulong Id;

        public TreeNodeId(ulong id)
        {
            Id = id;
        }
    }
}
