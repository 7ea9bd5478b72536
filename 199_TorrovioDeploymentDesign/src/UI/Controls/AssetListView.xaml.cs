using Torrovio.Design;
using Torrovio.Design.Helpers;
using Torrovio.Design.Studio.Composition;
using Torrovio.Deployment;
using Torrovio.Design.Studio.Composition.Toolbars;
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
            this.InitializeComponent();
        }
    }
}
