/*
 * Builds formatted RASL text from an automation's design document. The first GetRasl finds the
 * automation as an open designer and returns its text along with the automator and file
 * information. The second loads the design component through the component dictionary and also
 * reports which text lines belong to the blocks selected by part ID. Both create syntax with the
 * syntax creator and format it before taking the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RASL.Design;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Parser.Services;
using Torrovio.Studio.Shared;
using RaltaRix.Automation;
using RaltaRix.DynamicMembers;
using RaltaRix.Design;
using Torrovio.RASL.Syntax;
using Torrovio.Core.Shared;
using Torrovio.Core.ComponentServices;

namespace Torrovio.Autopilot.Design.Services
{
    [Service(typeof(IRaslAutomationHelperService), ServiceType.SolutionSpecific)]
    public class RaslAutomationHelperService : IRaslAutomationHelperService
    {
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IAutomationSyntaxCreator mAutomationSyntaxCreator;
        private readonly ISyntaxFormatter mSyntaxFormatter;
        private readonly IComponentDictionaryService mComponentDictionaryService;

        public RaslAutomationHelperService(IDesignerIndexService designerIndexService, IAutomationSyntaxCreator automationSyntaxCreator, ISyntaxFormatter syntaxFormatter, IComponentDictionaryService componentDictionaryService)
        {
            mDesignerIndexService = designerIndexService;
            mAutomationSyntaxCreator = automationSyntaxCreator;
            mSyntaxFormatter = syntaxFormatter;
            mComponentDictionaryService = componentDictionaryService;
        }

        /// <summary>
        /// Returns an empty string with automator null when the designer's data is not an
        /// automator. fileInfo is still set from the designer index lookup.
        /// </summary>
        public string GetRasl(ComponentIdentity automationId, out IAutomator automator, out FileInformation fileInfo)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            automator = null;

            fileInfo = mDesignerIndexService.GetDesigner(automationId.ToString());
            if (!(fileInfo.Data is IAutomator))
            {
                return string.Empty;
            }

            automator = (IAutomator)fileInfo.Data;

            var syntax = mAutomationSyntaxCreator.CreateSyntax((IDesignAutomationDocument)automator.AutomationDocument);
            // Formatting runs before ToString, so the returned text is the formatted form.
            mSyntaxFormatter.Format(syntax);

            return syntax.ToString();
        }

        /// <summary>
        /// Generates RASL and returns the set of raw RASL line numbers that correspond to
        /// the blocks selected in the OpenDesigner (identified by their PartIDs).
        /// Returns an empty set when nothing is selected.
        /// </summary>
        public string GetRasl(ComponentIdentity automationId, IEnumerable<int> selectedBlockPartIds, out SortedSet<int> selectedRaslLines)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }
            if (selectedBlockPartIds is null)
            {
                throw new ArgumentNullException(nameof(selectedBlockPartIds));
            }

            // Starts as an empty set, not null, for when nothing is selected or no selected block
            // has syntax. Being sorted, it keeps line numbers unique and ascending even when
            // blocks overlap.
            selectedRaslLines = [];

            var designComponent = mComponentDictionaryService.GetDesignComponent<IAutomator>(automationId, true);
            var doc = (IDesignAutomationDocument)designComponent.AutomationDocument;

            // The session keeps the link from each block to the syntax created for it, which the
            // line lookup below relies on.
            var syntax = mAutomationSyntaxCreator.CreateSyntax(doc, out ISyntaxCreationSession session);
            mSyntaxFormatter.Format(syntax);

            string raslText = syntax.ToString();
            // With no part IDs the text is returned at once and the session is not consulted.
            if (!selectedBlockPartIds.Any())
            {
                return raslText;
            }

            // Blocks are matched on PartID, and IDs with no block in the document are ignored.
            var partIdSet = new HashSet<int>(selectedBlockPartIds);

            // Iterate the selected blocks
            foreach (IConnectionBlock block in doc.GetBlocks().Where(b => partIdSet.Contains(b.PartID)))
            {
                var blockSyntax = session.GetSyntaxList(block, false);
                if (blockSyntax is null)
                {
                    continue;
                }

                // Add the raw RASL lines for the Block
                foreach (Syntax syn in blockSyntax)
                {
                    // A body container adds only its first line, so selecting it does not pull in
                    // the lines of its body. Other syntax adds its whole inclusive range:
                    // StartLine 10 and EndLine 12 add 10, 11 and 12.
                    if (syn is IBodyContainer)
                    {
                        selectedRaslLines.Add(syn.StartLine);
                    }
                    else
                    {
                        selectedRaslLines.UnionWith(Enumerable.Range(syn.StartLine, syn.EndLine - syn.StartLine + 1));
                    }
                }

                // If the selected block is a ToDo then it doesn't generate RASL and the user most likely wants the ToDo method, so find it by the As-alias on the RASL /method.
                if (block is IToDoMethodBlock method)
                {
                    var targetIdentifier = RaslMemberNameEncoder.Encode(((DynamicMethodInfo)method.Connectable.MemberInfo).AliasName);
                    var todo = session.GetCreatedToDoDeclarations().FirstOrDefault(d => d.Identifier.Value == targetIdentifier);
                    if (todo is not null)
                    {
                        selectedRaslLines.UnionWith(Enumerable.Range(todo.StartLine, todo.EndLine - todo.StartLine + 1));
                    }
                }
            }
            return raslText;
        }
    }
}
