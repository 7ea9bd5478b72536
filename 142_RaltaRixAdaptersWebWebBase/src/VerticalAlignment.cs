namespace RaltaRix.Adapters.Web.WebBase
{
    /// <summary>
    /// Specifies the vertical positioning of a DOM element.
    /// </summary>
    public enum VerticalAlignment
    {
        /// <summary>
        /// Top position.
        /// </summary>
        Top = 0,

        /// <summary>
        /// Middle position
        /// </summary>
        Middle = 1,

        /// <summary>
        /// Bottom posiion.
        /// </summary>
        Bottom = 2,
    }
}
