/*
 * Turns a catch syntax node into designer blocks. In the usual path it adds a CatchHost block,
 * processes the guarded body, and then gives each handler its own fitting. The guarded body runs
 * from the host's default flow and each handler body runs from its fitting's out port. There is
 * one special case: a single KeyNotFoundException handler that directly follows a dictionary Get
 * block. That handler is folded into the Get block's exception event and no new block is made. The
 * session's LastUseKeyBlock is read and then cleared on every path through that check.
 */
using System.Linq;
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using RaltaRix.Reflection;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    [Service(typeof(ICatchSyntaxProcessor), ServiceType.Singleton, SupportedContainers.RaltaRixDesigner)]
    public class CatchSyntaxProcessor : BaseSyntaxProcessor<CatchSyntax>, ICatchSyntaxProcessor
    {
        public CatchSyntaxProcessor(IMemberService memberService)
            : base(memberService)
        {
        }

        protected internal override IConnectionBlock InternalProcessSyntax(CatchSyntax syntax)
        {
            // When a 'catch KeyNotFoundException' immediately follows a Dictionary Get[] call,
            // re-use the existing Get block rather than adding a CatchHost block.
            if (TryProcessKeyExceptionCatch(syntax))
                return null;

            IFlexFittingBlock block = (IFlexFittingBlock)Session.Designer.AddConnectableHost(typeof(CatchHost), true);
            Session.AddBlock(block, syntax);
            BlockLinkHelperService.CreateExecutionLink(Session.LastExecutingBlock, block, syntax);

            // The guarded body is processed before any handler, so its blocks chain from the host
            // as it stands after the execution link.
            SyntaxProcessorHelper.ProcessChildSyntax(syntax.Body);

            // a little mumbo jumbo to handle the behavior of blocks
            bool reuseDefaultFitting = true;
            // The first handler reuses an editable fitting the host already has, and each later
            // handler adds one. For example, three handlers on a host that starts with one
            // editable fitting end with three fittings, not four.
            IEditableFittingBlock editableOnFitting = ((IStandardConnectionBlock)block).GetBodyFittings().OfType<IEditableFittingBlock>().FirstOrDefault();
            foreach (OnSyntax onSyntax in syntax.OnHandlers)
            {
                // add a fitting if we already have one this helps to simulate the fitting always being created
                if (!reuseDefaultFitting || editableOnFitting == null)
                    block.AddNewFitting();
                reuseDefaultFitting = false;

                // Last() picks the fitting just added or, for the first handler, the reused one.
                IEditableFittingBlock editableFitting = (IEditableFittingBlock)((IStandardConnectionBlock)block).GetBodyFittings().OfType<IEditableFittingBlock>().Last();

                // Only a plain identifier exception type becomes the fitting's default value. Any
                // other form leaves the fitting unchanged.
                if (((onSyntax.ExceptionType as IdentifierSyntax)) != null)
                {
                    editableFitting.SetDefaultValue(((TokenSyntax)(onSyntax.ExceptionType as IdentifierSyntax)).Value);
                }
                
                Session.SetLastBlock(block);
                // Each handler body starts from its own fitting's out port, with this block as the
                // last block.
                Session.SetBlockExecutionOutPort(block, editableFitting.OutPort);

                SyntaxProcessorHelper.ProcessChildSyntax(onSyntax.Body);
            }
            
            // in order to prevent linking of execution when not appropriate, see TFS#47399
            Session.SetBlockExecutionOutPort(block, block.DefaultExecutionOutPort);
            // This block becomes the last block so that later statements chain from the catch
            // host.
            Session.SetLastBlock(block);
            return block;
        }

        /// <summary>
        /// Detects the 'catch (KeyNotFoundException)' pattern that immediately follows
        /// a Dictionary Get[] call and re-uses the existing Get block instead of adding a CatchHost.
        /// Returns true if the pattern was matched and the catch was absorbed.
        /// </summary>
        private bool TryProcessKeyExceptionCatch(CatchSyntax syntax)
        {
            // LastUseKeyBlock is only used when the catch comes straight after the Get block. If
            // any other executing block came in between, the pattern does not apply.
            var getBlock = Session.LastUseKeyBlock;
            if (getBlock == null)
                return false;

            // Ensure no other executing block has been added since the Get block
            if (getBlock != Session.LastExecutingBlock)
            {
                // Clearing it on each failed check means a stale Get block can never be matched by
                // a later catch.
                Session.LastUseKeyBlock = null;
                return false;
            }

            var onClauses = syntax.OnHandlers.ToArray();
            // The pattern needs exactly one handler. Zero handlers, or two or more, fall back to a
            // normal CatchHost.
            if (onClauses.Length != 1)
            {
                Session.LastUseKeyBlock = null;
                return false;
            }

            // Verify this is a KeyNotFoundException catch
            var exceptionTypeSyntax = onClauses[0].ExceptionType as IdentifierSyntax;
            // The exception type must be a plain identifier whose value is exactly this name. A
            // qualified or different name does not match.
            if (exceptionTypeSyntax == null || exceptionTypeSyntax.Value != "KeyNotFoundException")
            {
                Session.LastUseKeyBlock = null;
                return false;
            }

            Session.LastUseKeyBlock = null;

            getBlock.EnableKeyExceptionHandling();

            // If the Get block has no ExceptionThrown port, the handler body is not processed, but
            // the catch is still treated as absorbed.
            var exceptionPort = getBlock.GetPort("ExceptionThrown", System.Reflection.MemberTypes.Event, false, ComponentIdentity.Empty);
            if (exceptionPort != null)
            {
                Session.SetBlockExecutionOutPort(getBlock, exceptionPort);
                SyntaxProcessorHelper.ProcessChildSyntax(onClauses[0].Body);
                // The port is restored to the default after the handler so that the guarded body
                // below does not chain from the exception port.
                Session.SetBlockExecutionOutPort(getBlock, getBlock.DefaultExecutionOutPort);
            }

            Session.SetLastBlock(getBlock);
            // The guarded body is processed after the handler, from the Get block as the last
            // block.
            SyntaxProcessorHelper.ProcessChildSyntax(syntax.Body);

            return true;
        }
    }
}
