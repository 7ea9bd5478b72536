using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// One entry of the project-item combo box of the Review Tasks window: an existing project item (by id, name and type),
/// a new item to create, the output of the prior task, the "Create new" entry, or a group header.
/// </summary>
public class ReviewProjectItemModel : BindableBase
{
    private string mName;

    public ReviewProjectItemModel(string id, string name, string itemType)
    {
        Id = id;
        mName = name;
        ItemType = itemType;
    }

    private ReviewProjectItemModel(string name)
    {
        mName = name;
    }

    public string Id { get; }

    public string Name
    {
        get => mName;
        set => SetProperty(ref mName, value);
    }

    public string ItemType { get; }

    public bool IsCreateNew { get; private set; }

    public bool IsGroupHeader { get; private set; }

    public bool IsNewItem { get; private set; }

    public bool IsPriorTaskOutput { get; private set; }

    /// <summary>The "Create new" entry: choosing it starts typing the name of a new item.</summary>
    public static ReviewProjectItemModel CreateNew() => new ReviewProjectItemModel("Create new") { IsCreateNew = true };

    /// <summary>A header that groups the entries below it; it cannot be selected.</summary>
    public static ReviewProjectItemModel CreateGroupHeader(string header) => new ReviewProjectItemModel(header) { IsGroupHeader = true };

    /// <summary>An item that is not in the project yet and is created under the given name.</summary>
    public static ReviewProjectItemModel CreateNewItem(string name) => new ReviewProjectItemModel(name) { IsNewItem = true };

    /// <summary>The output of the task before: the automation that task creates.</summary>
    public static ReviewProjectItemModel CreatePriorTaskOutput() => new ReviewProjectItemModel("Prior task output") { IsPriorTaskOutput = true };
}
