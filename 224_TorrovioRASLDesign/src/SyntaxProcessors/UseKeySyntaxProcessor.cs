/*
 * Handles useKey statements. Each one with a non-blank target is recorded as pending in the
 * session, but the target's block is built only for the last useKey in a run of adjacent useKeys
 * for the same target. Targets are compared by their ToString text, ordinally. A missing or blank
 * target returns null and records nothing.
 */
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

using RaltaRix;
using RaltaRix.Automation.Design;
using RaltaRix.Reflection;

namespace Torrovio.RASL.Design.SyntaxProcessors {

    [ServiceAttribute(typeof(IUseKeySyntaxProcessor), ServiceType.Singleton, SupportedContainers.Automation)]
    public class UseKeySyntaxProcessor : BaseSyntaxProcessor<UseKeySyntax>, IUseKeySyntaxProcessor {

        public UseKeySyntaxProcessor(IMemberService memberService) : base(memberService) { }

        protected internal override IConnectionBlock InternalProcessSyntax(UseKeySyntax syntax) {

            var identifier = syntax.TargetSyntax?.ToString();
            if (string.IsNullOrWhiteSpace(identifier)) {
                return null;
            }

            // Record this useKey so that subsequent syntax can check if the target property
            // is expanded beyond its KeyValue.
            Session.RegisterPendingUseKey(identifier!, syntax);

            // If there is another useKey for the same target next in this body, skip the
            // block creation — the last useKey for a given target acts as the terminal.
            if (HasSubsequentSameTargetUseKey(syntax, identifier!)) {
                return null;
            }

            return this.SyntaxProcessorHelper.ProcessChildSyntax(syntax.TargetSyntax);
        }

        /// <summary>
        /// Looks only at the first significant part after current, skipping trivia, tokens and
        /// comment blocks. Given "useKey a; useKey a;", the first returns true and the second
        /// returns false. Returns false when the parent is not a body.
        /// </summary>
        private static bool HasSubsequentSameTargetUseKey(UseKeySyntax current, string targetIdentifier) {
            if (current.Parent is not BodySyntax body) {
                return false;
            }

            bool sawCurrent = false;
            foreach (var part in body.SyntaxParts) {
                if (part is SyntaxTrivia || part is TokenSyntax || part is CommentBlockSyntax) {
                    continue;
                }
                if (ReferenceEquals(part, current)) {
                    sawCurrent = true;
                    continue;
                }
                if (!sawCurrent) {
                    continue;
                }
                if (part is UseKeySyntax subsequent && string.Equals(subsequent.TargetSyntax?.ToString(), targetIdentifier, System.StringComparison.Ordinal)) {
                    return true;
                }
                break;
            }
            return false;
        }
    }
}
