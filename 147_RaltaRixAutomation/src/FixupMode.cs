/*
 * When connectable fixup happens: before start, or on demand.
 */
namespace RaltaRix.Automation
{
	public enum FixupMode
	{
		BeforeStart,
		OnDemand,
	}

}
