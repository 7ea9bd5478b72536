/*
 * Carries the TranslatorObjectNode an event refers to; Node is set once, in the constructor.
 */
using System;

// $<Imports>$

namespace RaltaRix.ExpressTranslators.Design
{
	public class TranslatorObjectNodeEventArgs
		: EventArgs
	{
		#region Public Properties

		public TranslatorObjectNode Node { get; }

		#endregion

		#region Constructor(s)

		public TranslatorObjectNodeEventArgs(TranslatorObjectNode node)
		{
			Node = node;
		}

		#endregion
	}
}
