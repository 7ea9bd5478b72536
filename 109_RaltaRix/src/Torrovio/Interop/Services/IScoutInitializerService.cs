namespace Torrovio.Interop.Services
{
    /// <summary>
    /// Loads the native scout libraries once and makes the scout remoting service available.
    /// </summary>
    public interface IScoutInitializerService
    {
        void Initialize();
    }
}
