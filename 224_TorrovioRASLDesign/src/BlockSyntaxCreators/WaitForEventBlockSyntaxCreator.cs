/*
 * For WaitForEventBlock instances, emits a WaitOn statement whose parameters are the block
 * identifier and, when present, the Timeout input value. Setup and Timeout handlers are added to
 * its body only when their output ports have links. The default execution chain is not continued
 * here.
 */
namespace Torrovio.RASL.Design.BlockSyntaxCreators;

using System.Linq;
using RaltaRix;
using global::RaltaRix.Automation;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;


[Service( typeof( IWaitForEventBlockSyntaxCreator ), ServiceType.LocalPerThread, SupportedContainers.TaskDef )]
public class WaitForEventBlockSyntaxCreator : BaseBlockSyntaxCreator<WaitForEvent>, IWaitForEventBlockSyntaxCreator
{
	private readonly IBlockIdentifierResolutionService mBlockIdentifierResolutionService;

	public WaitForEventBlockSyntaxCreator( IBlockIdentifierResolutionService blockIdentifierResolutionService )
	{
		this.mBlockIdentifierResolutionService = blockIdentifierResolutionService;
	}

	public override bool HandlesBlock( IConnectionBlock block )
	{
		// Support is decided by the block's own type, not by its connectable.
		return block is WaitForEventBlock;
	}

	protected internal override Syntax InternalCreateBlockSyntax( IConnectionBlock block, BodySyntax bodySyntax )
	{
		IStandardConnectionBlock lStandardConnectionBlock = (IStandardConnectionBlock)block;
		string lIdentifier = this.mBlockIdentifierResolutionService.GetIdentifierName( block, this.Session.AutomationId );

		ParameterListSyntax lParameterListSyntax = new ParameterListSyntax();
		lParameterListSyntax.AddParameter( new IdentifierSyntax( lIdentifier ) );

		// The Timeout fitting serves twice: its input gives a parameter and its output gives a
		// handler.
		IFittingBlock lTimeoutFittingBlock = this.BlockSyntaxHelper.GetFitting( lStandardConnectionBlock, "Timeout" );
		Syntax lTimeoutSyntax = this.BlockSyntaxHelper.GetAssignmentSyntax( lTimeoutFittingBlock.InPort );

		if ( lTimeoutSyntax != null )
			lParameterListSyntax.AddParameter( lTimeoutSyntax );

		WaitOnSyntax lWaitOnSyntax = new WaitOnSyntax( lParameterListSyntax, new BodySyntax() );
		bodySyntax.Add( lWaitOnSyntax, 1, true );

		IFittingBlock lSetupFittingBlock = this.BlockSyntaxHelper.GetFitting( lStandardConnectionBlock, "Setup" );

		// The Setup fitting and its OutPort are used without null checks, so both must exist.
		if ( lSetupFittingBlock.OutPort.OutgoingLinks.Any() )
		{
			EventHandlerSyntax lSetupEventHandlerSyntax = new EventHandlerSyntax( "Setup" );
			lWaitOnSyntax.Body.Add( lSetupEventHandlerSyntax, 1, true );
			this.BlockSyntaxHelper.CreateChildSyntax( lSetupFittingBlock.OutPort, lSetupEventHandlerSyntax.Body );
			lSetupEventHandlerSyntax.Body.AddNewLine();
		}

		lTimeoutFittingBlock = this.BlockSyntaxHelper.GetFitting( lStandardConnectionBlock, "Timeout" );

		// A Timeout handler is emitted only when the Timeout output is linked; otherwise the body
		// has no Timeout handler.
		if ( lTimeoutFittingBlock.OutPort.OutgoingLinks.Any() )
		{
			EventHandlerSyntax lTimeoutEventHandlerSyntax = new EventHandlerSyntax( "Timeout" );
			lWaitOnSyntax.Body.Add( lTimeoutEventHandlerSyntax, 1, true );
			this.BlockSyntaxHelper.CreateChildSyntax( lTimeoutFittingBlock.OutPort, lTimeoutEventHandlerSyntax.Body );
			lTimeoutEventHandlerSyntax.Body.AddNewLine();
		}

		return lWaitOnSyntax;
	}
}
