/*
 * Works out which Xray files on disk belong to a designer component, for use while recording.
 * GetXrayFiles and GetFilteredXrayFiles both go through GetXrayFilesHelper. That helper first
 * checks a per-component cache. On a miss, it either looks up the owning UWA web page or reads the
 * adapter's XrayMasterNames list, then matches guid prefixes against the files in the project's
 * _xray_ folder. Two dictionaries guarded by mLock make up the cache: one maps a component to its
 * files, the other maps an adapter id to the components cached under it. The whole cache is
 * cleared when the workspace index closes, and one adapter's share is cleared when that adapter
 * raises XrayMasterNamesChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Xray;
using RaltaRix.Design;
using RaltaRix.Reflection;
using Torrovio.Applications.Recording;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// Provides information about Xray files.
    /// Intended for use during recording.
    /// </summary>
    [Service(typeof(IXrayFileResolverService), ServiceType.ProcessLocalMasterScope)]
    public class XrayFileResolverService : IXrayFileResolverService, IDisposable
    {
        /// <summary>
        /// Contains the name of the web file marker
        /// </summary>
        protected const string XRAY_WEB_FILE_MARKER = "WebPage";

        /// <summary>
        /// To synchronize our cache access.
        /// </summary>
        private readonly object mLock = new object();

        /// <summary>
        /// Mapping of adapter (process or session) guids to their children whose xray files we've cached - this makes the removal process during a
        /// CloseProcess easier.
        /// </summary>
        private readonly Dictionary<string, HashSet<ComponentIdentity>> mAdapterIdToChildComponentsDictionary = new Dictionary<string, HashSet<ComponentIdentity>>();

        /// <summary>
        /// To speed up multiple calls to retrieve Xray files for the same component, when we get the results we cache them
        /// so we don't have to search every time. The cache is cleared when a new workspace is loaded, or when the Xray files
        /// are available. (This does assume that a project will be closed and re-opened to obtain a new set of Xray files.)
        /// </summary>
        private readonly Dictionary<ComponentIdentity, List<string>> mComponentIdToXrayFilesDictionary = new Dictionary<ComponentIdentity, List<string>>();

        /// <summary>
        /// Disposing field.
        /// </summary>
        private bool mDisposing;
        /// <summary>
        /// These collaborators are set once in the constructor and never reassigned; the workspace
        /// index service is also the source of the Closed event that empties the cache.
        /// </summary>
        private readonly IWorkspaceIndexService mWorkSpaceIndexService;
        private readonly Torrovio.Shared.IDirectoryService mDirectoryService;
        private readonly IProjectInformationService mProjectInformationService;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IHierarchyHelperService mHierarchyHelperService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IWorkspaceContainerService mWorkspaceContainerService;
        private readonly IDesignComponentHelperService mDesignComponentHelperService;
        private readonly IFileService mFileService;
        private readonly ILogger mLogger;

        /// <summary>
        /// Starts as true, so the first cache update removes any existing entry for its component.
        /// CheckCacheForXrayFiles sets it again when a running adapter's cached list has no staging
        /// entry, and UpdateCacheForComponent resets it after one removal.
        /// </summary>
        private bool mCacheNeedsUpdated = true;

        /// <summary>
        /// HTML_DOCUMENT_TARGET_TYPE
        /// </summary>
        private const string HTML_DOCUMENT_TARGET_TYPE = "RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlDocumentTarget";

        /// <summary>
        /// Initializes a new instance of the XrayFileResolverService class.
        /// </summary>
        public XrayFileResolverService(IWorkspaceIndexService workspaceIndexService,
                                       IDirectoryService directoryService,
                                       IProjectInformationService projectInformationService,
                                       IComponentDictionaryService componentDictionaryService,
                                       IHierarchyHelperService hierarchyHelperService,
                                       IComponentInfoService componentInfoService,
                                       IWorkspaceContainerService workspaceContainerService,
                                       IDesignComponentHelperService designComponentHelperService,
                                       IFileService fileService,
                                       ILogger logger)
        {
            mWorkSpaceIndexService = workspaceIndexService;
            mDirectoryService = directoryService;
            mProjectInformationService = projectInformationService;
            mComponentDictionaryService = componentDictionaryService;
            mHierarchyHelperService = hierarchyHelperService;
            mComponentInfoService = componentInfoService;
            mWorkspaceContainerService = workspaceContainerService;
            mDesignComponentHelperService = designComponentHelperService;
            mFileService = fileService;
            mLogger = logger;
            // This subscription stays until Dispose removes it; every workspace close empties both
            // cache dictionaries under the lock.
            this.mWorkSpaceIndexService.Closed += this.WorkspaceIndexService_Closed;
        }

        /// <summary>
        /// Disposes resources.
        /// </summary>
        public void Dispose()
        {
            // The flag makes Dispose idempotent, so a second call does not try to unsubscribe
            // again.
            if (this.mDisposing)
            {
                return;
            }

            this.mDisposing = true;
            this.mWorkSpaceIndexService.Closed -= this.WorkspaceIndexService_Closed;
        }

        /// <summary>
        /// For the provided component identity, returns a collection of Xray files that contain
        /// the component identity. When the component is actually the process or session, then
        /// all of the Xray files are returned.
        /// </summary>
        /// <param name="componentIdentity">The component identity.</param>
        /// <param name="isRunning">True if adapter is running (attached), otherwise false.</param>
        /// <returns>List of Xray files matching the argument.</returns>
        public IEnumerable<string> GetXrayFiles(ComponentIdentity componentIdentity, bool isRunning)
        {
            // Same as GetFilteredXrayFiles with no filter; only this unfiltered route can write
            // new entries to the cache.
            return GetXrayFilesHelper(componentIdentity, isRunning);
        }

        /// <summary>
        /// Returns the Xray files for the provided component identity, optionally restricted to web or non-web files.
        /// </summary>
        /// <param name="componentIdentity">The component identity.</param>
        /// <param name="isRunning">True if adapter is running (attached), otherwise false.</param>
        /// <param name="webFiles">True for web files only, false for non-web files only, null for all files.</param>
        /// <returns>List of Xray files matching the arguments.</returns>
        public IEnumerable<string> GetFilteredXrayFiles(ComponentIdentity componentIdentity, bool isRunning, bool? webFiles = null)
        {
            // A non-null filter still reads from the cache but never writes to it, so a filtered
            // result is recomputed from disk on every cache miss.
            return GetXrayFilesHelper(componentIdentity, isRunning, webFiles);
        }

        /// <summary>
        /// Returns the Xray files referenced by the XrayMasterNames value of the design component stored at the specified path.
        /// </summary>
        /// <param name="path">Path of the design component file.</param>
        /// <returns>List of matching Xray files, or null if none are referenced.</returns>
        public IEnumerable<string> GetXrayFiles(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                // Blank or whitespace paths are rejected up front, because the walk up the parent
                // directories below needs a real file path.
                throw new ArgumentNullException("path");
            }

            // XrayMasterNames is read as a comma-separated string, and only entries that contain a
            // dot are kept, since the guid is the text before the first dot. For "a1.xray,,b2"
            // only "a1.xray" remains.
            var info = mDesignComponentHelperService.GetDesignComponentValues(path, "XrayMasterNames");
            var split = info?.Split(',')
                              .Where(s => (!string.IsNullOrWhiteSpace(s) && s.Contains(".")));

            // A missing value, or one with no dotted entries, gives null rather than an empty
            // list.
            if (split == null || !split.Any())
            {
                return null;
            }

            // An entry that starts with a dot, such as ".xray", gives an empty guid and is dropped
            // here.
            var guids = split.Select(name => name.Substring(0, name.IndexOf(".", StringComparison.OrdinalIgnoreCase)))
                              .Where(id => !string.IsNullOrWhiteSpace(id));


            if (!guids.Any())
            {
                return null;
            }

            // The _xray_ folder is searched for two levels up: first the design file's own folder,
            // then that folder's parent, which is treated as the application directory.
            var parentDirectory = mDirectoryService.GetParentDirectory(path);

            if (string.IsNullOrWhiteSpace(parentDirectory))
            {
                return null;
            }

            var applicationDirectory = mDirectoryService.GetParentDirectory(parentDirectory);

            if (string.IsNullOrWhiteSpace(applicationDirectory))
            {
                return null;
            }

            // For example, a design file at C:\p\app\comp\x.cod makes the search folder
            // C:\p\app\_xray_.
            var xrayPath = Path.Combine(applicationDirectory, "_xray_");

            var list = new List<string>();

            foreach (var guid in guids)
            {
                // The folder is listed once per guid and matched by substring, so a file whose
                // name contains two of the guids appears twice in the result.
                list.AddRange(mDirectoryService.GetFiles(xrayPath).Where(f => f.Contains(guid)));
            }

            return list;
        }

        /// <summary>
        /// Returns the latest modification date of the Xray database files of the specified component.
        /// </summary>
        /// <param name="componentId">The component identity.</param>
        /// <returns>The latest modification date as a string.</returns>
        public string GetXrayDbModifiedDate(ComponentIdentity componentId)
        {
            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                // A null or empty identity throws before any lookup is made.
                throw new ArgumentNullException("componentId");
            }

            var component = mComponentDictionaryService.Get(componentId, false);
            // GetAdapterComponent throws ApplicationException when the component is neither an
            // adapter nor a match control, so for such components this method throws instead of
            // returning a date.
            var owner = GetAdapterComponent(component);
            var isRunning = owner.IsRunning;
            // Only database files count here, both the final xrayDb.gz and the in-progress
            // xrayDb.staging; .xray master files are ignored.
            var files = GetXrayFiles(componentId, isRunning)
                .Where(file => file.EndsWith("xrayDb.gz", StringComparison.OrdinalIgnoreCase) ||
                               file.EndsWith("xrayDb.staging", StringComparison.OrdinalIgnoreCase));
            // Because the search starts at DateTime.MinValue, an empty file list gives the
            // formatted minimum date rather than null.
            var latestDate = DateTime.MinValue;
            foreach (var file in files)
            {
                var modifiedTime = File.GetLastWriteTime(file);
                if (DateTime.Compare(modifiedTime, latestDate) > 0)
                {
                    latestDate = modifiedTime;
                }
            }

            // The date is formatted with the current culture's default DateTime pattern.
            return latestDate.ToString();
        }

        /// <summary>
        /// Check if any files in a collection are web xray files
        /// </summary>
        /// <param name="filenames">List of filenames</param>
        /// <returns></returns>
        public bool HasWebXrayFiles(IEnumerable<string> filenames)
        {
            // A file counts as web when it ends with "xray" and its name contains the WebPage
            // marker; the suffix test excludes database and staging files. A null sequence throws
            // from Any.
            return filenames.Any(filename => filename.EndsWith("xray") && filename.Contains(XRAY_WEB_FILE_MARKER));
        }

        /// <summary>
        /// Check if any files in a collection are non-web xray files
        /// </summary>
        /// <param name="filenames"></param>
        /// <returns></returns>
        public bool HasNonWebXrayFiles(IEnumerable<string> filenames)
        {
            // This mirrors HasWebXrayFiles: the same suffix test, but the marker must be absent.
            return filenames.Any(filename => filename.EndsWith("xray") && !filename.Contains(XRAY_WEB_FILE_MARKER));
        }

        /// <summary>
        /// Adds our subscription to XrayMasterNamesChanged on the adapter
        /// </summary>
        /// <param name="adapter">IAdapter</param>
        private void AddAdapterEventSubscriptions(IAdapter adapter)
        {
            // This assumes that every adapter passed in also implements IXrayHost; any other
            // adapter would fail the cast.
            if (adapter != null)
            {
                ((IXrayHost)adapter).XrayMasterNamesChanged += this.Adapter_XrayMasterNamesChanged;
            }
        }

        /// <summary>
        /// removes the components that's xray files have been cached for by this adapter if Xray recording has changed
        /// </summary>
        /// <param name="sender">adapter that sent the message</param>
        /// <param name="e">EventArgs</param>
        private void Adapter_XrayMasterNamesChanged(object sender, EventArgs e)
        {
            // Only adapters are handled; any other sender is ignored and its subscription is left
            // in place.
            var adapter = sender as IAdapter;
            if (adapter != null)
            {
                // The lock stops this eviction from interleaving with cache lookups and updates,
                // which take the same lock.
                lock (this.mLock)
                {
                    HashSet<ComponentIdentity> childComponentSet;
                    // Adapter ids are used in their string form, the same form
                    // UpdateCacheForComponent uses when it stores owningComponent.Id.
                    this.mAdapterIdToChildComponentsDictionary.TryGetValue(adapter.Id.ToString(), out childComponentSet);

                    // Remove children from cache
                    if (childComponentSet != null)
                    {
                        foreach (ComponentIdentity componentGuid in childComponentSet)
                        {
                            // Every component cached under this adapter is evicted, so the next
                            // lookup is rebuilt from the adapter's new XrayMasterNames.
                            this.mComponentIdToXrayFilesDictionary.Remove(componentGuid);
                        }
                    }

                    // Remove adapter entry to compoentsSet map
                    this.mAdapterIdToChildComponentsDictionary.Remove(adapter.Id.ToString());

                    // Unsubscribe to event
                    ((IXrayHost)adapter).XrayMasterNamesChanged -= this.Adapter_XrayMasterNamesChanged;
                }
            }
        }

        /// <summary>
        /// Clears the cache
        /// </summary>
        /// <param name="sender">sender of event</param>
        /// <param name="e">EventArgs</param>
        private void WorkspaceIndexService_Closed(object sender, EventArgs e)
        {
            lock (this.mLock)
            {
                // Both maps are cleared together, so no adapter group is left pointing at
                // component entries that no longer exist.
                this.mAdapterIdToChildComponentsDictionary.Clear();
                this.mComponentIdToXrayFilesDictionary.Clear();
            }
        }

        /// <summary>
        /// Retrieve any X-ray files that exist in the /application/_xray_ directory.
        /// Empty list will be returned if no X-ray files are found.
        /// </summary>
        /// <returns>A list of X-ray files in the /application/_xray_ directory</returns>
        private List<string> GetProjectXrayFiles()
        {
            var xrayFiles = new List<string>();
            // If GetDirectoryName gives null, for example for a root path, the project path itself
            // is used as the directory.
            string directory = Path.GetDirectoryName(this.mProjectInformationService.ProjectPath) ?? this.mProjectInformationService.ProjectPath;

            if (!directory.EndsWith(@"\"))
            {
                directory += @"\";
            }

            string xrayProjectDirectory = Path.Combine(directory, "_xray_");
            // A missing _xray_ folder gives an empty list rather than null, so callers can filter
            // it without a null check.
            if (this.mDirectoryService.DirectoryExists(xrayProjectDirectory))
            {
                xrayFiles = this.mDirectoryService.GetFiles(xrayProjectDirectory).ToList();
            }

            return xrayFiles;
        }

        /// <summary>
        /// Locates the parent component (if any) that contains the Xray File.
        /// </summary>
        /// <param name="component">Component.</param>
        /// <returns>The first parent that is not a match control below the HTML document target.</returns>
        private IComponent GetOwningWebPageComponent(IComponent component)
        {
            // The walk starts at the immediate parent; the component itself is never tested.
            IComponent parent = mHierarchyHelperService.GetParent(component);

            // The walk keeps climbing while the parent is a match control whose target type name
            // differs from the HTML document target. It stops at the document target, at a parent
            // that is not a match control, at a control whose type name is null, or at null. For
            // example, link → div → document stops at the document.
            while (parent is IMatchControl control && control.TargetType.FullName != null && !control.TargetType.FullName.Equals(HTML_DOCUMENT_TARGET_TYPE))
            {
                parent = mHierarchyHelperService.GetParent(parent);
            }

            return parent;
        }

        /// <summary>
        /// For the provided component identity, returns a collection of Xray files that contain
        /// the component identity. When the component is actually the process or session, then
        /// all of the Xray files are returned
        /// </summary>
        /// <param name="componentIdentity">The component identity.</param>
        /// <param name="isRunning">True if adapter is running (attached), otherwise false.</param>
        /// <param name="webFiles">True to return only web xray files, false to return only native xray files, or null to ignore whether xray files is a web file.</param>
        /// <returns>List of Xray files matching the argument.</returns>
        private IEnumerable<string> GetXrayFilesHelper(ComponentIdentity componentIdentity, bool isRunning, bool? webFiles = null)
        {
            if (ComponentIdentity.IsNullOrEmpty(componentIdentity))
            {
                // A null or empty identity throws before any cache or disk work is done.
                throw new ArgumentNullException("componentIdentity");
            }

            // This initial list is replaced by the out parameter of the cache check below.
            List<string> xrayFiles = new List<string>();
            IComponent component = mComponentDictionaryService.Get(componentIdentity, true);
            // The design component is the owner at file level; the branches below depend on
            // whether it is of the adapter kind.
            IDesignComponent owningComponent = mComponentInfoService.GetDesignComponent(componentIdentity);
            // A cache hit skips all disk work; isRunning decides how staging entries in the cached
            // list are treated.
            if (CheckCacheForXrayFiles(component, isRunning, out xrayFiles))
            {
                if (webFiles.HasValue)
                {
                    // With a filter, a cached list is narrowed in two steps: pick the guids of the
                    // matching .xray masters, then keep every cached file that contains one of
                    // those guids, which brings each master's database files along. For names
                    // g1.WebPage.xray, g1.xrayDb.gz and g2.xray, a filter of true keeps the first
                    // two.
                    xrayFiles = GetXrayFilesFromGuids(FilterXrayGuids(xrayFiles, webFiles.Value), xrayFiles);
                }
            }
            else
            {
                // If adapter is unmatched and component is not a process or session, return as we don't add xray files in this case
                // This logic mirrors what we do with hit-testing
                bool isUnmatchedControl = !mComponentInfoService.IsDesignComponentKind(componentIdentity, DesignComponentKind.Adapter)
                                          && component is IMatchControl control && !control.IsMatchedWithTorrovioID;

                if (isUnmatchedControl)
                {
                    // Unmatched controls that are not adapters get an empty list, so no cache
                    // entry is written for them either.
                    xrayFiles = new List<string>();
                }
                else if (mComponentInfoService.IsDesignComponentKind(owningComponent, DesignComponentKind.Adapter))
                {
                    // Components owned by an adapter are resolved against the full listing of the
                    // project's _xray_ folder.
                    List<string> xrayProjectFilenames = GetProjectXrayFiles();

                    bool isWebApp = false;

                    // A type-info owner of the web adapter subkind is always treated as web.
                    if (owningComponent is DesignComponentTypeInfo && mComponentInfoService.IsDesignComponentKind(owningComponent, DesignComponentKind.Adapter, DesignComponentSubKind.WebAdapter)) // UWA
                    {
                        isWebApp = true;
                    }
                    else if (owningComponent is IWindowsAdapter windowsAdapter)
                    {
                        // For a live Windows adapter, an explicit filter overrides IsUWA: a filter
                        // of false forces the native route even for a UWA adapter.
                        isWebApp = webFiles ?? windowsAdapter.IsUWA;
                    }

                    // The web page lookup is used only for child controls of a web owner; the
                    // adapter itself, and every component under a non-web owner, read the
                    // XrayMasterNames list instead.
                    if (isWebApp && !owningComponent.Id.Equals(componentIdentity))
                    {
                        xrayFiles = GetXrayFilesForUWAControl(component, xrayProjectFilenames);
                    }
                    else
                    {
                        xrayFiles = GetXrayFilesForComponent(component, xrayProjectFilenames, webFiles);
                    }
                }
                else
                {
                    // Any other kind of owner is logged as a warning and leaves the list empty.
                    mLogger.LogWarning(StudioLoggerConsts.XRAY, $"Owning component of {componentIdentity.ChildId} is not an adapter! Returning empty X-ray files list.");
                }

                // Only non-empty, unfiltered results are cached, so neither an empty result nor a
                // filtered subset can stand in for the full list later.
                if (xrayFiles.Count > 0 && !webFiles.HasValue)
                {
                    UpdateCacheForComponent(component, componentIdentity, owningComponent, xrayFiles);
                }
            }

            return xrayFiles;
        }

        /// <summary>
        /// Check the cache for existing X-ray files, and return true if we found something.
        /// The isRunning boolean is used to determine if we should bypass the cache (live data), or make
        /// sure we use the cache (transactional data).
        /// </summary>
        /// <param name="component"></param>
        /// <param name="isRunning"></param>
        /// <param name="xrayFiles"></param>
        /// <returns>True if a cache was found.</returns>
        private bool CheckCacheForXrayFiles(IComponent component, bool isRunning, out List<string> xrayFiles)
        {
            lock (this.mLock)
            {
                // The unique id from the component info service is the cache key; a null component
                // always misses.
                if (component != null && mComponentIdToXrayFilesDictionary.ContainsKey(mComponentInfoService.GetUniqueId(component)))
                {
                    bool wasCachedValueFound = mComponentIdToXrayFilesDictionary.TryGetValue(mComponentInfoService.GetUniqueId(component), out xrayFiles);

                    // and if the specified application is running, check that the staging file actually exists. When recording finishes, the
                    // staging files are replaced with the final X-ray files on disk.
                    if (isRunning)
                    {
                        // While the adapter is running, a list that has a staging entry keeps only
                        // the files still on disk, which drops staging files that recording has
                        // already replaced. A list with no staging entry is returned unchanged but
                        // marks the cache for refresh.
                        bool isAnyXrayDBStaged = xrayFiles.Any(str => str.Contains("staging"));

                        if (isAnyXrayDBStaged)
                        {
                            xrayFiles = xrayFiles.Where(str => mFileService.FileExists(str)).ToList();
                        }
                        else
                        {
                            mCacheNeedsUpdated = true;
                        }
                    }
                    else
                    {
                        // When the adapter is not running, staging entries are dropped and only
                        // the final files remain.
                        xrayFiles = xrayFiles.Where(str => !str.Contains("staging")).ToList();
                    }

                    // This is always true here, because ContainsKey has already succeeded under
                    // the same lock.
                    return wasCachedValueFound;
                }
            }

            // A cache miss returns an empty list, never null.
            xrayFiles = new List<string>();
            return false;
        }

        /// <summary>
        /// Updates the cache for the specified component.
        /// </summary>
        /// <param name="component">The IComponent.</param>
        /// <param name="componentIdentity">The ComponentIdentity.</param>
        /// <param name="owningComponent">The IDesignComponent that represents the CODFile, e.g. adapter.</param>
        /// <param name="xrayFiles">The List of cached Xray files.</param>
        private void UpdateCacheForComponent(IComponent component, ComponentIdentity componentIdentity, IDesignComponent owningComponent, List<string> xrayFiles)
        {
            lock (this.mLock)
            {
                // Handles case where we've retrieved an X-ray DB that was staged during recording. We need to
                // remove it from the cache so that when we send another message to get it, we get the actual results from disk.
                if (this.mCacheNeedsUpdated)
                {
                    // When the refresh flag is set, the component's existing entry is removed
                    // first so that the fresh list below replaces it; the flag is then reset after
                    // this single removal.
                    this.mComponentIdToXrayFilesDictionary.Remove(this.mComponentInfoService.GetUniqueId(component));
                    this.mCacheNeedsUpdated = false;
                }
                
                // When no refresh is flagged and an entry already exists, that entry is kept and
                // the new list is discarded.
                if (!this.mComponentIdToXrayFilesDictionary.ContainsKey(mComponentInfoService.GetUniqueId(component)))
                {
                    this.mComponentIdToXrayFilesDictionary.Add(componentIdentity, xrayFiles);

                    HashSet<ComponentIdentity> childComponentSet;

                    // Cached components are grouped under their owner's string id, so
                    // Adapter_XrayMasterNamesChanged can evict them all at once.
                    this.mAdapterIdToChildComponentsDictionary.TryGetValue(owningComponent.Id.ToString(), out childComponentSet);

                    if (childComponentSet == null)
                    {
                        childComponentSet = new HashSet<ComponentIdentity>();

                        this.mAdapterIdToChildComponentsDictionary.Add(owningComponent.Id.ToString(), childComponentSet);
                        // The subscription is made only when an owner's group is created, so each
                        // adapter is subscribed once per group, and the handler unsubscribes when
                        // it evicts that group. An owner that is not an adapter passes null here
                        // and gets no subscription.
                        AddAdapterEventSubscriptions(owningComponent as IAdapter);
                    }

                    // A HashSet ignores a repeated add of the same identity.
                    childComponentSet.Add(componentIdentity);
                }
            }
        }
        
        /// <summary>
        /// Retrieves the Xray files that should be matched for the specified component.
        /// </summary>
        /// <param name="component">Xray host component.</param>
        /// <param name="xrayProjectFilenames">List of project Xray filenames as returned by GetProjectXrayFiles.</param>
        /// <param name="webFiles">Indicates whether to return only web (true), non-web (false) or all (null) xray files</param>
        /// <returns>List of xray files associated with the specified component.</returns>
        private List<string> GetXrayFilesForComponent(IComponent component, List<string> xrayProjectFilenames, bool? webFiles)
        {
            if (component == null)
            {
                // A null component throws here, before any property is read.
                throw new ArgumentNullException("component");
            }

            var xrayComponentFilenames = new List<string>();
            List<string> xrayFiles = new List<string>();
            string xrayNames;
            // Type-info components carry XrayMasterNames as a property value; live components read
            // it from their adapter through IXrayHost, which throws if no adapter can be found.
            if (mComponentInfoService.IsTypeInfo(component))
            {
                xrayNames = mComponentInfoService.GetPropertyValue<string>(component, "XrayMasterNames");
            }
            else
            {
                xrayNames = ((IXrayHost)GetAdapterComponent(component)).XrayMasterNames;
            }

            if (!string.IsNullOrWhiteSpace(xrayNames))
            {
                var unfilteredXrayNames = xrayNames.Split(',').ToList();
                if (webFiles != null)
                {
                    // The filter keeps entries whose WebPage marker presence matches the flag;
                    // comparing a bool with a bool? is true only when the nullable holds that same
                    // value.
                    unfilteredXrayNames = unfilteredXrayNames.Where(filename => filename.Contains(XRAY_WEB_FILE_MARKER) == webFiles).ToList();
                }

                foreach (var xrayName in unfilteredXrayNames)
                {
                    // The guid is the text before the first dot, so "g1.WebPage.xray" gives "g1";
                    // an entry with no dot is used whole.
                    xrayComponentFilenames.Add(xrayName.Split('.')[0]);
                }

                // Every project file that contains any of the guids is kept, so master files and
                // their database files come back together.
                xrayFiles = GetXrayFilesFromGuids(xrayComponentFilenames, xrayProjectFilenames);

                // A match control's result must also contain its own XrayGuid, so a control whose
                // guid appears in none of the names gets an empty list.
                if (component is IMatchControl matchControl)
                {
                    // When an X-Ray Rule has changed, the INP file refreshes, but the xray files are rebuilt as new names with same GUIDs. The GUIDs are the XrayMasterName
                    // of the controls. Here we basically find the new X-Ray files that contain the unqiue GUID of the X-Ray Rule  that the control is associated with. 
                    xrayFiles = xrayFiles.Where(filename => filename.Contains(matchControl.XrayGuid)).ToList();
                }
            }
        

            // A blank XrayMasterNames value gives an empty list.
            return xrayFiles;
        }

        /// <summary>
        /// Used to query Xray files that represent the UWA adapter that a child control is connected to
        /// </summary>
        /// <param name="originalComponent"></param>
        /// <param name="projectXrayFiles">Project-specific Xray files</param>
        /// <returns></returns>
        private List<string> GetXrayFilesForUWAControl(IComponent originalComponent, List<string> projectXrayFiles)
        {
            var xrayFiles = new List<string>();
            // The owning page is the first ancestor that is not a match control below the document
            // target; if there is none, the result is empty.
            var webPageComponent = GetOwningWebPageComponent(originalComponent);

            if (webPageComponent != null)
            {
                var webPageId = mComponentInfoService.GetUniqueId(webPageComponent).ChildId.ToString();
                var webPageXrayFiles = new List<string>();

                // Page files are found where the page's ChildId appears anywhere in the path,
                // ignoring case.
                webPageXrayFiles.AddRange(projectXrayFiles.Where(file => file.IndexOf(webPageId, StringComparison.OrdinalIgnoreCase) >= 0));

                // Exactly one match is required. Its text before the first dot then selects every
                // project file that shares that guid. Zero matches or several matches both take
                // the logging branch and return an empty list.
                if (webPageXrayFiles.Count == 1)
                {
                    var webPageXrayFile = webPageXrayFiles[0];
                    var webPageXrayGuid = webPageXrayFile.Substring(0, webPageXrayFile.IndexOf(".", StringComparison.OrdinalIgnoreCase));

                    xrayFiles.AddRange(projectXrayFiles.Where(file => file.IndexOf(webPageXrayGuid, StringComparison.OrdinalIgnoreCase) >= 0));
                }
                else
                {
                    this.mLogger.LogError(StudioLoggerConsts.XRAY, $"Found multiple UWA X-ray master files for {webPageId}");
                }
            }

            return xrayFiles;
        }

        /// <summary>
        /// Returns the guids of the .xray files that are web (true) or non-web (false) files.
        /// </summary>
        /// <param name="xrayFiles">List of Xray files.</param>
        /// <param name="webFiles">True for web files, false for non-web files.</param>
        /// <returns>List of Xray guids.</returns>
        private List<string> FilterXrayGuids(List<string> xrayFiles, bool webFiles)
        {
            var xrayGuids = new List<string>();

            // First get list of filenames matching filter criteria -- ie. .xray file but ignores staging files)
            var filteredFilenames = xrayFiles.Where(filename => filename.EndsWith("xray") && filename.Contains(XRAY_WEB_FILE_MARKER) == webFiles).ToList();

            foreach (var filename in filteredFilenames)
            {
                // The guid is the text before the first dot, so "g1.WebPage.xray" gives "g1".
                var index = filename.IndexOf(".", StringComparison.OrdinalIgnoreCase);
                xrayGuids.Add(filename.Substring(0, index));
            }

            return xrayGuids;
        }

        /// <summary>
        /// Returns the Xray files that contain any of the specified guids.
        /// </summary>
        /// <param name="xrayGuids">List of Xray guids.</param>
        /// <param name="xrayFiles">List of Xray files to search.</param>
        /// <returns>List of matching Xray files.</returns>
        private List<string> GetXrayFilesFromGuids(List<string> xrayGuids, List<string> xrayFiles)
        {
            // A file is kept if it contains any of the guids. Each file appears at most once, in
            // its original order, and an empty guid list keeps nothing.
            List<string> xrayComponentFiles = xrayFiles.FindAll(file =>
            {
                foreach (var guid in xrayGuids)
                {
                    if (file.Contains(guid))
                        return true;
                }

                return false;
            });

            return xrayComponentFiles;
        }

        /// <summary>
        /// Returns the adapter component of the specified component
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        private IAdapter GetAdapterComponent(IComponent component)
        {
            IAdapter adapter = null;

            // An adapter resolves to itself and a match control to its Adapter; anything else, or
            // a match control with a null Adapter, throws ApplicationException.
            if (component is IAdapter componentAdapter)
            {
                adapter = componentAdapter;
            }
            else if (component is IMatchControl matchControl)
            {
                adapter = matchControl.Adapter;
            }

            if (adapter == null)
            {
                throw new ApplicationException("Component is not an IMatchControl or IAdapter.  No adapter found.");
            }

            return adapter;
        }
    }
}
