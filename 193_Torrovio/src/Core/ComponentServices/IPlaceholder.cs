namespace Torrovio.Core.ComponentServices
{
    /// <summary>
    /// Marks a component that only holds the place of another one (see <see cref="IPlaceholderMemberService"/>).
    /// </summary>
    public interface IPlaceholder
    {
        /// <summary>
        /// Returns a JSON string representing the UI element's information for the placeholder.
        /// </summary>
        string GetUIElementJson();
    }
}
