/*
 * Decides whether a method's Result port can be inlined as a direct reference in the block that
 * consumes it, and detaches a method invocation from its parent syntax so it can be placed there.
 * ShouldDirectlyReference inspects the link graph, while RetrieveAndRemoveSyntax edits the syntax
 * tree in place.
 */
using System.Linq;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;

using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.Services
{
    [Service(typeof(IMethodReferenceResolutionService), ServiceType.Design, SupportedContainers.RaltaRix | SupportedContainers.Studio)]
    public class MethodReferenceResolutionService : IMethodReferenceResolutionService
    {
        /// <summary>
        /// True only when the port is a method's Result output feeding exactly one data link into a
        /// block whose connectable is not a ConnectableTypeProxy, and the block is not an execution
        /// step with an unconnected default out port.
        /// </summary>
        public bool ShouldDirectlyReference(IConnectionPort fromPort)
        {
            IConnectionBlock fromBlock = fromPort.ConnectionBlock;

            // Make sure we are the Result of a method otherwise we don't want to directly reference it
            if (!(fromBlock is IExpressionBlock)
                && fromPort.FittingBlock?.ActualText != "Result")
                return false;

            // Expression blocks are recognised by the port's MemberName, other blocks by the
            // fitting's text.
            if (fromBlock is IExpressionBlock && fromPort.MemberName != "Result")
                return false;

            // Prevent direct reference if we are an operation or if we are referenced as a operation
            if (fromBlock.OutgoingLinks.Any(l => l.IsExecutionLink))
            {
                var execOutPort = fromBlock.DefaultExecutionOutPort;
                if (execOutPort != null && !execOutPort.Connected)
                    return false;
            }

            // Are we referenced directly by something else, we don't want to create a chain of references
            var dataLinks = fromPort.OutgoingLinks.Where(l => l.IsDataLink);
            // Zero links or several links both keep the method as a separate statement.
            if (dataLinks.Count() != 1)
                return false;

            // Check to ensure we are not a semicolon reference
            if (dataLinks.FirstOrDefault().ToBlock.Connectable is ConnectableTypeProxy)
                return false;

            return true;
        }

        /// <summary>
        /// inputSyntax must have a parent and end with its semicolon token, and the cast throws if
        /// it is not a MethodInvokeSyntax. Trivia directly before the node is removed one item at a
        /// time, until a non-trivia sibling or the start of the list is reached; then the node
        /// itself is removed.
        /// </summary>
        public MethodInvokeSyntax RetrieveAndRemoveSyntax(SyntaxNode inputSyntax)
        {
            //  Remove surrounding trivia
            while (inputSyntax.Parent.SyntaxParts.IndexOf(inputSyntax) > 0
                && inputSyntax.Parent.SyntaxParts[inputSyntax.Parent.SyntaxParts.IndexOf(inputSyntax) - 1] is SyntaxTrivia)
            {
                inputSyntax.Parent.SyntaxParts.RemoveAt(inputSyntax.Parent.SyntaxParts.IndexOf(inputSyntax) - 1);
            }
            inputSyntax.Parent.SyntaxParts.Remove(inputSyntax);

            //  Remove semicolon
            SemiColonToken semiColon = inputSyntax.SyntaxParts.Last() as SemiColonToken;
            if (inputSyntax != null)
                inputSyntax.SyntaxParts.Remove(semiColon);

            return (MethodInvokeSyntax)inputSyntax;
        }
    }
}
