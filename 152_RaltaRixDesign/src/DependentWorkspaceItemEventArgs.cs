/*
 * Event data carrying a parent component's identity and a path, both set in the constructor and
 * read-only to other code.
 */
using System;

namespace RaltaRix.Design
{
    public class DependentWorkspaceItemEventArgs : EventArgs
    {
        public ComponentIdentity ParentId { get; private set; }

        public string Path { get; private set; }

        public DependentWorkspaceItemEventArgs(ComponentIdentity parentId, string path)
        {
            this.ParentId = parentId;
            this.Path = path;
        }
    }
}
