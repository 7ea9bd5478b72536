/*
 * Code-behind for a WPF user control that its DesignerView attribute ties to the .cs extension and
 * KnownFileType.Code, with XmlDesignerFile false and drag-and-drop set to none. It is also
 * declared a foreground TorrovioIDE service, and its constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.CodeAnalysis;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.TextSearch;

using Torrovio.Core;
using Torrovio.Design;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

using RaltaRix;
using Torrovio.Studio.UI.Controls;
using Torrovio.Scripting.Design.UI.Windows;

using Paragraph = Telerik.Windows.Documents.Model.Paragraph;

namespace Torrovio.Scripting.Design.UI.Views
{
  /// <summary>
  /// Interaction logic for ScriptCodeView.xaml
  /// </summary>
  /// 
  [DesignerView(900, ".cs", KnownFileType.Code, XmlDesignerFile = false, DragDropSupport = DragDropSupport.None)]
  [Service(typeof(Torrovio.Scripting.Design.UI.Views.ScriptCodeView), ServiceType.Foreground, SupportedContainers.TorrovioIDE)]
  public partial class ScriptCodeView : Torrovio.Core.UI.Controls.TorrovioUserControl
  {
    public ScriptCodeView()
    {
      // Has to run before any element named in the markup is used.
      this.InitializeComponent();
    }
  }
}
