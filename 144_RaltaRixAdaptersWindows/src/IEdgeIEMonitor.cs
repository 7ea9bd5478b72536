/*
 * Exposes the legacy web pages for a document target and the top-level controls.
 */
using System.Collections.Generic;

namespace RaltaRix.Adapters.Windows;

public interface IEdgeIEMonitor
{
    List<IControl> GetAllLegacyWebPages(IHtmlDocumentTarget documentTarget);

    ControlList GetTopLevelControls();
}
