/*
 * Turns a WaitOn syntax node into a wait-for-event block. The event identifier is first tried as a
 * static type member; if that fails, it is parsed as a component event. The block is registered,
 * given an optional Timeout input, and linked after the session's last executing block. Its Setup
 * and Timeout handler bodies are then processed from their own fittings. Finally the session's out
 * port is left on the Fired fitting, so whatever follows the wait continues from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Automation.Design;
using RaltaRix.Controls.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
	[Torrovio.RaltaRix.Service(typeof(IWaitOnSyntaxProcessor), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.Studio)]
	public class WaitOnSyntaxProcessor : BaseSyntaxProcessor<Torrovio.RASL.Syntax.WaitOnSyntax>, IWaitOnSyntaxProcessor
	{
		#region Fields
		/// <summary>
		/// Tried before component lookup, so an identifier that resolves as a static event never
		/// reaches ParseIdentifier.
		/// </summary>
		private readonly Torrovio.RASL.Design.Services.IStaticMemberResolutionService mStaticMemberResolutionService;
		#endregion

		public WaitOnSyntaxProcessor(
			IMemberService memberService,
			Torrovio.RASL.Design.Services.IStaticMemberResolutionService staticMemberResolutionService )
			: base( memberService )
		{
			mStaticMemberResolutionService = staticMemberResolutionService;
		}

		protected internal override global::RaltaRix.Automation.Design.IConnectionBlock InternalProcessSyntax( Torrovio.RASL.Syntax.WaitOnSyntax syntax )
		{
			if ( syntax.EventIdentifier == null )
				throw new System.ApplicationException( "Event identifier not found." );

			var waitForEventBlock = CreateWaitForEventBlock( syntax );
			Session.AddBlock( waitForEventBlock, syntax );

			if ( syntax.TimeoutSyntax != null )
			{
				this.SyntaxProcessorHelper.ProcessDataAssignment(
					waitForEventBlock,
					"Timeout",
					syntax.TimeoutSyntax,
					false );
			}

			// The wait block is linked from whatever block the session last executed, with no
			// ancestor fallback.
			BlockLinkHelperService.CreateExecutionLink(
				Session.LastExecutingBlock,
				waitForEventBlock,
				syntax );

			Session.SetLastBlock( waitForEventBlock );

			// Setup runs before Timeout. Each call returns the last block to the wait block, so
			// Timeout's body does not chain from the end of Setup's body.
			ProcessEventHandler( waitForEventBlock, syntax.SetupEventHandler, "Setup" );
			ProcessEventHandler( waitForEventBlock, syntax.TimeoutEventHandler, "Timeout" );

			var firedFitting = FittingHelperService.GetFitting( waitForEventBlock, "Fired" );
			// Unlike the handler ports, the Fired port stays selected after return, so the next
			// statement in the enclosing body attaches to Fired.
			Session.SetBlockExecutionOutPort( waitForEventBlock, firedFitting.OutPort );

			Session.SetLastBlock( waitForEventBlock );
			return waitForEventBlock;
		}

		private global::RaltaRix.Automation.Design.ConnectionBlocks.IWaitForEventBlock CreateWaitForEventBlock(
			Torrovio.RASL.Syntax.WaitOnSyntax syntax )
		{
			// On success this supplies the declaring type, the matching members and the bare
			// member name, which are used for lookup and error text.
			if ( mStaticMemberResolutionService.TryGetStaticMembers(
				syntax.EventIdentifier.Value,
				MemberTypes.Event,
				out Type declaringType,
				out IEnumerable<MemberInfo> members,
				out string memberName ) )
			{
				// Only event members are considered, and the first one is taken.
				var eventInfo = members.OfType<EventInfo>().FirstOrDefault();
				if ( eventInfo == null )
					throw new System.ApplicationException( $"Event '{memberName}' not found on type '{declaringType.FullName}'." );

				var staticEventBlock = Session.Designer.CreateBlockForStatic( declaringType, eventInfo ) as global::RaltaRix.Automation.Design.ConnectionBlocks.IEventBlock;
				if ( staticEventBlock == null )
					throw new System.ApplicationException( $"Failed to create event block for static event '{declaringType.FullName}.{memberName}'." );

				// The static event block is converted into its wait form.
				return staticEventBlock.MakeWaitForEvent();
			}

			// This ParseIdentifier overload yields only a component identity and event name, which
			// are enough for CreateEventBlock.
			if ( false == this.SyntaxIdentifierResolutionService.ParseIdentifier( syntax.EventIdentifier, out global::RaltaRix.Design.ComponentIdentity componentId, out string eventName ) )
				throw new System.ApplicationException( "Could not parse identifier: " + syntax.EventIdentifier.Value );

			var eventBlock = Session.Designer.CreateEventBlock( componentId, eventName );
			return eventBlock.MakeWaitForEvent();
		}

		/// <summary>
		/// Selects the named fitting's out port as the session's execution port and processes the
		/// handler body from it. It then restores the last block to the wait block. A null handler
		/// is skipped entirely, leaving the port and last block as they were.
		/// </summary>
		private void ProcessEventHandler(
			global::RaltaRix.Automation.Design.ConnectionBlocks.IWaitForEventBlock waitForEventBlock,
			Torrovio.RASL.Syntax.EventHandlerSyntax eventHandler,
			string fittingName )
		{
			if ( eventHandler == null )
				return;

			var fitting = FittingHelperService.GetFitting( waitForEventBlock, fittingName );
			Session.SetBlockExecutionOutPort( waitForEventBlock, fitting.OutPort );
			this.SyntaxProcessorHelper.ProcessChildSyntax( eventHandler.Body );
			Session.SetLastBlock( waitForEventBlock );
		}
	}
}
