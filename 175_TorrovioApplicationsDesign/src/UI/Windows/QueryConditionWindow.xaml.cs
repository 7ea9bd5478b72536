/*
 * A Designer-only dialog built on TorrovioWindow and requested by its own class type, with content
 * from XAML.
 */
using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Windows
{
    [Service(typeof(QueryConditionWindow), ServiceType.View, SupportedContainers.Designer)]
    public partial class QueryConditionWindow : TorrovioWindow
    {
        public QueryConditionWindow()
        {
            // Builds the XAML-declared window content.
            this.InitializeComponent();
        }
    }
}
