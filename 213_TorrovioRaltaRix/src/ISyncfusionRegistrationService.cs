namespace Torrovio.RaltaRix
{
    /// <summary>
    /// Registers the use of the Syncfusion controls; it runs through <see cref="IStartupInitialization"/>.
    /// </summary>
    public interface ISyncfusionRegistrationService
    {
    }
}
