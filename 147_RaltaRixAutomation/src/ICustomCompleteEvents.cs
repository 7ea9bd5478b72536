/*
 * Raises custom events around completion: before it, with the decision links and host, and after
 * it.
 */
using System.Collections.Generic;
using RaltaRix.Automation.Links;

namespace RaltaRix.Automation
{
	public interface ICustomCompleteEvents
	{
		void FireBeforeCompleteEvents(object sender, ExecutionEventArgs args, ICollection<EventLink> decisionLinks, IConnectableHost connectableHost);
		void FireAfterCompleteEvents(object sender, ExecutionEventArgs args);
	}
}
