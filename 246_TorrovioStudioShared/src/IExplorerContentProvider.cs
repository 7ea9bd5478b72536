using System;
using System.Collections.Generic;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Provides the explorers of the workspace view and tells when the selection in one of them changes.
    /// </summary>
    public interface IExplorerContentProvider
    {
        event EventHandler<KnownExplorerType> SelectionChanged;

        IEnumerable<ExplorerInfo> GetExplorerControls();

        bool SupportsProjectProperties(KnownExplorerType explorerType);
    }
}
