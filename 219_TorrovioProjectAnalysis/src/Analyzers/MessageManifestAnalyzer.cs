/*
 * Checks the message code of MessageManifest method blocks in one automation. A blank code with no
 * incoming link to the code member is reported as missing (122). A non-blank code that the
 * manifest provider cannot resolve is reported as invalid (121), with the code appended to the
 * message. Blocks are selected by an instance type assignable to IMessageManifestService, then
 * resolved to their component through the dictionary service, and the code is read through the
 * member service. Any step that yields an empty id, a null component or a null member silently
 * skips the block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Reflection;
using Torrovio.Controls.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    [Service(typeof(IMessageManifestAnalyzer), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
    [Violation("122", ViolationSeverity.Information, "Missing MessageManifest code",
        "A MessageManifest method is missing a message code.",
        "Automation content", false)]
    [Violation("121", ViolationSeverity.Information, "Invalid MessageManifest code",
        "A MessageManifest method is using an invalid message code: ",
        "Automation content", false)]
    public class MessageManifestAnalyzer : BaseAutomationAnalyzer, IMessageManifestAnalyzer
    {
        #region Fields and Properties
        private readonly IMemberService mMemberService;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IMessageManifestProvider mMessageManifestProvider;
        private readonly IViolationTypeLoaderService mViolationTypeLoaderService;
        #endregion
        
        #region Constructor
        public MessageManifestAnalyzer(IAnalyzerManager analyzerManager,
            IViolationFactory violationFactory,
            IAnalysisHelper analysisHelper,
            IMemberService memberService,
            IComponentDictionaryService componentDictionary,
            IMessageManifestProvider messageManifestProvider,
            IViolationTypeLoaderService violationTypeLoaderService) : base(analyzerManager, violationFactory, analysisHelper)
        {
            this.mMemberService = memberService;
            this.mComponentDictionary = componentDictionary;
            this.mMessageManifestProvider = messageManifestProvider;
            this.mViolationTypeLoaderService = violationTypeLoaderService;
        }
        
        #endregion
        
        public override IEnumerable<Violation> Analyze(AutomationModel automationModel,
            IEnumerable<ComponentIdentity> externalComponentIds)
        {
            if (automationModel == null)
            {
                throw new ArgumentNullException("automationModel");
            }
            var violations = new List<Violation>();       
            // Both severities are read up front. The scan is skipped only when both rules are
            // Ignore; otherwise each rule is still gated where its violation is created.
            var invalidViolationSeverity = this.mViolationTypeLoaderService.GetSeverity("121");
            var missingViolationSeverity = this.mViolationTypeLoaderService.GetSeverity("122");
            if (invalidViolationSeverity == ViolationSeverity.Ignore && missingViolationSeverity == ViolationSeverity.Ignore)
            {
                return violations;
            }
            // Blocks with a null InstanceType are excluded before IsAssignableFrom is called.
            var messageManifestMethods = automationModel.Blocks.Where(b => b.InstanceType != null && typeof(IMessageManifestService).IsAssignableFrom(b.InstanceType));
            foreach (var block in messageManifestMethods)
            {
                if (!ComponentIdentity.IsNullOrEmpty(block.ConnectableId))
                {
                    var method = this.mComponentDictionary.Get(block.ConnectableId, false);
                    if (method != null)
                    {
                        // The member is looked up by the lowercase name code on the resolved
                        // component, not on the block.
                        var codeMember = this.mMemberService.GetProperty("code", method);
                        if (codeMember != null)
                        {
                            // A value that is not a string becomes null through the as cast and is
                            // then treated as a missing code.
                            var code = codeMember.GetValue(method) as string;
                            // A whitespace-only code, such as three spaces, counts as missing just
                            // like a null or empty one.
                            if (string.IsNullOrWhiteSpace(code))
                            {
                                // A link feeding the code member means the code is supplied at run
                                // time, so an empty design-time value is not reported.
                                var dynamicMessage = block.InputLinks.Any(l => l.ToMemberName == codeMember.Name);
                                if (missingViolationSeverity != ViolationSeverity.Ignore && !dynamicMessage)
                                {
                                    var violation = ViolationFactory.CreateViolation("122", block.ConnectableId, block.PartId);
                                    violations.Add(violation);
                                }
                            }
                            else
                            {
                                // The code is passed exactly as read, without trimming; a null
                                // definition means the provider has no entry for it.
                                var messageDefinition = this.mMessageManifestProvider.GetMessageDefinition(code);
                                if (messageDefinition == null)
                                {
                                    if (invalidViolationSeverity != ViolationSeverity.Ignore)
                                    {
                                        // Example: for an unresolved code ABC, the message ends
                                        // with the text invalid message code: ABC.
                                        var violation = ViolationFactory.CreateViolation("121", block.ConnectableId, block.PartId, "A MessageManifest method is using an invalid message code: " + code);
                                        violations.Add(violation);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return violations;
        }
    }
}
