using System;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Windows
{
	/// <summary>
	/// A window did not answer a message within the send message timeout.
	/// </summary>
	public class SendMessageTimeoutException : BaseApplicationException
	{
		private const string MESSAGE = "Window {0} did not answer message 0x{1:X4} within {2} ms.";

		public SendMessageTimeoutException(IntPtr hwnd, int msg, int timeout)
			: base(string.Format(MESSAGE, WindowHelper.HwndToString(hwnd), msg, timeout))
		{
		}
	}
}
