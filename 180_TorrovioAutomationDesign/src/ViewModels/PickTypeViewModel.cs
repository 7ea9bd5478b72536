using System;
using System.Windows.Input;
using Torrovio.Automation.Design.Models;
using Torrovio.Automation.Design.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Automation.Design.ViewModels
{
    /// <summary>
    /// The view model of PickTypeWindow: opened with a <see cref="PickTypeFilterModel"/> or null (PickTypeWindowService),
    /// it offers the common types and, unless the filter says otherwise, all the project's types (<see cref="IPickTypeService"/>);
    /// its Result is the type picked, null when cancelled.
    /// </summary>
    public class PickTypeViewModel : BindableBase, IDialogResultProvider<Type>, IDialogInitializer
    {
        private readonly IPickTypeService mPickTypeService;
        private bool mCloseWindow;
        private PickTypeModel mCommonTypes;
        private PickTypeModel mAllTypes;
        private PickTypeBaseItemModel mSelectedItem;

        public PickTypeViewModel(ICommandFactory commandFactory, IPickTypeService pickTypeService)
        {
            mPickTypeService = pickTypeService;
            SelectedItemChangedCommand = commandFactory.CreateCommand(p => SelectedItem = p as PickTypeBaseItemModel);
            OkCommand = commandFactory.CreateCommand(OkExecute, p => SelectedItem is PickTypeItemModel);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
        }

        public PickTypeModel CommonTypes
        {
            get => mCommonTypes;
            private set => SetProperty(ref mCommonTypes, value);
        }

        public PickTypeModel AllTypes
        {
            get => mAllTypes;
            private set => SetProperty(ref mAllTypes, value);
        }

        public PickTypeBaseItemModel SelectedItem
        {
            get => mSelectedItem;
            set => SetProperty(ref mSelectedItem, value);
        }

        public ICommand SelectedItemChangedCommand { get; }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        public Type Result { get; private set; }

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
            if (arguments != null && !(arguments is PickTypeFilterModel))
            {
                throw new ArgumentException($"Expected argument of {typeof(PickTypeFilterModel)} type.", nameof(arguments));
            }

            var filter = (PickTypeFilterModel)arguments;
            mPickTypeService.Initialize();
            CommonTypes = mPickTypeService.GetCommonTypesModel(filter);
            AllTypes = filter == null || filter.ShowAllTypes ? mPickTypeService.GetModel(filter) : null;
        }

        protected internal void OkExecute(object parameter)
        {
            Result = (SelectedItem as PickTypeItemModel)?.Type;
            CloseWindow = Result != null;
        }

        protected internal void CancelExecute(object parameter)
        {
            Result = null;
            CloseWindow = true;
        }
    }
}
