/*
 * Declares a registry where robot activities are registered, unregistered, checked for and fetched
 * by activity name.
 */
namespace RaltaRix.Interactions.Robotics
{
    public interface IRobotActivityManager
    {
        void RegisterActivity(IRobotActivity activity);

        void UnregisterActivity(IRobotActivity activity);

        bool IsActivityRegistered(string activityName);

        IRobotActivity GetActivity(string activityName);
    }
}
