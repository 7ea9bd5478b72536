namespace Torrovio.AI.Design.Services
{
    using Torrovio.RaltaRix;

    /// <summary>
    /// Gives the response service for a connection mode.
    /// </summary>
    public interface IBuddyConnectionFactory
    {
        IBuddyResponseGenerationService CreateResponseInstance(BuddyConnectionMode mode);
    }
}
