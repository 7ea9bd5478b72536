/*
 * Per-node icon lookups keyed by TreeNodeId: an Int32 id, a module name and a file path.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("3917AF18-6F21-4193-ADD3-7EE58CA08367")]
    public interface IVirtualIconTreeView
    {
        Int32 GetIconId(ref ObjectUri o, ref TreeNodeId nodeId);

        string GetIconModuleName(ref ObjectUri o, ref TreeNodeId nodeId);

        string GetIconFilePath(ref ObjectUri o, ref TreeNodeId nodeId);
    }
}
