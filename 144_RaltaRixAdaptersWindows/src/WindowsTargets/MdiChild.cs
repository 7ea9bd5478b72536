using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows.Targets;

namespace RaltaRix.Adapters.Windows.WindowsTargets
{
	/// <summary>
	/// The target of a child form of an MDI client. Closing, sizing and activating go through the MDI client,
	/// as Windows requires for MDI children.
	/// </summary>
	public class MdiChild : FormBase, IMdiChildTarget
	{
		private const int WM_MDIDESTROY = 0x0221;
		private const int WM_MDIRESTORE = 0x0223;
		private const int WM_MDIMAXIMIZE = 0x0225;
		private const int WM_MDIACTIVATE = 0x0222;

		public override void Maximize()
		{
			SendToClient(WM_MDIMAXIMIZE);
		}

		public override void Restore()
		{
			SendToClient(WM_MDIRESTORE);
		}

		public override void Activate()
		{
			SendToClient(WM_MDIACTIVATE);
		}

		private void SendToClient(int msg)
		{
			IWindow client = Parent;
			if (client != null)
				client.SendMessage(msg, Handle, System.IntPtr.Zero);
			else
				SendMessage(msg, Handle, System.IntPtr.Zero);
		}
	}
}
