/*
 * Turns a WaitForDownloads syntax node into a designer block. It resolves the method identifier to
 * a component and method, creates a component block, assigns the optional start-time and timeout
 * inputs, and links the block after the previous one in the execution chain. It then processes
 * each out-event handler body with the block's matching port as the session's current execution
 * out port. The session's last block and out port are shared with child processors, so they are
 * reset to this block around every handler.
 */
using System.Linq;
using Torrovio.RASL;
using Torrovio.RASL.Design;
using Torrovio.RASL.Syntax;
using RaltaRix.Controls;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
	[Torrovio.RaltaRix.Service(typeof(IWaitForDownloadsSyntaxProcessor), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.Studio)]
	public class WaitForDownloadsSyntaxProcessor : BaseSyntaxProcessor<Torrovio.RASL.Syntax.WaitForDownloadsSyntax>, IWaitForDownloadsSyntaxProcessor
	{
		public WaitForDownloadsSyntaxProcessor( global::RaltaRix.Reflection.IMemberService memberService )
			: base( memberService )
		{
		}

		protected internal override global::RaltaRix.Automation.Design.IConnectionBlock InternalProcessSyntax( Torrovio.RASL.Syntax.WaitForDownloadsSyntax syntax )
		{
			if ( syntax.MethodIdentifier == null )
				throw new System.ApplicationException( "Method identifier not found." );

			string methodName;
			System.ComponentModel.IComponent component;
			global::RaltaRix.Design.ComponentIdentity componentId;
			// ParseIdentifier supplies both the component and the method name; if parsing fails,
			// the raw identifier text is included in the error.
			if ( false == this.SyntaxIdentifierResolutionService.ParseIdentifier( syntax.MethodIdentifier, out componentId, out methodName, out component ) )
				throw new System.ApplicationException( "Could not parse identifier: " + syntax.MethodIdentifier.Value );

			// When several methods share the name, only the first one returned is used.
			var mi = MemberService.GetMethod( methodName, component ).FirstOrDefault();
			if ( mi == null )
				throw new System.ApplicationException( string.Format( "Method '{0}' not found.", methodName ) );

			var block = Session.Designer.CreateComponentBlock( component, mi );
			if ( block == null )
				throw new System.ApplicationException( "Failed to create block for '" + syntax.MethodIdentifier.Value + "'." );

			Session.AddBlock( block, syntax );

			// Each input is optional; when its syntax is absent, no assignment is made for that
			// parameter name.
			if ( syntax.DownloadStartTimeSyntax != null )
				this.SyntaxProcessorHelper.ProcessDataAssignment( block, "downloadStartTime", syntax.DownloadStartTimeSyntax, false );

			if ( syntax.TimeoutSyntax != null )
				this.SyntaxProcessorHelper.ProcessDataAssignment( block, "timeout", syntax.TimeoutSyntax, false );

			// If the session has no last executing block yet, the block is linked from the nearest
			// ancestor block of this syntax instead.
			var lb = Session.LastExecutingBlock ?? GetNearestAncestorBlock( syntax );
			BlockLinkHelperService.CreateExecutionLink( lb, block, syntax );
			Session.SetLastBlock( block );

			foreach ( Torrovio.RASL.Syntax.EventHandlerSyntax outEvent in syntax.OutEvents )
			{
				// Processing an earlier handler body moves the session's last block, so it is
				// restored here so that each handler body chains from this block.
				Session.SetLastBlock( block );
				// The cast throws if the created block is not an IStandardConnectionBlock.
				var port = GetOutEventPort( (global::RaltaRix.Automation.Design.IStandardConnectionBlock)block, outEvent.EventName );
				if ( port == null )
					throw new System.ApplicationException( string.Format( "Event '{0}' not found on block '{1}'.", outEvent.EventName, syntax.MethodIdentifier.Value ) );

				Session.SetBlockExecutionOutPort( block, port );

				this.SyntaxProcessorHelper.ProcessChildSyntax( outEvent.Body );
			}

			// Clearing the out port and resetting the last block leaves the next statement
			// attached to this block rather than to the last handler's port.
			Session.SetBlockExecutionOutPort( block, null );
			Session.SetLastBlock( block );
			return block;
		}

		/// <summary>
		/// Looks first for a fitting named after the event that has an out port, then for a
		/// decision port of that name on the "Result" fitting. It returns null if neither exists,
		/// and the caller turns that null into an error.
		/// </summary>
		private global::RaltaRix.Automation.Design.IConnectionPort GetOutEventPort( global::RaltaRix.Automation.Design.IStandardConnectionBlock block, string eventName )
		{
			var fitting = FittingHelperService.GetFitting( block, eventName );
			if ( fitting?.OutPort != null )
				return fitting.OutPort;

			var resultFitting = FittingHelperService.GetFitting( block, "Result" );
			return resultFitting?.GetDecisionPort( eventName );
		}
	}
}
