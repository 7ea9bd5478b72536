/*
 * Code-behind for the quick-add dialog window: the constructor only loads its XAML through
 * InitializeComponent, and the Service attribute marks the type as a RaltaRixAware service for
 * DesignConsole containers.
 */
using System.Windows.Controls;
using Torrovio.Core.UI.Controls;
using Torrovio.Studio.UI.Controls;
using Torrovio.Studio.UI.Extensions;
using Telerik.Windows.Controls;
using Torrovio.RaltaRix;
using System.Windows;
using Torrovio.Shared;

namespace Torrovio.QuickAdd.UI.Windows
{
    [Service(typeof(QuickAddWindow), ServiceType.RaltaRixAware, SupportedContainers.DesignConsole)]
    public partial class QuickAddWindow : TorrovioWindow
    {
        #region Constructor
        public QuickAddWindow()
        {
            InitializeComponent();
        }
        #endregion
    }
}
