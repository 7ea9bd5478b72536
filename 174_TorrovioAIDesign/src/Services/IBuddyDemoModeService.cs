namespace Torrovio.AI.Design.Services
{
    /// <summary>
    /// Answers Buddy questions from a saved history (demo mode).
    /// </summary>
    public interface IBuddyDemoModeService : IBuddyResponseGenerationService
    {
    }
}
