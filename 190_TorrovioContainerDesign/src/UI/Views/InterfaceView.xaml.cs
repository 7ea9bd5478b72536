/*
 * A user control tagged by the Service attribute with its own type, ServiceType.ActionGroup and
 * SupportedContainers.Design; its constructor only loads its markup.
 */
using System.Windows.Controls;

using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Container.Design.UI.Views
{
    /// <summary>
    /// Interaction logic for InterfaceView.xaml
    /// </summary>
    [Service(typeof(InterfaceView), ServiceType.ActionGroup, SupportedContainers.Design)]
    public partial class InterfaceView : TorrovioUserControl
    {
        #region Constructors
        public InterfaceView()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
