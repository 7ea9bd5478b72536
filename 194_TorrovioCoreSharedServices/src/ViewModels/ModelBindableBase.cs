using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Torrovio.Core.Shared.Validation;
using Torrovio.Shared;

namespace Torrovio.Core.Shared.ViewModels
{
    /// <summary>
    /// Bindable base that validates: errors raised for a property are shown by the bound control
    /// (<see cref="INotifyDataErrorInfo"/>), and every message is also raised to whoever shows the
    /// view model's messages (<see cref="IInputValidationProvider.MessageReceived"/>).
    /// </summary>
    public abstract class ModelBindableBase : BindableBase, INotifyDataErrorInfo, IInputValidationProvider, IValidationProvider
    {
        protected ModelBindableBase()
        {
        }

        protected ModelBindableBase(IDIProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        #region Item state

        /// <summary>
        /// Whether the item is shown; a filter hides the items it does not match.
        /// </summary>
        public bool IsVisible
        {
            get => mIsVisible;
            set => SetProperty(ref mIsVisible, value);
        }

        public bool IsSelected
        {
            get => mIsSelected;
            set => SetProperty(ref mIsSelected, value);
        }

        public bool IsExpanded
        {
            get => mIsExpanded;
            set => SetProperty(ref mIsExpanded, value);
        }

        /// <summary>
        /// Whether the item's node expands by itself when children are added to it.
        /// </summary>
        public virtual bool IsAutoExpandable => true;

        #endregion

        #region INotifyDataErrorInfo

        /// <inheritdoc />
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// True while any error, of a property or of the whole view model, is raised.
        /// </summary>
        public bool HasErrors => mErrors.Count > 0;

        /// <summary>
        /// The errors of the property; null or empty asks for the errors that are for no property.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            return mErrors.TryGetValue(propertyName ?? string.Empty, out var errors) ? errors.ToList() : Enumerable.Empty<string>();
        }

        #endregion

        #region IValidationProvider

        /// <summary>
        /// Validates the view model; derived ones check their own rules (raising an error and returning false on the
        /// first that fails) and then call this, which judges what the input controls reported.
        /// </summary>
        /// <returns>true if no input control reports an error.</returns>
        public virtual bool Validate()
        {
            return !ContainsErrors;
        }

        #endregion

        #region IInputValidationProvider

        /// <inheritdoc />
        public event ValidationEventHandler MessageReceived;

        public void RaiseError(string message)
        {
            RaiseError(null, message);
        }

        public void RaiseError(string propertyName, string message)
        {
            RaiseError(propertyName, message, false);
        }

        /// <summary>
        /// Raises an error; with <paramref name="clearMessage"/> the property's earlier errors are cleared first.
        /// </summary>
        public void RaiseError(string propertyName, string message, bool clearMessage)
        {
            if (clearMessage)
            {
                ClearErrors(propertyName);
            }

            string key = propertyName ?? string.Empty;
            if (!mErrors.TryGetValue(key, out var errors))
            {
                errors = new List<string>();
                mErrors.Add(key, errors);
            }

            errors.Add(message);
            OnErrorsChanged(propertyName);
            OnMessageReceived(new ValidationEventArgs(ValidationEventType.Error, ValidationEventActionType.Add, propertyName, message));
        }

        public void RaiseErrors(IEnumerable<string> messages)
        {
            RaiseErrors(null, messages);
        }

        public void RaiseErrors(string propertyName, IEnumerable<string> messages)
        {
            foreach (var message in messages)
            {
                RaiseError(propertyName, message);
            }
        }

        public void RaiseInformation(string message)
        {
            OnMessageReceived(new ValidationEventArgs(ValidationEventType.Information, ValidationEventActionType.Add, null, message));
        }

        public void RaiseWarning(string message)
        {
            OnMessageReceived(new ValidationEventArgs(ValidationEventType.Warning, ValidationEventActionType.Add, null, message));
        }

        /// <summary>
        /// Clears the errors of one property.
        /// </summary>
        public void ClearErrors(string propertyName)
        {
            if (mErrors.Remove(propertyName ?? string.Empty))
            {
                OnErrorsChanged(propertyName);
                OnMessageReceived(new ValidationEventArgs(ValidationEventType.Error, ValidationEventActionType.Remove, propertyName, null));
            }
        }

        /// <summary>
        /// Clears all errors and messages.
        /// </summary>
        public void ClearErrors()
        {
            var propertyNames = mErrors.Keys.ToList();
            mErrors.Clear();
            foreach (var propertyName in propertyNames)
            {
                OnErrorsChanged(propertyName.Length == 0 ? null : propertyName);
            }

            OnMessageReceived(new ValidationEventArgs(ValidationEventType.Error, ValidationEventActionType.Reset, null, null));
        }

        #endregion

        #region Errors reported by input controls

        /// <summary>
        /// True while an input control (a property grid that cannot convert a value, say) has reported an error
        /// that it has not cleared.
        /// </summary>
        public bool ContainsErrors => mInputErrors.Count > 0;

        /// <summary>
        /// Notes an error an input control reports for the property, replacing any it reported before.
        /// </summary>
        public void NotifyError(string propertyName, object error)
        {
            mInputErrors[propertyName ?? string.Empty] = error?.ToString();
        }

        /// <summary>
        /// Drops the error an input control reported for the property, and the errors raised for it.
        /// </summary>
        public void ClearError(string propertyName)
        {
            if (mInputErrors.Remove(propertyName ?? string.Empty))
            {
                ClearErrors(propertyName);
            }
        }

        /// <summary>
        /// Raises the errors the input controls reported, when the view model is validated.
        /// </summary>
        public void RaiseErrors()
        {
            foreach (var inputError in mInputErrors.ToList())
            {
                RaiseError(inputError.Key.Length == 0 ? null : inputError.Key, inputError.Value);
            }
        }

        #endregion

        protected virtual void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            RaisePropertyChanged(nameof(HasErrors));
        }

        protected virtual void OnMessageReceived(ValidationEventArgs eventArgs)
        {
            MessageReceived?.Invoke(this, eventArgs);
        }

        private bool mIsVisible = true;
        private bool mIsSelected;
        private bool mIsExpanded;
        private readonly Dictionary<string, List<string>> mErrors = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, string> mInputErrors = new Dictionary<string, string>();
    }
}
