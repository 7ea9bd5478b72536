using System.Windows.Controls;

namespace Torrovio.Studio.UI.Controls
{
    /// <summary>
    /// The list view of the studio's windows (the parameters of the query editor among them).
    /// </summary>
    public class TorrovioListView : ListView
    {
    }
}
