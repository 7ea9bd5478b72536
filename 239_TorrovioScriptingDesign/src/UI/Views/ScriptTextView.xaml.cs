/*
 * Code-behind for a WPF user control that its DesignerView attribute ties to .txt files of
 * KnownFileType.Text, marked as supporting deployment and allowing no drag-and-drop. Construction
 * only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.Core;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using RaltaRix;

namespace Torrovio.Scripting.Design.UI.Views
{
  /// <summary>
  /// Interaction logic for ScriptTextView.xaml
  /// </summary>
  [DesignerView(910, ".txt", KnownFileType.Text, XmlDesignerFile = false, DragDropSupport = DragDropSupport.None, SupportsDeployment = true)]
  [Service(typeof(Torrovio.Scripting.Design.UI.Views.ScriptTextView), ServiceType.Foreground, SupportedContainers.TorrovioIDE)]
  public partial class ScriptTextView : Torrovio.Core.UI.Controls.TorrovioUserControl
  {
    public ScriptTextView()
    {
      // Loads the XAML markup into this control.
      this.InitializeComponent();
    }
  }
}
