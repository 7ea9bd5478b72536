/*
 * Builds the branches of a decision on an existing or newly created block. The single parameter is
 * resolved to a connection block and a fitting name, either from a property identifier or from a
 * method reference. Each case name is then matched to an out port, taken from that fitting's
 * decision ports or, for "Exit", from the block's header fittings. Every case body whose port is
 * found is processed from that port with the block as the last block. The out-port override is
 * cleared afterwards. Existing blocks are searched newest first, so a later block for the same
 * component and member is chosen over an earlier one.
 */
using System;
using System.Linq;
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;
using RaltaRix;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    using Syntax = Torrovio.RASL.Syntax.Syntax;

    [Service(typeof(IDecisionSyntaxProcessor), ServiceType.Singleton, SupportedContainers.RaltaRixDesigner)]
    public class DecisionSyntaxProcessor : BaseSyntaxProcessor<DecisionSyntax>, IDecisionSyntaxProcessor
    {
        public DecisionSyntaxProcessor(IMemberService memberService)
            : base(memberService)
        {
        }

        
        protected internal override IConnectionBlock InternalProcessSyntax(DecisionSyntax syntax)
        {
            // A decision needs exactly one parameter. Zero or several parameters throw before any
            // block is touched.
            if (syntax.ParameterList.Parameters.Count() != 1)
                throw new ApplicationException("Unexpected number of parameters");

            var inputSyntax = syntax.ParameterList.Parameters.First();
            string fittingName;
            IStandardConnectionBlock block = GetBlock(inputSyntax, out fittingName);
            // If no block resolves, the whole decision produces nothing, and none of its case
            // bodies are processed.
            if (block == null)
                return null;

            string[] splits = fittingName.Split('.');
            // Only the last dot segment names the fitting: "a.b.Result" gives "Result".
            fittingName = splits[splits.Length - 1];
            IFittingBlock fitting = null;
            bool isExit = false;
            // "Exit" has no fitting of its own. Its cases match header fittings by display name
            // instead.
            if (fittingName == "Exit")
                isExit = true;
            else
            {
                fitting = FittingHelperService.GetFitting(block, fittingName);
                if (fitting == null)
                    return null;
            }
          
            foreach (CaseSyntax caseSyntax in syntax.Cases)
            {
                IConnectionPort port = isExit 
                    ? block.GetHeaderFittings().FirstOrDefault(f => f != null && f.DisplayName == ((TokenSyntax)caseSyntax.Identifier).Value)?.OutPort
                    : ((IFittingBlock)fitting).GetDecisionPort(((TokenSyntax)caseSyntax.Identifier).Value);

                // A case whose name matches no port is skipped, and its body is never processed.
                if (port == null)
                    continue;

                Session.SetBlockExecutionOutPort(block, port);
                Session.SetLastBlock(block);
                SyntaxProcessorHelper.ProcessChildSyntax(caseSyntax.Body);
            }

            // Only the port override is cleared here, so the last block stays as set by the final
            // matched case body.
            Session.SetBlockExecutionOutPort(block, null);

            return block;
        }
        
        /// <summary>
        /// Identifiers resolve as property blocks and invoke references resolve as method blocks.
        /// Any other parameter form throws a RaslException.
        /// </summary>
        private IStandardConnectionBlock GetBlock(Syntax inputSyntax, out string fittingName)
        {
            var inputIdentifier = inputSyntax as IdentifierSyntax;
            if (inputIdentifier != null)
                return GetPropertyBlock(inputIdentifier, out fittingName);

            var inputMethod = inputSyntax as InvokeReferenceSyntax;
            if (inputMethod != null)
                return GetMethodBlock(inputMethod, out fittingName);

            throw new RaslException("Unexpected parameter type", inputSyntax);
        }
        
        private IStandardConnectionBlock GetMethodBlock(InvokeReferenceSyntax invokeReferenceSyntax, out string fittingName)
        {
            ComponentIdentity compId;
            string memberName;
            SyntaxIdentifierResolutionService.ParseIdentifier(invokeReferenceSyntax.Identifier, out compId, out memberName);
            // The fitting name comes from the reference's parameter identifier, not from the
            // member name.
            fittingName = ((TokenSyntax)invokeReferenceSyntax.ParameterIdentifier).Value;

            // A set of logic to see if method is defined in header
            var methodBlocks = Session.GetBlocks().OfType<MethodBlock>();
            // LastOrDefault picks the most recently added method block whose instance id matches
            // and whose member name or alias equals the parsed member name.
            IStandardConnectionBlock blockOrigin = methodBlocks.LastOrDefault(b =>
                                                                              {
                                                                                if (b.Connectable.InstanceUniqueId == compId)
                                                                                {
                                                                                    return b.Connectable.MemberInfo.Name == memberName ||
                                                                                           (b.Connectable.MemberInfo is IMutableMember mutableMember && mutableMember.AliasName == memberName);
                                                                                }

                                                                                return false;
                                                                              });

            // if this is true, then the method is calling another method on itself
            if (blockOrigin == null)
                blockOrigin = methodBlocks.LastOrDefault(b => b.ConnectableUniqueId == compId);

            // As a last resort, a blue-dot reference in the syntax text supplies the connectable
            // id to match.
            if (blockOrigin == null && BlueDotService.IsBlueDotReference(invokeReferenceSyntax.ToString(), out ComponentIdentity connectableId))
            {
                blockOrigin = methodBlocks.LastOrDefault(b => b.ConnectableUniqueId == connectableId);
            }

            return blockOrigin;
        }

        private IStandardConnectionBlock GetPropertyBlock(IdentifierSyntax identifierSyntax, out string fittingName)
        {
            ComponentIdentity compId;
            bool resolvesAsIdentifier = SyntaxIdentifierResolutionService.ParseIdentifier(identifierSyntax, out compId, out string memberName);
            fittingName = memberName;

            // When parsing fails, the identifier is looked up directly as a block reference in the
            // session. The fitting name is then the last dot segment of the token.
            if (!resolvesAsIdentifier)
            {
                // try block reference with something like 'foo[bar]'
                var inputBlock = Session.GetBlock(identifierSyntax);
                if (inputBlock is IStandardConnectionBlock connectionBlock)
                {
                    string[] splits = ((TokenSyntax)identifierSyntax).Value.Split('.');
                    fittingName = splits[splits.Length - 1];
                    return connectionBlock;
                }

                return null;
            }

            // look to see if block already there so we can find the property block and link to it
            var blocks = Session.GetBlocks().OfType<IStandardConnectionBlock>().Where(b => b.Connectable.InstanceUniqueId == compId);
            // Reversing the list makes the newest block for this component win. Its member name or
            // alias must match.
            foreach (IStandardConnectionBlock block in blocks.Reverse())
            {
                foreach (var member in block.Connectable.MemberInfos)
                {
                    if (member.Name == memberName)
                        return block;

                    if (member is IMutableMember mutableMember && mutableMember.AliasName == memberName)
                        return block;
                }
            }

            // When no block exists yet, processing the identifier creates one. That block is
            // linked after the last executing block or, if there is none, after the nearest
            // ancestor block.
            var childBlock = (IStandardConnectionBlock)SyntaxProcessorHelper.ProcessChildSyntax(identifierSyntax);
            IConnectionBlock lastBlock = Session.LastExecutingBlock ?? GetNearestAncestorBlock(identifierSyntax);
            if (lastBlock != null)
                BlockLinkHelperService.CreateExecutionLink(lastBlock, childBlock, identifierSyntax);
            return childBlock;
        }
    }
}
