using Torrovio.Controls.Design.Services;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Controls.Design.UI.Views
{
    /// <summary>
    /// A table's rows and columns, for the table visualizer (its view model is TableViewModel).
    /// </summary>
    [Service(typeof(ITableControl), ServiceType.User, SupportedContainers.Workbench)]
    public partial class TableControl : TorrovioUserControl, ITableControl
    {
        public TableControl()
        {
            InitializeComponent();
        }
    }
}
