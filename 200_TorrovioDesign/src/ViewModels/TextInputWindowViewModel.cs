using System;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models;

namespace Torrovio.Design.ViewModels
{
    /// <summary>
    /// View model of the text input window: shows the title, the field header and the value of the
    /// <see cref="TextInputWindowModel"/> it is given; OK checks the value with the model's validation
    /// callback (when there is one) and closes with the value as result, or shows the callback's message.
    /// Cancel closes with no result (null).
    /// </summary>
    [Service(typeof(TextInputWindowViewModel), ServiceType.Transient, SupportedContainers.AppDomain)]
    public class TextInputWindowViewModel : BindableBase, IDialogResultProvider<string>, IDialogInitializer
    {
        private Func<string, InputValidationResultModel> mValidationCallback;
        private string mValue;
        private string mValidationMessage;
        private bool mCloseWindow;

        public TextInputWindowViewModel(ICommandFactory commandFactory)
        {
            OkCommand = commandFactory.CreateCommand(OkExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
        }

        public void InitializeDialog(object arguments = null)
        {
            if (!(arguments is TextInputWindowModel model))
            {
                throw new ArgumentException($"Expected argument of type {typeof(TextInputWindowModel)}.", nameof(arguments));
            }

            Title = model.Title;
            FieldHeader = model.FieldHeader;
            IsMultiLine = model.IsMultiLine;
            mValidationCallback = model.ValidationCallback;
            Value = model.Value ?? string.Empty;
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(FieldHeader));
            RaisePropertyChanged(nameof(IsMultiLine));
        }

        public string Result { get; private set; }

        public string Title { get; private set; }

        public string FieldHeader { get; private set; }

        public bool IsMultiLine { get; private set; }

        public string Value
        {
            get => mValue;
            set
            {
                mValue = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public string ValidationMessage
        {
            get => mValidationMessage;
            private set
            {
                mValidationMessage = value;
                RaisePropertyChanged(nameof(ValidationMessage));
            }
        }

        public bool CloseWindow
        {
            get => mCloseWindow;
            private set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        private void OkExecute(object parameter)
        {
            var validation = mValidationCallback?.Invoke(Value);
            if (validation != null && !validation.Result)
            {
                ValidationMessage = validation.Message;
                return;
            }

            ValidationMessage = null;
            Result = Value;
            CloseWindow = true;
        }

        private void CancelExecute(object parameter)
        {
            Result = null;
            CloseWindow = true;
        }
    }
}
