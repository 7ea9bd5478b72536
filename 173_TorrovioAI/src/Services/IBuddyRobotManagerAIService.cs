using Torrovio.RobotManager.Services;

namespace Torrovio.AI.Services
{
    /// <summary>
    /// The Robot Manager AI service of the Buddy container.
    /// </summary>
    public interface IBuddyRobotManagerAIService : IRobotManagerAIService
    {
    }
}
