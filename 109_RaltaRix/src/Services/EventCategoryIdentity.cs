namespace RaltaRix.Services
{
    /// <summary>
    /// Holds the default event category value, UNKNOWN, which is 0.
    /// </summary>
    public static class EventCategoryIdentity
    {
        public static readonly int UNKNOWN = 0;
    }
}
