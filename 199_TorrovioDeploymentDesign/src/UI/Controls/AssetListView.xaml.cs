/*
 * A WPF user control whose whole look and behaviour come from its XAML markup, which is built once
 * when the control is created.
 */
using Torrovio.Design;
using Torrovio.Deployment;
using System.Windows.Controls;


namespace Torrovio.Deployment.Design.UI.Controls
{
    /// <summary>
    /// Interaction logic for AssetListView.xaml
    /// </summary>
    public partial class AssetListView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AssetListView()
        {
            // This must run before anything uses the named XAML elements.
            this.InitializeComponent();
        }
    }
}
