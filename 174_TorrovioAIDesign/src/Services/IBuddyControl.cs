namespace Torrovio.AI.Design.Services
{
    /// <summary>
    /// The Buddy control shown in the autopilot window.
    /// </summary>
    public interface IBuddyControl
    {
    }
}
