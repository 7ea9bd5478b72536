namespace Torrovio.Container.Design.Services
{
    /// <summary>
    /// The selection of the scoped members on a container designer's interface tab, which its member view models share.
    /// </summary>
    public interface IScopedMemberSelectionService
    {
    }
}
