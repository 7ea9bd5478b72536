/*
 * Drives the dialog where the user picks an assembly source, an assembly and a pane of components
 * or static members to add to the toolbox. InitializeDialog must run first: it builds the pane
 * models, stores the toolbox filter on the shared window service, and selects the installation
 * folder source, which loads that source's assembly list and selects its first entry. Each
 * assembly selection is loaded, checked in the reflection-only context and broadcast through the
 * window service, where ComponentsViewModel rebuilds its list. Per-source dictionaries and sorted
 * name lists are built once and reused on later switches. The child views report their tick counts
 * back through the same service, feeding the Add caption, and Done broadcasts the window-closed
 * event so the child views commit their changes; Cancel only closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Torrovio.Core.ReflectionOnly;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Toolbox.Models;
using Torrovio.Toolbox.Services;

using IAssemblyLoaderService = Torrovio.Core.AssemblyServices.IAssemblyLoaderService;

namespace Torrovio.Toolbox.ViewModels
{
    [Service(typeof(ManageToolboxViewModel), ServiceType.Transient, SupportedContainers.Toolbox)]
    public class ManageToolboxViewModel 
        : ModelBindableBase
        , IDialogResultProvider<bool>
        , IDialogInitializer 
        , IDisposable
    {
        #region Fields

        private readonly IDirectoryService mDirectoryService;
        private readonly IKnownFolderService mKnownFolderService;
        private readonly IFileService mFileService;
        private readonly IAssemblyQualificationService mAssemblyQualificationService;
        private IManageToolboxWindowService mManageToolboxWindowService;

        private IEnumerable<ToolboxManagerItemModel> mItemModels;
        private IAssembly mSelectedAssembly;
        private string mSelectedAssemblyName;
        private readonly IReflectionOnlyAssemblyLoader mReflectionOnlyAssemblyLoader;
        private string mSelectedSource;
        /// <summary>
        /// These labels are matched literally in SelectedSource, GetAssembly and in
        /// ComponentsViewModel.AssemblyChanged, so renaming one means changing every match.
        /// </summary>
        private readonly string[] mSources = { "Installation folder", "Public assemblies", "System assemblies" };
        /// <summary>
        /// Only system assembly names beginning with this text are offered; the check has no
        /// trailing dot, so a name like "SystemTools" passes too.
        /// </summary>
        private const string SYSTEM_PREFIX = "System";
        private ObservableCollection<string> mAssemblyNames;
        private string mSearchText = string.Empty;
        private ToolboxManagerItemModel mSelectedItemModel;
        private bool mCloseWindow;
        private bool mIsComponentsSelected;
        private bool mIsStaticMembersSelected;
        private Visibility mComponentsVisibility;
        private Visibility mStaticMembersVisibility;
        private readonly IAssemblyLoaderService mAssemblyLoaderService;

        #endregion

        #region Initializations

        /// <summary>
        /// Leaves all services null; the property setters that notify the window service cannot run
        /// on an instance built this way.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ManageToolboxViewModel()
        {
        }

        public ManageToolboxViewModel(
            IDIProvider serviceProvider
            , ICommandFactory commandFactory
            , IDirectoryService directoryService
            , IKnownFolderService knownFolderService
            , IFileService fileService
            , IAssemblyQualificationService assemblyQualificationService
            , IManageToolboxWindowService manageToolboxWindowService
            , IReflectionOnlyAssemblyLoader reflectionOnlyAssemblyLoader
            , IAssemblyLoaderService assemblyLoaderService
            ) : base(serviceProvider)
        {
            mDirectoryService = directoryService;
            mKnownFolderService = knownFolderService;
            mFileService = fileService;
            mAssemblyQualificationService = assemblyQualificationService;
            mManageToolboxWindowService = manageToolboxWindowService;
            mReflectionOnlyAssemblyLoader = reflectionOnlyAssemblyLoader; 
            mAssemblyLoaderService = assemblyLoaderService;

            this.AddCommand = commandFactory.CreateCommand(this.DoneExecute);
            this.CancelCommand = commandFactory.CreateCommand(this.CancelExecute);

            // The child views report their tick counts through these events; Dispose removes both
            // handlers.
            mManageToolboxWindowService.SelectedComponentsChanged += this.SelectedComponentsCountChanged;
            mManageToolboxWindowService.SelectedStaticMembersChanged += this.SelectedStaticMembersCountChanged;
        }

        #endregion // Initializations
        #region IDialogResultProvider<bool> Members

        public bool Result { get; set; }

        #endregion // IDialogResultProvider<bool> Members

        #region IDialogInitializer Members

        public void InitializeDialog(object arguments = null)
        {
            object[] lArguments = arguments as object[];
            // The arguments must be an object array holding exactly one element, the boxed
            // ToolboxCategoryFilter.
            if (lArguments == null || lArguments.Length != 1)
            {
                throw new ArgumentException($"Expected argument of {typeof(object[])} type with a length of 1");
            }

            // Built first because IsComponentsSelected and SelectedItemModel below search and
            // change these models.
            this.ItemModels = new List<ToolboxManagerItemModel>(mManageToolboxWindowService.GetToolboxManagers().Select(o => new ToolboxManagerItemModel(o)));

            var toolboxFilter = (ToolboxCategoryFilter)lArguments[0];
            // Stored on the shared service before the steps below, which reach child views that
            // read the service's filter.
            mManageToolboxWindowService.ToolboxFilter = toolboxFilter; 

            // Static members are hidden for Controls and Forms; ComponentsVisibility is never set,
            // so it keeps the enum's default value.
            if (this.mManageToolboxWindowService.ToolboxFilter.In(ToolboxCategoryFilter.Controls, ToolboxCategoryFilter.Forms))
            {
                this.StaticMembersVisibility = Visibility.Collapsed;
            }

            // Pushes an empty search to the child views through the service.
            this.SearchText = string.Empty;

            this.ItemModels.ForEach(m => m.Content = this.mManageToolboxWindowService.GetContentControl(m.Type));

            // Selects the components pane; First throws if no model has the ComponentsView type.
            this.IsComponentsSelected = true;

            // Done last, because it loads the first assembly and broadcasts it to child views that
            // need the filter and panes set up.
            this.SelectedSource = "Installation folder";
        }

        #endregion // IDialogInitializer Members
        #region IDisposable

        public void Dispose()
        {
            if (this.mManageToolboxWindowService != null)
            {
                this.mManageToolboxWindowService.SelectedComponentsChanged -= this.SelectedComponentsCountChanged;
                this.mManageToolboxWindowService.SelectedStaticMembersChanged -= this.SelectedStaticMembersCountChanged;
                this.mManageToolboxWindowService = null;
            }
        }

        #endregion // IDisposable
        #region Commands

        public ICommand AddCommand
        {
            get; 
        }

        public ICommand CancelCommand
        {
            get; 
        }

        #endregion // Commands
        #region Properties
        public IEnumerable<ToolboxManagerItemModel> ItemModels
        {
            get { return this.mItemModels; }
            set
            {
                this.mItemModels = value;
                this.RaisePropertyChanged(nameof(this.ItemModels));
            }
        }
        protected internal ToolboxManagerItemModel SelectedItemModel
        {
            get { return this.mSelectedItemModel; }
            set
            {
                this.mSelectedItemModel = value;
                // Hides every other pane, then shows the selected one; a null value cannot be
                // assigned because the last line dereferences it.
                this.ItemModels.Where(i => i != this.mSelectedItemModel).ForEach(o => o.IsVisible = false);
                this.mSelectedItemModel.IsVisible = true;
            }
        }

        public bool IsComponentsSelected
        {
            get { return this.mIsComponentsSelected; }
            set
            {
                this.mIsComponentsSelected = value;
                // Setting false changes no pane; only setting true switches to the components
                // view.
                if (this.mIsComponentsSelected)
                {
                    this.SelectedItemModel = this.ItemModels.First(i => i.Type == typeof(Torrovio.Toolbox.UI.Views.ComponentsView));
                }

                this.RaisePropertyChanged(nameof(this.IsComponentsSelected));
            }
        }

        public bool IsStaticMembersSelected
        {
            get { return this.mIsStaticMembersSelected; }
            set
            {
                this.mIsStaticMembersSelected = value;
                if (this.mIsStaticMembersSelected)
                {
                    this.SelectedItemModel = this.ItemModels.First(i => i.Type == typeof(Torrovio.Toolbox.UI.Views.StaticMembersView));
                }

                this.RaisePropertyChanged(nameof(this.IsStaticMembersSelected));
            }
        }

        public Visibility ComponentsVisibility
        {
            get { return this.mComponentsVisibility; }
            set
            {
                this.mComponentsVisibility = value;
                this.RaisePropertyChanged(nameof(this.ComponentsVisibility));
            }
        }

        public Visibility StaticMembersVisibility
        {
            get { return this.mStaticMembersVisibility; }
            set
            {
                this.mStaticMembersVisibility = value;
                this.RaisePropertyChanged(nameof(this.StaticMembersVisibility));
            }
        }

        /// <summary>
        /// Returns a new collection on every read.
        /// </summary>
        public ObservableCollection<string> Sources => new ObservableCollection<string>( this.mSources );

        public string SelectedSource
        {
            get { return this.mSelectedSource; }
            set
            {
                this.mSelectedSource = value;
                // Published to the service before loading, because loading selects an assembly
                // whose broadcast makes ComponentsViewModel read SelectedSource to choose between
                // full and simple names.
                this.mManageToolboxWindowService.SelectedSource = this.mSelectedSource;
                
                switch (this.mSelectedSource)
                {
                    case "Installation folder":
                        LoadInstallFolder();
                        break;
                    case "Public assemblies":
                        LoadPublicAssemblies();
                        break;
                    case "System assemblies":
                        LoadSystemAssemblies();
                        break;
                    default:
                        // An unknown label throws after the field and the service already hold it.
                        throw new ApplicationException($"Unsupported SelectedSource value: {this.mSelectedSource}");
                }
                
                this.RaisePropertyChanged(nameof(this.SelectedSource));
            }
        }

        public ObservableCollection<string> AssemblyNames
        {
            get { return this.mAssemblyNames; }
            set
            {
                this.mAssemblyNames = value;
                this.RaisePropertyChanged(nameof(this.AssemblyNames));
            }
        }

        public string SelectedAssemblyName
        {
            get { return this.mSelectedAssemblyName; }
            set
            {
                this.mSelectedAssemblyName = value;
                // Loading and broadcasting happen on every assignment, even with the same name; a
                // null name gives a null assembly, which empties the component list.
                this.mSelectedAssembly = this.GetAssembly();
                this.mManageToolboxWindowService.NotifyAssemblyChanged( this.mSelectedAssembly );

                this.RaisePropertyChanged(nameof(this.SelectedAssemblyName));
            }
        }

        public bool CloseWindow
        {
            get { return this.mCloseWindow; }
            set
            {
                this.mCloseWindow = value;
                this.RaisePropertyChanged(nameof(this.CloseWindow));
            }
        }

        public string SearchText
        {
            get { return this.mSearchText; }
            set
            {
                this.mSearchText = value;
                this.RaisePropertyChanged(nameof(this.SearchText));
                // Forwarded so child views re-filter their lists.
                this.mManageToolboxWindowService.NotifySearchTextChanged(this.mSearchText);
            }
        }

        public string AddCaption
        {
            get
            {
                // For example, 2 ticked components and 1 static member give "Add (3)"; a total of
                // 0 gives "Add".
                int lSelectedCount = this.SelectedStaticMembersCount + this.SelectedComponentsCount;
                return lSelectedCount > 0 ? $"Add ({lSelectedCount})" : "Add";
            }
        }

        protected internal int SelectedComponentsCount
        {
            get;
            set;
        }

        protected internal int SelectedStaticMembersCount
        {
            get;
            set;
        }

        protected internal IEnumerable<string> InstallFolderAssemblyNames
        {
            get;set;
        }

        protected internal IEnumerable<string> PublicAssemblyNames
        {
            get;set;
        }

        protected internal IEnumerable<string> SystemAssemblyNames
        {
            get;set;
        }

        protected internal IDictionary<string, string> PublicAssemblies
        {
            get;set;
        }

        protected internal IDictionary<string, string> InstallFolderAssemblies
        {
            get;set;
        }

        protected internal IDictionary<System.Reflection.AssemblyName, string> SystemAssemblies
        {
            get;set;
        }
        #endregion // Properties
        #region Methods

        protected internal void LoadInstallFolder()
        {
            // Built on the first use only; later switches back to this source reuse it.
            if ( this.InstallFolderAssemblies == null )
            {
                this.InstallFolderAssemblies = new Dictionary<string, string>();
                foreach (string lFilePath in mDirectoryService.GetFiles(mKnownFolderService.InstallFolder, "*.dll", true))
                {
                    string lAssemblyName = mFileService.GetFileNameWithoutExtension(lFilePath);
                    // Keyed by file name without extension, so when two subfolders hold "Foo.dll"
                    // the first path returned wins; names the qualification service rejects are
                    // skipped.
                    if (!this.InstallFolderAssemblies.ContainsKey(lAssemblyName) && mAssemblyQualificationService.IsValidServiceAssembly(lAssemblyName))
                    {
                        this.InstallFolderAssemblies.Add(lAssemblyName, lFilePath);
                    }
                }
            }
            if (this.InstallFolderAssemblyNames == null)
            {
                // A lazy ordered query over the keys, cached so the sort is only set up once.
                this.InstallFolderAssemblyNames = this.InstallFolderAssemblies.Keys.OrderBy(a => a);
            }

            this.AssemblyNames = new ObservableCollection<string>(this.InstallFolderAssemblyNames);
            // Selects the first name, or null when the folder holds no qualifying assembly.
            this.SelectedAssemblyName = this.AssemblyNames.FirstOrDefault();
        }

        protected internal void LoadPublicAssemblies()
        {
            if ( this.PublicAssemblies == null )
            {
                this.PublicAssemblies = new Dictionary<string, string>();
                foreach (string lFilePath in mDirectoryService.GetFiles(mKnownFolderService.PublicAssembliesFolder, "*.dll", false))
                {
                    string lAssemblyName = mFileService.GetFileNameWithoutExtension(lFilePath);
                    if (!this.PublicAssemblies.ContainsKey(lAssemblyName) && mAssemblyQualificationService.IsValidServiceAssembly(lAssemblyName))
                    {
                        this.PublicAssemblies.Add(lAssemblyName, lFilePath);
                    }
                }
            }
            if (this.PublicAssemblyNames == null)
            {
                this.PublicAssemblyNames = this.PublicAssemblies.Keys.OrderBy(a => a);
            }

            this.AssemblyNames = new ObservableCollection<string>(this.PublicAssemblyNames);
            this.SelectedAssemblyName = this.AssemblyNames.FirstOrDefault();
        }

        protected internal void LoadSystemAssemblies()
        {
            if ( this.SystemAssemblies == null )
            {
                IEnumerable<string> lAssemblies = mReflectionOnlyAssemblyLoader.GetAssemblyNames();
                // AssemblyName does not override equality, so keys are compared by reference and
                // two paths with the same file name both become entries without a duplicate-key
                // failure.
                this.SystemAssemblies = lAssemblies.Select(a => new { AssemblyName = new System.Reflection.AssemblyName(Path.GetFileNameWithoutExtension(a)), AssemblyPath = a }).ToDictionary(an => an.AssemblyName, ap => ap.AssemblyPath);
            }
            if (this.SystemAssemblyNames == null)
            {
                // Distinct removes the repeated simple names that the reference-keyed dictionary
                // can hold; for example "System.Xml" is kept and "mscorlib" is dropped.
                this.SystemAssemblyNames = this.SystemAssemblies.Keys.Where(a => a.Name.StartsWith(SYSTEM_PREFIX)).Select(a => a.Name).Distinct().OrderBy(a => a);
            }

            this.AssemblyNames = new ObservableCollection<string>(this.SystemAssemblyNames);
            // As with the other sources, the first name is selected and broadcast, or null when
            // the list is empty.
            this.SelectedAssemblyName = this.AssemblyNames.FirstOrDefault();
        }

        /// <summary>
        /// Gets the assembly with the selected assembly name from the selected source. The file is first loaded into the
        /// reflection only context; if that fails, null is returned.
        /// </summary>
        protected internal IAssembly GetAssembly()
        {
            // No selection means no assembly, which ComponentsViewModel turns into an empty list.
            if (SelectedAssemblyName == null)
            {
                return null;
            }

            string lFilePath;

            switch (this.SelectedSource)
            {
                case "Installation folder":
                    // The selected name always comes from this dictionary's own keys, so the
                    // lookup finds it while the source and the list agree.
                    lFilePath = this.InstallFolderAssemblies[SelectedAssemblyName];
                    break;
                case "Public assemblies":
                    lFilePath = this.PublicAssemblies[SelectedAssemblyName];
                    break;
                case "System assemblies":
                    // Only the part before the first comma is compared, and First takes whichever
                    // matching key it meets first, so for duplicate file names only one path is
                    // used.
                    string[] lSelectedAssembly = SelectedAssemblyName.Split(',');
                    var lAssemblyName = this.SystemAssemblies.Keys.First(a => a.Name == lSelectedAssembly[0]);
                    lFilePath = this.SystemAssemblies[lAssemblyName];
                    break;
                default:
                    throw new ApplicationException("Unsupported Assembly Source " + this.SelectedSource);
            }

            // The reflection-only load serves as a check: a null result skips the load through the
            // assembly loader service.
            IReflectionOnlyAssembly lReflectionOnlyAssembly = this.mReflectionOnlyAssemblyLoader.LoadFrom(lFilePath);
            if (lReflectionOnlyAssembly == null)
            {
                return null;
            }

            return this.mAssemblyLoaderService.LoadFile(lFilePath);
        }

        protected internal void DoneExecute(object parameter)
        {
            // Result and CloseWindow are set before the broadcast; the window-closed event makes
            // ComponentsViewModel add and remove the changed toolbox items.
            this.Result = true;
            this.CloseWindow = true;
            this.mManageToolboxWindowService.NotifyWindowClosed();
        }

        protected internal void CancelExecute(object parameter)
        {
            // No window-closed event is sent, so ticked changes are never applied, and Result
            // keeps its current value.
            this.CloseWindow = true;

            this.SelectedStaticMembersCount = 0;
            // The counts are reset without raising AddCaption, so the caption is not refreshed.
            this.SelectedComponentsCount = 0;
        }

        protected internal void SelectedComponentsCountChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Stores the count reported by the components view and refreshes the caption that sums
            // both counts.
            this.SelectedComponentsCount = e.SelectedItemCount;
            this.RaisePropertyChanged(nameof(this.AddCaption));
        }

        protected internal void SelectedStaticMembersCountChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Same as for components, for the static members view's count.
            this.SelectedStaticMembersCount = e.SelectedItemCount;
            this.RaisePropertyChanged(nameof(this.AddCaption));
        }

        #endregion
    }
}
