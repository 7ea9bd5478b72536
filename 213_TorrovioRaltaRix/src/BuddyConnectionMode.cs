namespace Torrovio.RaltaRix
{
    /// <summary>
    /// How the buddy connects for its answers.
    /// </summary>
    public enum BuddyConnectionMode
    {
        RMServer,
        RMDemo,
        Demonstration,
        Demo,
        Live
    }
}
