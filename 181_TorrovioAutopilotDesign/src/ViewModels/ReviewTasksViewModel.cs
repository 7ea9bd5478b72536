/*
 * Drives a dialog where the user reviews a proposed list of component tasks before they are
 * accepted, with each row pairing a task description with a project item picked from a grouped
 * list. InitializeControl turns the incoming ReviewTasksData into rows and a master item list, and
 * SubmitExecute or CancelExecute write the outcome back onto that same object and call Complete.
 * Every change to the master list goes through RebuildAvailableProjectItems, which refills a
 * shared observable list. Its change events are copied into a separate list for each row, so one
 * row can hold its own blank editing entry. Workspace file events and global component events keep
 * the master list current until Dispose detaches them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using RaltaRix.Design;
using Torrovio.Autopilot.Design;
using Torrovio.Autopilot.Design.Capabilities.Automate;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Autopilot.Design.UI.TasksHubUI;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Core.UI.DragDrop;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using ComponentTask = Torrovio.Autopilot.Design.ResponseModels.ComponentTask;

namespace Torrovio.Autopilot.Design.ViewModels
{
    /// <summary>
    /// Serves as the control's view model through IControlInitializer, accepts task-row drops
    /// through IDragDropTarget, and releases its event subscriptions through IDisposable.
    /// </summary>
    [Service(typeof(ReviewTasksViewModel), ServiceType.ServiceDependent, SupportedContainers.TorrovioControl)]
    public class ReviewTasksViewModel : BindableBase, IControlInitializer, IDragDropTarget, IDisposable
    {
        /// <summary>
        /// Captions for the two group header entries that RebuildAvailableProjectItems places above
        /// the new items and above the existing items.
        /// </summary>
        private const string NEW_ITEMS_HEADER = "New items";
        private const string EXISTING_ITEMS_HEADER = "Existing items";

        /// <summary>
        /// Services are nullable because the parameterless constructor leaves them unset. Each use
        /// either checks for null or relies on the injecting constructor having run.
        /// </summary>
        private readonly IComponentInfoService? mComponentInfoService;
        private readonly IWorkspaceIndexService? mWorkspaceIndexService;
        private readonly IFileSupportService? mFileSupportService;
        private readonly IGlobalComponentChangeService? mGlobalComponentChangeService;
        private readonly IAutopilotEnabledTypeLoaderService? mAutopilotEnabledTypeLoaderService;
        private readonly IFileService? mFileService;
        /// <summary>
        /// Shared with the caller: InitializeControl stores it, and submit or cancel write the
        /// outcome onto it before calling Complete.
        /// </summary>
        private ReviewTasksData? mArguments;
        private CancellationTokenRegistration? mCancellationRegistration;
        /// <summary>
        /// Lookup from component id text to its ProjectComponent, compared ignoring case, which
        /// BuildAcceptedTasks uses to hand back the original ComponentId. Workspace and global
        /// component events add, rename and remove entries.
        /// </summary>
        private Dictionary<string, ProjectComponent>? mProjectComponentsById;
        /// <summary>
        /// Master list of selectable items. The displayed lists are rebuilt from it, so item
        /// changes are made here and then followed by RebuildAvailableProjectItems.
        /// </summary>
        private List<ReviewProjectItemModel>? mAllProjectItems;
        /// <summary>
        /// Grouped list derived from the master list; in the injecting constructor its
        /// CollectionChanged events are mirrored into every tracked row's own list by
        /// OnSharedAvailableProjectItemsChanged.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<ReviewProjectItemModel> mAvailableProjectItems;
        /// <summary>
        /// Each row's own copy of the grouped list, bound as that row's AvailableProjectItems; a
        /// row present as a key here is one this class still tracks.
        /// </summary>
        private readonly Dictionary<ReviewTaskItemModel, System.Collections.ObjectModel.ObservableCollection<ReviewProjectItemModel>> mRowAvailableItems;
        /// <summary>
        /// Blank new-item entry added to only one row's list while that row is typing a new item
        /// name; null or absent when the row is not typing.
        /// </summary>
        private readonly Dictionary<ReviewTaskItemModel, ReviewProjectItemModel?> mRowEditingPlaceholders;
        /// <summary>
        /// Per-row guard: while true, OnRowPropertyChanged ignores SelectedProjectItem changes on
        /// that row, so code that re-points or clears a selection does not re-enter the handler.
        /// </summary>
        private readonly Dictionary<ReviewTaskItemModel, bool> mRowSuppressSelectionChange;
        /// <summary>
        /// These flags keep subscribe and unsubscribe from attaching or detaching the same handlers
        /// twice.
        /// </summary>
        private bool mIsSubscribedToWorkspaceEvents;
        private bool mIsSubscribedToGlobalComponentEvents;
        /// <summary>
        /// Makes Dispose do nothing after its first completed call.
        /// </summary>
        private bool mIsDisposed;

        /// <summary>
        /// Rows shown in the dialog, in the order they are submitted; drag-drop reorders this
        /// collection directly.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ReviewTaskItemModel> Tasks { get; } = new System.Collections.ObjectModel.ObservableCollection<ReviewTaskItemModel>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ReviewTasksViewModel"/> class.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ReviewTasksViewModel()
        {
            // Fills the grouped list with fixed entries before any row exists, because
            // CreateTaskRow copies the list as it stands at that moment. No services are injected
            // here, and the shared-list change handler is not attached.
            mAvailableProjectItems = new System.Collections.ObjectModel.ObservableCollection<ReviewProjectItemModel>();
            mRowAvailableItems = new Dictionary<ReviewTaskItemModel, System.Collections.ObjectModel.ObservableCollection<ReviewProjectItemModel>>();
            mRowEditingPlaceholders = new Dictionary<ReviewTaskItemModel, ReviewProjectItemModel?>();
            mRowSuppressSelectionChange = new Dictionary<ReviewTaskItemModel, bool>();

            var createNew = ReviewProjectItemModel.CreateNew();
            var newItemsHeader = ReviewProjectItemModel.CreateGroupHeader(NEW_ITEMS_HEADER);
            var existingHeader = ReviewProjectItemModel.CreateGroupHeader(EXISTING_ITEMS_HEADER);
            var automation = ReviewProjectItemModel.CreateNewItem("Automation");
            var customerPortal = ReviewProjectItemModel.CreateNewItem("Customer Portal");
            var loginApp = new ReviewProjectItemModel("id-1", "Login Page Application", "WebAdapter");
            var mainScreen = new ReviewProjectItemModel("id-2", "Main Screen", "Adapter");
            var reportText = new ReviewProjectItemModel("id-3", "Report Text", "TextAdapter");
            var salesReport = new ReviewProjectItemModel("id-4", "Sales Report", "ExcelConnector");
            var priorTaskOutput = ReviewProjectItemModel.CreatePriorTaskOutput();

            mAvailableProjectItems.Add(newItemsHeader);
            mAvailableProjectItems.Add(automation);
            mAvailableProjectItems.Add(customerPortal);
            mAvailableProjectItems.Add(priorTaskOutput);
            mAvailableProjectItems.Add(createNew);
            mAvailableProjectItems.Add(existingHeader);
            mAvailableProjectItems.Add(loginApp);
            mAvailableProjectItems.Add(mainScreen);
            mAvailableProjectItems.Add(reportText);
            mAvailableProjectItems.Add(salesReport);

            // Each row's selection points at an instance inside its own copied list, since the
            // copy holds the same item objects as the shared list.
            var mockRow1 = CreateTaskRow();
            mockRow1.TaskDescription = "Navigate to the login page, wait for it to fully load, and enter the user credentials including username and password into the appropriate input fields";
            mockRow1.ComponentType = ComponentTaskType.Application;
            mockRow1.SelectedProjectItem = loginApp;

            var mockRow2 = CreateTaskRow();
            mockRow2.TaskDescription = "Extract data from main screen table";
            mockRow2.ComponentType = ComponentTaskType.Application;
            mockRow2.SelectedProjectItem = mainScreen;

            var mockRow3 = CreateTaskRow();
            mockRow3.TaskDescription = "Write extracted data to Excel report";
            mockRow3.ComponentType = ComponentTaskType.ExcelConnector;
            mockRow3.SelectedProjectItem = salesReport;

            var mockRow4 = CreateTaskRow();
            mockRow4.TaskDescription = "Process text file output from previous step";
            mockRow4.ComponentType = ComponentTaskType.Application;
            mockRow4.SelectedProjectItem = priorTaskOutput;

            var mockRow5 = CreateTaskRow();
            mockRow5.TaskDescription = "Create a new automation for comprehensive error handling";
            mockRow5.ComponentType = ComponentTaskType.Application;
            mockRow5.SelectedProjectItem = automation;

            Tasks.Add(mockRow1);
            Tasks.Add(mockRow2);
            Tasks.Add(mockRow3);
            Tasks.Add(mockRow4);
            Tasks.Add(mockRow5);
        }

        /// <summary>
        /// Stores the services, creates the empty collections and attaches the handler that mirrors
        /// grouped-list changes into rows, all before any row can exist. Each command delegates to
        /// a private handler, and only SubmitCommand has a can-execute check.
        /// </summary>
        public ReviewTasksViewModel(
          ICommandFactory commandFactory,
          IComponentInfoService componentInfoService,
          IWorkspaceIndexService workspaceIndexService,
          IFileSupportService fileSupportService,
          IGlobalComponentChangeService globalComponentChangeService,
          IAutopilotEnabledTypeLoaderService autopilotEnabledTypeLoaderService,
          IFileService fileService)
        {
            mComponentInfoService = componentInfoService;
            mWorkspaceIndexService = workspaceIndexService;
            mFileSupportService = fileSupportService;
            mGlobalComponentChangeService = globalComponentChangeService;
            mAutopilotEnabledTypeLoaderService = autopilotEnabledTypeLoaderService;
            mFileService = fileService;

            mAvailableProjectItems = new System.Collections.ObjectModel.ObservableCollection<ReviewProjectItemModel>();
            mAvailableProjectItems.CollectionChanged += OnSharedAvailableProjectItemsChanged;
            mRowAvailableItems = new Dictionary<ReviewTaskItemModel, System.Collections.ObjectModel.ObservableCollection<ReviewProjectItemModel>>();
            mRowEditingPlaceholders = new Dictionary<ReviewTaskItemModel, ReviewProjectItemModel?>();
            mRowSuppressSelectionChange = new Dictionary<ReviewTaskItemModel, bool>();

            AddNewTaskCommand = commandFactory.CreateCommand(AddNewTaskExecute);
            SubmitCommand = commandFactory.CreateCommand(SubmitExecute, SubmitCanExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
            EditDescriptionCommand = commandFactory.CreateCommand(EditDescriptionExecute);
            CommitEditCommand = commandFactory.CreateCommand(CommitEditExecute);
            CommitNewItemNameCommand = commandFactory.CreateCommand(CommitNewItemNameExecute);
            SelectExistingItemCommand = commandFactory.CreateCommand(SelectExistingItemExecute);
            ValidateSelectedNewItemCommand = commandFactory.CreateCommand(ValidateSelectedNewItemExecute);
            DeleteTaskCommand = commandFactory.CreateCommand(DeleteTaskExecute);
        }

        /// <summary>
        /// Initializes the view model with the provided arguments, populating the task list,
        /// available project components, and existing tasks. Called by the container via
        /// <see cref="IControlInitializer"/> before the window is shown.
        /// </summary>
        /// <param name="arguments">
        /// A <see cref="ReviewTasksData"/> instance containing TaskResult (ComponentTasks),
        /// ProjectComponents, ApplicationName, and a task completion source.
        /// </param>
        public void InitializeControl(object? arguments = null)
        {
            // Rejects a missing or wrongly typed argument with an exception instead of continuing
            // without a master list.
            if (arguments is null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            if (arguments is not ReviewTasksData reviewData)
            {
                throw new ArgumentException($"Expected {nameof(ReviewTasksData)}, got {arguments.GetType().Name}.", nameof(arguments));
            }

            mArguments = reviewData;

            // Components with a null id, or an id whose text is empty, are skipped. Duplicate ids
            // are collapsed ignoring case, and the first one is kept: ids "ABC" and "abc" give a
            // single entry under "ABC".
            var projectComponents = reviewData.ProjectComponents ?? new List<ProjectComponent>();
            mProjectComponentsById = projectComponents
                .Where(p => p.ComponentId != null && !string.IsNullOrEmpty(p.ComponentId.ToString()))
                .GroupBy(p => p.ComponentId.ToString()!, System.StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), System.StringComparer.OrdinalIgnoreCase);

            // Builds one selectable item per component with a usable id, typed through
            // ResolveItemType. The query is deferred and runs when BuildAvailableItems enumerates
            // it.
            var projectItems = projectComponents
                .Where(p => p.ComponentId != null && !string.IsNullOrEmpty(p.ComponentId.ToString()))
                .Select(p => new ReviewProjectItemModel(p.ComponentId!.ToString()!, p.Name, ResolveItemType(p)));

            // A missing task result gives an empty task list and therefore no rows.
            var tasks = reviewData.TaskResult?.Tasks ?? new List<ComponentTask>();

            // Order matters here. BuildAvailableItems creates the master list that
            // CreateNewProjectItem dereferences. The new items must be in the grouped list before
            // BuildTaskRows runs, because each row copies that list when it is created and
            // resolves its selection against the copy.
            BuildAvailableItems(projectItems);

            // Surface catalog components that the AI referenced but are not yet in the project
            // (IsNewComponent == true). Without this, ResolveSelectedProjectItem() cannot match
            // them to a project item and the task rows are rendered blank.
            foreach (var task in tasks)
            {
                if (task.IsNewComponent && !string.IsNullOrWhiteSpace(task.ComponentName))
                {
                    CreateNewProjectItem(task.ComponentName!);
                }
            }

            BuildTaskRows(tasks);

            // Events are attached only after the rows and items exist, since the handlers read
            // both the master list and the rows.
            SubscribeToWorkspaceEvents();
        }

        public System.Collections.ObjectModel.ObservableCollection<ReviewProjectItemModel> AvailableProjectItems => mAvailableProjectItems;

        public ICommand AddNewTaskCommand { get; }

        public ICommand SubmitCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand EditDescriptionCommand { get; }

        public ICommand CommitEditCommand { get; }

        public ICommand CommitNewItemNameCommand { get; }

        public ICommand SelectExistingItemCommand { get; }

        public ICommand ValidateSelectedNewItemCommand { get; }

        public ICommand DeleteTaskCommand { get; }

        // -------------------------------------------------------------------
        // Command handlers
        // -------------------------------------------------------------------
        private void AddNewTaskExecute(object? parameter)
        {
            // The new row starts with a copy of the current grouped list and no description or
            // selection, so SubmitCanExecute stays false until the user fills it in.
            var newRow = CreateTaskRow();
            Tasks.Add(newRow);

            // Set and start editing immediately so the task description TextBox gains focus.
            newRow.IsEditingDescription = true;
            // Keeps at most one row in description-editing mode.
            NotifyRowEditStarted(newRow);
        }

        private bool SubmitCanExecute(object? parameter)
        {
            // An empty task list cannot be submitted.
            if (Tasks.Count == 0)
            {
                return false;
            }

            // Every row needs a non-blank description and must either be a prior-task-output row
            // or hold a selection that HasValidSelection accepts. Example: two rows, where the
            // second has a description but no selection, gives false.
            var allRowsValid = Tasks.All(t =>
                !string.IsNullOrWhiteSpace(t.TaskDescription)
                && (t.IsPriorTaskOutput || HasValidSelection(t)));
            return allRowsValid;
        }

        /// <summary>
        /// Builds the task list from the current rows, sets it on the shared arguments,
        /// and completes the task so the caller's wait releases. Treated as a successful submit.
        /// </summary>
        private void SubmitExecute(object? parameter)
        {
            // Without arguments there is nothing to write the result to, so the call does nothing
            // and the caller's wait is not released.
            if (mArguments is null)
            {
                return;
            }

            // AcceptedTasks is set before Complete, so the caller sees the rows when its wait
            // resumes.
            mArguments.AcceptedTasks = BuildAcceptedTasks();
            mArguments.IsCanceled = false;
            mArguments.Complete();
        }

        /// <summary>
        /// Marks the dialog as user-cancelled and completes the task so the caller's wait releases.
        /// The flag is evaluated by the caller after the wait resumes - callers should abort downstream work when it is true.
        /// </summary>
        private void CancelExecute(object? parameter)
        {
            // Relies on InitializeControl having stored the arguments. AcceptedTasks is left as it
            // was; only the flag changes.
            mArguments!.IsCanceled = true;
            mArguments.Complete();
        }

        private void EditDescriptionExecute(object? parameter)
        {
            if (parameter is not ReviewTaskItemModel row)
            {
                return;
            }

            // Entering edit mode on this row turns it off on every other row.
            row.IsEditingDescription = true;
            NotifyRowEditStarted(row);
        }

        private void CommitEditExecute(object? parameter)
        {
            if (parameter is not ReviewTaskItemModel row)
            {
                return;
            }

            // Only leaves edit mode; the description text is not touched here.
            row.IsEditingDescription = false;
        }

        private void CommitNewItemNameExecute(object? parameter)
        {
            if (parameter is not ReviewTaskItemModel row)
            {
                return;
            }

            // A blank or whitespace-only name changes nothing and leaves the row in name-editing
            // mode.
            if (!string.IsNullOrWhiteSpace(row.NewItemName))
            {
                // The trimmed name goes through CreateNewProjectItem, which returns an existing
                // new item with the same name (ignoring case) instead of adding a duplicate.
                // Typing " automation " when "Automation" exists selects the existing item.
                var newItem = CreateNewProjectItem(row.NewItemName!.Trim());
                // Clear SelectedProjectItem first so the ComboBox resets its displayed text to empty.
                // The textbox in NewItemTemplate collapses when source is null, but the ComboBox's
                // text overlay (shown when SelectedProjectItem is non-null but StandardTemplate is active)
                // retains stale text from the previous new item if we do not clear it here first.
                // Also clear any "New items" placeholder the Row has registered, since the user has
                // committed to a specific name and we are switching selection to a real (or repeated) item.
                if (newItem != null)
                {
                    // The guard stops any selection change raised while the placeholder leaves the
                    // row's list from being handled as a user pick.
                    mRowSuppressSelectionChange[row] = true;
                    try
                    {
                        RemoveEditingPlaceholder(row);
                    }
                    finally
                    {
                        mRowSuppressSelectionChange[row] = false;
                    }
                    // This assignment does pass through OnRowPropertyChanged. When the row is
                    // still marked as editing, that handler ends editing, removes any leftover
                    // placeholder and records the display name.
                    row.SelectedProjectItem = newItem;
                    row.SelectedNewItemDisplayName = newItem.Name;
                }

                // Clearing the typed name and the editing flag after the selection keeps the row
                // out of name-editing mode once the item is chosen.
                row.NewItemName = string.Empty;
                row.IsEditingNewItemName = false;
            }
        }

        private void SelectExistingItemExecute(object? parameter)
        {
            // The row comes with the item: every row's list holds the same shared items.
            if (parameter is not (ReviewTaskItemModel pickingRow, ReviewProjectItemModel selectedItem))
            {
                return;
            }

            // Accepts the pick only if the row is still in Tasks and its own list contains the
            // item, so a deleted row or an item no longer listed does nothing.
            var row = Tasks.FirstOrDefault(t => ReferenceEquals(t, pickingRow) && t.AvailableProjectItems.Contains(selectedItem));
            if (row == null)
            {
                return;
            }

            // Picking the create-new entry only clears the typed name here. Switching into
            // name-editing mode happens in OnRowPropertyChanged when the selection itself changes.
            if (selectedItem.IsCreateNew)
            {
                row.NewItemName = string.Empty;
                return;
            }

            // Choosing a real item while a name was being typed ends editing and drops this row's
            // placeholder under the guard.
            if (row.IsEditingNewItemName)
            {
                row.IsEditingNewItemName = false;
                row.NewItemName = string.Empty;
                mRowSuppressSelectionChange[row] = true;
                try
                {
                    RemoveEditingPlaceholder(row);
                }
                finally
                {
                    mRowSuppressSelectionChange[row] = false;
                }
            }

            row.SelectedProjectItem = selectedItem;

            // SelectedNewItemDisplayName holds the name of a chosen new item and is null for every
            // other kind. ValidateSelectedNewItemExecute later uses it to undo in-place renames.
            if (selectedItem.IsNewItem)
            {
                row.SelectedNewItemDisplayName = selectedItem.Name;
            }
            else
            {
                row.SelectedNewItemDisplayName = null;
            }
        }

        /// <summary>
        /// Handles focus loss on new-item combobox rows: commits the inline edit or reverts
        /// when the user tabbed away without completing the name.
        /// </summary>
        private void ValidateSelectedNewItemExecute(object? parameter)
        {
            if (parameter is not ReviewTaskItemModel row)
            {
                return;
            }

            // Only rows whose selection is a new item are checked; other selections are left
            // alone.
            var selectedItem = row.SelectedProjectItem;
            if (selectedItem == null || !selectedItem.IsNewItem)
            {
                return;
            }

            var originalDisplayName = row.SelectedNewItemDisplayName;
            // The item's Name may have been edited in place, while SelectedNewItemDisplayName
            // still holds the name the item had when it was selected.
            var name = selectedItem.Name?.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                // A blank edit restores the old name and clears the row's selection. That makes
                // SubmitCanExecute false for this row unless it is a prior-task-output row.
                selectedItem.Name = originalDisplayName;
                row.SelectedProjectItem = null;
                return;
            }

            // If the name is unchanged, compared ordinally, there is nothing to do.
            if (string.Equals(name, originalDisplayName, System.StringComparison.Ordinal))
            {
                return;
            }

            // The edited name is added as its own new item; the original item keeps its name.
            selectedItem.Name = originalDisplayName;
            // Example: item "Automation" edited to "Billing" is restored to "Automation", and a
            // new "Billing" item is created and selected. If the edit only changed case, to
            // "automation", the restored item matches ignoring case and is returned and selected
            // again.
            var replacement = CreateNewProjectItem(name);
            if (replacement != null)
            {
                row.SelectedProjectItem = replacement;
            }
        }

        private void DeleteTaskExecute(object? parameter)
        {
            if (parameter is not ReviewTaskItemModel task)
            {
                return;
            }

            // Detaching first removes the row's handler, per-row list, placeholder and guard
            // before the row leaves Tasks.
            DetachRowFromSharedItems(task);
            Tasks.Remove(task);
        }

        /// <summary>
        /// Turns description editing off on every row except the given one; it does not turn
        /// editing on for that row.
        /// </summary>
        private void NotifyRowEditStarted(ReviewTaskItemModel activeRow)
        {
            foreach (var task in Tasks)
            {
                if (!ReferenceEquals(task, activeRow))
                {
                    task.IsEditingDescription = false;
                }
            }
        }

        /// <summary>
        /// Translates view models into contract models for the caller. Order matches Tasks.
        /// </summary>
        private List<ComponentTask> BuildAcceptedTasks()
        {
            // Produces one ComponentTask per row in Tasks order, each with TaskSummary set from
            // the row's description.
            var tasks = new List<ComponentTask>();
            foreach (var row in Tasks)
            {
                var task = new ComponentTask
                {
                    TaskSummary = row.TaskDescription
                };

                // A prior-task-output row is sent as a new Automation component carrying the
                // component name it arrived with, whatever its selection.
                if (row.IsPriorTaskOutput)
                {
                    task.ComponentType = ComponentTaskType.Automation;
                    task.ComponentName = row.ComponentName;
                    task.IsNewComponent = true;
                }
                else
                {
                    var selected = row.SelectedProjectItem;
                    // An item with an id is sent as an existing component. ComponentId comes from
                    // the lookup and is null when the lookup is missing or lacks that id.
                    if (selected != null && !string.IsNullOrWhiteSpace(selected.Id))
                    {
                        task.ComponentId = mProjectComponentsById != null && mProjectComponentsById.TryGetValue(selected.Id!, out var projComp)
                            ? projComp.ComponentId
                            : null;
                        task.ComponentName = selected.Name;
                        task.ComponentType = row.ComponentType;
                        task.IsNewComponent = false;
                    }
                    else if (selected != null && selected.IsNewItem && selected.Name != null && !string.IsNullOrWhiteSpace(selected.Name))
                    {
                        task.ComponentName = selected.Name;
                        task.ComponentType = row.ComponentType;
                        task.IsNewComponent = true;
                    }
                }

                tasks.Add(task);
            }

            return tasks;
        }

        private void BuildAvailableItems(IEnumerable<ReviewProjectItemModel> projectItems)
        {
            // The master list starts with the create-new and prior-task-output entries, followed
            // by the project items sorted by name ignoring case.
            mAllProjectItems = new List<ReviewProjectItemModel>();
            mAllProjectItems.Add(ReviewProjectItemModel.CreateNew());
            mAllProjectItems.Add(ReviewProjectItemModel.CreatePriorTaskOutput());
            foreach (var item in projectItems.OrderBy(p => p.Name, System.StringComparer.OrdinalIgnoreCase))
            {
                mAllProjectItems.Add(item);
            }

            RebuildAvailableProjectItems();
        }

        /// <summary>
        /// Rebuilds the grouped list from the master list and puts each row's selection back. The
        /// final order is: a "New items" header and the new items (if any), the prior-task-output
        /// entries, the create-new entry, then an "Existing items" header and the remaining items
        /// sorted by name ignoring case. Header entries are new instances on every rebuild.
        /// </summary>
        private void RebuildAvailableProjectItems()
        {
            // Preserve each row's current selection so list rebuilds (e.g. adding a new
            // item via CreateNewProjectItem) do not reset existing rows' SelectedItem.
            var preservedSelections = Tasks
                .Select(t => (Row: t, SelectedItem: t.SelectedProjectItem))
                .ToList();

            // Strip any pending new-item inline-editor placeholders before rebuilding.
            // Per-row placeholders are managed independently and re-injected per row when the shared list is reset.
            var blankNewItems = mAllProjectItems!.Where(p => p.IsNewItem && string.IsNullOrWhiteSpace(p.Name)).ToList();
            // Drops new items whose name is blank. Per-row placeholders are not in the master
            // list, so they are unaffected.
            foreach (var blankItem in blankNewItems)
            {
                mAllProjectItems.Remove(blankItem);
            }

            // Clear raises a Reset that empties every row's list except its placeholder. Each Add
            // below is then inserted into every row's list at the same index. With a placeholder
            // P, a row's list goes from [P] to [header, P] to [header, item, P], so the
            // placeholder ends up last.
            mAvailableProjectItems.Clear();
            var filtered = new List<ReviewProjectItemModel>();

            var newItems = mAllProjectItems.Where(p => p.IsNewItem).ToList();
            if (newItems.Count > 0)
            {
                filtered.Add(ReviewProjectItemModel.CreateGroupHeader(NEW_ITEMS_HEADER));
                filtered.AddRange(newItems);
            }

            var priorTaskOutput = mAllProjectItems.Where(p => p.IsPriorTaskOutput).ToList();
            filtered.AddRange(priorTaskOutput);

            var createNew = mAllProjectItems.FirstOrDefault(p => p.IsCreateNew);
            if (createNew != null)
            {
                filtered.Add(createNew);
            }

            var existing = mAllProjectItems
                .Where(p => !p.IsCreateNew && !p.IsNewItem && !p.IsPriorTaskOutput)
                .OrderBy(p => p.Name, System.StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (existing.Count > 0)
            {
                filtered.Add(ReviewProjectItemModel.CreateGroupHeader(EXISTING_ITEMS_HEADER));
                filtered.AddRange(existing);
            }

            foreach (var item in filtered)
            {
                mAvailableProjectItems.Add(item);
            }

            // Restore selections onto each row's fresh SelectedProjectItem lookup.
            foreach (var preserved in preservedSelections)
            {
                // Rows typing a new name keep their placeholder selection, and rows with no
                // selection stay empty.
                if (preserved.SelectedItem == null || preserved.Row.IsEditingNewItemName)
                    continue;

                // The same instance is reused when it is still listed. Otherwise an item with the
                // same id is chosen, which is how a renamed item (replaced by a new instance with
                // the same id) stays selected. An item without an id that is no longer listed
                // leaves the row unselected.
                if (mAvailableProjectItems.Contains(preserved.SelectedItem))
                {
                    preserved.Row.SelectedProjectItem = preserved.SelectedItem;
                }
                else if (preserved.SelectedItem.Id != null)
                {
                    preserved.Row.SelectedProjectItem = mAvailableProjectItems
                        .FirstOrDefault(p => p.Id == preserved.SelectedItem.Id);
                }
                else
                {
                    preserved.Row.SelectedProjectItem = null;
                }
            }
        }

        /// <summary>
        /// Replaces all rows with one row per incoming task, in order. Each row is created after
        /// the grouped list is complete, so its copy already holds every item it might select.
        /// </summary>
        private void BuildTaskRows(IEnumerable<ComponentTask> tasks)
        {
            Tasks.Clear();
            var index = 0;
            foreach (var task in tasks)
            {
                var row = CreateTaskRow();
                row.TaskDescription = task.TaskSummary;
                row.ComponentType = task.ComponentType;
                row.ComponentName = task.ComponentName;
                // An Automation task becomes a prior-task-output row unless it is the first task.
                // Example: tasks of type Application, Automation, Automation get flags false,
                // true, true; a lone Automation task gets false and is resolved like any other.
                row.IsPriorTaskOutput = task.ComponentType == ComponentTaskType.Automation && index > 0;

                var available = mRowAvailableItems[row];
                if (row.IsPriorTaskOutput)
                {
                    // Prior-task-output rows select the prior-task-output entry from their own
                    // list; the task's component id and name play no part in that selection.
                    var priorItem = available.FirstOrDefault(p => p.IsPriorTaskOutput);
                    if (priorItem != null)
                    {
                        row.SelectedProjectItem = priorItem;
                    }
                }
                else
                {
                    row.SelectedProjectItem = ResolveSelectedProjectItem(task, available);
                }

                Tasks.Add(row);
                index++;
            }
        }

        /// <summary>
        /// When the task is marked new, prefers a new item whose name matches the task's name
        /// ignoring case; otherwise matches the component id text exactly. A null or empty id
        /// returns null, because items without an id are excluded from the match.
        /// </summary>
        private ReviewProjectItemModel? ResolveSelectedProjectItem(
            ComponentTask task,
            IList<ReviewProjectItemModel> availableItems)
        {
            if (task.IsNewComponent && !string.IsNullOrWhiteSpace(task.ComponentName))
            {
                var newItem = availableItems.FirstOrDefault(
                    p => p.IsNewItem && string.Equals(p.Name, task.ComponentName, System.StringComparison.OrdinalIgnoreCase));
                if (newItem != null)
                {
                    return newItem;
                }
            }

            var projectItemId = task.ComponentId == null || string.IsNullOrEmpty(task.ComponentId.ToString())
                ? null
                : task.ComponentId.ToString();
            return availableItems.FirstOrDefault(p => p.Id != null && p.Id == projectItemId);
        }

        /// <summary>
        /// Maps a component to an item type string: ExcelConnector by task type, WebAdapter for IE
        /// or web adapters, TextAdapter for text adapters, and Adapter for everything else,
        /// including when the info service is missing or the id is empty.
        /// </summary>
        private string ResolveItemType(ProjectComponent component)
        {
            if (component.ComponentType == ComponentTaskType.ExcelConnector)
            {
                return "ExcelConnector";
            }

            if (mComponentInfoService == null || ComponentIdentity.IsNullOrEmpty(component.ComponentId))
            {
                return "Adapter";
            }

            if (mComponentInfoService.IsDesignComponentKind(component.ComponentId, DesignComponentKind.Adapter, DesignComponentSubKind.IEAdapter)
                || mComponentInfoService.IsDesignComponentKind(component.ComponentId, DesignComponentKind.Adapter, DesignComponentSubKind.WebAdapter))
            {
                return "WebAdapter";
            }

            if (mComponentInfoService.IsDesignComponentKind(component.ComponentId, DesignComponentKind.Adapter, DesignComponentSubKind.TextAdapter))
            {
                return "TextAdapter";
            }

            return "Adapter";
        }

        /// <summary>
        /// Returns null for a blank name. A new item already in the master list with the same name,
        /// ignoring case, is returned instead of adding a second one. Otherwise the item is added
        /// and the lists are rebuilt, so the caller gets an instance that is already in the grouped
        /// list.
        /// </summary>
        private ReviewProjectItemModel? CreateNewProjectItem(string newItemName)
        {
            if (string.IsNullOrWhiteSpace(newItemName))
            {
                return null;
            }

            var existingNew = mAllProjectItems!.FirstOrDefault(p => p.IsNewItem && string.Equals(p.Name, newItemName, System.StringComparison.OrdinalIgnoreCase));
            if (existingNew != null)
            {
                return existingNew;
            }

            var newItem = ReviewProjectItemModel.CreateNewItem(newItemName);
            mAllProjectItems.Add(newItem);
            RebuildAvailableProjectItems();
            return newItem;
        }

        /// <summary>
        /// Attaches each group of handlers at most once, guarded by its flag; a missing service
        /// skips its group.
        /// </summary>
        private void SubscribeToWorkspaceEvents()
        {
            if (mWorkspaceIndexService != null && !mIsSubscribedToWorkspaceEvents)
            {
                mWorkspaceIndexService.FileAdded += OnWorkspaceFileAdded;
                mWorkspaceIndexService.FileRemoved += OnWorkspaceFileRemoved;
                mWorkspaceIndexService.FileRenamed += OnWorkspaceFileRenamed;
                mIsSubscribedToWorkspaceEvents = true;
            }

            if (mGlobalComponentChangeService != null && !mIsSubscribedToGlobalComponentEvents)
            {
                mGlobalComponentChangeService.ComponentAdded += OnGlobalComponentAdded;
                mGlobalComponentChangeService.ComponentRemoved += OnGlobalComponentRemoved;
                mGlobalComponentChangeService.ComponentRename += OnGlobalComponentRenamed;
                mIsSubscribedToGlobalComponentEvents = true;
            }
        }

        /// <summary>
        /// Detaches only what was attached and resets the flags, so a later call finds nothing to
        /// detach.
        /// </summary>
        private void UnsubscribeWorkspaceAndComponentEvents()
        {
            if (mWorkspaceIndexService != null && mIsSubscribedToWorkspaceEvents)
            {
                mWorkspaceIndexService.FileAdded -= OnWorkspaceFileAdded;
                mWorkspaceIndexService.FileRemoved -= OnWorkspaceFileRemoved;
                mWorkspaceIndexService.FileRenamed -= OnWorkspaceFileRenamed;
                mIsSubscribedToWorkspaceEvents = false;
            }

            if (mGlobalComponentChangeService != null && mIsSubscribedToGlobalComponentEvents)
            {
                mGlobalComponentChangeService.ComponentAdded -= OnGlobalComponentAdded;
                mGlobalComponentChangeService.ComponentRemoved -= OnGlobalComponentRemoved;
                mGlobalComponentChangeService.ComponentRename -= OnGlobalComponentRenamed;
                mIsSubscribedToGlobalComponentEvents = false;
            }
        }

        /// <summary>
        /// Adds an item for a newly added adapter or text adapter file that is not yet listed by
        /// id. Without the file support service every file counts as Unknown and is ignored.
        /// </summary>
        private void OnWorkspaceFileAdded(object? sender, FileInformationEventArgs e)
        {
            if (!TryGetFileInfoId(e, out var fileInfo))
            {
                return;
            }

            var fileType = mFileSupportService != null ? mFileSupportService.GetFileType(fileInfo!.Path) : KnownFileType.Unknown;
            if (fileType != KnownFileType.Adapter
                && fileType != KnownFileType.TextAdapter)
            {
                return;
            }

            var componentId = fileInfo!.Id;
            // A file whose id is already listed, compared ignoring case, is skipped, so repeated
            // events add no duplicates.
            var existingById = mAllProjectItems!.Any(p => string.Equals(p.Id, componentId, System.StringComparison.OrdinalIgnoreCase));
            if (existingById)
            {
                return;
            }

            var itemType = ResolveItemTypeFromFileInfo(fileInfo, fileType);
            // The display name is the file name without extension, or the id when the file service
            // is missing.
            var displayName = mFileService?.GetFileNameWithoutExtension(fileInfo.Path) ?? componentId;
            var projectItem = new ReviewProjectItemModel(componentId, displayName, itemType);
            mAllProjectItems.Add(projectItem);

            // Registering a ProjectComponent lets BuildAcceptedTasks return a ComponentId for rows
            // that pick this item.
            if (mProjectComponentsById != null && !mProjectComponentsById.ContainsKey(componentId))
            {
                var componentIdObj = new ComponentIdentity(componentId);
                mProjectComponentsById[componentId] = new ProjectComponent(displayName, componentIdObj, ComponentTaskType.Application, componentIdObj);
            }

            RebuildAvailableProjectItems();
        }

        private void OnWorkspaceFileRemoved(object? sender, FileInformationEventArgs e)
        {
            if (!TryGetFileInfoId(e, out var fileInfo))
            {
                return;
            }

            RemoveProjectItemById(fileInfo!.Id);
        }

        private void OnWorkspaceFileRenamed(object? sender, FileRenamedEventArgs e)
        {
            if (!TryGetFileInfoId(e, out var fileInfo))
            {
                return;
            }

            var componentId = fileInfo!.Id;
            // Takes the name from the new path; the id is unchanged, so the existing item is found
            // and replaced.
            var newName = mFileService?.GetFileNameWithoutExtension(e.NewPath) ?? componentId;
            RenameProjectItemById(componentId, newName);
        }

        /// <summary>
        /// Succeeds only when the event carries file information with a non-empty id; the out value
        /// is assigned even when the check fails.
        /// </summary>
        private bool TryGetFileInfoId(FileInformationEventArgs e, out FileInformation? fileInfo)
        {
            fileInfo = e?.FileInfo;
            return fileInfo != null && !string.IsNullOrEmpty(fileInfo.Id);
        }

        /// <summary>
        /// Adds only components whose type is listed by the autopilot-enabled type loader. Each one
        /// becomes an ExcelConnector item named from the component's site name, or from its id when
        /// there is no site name.
        /// </summary>
        private void OnGlobalComponentAdded(object? sender, ComponentEventArgs e)
        {
            if (!TryGetAutopilotEnabledComponentId(e?.Component, out var componentId))
            {
                return;
            }

            var existing = mAllProjectItems!.Any(p => string.Equals(p.Id, componentId, System.StringComparison.OrdinalIgnoreCase));
            if (existing)
            {
                return;
            }

            var displayName = e!.Component.Site?.Name ?? componentId;
            var projectItem = new ReviewProjectItemModel(componentId!, displayName!, "ExcelConnector");
            mAllProjectItems.Add(projectItem);

            if (mProjectComponentsById != null && !mProjectComponentsById.ContainsKey(componentId!))
            {
                // The ComponentIdentity stored in the lookup comes from the info service, while
                // the dictionary key is its text form.
                mComponentInfoService!.TryGetUniqueId(e.Component, out var id);
                mProjectComponentsById[componentId!] = new ProjectComponent(displayName!, id, ComponentTaskType.ExcelConnector, id);
            }

            RebuildAvailableProjectItems();
        }

        private void OnGlobalComponentRemoved(object? sender, ComponentEventArgs e)
        {
            if (!TryGetAutopilotEnabledComponentId(e?.Component, out var componentId))
            {
                return;
            }

            // Removal follows the same path as a removed workspace file.
            RemoveProjectItemById(componentId);
        }

        private void OnGlobalComponentRenamed(object? sender, ComponentRenameEventArgs e)
        {
            if (!TryGetAutopilotEnabledComponentId(e?.Component as IComponent, out var componentId))
            {
                return;
            }

            // A blank new name is ignored, so the item keeps its old name.
            var newName = e!.NewName;
            if (string.IsNullOrWhiteSpace(newName))
            {
                return;
            }

            RenameProjectItemById(componentId, newName);
        }

        /// <summary>
        /// A selection counts when it has a non-blank id, or when it is a new item or
        /// prior-task-output entry with a non-blank name. A new item with a blank name, such as an
        /// editing placeholder, does not count.
        /// </summary>
        private bool HasValidSelection(ReviewTaskItemModel row)
        {
            var selectedItem = row.SelectedProjectItem;
            if (selectedItem == null)
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(selectedItem.Id))
            {
                return true;
            }

            if (selectedItem.IsNewItem && !string.IsNullOrWhiteSpace(selectedItem.Name))
            {
                return true;
            }

            if (selectedItem.IsPriorTaskOutput && !string.IsNullOrWhiteSpace(selectedItem.Name))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches the id ignoring case. Rows pointing at the item lose their selection, then the
        /// item and its lookup entry are removed and the lists rebuilt. An unknown id does nothing.
        /// </summary>
        private void RemoveProjectItemById(string? componentId)
        {
            var itemToRemove = mAllProjectItems!.FirstOrDefault(p => string.Equals(p.Id, componentId, System.StringComparison.OrdinalIgnoreCase));
            if (itemToRemove == null)
            {
                return;
            }

            // Clear selection in any task rows that reference this item
            foreach (var task in Tasks)
            {
                if (task.SelectedProjectItem != null
                    && string.Equals(task.SelectedProjectItem.Id, componentId, System.StringComparison.OrdinalIgnoreCase))
                {
                    task.SelectedProjectItem = null;
                }
            }

            mAllProjectItems.Remove(itemToRemove);
            mProjectComponentsById?.Remove(componentId!);
            RebuildAvailableProjectItems();
        }

        /// <summary>
        /// Replaces the item with a new instance carrying the new name and the same id and type, so
        /// the rebuild's id-based restore moves rows onto the replacement. The lookup entry is
        /// rebuilt with the new name, keeping its ComponentId and type.
        /// </summary>
        private void RenameProjectItemById(string? componentId, string newName)
        {
            var item = mAllProjectItems!.FirstOrDefault(p => string.Equals(p.Id, componentId, System.StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                return;
            }

            var index = mAllProjectItems.IndexOf(item);
            mAllProjectItems[index] = new ReviewProjectItemModel(componentId!, newName, item.ItemType);

            if (mProjectComponentsById != null && mProjectComponentsById.TryGetValue(componentId!, out var projComp))
            {
                var componentIdObj = projComp.ComponentId ?? new ComponentIdentity(componentId!);
                mProjectComponentsById[componentId!] = new ProjectComponent(newName, componentIdObj, projComp.ComponentType, componentIdObj);
            }

            RebuildAvailableProjectItems();
        }

        /// <summary>
        /// Compares the component type's full name with FullyQualifiedType of each entry the loader
        /// service returns. Returns false when either service is missing or the type has no full
        /// name.
        /// </summary>
        private bool IsAutopilotEnabledGlobalComponent(IComponent? component)
        {
            if (mAutopilotEnabledTypeLoaderService == null || mComponentInfoService == null)
            {
                return false;
            }

            var compType = mComponentInfoService.GetComponentType(component!);
            if (compType?.FullName == null)
            {
                return false;
            }

            var types = mAutopilotEnabledTypeLoaderService.GetModel();
            return types.Any(t => t.FullyQualifiedType == compType.FullName);
        }

        /// <summary>
        /// Chains four checks: a non-null component, an info service, an enabled type, and a unique
        /// id whose text is not empty. componentId stays null when any of the first three checks
        /// fails.
        /// </summary>
        private bool TryGetAutopilotEnabledComponentId(IComponent? component, out string? componentId)
        {
            componentId = null;
            if (component == null)
            {
                return false;
            }

            if (mComponentInfoService == null)
            {
                return false;
            }

            if (!IsAutopilotEnabledGlobalComponent(component))
            {
                return false;
            }

            if (!mComponentInfoService.TryGetUniqueId(component, out var uniqueId))
            {
                return false;
            }

            componentId = uniqueId!.ToString();
            return !string.IsNullOrEmpty(componentId);
        }

        /// <summary>
        /// Uses the same mapping as ResolveItemType but starts from a file: a text adapter file
        /// type answers directly, and other adapter files are classified through the info service
        /// using the file id.
        /// </summary>
        private string ResolveItemTypeFromFileInfo(FileInformation fileInfo, KnownFileType fileType)
        {
            if (fileType == KnownFileType.TextAdapter)
            {
                return "TextAdapter";
            }

            if (mComponentInfoService == null || string.IsNullOrEmpty(fileInfo.Id))
            {
                return "Adapter";
            }

            var componentId = new ComponentIdentity(fileInfo.Id);
            if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter, DesignComponentSubKind.IEAdapter)
                || mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter, DesignComponentSubKind.WebAdapter))
            {
                return "WebAdapter";
            }

            if (mComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter, DesignComponentSubKind.TextAdapter))
            {
                return "TextAdapter";
            }

            return "Adapter";
        }

        /// <summary>
        /// Gives each row its own copy of the grouped list as it is now, registers that copy in the
        /// per-row map so later changes reach it, and attaches the selection handler. The copy is
        /// separate so a placeholder can be added to one row alone.
        /// </summary>
        private ReviewTaskItemModel CreateTaskRow()
        {
            var task = new ReviewTaskItemModel();
            var availableSnapshot = new System.Collections.ObjectModel.ObservableCollection<ReviewProjectItemModel>(mAvailableProjectItems);
            mRowAvailableItems[task] = availableSnapshot;
            task.AvailableProjectItems = availableSnapshot;
            task.PropertyChanged += OnRowPropertyChanged;
            return task;
        }

        /// <summary>
        /// Takes the row's placeholder out of its list and forgets it; nothing happens when the row
        /// has none.
        /// </summary>
        private void RemoveEditingPlaceholder(ReviewTaskItemModel row)
        {
            if (mRowEditingPlaceholders.TryGetValue(row, out var placeholder) && placeholder != null)
            {
                if (mRowAvailableItems.TryGetValue(row, out var available))
                {
                    available.Remove(placeholder);
                }
                mRowEditingPlaceholders.Remove(row);
            }
        }

        private ReviewProjectItemModel? GetEditingPlaceholder(ReviewTaskItemModel row)
        {
            return mRowEditingPlaceholders.TryGetValue(row, out var placeholder) ? placeholder : null;
        }

        /// <summary>
        /// Afterwards the row receives no grouped-list updates, its selection changes are no longer
        /// handled, and its entries in all three per-row maps are gone.
        /// </summary>
        private void DetachRowFromSharedItems(ReviewTaskItemModel row)
        {
            row.PropertyChanged -= OnRowPropertyChanged;
            mRowAvailableItems.Remove(row);
            mRowEditingPlaceholders.Remove(row);
            mRowSuppressSelectionChange.Remove(row);
        }

        /// <summary>
        /// Reacts only to SelectedProjectItem changes on tracked rows while the guard is off.
        /// Picking the create-new entry switches the row to name typing and selects a blank
        /// placeholder in its place; picking anything else ends name typing and records the display
        /// name.
        /// </summary>
        private void OnRowPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ReviewTaskItemModel.SelectedProjectItem))
            {
                return;
            }

            if (sender is not ReviewTaskItemModel row)
            {
                return;
            }

            // Rows that are not in the per-row map are ignored.
            if (!mRowAvailableItems.ContainsKey(row))
            {
                return;
            }

            if (mRowSuppressSelectionChange.TryGetValue(row, out var suppress) && suppress)
                return;

            var selected = row.SelectedProjectItem;
            if (selected != null && selected.IsCreateNew)
            {
                // Name typing starts with an empty name.
                row.IsEditingNewItemName = true;
                row.NewItemName = string.Empty;

                // Inject (or refresh) a per-row editing placeholder so the user sees an empty
                // editable ComboBox while typing. Per-row is required because a shared instance
                // would have its name mirrored across every row's ComboBox as the user types,
                // and would steal SelectedItem from rows that had previously committed to it.
                if (!mRowEditingPlaceholders.ContainsKey(row) || mRowEditingPlaceholders[row] == null)
                {
                    var placeholder = ReviewProjectItemModel.CreateNewItem(string.Empty);
                    mRowEditingPlaceholders[row] = placeholder;
                    if (mRowAvailableItems.TryGetValue(row, out var available))
                    {
                        available.Add(placeholder);
                    }
                }

                // Suppress the selection-changed handler while we manipulate this row's
                // ComboBox; we're deliberately re-pointing SelectedItem and don't want the
                // reentrance to retrigger this same handler.
                mRowSuppressSelectionChange[row] = true;
                try
                {
                    // Re-points the selection from the create-new entry to this row's placeholder,
                    // so the row ends up selecting the placeholder rather than the create-new
                    // entry.
                    row.SelectedProjectItem = GetEditingPlaceholder(row);
                }
                finally
                {
                    mRowSuppressSelectionChange[row] = false;
                }

                return;
            }

            // User selected a real catalog/existing/new item — drop any in-progress editing
            // placeholder for this row so it doesn't linger.
            if (row.IsEditingNewItemName && selected != null)
            {
                row.IsEditingNewItemName = false;
                mRowSuppressSelectionChange[row] = true;
                try
                {
                    RemoveEditingPlaceholder(row);
                    // Reassigning the same item under the guard keeps it selected even if removing
                    // the placeholder changed the row's selection.
                    row.SelectedProjectItem = selected;
                }
                finally
                {
                    mRowSuppressSelectionChange[row] = false;
                }
            }

            // The display name is the new item's name, or null for other kinds of item or no
            // selection.
            if (selected != null && selected.IsNewItem)
            {
                row.SelectedNewItemDisplayName = selected.Name;
            }
            else
            {
                row.SelectedNewItemDisplayName = null;
            }
        }

        /// <summary>
        /// Mirrors the grouped list into every tracked row's list. Add inserts at the same index or
        /// appends past the end, Remove removes by instance, and Reset clears the row's list but
        /// re-adds that row's placeholder under the guard. Other actions are ignored; in this
        /// class, while this handler is attached, the grouped list is changed only by Clear and
        /// Add.
        /// </summary>
        private void OnSharedAvailableProjectItemsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (var kvp in mRowAvailableItems)
            {
                var row = kvp.Key;
                var available = kvp.Value;

                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        if (e.NewItems != null)
                        {
                            foreach (var item in e.NewItems.Cast<ReviewProjectItemModel>())
                            {
                                // Example: an item added at index 4 to a row list holding 3 items
                                // is appended as the fourth item.
                                var idx = e.NewStartingIndex;
                                if (idx >= available.Count)
                                {
                                    available.Add(item);
                                }
                                else
                                {
                                    available.Insert(idx, item);
                                }
                            }
                        }
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        if (e.OldItems != null)
                        {
                            foreach (var item in e.OldItems.Cast<ReviewProjectItemModel>())
                            {
                                available.Remove(item);
                            }
                        }
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        var placeholder = GetEditingPlaceholder(row);
                        // The guard covers any selection change raised while the row's list is
                        // emptied and refilled.
                        mRowSuppressSelectionChange[row] = true;
                        try
                        {
                            available.Clear();
                            if (placeholder != null)
                            {
                                available.Add(placeholder);
                            }
                        }
                        finally
                        {
                            mRowSuppressSelectionChange[row] = false;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Determines whether the drop can be processed.
        /// </summary>
        /// <param name="dataContext">The target data context (task item).</param>
        /// <param name="data">The data associated with the drag-drop.</param>
        /// <returns>True when a different task row is dropped onto a task row; otherwise false.</returns>
        public bool CanDropData(object? dataContext, object? data)
        {
            // Requires a task row as the target and a data object whose TORROVIO_REVIEW_TASK entry
            // is a different task row.
            if (dataContext is ReviewTaskItemModel targetTask
                && data is DataObject dataObject
                && dataObject.GetData("TORROVIO_REVIEW_TASK") is ReviewTaskItemModel draggedTask
                && !ReferenceEquals(draggedTask, targetTask))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles the drop action for drag-drop operations.
        /// </summary>
        /// <param name="dataContext">The target data context (task item).</param>
        /// <param name="data">The data associated with the drag-drop.</param>
        public void DropData(object? dataContext, object? data)
        {
            if (dataContext is not ReviewTaskItemModel targetTask)
            {
                return;
            }

            if (data is not DataObject dataObject)
            {
                return;
            }

            var draggedTask = dataObject.GetData("TORROVIO_REVIEW_TASK") as ReviewTaskItemModel;
            if (draggedTask == null)
            {
                return;
            }

            // The target's index is taken before the removal, so the dragged row lands after the
            // target when moving down and before it when moving up. Example: with rows A, B, C,
            // dropping A on C gives B, C, A, while dropping C on A gives C, A, B.
            var targetIndex = Tasks.IndexOf(targetTask);
            if (targetIndex < 0)
            {
                return;
            }

            Tasks.Remove(draggedTask);
            Tasks.Insert(targetIndex, draggedTask);
        }

        /// <summary>
        /// Detaches and clears every row and unsubscribes from service events. It detaches the
        /// grouped-list handler before clearing that list, so the clear is not mirrored into rows.
        /// A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (mIsDisposed)
            {
                return;
            }

            foreach (var task in Tasks)
            {
                DetachRowFromSharedItems(task);
            }

            Tasks.Clear();
            UnsubscribeWorkspaceAndComponentEvents();

            mAvailableProjectItems.CollectionChanged -= OnSharedAvailableProjectItemsChanged;
            mAvailableProjectItems.Clear();

            // Disposes the cancellation registration if one is held, then forgets it.
            if (mCancellationRegistration.HasValue)
            {
                mCancellationRegistration.Value.Dispose();
                mCancellationRegistration = null;
            }

            mIsDisposed = true;
        }
    }
}
