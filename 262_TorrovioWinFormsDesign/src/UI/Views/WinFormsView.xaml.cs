using System.Windows;
using System.Windows.Controls;
using Torrovio.Core;
using Torrovio.Core.UI.UIR;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix.Control.ClipboardActivities;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Exports.Controls.LogicEditor;
using Torrovio.RaltaRix;
using Torrovio.Studio.UI;
using Torrovio.Studio.UI.VersionControl;
using Torrovio.Studio.UI.VersionControl.Push;
using Torrovio.Studio.UI.VersionControl.Push.Controls;
using Torrovio.Studio.UI.VersionControl.SCMUpgrade;
using Torrovio.Studio.UI.ViewManagement.UIConfigurator;

namespace Torrovio.WinForms.Design.UI.Views
{
    /// <summary>
    /// Interaction logic for WinFormsView.xaml
    /// </summary>  
    [DesignerView(500, ".pWinForm", KnownFileType.C_WINFORM, SupportsImport = true)]
    [DesignerView(550, ".pAppBar", KnownFileType.C_APPBAR, SupportsImport = true)]
    [Service(typeof(WinFormsView),ServiceType.Adapter,SupportedContainers.Application)]
    public partial class WinFormsView : TorrovioUserControl
    {
        #region Constructors
        public WinFormsView()
        {
            InitializeComponent();
        }

        #endregion
    }

}
