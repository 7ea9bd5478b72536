/*
 * Lets the user add, rename and delete environments in a dialog and stages every change locally
 * until submit. InitializeDialog fills EnvironmentItemModels from the override service and exposes
 * them to the view through a CollectionViewSource. Items loaded from the service carry their
 * EnvironmentInformation, while items added through the add dialog have none. Deleting a loaded
 * item records its id. Submit applies removals first, then additions and renames, sends a single
 * change notification if anything changed, and reports through Result whether anything did.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using RaltaRix.Design;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Services;
using Torrovio.Environments.Design.Models;
using Torrovio.Environments.Design.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Shared.Collections;

namespace Torrovio.Environments.Design.ViewModels;

/// <summary>
/// Represents a view model for editing environments.
/// </summary>
[Service(typeof(EditEnvironmentsViewModel))]
public class EditEnvironmentsViewModel : BindableBase, IDialogResultProvider<bool>, IDialogInitializer
{
    private readonly IEnvironmentOverrideService mEnvironmentOverrideService;
    private readonly IDialogService mDialogService;
    private bool mCloseWindow;
    /// <summary>
    /// Wraps EnvironmentItemModels so the view receives an ICollectionView. It is null until
    /// InitializeDialog or the designer constructor creates it, and until then Environments returns
    /// null.
    /// </summary>
    private System.Windows.Data.CollectionViewSource mEnvironments;

    /// <summary>
    /// Gets environment item model.
    /// </summary>
    protected internal RangeObservableCollection<EditEnvironmentsItemModel> EnvironmentItemModels { get; } = new();

    /// <summary>
    /// Gets list of deleted environments.
    /// </summary>
    protected internal List<ComponentIdentity> DeletedEnvironments { get; } = new();

    /// <summary>
    /// Dev constructor that initializes a new instance of the <see cref="EditEnvironmentsViewModel"/> class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public EditEnvironmentsViewModel()
    {
        // Sample environments for the designer only. No services or commands are set on this path.
        var env1 = new Core.Environments.EnvironmentInformation()
        {
            Id = new ComponentIdentity("id1"),
            Name = "env1"
        };

        var env2 = new Core.Environments.EnvironmentInformation()
        {
            Id = new ComponentIdentity("id2"),
            Name = "env2"
        };

        mEnvironments = new System.Windows.Data.CollectionViewSource
        {
            Source = EnvironmentItemModels
        };

        // Designer items get DisplayName equal to Name, like items loaded at run time.
        EnvironmentItemModels.AddRange([
            new EditEnvironmentsItemModel
            {
                EnvironmentInformation = env1,
                DisplayName = env1.Name
            },
            new EditEnvironmentsItemModel
            {
                EnvironmentInformation = env2,
                DisplayName = env2.Name
            }
        ]);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EditEnvironmentsViewModel"/> class.
    /// </summary>
    /// <param name="environmentOverrideService">Environment override service.</param>
    /// <param name="commandFactory">Command factory.</param>
    /// <param name="dialogService">Dialog service instance.</param>
    public EditEnvironmentsViewModel(
        IEnvironmentOverrideService environmentOverrideService,
        ICommandFactory commandFactory,
        IDialogService dialogService)
    {
        // Services are kept for loading, applying changes and opening the add dialog.
        mEnvironmentOverrideService = environmentOverrideService;
        mDialogService = dialogService;

        CancelCommand = commandFactory.CreateCommand(CancelExecute);
        SubmitCommand = commandFactory.CreateCommand(SubmitExecute, SubmitCanExecute);
        DeleteCommand = commandFactory.CreateCommand(DeleteExecute);
        AddEnvironmentCommand = commandFactory.CreateCommand(AddEnvironmentExecute);
    }

    /// <summary>
    /// The arguments are not used. Environments are appended to EnvironmentItemModels without
    /// clearing it first.
    /// </summary>
    public void InitializeDialog(object arguments = null)
    {
        // The view source is created over the collection before it is filled. Environments is
        // raised at the end so bindings pick up the new view.
        mEnvironments = new System.Windows.Data.CollectionViewSource
        {
            Source = EnvironmentItemModels
        };

        var environments = mEnvironmentOverrideService.GetEnvironments();
        // DisplayName starts equal to the stored Name. SubmitExecute compares the two to detect a
        // rename.
        environments.ForEach(e =>
        {
            EnvironmentItemModels.Add(new EditEnvironmentsItemModel
            {
                EnvironmentInformation = e,
                DisplayName = e.Name
            });
        });

        RaisePropertyChanged(nameof(Environments));
    }

    /// <summary>
    /// Gets or sets result.
    /// </summary>
    public bool Result { get; set; }

    /// <summary>
    /// Gets submit command.
    /// </summary>
    public ICommand SubmitCommand { get; }


    /// <summary>
    /// Gets cancel command.
    /// </summary>
    public ICommand CancelCommand { get; }

    /// <summary>
    /// Gets delete command.
    /// </summary>
    public ICommand DeleteCommand { get; }

    /// <summary>
    /// Gets add environment command.
    /// </summary>
    public ICommand AddEnvironmentCommand { get; }

    /// <summary>
    /// Gets or sets a value indicating whether the window containing the user control should be closed.
    /// </summary>
    public bool CloseWindow
    {
        get => mCloseWindow;
        set
        {
            mCloseWindow = value;
            RaisePropertyChanged(nameof(CloseWindow));
        }
    }

    /// <summary>
    /// Gets environment items.
    /// </summary>
    public ICollectionView Environments => mEnvironments?.View;

    /// <summary>
    /// Sets dialog result and closes window.
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    protected internal void CancelExecute(object obj)
    {
        // Nothing reaches the service before submit, so cancel discards every staged change and
        // leaves Result false.
        CloseWindow = true;
    }

    /// <summary>
    /// Applies all changes to environments and closes window.
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    protected internal void SubmitExecute(object obj)
    {
        // Deletions alone count as a change.
        var hasChanges = DeletedEnvironments.Count > 0;

        // Removals are sent before any additions or renames.
        DeletedEnvironments.ForEach(i =>
        {
            mEnvironmentOverrideService.RemoveEnvironment(i);
        });

        foreach (var item in EnvironmentItemModels)
        {
            // A missing EnvironmentInformation marks an item added in this dialog. It is created
            // by name, and continue skips the rename check.
            if (item.EnvironmentInformation == null)
            {
                mEnvironmentOverrideService.AddEnvironment(item.DisplayName);
                hasChanges = true;
                continue;
            }
            else if (item.DisplayName != item.EnvironmentInformation.Name)
            {
                // Renames go by id. Example: "Dev" loaded and edited to "Development" results in
                // RenameEnvironment(id, "Development"). Unedited items send nothing.
                mEnvironmentOverrideService.RenameEnvironment(item.EnvironmentInformation.Id, item.DisplayName);
                hasChanges = true;
            }
        }

        // One notification covers all changes, and it is sent only when something changed.
        if (hasChanges)
        {
            mEnvironmentOverrideService.NotifyEnvironmentsChanged();
        }

        // True when at least one removal, addition or rename was sent.
        // EditEnvironmentOverrideViewModel rebuilds its object only when this is true.
        Result = hasChanges;
        CloseWindow = true;
    }

    /// <summary>
    /// Adds delete environment to delete list.
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    protected internal void DeleteExecute(object obj)
    {
        // Any other argument, including null, throws.
        if (obj is not EditEnvironmentsItemModel item)
        {
            throw new ArgumentException($"Item of {typeof(EditEnvironmentsItemModel)} type is expected.");
        }

        // Items added in this dialog have no id and were never stored, so removing them from the
        // list is enough.
        if (item.EnvironmentInformation != null)
        {
            DeletedEnvironments.Add(item.EnvironmentInformation.Id);
        }

        EnvironmentItemModels.Remove(item);
        // Environments is raised so the view refreshes after the removal.
        RaisePropertyChanged(nameof(Environments));
    }

    /// <summary>
    /// Adds new environment to list.
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    protected internal void AddEnvironmentExecute(object obj)
    {
        // The current items are passed so the add dialog rejects names already present, including
        // unsubmitted additions and edited display names.
        var result = mDialogService.ShowDialog<AddEnvironmentWindow, string>(EnvironmentItemModels);
        // Cancel returns null, so nothing is added.
        if (string.IsNullOrWhiteSpace(result))
        {
            return;
        }

        // The new item has no EnvironmentInformation, so SubmitExecute creates it through
        // AddEnvironment.
        EnvironmentItemModels.Add(new EditEnvironmentsItemModel
        {
            DisplayName = result
        });
    }

    /// <summary>
    /// Determines whether submit command can execute.
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    /// <returns>Flag value indicating whether the submit command can execute.</returns>
    protected internal bool SubmitCanExecute(object obj)
    {
        // A blank name on any item disables submit.
        if (EnvironmentItemModels.Any(e => string.IsNullOrWhiteSpace(e.DisplayName)))
        {
            return false;
        }

        // Every ordered pair is compared ignoring case, so each pair is checked twice: n items
        // need n(n-1) comparisons. For example, "Dev" and "DEV" disable submit. An empty list
        // passes both checks and returns true.
        for (var i = 0; i < EnvironmentItemModels.Count; i++)
        {
            for (var j = 0; j < EnvironmentItemModels.Count; j++)
            {
                if (i == j)
                {
                    continue;
                }

                var environment = EnvironmentItemModels[i];
                var otherEnvironment = EnvironmentItemModels[j];

                if (string.Compare(environment.DisplayName, otherEnvironment.DisplayName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return false;
                }
            }
        }

        return true;
    }
}
