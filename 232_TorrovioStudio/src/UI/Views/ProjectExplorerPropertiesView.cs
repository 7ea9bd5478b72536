/*
 * Item explorer properties view, marked by its attributes as a singleton for
 * IProjectExplorerPropertiesView and as the ExplorerPropertyView content of the "ITEM EXPLORER"
 * control; construction only loads markup.
 */
namespace Torrovio.Studio.UI.Views;

using Torrovio.Core.Shared;
using Torrovio.Core.UI.Controls;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;

[Registration(RegistrationType.Singleton, typeof(IProjectExplorerPropertiesView))]
[ExplorerControl(10, KnownExplorerType.None, "ITEM EXPLORER", ExplorerControlContentType.ExplorerPropertyView, typeof(IProjectExplorerPropertiesView))]
public partial class ProjectExplorerPropertiesView : TorrovioUserControl, IProjectExplorerPropertiesView
{
    public ProjectExplorerPropertiesView()
    {
        this.InitializeComponent();
    }
}
