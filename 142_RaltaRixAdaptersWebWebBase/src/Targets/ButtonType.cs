namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// Specifies the DOM ButtonElement type
    /// </summary>
    public enum ButtonType
    {
        /// <summary>
        /// Submit button.
        /// </summary>
        Submit,

        /// <summary>
        /// Reset button.
        /// </summary>
        Reset,

        /// <summary>
        /// A plain button.
        /// </summary>
        Button,
    }
}
