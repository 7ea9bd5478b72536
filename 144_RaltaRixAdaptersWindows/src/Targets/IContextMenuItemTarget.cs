using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Windows.Targets
{
	/// <summary>
	/// An item of a context (popup) menu.
	/// </summary>
	public interface IContextMenuItemTarget : IMenuItemTarget
	{
	}
}
