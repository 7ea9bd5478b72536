/*
 * ExpandSync acts on the node given by TreeNodeId and takes a trailing eventName string, like the
 * other Synchronous interfaces.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("F2E6E0D7-E8AE-4745-8E61-C7146D8E410D")]
    public interface IVirtualSynchronousTreeView
    {
        void ExpandSync(ref ObjectUri o, ref TreeNodeId nodeId, string eventName);
    }
}
