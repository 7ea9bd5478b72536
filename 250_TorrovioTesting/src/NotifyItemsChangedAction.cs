namespace Torrovio.Testing
{
    /// <summary>
    /// The action that changed the items of the test explorer.
    /// </summary>
    public enum NotifyItemsChangedAction
    {
        Add,
        Remove,
        Rename,
        Save,
        ContentEdited,
        AttributeChanged,
        Refresh,
        Reset,
    }
}
