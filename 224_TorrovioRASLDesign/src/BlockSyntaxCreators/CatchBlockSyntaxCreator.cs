/*
 * Builds catch syntax for CatchHost blocks. Each exception fitting becomes an on clause whose type
 * comes from the fitting's dynamic property value on the host, and the children of its output are
 * generated into that clause. The children of the default output follow inside the catch body.
 */
using RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;
using System.Collections.Generic;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    using Syntax = Torrovio.RASL.Syntax.Syntax;

    [Service(typeof(ICatchBlockSyntaxCreator), ServiceType.Overlay, SupportedContainers.Repository)]
    public class CatchBlockSyntaxCreator : BaseBlockSyntaxCreator<CatchHost>, ICatchBlockSyntaxCreator
    {
        protected internal override Syntax InternalCreateBlockSyntax(IConnectionBlock block, BodySyntax bodySyntax)
        {
            ICatchBlock catchBlock = (ICatchBlock)block;

            IEnumerable<IFittingBlock> exceptionFittings = catchBlock.GetExceptionFittings();

            CatchSyntax catchSyntax = new CatchSyntax();
            bodySyntax.Add(catchSyntax, startNewLine: true);

            foreach (IFittingBlock fitting in exceptionFittings)
            {
                object value = (fitting.DefaultMemberInfo as global::RaltaRix.DynamicMembers.DynamicPropertyInfo)?.GetValue(catchBlock.Connectable, null);
                // A fitting whose member is not a dynamic property, or whose value is null,
                // produces a not-connected placeholder instead of a type identifier.
                Syntax exceptionTypeSyntax = value != null ? new IdentifierSyntax(value.ToString()) : new NotConnectedSyntax();

                var onSyntax = new OnSyntax(exceptionTypeSyntax, new BodySyntax());
                BlockSyntaxHelper.CreateChildSyntax(fitting.OutPort, onSyntax.Body);
                catchSyntax.Body.Add(onSyntax, startNewLine: true);
            }

            // The default output's children go inside the catch body, after all on clauses.
            BlockSyntaxHelper.CreateChildSyntax(block.DefaultExecutionOutPort, catchSyntax.Body);

            return catchSyntax;
        }
    }
}
