/*
 * Carries the outcome of replacing one instance id with another: the old id, the new id and the
 * replace results. The constructor requires both ids to be non-empty and results to be non-null
 * with at least one element, and throws ArgumentNullException otherwise. All three properties are
 * read-only after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Component.Usages.Models;
using RaltaRix.Design;

namespace Torrovio.Component.Usages.Services
{
  public class ReplaceEventArgs : EventArgs
  {
    public ReplaceEventArgs(ComponentIdentity oldInstanceId, ComponentIdentity newInstanceId, IEnumerable<ReplaceResult> results)
    {
      if (ComponentIdentity.IsNullOrEmpty(oldInstanceId))
      {
        throw new ArgumentNullException(nameof(oldInstanceId));
      }

      if (ComponentIdentity.IsNullOrEmpty(newInstanceId))
      {
        throw new ArgumentNullException(nameof(newInstanceId));
      }

      if (results == null || !results.Any())
      {
        throw new ArgumentNullException(nameof(results));
      }

      OldInstanceId                = oldInstanceId;
      NewInstanceId = newInstanceId;
      Results                      = results;
    }

    public ComponentIdentity OldInstanceId { get; }

    public ComponentIdentity NewInstanceId { get; }

    public IEnumerable<ReplaceResult> Results { get; }
  }
}
