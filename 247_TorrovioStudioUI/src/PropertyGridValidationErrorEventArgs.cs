/*
 * Immutable event data for one validation error change in a property grid: the property name, the
 * error text and the action taken. The name is required, while the error text may be null.
 */
#region Namespace

using System;
using System.Windows.Controls;

#endregion

namespace Torrovio.Studio.UI
{
    /// <summary>
    /// Provides validation error information about a property grid.
    /// </summary>
    public class PropertyGridValidationErrorEventArgs : EventArgs
    {
        #region Instance Constructors/Destructors

        /// <summary>
        /// Initialize a new instance of the PropertyGridValidationErrorEventArgs class
        /// </summary>
        /// <param name="property">Validation target property.</param>
        /// <param name="error">Validation error information.</param>
        /// <param name="action">Validation error action.</param>
        public PropertyGridValidationErrorEventArgs(string property, string error, ValidationErrorEventAction action)
        {
            // An empty name raises the same ArgumentNullException as a null one.
            if (string.IsNullOrEmpty(property))
            {
                throw new ArgumentNullException(nameof(property));
            }

            PropertyName = property;
            Error = error;
            // ValidationErrorEventAction is the WPF enum with Added and Removed, so handlers can
            // tell whether the error appeared or cleared.
            Action = action;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Validation target property.
        /// </summary>
        public string PropertyName { get; }

        /// <summary>
        /// Validation error information.
        /// </summary>
        public string Error { get; }

        /// <summary>
        /// Validation error action.
        /// </summary>
        public ValidationErrorEventAction Action { get; }

        #endregion
    }
}
