using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.LegacyUpgrade.Shared.Models;

namespace Torrovio.LegacyUpgrade.Shared.ViewModels;

/// <summary>
/// The main project dialog (<see cref="UI.Windows.MainProjectSelectorWindow"/>) of a legacy solution with several main
/// projects: it is given their files and its result is the name of the one picked, null when cancelled.
/// </summary>
public class MainProjectSelectorViewModel : ModelBindableBase, IDialogResultProvider<string>, IDialogInitializer
{
    private bool mCloseWindow;
    private ProjectItemModel mSelectedProject;

    public MainProjectSelectorViewModel(ICommandFactory commandFactory)
    {
        OkCommand = commandFactory.CreateCommand(OkExecute, parameter => SelectedProject != null);
        CancelCommand = commandFactory.CreateCommand(CancelExecute);
    }

    public IList<ProjectItemModel> Projects { get; private set; } = new List<ProjectItemModel>();

    public ProjectItemModel SelectedProject
    {
        get => mSelectedProject;
        set
        {
            mSelectedProject = value;
            RaisePropertyChanged(nameof(SelectedProject));
        }
    }

    public ICommand OkCommand { get; }

    public ICommand CancelCommand { get; }

    public string Result { get; private set; }

    public bool CloseWindow
    {
        get => mCloseWindow;
        set
        {
            mCloseWindow = value;
            RaisePropertyChanged(nameof(CloseWindow));
        }
    }

    public void InitializeDialog(object arguments = null)
    {
        Projects = ((IEnumerable<string>)arguments).Select(p => new ProjectItemModel { ProjectName = Path.GetFileNameWithoutExtension(p) }).ToList();
        RaisePropertyChanged(nameof(Projects));
        SelectedProject = Projects.FirstOrDefault();
        Result = null;
    }

    protected internal void OkExecute(object parameter)
    {
        Result = SelectedProject?.ProjectName;
        CloseWindow = true;
    }

    protected internal void CancelExecute(object parameter)
    {
        Result = null;
        CloseWindow = true;
    }
}
