/*
 * Runs a dialog that shows a single object in a property grid for editing. InitializeDialog takes
 * the object, or a copy of it when it is ICloneable, and the grid edits SelectedObject. Submit
 * hands SelectedObject back as Result, Cancel sets Result to null, and both close the window by
 * setting CloseWindow.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;

namespace Torrovio.Design.ViewModels
{
    [Service(typeof(PropertyGridEditorViewModel), ServiceType.Transient, SupportedContainers.AppDomain)]
    public class PropertyGridEditorViewModel : BindableBase, IDialogResultProvider<object?>, IDialogInitializer
    {
        private bool mCloseWindow;
        private string mHeader;

        public PropertyGridEditorViewModel(ICommandFactory commandFactory)
        {
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
            SubmitCommand = commandFactory.CreateCommand(SubmitExecute);
        }

        public void InitializeDialog(object? arguments = null)
        {
            // Null and array arguments are rejected, so the grid always gets a single non-null
            // object.
            if (arguments is null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            if (arguments.GetType().IsArray)
            {
                throw new ArgumentException($"{arguments} cannot be array type");
            }

            // A clone keeps the caller's object untouched when the dialog is cancelled. A
            // non-cloneable object is edited in place, so changes to it remain even on cancel.
            if (arguments is ICloneable cloneable)
            {
                SelectedObject = cloneable.Clone();
            }
            else
            {
                SelectedObject = arguments;
            }

            // The header is the runtime type's short name, for example "Point" rather than a
            // namespace-qualified name.
            Header = SelectedObject.GetType().Name;
            // SelectedObject has a private setter that raises no notification, so the change is
            // announced here.
            RaisePropertyChanged(nameof(SelectedObject));
            RaisePropertyChanged(nameof(Header));
        }

        public object? Result { get; set; }

        public ICommand SubmitCommand { get; }

        public ICommand CancelCommand { get; }

        public object? SelectedObject { get; private set; }

        public string Header
        {
            get => mHeader;
            set
            {
                mHeader = value;
                RaisePropertyChanged(nameof(Header));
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

        /// <summary>
        /// Design-time constructor: the commands stay null.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public PropertyGridEditorViewModel()
        {
            
        }

        protected internal void CancelExecute(object? obj)
        {
            Result = null;
            CloseWindow = true;
        }

        /// <summary>
        /// Returns the edited instance itself, which is the clone when the argument was cloneable.
        /// </summary>
        protected internal void SubmitExecute(object? obj)
        {
            Result = SelectedObject;
            CloseWindow = true;
        }
    }
}
