/*
 * WPF code-behind for a user control whose content comes entirely from its XAML, listed under both
 * its class and its interface.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.Core.UI.Controls;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Studio.Runtime.UI.Controls;

[Service(typeof(StartTestControl))]
[Service(typeof(IStartTestControl))]
public partial class StartTestControl : TorrovioUserControl, IStartTestControl
{
    public StartTestControl()
    {
        InitializeComponent();
    }
}
