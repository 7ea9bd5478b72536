namespace Torrovio.Core.Services
{
    /// <summary>
    /// Names the runtime product that packages are built for and run by.
    /// </summary>
    public interface IRuntimeProductNameService
    {
        string RuntimeProductName { get; }
    }
}
