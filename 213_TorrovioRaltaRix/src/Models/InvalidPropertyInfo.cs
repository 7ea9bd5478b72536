/*
 * Describes a property whose value needs correcting: its current value, how a new value should be
 * entered, a file filter, a prompt and a response message. It also holds a callback that writes
 * the corrected value back. That callback is the only path by which a new value reaches the
 * property; the instance itself never changes after construction.
 */
using System;

namespace Torrovio.RaltaRix.Models
{
    /// <summary>
    /// Represents information about an invalid property.
    /// </summary>
    public class InvalidPropertyInfo
    {
        /// <summary>
        /// Supplied by the creator and invoked by UpdateProperty; it decides where and how the new
        /// value is stored.
        /// </summary>
        private readonly Action<object> mUpdatePropertyAction;

        /// <summary>
        /// Gets the current value of the property.
        /// </summary>
        public object CurrentValue { get; }
        
        /// <summary>
        /// Gets the input type for the property.
        /// </summary>
        public RequiredPropertyInputType InputType { get; }
        
        /// <summary>
        /// Gets the file filter for file input types.
        /// </summary>
        public string FileFilter { get; }
        
        /// <summary>
        /// Gets the prompt message for the user.
        /// </summary>
        public string Prompt { get; }
        
        /// <summary>
        /// Gets the response message.
        /// </summary>
        public string ResponseMessage { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidPropertyInfo"/> class.
        /// </summary>
        /// <param name="currentValue">The current value of the property.</param>
        /// <param name="inputType">The input type for the property.</param>
        /// <param name="fileFilter">The file filter for file input types.</param>
        /// <param name="prompt">The prompt message for the user.</param>
        /// <param name="responseMessage">The response message.</param>
        /// <param name="updatePropertyAction">The action to update the property.</param>
        public InvalidPropertyInfo(object currentValue, RequiredPropertyInputType inputType, string fileFilter, string prompt, string responseMessage, Action<object> updatePropertyAction)
        {
            CurrentValue = currentValue;
            InputType = inputType;
            FileFilter = fileFilter;
            Prompt = prompt;
            ResponseMessage = responseMessage;
            // Only the callback is required; every descriptive value may be null.
            mUpdatePropertyAction = updatePropertyAction ?? throw new ArgumentNullException(nameof(updatePropertyAction));
        }

        /// <summary>
        /// Updates the property with the new value.
        /// </summary>
        /// <param name="newValue">The new value for the property.</param>
        public void UpdateProperty(object newValue)
        {
            // The new value is passed straight through, with no check against InputType.
            // CurrentValue keeps the value captured at construction even after an update.
            mUpdatePropertyAction(newValue);
        }
    }
}
