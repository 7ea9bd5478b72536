/*
 * Refreshes designer fittings after a match state key on a component gets a new friendly name.
 * MatchStateRenamed first gets, from GetUsagesForMatchState, the ids of applications whose usages
 * call WaitForMatchState with that key. It skips any application whose designer is closed. For
 * each open one, GetWaitForMatchStateBlocks collects the method blocks in the application's
 * automator that host WaitForMatchState on the component. BlockUsesKey then finds the key's
 * fitting in each block so its display text can be refreshed. Only open designers change, and
 * nothing is written back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RaltaRix.Automation;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Applications.Models;
using Torrovio.Studio.Shared;

namespace Torrovio.Applications.Design.Services
{
    /// <inheritdoc cref="IMatchStateChangeService"/>
    [Service(typeof(IMatchStateChangeService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class MatchStateChangeService : IMatchStateChangeService
    {
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IMemberService mMemberService;
        private readonly IComponentNavigationService mComponentNavigationService;

        /// <summary>
        /// The method name looked for both in usage prototypes and among the component's members;
        /// MATCH_STATE_KEY is the parameter whose DefaultValue holds the key id.
        /// </summary>
        private const string WAIT_FOR_MATCH_STATE = "WaitForMatchState";
        private const string MATCH_STATE_KEY = "matchStateKey";

        public MatchStateChangeService(IComponentInfoService componentInfoService, IDesignerIndexService designerIndexService, IComponentDictionaryService componentDictionary, IMemberService memberService, IComponentNavigationService componentNavigationService)
        {
            mComponentInfoService = componentInfoService;
            mDesignerIndexService = designerIndexService;
            mComponentDictionary = componentDictionary;
            mMemberService = memberService;
            mComponentNavigationService = componentNavigationService;
        }

        /// <inheritdoc />
        public void MatchStateRenamed(ComponentIdentity compId, string keyId)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException(nameof(compId));
            }

            if (string.IsNullOrWhiteSpace(keyId))
            {
                throw new ArgumentNullException(nameof(keyId));
            }


            //The WaitForMatchState isn't directly on the object but on the applications containing the object
            IEnumerable<string> applicationIds = GetUsagesForMatchState(compId, keyId);
            foreach (string id in applicationIds)
            {
                //we don't want to open the designers to update the fittings as it could be a slow process if there are lots of applications
                if (!mDesignerIndexService.IsDesignerOpen(id))
                {
                    continue;
                }

                // A fresh identity is built from the string GetUsagesForMatchState produced from
                // each usage's AutomationId.
                var applicationComponent = new ComponentIdentity(id);

                List<MethodBlock> waitForMatchStateBlocks = GetWaitForMatchStateBlocks(applicationComponent, compId);

                //update the fittings
                foreach (MethodBlock methodBlock in waitForMatchStateBlocks)
                {
                    // Only the first fitting in a block whose text equals the key is refreshed,
                    // because BlockUsesKey returns on that match.
                    if (!BlockUsesKey(methodBlock, keyId, out EditableFittingBlock fitting))
                    {
                        continue;
                    }

                    fitting.RefreshDisplayText();
                }
            }
        }

        /// <inheritdoc />
        public IEnumerable<string> GetUsagesForMatchState(ComponentIdentity compId, string keyId)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException(nameof(compId));
            }

            if (string.IsNullOrWhiteSpace(keyId))
            {
                throw new ArgumentNullException(nameof(keyId));
            }

            //The WaitForMatchState isn't directly on the object but on the applications containing the object
            IEnumerable<ComponentUsage> mUsages = mComponentNavigationService.GetUsages(compId);
            if (mUsages == null)
            {
                return Enumerable.Empty<string>();
            }

            // The query is lazy, so the usages are filtered only when the caller enumerates it.
            // Distinct makes an application with several matching usages appear once; for example,
            // three matching calls in one application yield one id.
            IEnumerable<string> applicationComponentIds = mUsages
                .Where(u =>
                {
                    MemberPrototype methodMemberPrototype = u.MemberPrototypes.FirstOrDefault();
                    if (methodMemberPrototype == null)
                    {
                        return false;
                    }

                    if (methodMemberPrototype.MemberType != MemberTypes.Method || methodMemberPrototype.MemberName != WAIT_FOR_MATCH_STATE)
                    {
                        return false;
                    }

                    return methodMemberPrototype.Signature.ParameterPrototype
                        .Cast<ParameterPrototype>()
                        .Any(p => p.ParamName == MATCH_STATE_KEY && p.DefaultValue == keyId);
                })
                .Select(u => u.AutomationId.ToString())
                .Distinct();

            return applicationComponentIds ?? Enumerable.Empty<string>();
        }

        /// <summary>
        /// Returns an empty list when the component has no WaitForMatchState member, or when the
        /// application has no automator with a container. Otherwise it keeps each MethodBlock in
        /// the automator's container whose host is the component by unique id and whose host
        /// MemberInfo is one of the WaitForMatchState methods found. Both tests are needed, since
        /// the host id alone doesn't say which member the block calls.
        /// </summary>
        private List<MethodBlock> GetWaitForMatchStateBlocks(ComponentIdentity automationId, ComponentIdentity connectableHostId)
        {
            List<MethodBlock> methodBlocks = new List<MethodBlock>();

            //check that the application we are checking has this automation added, we only need to look in this one for the method blocks
            IEnumerable<MethodInfo> waitForMatchStatesMethod = mMemberService.GetMethod(WAIT_FOR_MATCH_STATE, mComponentDictionary.Get(connectableHostId, true));
            if (waitForMatchStatesMethod == null || !waitForMatchStatesMethod.Any())
            {
                return methodBlocks;
            }

            var applicationsAutomator = mComponentInfoService.GetDesignComponent(automationId) as Automator;
            //get the method blocks for it
            if (applicationsAutomator?.Container == null)
            {
                return methodBlocks;
            }

            foreach (object component in applicationsAutomator.Container.Components)
            {
                if(!(component is MethodBlock methodBlock))
                {
                    continue;
                }
                //get the methodblock that matches the compId of the recorded step, checking the method signatures probably wouldn't work as you could have multiple usages of WaitForMatchState in a application
                if (methodBlock.ConnectableHost.InstanceUniqueId != connectableHostId)
                {
                    continue;
                }
                MemberInfo methodInfo = methodBlock.ConnectableHost.MemberInfo;
                if (methodInfo == null)
                {
                    continue;
                }

                //make sure the methodInfo matches one of the WaitForMatchState members we want. Also need to check its not a windows adapter one too.
                if (!waitForMatchStatesMethod.Contains(methodInfo))
                {
                    continue;
                }

                methodBlocks.Add(methodBlock);
            }

            return methodBlocks;
        }

        /// <summary>
        /// Walks the block's body fittings in order and returns the first editable fitting whose
        /// default member is a dynamic property of type MatchStateKey and whose Text equals the
        /// key. The fitting stays null when the method returns false. The comparison is ordinal and
        /// case-sensitive, so "Open" doesn't match "open".
        /// </summary>
        private bool BlockUsesKey(MethodBlock methodBlock, string key, out EditableFittingBlock fitting)
        {
            fitting = null;
            foreach (FittingBlock bodyMemberFitting in methodBlock.BodyFittings)
            {
                //Get the dynamic member and determine if it corresponds to this key
                if (!(bodyMemberFitting is EditableFittingBlock foundfitting))
                {
                    continue;
                }

                if (!(foundfitting.DefaultMemberInfo is DynamicPropertyInfo dMemberInfo))
                {
                    continue;
                }

                if (dMemberInfo.PropertyType != typeof(MatchStateKey))
                {
                    continue;
                }

                if (foundfitting.Text == key)
                {
                    fitting = foundfitting;
                    return true;
                }
            }

            return false;

        }
    }
}
