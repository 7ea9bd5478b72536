using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// The studio's templates. A template is a folder holding its description (<see cref="TEMPLATE_FILE"/>, a
    /// <see cref="TemplateModel"/>) beside the files of its items. The workspace templates are the folders under
    /// "Templates" of the application folder and of the user's application data; the configured ones are those of
    /// the user's save locations (<see cref="ITemplateConfigService"/>). Every template handed out is a copy, since
    /// the wizards change the items of the one they are given.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class TemplateService : ITemplateService, IDisposable
    {
        /// <summary>The file describing a template, in the template's folder.</summary>
        public const string TEMPLATE_FILE = "Template.json";

        /// <summary>The folder of the templates, in the application folder and in the user's application data.</summary>
        public const string TEMPLATES_FOLDER = "Templates";

        private readonly IConfigurationLocationService mConfigurationLocationService;
        private readonly IFileService mFileService;
        private readonly IDirectoryService mDirectoryService;
        private readonly IPersistenceService mPersistenceService;
        private readonly IDIProvider mProvider;
        private readonly ILogger mLogger;
        private readonly object mSync = new object();
        private readonly List<FileSystemWatcher> mWatchers = new List<FileSystemWatcher>();
        private List<TemplateModel> mWorkspaceTemplates;
        private ITemplateConfigService mTemplateConfigService;

        public TemplateService(IConfigurationLocationService configurationLocationService, IFileService fileService, IDirectoryService directoryService,
            IPersistenceService persistenceService, IDIProvider provider, ILogger logger)
        {
            mConfigurationLocationService = configurationLocationService;
            mFileService = fileService;
            mDirectoryService = directoryService;
            mPersistenceService = persistenceService;
            mProvider = provider;
            mLogger = logger;
        }

        /// <inheritdoc />
        public event EventHandler TemplatesChanged;

        /// <summary>
        /// The folders the workspace templates are read from: the application's, then the user's.
        /// </summary>
        public virtual IEnumerable<string> WorkspaceTemplateFolders => new[]
        {
            Path.Combine(mConfigurationLocationService.GetApplicationLocation(), TEMPLATES_FOLDER),
            UserTemplateFolder
        };

        /// <summary>
        /// The user's templates folder.
        /// </summary>
        public virtual string UserTemplateFolder => Path.Combine(mConfigurationLocationService.GetUserLocation(ConfigurationLocation.ApplicationData), TEMPLATES_FOLDER);

        /// <inheritdoc />
        public IEnumerable<TemplateModel> GetWorkspaceTemplates(TemplateItemType templateItemType)
        {
            return WorkspaceTemplates.Where(t => t.MainItem?.Type == templateItemType).Select(t => t.Clone()).ToList();
        }

        /// <inheritdoc />
        public IEnumerable<TemplateModel> GetConfiguredTemplates(TemplateItemType templateItemType)
        {
            var configService = TemplateConfigService;
            if (configService == null)
            {
                return Enumerable.Empty<TemplateModel>();
            }

            // A save location may name environment variables (%USERPROFILE%\Templates).
            return configService.GetSaveLocations(templateItemType)
                .Select(Environment.ExpandEnvironmentVariables)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .SelectMany(ReadTemplates)
                .Where(t => t.MainItem?.Type == templateItemType)
                .ToList();
        }

        /// <inheritdoc />
        public IEnumerable<TemplateModel> GetWorkspaceTemplates(TemplateType type)
        {
            return WorkspaceTemplates.Where(t => type == TemplateType.Any || t.Type == type).Select(t => t.Clone()).ToList();
        }

        /// <inheritdoc />
        public TemplateModel GetDefaultWorkspaceTemplate(TemplateType type)
        {
            // Default (or Any) asks for the default project: the template a new project is made from.
            bool project = type == TemplateType.Default || type == TemplateType.Any;
            Func<TemplateModel, bool> ofType = t => project ? t.Type == TemplateType.Project || t.Type == TemplateType.Workspace : t.Type == type;

            return WorkspaceTemplates.FirstOrDefault(t => t.Default && ofType(t))?.Clone();
        }

        /// <inheritdoc />
        public TemplateModel GetTemplate(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            return WorkspaceTemplates.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.Ordinal))?.Clone();
        }

        /// <inheritdoc />
        public TemplateModel GetWorkspaceWizardTemplate()
        {
            // The wizard template is the project template whose items include wizard items (one group a wizard type).
            return WorkspaceTemplates.FirstOrDefault(t => (t.Type == TemplateType.Project || t.Type == TemplateType.Workspace)
                && t.Items.Any(i => i.WizardType != Templates.TemplateWizardType.None))?.Clone();
        }

        public void Dispose()
        {
            lock (mSync)
            {
                mWatchers.ForEach(w => w.Dispose());
                mWatchers.Clear();
            }
        }

        private ITemplateConfigService TemplateConfigService
        {
            get
            {
                if (mTemplateConfigService == null)
                {
                    // Resolved when first asked for (it stands in the design part); without it no location is configured.
                    mTemplateConfigService = mProvider.TryGetInstance<ITemplateConfigService>();
                    if (mTemplateConfigService != null)
                    {
                        mTemplateConfigService.SaveLocationsChanged += (sender, e) => TemplatesChanged?.Invoke(this, EventArgs.Empty);
                    }
                }

                return mTemplateConfigService;
            }
        }

        private List<TemplateModel> WorkspaceTemplates
        {
            get
            {
                lock (mSync)
                {
                    if (mWorkspaceTemplates == null)
                    {
                        var folders = WorkspaceTemplateFolders.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                        mWorkspaceTemplates = folders.SelectMany(ReadTemplates).ToList();
                        if (mWatchers.Count == 0)
                        {
                            folders.ForEach(Watch);
                        }
                    }

                    return mWorkspaceTemplates;
                }
            }
        }

        // The templates of one folder: each folder under it (at any depth) holding a template file.
        private IEnumerable<TemplateModel> ReadTemplates(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !mDirectoryService.DirectoryExists(folder))
            {
                return Enumerable.Empty<TemplateModel>();
            }

            var templates = new List<TemplateModel>();
            foreach (var file in mDirectoryService.GetFiles(folder, TEMPLATE_FILE, true).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    var template = mPersistenceService.Load<TemplateModel>(file);
                    if (template == null)
                    {
                        continue;
                    }

                    template.Path = Path.GetDirectoryName(file);
                    template.OriginalFilePath = file;
                    templates.Add(template);
                }
                catch (Exception ex)
                {
                    // One broken template leaves the others usable.
                    mLogger.LogError<TemplateService>(ShellLoggerConsts.SHELL, ex, $"Failed to read template '{file}'.");
                }
            }

            return templates;
        }

        private void Watch(string folder)
        {
            if (!mDirectoryService.DirectoryExists(folder))
            {
                return;
            }

            var watcher = new FileSystemWatcher(folder, TEMPLATE_FILE) { IncludeSubdirectories = true };
            FileSystemEventHandler changed = (sender, e) => Reload();
            watcher.Created += changed;
            watcher.Changed += changed;
            watcher.Deleted += changed;
            watcher.Renamed += (sender, e) => Reload();
            watcher.EnableRaisingEvents = true;
            mWatchers.Add(watcher);
        }

        // A template added, saved or removed: read them again when next asked for, and say so.
        private void Reload()
        {
            lock (mSync)
            {
                mWorkspaceTemplates = null;
            }

            TemplatesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
