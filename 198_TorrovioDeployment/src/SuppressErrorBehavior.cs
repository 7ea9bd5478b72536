namespace Torrovio.Deployment
{
    /// <summary>
    /// Defines the Error suppression behavior.
    /// </summary>
    public enum SuppressErrorBehavior
    {
        /// <summary>
        /// Defines behavior based on context.
        /// </summary>
        Default,
        /// <summary>
        /// Always suppress errors.
        /// </summary>
        AlwaysSuppress,
        /// <summary>
        /// Never suppress errors.
        /// </summary>
        NeverSuppress
    }
}
