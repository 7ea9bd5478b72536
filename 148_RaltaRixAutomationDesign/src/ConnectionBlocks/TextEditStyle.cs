namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    /// <summary>
    /// Provides a way to specific how the text boxes act to get into an edit mode. 
    /// </summary>
    public enum TextEditStyle
    {
        /// <summary>
        /// Configures the text box to enter edit mode when the user single clicks.
        /// </summary>
        OnSingleClick,
        /// <summary>
        /// Configures the text box to enter edit mode when the user double clicks.
        /// </summary>
        OnDoubleClick,
        /// <summary>
        /// Configures the text box to not enter edit mode.
        /// </summary>
        NoEdit
    }
}
