namespace Torrovio.RaltaRix
{
    /// <summary>
    /// Marker interface for a member (property, method, event) that the product itself provides rather than
    /// the component's own type.
    /// </summary>
    public interface ITorrovioMember
    {
    }
}
