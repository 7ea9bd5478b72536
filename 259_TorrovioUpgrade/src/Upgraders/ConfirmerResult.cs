namespace Torrovio.Upgrade.Upgraders
{
    /// <summary>
    /// This enumeration is a result of question whether to execute upgrade.
    /// </summary>
    public enum ConfirmerResult
    {
        /// <summary>
        /// Yes.
        /// </summary>
        Yes,
        /// <summary>
        /// No.
        /// </summary>
        No,
        /// <summary>
        /// Not applicable.
        /// </summary>
        NA
    }
}
