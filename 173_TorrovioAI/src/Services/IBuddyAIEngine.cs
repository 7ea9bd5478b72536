namespace Torrovio.AI.Services
{
    /// <summary>
    /// The AI engine of the Buddy container: the base completion calls, sent through the Buddy AI service.
    /// </summary>
    public interface IBuddyAIEngine : IBaseAIEngine
    {
    }
}
