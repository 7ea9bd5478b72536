namespace Torrovio.Core.Shared.Validation
{
    public interface IValidationProvider
    {
        /// <summary>
        /// Method called to validate the controler
        /// </summary>
        /// <returns>true if the validation is valid</returns>
        bool Validate();
    }

    /// <summary>
    /// Kinds of validation message, matching RaiseError, RaiseInformation and RaiseWarning.
    /// </summary>
    public enum ValidationEventType
    {
        Error,
        Information,
        Warning
    }

    public enum ValidationEventActionType
    {
        Add,
        Remove,
        Reset
    }
}
