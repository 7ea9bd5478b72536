using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.SELDENOR.Interfaces
{
	/// <summary>
	/// The broker's side of the CUGGrid's row status side panel.
	/// </summary>
	[ComVisible(true)]
	public interface IVirtualGridSidePanel
	{
		bool GetRowStatus(ref ObjectUri o, int row);
	}
}
