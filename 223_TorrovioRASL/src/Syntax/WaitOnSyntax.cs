/*
 * Syntax node for the waitOn keyword, mapped to the WaitForEvent host type. Its inputs are read by
 * position, the event identifier first and an optional timeout second. Its body is searched for
 * the Setup and Timeout event handlers.
 */
using System.Collections.Generic;
using System.Linq;
using global::RaltaRix.Automation;
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
	public class WaitOnSyntax : BaseBranchingSyntax
	{
		public WaitOnSyntax(ParameterListSyntax inputs, BodySyntax bodySyntax) :
			base(new KeywordSyntax(Keyword.WaitOn), inputs, bodySyntax)
		{

		}

		public override System.Type ConnectableHostType
		{
			get { return typeof(WaitForEvent); }
		}

		public override IEnumerable<string> InputPropertyNames
		{
			get { return new[] { "EventName", "Timeout" }; }
		}

		public override IEnumerable<string> EventNames
		{
			get { return new[] { "Setup", "Timeout" }; }
		}

		public IdentifierSyntax EventIdentifier
		{
			// Null when there are no parameters or the first one is not an IdentifierSyntax.
			get { return Inputs?.Parameters.FirstOrDefault() as IdentifierSyntax; }
		}

		public Syntax TimeoutSyntax
		{
			get { return Inputs?.Parameters.ElementAtOrDefault(1); }
		}

		public EventHandlerSyntax SetupEventHandler
		{
			get
			{
				// SingleOrDefault returns null when no Setup handler exists and throws
				// InvalidOperationException when there are two. TimeoutEventHandler behaves the
				// same way.
				return Body.SyntaxParts.SingleOrDefault(s =>
				{
					var h = s as EventHandlerSyntax;
					return h != null && h.EventName == "Setup";
				}) as EventHandlerSyntax;
			}
		}

		public EventHandlerSyntax TimeoutEventHandler
		{
			get
			{
				return Body.SyntaxParts.SingleOrDefault(s =>
				{
					var h = s as EventHandlerSyntax;
					return h != null && h.EventName == "Timeout";
				}) as EventHandlerSyntax;
			}
		}
	}
}
