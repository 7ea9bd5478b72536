/*
 * Ghost lookups for an adapter. Its methods find a ghost's children, the match controls that have
 * a ghost in a given X-ray file, the ghosts that would be interrogated, and the ghost for one
 * component. XrayUsagePerTechniqueCalculator uses a method of the same name on GhostHelperService
 * and keeps only ghosts whose TorrovioId appears among the returned controls.
 */
using System.Collections.Generic;
using System.Linq;
using Torrovio.Applications.Metrics.Models;
using RaltaRix.Adapters;
using RaltaRix.Design;
using Torrovio.Xray;

namespace Torrovio.Applications.Metrics.Services;

public interface IGhostHelperService
{
    /// <summary>
    /// Used to get all the children of a ghost.
    /// </summary>
    /// <param name="ghostList">The passed in ghost list.</param>
    /// <param name="parent">The passed in parent ghost.</param>
    /// <returns>The list of children.</returns>
    IEnumerable<Ghost> GetChildGhosts(GhostListModel ghostList, Ghost parent);

    /// <summary>
    /// Gets a full match control for each match control that this ghost list has a ghost for
    /// </summary>
    /// <param name="compId">The id of the adapter the control is a part of</param>
    /// <param name="xrayFileName">Name of the xray file we are pulling ghosts from</param>
    /// <returns>list of controls that have a matching ghost</returns>
    IList<IMatchControl> GetInterrogatedControlsWithGhost(ComponentIdentity compId, string xrayFileName);
    
    /// <summary>
    /// Gets a list of ghosts that were tagged by robot studio.  This will exclude ghosts that
    /// are not within an adapter and ghosts that will never be interrogated by robot studio
    /// </summary>
    /// <param name="compId">The id of the adapter we are currently scanning</param>
    /// <param name="ghostListModel">The current ghost list.</param>
    /// <returns>List containing ghosts that robot studio will interrogate</returns>
    IList<Ghost> GetInterrogatedGhosts(ComponentIdentity compId, GhostListModel ghostListModel);
    
    /// <summary>
    /// Takes the same ICollection&lt;GhostListModel&gt; shape that
    /// IXrayMetricManager.GetGhostListModels returns, so that result can be passed straight in.
    /// </summary>
    Ghost GetGhostByComponentId(ComponentIdentity componentId, ICollection<GhostListModel> ghostListModels);
}
