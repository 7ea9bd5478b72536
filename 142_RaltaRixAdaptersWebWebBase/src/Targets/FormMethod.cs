namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// Specifies the type of Form-posting method.
    /// </summary>
    public enum FormMethod
    {
        /// <summary>
        /// Method was undefined.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Get method.
        /// </summary>
        Get = 1,

        /// <summary>
        /// Post method.
        /// </summary>
        Post = 2,
    }
}
