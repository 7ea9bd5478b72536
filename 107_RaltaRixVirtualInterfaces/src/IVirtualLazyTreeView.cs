/*
 * Extends IVirtualTreeView with three click actions on a node; each returns void and carries
 * IpcAsync, so no result is returned to the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("88332A30-28BD-46A0-98AE-D5B71EDED8C2")]
    public interface IVirtualLazyTreeView : IVirtualTreeView
    {
        [IpcAsync]
        void PerformAsynchronousClick(ref ObjectUri o, ref TreeNodeId nodeId);

        [IpcAsync]
        void PerformAsynchronousDoubleClick(ref ObjectUri o, ref TreeNodeId nodeId);

        [IpcAsync]
        void PerformAsynchronousRightClick(ref ObjectUri o, ref TreeNodeId nodeId);
    }
}
