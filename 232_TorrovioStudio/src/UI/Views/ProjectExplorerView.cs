/*
 * Item explorer view, marked as a singleton for IProjectExplorerView and as the ExplorerView
 * content of the same "ITEM EXPLORER" control; construction only loads markup.
 */
namespace Torrovio.Studio.UI.Views;

using Torrovio.Core.Shared;
using Torrovio.Core.UI.Controls;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;

[Registration(RegistrationType.Singleton, typeof(IProjectExplorerView))]
[ExplorerControl(10, KnownExplorerType.None, "ITEM EXPLORER", ExplorerControlContentType.ExplorerView, typeof(IProjectExplorerView))]
public partial class ProjectExplorerView : TorrovioUserControl, IProjectExplorerView
{
    public ProjectExplorerView()
    {
        this.InitializeComponent();
    }
}
