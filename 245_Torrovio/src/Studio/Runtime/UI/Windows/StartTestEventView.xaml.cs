/*
 * Code-behind for a WPF window that derives directly from Window rather than TorrovioWindow,
 * unlike the other windows in this document.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Studio.Runtime.UI.Windows;

[Service(typeof(StartTestEventView), ServiceType.Transient)]
public partial class StartTestEventView : Window
{
    public StartTestEventView()
    {
        InitializeComponent();
    }
}
