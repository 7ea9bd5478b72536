using System.Collections.ObjectModel;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// One task row of the Review Tasks window: its description, the kind and name of its component, the project item
/// chosen for it from the row's own list, and the state of its inline edits.
/// </summary>
public class ReviewTaskItemModel : BindableBase
{
    private string mTaskDescription;
    private ComponentTaskType mComponentType;
    private string mComponentName;
    private bool mIsPriorTaskOutput;
    private ReviewProjectItemModel mSelectedProjectItem;
    private string mSelectedNewItemDisplayName;
    private string mNewItemName;
    private bool mIsEditingNewItemName;
    private bool mIsEditingDescription;
    private ObservableCollection<ReviewProjectItemModel> mAvailableProjectItems;

    public string TaskDescription
    {
        get => mTaskDescription;
        set => SetProperty(ref mTaskDescription, value);
    }

    public ComponentTaskType ComponentType
    {
        get => mComponentType;
        set => SetProperty(ref mComponentType, value);
    }

    public string ComponentName
    {
        get => mComponentName;
        set => SetProperty(ref mComponentName, value);
    }

    public bool IsPriorTaskOutput
    {
        get => mIsPriorTaskOutput;
        set => SetProperty(ref mIsPriorTaskOutput, value);
    }

    public ReviewProjectItemModel SelectedProjectItem
    {
        get => mSelectedProjectItem;
        set => SetProperty(ref mSelectedProjectItem, value);
    }

    public string SelectedNewItemDisplayName
    {
        get => mSelectedNewItemDisplayName;
        set => SetProperty(ref mSelectedNewItemDisplayName, value);
    }

    public string NewItemName
    {
        get => mNewItemName;
        set => SetProperty(ref mNewItemName, value);
    }

    public bool IsEditingNewItemName
    {
        get => mIsEditingNewItemName;
        set => SetProperty(ref mIsEditingNewItemName, value);
    }

    public bool IsEditingDescription
    {
        get => mIsEditingDescription;
        set => SetProperty(ref mIsEditingDescription, value);
    }

    public ObservableCollection<ReviewProjectItemModel> AvailableProjectItems
    {
        get => mAvailableProjectItems;
        set => SetProperty(ref mAvailableProjectItems, value);
    }
}
