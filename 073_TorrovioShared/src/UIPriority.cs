namespace Torrovio.Shared
{
    /// <summary>
    /// Priority of UI events
    /// </summary>
    public enum UIPriority
    {
        /// <summary>
        /// The primitive int value for <see cref="UIPriority"/>.
        /// </summary>
        Idle = 1,

        /// <summary>
        /// The primitive int value for <see cref="UIPriority"/>.
        /// </summary>
        Background = 2,

        /// <summary>
        /// The primitive int value for <see cref="UIPriority"/>.
        /// </summary>
        Input = 3,

        /// <summary>
        /// The primitive int value for <see cref="UIPriority"/>.
        /// </summary>
        Render = 4,

        /// <summary>
        /// The primitive int value for <see cref="UIPriority"/>.
        /// </summary>
        Normal = 5,

        /// <summary>
        /// The primitive int value for <see cref="UIPriority"/>.
        /// </summary>
        Highest = 100,
    }
}
