/*
 * Emits a wait-for-downloads statement for worker hosts whose type chain has a name starting with
 * the base host name. Its parameters are the block identifier, then the values of the
 * downloadStartTime and timeout fittings when present. Its body holds a Setup handler and one
 * handler per linked Result decision port, each filled by CreateChildSyntax. After the statement,
 * the blocks connected to the default execution out port are emitted into the enclosing body.
 */
namespace Torrovio.RASL.Design.BlockSyntaxCreators;

using System;
using System.Linq;
using RaltaRix;
using global::RaltaRix.Automation;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;


[Service( typeof( IWaitForDownloadsBlockSyntaxCreator ), ServiceType.LocalPerThread, SupportedContainers.TaskDef )]
public class WaitForDownloadsBlockSyntaxCreator : BaseBlockSyntaxCreator<ConnectableWorker>, IWaitForDownloadsBlockSyntaxCreator
{
	private readonly IBlockIdentifierResolutionService mBlockIdentifierResolutionService;
	/// <summary>
	/// Matching uses StartsWith, so a generic name such as "WaitForDownloadsHostBase`1" also
	/// matches.
	/// </summary>
	private const string WAIT_FOR_DOWNLOADS_HOST_NAME = "WaitForDownloadsHostBase";

	public WaitForDownloadsBlockSyntaxCreator( IBlockIdentifierResolutionService blockIdentifierResolutionService )
	{
		this.mBlockIdentifierResolutionService = blockIdentifierResolutionService;
	}

	/// <summary>
	/// Returns true, in line with InternalCreateBlockSyntax creating syntax for the connected child
	/// blocks itself.
	/// </summary>
	protected internal override bool HandlesChildProcessing => true;

	public override bool HandlesBlock( IConnectionBlock block )
	{
		if ( block == null )
			return false;

		return IsWaitForDownloadsHost( block.Connectable );
	}

	protected internal override Syntax InternalCreateBlockSyntax( IConnectionBlock block, BodySyntax bodySyntax )
	{
		IStandardConnectionBlock lStandardConnectionBlock = (IStandardConnectionBlock)block;
		string lIdentifier = this.mBlockIdentifierResolutionService.GetIdentifierName( block, this.Session.AutomationId );

		ParameterListSyntax lParameterListSyntax = new ParameterListSyntax();
		lParameterListSyntax.AddParameter( new IdentifierSyntax( lIdentifier ) );

		// The InPort of the fitting is read without a null check, so the "downloadStartTime" and
		// "timeout" fittings must exist.
		IFittingBlock lDownloadStartTimeFittingBlock = this.BlockSyntaxHelper.GetFitting( lStandardConnectionBlock, "downloadStartTime" );
		Syntax lDownloadStartTimeSyntax = this.BlockSyntaxHelper.GetAssignmentSyntax( lDownloadStartTimeFittingBlock.InPort );

		// Parameters are positional: when the start time is missing, the timeout becomes the
		// second parameter instead of the third.
		if ( lDownloadStartTimeSyntax != null )
			lParameterListSyntax.AddParameter( lDownloadStartTimeSyntax );

		IFittingBlock lTimeoutFittingBlock = this.BlockSyntaxHelper.GetFitting( lStandardConnectionBlock, "timeout" );
		Syntax lTimeoutSyntax = this.BlockSyntaxHelper.GetAssignmentSyntax( lTimeoutFittingBlock.InPort );

		if ( lTimeoutSyntax != null )
			lParameterListSyntax.AddParameter( lTimeoutSyntax );

		WaitForDownloadsSyntax lWaitForDownloadsSyntax = new WaitForDownloadsSyntax( lParameterListSyntax, new BodySyntax() );
		bodySyntax.Add( lWaitForDownloadsSyntax, 1, true );

		IFittingBlock lSetupFittingBlock = this.BlockSyntaxHelper.GetFitting( lStandardConnectionBlock, "Setup" );

		// A Setup handler is only emitted when the fitting exists and has outgoing links.
		if ( lSetupFittingBlock?.OutPort != null && lSetupFittingBlock.OutPort.OutgoingLinks.Any() )
		{
			EventHandlerSyntax lSetupEventHandlerSyntax = new EventHandlerSyntax( "Setup" );
			lWaitForDownloadsSyntax.Body.Add( lSetupEventHandlerSyntax, 1, true );
			this.BlockSyntaxHelper.CreateChildSyntax( lSetupFittingBlock.OutPort, lSetupEventHandlerSyntax.Body );
			lSetupEventHandlerSyntax.Body.AddNewLine();
		}

		IFittingBlock lResultFittingBlock = this.BlockSyntaxHelper.GetFitting( lStandardConnectionBlock, "Result" );

		if ( lResultFittingBlock != null )
		{
			// Each handler is named by its decision value, and decisions without links are left
			// out.
			foreach ( IDecisionEventPort decisionEventPort in lResultFittingBlock.GetDecisionPorts() )
			{
				if ( decisionEventPort.OutgoingLinks.Any() )
				{
					EventHandlerSyntax lEventHandlerSyntax = new EventHandlerSyntax( decisionEventPort.DecisionValue );
					lWaitForDownloadsSyntax.Body.Add( lEventHandlerSyntax, 1, true );
					this.BlockSyntaxHelper.CreateChildSyntax( decisionEventPort, lEventHandlerSyntax.Body );
					lEventHandlerSyntax.Body.AddNewLine();
				}
			}
		}

		// The blocks that follow go into the outer body, after the wait statement, not into its
		// handlers.
		this.BlockSyntaxHelper.CreateChildSyntax( block.DefaultExecutionOutPort, bodySyntax );
		return lWaitForDownloadsSyntax;
	}

	/// <summary>
	/// Walks from the runtime type through each base type, so a subclass of a matching host also
	/// matches.
	/// </summary>
	private static bool IsWaitForDownloadsHost( IConnectableHost? connectable )
	{
		if ( connectable == null )
			return false;

		Type? lType = connectable.GetType();

		while ( lType != null )
		{
			if ( lType.Name.StartsWith( WAIT_FOR_DOWNLOADS_HOST_NAME ) )
				return true;

			lType = lType.BaseType;
		}

		return false;
	}
}
