/*
 * Declares a propagate event delegate and a service that fixes up a RuntimeLink.
 */
namespace RaltaRix.Automation.Links;
public delegate void PropagateEventHandler(object sender, PropagateEventArgs e);

public interface ILinkFixupService
{
	#region ILinkFixupService Members

	void Fixup(RuntimeLink link);

	#endregion
}
