namespace Torrovio.Shared
{
    public enum ConfigurationBehavior
    {
        CopyIfNewer,
        DoNotCopy
    }
}
