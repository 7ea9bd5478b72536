/*
 * Turns a RASL assignment into designer blocks: it finds or creates the block that receives the
 * value, wires the right-hand side into the named member, and links execution into that block. The
 * left side is resolved through a fixed order of attempts: blue-dot properties, event-data
 * members, args-style names, then ordinary or parameter identifiers. The services it uses come
 * from the base class and are set in Initialize, so processing must come after that call.
 */
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;
using RaltaRix.Automation.Design;
using RaltaRix.Design;
using RaltaRix.Reflection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Torrovio.RASL.Design.SyntaxProcessors {
    /// <summary>
    /// Provides syntax processing logic for AssignmentSyntax
    /// </summary>
    [Service(typeof(IAssignmentProcessor), ServiceType.New, SupportedContainers.Design)]
    public class AssignmentProcessor : BaseSyntaxProcessor<AssignmentSyntax>, IAssignmentProcessor {
        #region Constructors

        /// <summary>
        /// Creates am AssignmentProcessor object
        /// </summary>
        /// <param name="memberService">The member service used to resolve members</param>
        public AssignmentProcessor(IMemberService memberService) : base(memberService) { }

        #endregion

        #region Methods

        /// <summary>
        /// The target block and member name must be known before the right side is wired in.
        /// Combining runs after the execution link is made, so the link targets the original block
        /// while the caller receives the combined block.
        /// </summary>
        protected internal override IConnectionBlock InternalProcessSyntax(AssignmentSyntax assignmentSyntax) {
            IConnectionBlock assignToBlock = this.CreateOrGetAssignToBlock(assignmentSyntax, out string assignToMemberName, out bool isEventDataTarget);
            IConnectionBlock exitBlock =
                this.SyntaxProcessorHelper.ProcessDataAssignment(assignToBlock, assignToMemberName, assignmentSyntax.Right, true);

            // An event-data target is the event block itself, which is already in the flow, so no
            // execution link is drawn to it. Otherwise the link comes from the last executing
            // block, or, at the start of a body, from the nearest ancestor syntax that has a
            // block.
            if (!isEventDataTarget) {
                BlockLinkHelperService.CreateExecutionLink(
                    this.Session.LastExecutingBlock ?? this.GetNearestAncestorBlock(assignmentSyntax),
                    assignToBlock,
                    assignmentSyntax);
            }

            if (this.BlockLinkHelperService.TryCombineProperty(assignToBlock, out IConnectionBlock combinedBlock)) {
                assignToBlock = combinedBlock;
            }

            // Right-hand comments are processed only when the data assignment returned an exit
            // block, and they are then bound to that block's part ID.
            if (exitBlock != null) {
                IEnumerable<CommentBlockSyntax> rightHandSideComments = assignmentSyntax.GetRightHandSideComments();
                foreach (CommentBlockSyntax commentBlockSyntax in rightHandSideComments) {
                    this.SyntaxProcessorHelper.ProcessChildSyntax(commentBlockSyntax);
                }
                this.SyntaxProcessorHelper.ProcessComments(exitBlock.PartID);
            }

            return assignToBlock;
        }

        private IConnectionBlock CreateOrGetAssignToBlock(AssignmentSyntax assignmentSyntax, out string assignToMemberName, out bool isEventDataTarget) {
            isEventDataTarget = false;

            if (assignmentSyntax.Left is IdentifierSyntax leftIdentifierSyntax) {
                SyntaxIdentifierResolutionService.ParseIdentifier(
                    leftIdentifierSyntax,
                    out _,
                    out string memberText,
                    out IComponent comp);

                // A blue-dot property match comes before every other form and creates a new block
                // from the dot's port, using the resolved member's own name.
                if (!string.IsNullOrWhiteSpace(memberText) &&
                    this.BlueDotService.TryResolveBlueDotMember(memberText, MemberTypes.Property, out IConnectionPort targetConnectionPort, out MemberInfo targetMemberInfo)) {
                    assignToMemberName = targetMemberInfo.Name;
                    return this.Session.Designer.AddBlockFromBlueDot(targetConnectionPort, targetMemberInfo);
                }

                // Handles "Event.Member" on a resolved component, e.g. "Clicked.Handled"; the
                // identifier is then processed to get the target block.
                if (TryGetEventDataMemberName(comp, memberText, out assignToMemberName)) {
                    isEventDataTarget = true;
                    return this.SyntaxProcessorHelper.ProcessChildSyntax(leftIdentifierSyntax);
                }

                // Some samples author event-data assignments using args.* instead of EventArgs.*.
                // Map that to the current event-data block/member and avoid creating a bogus top-level block for "args".
                if (comp == null && !string.IsNullOrWhiteSpace(memberText) && !memberText.Contains('.')) {
                    // A bare name such as "Cancel" is first looked up among the ports of enclosing
                    // event handlers.
                    IConnectionBlock eventBlock = TryGetEventParameterBlock(leftIdentifierSyntax, memberText);
                    if (eventBlock != null) {
                        assignToMemberName = memberText;
                        isEventDataTarget = true;
                        return eventBlock;
                    }
                }

                // E.g. "args.Cancel" yields "Cancel", which must match a port of an enclosing
                // event handler; the prefix check is case-sensitive.
                if (comp == null && leftIdentifierSyntax.Value.StartsWith("args.", StringComparison.Ordinal)) {
                    string argsMemberName = leftIdentifierSyntax.Value.Substring("args.".Length);
                    if (!string.IsNullOrWhiteSpace(argsMemberName)) {
                        IConnectionBlock eventBlock = TryGetEventParameterBlock(leftIdentifierSyntax, argsMemberName);
                        if (eventBlock != null) {
                            assignToMemberName = argsMemberName;
                            isEventDataTarget = true;
                            return eventBlock;
                        }
                    }
                }

                // IsSubProperty sets a provisional member name, which is kept only when no block
                // is produced; a produced block replaces it with the full member text.
                SyntaxIdentifierResolutionService.IsSubProperty(comp, memberText, out _, out _, out assignToMemberName);
                IConnectionBlock assignToBlock = this.SyntaxProcessorHelper.ProcessChildSyntax(leftIdentifierSyntax);
                if (assignToBlock != null) {
                    assignToMemberName = memberText;
                }

                return assignToBlock;
            }

            if (assignmentSyntax.Left is ParameterIdentifierSyntax parameterIdentifierSyntax) {
                return SyntaxIdentifierResolutionService.GetParameterIdentifierBlock(parameterIdentifierSyntax, out assignToMemberName);
            }

            throw new ApplicationException("Unexpected left syntax");
        }

        /// <summary>
        /// Only dotted text on a resolved component qualifies, and the first segment must name an
        /// event of that component; e.g. "A.B.C" gives "B.C" when A is an event.
        /// </summary>
        private bool TryGetEventDataMemberName(IComponent comp, string memberText, out string dataMemberName) {
            dataMemberName = null;

            if (comp == null || string.IsNullOrWhiteSpace(memberText) || !memberText.Contains('.')) {
                return false;
            }

            string[] memberParts = memberText.Split('.');
            EventInfo eventInfo = MemberService.GetEvent(memberParts[0], comp);
            if (eventInfo == null) {
                return false;
            }

            dataMemberName = string.Join(".", memberParts.Skip(1));
            return true;
        }

        /// <summary>
        /// Walks up from the parent, not from the syntax itself, and returns the nearest enclosing
        /// event handler whose block has a port with exactly this member name (case-sensitive).
        /// Handlers without a session block are skipped, and null means no match.
        /// </summary>
        private IConnectionBlock TryGetEventParameterBlock(Torrovio.RASL.Syntax.Syntax syntax, string memberName) {
            Torrovio.RASL.Syntax.Syntax currentSyntax = syntax;

            while (currentSyntax.Parent != null) {
                currentSyntax = currentSyntax.Parent;

                if (!(currentSyntax is EventHandlerSyntax)) {
                    continue;
                }

                IConnectionBlock eventBlock = this.Session.GetBlock(currentSyntax);
                if (eventBlock == null) {
                    continue;
                }

                foreach (IConnectionPort connectionPort in eventBlock.GetPorts()) {
                    if (connectionPort.MemberName == memberName) {
                        return eventBlock;
                    }
                }
            }

            return null;
        }

        #endregion
    }
}
