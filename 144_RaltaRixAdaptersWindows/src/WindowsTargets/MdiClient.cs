using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Windows.WindowsTargets
{
	/// <summary>
	/// The target of an MDI client window (class MDICLIENT): it arranges its child forms.
	/// </summary>
	public class MdiClient : Window, IMdiClientTarget
	{
		private const int WM_MDICASCADE = 0x0227;
		private const int WM_MDITILE = 0x0226;
		private const int MDITILE_VERTICAL = 0x0000;
		private const int MDITILE_HORIZONTAL = 0x0001;

		public void TileChildrenHorizontally()
		{
			SendMessage(WM_MDITILE, MDITILE_HORIZONTAL, 0);
		}

		public void TileChildrenVertically()
		{
			SendMessage(WM_MDITILE, MDITILE_VERTICAL, 0);
		}

		public void CascadeChildren()
		{
			SendMessage(WM_MDICASCADE, 0, 0);
		}
	}
}
