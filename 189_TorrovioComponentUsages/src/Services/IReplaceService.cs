/*
 * Contract for checking and then carrying out the swap of one component instance's usages for
 * another's, with an event raised afterwards.
 */
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Component.Usages.Models;
using Torrovio.Design.Models;
using System;
using System.Collections.Generic;

namespace Torrovio.Component.Usages.Services
{
    public interface IReplaceService
    {
        event EventHandler<ReplaceEventArgs> Replaced;
        IEnumerable<ReplaceResult> ReplaceUsages(IEnumerable<ComponentUsage> usages, ComponentIdentity oldInstanceId, ComponentIdentity newInstanceId);
        /// <summary>
        /// ReplaceService, the implementation shown, returns false for an empty usage set but
        /// throws on one in ReplaceUsages.
        /// </summary>
        bool CanReplace(IEnumerable<ComponentUsage> usages, ComponentIdentity oldInstanceId, ComponentIdentity newInstanceId);
    }
}
