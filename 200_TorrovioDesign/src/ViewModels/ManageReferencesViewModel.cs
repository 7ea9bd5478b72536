/*
 * Builds and runs a dialog that lists assembly references under four tabs: Current, DotNet,
 * Torrovio and Public. InitializeDialog first calls InitializeModel, which collects assemblies
 * whose file names start with "System", the DLLs in the install and public folders, and the
 * project's references and default references. It then wraps that Model in a CollectionViewSource
 * filtered by OnFilter. OnFilter filters by search text and tab, and as a side effect it counts
 * the search hits per tab. That is why every refresh is preceded by ClearCounts, and why
 * EnsureResultShown reads the counts only after a refresh. AddRemoveExecute toggles one reference
 * through the project reference manager, saves the workspace settings and refreshes the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Design.ViewModels
{
    [Service(typeof(ManageReferencesViewModel), ServiceType.Transient, SupportedContainers.AppDomain)]
    public class ManageReferencesViewModel : BindableBase, IDialogResultProvider<bool>, IDialogInitializer
    {
        private readonly IProjectReferenceManager mProjectReferenceManager;
        private readonly IKnownFolderService mKnownFolderService;
        private readonly IDirectoryService mDirectoryService;
        private readonly IWorkspaceSettingsService mWorkspaceSettingsService;
        private readonly IFileVersionService mFileVersionService;
        private readonly IProcessingIndicator mProcessingIndicator;
        private readonly Core.ReflectionOnly.IReflectionOnlyAssemblyLoader mReflectionOnlyAssemblyLoader;
        /// <summary>
        /// Maps the AssemblyName full name of each system entry to its file path. InitializeModel
        /// fills it, and AddRemoveExecute uses it to swap in the full name read from the assembly
        /// file itself.
        /// </summary>
        private readonly Dictionary<string, string> mSystemAssemblyNameToPath = [];
        private readonly Core.AssemblyServices.IAssemblyHelperService mAssemblyHelperService;
        private readonly Core.AssemblyServices.IPublicAssemblyHelperService mPublicAssemblyHelperService;
        /// <summary>
        /// Stays null until InitializeDialog runs, except in the design-time constructor, so
        /// References is null before then.
        /// </summary>
        private CollectionViewSource mReferences;
        private string mSearchText;
        private DisplayTabs mCurrentTab;
        private bool mIsCurrentSelected;
        private bool mIsDotNetSelected;
        private bool mIsTorrovioSelected;
        private bool mIsPublicSelected;
        /// <summary>
        /// Only this count raises change notification; the other three counts are plain internal
        /// properties.
        /// </summary>
        private int mCurrentReferencesCount;
        private bool mCloseWindow;

        /// <summary>
        /// Only stores services and creates commands bound to the Execute methods; the list itself
        /// is not built until InitializeDialog.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        public ManageReferencesViewModel(Core.Shared.Services.ICommandFactory commandFactory, IProjectReferenceManager projectReferenceManager, IKnownFolderService knownFolderService, Shared.IDirectoryService directoryService, IWorkspaceSettingsService workspaceSettingsService, IFileVersionService fileVersionService, IProcessingIndicator processingIndicator, Core.ReflectionOnly.IReflectionOnlyAssemblyLoader reflectionOnlyAssemblyLoader, Core.AssemblyServices.IAssemblyHelperService assemblyHelperService, Core.AssemblyServices.IPublicAssemblyHelperService publicAssemblyHelperService)
        {
            mSearchText = string.Empty;
            mProjectReferenceManager = projectReferenceManager;
            mKnownFolderService = knownFolderService;
            mDirectoryService = directoryService;
            mWorkspaceSettingsService = workspaceSettingsService;
            mFileVersionService = fileVersionService;
            mProcessingIndicator = processingIndicator;
            mReflectionOnlyAssemblyLoader = reflectionOnlyAssemblyLoader;
            mAssemblyHelperService = assemblyHelperService;
            mPublicAssemblyHelperService = publicAssemblyHelperService;

            AddRemoveCommand = commandFactory.CreateCommand(AddRemoveExecute);
            DoneCommand = commandFactory.CreateCommand(DoneExecute);
            CurrentTabCommand = commandFactory.CreateCommand(CurrentTabExecute);
            DotNetTabCommand = commandFactory.CreateCommand(DotNetTabExecute);
            TorrovioTabCommand = commandFactory.CreateCommand(TorrovioTabExecute);
            PublicTabCommand = commandFactory.CreateCommand(PublicTabExecute);
        }

        /// <summary>
        /// Starts false and becomes true after the first add or remove; nothing resets it, so it
        /// reports whether any change was made during the dialog.
        /// </summary>
        public bool Result { get; private set; }

        public void InitializeDialog(object arguments = null)
        {
            // The indicator covers the folder scans. The finally clears it even when
            // InitializeModel throws, in which case the exception propagates and the view setup
            // below never runs.
            mProcessingIndicator.Show("Loading references...");

            try
            {
                InitializeModel();
            }
            finally
            {
                mProcessingIndicator.Clear();
            } 

            // Sets the flag and the backing field directly instead of the CurrentTab setter,
            // because that setter calls References.Refresh while mReferences is still null.
            IsCurrentSelected = true;
            mCurrentTab = DisplayTabs.Current;
            mReferences = new CollectionViewSource() { Source = Model };
            // The filter is attached after Source is set, so every later Refresh runs OnFilter
            // again and rebuilds the per-tab counts.
            mReferences.Filter += OnFilter;
            // References is computed from mReferences, so the binding must be told it now has a
            // view.
            RaisePropertyChanged(nameof(References));
        }

        /// <summary>
        /// Design-time constructor with three sample entries. Services and commands stay null, so
        /// only the bound sample data is usable.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public ManageReferencesViewModel()
        {
            mSearchText = string.Empty;

            mReferences = new CollectionViewSource()
            {
                Source = new SortedObservableCollection<ReferenceModel>()
                {
                    new("Test1", "1"),
                    new("Test2", "2"),
                    new("Test3", "3"),
                }
            };
        }

        /// <summary>
        /// Source of the view: filled by InitializeModel, and AddRemoveExecute removes entries left
        /// with no tab.
        /// </summary>
        protected internal SortedObservableCollection<ReferenceModel> Model { get; set; }

        public ICollectionView References => mReferences?.View;

        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public string SearchText
        {
            get => mSearchText;
            set
            {
                // Counts are zeroed before the refresh because OnFilter only increments them.
                // EnsureResultShown then reads the fresh totals to decide whether to switch tab.
                ClearCounts();
                mSearchText = value;
                RaisePropertyChanged(nameof(SearchText));
                References.Refresh();
                EnsureResultShown();
            }
        }

        public DisplayTabs CurrentTab
        {
            get => mCurrentTab;
            set
            {
                // The counts are cleared here, and the Refresh at the end of this setter recounts
                // them for the new tab.
                ClearCounts();
                mCurrentTab = value;
                switch (mCurrentTab)
                {
                    case DisplayTabs.Current:
                        IsCurrentSelected = true;
                        break;
                    case DisplayTabs.DotNet:
                        IsDotNetSelected = true;
                        break;
                    case DisplayTabs.Torrovio:
                        IsTorrovioSelected = true;
                        break;
                    case DisplayTabs.Public:
                        IsPublicSelected = true;
                        break;
                    default:
                        // Reached for any value outside the four single tabs, such as
                        // DisplayTabs.None or a combination of flags.
                        throw new ApplicationException($"Unsupported {nameof(CurrentTab)} value: {CurrentTab}");

                }
                References.Refresh();
            }
        }

        public bool IsCurrentSelected
        {
            get => mIsCurrentSelected;
            set
            {
                mIsCurrentSelected = value;
                RaisePropertyChanged(nameof(IsCurrentSelected));
            }
        }

        public bool IsDotNetSelected
        {
            get => mIsDotNetSelected;
            set
            {
                mIsDotNetSelected = value;
                RaisePropertyChanged(nameof(IsDotNetSelected));
            }
        }

        public bool IsTorrovioSelected
        {
            get => mIsTorrovioSelected;
            set
            {
                mIsTorrovioSelected = value;
                RaisePropertyChanged(nameof(IsTorrovioSelected));
            }
        }

        public bool IsPublicSelected
        {
            get => mIsPublicSelected;
            set
            {
                mIsPublicSelected = value;
                RaisePropertyChanged(nameof(IsPublicSelected));
            }
        }

        public int CurrentReferencesCount
        {
            get => mCurrentReferencesCount;
            set
            {
                mCurrentReferencesCount = value;
                RaisePropertyChanged(nameof(CurrentReferencesCount));
            }
        }

        protected internal int DotNetReferencesCount { get; set; }
        protected internal int TorrovioReferencesCount { get; set; }
        protected internal int PublicReferencesCount { get; set; }
        public ICommand AddRemoveCommand { get; }
        public ICommand DoneCommand { get; }
        public ICommand CurrentTabCommand { get; }
        public ICommand DotNetTabCommand { get; }
        public ICommand TorrovioTabCommand { get; }
        public ICommand PublicTabCommand { get; }

        protected internal void InitializeModel()
        {
            // A new collection replaces the old one, so calling this again discards earlier
            // entries; the path map is only overwritten key by key.
            Model = [];

            IEnumerable<string> assemblyPaths = mReflectionOnlyAssemblyLoader.GetAssemblyNames(true);

            // The prefix test ignores case and looks only at file names. Each match becomes a
            // NotAdded entry on the DotNet tab.
            assemblyPaths.Where(path => Path.GetFileNameWithoutExtension(path).StartsWith("System", StringComparison.OrdinalIgnoreCase)).ForEach(path => {
                // GetAssemblyName returns "Name, Version=x" when a file version can be read, and
                // the bare name otherwise; AssemblyName parses either form.
                var reference = new AssemblyName(GetAssemblyName(assemblyPaths, Path.GetFileNameWithoutExtension(path)!));
                var model = new ReferenceModel(reference) { ReferenceStatus = ReferenceStatus.NotAdded };
                model.AddTab(DisplayTabs.DotNet);
                Model.Add(model);
                // Keyed by the AssemblyName's FullName, the same key AddRemoveExecute looks up
                // through the item's FullName.
                mSystemAssemblyNameToPath[reference.FullName] = path;
            }, false);

            // A missing folder simply leaves its tab empty, with no error.
            if (mDirectoryService.DirectoryExists(mKnownFolderService.InstallFolder))
            {
                var paths = mDirectoryService.GetFiles(mKnownFolderService.InstallFolder, "*.dll", false);
                LoadTabModel(paths, DisplayTabs.Torrovio, false);
            }

            if (mDirectoryService.DirectoryExists(mKnownFolderService.PublicAssembliesFolder))
            {
                var paths = mDirectoryService.GetFiles(mKnownFolderService.PublicAssembliesFolder, "*.dll", false);
                LoadTabModel(paths, DisplayTabs.Public, false);
            }

            IEnumerable<string> references = mProjectReferenceManager.GetReferenceNames();

            references.ForEach(name =>
            {
                // Matching uses the simple name and ignores case, so a reference with a different
                // version still attaches to the existing entry rather than creating a duplicate.
                var model = Model.FirstOrDefault(m => string.Equals(new AssemblyName(name).Name, m.Name, StringComparison.OrdinalIgnoreCase));

                if (model is not null)
                {
                    model.AddTab(DisplayTabs.Current);
                    model.ReferenceStatus = ReferenceStatus.Added;
                    return;
                }

                // A reference not found in any scanned source still gets an entry of its own,
                // shown only on the Current tab.
                name = GetAssemblyName(assemblyPaths, name);
                model = new(new AssemblyName(name));
                model.AddTab(DisplayTabs.Current);
                model.ReferenceStatus = ReferenceStatus.Added;
                Model.Add(model);
            }, false);

            IEnumerable<string> defaultReferences = mProjectReferenceManager.GetDefaultReferenceNames();

            // A default reference matches by simple name or by full name, ignoring case. Default
            // replaces the Added or NotAdded status set above.
            Model.Where(model => defaultReferences.Any(reference => string.Equals(reference, model.Name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(reference, model.FullName, StringComparison.OrdinalIgnoreCase))).ForEach(model => model.ReferenceStatus = ReferenceStatus.Default, false);
        }

        /// <summary>
        /// CurrentReferencesCount is set through its property so the bound display updates; the
        /// others are internal only.
        /// </summary>
        protected internal void ClearCounts()
        {
            CurrentReferencesCount = 0;
            DotNetReferencesCount = 0;
            TorrovioReferencesCount = 0;
            PublicReferencesCount = 0;
        }

        /// <summary>
        /// If the selected tab has hits, this only reasserts its selection flag. Otherwise it
        /// switches to the first tab with hits, in the order Current, DotNet, Torrovio, Public.
        /// That switch refreshes the view and recounts. Example: on DotNet, searching "xml" hits
        /// only one Current entry, so the counts are Current 1 and DotNet 0, and the view moves to
        /// Current. With no hits anywhere, the tab stays.
        /// </summary>
        protected internal void EnsureResultShown()
        {
            switch (CurrentTab)
            {
                case DisplayTabs.Current:
                    if (CurrentReferencesCount > 0)
                    {
                        IsCurrentSelected = true;
                        return;
                    }
                    break;
                case DisplayTabs.DotNet:
                    if (DotNetReferencesCount > 0)
                    {
                        IsDotNetSelected = true;
                        return;
                    }
                    break;
                case DisplayTabs.Torrovio:
                    if (TorrovioReferencesCount > 0)
                    {
                        IsTorrovioSelected = true;
                        return;
                    }
                    break;
                case DisplayTabs.Public:
                    if (PublicReferencesCount > 0)
                    {
                        IsPublicSelected = true;
                        return;
                    }
                    break;
                default:
                    throw new ApplicationException($"Unsupported {nameof(CurrentTab)} value: {CurrentTab}");
            }

            if (CurrentReferencesCount > 0)
            {
                CurrentTab = DisplayTabs.Current;
                return;
            }

            if (DotNetReferencesCount > 0)
            {
                CurrentTab = DisplayTabs.DotNet;
                return;
            }

            if (TorrovioReferencesCount > 0)
            {
                CurrentTab = DisplayTabs.Torrovio;
                return;
            }

            if (PublicReferencesCount > 0)
            {
                CurrentTab = DisplayTabs.Public;
            }
        }

        /// <summary>
        /// Returns null when the version service gives a null or empty version, and LoadTabModel
        /// then skips that file.
        /// </summary>
        protected internal ReferenceModel LoadModel(string path)
        {
            var name = Path.GetFileNameWithoutExtension(path);
            var version = mFileVersionService.GetVersion(path);

            if (string.IsNullOrEmpty(version))
            {
                return null;
            }

            return new ReferenceModel(name, version);
        }

        /// <summary>
        /// Entries are matched by simple name, ignoring case. An existing entry only gains the tab
        /// (and Added when isCurrentTab); otherwise LoadModel builds a new one. Both calls in this
        /// class pass false.
        /// </summary>
        protected internal void LoadTabModel(IEnumerable<string> paths, DisplayTabs displayTab, bool isCurrentTab)
        {
            paths.ForEach(path =>
            {
                var name = Path.GetFileNameWithoutExtension(path);

                var item = Model.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));

                if (item is not null)
                {
                    item.AddTab(displayTab);

                    if (isCurrentTab)
                    {
                        item.ReferenceStatus = ReferenceStatus.Added;
                    }
                    return;
                }

                var model = LoadModel(path);

                if (model is null)
                {
                    return;
                }

                model.AddTab(displayTab);
                model.ReferenceStatus = isCurrentTab ? ReferenceStatus.Added : ReferenceStatus.NotAdded;
                Model.Add(model);
            }, false);
        }

        protected internal void OnFilter(object sender, FilterEventArgs e)
        {
            // The source only ever holds ReferenceModel items, so any other item is treated as an
            // error.
            if (e.Item is not ReferenceModel item)
            {
                throw new ArgumentException($"Item is not of type '{nameof(ReferenceModel)}'.");
            }

            // Entries with a blank name ignore the search text and are never counted.
            if (string.IsNullOrWhiteSpace(item.Name))
            {
                e.Accepted = item.ShowTabs.HasFlag(CurrentTab);
                return;
            }

            // Case-insensitive substring match. An empty SearchText matches every name because
            // IndexOf of an empty string returns 0.
            var test = item.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;

            if (!test)
            {
                e.Accepted = false;
                return;
            }

            // Counts every search hit, not just those on the visible tab, so EnsureResultShown can
            // see hits elsewhere. Each item counts once, toward the first of its tabs in the order
            // Current, DotNet, Torrovio, Public; an item with no tab flag throws.
            if (item.ShowTabs.HasFlag(DisplayTabs.Current))
            {
                CurrentReferencesCount++;
            }
            else if (item.ShowTabs.HasFlag(DisplayTabs.DotNet))
            {
                DotNetReferencesCount++;
            }
            else if (item.ShowTabs.HasFlag(DisplayTabs.Torrovio))
            {
                TorrovioReferencesCount++;
            }
            else if (item.ShowTabs.HasFlag(DisplayTabs.Public))
            {
                PublicReferencesCount++;
            }
            else
            {
                throw new ApplicationException($"Unsupported {nameof(CurrentTab)} value: {CurrentTab}");
            }

            // Visibility depends only on whether the item carries the selected tab's flag.
            e.Accepted = item.ShowTabs.HasFlag(CurrentTab);
        }

        protected internal void AddRemoveExecute(object parameter)
        {
            var item = parameter as ReferenceModel;

            if (item is null)
            {
                throw new ArgumentException($"'{nameof(parameter)}' is not of type '{nameof(ReferenceModel)}'.");
            }

            var assemblyFullName = item.FullName;

            // For system entries, the name is replaced with the FullName of the assembly loaded
            // from its file, which also carries culture and public key token. The model's name was
            // built from the file version instead.
            if (mSystemAssemblyNameToPath.ContainsKey(assemblyFullName))
            {
                var assembly = mReflectionOnlyAssemblyLoader.LoadFrom(mSystemAssemblyNameToPath[assemblyFullName]);
                assemblyFullName = assembly.FullName;
            }

            if (item.IsAdded)
            {
                var references = mProjectReferenceManager.GetReferenceNames();
                // Looks for an exact full-name match first. Otherwise it takes the first reference
                // with the same simple name; First throws InvalidOperationException if there is
                // none.
                var toRemove = references.FirstOrDefault(name => name == assemblyFullName);

                if (toRemove is null)
                {
                    var assemblyNameToRemove = new AssemblyName(assemblyFullName);
                    toRemove = references.First(name => new AssemblyName(name).Name == assemblyNameToRemove.Name);
                }

                mProjectReferenceManager.RemoveReference(toRemove);
                item.ReferenceStatus = ReferenceStatus.NotAdded;

                // An entry that existed only as a project reference belongs to no tab afterwards
                // and is dropped from Model.
                item.RemoveTab(DisplayTabs.Current);

                if (item.ShowTabs == DisplayTabs.None)
                {
                    Model.Remove(item);
                }
            }
            else
            {
                mProjectReferenceManager.AddReference(assemblyFullName);
                item.ReferenceStatus = ReferenceStatus.Added;
                item.AddTab(DisplayTabs.Current);
            }

            // Settings are saved after every single toggle. Counts are cleared so the refresh
            // below recounts them from zero.
            mWorkspaceSettingsService.Save();
            ClearCounts();
            Result = true;
            References?.Refresh();
        }

        /// <summary>
        /// Only requests closing; Result already records whether anything changed.
        /// </summary>
        protected internal void DoneExecute(object parameter)
        {
            CloseWindow = true;
        }

        protected internal void PublicTabExecute(object obj)
        {
            CurrentTab = DisplayTabs.Public;
        }

        protected internal void TorrovioTabExecute(object obj)
        {
            CurrentTab = DisplayTabs.Torrovio;
        }

        protected internal void DotNetTabExecute(object obj)
        {
            CurrentTab = DisplayTabs.DotNet;
        }

        protected internal void CurrentTabExecute(object obj)
        {
            CurrentTab = DisplayTabs.Current;
        }

        /// <summary>
        /// Chooses a folder: the install folder for Torrovio assemblies, the public folder for
        /// public ones, or else the directory of the first system path whose file name equals name.
        /// If name.dll exists there, its file version is appended. Example: FileVersion "4,8,1 abc"
        /// becomes "4,8,1", then "4.8.1", giving "System.Xml, Version=4.8.1". Otherwise the name
        /// comes back unchanged.
        /// </summary>
        private string GetAssemblyName(IEnumerable<string> systemAssemblyNames, string name)
        {
            string? found;

            if (mAssemblyHelperService.IsTorrovioAssembly(name))
            {
                found = mKnownFolderService.InstallFolder;
            }
            else if (mPublicAssemblyHelperService.IsPublicAssembly(name))
            {
                found = mKnownFolderService.PublicAssembliesFolder;
            }
            else
            {
                found = systemAssemblyNames.Where(a => Path.GetFileNameWithoutExtension(a)!.Equals(name, StringComparison.OrdinalIgnoreCase))
                                  .Select(a => Path.GetDirectoryName(a)!)
                                  .FirstOrDefault();
            }

            if (!string.IsNullOrEmpty(found))
            {
                found = Path.Combine(found, name + ".dll");

                if (File.Exists(found))
                {
                    // Reads the version straight from the file here, keeping the text before the
                    // first space and turning commas into dots.
                    var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(found).FileVersion?.Split(' ')[0].Replace(",", ".");

                    if (!string.IsNullOrEmpty(version))
                    {
                        name = name + ", Version=" + version;
                    }
                }
            }

            return name;
        }
    }
}
