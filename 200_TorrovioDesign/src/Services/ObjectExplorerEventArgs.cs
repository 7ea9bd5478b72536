/*
 * Event data pairing an object explorer selection with an id; neither value is checked at
 * construction.
 */
using System;

namespace Torrovio.Design.Services
{
    public class ObjectExplorerEventArgs : EventArgs
    {
        public ObjectExplorerEventArgs(ObjectExplorerSelection selection, string id)
        {
            Selection = selection;
            Id = id;
        }

        public ObjectExplorerSelection Selection { get; }

        public string Id { get; }
    }
}
