/*
 * Finds catch blocks whose exception output ports are not all wired onward by an execution link,
 * and reports each such block as violation 131. GetRequestedProperties asks for the CatchHost's
 * DynamicMembers property, whose value reaches Analyze through each block's
 * RequestedPropertyValues. GetNamesFromXml turns that value into port names. A catch block is
 * flagged once if any of its names lacks a matching outgoing execution link. When 131's severity
 * is Ignore, no block is scanned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Torrovio.Core.Extensions;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectAnalysis.Services;
using RaltaRix.Automation;
using RaltaRix.DynamicMembers;
using RaltaRixComponentIdentity = global::RaltaRix.Design.ComponentIdentity;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    [Service(typeof(ITryCatchAnalyzer), ServiceType.Singleton, SupportedContainers.Studio)]
    [ViolationAttribute("131", Torrovio.Design.Models.ViolationSeverity.Warning, "Catch exception unconnected", ViolationDescriptions.MISSING_CATCH_EXCEPTION_EXECUTION, ViolationGroups.BEST_PRACTICES, false)]
    public class TryCatchAnalyzer : BaseAutomationAnalyzer, ITryCatchAnalyzer
    {
        private readonly IViolationTypeLoaderService mViolationTypeLoaderService;

        public TryCatchAnalyzer(IAnalyzerManager analyzerManager, IViolationFactory violationFactory, IAnalysisHelper analysisHelper, IViolationTypeLoaderService violationTypeLoaderService)
            : base(analyzerManager, violationFactory, analysisHelper)
        {
            mViolationTypeLoaderService = violationTypeLoaderService;
        }

        protected internal override IEnumerable<RequestedProperty> GetRequestedProperties ()
        {
            return new[]
            {
                new RequestedProperty
                {
                    OwnerFullTypeName = typeof(CatchHost).FullName,
                    PropertyName = "DynamicMembers",
                    PropertyType = typeof(DynamicMemberCollection),
                },
            };
        }

        public override IEnumerable<Violation> Analyze(AutomationModel automationModel, IEnumerable<RaltaRixComponentIdentity> externalComponentIds)
        {
            if (automationModel == null)
            {
                throw new ArgumentNullException(nameof(automationModel));
            }

            var violations = new List<Violation>();
            var violationSeverity = mViolationTypeLoaderService.GetSeverity("131");

            if (violationSeverity == Torrovio.Design.Models.ViolationSeverity.Ignore)
            {
                return violations;
            }

            foreach (var block in automationModel.Blocks)
            {
                // Only blocks whose ConnectableType is exactly CatchHost are examined.
                if (block.ConnectableType != typeof(CatchHost))
                {
                    continue;
                }

                var names = this.GetNamesFromXml(block);

                // A port counts as connected only through an execution link that leaves from a
                // member with exactly that name; data links do not count. With ports A and B and
                // only A linked, the block is flagged. When no names are found, Any is false and
                // the block passes.
                if(names.Any(p => !block.OutputLinks.Any(l => l.IsExecutionLink && l.FromMemberName == p)))
                {
                    var violation = ViolationFactory.CreateViolation("131", block.ConnectableId, block.PartId);
                    violations.Add(violation);
                }
            }

            return violations;
        }

        /// <summary>
        /// Returns an empty list when the property is absent, or when it is neither a collection
        /// nor a non-blank string. A live DynamicMemberCollection yields the Name of each
        /// DynamicPropertyInfo it holds, and OfType skips any other members.
        /// </summary>
        private IEnumerable<string> GetNamesFromXml(ConnectionBlockModel block)
        {
            List<string> exceptionOutPortNames = new List<string>();
            if (!block.RequestedPropertyValues.TryGetValue("DynamicMembers", out var prop))
            {
                return exceptionOutPortNames;
            }
            if ((prop as global::RaltaRix.DynamicMembers.DynamicMemberCollection) is DynamicMemberCollection col)
            {
                return from d in col.OfType<DynamicPropertyInfo>()
                       select d.Name;
            }
            // A string value is treated as the serialized XML form of the collection.
            if (prop is not string xml || string.IsNullOrWhiteSpace(xml))
            {
                return exceptionOutPortNames;
            }

            using (var reader = XmlReader.Create(new System.IO.StringReader(xml)))
            {
                // Uses the ReadToElement extension with the full type name of DynamicPropertyInfo
                // as the element name, and reads the name attribute at each hit. An element with a
                // missing or empty name is skipped.
                while (reader.ReadToElement(typeof(DynamicPropertyInfo).FullName))
                {
                    var name = reader.GetAttribute("name");
                    if (!string.IsNullOrEmpty(name))
                    {
                        exceptionOutPortNames.Add(name);
                    }
                }
            }
            return exceptionOutPortNames;
        }
    }
}
