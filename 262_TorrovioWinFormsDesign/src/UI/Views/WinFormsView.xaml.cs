/*
 * A WPF user control, marked as the designer view for .pWinForm and .pAppBar files, that shows a
 * view model's Windows Forms control inside a WindowsFormsHost.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.Core;
using Torrovio.Core.UI.Controls;
using Torrovio.Design.ViewModels;
using Torrovio.Studio.Exports;
using Torrovio.RaltaRix;
using Torrovio.Studio.UI;

namespace Torrovio.WinForms.Design.UI.Views
{
    /// <summary>
    /// Interaction logic for WinFormsView.xaml
    /// </summary>  
    [DesignerView(500, ".pWinForm", KnownFileType.WinForm, SupportsImport = true)]
    [DesignerView(550, ".pAppBar", KnownFileType.AppBar, SupportsImport = true)]
    [Service(typeof(WinFormsView),ServiceType.Adapter,SupportedContainers.Application)]
    public partial class WinFormsView : TorrovioUserControl
    {
        #region Constructors
        /// <summary>
        /// When the data context is not a DesignComponentViewModel, or its legacy view is not a
        /// Control, Child is set to null and the host is emptied.
        /// </summary>
        public WinFormsView()
        {
            // Runs before the handler is attached, so Design exists when the handler reads it.
            InitializeComponent();
            // WindowsFormsHost.Child takes no binding: the view model's Windows Forms view is set here
            DataContextChanged += (sender, e) => ((System.Windows.Forms.Integration.WindowsFormsHost)Design.DesignerHost).Child = (e.NewValue as DesignComponentViewModel)?.LegacyDesignComponentView as System.Windows.Forms.Control;
        }

        #endregion
    }

}
