/*
 * Shows the public, non-abstract types of one chosen assembly that fit a component base type, lets
 * the user tick them, and reconciles the ticks with the current toolbox when the window closes. A
 * shared window service drives the class: its AssemblyChanged, SearchTextChanged and WindowClosed
 * events are hooked in the constructor and unhooked in Dispose. Initialize must run before an
 * AssemblyChanged with a real assembly, because the type scan reads ComponentType and the tick
 * state walks ToolboxCategories. Each assembly change rebuilds the item list and a filtered view
 * over it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;

using Torrovio.Core.AssemblyServices;
using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Toolbox.Models;
using Torrovio.Toolbox.Services;
using AssemblyChangedEventArgs = Torrovio.Toolbox.Services.AssemblyChangedEventArgs;

namespace Torrovio.Toolbox.ViewModels
{
    [Service(typeof(ComponentsViewModel), ServiceType.Transient, SupportedContainers.Toolbox)]
    public class ComponentsViewModel 
        : BindableBase
        , IStartupInitialization
        , IDisposable
    {
        #region Fields

        /// <summary>
        /// Starts empty, so OnFilter accepts every item until a search text arrives.
        /// </summary>
        private string mSearchText = string.Empty;

        #endregion

        #region Initializations
        /// <summary>
        /// Leaves every service null and subscribes to nothing; Dispose tolerates this because it
        /// checks the window service for null.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ComponentsViewModel()
        {
        }

        public ComponentsViewModel(
            IManageToolboxWindowService manageToolboxWindowService
            , IToolboxLoaderService toolboxLoaderService
            , IToolboxCustomUpdateService toolboxCustomUpdateService
            , ICommandFactory commandFactory
            , IAssemblyLoaderService assemblyLoaderService
          )
        {
            mManageToolboxWindowService = manageToolboxWindowService;
            mToolboxLoaderService = toolboxLoaderService;
            mToolboxCustomUpdateService = toolboxCustomUpdateService;
            mAssemblyLoaderService = assemblyLoaderService;

            // The command only recounts ticked items and reports the count back through the window
            // service.
            this.SelectionChangedCommand = commandFactory.CreateCommand(SelectionChangedExecute);

            // These three subscriptions are the only way work reaches this class; Dispose removes
            // exactly these handlers.
            mManageToolboxWindowService.AssemblyChanged += this.AssemblyChanged;
            mManageToolboxWindowService.SearchTextChanged += this.SearchTextChanged;
            mManageToolboxWindowService.WindowClosed += this.WindowClosed;
        }

        #endregion
        #region Properties

        public ICollectionView Components
        {
            get
            {
                // Null until the first AssemblyChanged creates the view source, and a new view
                // object after each later change.
                return this.mComponents?.View;
            }
        }

        /// <summary>
        /// Replaced on every AssemblyChanged, each new instance getting its own OnFilter
        /// subscription.
        /// </summary>
        protected CollectionViewSource mComponents;
        private IManageToolboxWindowService mManageToolboxWindowService;
        private readonly IToolboxLoaderService mToolboxLoaderService;
        private readonly IToolboxCustomUpdateService mToolboxCustomUpdateService;
        private readonly IAssemblyLoaderService mAssemblyLoaderService;

        /// <summary>
        /// While false, OnFilter accepts every item without checking the search text; Dispose sets
        /// it back to false.
        /// </summary>
        protected internal bool Initialized 
        {
            get;
            set;
        }

        public string SearchText
        {
            get { return this.mSearchText; }
            set
            {
                this.mSearchText = value;
                // Refresh re-runs OnFilter over every item; no PropertyChanged is raised for
                // SearchText itself.
                Components?.Refresh();
            }
        }

        protected internal Type ComponentType
        {
            get;
            set;
        }

        protected internal string AssemblyName
        {
            get;
            set;
        }

        protected internal IAssembly SelectedAssembly
        {
            get;
            set;
        }

        protected internal System.Collections.ObjectModel.ObservableCollection<ToolboxBaseItemModel> ToolboxCategories
        {
            get;
            set;
        }
        protected internal SortedObservableCollection<ComponentItemModel> ComponentsModel
        {
            get;
            set;
        }

        public ICommand SelectionChangedCommand { get; }

        #endregion

        #region Methods

        public void Initialize()
        {
            // The Controls filter keeps only Windows Forms Control types; any other filter keeps
            // every IComponent implementer, which also includes controls.
            if ( mManageToolboxWindowService.ToolboxFilter == ToolboxCategoryFilter.Controls )
            {
                ComponentType = typeof( System.Windows.Forms.Control ); 
            }
            else
            {
                ComponentType = typeof( IComponent );
            }

            // This category tree is the toolbox state that ExistsInToolbox compares against, both
            // for the initial ticks and when the window closes.
            this.ToolboxCategories = mToolboxLoaderService.GetModel(mManageToolboxWindowService.ToolboxFilter).Categories;

            this.Initialized = true;
        }

        #region IDisposable

        public void Dispose()
        {
            // The null check and the nulling of the field make a second Dispose call do nothing
            // here.
            if (this.mManageToolboxWindowService != null)
            {
                this.mManageToolboxWindowService.WindowClosed -= this.WindowClosed;
                this.mManageToolboxWindowService.AssemblyChanged -= this.AssemblyChanged;
                this.mManageToolboxWindowService.SearchTextChanged -= this.SearchTextChanged;
                this.mManageToolboxWindowService = null;
            }

            if (this.Initialized)
            {
                this.Initialized = false;
            }
        }

        #endregion // IDisposable

        protected internal void AssemblyChanged(object sender, AssemblyChangedEventArgs e)
        {
            List<ComponentItemModel> lComponentsModel = new List<ComponentItemModel>();

            // A missing assembly or empty full name yields no assembly; otherwise the assembly is
            // loaded again by full name through the loader service.
            SelectedAssembly = (e.Assembly == null || string.IsNullOrEmpty(e.Assembly.FullName)) ? null : mAssemblyLoaderService.LoadByName(e.Assembly.FullName);
            AssemblyName = string.Empty;

            if (SelectedAssembly != null)
            {
                bool useFullName = this.mManageToolboxWindowService.SelectedSource == "System assemblies";

                AssemblyName = useFullName ? SelectedAssembly.FullName : SelectedAssembly.GetName().Name;

                // IsPublic is false for nested types, so only top-level public types are listed;
                // each item starts ticked when that type and assembly string are already in the
                // toolbox.
                IEnumerable<ComponentItemModel> items = SelectedAssembly.GetTypes().Where(t => !t.IsAbstract && t.IsPublic && ComponentType.IsAssignableFrom(t)).Select( t=> new ComponentItemModel 
                {
                    AddToToolbox = ExistsInToolbox(t.FullName, AssemblyName), 
                    Assembly = AssemblyName,
                    ComponentName = t.Name,
                    Type = t
                });

                lComponentsModel.AddRange(items);
            }

            // Rebuilt even when no assembly was found, giving an empty list and an empty view.
            ComponentsModel = new SortedObservableCollection<ComponentItemModel>(lComponentsModel);
            mComponents = new CollectionViewSource { Source = ComponentsModel };
            mComponents.Filter += this.OnFilter;

            // Reports how many items start ticked so the dialog caption matches the new list.
            this.mManageToolboxWindowService.NotifySelectedComponentsChanged(this.ComponentsModel.Count(c => c.AddToToolbox));

            // Needed because Components now returns a different view object.
            this.RaisePropertyChanged("Components");
        }

        protected internal void SearchTextChanged(object sender, SearchTextChangedEventArgs e)
        {
            this.SearchText = e.SearchText;
        }

        protected internal void WindowClosed(object sender, EventArgs e)
        {
            // Both queries are lazy and compare against the current AssemblyName; an item is added
            // only if ticked and absent, removed only if unticked and present, so unchanged items
            // cause no update.
            IEnumerable<ComponentItemModel> additions = this.ComponentsModel.Where(c => c.AddToToolbox && !this.ExistsInToolbox(c.Type.FullName, AssemblyName));
            IEnumerable<ComponentItemModel> removals = this.ComponentsModel.Where(c => !c.AddToToolbox && this.ExistsInToolbox(c.Type.FullName, AssemblyName));

            if (additions.Count() > 0)
            {
                mToolboxCustomUpdateService.AddItems(additions, this.mManageToolboxWindowService.ToolboxFilter);
            }

            if (removals.Count() > 0)
            {
                mToolboxCustomUpdateService.RemoveItems(removals, this.mManageToolboxWindowService.ToolboxFilter);
            }
        }

        protected internal void OnFilter(object sender, FilterEventArgs e)
        {
            // Before Initialize has run, every item passes.
            if (!this.Initialized)
            {
                e.Accepted = true;
                return;
            }

            ComponentItemModel lItem = e.Item as ComponentItemModel;
            if (lItem == null)
            {
                throw new ArgumentException("Item is not of type 'ComponentItemModel'.");
            }

            if (string.IsNullOrWhiteSpace(this.SearchText))
            {
                e.Accepted = true;
                return;
            }

            // Case-insensitive substring match: a search of "btn" accepts "MyBtnHost"; an item
            // with no name is rejected.
            bool bAccepted = lItem.ComponentName != null && (lItem.ComponentName.IndexOf(this.SearchText, StringComparison.OrdinalIgnoreCase) >= 0);

            e.Accepted = bAccepted;
        }

        protected internal bool ExistsInToolbox(string typeName, string assembly)
        {
            return this.ExistsInCategory(typeName, assembly, this.ToolboxCategories);
        }

        /// <summary>
        /// Depth-first search through nested categories; a match needs both the type full name and
        /// the assembly string to be equal, e.g. "Ns.Grid" with "Foo" does not match an entry
        /// stored with a full display name.
        /// </summary>
        protected internal bool ExistsInCategory(string typeName, string assembly, IEnumerable<ToolboxBaseItemModel> toolboxItems)
        {
            foreach (ToolboxBaseItemModel item in toolboxItems)
            {
                switch (item)
                {
                    case ToolboxItemModel itemModel:
                        if (itemModel.Type == typeName && itemModel.Assembly == assembly)
                        {
                            return true;
                        }
                        break;
                    case ToolboxCategoryModel category:
                        if (ExistsInCategory(typeName, assembly, category.Items))
                        {
                            return true;
                        }
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// The parameter is ignored; the count is taken from the whole list, filtered out items
        /// included.
        /// </summary>
        protected internal void SelectionChangedExecute(object obj)
        {
            this.mManageToolboxWindowService.NotifySelectedComponentsChanged(ComponentsModel.Count(c => c.AddToToolbox));
        }

        #endregion
    }
}
