/*
 * Code-behind for a WPF window built on TorrovioWindow and marked ServiceType.Transient, with all
 * content defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Studio.Runtime.UI.Windows;

[Service(typeof(ResultsWindow), ServiceType.Transient)]
public partial class ResultsWindow : TorrovioWindow
{
    public ResultsWindow()
    {
        InitializeComponent();
    }
}
