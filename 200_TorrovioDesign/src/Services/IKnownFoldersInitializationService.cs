namespace Torrovio.Design.Services
{
    /// <summary>
    /// Creates the known folders at startup.
    /// </summary>
    public interface IKnownFoldersInitializationService
    {
    }
}
