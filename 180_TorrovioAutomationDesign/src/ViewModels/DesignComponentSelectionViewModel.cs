using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using RaltaRix.Design;
using Torrovio.Automation.Design.Models;
using Torrovio.Core;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Services;
using Torrovio.Studio.Shared;

namespace Torrovio.Automation.Design.ViewModels
{
    /// <summary>
    /// The view model of DesignComponentSelectionWindow: opened with (file type, design component)
    /// (DesignComponentSelectionService), it lists the project's files of that type, those the component depends on
    /// already marked; its Result tells whether the file selected was added to the component's dependencies.
    /// </summary>
    public class DesignComponentSelectionViewModel : BindableBase, IDialogResultProvider<bool>, IDialogInitializer
    {
        private readonly IStudioFileSupportService mFileSupportService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IDesignComponentDependenciesService mDependenciesService;
        private IDesignComponent mDesignComponent;
        private bool mCloseWindow;
        private SelectionModel mSelectedItem;

        public DesignComponentSelectionViewModel(ICommandFactory commandFactory, IStudioFileSupportService fileSupportService,
            IWorkspaceIndexService workspaceIndexService, IDesignComponentDependenciesService dependenciesService)
        {
            mFileSupportService = fileSupportService;
            mWorkspaceIndexService = workspaceIndexService;
            mDependenciesService = dependenciesService;
            AddCommand = commandFactory.CreateCommand(AddExecute, p => SelectedItem != null && !SelectedItem.IsAdded);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
        }

        public List<SelectionModel> Items { get; private set; }

        public SelectionModel SelectedItem
        {
            get => mSelectedItem;
            set => SetProperty(ref mSelectedItem, value);
        }

        public ICommand AddCommand { get; }

        public ICommand CancelCommand { get; }

        public bool Result { get; private set; }

        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public void InitializeDialog(object arguments = null)
        {
            if (!(arguments is ValueTuple<KnownFileType, IDesignComponent> args) || args.Item2 == null)
            {
                throw new ArgumentException($"Expected ({typeof(KnownFileType)}, {typeof(IDesignComponent)}).", nameof(arguments));
            }

            mDesignComponent = args.Item2;
            var dependencies = mDependenciesService.GetDependencies(mDesignComponent).ToList();
            var selfId = mDesignComponent.Id?.ToString();
            Items = (mFileSupportService.GetAllFiles(args.Item1) ?? Enumerable.Empty<string>())
                .Select(path => mWorkspaceIndexService.GetFile(path))
                .Where(file => file != null && file.Id != selfId)
                .Select(file => new SelectionModel
                {
                    Id = file.Id,
                    Name = Path.GetFileNameWithoutExtension(file.Path),
                    Path = file.Path,
                    FileType = args.Item1,
                    IsAdded = dependencies.Contains(file.Id)
                })
                .OrderBy(item => item).ToList();
            RaisePropertyChanged(nameof(Items));
        }

        protected internal void AddExecute(object parameter)
        {
            Result = mDependenciesService.AddDependencies(mDesignComponent, new[] { SelectedItem.Id });
            CloseWindow = true;
        }

        protected internal void CancelExecute(object parameter)
        {
            Result = false;
            CloseWindow = true;
        }
    }
}
