/*
 * Contract for a link label target, plus the handler type its LinkClick event uses.
 */
namespace RaltaRix.Adapters.DotNet.WindowsForms
{
	public interface ILinkLabelTarget
	{
		void PerformLinkClick(string link);
		event LinkLabelTargetEventHandler LinkClick;
	}

	public delegate void LinkLabelTargetEventHandler(object sender, LinkClickEventArgs args);
}
