namespace Torrovio.Studio.Workspace
{
    /// <summary>Values that represent FileChangeType.</summary>
    public enum FileChangeType
    {
        /// <summary>An enum constant representing the changed option.</summary>
        Changed,

        /// <summary>An enum constant representing the created option.</summary>
        Created,

        /// <summary>An enum constant representing the deleted option.</summary>
        Deleted,
    }
}
