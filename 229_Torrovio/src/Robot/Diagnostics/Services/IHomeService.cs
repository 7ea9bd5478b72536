using Torrovio.Diagnostics.Common.Services;

namespace Torrovio.Robot.Diagnostics.Services
{
    /// <summary>
    /// The home page of the diagnostics: a service info of this type is the home itself, which the home page does not
    /// list among the services it shows.
    /// </summary>
    public interface IHomeService : IDiagnosticsService
    {
    }
}
