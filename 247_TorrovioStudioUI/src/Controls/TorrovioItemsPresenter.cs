using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Behaviors;
using System.Windows.Controls;

namespace Torrovio.Studio.UI.Controls
{
    public class TorrovioItemsPresenter : ItemsPresenter, IRdpSessionAwareControl
    {
        public bool RdpRemoteDisconnect { get; set; }

        public TorrovioItemsPresenter()
        {
            // Every presenter opts into RdpSessionSupport at construction, with no XAML attachment
            // needed.
            RdpSessionSupport.SetEnabled(this, true);
        }
    }
}
