/*
 * Adapts the WinHllapi session to the CTT THLLAPI entry point. It builds CttTHllapiScreen
 * instances and sends keys as converted strings. The constructor takes the session ID from the
 * adapter, cast to a char, copies its serialization setting and creates the key converter used by
 * both send methods. Initialize selects the entry-point name before the base initialization runs.
 * Window services are not used: disconnect does nothing and the window handle is zero.
 */
using System;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Text.Host.Milavia.Ctt.THllapi
{
	/// <summary>
	/// Represents an CttTHllapi RaltaRix.Adapters.Text.NativeClasses.NativeSession.
	/// </summary>
	public class CttTHllapiSession : RaltaRix.Adapters.Text.Host.WinHllapi.WinHllapiSession
	{
		#region Fields

		private CttTHllapiHostKeysConverter mKeysConverter;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the CttTHllapiSession.
		/// </summary>
		/// <param name="adapter">Specifies the adapter that owns the session.</param>
		public CttTHllapiSession(RaltaRix.Adapters.Text.Host.WinHllapi.WinHllapiAdapter adapter) : base((char)adapter.SessionID, adapter) 
		{
            // Follows the adapter's setting, which CttTHllapiAdapter sets to false.
            this.mSerializeWinhllapiAccess = adapter.SerializeWinhllapiAccess;
			mKeysConverter = new CttTHllapiHostKeysConverter();
		}
		#endregion

		#region Methods

		/// <param name="session"></param>
		protected override RaltaRix.Adapters.Text.NativeClasses.NativeScreen CreateNativeScreen(RaltaRix.Adapters.Text.NativeClasses.NativeSession session)
		{
			return new CttTHllapiScreen(this);
		}


		protected override void Initialize()
		{
			// Set before base.Initialize so that step works with this name.
			SetHLLAPIProcName("_thllapi@16");
			base.Initialize();
		}

		/// <summary>
		/// Left empty, so a disconnect releases no window services.
		/// </summary>
		protected override void DisconnectWindowServices()
		{
		}

		/// <summary>
		/// Gets the application's main window handle.
		/// </summary>
		/// <returns>A System.IntPtr containing the application's main window handle.</returns>
		public override IntPtr GetApplicationHwnd()
		{
			// Always zero: this session reports no application window.
			return IntPtr.Zero;
		}

		/// <param name="key"></param>
		public override void SendWin32Key(Keys key)
		{
			// Win32 keys and host keys both go through mKeysConverter into SendKeyString.
			SendKeyString(mKeysConverter.ConvertToString(key));
		}

		/// <param name="key"></param>
		public override void SendKey(RaltaRix.Adapters.Text.Utilities.HostKeys key)
		{ 
			SendKeyString(mKeysConverter.ConvertToString(key));
		}
        #endregion


    }
}
