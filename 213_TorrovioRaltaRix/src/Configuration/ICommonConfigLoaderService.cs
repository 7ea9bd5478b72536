namespace Torrovio.RaltaRix.Configuration
{
    /// <summary>
    /// Names the common config file the common config settings are loaded from.
    /// </summary>
    public interface ICommonConfigLoaderService
    {
        string GetCommonConfigFilePath();
    }
}
