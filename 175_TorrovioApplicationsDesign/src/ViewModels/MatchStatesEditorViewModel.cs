using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Design.UI.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix.Applications.Models;

namespace Torrovio.Applications.Design.ViewModels
{
    /// <summary>
    /// The match states editor (<see cref="MatchStatesEditorWindow"/>, shown for a control by the match states viewer
    /// service and the MatchStates property editor): the control's match states, to add (a capture of the control, named
    /// in <see cref="AddMatchStateWindow"/>) and rename (<see cref="RenameMatchStateWindow"/>). Submit gives back the
    /// states, Cancel (or closing the window) a canceled result.
    /// </summary>
    public class MatchStatesEditorViewModel : BindableBase, IDialogResultProvider<MatchStatesEditorResult>, IDialogInitializer
    {
        private readonly IDialogService mDialogService;
        private readonly IMatchStateGenerator mMatchStateGenerator;
        private ControlBase mControl;
        private MatchStateDictionary mMatchStates;
        private RootMatchState mSelectedMatchState;
        private bool mChanged;
        private bool mCloseWindow;

        public MatchStatesEditorViewModel(ICommandFactory commandFactory, IDialogService dialogService, IMatchStateGenerator matchStateGenerator)
        {
            mDialogService = dialogService;
            mMatchStateGenerator = matchStateGenerator;
            AddCommand = commandFactory.CreateCommand(AddExecute);
            RenameCommand = commandFactory.CreateCommand(RenameExecute);
            SubmitCommand = commandFactory.CreateCommand(SubmitExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
        }

        public ObservableCollection<RootMatchState> MatchStates { get; } = new ObservableCollection<RootMatchState>();

        public RootMatchState SelectedMatchState
        {
            get => mSelectedMatchState;
            set
            {
                mSelectedMatchState = value;
                RaisePropertyChanged(nameof(SelectedMatchState));
            }
        }

        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public ICommand AddCommand { get; }

        public ICommand RenameCommand { get; }

        public ICommand SubmitCommand { get; }

        public ICommand CancelCommand { get; }

        public MatchStatesEditorResult Result { get; private set; } = new MatchStatesEditorResult();

        public void InitializeDialog(object arguments = null)
        {
            mControl = arguments as ControlBase ?? throw new ArgumentException($"Expected argument of {typeof(ControlBase)} type.");
            mMatchStates = mControl.GetMatchStates();
            MatchStates.Clear();
            foreach (var matchState in mMatchStates.MatchStates)
            {
                MatchStates.Add(matchState);
            }
        }

        protected internal void AddExecute(object parameter)
        {
            var name = mDialogService.ShowDialog<AddMatchStateWindow, string>(MatchStates.Select(m => m.FriendlyName).ToList());
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            var matchState = mMatchStateGenerator.GenerateMatchState(mControl);
            matchState.FriendlyName = name;
            mMatchStates.AddMatchState(matchState);
            MatchStates.Add(matchState);
            SelectedMatchState = matchState;
            mChanged = true;
        }

        protected internal void RenameExecute(object parameter)
        {
            var matchState = SelectedMatchState;
            if (matchState == null)
            {
                return;
            }

            var others = MatchStates.Where(m => !ReferenceEquals(m, matchState)).Select(m => m.FriendlyName).ToList();
            var name = mDialogService.ShowDialog<RenameMatchStateWindow, string>(new object[] { matchState.FriendlyName, others });
            if (string.IsNullOrEmpty(name) || name == matchState.FriendlyName)
            {
                return;
            }

            matchState.FriendlyName = name;
            // the list shows the new name
            MatchStates[MatchStates.IndexOf(matchState)] = matchState;
            SelectedMatchState = matchState;
            mChanged = true;
        }

        protected internal void SubmitExecute(object parameter)
        {
            Result = new MatchStatesEditorResult
            {
                Canceled = false,
                MatchStates = mChanged ? JsonConvert.SerializeObject(mMatchStates) : mControl.MatchStates
            };
            CloseWindow = true;
        }

        protected internal void CancelExecute(object parameter)
        {
            CloseWindow = true;
        }
    }
}
