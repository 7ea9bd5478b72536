/*
 * Code-behind for the utility view, which adds no logic and only loads its XAML-defined content
 * when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.Diagnostics.Common;

namespace Torrovio.Robot.Diagnostics.UI
{
    /// <summary>
    /// Interaction logic for UtilityView.xaml
    /// </summary>
    public partial class UtilityView : UserControl
    {
        public UtilityView()
        {
            InitializeComponent();
        }
    }
}
