namespace Torrovio.Core.ComponentServices
{
    /// <summary>
    /// Marks a component that only holds the place of another one (see <see cref="IPlaceholderMemberService"/>).
    /// </summary>
    public interface IPlaceholder
    {
    }
}
