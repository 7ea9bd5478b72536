#region Imports
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Torrovio.Core.UI.Controls;
using Torrovio.Studio.UI.Behaviors;
using Torrovio.Studio.UI.Controls;
using Torrovio.Studio.UI.Utils;
using Torrovio.RaltaRix;
#endregion


namespace Torrovio.Design.UI
{
  /// <summary>
  /// Interaction logic for TreeViewEditorWindow.xaml
  /// </summary>
  //Disable resharper from attempting to convert strings to text keys
  //ReSharper disable LocalizableElement
  [Service(typeof(Torrovio.Design.UI.TreeViewEditorWindow), ServiceType.Transient, SupportedContainers.Design)]
  public partial class TreeViewEditorWindow : TorrovioWindow
  {
    /// <summary>
    /// New each time the dialog service asks (a closed window cannot show again); its view model,
    /// TreeViewEditorViewModel, comes from ViewModelLocator.
    /// </summary>
    public TreeViewEditorWindow()
    {
      // Builds the XAML tree; the treeView field is null until this runs.
      InitializeComponent();
    }
  }
}
