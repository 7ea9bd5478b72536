/*
 * Code-behind for a WPF user control that is declared a foreground service of the TorrovioIDE
 * container and adds no logic of its own beyond loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.Core;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using RaltaRix;

using Torrovio.Studio.UI.Controls;

namespace Torrovio.Scripting.Design.UI.Views
{
  /// <summary>
  /// Interaction logic for CompilerErrorsView.xaml
  /// </summary>
  /// 
  [Service(typeof(Torrovio.Scripting.Design.UI.Views.CompilerErrorsView), ServiceType.Foreground, SupportedContainers.TorrovioIDE)]
  // responsible for displaying the result of compile
  public partial class CompilerErrorsView : Torrovio.Core.UI.Controls.TorrovioUserControl
  {
    public CompilerErrorsView()
    {
      // Builds the control's visual tree from its XAML markup.
      this.InitializeComponent();
    }
  }
}
