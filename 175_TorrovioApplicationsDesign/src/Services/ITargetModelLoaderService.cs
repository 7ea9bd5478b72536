using System.Collections.Generic;
using RaltaRix.Adapters;
using RaltaRix.Design;
using Torrovio.Applications.Design.Models;

namespace Torrovio.Applications.Design.Services;

/// <summary>
/// controlId is an in parameter, passed by readonly reference. The returned target models conform
/// to the given attributes, and processingAborted reports whether loading stopped.
/// </summary>
public interface ITargetModelLoaderService
{
    /// <summary>
    /// Gets the target models that match the provided target description attributes.
    /// </summary>
    /// <param name="matchControl">The match control from which to get the targets.</param>
    /// <param name="attributes">The target description attributes to which the targets should conform.</param>
    /// <param name="controlId">The id of the control for which the targets are being loaded. This is required so that enumerating over the targets does not automatically record certain adapter API invocations and mess up the match rules.</param>
    /// <param name="processingAborted"></param>
    /// <returns></returns>
    IEnumerable<TargetModel> GetTargetModels(IMatchControl matchControl, TargetDescriptionAttribute[] attributes, in ComponentIdentity controlId, out bool processingAborted);
}
