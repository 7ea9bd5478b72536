/*
 * Describes a Siebel navigation control: its style, a Navigate call and a cancelable-style
 * Navigating event.
 */
namespace RaltaRix.Adapters.Siebel
{
	public interface ISiebelNavElement
	{
		SiebelNavStyle NavStyle { get; }
		void Navigate(string data);

		event SiebelNavEventHandler Navigating;
	}
}
