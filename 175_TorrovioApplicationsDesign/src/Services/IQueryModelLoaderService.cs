using RaltaRix.Adapters;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Services;

namespace Torrovio.Applications.Design.Services;

/// <summary>
/// Load's a QueryModel for a given IControl
/// </summary>
public interface IQueryModelLoaderService : IRuntimeQueryModelLoaderService
{
    /// <summary>
    /// GetModel and SaveModel read and store the query model per match control.
    /// </summary>
    QueryModel GetModel(MatchControl control);

    void SaveModel(MatchControl control, QueryModel model);
}
