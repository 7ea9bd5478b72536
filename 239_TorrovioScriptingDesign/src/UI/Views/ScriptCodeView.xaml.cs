using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.CodeAnalysis;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.TextSearch;

using Torrovio.Core;
using Torrovio.Design;
using Torrovio.Core.UI.Controls;
using Torrovio.Core.UI.Web;
using Torrovio.Core.UIDesign;
using Torrovio.Core.UI.WPF;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

using RaltaRix;
using ViewOverrides = Torrovio.Scripting.UI.Windows.ViewOverrides;
using JSONSchema = Torrovio.Scripting.Design.UI.Controls.JSONSchemaModelling;
using Torrovio.Studio.UI.Controls;
using Torrovio.Scripting.Diagnostics;
using Torrovio.Scripting.Diagnostics.Contracts;
using Torrovio.Scripting.Utility;
using Torrovio.Scripting.Design.Diagnostics;
using Torrovio.Scripting.Core.Decorator;
using Torrovio.Scripting.Core.Diagnostics;
using Torrovio.Scripting.Design.UI.Windows;

using EditorContainer = Torrovio.RaltaRix.Design.EditorContainer;
using Paragraph = Telerik.Windows.Documents.Model.Paragraph;
using ManagerErrorProvider = Torrovio.Scripting.Design.Diagnostics.ErrorManager;

namespace Torrovio.Scripting.Design.UI.Views
{
  /// <summary>
  /// Interaction logic for ScriptCodeView.xaml
  /// </summary>
  /// 
  [DesignerView(900, ".cs", KnownFileType.CSharp, XmlDesignerFile = false, DragDropSupport = DragDropSupport.NoDragDrop)]
  [Service(typeof(Torrovio.Scripting.Design.UI.Views.ScriptCodeView), ServiceType.Foreground, SupportedContainers.TorrovioIDE)]
  public partial class ScriptCodeView : Torrovio.Core.UI.Controls.TorrovioUserControl
  {
    public ScriptCodeView()
    {
      this.InitializeComponent();
    }
  }
}
