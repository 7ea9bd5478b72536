/*
 * Isolates how an emulator lays out HLLAPI data. The BuildArgs methods fill an out buffer (a
 * string, StringBuilder or byte array) for one request and return a short. The remaining methods
 * decode returned data into a window handle, a key string with its option code, the screen's rows
 * and columns, or QuerySessionInfo entries. ParseGetKeyString reports its outcome as a bool.
 */
namespace RaltaRix.Adapters.Text.Host.WinHllapi.HllapiDataParsers
{
   #region Using Directives
   using System;
   using System.Text;
   #endregion
   public interface IHllapiDataParser
	{
		#region Properties

		short SessionIdLength { get; }

		string SessionIdData { get; }

		#endregion Properties

		#region Interface methods

		IntPtr GetHwndFromData(byte[] data);

		bool ParseGetKeyString(string getKeyDataString, out char optionCode, out string keyString);

		short BuildArgsQueryWindowStatusExt(out byte[] data);

		short BuildArgsAsyncHostNotification(bool startWithAsyncProtocol, out string data);

		short BuildArgsStartKeystrokeIntercept(out string data);

		short BuildArgsGetKey(out StringBuilder data);

		short BuildArgsStartCloseIntercept(out string data);

		short BuildArgsQuerySessionStatus(out byte[] data);

		void GetScreenDefinitionFromData(byte[] data, out short rows, out short columns);

		short BuildArgsQuerySessions(out StringBuilder data);

		void ParseQuerySessionInfo(string data, short length, out QuerySessionInfo[] sessionInfos);

		#endregion Interface methods
}
}
