using RaltaRix.Adapters.Virtual.Design;

namespace RaltaRix.Adapters.Delphi.Design
{
	/// <summary>
	/// Designer for Delphi scroll box
	/// </summary>
	public class TScrollBoxDesigner : VirtualControlContainerWindowDesigner
	{
	}
}
