/*
 * Code-behind for a WPF user control bound to .xml files of KnownFileType.Xml. XmlDesignerFile is
 * still set to false here, and deployment support is marked. The constructor only loads the
 * layout.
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
  /// Interaction logic for ScriptXmlView.xaml
  /// </summary>
  [DesignerView(920, ".xml", KnownFileType.Xml, XmlDesignerFile = false, DragDropSupport = DragDropSupport.None, SupportsDeployment = true)]
  [Service(typeof(ScriptXmlView), ServiceType.Foreground, SupportedContainers.TorrovioIDE)]
  public partial class ScriptXmlView : Torrovio.Core.UI.Controls.TorrovioUserControl
  {
    public ScriptXmlView()
    {
      // Loads the XAML markup into this control.
      this.InitializeComponent();
    }
  }
}
