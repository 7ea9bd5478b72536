/*
 * Works out which match rules a control may still take for a target type. GetAllowableMatchRules
 * asks the configuration service for the supported entries. AddMatchRules then filters each entry
 * through CanAddMatchRule and sorts it into a normal, Exclusive or Only group. A keyed rule is
 * shown only when the adapter's advanced option for its key reads true. Initialize must run first,
 * since it sets the configuration service the lookup uses.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.MatchRules;
using Torrovio.Applications.Design.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Applications.Design.Services
{
    [Service(typeof(IMatchRuleTypeEntryLoaderService))]
    public class MatchRuleTypeEntryLoaderService : IMatchRuleTypeEntryLoaderService
    {
        private readonly ILogger mLogger;

        public MatchRuleTypeEntryLoaderService(ILogger logger)
        {
            mLogger = logger;
        }

        public void Initialize(IAdapter adapter)
        {
            Adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
            // The adapter must implement IComponent and be sited, because its Site supplies the
            // configuration service.
            MatchRuleConfigurationService = ((System.ComponentModel.IComponent)Adapter).Site.GetService<IMatchRuleConfigurationService>(true);
        }

        public ICollection<IMatchRuleTypeEntry> GetAllowableMatchRules(IMatchControl control, Type targetType)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            if (targetType == null)
            {
                throw new ArgumentNullException(nameof(targetType));
            }
            var matchRuleTypeEntries = MatchRuleConfigurationService.GetSupportedMatchRules(targetType);
            List<IMatchRuleTypeEntry> typeEntries;
            // CanAddMatchRule reads control.MatchRules by count and index, so the lock spans the
            // whole pass; code that locks the same SyncRoot can't change the collection meanwhile.
            lock (control.MatchRules.SyncRoot)
            {
                typeEntries = AddMatchRules(matchRuleTypeEntries, control);
            }
            return typeEntries;
        }

        protected internal IMatchRuleConfigurationService MatchRuleConfigurationService { get; set; }

        protected internal IAdapter Adapter { get; set; }

        /// <summary>
        /// If any Exclusive rule is accepted, the result is the Exclusive rules followed by the
        /// Only rules, and every normal rule is dropped; otherwise it is the normal rules followed
        /// by the Only rules. For example, [N1, E, N2, O] gives [E, O]: N1 is collected but
        /// dropped, and N2 is rejected once E has set the flag.
        /// </summary>
        private List<IMatchRuleTypeEntry> AddMatchRules(IMatchRuleTypeEntry[] supportedMatchRules, IMatchControl control)
        {
            var matchRules = new List<IMatchRuleTypeEntry>();
            var exclusiveMatchRules = new List<IMatchRuleTypeEntry>();
            var exclusiveExclusiveMatchRules = new List<IMatchRuleTypeEntry>();
            var containsExclusiveRules = false;

            foreach (IMatchRuleTypeEntry supportedRule in supportedMatchRules)
            {
                if (!CanAddMatchRule(control, supportedRule, containsExclusiveRules))
                {
                    continue;
                }
                // Exclusive and Only rules skip the key check below, so a key never hides them.
                switch (supportedRule.OtherMatchRuleAllow)
                {
                    case MatchRuleAllow.Exclusive:
                        exclusiveMatchRules.Add(supportedRule);
                        containsExclusiveRules = true;
                        continue;
                    case MatchRuleAllow.Only:
                        exclusiveExclusiveMatchRules.Add(supportedRule);
                        continue;
                }
                // Keyed rules go to the front, so later ones come first: [A(key), B, C(key)], all
                // allowed, gives [C, A, B].
                var ruleKeyValue = supportedRule.AllowRuleKey;
                var hasRuleKeyValue = ruleKeyValue != null;
                if (hasRuleKeyValue)
                {
                    //Application rules only make sense at the domain level, shouldn't show up top level without any parents.
                    bool isTopLevelCondition = (control.Parent == null && supportedRule.AppliesToToplevel) || control.Parent != null;

                    // True for any control with a parent; a control without a parent takes the
                    // rule only if AppliesToToplevel is set.
                    if (isTopLevelCondition)
                    {
                        if (AllowHiddenRule(control.Adapter as IAdvancedConfigAdapter, ruleKeyValue))
                        {
                            matchRules.Insert(0, supportedRule);
                        }
                    }
                }

                if (!hasRuleKeyValue)
                {
                    matchRules.Add(supportedRule);
                }
            }
            if (containsExclusiveRules)
            {
                exclusiveMatchRules.AddRange(exclusiveExclusiveMatchRules);
                return exclusiveMatchRules;
            }
            matchRules.AddRange(exclusiveExclusiveMatchRules);
            return matchRules;
        }

        /// <summary>
        /// Gives true only when the option string parses as true, for example "True". A missing
        /// adapter logs an error and gives false. A null option gives false with no log. Text such
        /// as "yes" gives false and is logged as false, since a failed TryParse leaves
        /// showRuleKeyValue false.
        /// </summary>
        private bool AllowHiddenRule(IAdvancedConfigAdapter advancedConfigAdapter, string ruleKeyValue)
        {
            var allowRuleKeyValue = false;
            if (advancedConfigAdapter == null)
            {
                mLogger.LogError<MatchRuleTypeEntryLoaderService>(
                    StudioLoggerConsts.DESIGNER,
                    "Adapter does not implement IAdvancedConfigAdapter"
                );
            }
            var result = advancedConfigAdapter?.GetAdvancedConfigOption(ruleKeyValue, false);
            if (result != null)
            {
                if (bool.TryParse(result, out var showRuleKeyValue))
                {
                    allowRuleKeyValue = showRuleKeyValue;
                }
                mLogger.LogInformation<MatchRuleTypeEntryLoaderService>(
                    StudioLoggerConsts.DESIGNER,
                    $"{ruleKeyValue} = {showRuleKeyValue}"
                );
            }

            return allowRuleKeyValue;
        }

        /// <summary>
        /// Rejects a None rule once an Exclusive rule has been accepted, and any rule that needs
        /// Xray. Otherwise only the first existing rule whose runtime type equals the entry's Type
        /// decides. An IMatchRuleDescriptor answers through AllowMutipleInstances, any other type
        /// blocks a second instance, and no such rule means the entry is allowed.
        /// </summary>
        private bool CanAddMatchRule(IMatchControl control,
            IMatchRuleTypeEntry supportedRule,
            bool containsExclusiveRules)
        {
            var canAddRule = true;

            if (containsExclusiveRules &&
                supportedRule.OtherMatchRuleAllow == MatchRuleAllow.None)
            {
                return false;
            }

            if (supportedRule.XrayRequired)
                return false; // Xray is not supported
            
            for (var i = 0; i < control.MatchRules.Count; i++)
            {
                var matchRule = control.MatchRules[i];
                if (matchRule.GetType() != supportedRule.Type)
                {
                    continue;
                }
                var mrd = matchRule as IMatchRuleDescriptor;
                if (mrd != null)
                {
                    canAddRule = mrd.AllowMutipleInstances();
                }
                else
                {
                    canAddRule = false;
                }
                break;
            }

            return canAddRule;
        }

    }
}
