/*
 * Declares the contracts the WinHllapi adapters program against. IWinHllapi wraps a loaded HLLAPI
 * library with startup, synchronous and asynchronous calls, cancellation, cleanup and workstation
 * open and close. IWinHllapiHostControl covers the host's lifecycle and visibility. Small enums,
 * delegates and QuerySessionInfo carry options and results between them.
 */
namespace RaltaRix.Adapters.Text.Host.WinHllapi
{
   #region Using Directives

   using System;
   using System.Text;
   using RaltaRix.Utility;
   using Structures;

   #endregion

   /// <summary>
   /// Names the field to find: the current one, or the previous or next one, optionally limited to
   /// protected or unprotected fields.
   /// </summary>
   public enum FindFieldOptions
   {
      Current,
      Previous,
      Next,
      NextProtected,
      NextUnprotected,
      PreviousProtected,
      PreviousUnprotected
   }

   #region Delegates
   
   public delegate void RemotingExceptionDelegate(Exception exception);

   public delegate void WinHLLAPIAsyncNotificationDelegate(IntPtr handle);

   #endregion Delegates

   /// <summary>
   /// Every WinHLLAPI and WinHLLAPIAsync overload follows the HLLAPI four-argument call of function
   /// number, data buffer, length and return code. The function, length and return code are passed
   /// by ref so an implementation can write results back. The async overloads also return an int.
   /// </summary>
   public interface IWinHllapi
	{
		#region Events

		/// <summary>
		/// Asynchronous notifications arrive with AsyncIntNotificationEventArgs, while
		/// UpdatePresentationSpace carries only plain EventArgs.
		/// </summary>
		event EventHandler<AsyncIntNotificationEventArgs> WinHLLAPIAsyncNotification;

		event EventHandler UpdatePresentationSpace;

		#endregion Events

		#region Methods

		/// <summary>
		/// Initializes the win HLLAPI.
		/// </summary>
		/// <param name="dllName">Name of the DLL.</param>
		bool InitializeWinHLLAPI(string dllName);

		/// <summary>
		/// Gets the is win HLLAPI initialized.
		/// </summary>
		bool GetIsWinHLLAPIInitialized();

		void SetHLLAPIProcName(string procName);

		/// <summary>
		/// Wins HLLAPIs the specified function.
		/// </summary>
		/// <param name="function">The function.</param>
		/// <param name="dataString">The data string.</param>
		/// <param name="length">The length.</param>
		/// <param name="returnCode">The return code.</param>
		void WinHLLAPI(ref short function, string dataString, ref short length, ref short returnCode);

		/// <summary>
		/// Wins HLLAPIs the specified function.
		/// </summary>
		/// <param name="function">The function.</param>
		/// <param name="dataString">The data string.</param>
		/// <param name="length">The length.</param>
		/// <param name="returnCode">The return code.</param>
		void WinHLLAPI(
			ref short function, StringBuilder dataString, ref short length, ref short returnCode);

		/// <summary>
		/// The byte-array overload takes the buffer by ref as well, so an implementation may hand
		/// back a different array.
		/// </summary>
		void WinHLLAPI(ref short function, ref byte[] dataString, ref short length, ref short returnCode);
         
		/// <summary>
		/// Returns a string in addition to the values written back through its ref arguments.
		/// </summary>
		string WinHLLAPI_S(ref short function, StringBuilder dataString, ref short length, ref short returnCode);

		/// <summary>
		/// Wins HLLAPIs the async.
		/// </summary>
		/// <param name="function">The function.</param>
		/// <param name="dataString">The data string.</param>
		/// <param name="length">The length.</param>
		/// <param name="returnCode">The return code.</param>
		int WinHLLAPIAsync(ref short function, string dataString, ref short length, ref short returnCode);

		/// <summary>
		/// Wins HLLAPIs the async.
		/// </summary>
		/// <param name="function">The function.</param>
		/// <param name="dataString">The data string.</param>
		/// <param name="length">The length.</param>
		/// <param name="returnCode">The return code.</param>
		int WinHLLAPIAsync(
			ref short function, StringBuilder dataString, ref short length, ref short returnCode);

		/// <summary>
		/// Wins HLLAPIs the async.
		/// </summary>
		/// <param name="function">The function.</param>
		/// <param name="dataString">The data string.</param>
		/// <param name="length">The length.</param>
		/// <param name="returnCode">The return code.</param>
		int WinHLLAPIAsync(ref short function, ref byte[] dataString, ref short length, ref short returnCode);

		/// <summary>
		/// Wins the HLLAPI cleanup.
		/// </summary>
		bool WinHLLAPICleanup();

		bool GetWinHLLAPIIsBlocking();

		/// <summary>
		/// Wins the HLLAPI cancel async request.
		/// </summary>
		/// <param name="asyncTaskID">The async task ID.</param>
		/// <param name="function">The function.</param>
		int WinHLLAPICancelAsyncRequest(IntPtr asyncTaskID, short function);

		/// <summary>
		/// Wins the HLLAPI cancel blocking call.
		/// </summary>
		int WinHLLAPICancelBlockingCall();

		/// <summary>
		/// Wins the HLLAPI startup.
		/// </summary>
		/// <param name="versionRequired">The version required.</param>
		/// <param name="major">The major.</param>
		/// <param name="minor">The minor.</param>
		int WinHLLAPIStartup(short versionRequired, byte major, byte minor);

		/// <summary>
		/// Chooses one of the four ApiType conventions, which differ in word size and in WinHllapi
		/// versus EHllapi.
		/// </summary>
		void SetAPIType(ApiType apiType);

		/// <summary>
		/// Gets the name of the workstation.
		/// </summary>
		/// <param name="workstationKind">Kind of the workstation.</param>
		string GetWorkstationName(uint workstationKind);

		/// <summary>
		/// Opens the workstation.
		/// </summary>
		/// <param name="shortId">The short id.</param>
		/// <param name="args">The args.</param>
		/// <param name="windowName">Name of the window.</param>
		/// <param name="showWindow">if set to <c>true</c> [show window].</param>
		int OpenWorkstation(int shortId, string args, string windowName, bool showWindow);

		/// <summary>
		/// Closes the workstation.
		/// </summary>
		/// <param name="shortId">The short id.</param>
		int CloseWorkstation(int shortId);

		#endregion Methods
	}

	/// <summary>
	/// Initialize takes three flags, including whether WinHLLAPI cleanup runs at Shutdown and
	/// whether access to the library is serialized.
	/// </summary>
	public interface IWinHllapiHostControl
	{
		void Initialize(bool useExtendedFunctions, bool doWinHllapiCleanupOnShutdown, bool serializeWinhllapiAccess);

		void Shutdown();

		void SetVisible(bool visible);
	}

	/// <summary>
	/// One entry of a query-sessions result, as filled by IHllapiDataParser.ParseQuerySessionInfo:
	/// a single-character session ID, a long name, a connection type and PsSize.
	/// </summary>
	public struct QuerySessionInfo
	{
		#region Member variables

		public char SessionId;
		public string LongName;
		public string ConnectionType;
		public int PsSize;

		#endregion Member variables
	}

	/// <summary>
	/// Protocol family of a session, without the model variants that the host-type enums list.
	/// </summary>
	public enum WinHllapiSessionType
	{
		TN3270,
		TN5250,
		Custom
	}
}
