/*
 * Builds the list of components that can raise the same event as a given component instance. The
 * user toggles which extra ones are used, and the dialog returns their unique ids.
 * InitializeDialog validates four arguments and calls GetPotentialEventSources. That method
 * collects the instance itself plus matching children of the automator's adapter and form
 * dependencies, checking each with ComponentHasMatchingEventPrototype. The list is wrapped in a
 * CollectionViewSource whose filter matches names against SearchText. Result holds the added,
 * non-default ids and is rebuilt on Done.
 */
using Torrovio.Automation.Design.Models;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Reflection;
using Torrovio.Studio.Shared.Collections;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;

namespace Torrovio.Automation.Design.ViewModels
{
  [Service(typeof(ManageEventSourcesViewModel), ServiceType.Transient, SupportedContainers.Design)]
  public class ManageEventSourcesViewModel : BindableBase, IDialogResultProvider<List<string>>, IDialogInitializer
  {
    private CollectionViewSource mEventSources;
    private bool mCloseWindow;
    private string mSearchText;
    private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;
    private readonly IHierarchyHelperService mHierarchyHelperService;
    private readonly IComponentDictionaryService mComponentDictionaryService;
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IMemberService mMemberService;
    private readonly Torrovio.RaltaRix.Services.IContextHelperService mContextHelperService;
    /// <summary>
    /// Ids already chosen before the dialog opened. They decide which non-default entries start
    /// with IsAdded set to true.
    /// </summary>
    private IEnumerable<string> mInitialSources = new HashSet<string>();

    public ManageEventSourcesViewModel(IDesignComponentDependenciesService designComponentDependenciesService, IHierarchyHelperService hierarchyHelperService, IComponentDictionaryService componentDictionaryService, IComponentInfoService componentInfoService, IMemberService memberService, ICommandFactory commandFactory, Torrovio.RaltaRix.Services.IContextHelperService contextHelperService)
    {
      mDesignComponentDependenciesService = designComponentDependenciesService;
      mHierarchyHelperService = hierarchyHelperService;
      mComponentDictionaryService = componentDictionaryService;
      mComponentInfoService = componentInfoService;
      mMemberService = memberService;
      mContextHelperService = contextHelperService;
      AddRemoveCommand = commandFactory.CreateCommand(AddRemoveCommandExecute, AddRemoveCanExecute);
      DoneCommand = commandFactory.CreateCommand(DoneCommandExecute);
      CancelCommand = commandFactory.CreateCommand(CancelCommandExecute);
    }

    public SortedObservableCollection<EventSourceModel> EventSourceModels { get; set; }
    /// <summary>
    /// Null until InitializeDialog creates the view source, which is why callers use the
    /// null-conditional operator.
    /// </summary>
    public ICollectionView EventSources => mEventSources?.View;

    #region IDialogResultProvider Members

    public bool CloseWindow
    {
      get => mCloseWindow;
      set
      {
        mCloseWindow = value;
        RaisePropertyChanged(nameof(CloseWindow));
      }
    }

    public string SearchWatermark => "Search...";
    /// <summary>
    /// Refreshes the view so On_EventSources_Filter runs again with the new text for every item.
    /// </summary>
    public string SearchText
    {
      get => mSearchText;
      set
      {
        mSearchText = value;
        EventSources?.Refresh();
        RaisePropertyChanged("EventSources");
        RaisePropertyChanged(nameof(SearchText));
      }
    }

    /// <summary>
    /// Filled in InitializeDialog with the initial selection, so Cancel, which does not touch it,
    /// returns the choices as they were when the dialog opened.
    /// </summary>
    public List<string> Result { get; private set; }

    #endregion

    #region IDialogInitializer Members

    /// <summary>
    /// Expects an object array of exactly four items: the automator, the event prototype, the
    /// instance identity and the already-chosen source ids. A wrong length, or an element of the
    /// wrong type or null, throws.
    /// </summary>
    public void InitializeDialog(object arguments = null)
    {
      var args = arguments as object[];
      if (args == null)
      {
        throw new ArgumentNullException(nameof(arguments));
      }
      if (args.Length != 4)
      {
        throw new ArgumentException($"{nameof(arguments)}'s length was expected to be 4.");
      }
      var automator = args[0] as IDesignComponent;
      if (automator == null)
      {
        throw new ArgumentException($"First element was expected to be of type {nameof(IDesignComponent)}.");
      }
      var eventPrototype = args[1] as MemberPrototype;
      if (eventPrototype == null)
      {
        throw new ArgumentException($"Second element was expected to be of type {nameof(MemberPrototype)}.");
      }
      var instanceId = args[2] as ComponentIdentity;
      // The as cast makes this a reference type, so comparing with default rejects a null or
      // mistyped third element.
      if (instanceId == default(ComponentIdentity))
      {
        throw new ArgumentException($"Third element was expected to be of type {nameof(ComponentIdentity)}.");
      }
      mInitialSources = args[3] as IEnumerable<string>;
      if (mInitialSources == null)
      {
        throw new ArgumentException("Fourth element was expected to of type IEnumerable.");
      }
      // The backing field is set directly, without a refresh. An empty string makes IndexOf return
      // 0, so every item with a FullName passes the filter at first. A null here would make the
      // filter throw.
      mSearchText = string.Empty;
      EventSourceModels = new SortedObservableCollection<EventSourceModel>(GetPotentialEventSources(automator, eventPrototype, instanceId));
      Result = (from e in EventSourceModels
                    where e.IsAdded && !e.IsDefault
                    select e.InstanceUniqueId.ToString()).ToList();
      mEventSources = new CollectionViewSource
      {
        Source = EventSourceModels
      };
      // The filter is attached after Source is set, and the view is only read after this, so
      // filtering applies to the first view the UI binds.
      mEventSources.Filter += On_EventSources_Filter;
      RaisePropertyChanged(nameof(EventSources));
    }

    private void On_EventSources_Filter(object sender, FilterEventArgs e)
    {
      var eventSource = e.Item as EventSourceModel;
      if (eventSource == null)
      {
        throw new ArgumentException("Item is not of type 'EventSourceModel'.");
      }
      // A null FullName makes the lifted comparison false, which hides the item. Matching ignores
      // case, so "btn" accepts "MyBtn1".
      e.Accepted = eventSource.FullName?.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    #endregion

    public ICommand AddRemoveCommand { get; }
    public ICommand DoneCommand { get; }
    public ICommand CancelCommand { get; }

    /// <summary>
    /// Flips the added state and refreshes the view so bound rows pick up the change. The default
    /// entry never reaches here because AddRemoveCanExecute blocks it.
    /// </summary>
    protected internal void AddRemoveCommandExecute(object parameter)
    {
      var source = parameter as EventSourceModel;
      if (source == null)
      {
        throw new ArgumentException($"'{nameof(parameter)}' is not of type '{nameof(EventSourceModel)}'.");
      }
      source.IsAdded = !source.IsAdded;
      EventSources?.Refresh();
    }

    /// <summary>
    /// Only the default entry is disabled. A null or non-model parameter is allowed here but makes
    /// the execute method throw.
    /// </summary>
    protected internal bool AddRemoveCanExecute(object parameter)
    {
      var source = parameter as EventSourceModel;
      if (source != null && source.IsDefault)
      {
        return false;
      }
      return true;
    }

    protected internal void CancelCommandExecute(object parameter)
    {
      CloseWindow = true;
    }

    protected internal void DoneCommandExecute(object parameter)
    {
      // Uses the same query as InitializeDialog, so the default entry is never part of the result.
      Result = (from e in EventSourceModels
                where e.IsAdded && !e.IsDefault
                select e.InstanceUniqueId.ToString()).ToList();
      CloseWindow = true;
    }

    /// <summary>
    /// The first entry is always the instance itself, marked added and default. For each dependency
    /// id of the automator that is an Adapter or Form, every child except the instance is a
    /// candidate. A candidate is kept only if its parent's context id equals the instance's parent
    /// context id and it exposes a matching event. Its added state comes from the initial sources.
    /// </summary>
    private IEnumerable<EventSourceModel> GetPotentialEventSources(IDesignComponent automator, MemberPrototype eventPrototype, ComponentIdentity instanceId)
    {
      IList<EventSourceModel> eventSources = new List<EventSourceModel>();
      string eventFullName = mComponentInfoService.GetFullName(instanceId);
      eventSources.Add(new EventSourceModel()
      {
        FullName = eventFullName,
        InstanceUniqueId = instanceId,
        IsAdded = true,
        IsDefault = true
      });

      // Contexts are compared through parent ids on both sides, so candidates are matched against
      // the instance's parent context, not the instance's own id.
      var eventContextId = mContextHelperService.GetContextId(instanceId.ParentId.ToString());
      var dependencies = mDesignComponentDependenciesService.GetDependencies(automator);
      foreach (string dependency in dependencies)
      {
        ComponentIdentity dependencyId = new ComponentIdentity(dependency);
        IComponent dependencyComponent = mComponentDictionaryService.Get(dependencyId);
        if (mComponentInfoService.IsDesignComponentKind(dependencyId, DesignComponentKind.Adapter) ||
          mComponentInfoService.IsDesignComponentKind(dependencyId, DesignComponentKind.Form))
        {
          var allChildren = mHierarchyHelperService.GetAllChildren(dependencyComponent)
            .Where(c => mComponentInfoService.GetUniqueId(c) != instanceId);
          foreach (var child in allChildren)
          {
            ComponentIdentity childId = mComponentInfoService.GetUniqueId(child);
            var childContextId = mContextHelperService.GetContextId(childId.ParentId.ToString());
            if (childContextId == eventContextId && ComponentHasMatchingEventPrototype(eventPrototype, child))
            {
              string childFullName = mComponentInfoService.GetFullName(child);
              eventSources.Add(new EventSourceModel()
              {
                FullName = childFullName,
                InstanceUniqueId = childId,
                IsAdded = mInitialSources.Contains(childId.ToString())
              });
            }
          }
        }
      }
      return eventSources;
    }

    private bool ComponentHasMatchingEventPrototype(MemberPrototype eventPrototype, IComponent comp)
    {
      // Looks up an event named like the prototype on the component's type. No such event means no
      // match; otherwise the prototype's own Matches check decides.
      Type compType = mComponentInfoService.GetComponentType(comp);
      EventInfo eventPropInfo = mMemberService.GetEvent(eventPrototype.MemberName, compType);
      if (eventPropInfo == null)
      {
        return false;
      }
      return eventPrototype.Matches(eventPropInfo, true);
    }
  }
}
