/*
 * Code-behind for a WPF window built on TorrovioWindow rather than a user control, declared a
 * foreground TorrovioIDE service. Its constructor only loads the window's XAML layout.
 */
using Torrovio.Core.UI.Controls;
using System.Windows;
using System.Windows.Controls;
using RaltaRix;
using Torrovio.RaltaRix;

namespace Torrovio.Scripting.Design.UI.Windows
{
  /// <summary>
  /// Interaction logic for JsonSchemaEditorWindow.xaml
  /// </summary>
  [Service(typeof(Torrovio.Scripting.Design.UI.Windows.JsonSchemaEditorWindow), ServiceType.Foreground, SupportedContainers.TorrovioIDE)]
  public partial class JsonSchemaEditorWindow : Torrovio.Core.UI.Controls.TorrovioWindow
  {
    public JsonSchemaEditorWindow()
    {
      // Builds the window content from its markup.
      this.InitializeComponent();
    }
  }
}
