/*
 * Builds a searchable list of the public static methods, properties and events in the selected
 * assembly, grouped by type, and tracks which members the user has ticked for the toolbox. The
 * window service drives the whole flow. An assembly change rebuilds the list, a search text change
 * refreshes the view's filter, and closing the window compares each tick with the current toolbox
 * categories, then adds or removes items through the custom update service. Initialize must run
 * before filtering takes effect. After every rebuild and every selection change, the number of
 * ticked members is reported back to the window service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Toolbox.Models;
using Torrovio.Toolbox.Services;
using AssemblyChangedEventArgs = Torrovio.Toolbox.Services.AssemblyChangedEventArgs;

namespace Torrovio.Toolbox.ViewModels;

[Service(typeof(StaticMembersViewModel), ServiceType.Single, SupportedContainers.Global)]
public class StaticMembersViewModel : BindableBase, IStartupInitialization, IDisposable
{
    /// <summary>
    /// Leaves every service field null, so only Dispose can be called on an instance built this
    /// way.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public StaticMembersViewModel()
    {
    }

    public StaticMembersViewModel(IManageToolboxWindowService manageToolboxWindowService, IToolboxLoaderService toolboxLoaderService, IToolboxCustomUpdateService toolboxCustomUpdateService, ICommandFactory commandFactory, IAssemblyLoaderService assemblyLoaderService)
    {
        mManageToolboxWindowService = manageToolboxWindowService;
        mToolboxLoaderService = toolboxLoaderService;
        mToolboxCustomUpdateService = toolboxCustomUpdateService;
        mAssemblyLoaderService = assemblyLoaderService;

        SelectionChangedCommand = commandFactory.CreateCommand(SelectionChangedExecute);

        // These handlers are detached again in Dispose. GetStaticMembers looks up
        // ToolboxCategories, which is only loaded in Initialize.
        mManageToolboxWindowService.AssemblyChanged += AssemblyChanged;
        mManageToolboxWindowService.SearchTextChanged += SearchTextChanged;
        mManageToolboxWindowService.WindowClosed += WindowClosed;
    }

    /// <summary>
    /// Stays null until the first GetStaticMembers call. Each rebuild creates a new view source,
    /// which is why GetStaticMembers raises a change for this property afterwards so bindings pick
    /// up the new view.
    /// </summary>
    public ICollectionView StaticMembers => mStaticMembers?.View;

    public string SearchText
    {
        get => mSearchText;
        // Refreshing reruns OnFilter on every type. No change notification is raised for
        // SearchText itself.
        set
        {
            mSearchText = value;
            StaticMembers?.Refresh();
        }
    }

    protected internal bool Initialized { get; set; }
    protected internal string AssemblyName { get; set; }
    protected internal IAssembly SelectedAssembly { get; set; }
    protected internal ObservableCollection<ToolboxBaseItemModel> ToolboxCategories { get; set; }
    protected internal SortedObservableCollection<TypeItemModel> StaticMembersModel { get; set; }

    public ICommand SelectionChangedCommand { get; }

    /// <summary>
    /// The order of these steps matters. Categories must be loaded before GetStaticMembers checks
    /// each member against the toolbox. Initialized is set after the build, so the first filtering
    /// pass accepts everything. Setting SearchText last then refreshes the view with the real
    /// filter.
    /// </summary>
    public void Initialize()
    {
        ToolboxCategories = mToolboxLoaderService.GetModel(mManageToolboxWindowService.ToolboxFilter).Categories;
        GetStaticMembers(mManageToolboxWindowService.SelectedAssembly);
        Initialized = true;
        SearchText = mManageToolboxWindowService.SearchText;
    }

    public void Dispose()
    {
        // Detaching the handlers and clearing the field makes a repeated Dispose skip this block.
        if (mManageToolboxWindowService != null)
        {
            mManageToolboxWindowService.WindowClosed -= WindowClosed;
            mManageToolboxWindowService.AssemblyChanged -= AssemblyChanged;
            mManageToolboxWindowService.SearchTextChanged -= SearchTextChanged;
            mManageToolboxWindowService = null;
        }

        if (Initialized)
        {
            Initialized = false;
        }
    }

    protected internal void AssemblyChanged(object sender, AssemblyChangedEventArgs e)
    {
        // The assembly is reloaded by full name through the loader service. A null assembly clears
        // the list and leaves AssemblyName empty.
        GetStaticMembers(e.Assembly != null ? mAssemblyLoaderService.LoadByName(e.Assembly.FullName) : null);
    }

    protected internal void GetStaticMembers(IAssembly assembly)
    {
        var newStaticMembers = new List<TypeItemModel>();

        SelectedAssembly = assembly;
        AssemblyName = string.Empty;

        if (SelectedAssembly != null)
        {
            // This string is stored on each member and compared with the Assembly value of toolbox
            // items. It therefore has to take the same form those items were saved with: the full
            // name for system assemblies, the simple name otherwise.
            AssemblyName = (mManageToolboxWindowService.SelectedSource == "System assemblies") ? SelectedAssembly.FullName : SelectedAssembly.GetName().Name;
            foreach (var type in SelectedAssembly.GetTypes())
            {
                // Static classes are both abstract and sealed, so they pass this check. Other
                // abstract types are skipped.
                if (type.IsAbstract && !type.IsSealed)
                {
                    continue;
                }
                
                if (!type.IsPublic)
                {
                    continue;
                }

                var staticMembers = type.GetMembers(BindingFlags.Public | BindingFlags.Static).Where(m => mSupportedMemberTypes.Contains(m.MemberType));
                // A type is kept only if it has at least one supported static member. When two
                // types share a simple name, for example in different namespaces, only the first
                // one found is listed.
                if (!staticMembers.Any() || newStaticMembers.Any(s => s.TypeName == type.Name))
                {
                    continue;
                }

                var item = new TypeItemModel { TypeName = type.Name, Type = type };
                foreach (var member in staticMembers)
                {
                    // Static property accessors also appear as public static methods. Dropping
                    // them means a static property shows up once, as a property, and not again as
                    // its get and set methods.
                    if (member is MethodInfo method && method.DeclaringType.GetProperties().Any(prop => prop.GetSetMethod() == method || prop.GetGetMethod() == method))
                    {
                        continue;
                    }

                    // Overloads share a name, so only the first overload of each name and member
                    // type is listed. For example, a type with several Max overloads yields a
                    // single Max entry.
                    if (item.Items.Any(i => i.MemberName == member.Name && i.MemberType == member.MemberType))
                    {
                        continue;
                    }

                    item.Items.Add(new StaticMemberItemModel
                    {
                        Assembly = AssemblyName,
                        Type = type,
                        MemberName = member.Name,
                        MemberType = member.MemberType,
                        AddToToolbox = ExistsInToolbox(type.FullName, AssemblyName, member.Name)
                    });
                }
                newStaticMembers.Add(item);
            }
        }

        StaticMembersModel = new SortedObservableCollection<TypeItemModel>(newStaticMembers);
        // The new view source replaces the previous one together with its filter handler.
        mStaticMembers = new CollectionViewSource { Source = StaticMembersModel };
        mStaticMembers.Filter += OnFilter;

        SetSelectedStaticMembersCount();
        RaisePropertyChanged(nameof(StaticMembers));
    }

    protected internal void SearchTextChanged(object sender, SearchTextChangedEventArgs e)
    {
        SearchText = e.SearchText;
    }

    protected internal void WindowClosed(object sender, EventArgs e)
    {
        // Only ticks that differ from the toolbox produce a change. A ticked member already in the
        // toolbox, or an unticked member that is absent, is left alone.
        var addToggledModels = new List<StaticMemberItemModel>();
        var removeToggledModels = new List<StaticMemberItemModel>();

        foreach (var parent in StaticMembersModel)
        {
            addToggledModels.AddRange(parent.Items.Where(i => i.AddToToolbox && !ExistsInToolbox(i.Type.FullName, AssemblyName, i.MemberName)));
            removeToggledModels.AddRange(parent.Items.Where(i => !i.AddToToolbox && ExistsInToolbox(i.Type.FullName, AssemblyName, i.MemberName)));
        }

        if (addToggledModels.Count > 0)
        {
            mToolboxCustomUpdateService.AddItems(addToggledModels, mManageToolboxWindowService.ToolboxFilter);
        }

        if (removeToggledModels.Count > 0)
        {
            mToolboxCustomUpdateService.RemoveItems(removeToggledModels, mManageToolboxWindowService.ToolboxFilter);
        }
    }

    protected internal void OnFilter(object sender, FilterEventArgs e)
    {
        // Before Initialize completes, every type is shown unfiltered.
        if (!Initialized)
        {
            e.Accepted = true;
            return;
        }

        if (e.Item is TypeItemModel typeModel)
        {
            // No filter applied
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                // With no search text, every type and member is visible and every type is
                // collapsed.
                ShowItems(typeModel, false);
                e.Accepted = true;
                return;
            }

            // TypeModel name matches search string
            if (typeModel.TypeName != null && typeModel.TypeName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                ShowItems(typeModel, true);
                e.Accepted = true;
                return;
            }

            // Check member names
            bool memberNameMatchFound = false;
            foreach (var item in typeModel.Items)
            {
                // For example, the search "max" matches the member "Max" regardless of case.
                // Members that do not match are hidden. The type is accepted and expanded only if
                // at least one member matches.
                bool visible = item.MemberName != null && item.MemberName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
                item.IsVisible = visible;

                if (!memberNameMatchFound)
                {
                    memberNameMatchFound = visible;
                }
            }
            typeModel.IsVisible = memberNameMatchFound;
            typeModel.IsExpanded = memberNameMatchFound;
            e.Accepted = memberNameMatchFound;
        }
        else
        {
            // The source only ever holds TypeItemModel entries, so any other item is rejected
            // here.
            throw new ArgumentException("Item is not of type 'TypeItemModel'.");
        }
    }

    protected internal void ShowItems(TypeItemModel item, bool expandItems)
    {
        item.IsVisible = true;
        // A type with no members is never expanded, even on a type-name match.
        item.IsExpanded = expandItems && item.Items.Any();
        item.Items.ForEach(i => i.IsVisible = true, false);
    }

    protected internal bool ExistsInToolbox(string typeName, string assembly, string memberName)
    {
        return ExistsInCategory(typeName, assembly, memberName, ToolboxCategories);
    }

    /// <summary>
    /// Walks nested categories depth-first and stops at the first item whose type full name,
    /// assembly string and member name all match. Member type is not part of the comparison.
    /// </summary>
    protected internal bool ExistsInCategory(string typeName, string assembly, string memberName, IEnumerable<ToolboxBaseItemModel> toolboxItems)
    {
        foreach (var toolboxItem in toolboxItems)
        {
            if (toolboxItem is ToolboxItemModel item &&
                item.Type == typeName &&
                item.Assembly == assembly &&
                item.MemberName == memberName)
            {
                return true;
            }

            if (toolboxItem is ToolboxCategoryModel category && ExistsInCategory(typeName, assembly, memberName, category.Items))
            {
                return true;
            }
        }
        return false;
    }

    protected internal void SelectionChangedExecute(object obj)
    {
        SetSelectedStaticMembersCount();
    }

    private void SetSelectedStaticMembersCount()
    {
        var total = 0;
        foreach (var parent in StaticMembersModel)
        {
            // Ticked members are counted across all types, including those currently hidden by the
            // filter.
            total += parent.Items.Count(c => c.AddToToolbox);
        }

        mManageToolboxWindowService.NotifySelectedStaticMembersChanged(total);
    }

    private IManageToolboxWindowService mManageToolboxWindowService;
    private readonly IToolboxLoaderService mToolboxLoaderService;
    private readonly IToolboxCustomUpdateService mToolboxCustomUpdateService;
    private readonly IAssemblyLoaderService mAssemblyLoaderService;

    /// <summary>
    /// Fields, constructors and nested types are never offered.
    /// </summary>
    private readonly MemberTypes[] mSupportedMemberTypes = { MemberTypes.Method, MemberTypes.Property, MemberTypes.Event };

    private CollectionViewSource mStaticMembers;
    private string mSearchText = string.Empty;
}
