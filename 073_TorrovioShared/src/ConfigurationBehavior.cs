/*
 * Decides whether an installed configuration file is copied over the user's copy. CopyIfNewer is 0
 * and DoNotCopy is 1, so every alias equals one of those two values.
 */
namespace Torrovio.Shared
{
    public enum ConfigurationBehavior
    {
        CopyIfNewer,
        DoNotCopy,

        // The same behaviors under the names the configuration models use: seeded from the installed file
        // when that is newer, or the user's file kept as it is.
        Default = CopyIfNewer,
        Merge = CopyIfNewer,
        CreateIfMissing = CopyIfNewer,
        CreateW7IfNotExists = CopyIfNewer,
        Writable = DoNotCopy,
        Persistent = DoNotCopy,
        Single = DoNotCopy,
        SingleFile = DoNotCopy,
        SingleUse = DoNotCopy
    }
}
