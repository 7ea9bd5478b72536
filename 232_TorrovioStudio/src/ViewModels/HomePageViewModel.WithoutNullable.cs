namespace Torrovio.Studio.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;

    using Torrovio.Core.Shared.Services;
    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.Shared;
    using Torrovio.Studio.Services;
    using Torrovio.Studio.Shared;
    using Torrovio.Studio.Shared.Extensions;
    using Torrovio.Studio.Workspace;

    /// <summary>
    /// Provide access to the Home page.
    /// </summary>
    public class HomePageViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// test constructor.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public HomePageViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HomePageViewModel"/> class.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="serviceProvider"/> is <c>null</c>.</exception>
        /// <param name="serviceProvider">The DIProvider service instance.</param>
        /// <param name="commandFactory">The command factory.</param>
        /// <param name="workspaceService">The workspace service.</param>
        /// <param name="recentWorkspaceService">The recent workspace service.</param>
        /// <param name="messageService">The message service instance.</param>
        /// <param name="workspaceCreatorDialog"> The default workspace creator.</param>
        /// <param name="directoryService">The directory service instance.</param>
        /// <param name="fileService">The file service.</param>
        /// <param name="uiThreadInvoker">The UI thread invoker service.</param>
        public HomePageViewModel(
            IDIProvider serviceProvider,
            ICommandFactory commandFactory,
            IWorkspaceService workspaceService,
            IRecentWorkspaceService recentWorkspaceService,
            IMessageService messageService,
            IWorkspaceCreatorDialog workspaceCreatorDialog,
            IDirectoryService directoryService,
            IFileService fileService,
            IUIThreadInvoker uiThreadInvoker)
            : base(serviceProvider)
        {
            this.mWorkspaceService = workspaceService;
            this.mRecentWorkspaceService = recentWorkspaceService;
            this.mMessageService = messageService;
            this.mWorkspaceCreatorDialog = workspaceCreatorDialog;
            this.mDirectoryService = directoryService;
            this.mFileService = fileService;
            this.mUIThreadInvoker = uiThreadInvoker;
            // The recent list is initialized before its Items collection is wrapped in the view
            // below.
            this.mRecentWorkspaceService.Initialize();
            // The view is owned by this instance and released in Dispose.
            this.mRecentProjects = new DisposableCollectionView(this.mRecentWorkspaceService.Model.Items);
            // Only the open command has an enabled check. The other commands are always enabled.
            this.OpenWorkspaceCommand = commandFactory.CreateCommand(this.OpenWorkspaceExecute, this.OpenWorkspaceCanExecute);
            this.OpenRecentWorkspaceCommand = commandFactory.CreateCommand(this.OpenRecentWorkspaceExecute);
            this.CreateNewCommand = commandFactory.CreateCommand(this.CreateNewExecute);
            this.QuickStartCommand = commandFactory.CreateCommand(this.QuickStartExecute);
            this.DragOverCommand = commandFactory.CreateCommand(this.DragOverExecute);
            this.DragDropCommand = commandFactory.CreateCommand(this.DragDropExecute);
        }

        private readonly IWorkspaceService mWorkspaceService;

        private readonly IRecentWorkspaceService mRecentWorkspaceService;

        private readonly IMessageService mMessageService;

        private readonly IWorkspaceCreatorDialog mWorkspaceCreatorDialog;

        private readonly IDirectoryService mDirectoryService;

        private readonly IFileService mFileService;

        private readonly IUIThreadInvoker mUIThreadInvoker;

        private DisposableCollectionView mRecentProjects;

        /// <summary>
        /// Gets the recent projects.
        /// </summary>
        public ICollectionView RecentProjects
        {
            get
            {
                return this.mRecentProjects;
            }
        }

        /// <summary>
        /// Gets the Open Project command instance.
        /// </summary>
        public ICommand OpenWorkspaceCommand { get; }

        /// <summary>
        /// Gets the Open Recent Project command instance.
        /// </summary>
        public ICommand OpenRecentWorkspaceCommand { get; }

        /// <summary>
        /// Gets the Create New command instance.
        /// </summary>
        public ICommand CreateNewCommand { get; }

        /// <summary>
        /// Gets the Quick Start command instance.
        /// </summary>
        public ICommand QuickStartCommand { get; }

        /// <summary>
        /// Gets the Drag Over command instance.
        /// </summary>
        public ICommand DragOverCommand { get; }

        /// <summary>
        /// Gets the Drag Drop command instance.
        /// </summary>
        public ICommand DragDropCommand { get; }

        /// <summary>
        /// Releases the recent projects view.
        /// </summary>
        public void Dispose()
        {
            // Set to null after disposal so a second call does nothing. RecentProjects returns
            // null from then on.
            if (this.mRecentProjects != null)
            {
                this.mRecentProjects.Dispose();
                this.mRecentProjects = null;
            }
        }

        /// <summary>
        /// Open project enabled state.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>The enabled state.</returns>
        protected internal bool OpenWorkspaceCanExecute(object parameter)
        {
            return this.mWorkspaceService.CanOpen();
        }

        /// <summary>
        /// Open project commands execution.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected internal void OpenWorkspaceExecute(object parameter)
        {
            this.mWorkspaceService.Open();
        }

        /// <summary>
        /// Open recent project execution method.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected internal void OpenRecentWorkspaceExecute(object parameter)
        {
            // A parameter that is not a string becomes null and is passed on to CanOpen as such.
            // The error message quotes the value received.
            var workspace = parameter as string;
            if (!this.mWorkspaceService.CanOpen(workspace))
            {
                this.mMessageService.ShowError($"Project '{workspace}' cannot be opened.");
                return;
            }

            this.mWorkspaceService.Open(workspace);
        }

        /// <summary>
        /// Create new project execution method.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected internal void CreateNewExecute(object parameter)
        {
            this.mWorkspaceCreatorDialog.CreateDefaultWorkspace();
        }

        /// <summary>
        /// Open Quick Start project execution method.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected internal void QuickStartExecute(object parameter)
        {
            this.mWorkspaceCreatorDialog.CreateWizardWorkspace();
        }

        /// <summary>
        /// Gets the path of a workspace file.
        /// </summary>
        /// <param name="data">The dropped data.</param>
        /// <returns>The path of the workspace file.</returns>
        protected internal string GetWorkspaceFile(IDataObject data)
        {
            // Only a file drop of exactly one non-empty path resolves to a project. Other formats,
            // several paths or an empty path give null.
            if (!data.GetDataPresent(DataFormats.FileDrop))
            {
                return null;
            }

            var path = data.GetData(DataFormats.FileDrop) as string[];
            if (path == null || path.Length != 1 || string.IsNullOrEmpty(path[0]))
            {
                return null;
            }

            // A dropped folder counts only when it holds a project file named after the folder.
            // For example, dropping C:\Work\Invoices resolves to
            // C:\Work\Invoices\Invoices.torrovioProject.
            if (this.mDirectoryService.DirectoryExists(path[0]))
            {
                var projectPath = Path.Combine(path[0], Path.GetFileName(path[0]) + ".torrovioProject");

                if (!this.mFileService.FileExists(projectPath))
                {
                    return null;
                }

                return projectPath;
            }

            // A dropped file must carry the .torrovioProject extension, compared without case, so
            // "A.TORROVIOPROJECT" is accepted. Whether that file exists is not checked here.
            return !Path.GetExtension(path[0]).Equals(".torrovioProject", StringComparison.OrdinalIgnoreCase) ? null : path[0];
        }

        /// <summary>
        /// Validate drag-over.
        /// </summary>
        /// <param name="parameter">Drag-over event args.</param>
        /// <exception cref="ArgumentException">Thrown if the parameter cannot be cast to <see cref="DragEventArgs"/>.</exception>
        protected internal void DragOverExecute(object parameter)
        {
            // These commands are bound to drag events, so any other parameter type throws instead
            // of being ignored.
            var args = parameter as DragEventArgs;
            if (args == null)
            {
                throw new ArgumentException($"{nameof(parameter)} must be of {typeof(DragEventArgs)} type.");
            }

            // A drop that resolves to no project shows the no-drop effect and marks the event
            // handled. A drop that resolves is offered as Copy.
            if (string.IsNullOrEmpty(this.GetWorkspaceFile(args.Data)))
            {
                args.Effects = DragDropEffects.None;
                args.Handled = true;
                return;
            }

            args.Effects = DragDropEffects.Copy;
        }

        /// <summary>
        /// Perform drag-drop.
        /// </summary>
        /// <param name="parameter">Drag-drop event args.</param>
        /// <exception cref="ArgumentException">Thrown if the parameter cannot be cast to <see cref="DragEventArgs"/>.</exception>
        protected internal void DragDropExecute(object parameter)
        {
            var args = parameter as DragEventArgs;
            if (args == null)
            {
                throw new ArgumentException($"{nameof(parameter)} must be of {typeof(DragEventArgs)} type.");
            }

            // The path is resolved again at drop time rather than reused from the drag-over check.
            var workspace = this.GetWorkspaceFile(args.Data);

            void Invocation()
            {
                this.mWorkspaceService.Open(workspace);
            }

            // Opening is scheduled through the UI thread invoker rather than run inside the drop
            // event handler.
            this.mUIThreadInvoker.ScheduleInvoke(new Action(Invocation));
        }
    }
}
