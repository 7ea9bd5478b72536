namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// Status mode
    /// </summary>
    public enum StatusMode
    {
        /// <summary>
        /// None is the default value of zero.
        /// </summary>
        None = 0,
        Debugging = 1,
        Running = 2,
        Processing = 3
    }
}
