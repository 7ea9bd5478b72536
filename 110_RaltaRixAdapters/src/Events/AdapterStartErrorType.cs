/*
 * Classifies why an adapter failed to start; Other is the zero value, so an unassigned field reads
 * as Other.
 */
namespace RaltaRix.Adapters.Events
{
    public enum AdapterStartErrorType
    {
        Other,
        MessagingHostTimedOut
    }
}
