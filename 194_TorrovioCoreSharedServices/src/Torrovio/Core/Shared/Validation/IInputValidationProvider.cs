/*
 * Declares a channel for validation messages: errors, warnings and information raised singly or in
 * batches, errors optionally tied to a property name, alongside a MessageReceived event.
 * ClearErrors removes errors for one property or for all.
 */
using System.Collections.Generic;

namespace Torrovio.Core.Shared.Validation
{
    public delegate void ValidationEventHandler(object sender, ValidationEventArgs eventArgs);

    public interface IInputValidationProvider
    {
        event ValidationEventHandler MessageReceived;

        void RaiseError(string message);
        void RaiseError(string propertyName, string message);
        /// <summary>
        /// The extra clearMessage flag exists only on this single-error overload keyed by property
        /// name.
        /// </summary>
        void RaiseError(string propertyName, string message, bool clearMessage);
        void RaiseErrors(IEnumerable<string> messages);
        void RaiseErrors(string propertyName, IEnumerable<string> messages);

        void RaiseInformation(string message);

        void RaiseWarning(string message);

        void ClearErrors(string propertyName);
        void ClearErrors();
    }
}
