/*
 * Values run from 0 to 3 in declared order, and an unset field defaults to None.
 */
namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    public enum DocumentLoadedType
    {
        None = 0,

        Interactive = 1,

        Loaded = 2,

        LoadedEventFired = 3,
    }
}
