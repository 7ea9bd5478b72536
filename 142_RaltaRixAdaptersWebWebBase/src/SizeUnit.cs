namespace RaltaRix.Adapters.Web.WebBase
{
    /// <summary>
    /// Specifies the unit of measure that is used by a virtual object.
    /// </summary>
    public enum SizeUnit
    {
        /// <summary>
        /// Pixel unit.
        /// </summary>
        Pixel,

        /// <summary>
        /// Percentage unit. Used relative to
        /// its corresponding parent.
        /// </summary>
        Percentage,
    }
}
