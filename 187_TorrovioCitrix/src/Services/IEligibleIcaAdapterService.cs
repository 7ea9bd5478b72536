/*
 * Lists the identities of the ICA adapters that are eligible.
 */
using RaltaRix.Design;
using System.Collections.Generic;

namespace Torrovio.Citrix.Services
{
    public interface IEligibleIcaAdapterService
    {
        IEnumerable<ComponentIdentity> GetEligibleAdaptersIds();
    }
}
