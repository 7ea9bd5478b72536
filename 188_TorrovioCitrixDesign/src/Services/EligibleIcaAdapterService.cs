/*
 * Finds ICA adapter design components that can serve a Citrix context. It uses the context helper
 * to skip adapters already scoped inside a context. Each remaining adapter is loaded through the
 * component dictionary. An adapter qualifies only if its user-defined methods include the ICA
 * download automation method with no parameters and a string return. Results are recomputed on
 * every call.
 */
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Studio.Shared;
using Torrovio.Design.Services;
using System.Collections.Generic;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Citrix.Services;
using RaltaRix.Reflection;
using Torrovio.Core.Shared;
using System;

namespace Torrovio.Citrix.Design.Services
{
    [Service(typeof(IEligibleIcaAdapterService), ServiceType.Singleton, SupportedContainers.RaltaRix)]
    public class EligibleIcaAdapterService : IEligibleIcaAdapterService
    {
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IMemberService mMemberService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IContextHelperService mContextHelperService;

        public EligibleIcaAdapterService(IComponentDictionaryService componentDictionary,
            IMemberService memberService,
            IComponentInfoService componentInfoService,
            IWorkspaceIndexService workspaceIndexService,
            IContextHelperService contextHelperService)
        {
            mComponentDictionary = componentDictionary;
            mMemberService = memberService;
            mComponentInfoService = componentInfoService;
            mWorkspaceIndexService = workspaceIndexService;
            mContextHelperService = contextHelperService;
        }

        public IEnumerable<ComponentIdentity> GetEligibleAdaptersIds()
        {
            var eligibleAdapters = new List<ComponentIdentity>();

            // Get all ICA adapters that are not scoped within a Citrix Context
            IEnumerable<ComponentIdentity> allIcaAdaptersIds = mWorkspaceIndexService.GetAllFiles()
                .Where(f => f.Type == Torrovio.Core.Shared.DesignerType.DesignComponentXml
                    && mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(f.Id), DesignComponentKind.IcaAdapterDesignComponent)
                    && string.IsNullOrEmpty(mContextHelperService.GetContextId(f.Id)))
                .Select(f => new ComponentIdentity(f.Id));

            // Search eligible ICA adapters which have ICA Download Automation Method
            foreach (ComponentIdentity adapterId in allIcaAdaptersIds)
            {
                // The query above is lazy, so its filters, including one GetContextId directory
                // scan per file, run as this loop enumerates it.
                var adapter = mComponentDictionary.GetDesignComponent(adapterId, true);

                // The name match against CitrixConsts.ICA_DOWNLOAD_AUTOMATION_NAME ignores case.
                // Only members included by MemberFlags.IncludeUser are considered.
                var icaDownloadAutomatioMethods = mMemberService.GetMethods(adapter, MemberFlags.IncludeUser).Where(m => m.Name.Equals(CitrixConsts.ICA_DOWNLOAD_AUTOMATION_NAME, StringComparison.OrdinalIgnoreCase));

                // Check return value to rule out Automation method overloads
                if (icaDownloadAutomatioMethods.Any(m => m.GetParameters().Length == 0 && m.ReturnType == typeof(string)))
                {
                    // Adding happens only once per adapter, even when several overloads share the
                    // name, because Any stops at the first parameterless string-returning method.
                    eligibleAdapters.Add(adapterId);
                }
            }

            return eligibleAdapters;
        }
    }
}
