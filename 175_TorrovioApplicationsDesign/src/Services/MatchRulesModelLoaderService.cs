/*
 * Turns the match rules of a match control into MatchRuleModel entries, one per rule in the
 * control's order. Each entry carries the rule, its description, whether it may be deleted and
 * whether it matches the given target. Matching is evaluated per rule through GetIsMatch, which
 * turns any exception into a false result plus a debug log entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Utils;
using Torrovio.Applications.Design.Models;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Applications.Design.Services
{
#pragma warning disable SA1206 // Declaration keywords should follow order
    [Service(typeof(IMatchRulesModelLoaderService), ServiceType = ServiceType.Global, SupportedContainers = SupportedContainers.Designer | SupportedContainers.Studio)]
    #pragma warning restore SA1206 // Declaration keywords should follow order
    public class MatchRulesModelLoaderService : IMatchRulesModelLoaderService
    {
        #region Members ....................................

        private readonly ILogger mLogger;

        #endregion

        #region Constructor ................................

        public MatchRulesModelLoaderService(ILogger logger)
        {
            this.mLogger = logger;
        }

        #endregion

        #region Public Methods .............................

        public IEnumerable<MatchRuleModel> GetMatchRuleModels(IMatchControl matchControl, ITarget target)
        {
            if (matchControl == null)
            {
                throw new ArgumentNullException(nameof(matchControl));
            }

            var matchRuleModels = new List<MatchRuleModel>();

            // The rules are copied to a list before the loop, so the models are built from a
            // snapshot of the collection.
            foreach (var matchRule in matchControl.MatchRules.Cast<IMatchRule>().ToList())
            {
                // With a null target every rule is reported as unmatched, without IsMatch being
                // called.
                matchRuleModels.Add(
                    new MatchRuleModel
                    {
                        Matched = target != null && this.GetIsMatch(target, matchRule),
                        Name = MatchRuleTypeEntry.GetDescription(matchRule),
                        MatchRule = matchRule,
                        CanDelete = matchRule.CanDelete,
                    });
            }

            return matchRuleModels;
        }

        #endregion

        #region Private Methods ............................

        private bool GetIsMatch(ITarget target, IMatchRule matchRule)
        {
            try
            {
                return matchRule.IsMatch(target);
            }
            catch (Exception ex)
            {
                // A TargetInvocationException is logged with the exception GetRealException
                // returns; any other exception contributes only its message text.
                if (!(ex is TargetInvocationException))
                {
                    this.mLogger.LogDebug<MatchRulesModelLoaderService>(StudioLoggerConsts.DESIGNER, "Error getting control IsMatch: " + ex.Message);
                }
                else
                {
                    this.mLogger.LogDebug<MatchRulesModelLoaderService>(StudioLoggerConsts.DESIGNER, global::RaltaRix.Utils.Extensions.ExceptionExtension.GetRealException(ex), "Error getting control IsMatch");
                }
            }

            // Reached only after an exception, so a rule that throws is shown as not matched
            // instead of stopping the whole list.
            return false;
        }

        #endregion
    }
}
