using System;
using System.Text.RegularExpressions;

using RaltaRix.Adapters.Windows.Win32;
using Torrovio.Interop;
using Torrovio.Memory;

namespace RaltaRix.Adapters.Windows
{
	/// <summary>
	/// Reads what a window of a Windows Forms application knows of its .NET control: the class names such windows are
	/// registered under name the control type, and the broker in the process answers the control's name and type.
	/// </summary>
	public static class DotNetHelper
	{
		/// <summary>How long the broker may take to answer, in milliseconds.</summary>
		public const int BrokerTimeout = 5000;
		private const int MaxTextLength = 512;

		private static readonly Regex sDotNetClassName = new Regex(@"^WindowsForms\d+\.(?<type>[^.]+)\.app\.", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// True if the window class name is one Windows Forms registers ("WindowsForms10.BUTTON.app.0...");
		/// <paramref name="winformType"/> is then the class it is based on ("BUTTON", "Window"), else null.
		/// </summary>
		public static bool IsDotNetClassName(string className, out string winformType)
		{
			Match match = className == null ? Match.Empty : sDotNetClassName.Match(className);
			winformType = match.Success ? match.Groups["type"].Value : null;
			return match.Success;
		}

		/// <summary>
		/// The Name of the .NET control of the window, or null if the window is not a Windows Forms window.
		/// </summary>
		/// <exception cref="SendMessageTimeoutException">The broker did not answer in time.</exception>
		public static string GetDotNetControlName(IWindow window)
		{
			return AskBroker(window, BrokersInterop.WM_OS_GETDOTNETCONTROLNAME);
		}

		/// <summary>
		/// The full type name of the .NET control of the window, or null if the window is not a Windows Forms window.
		/// </summary>
		/// <exception cref="SendMessageTimeoutException">The broker did not answer in time.</exception>
		public static string GetDotNetControlType(IWindow window)
		{
			return AskBroker(window, BrokersInterop.WM_OS_GETDOTNETCONTROLTYPE);
		}

		private static string AskBroker(IWindow window, int message)
		{
			if (window == null || !IsDotNetClassName(window.WindowClassName, out string winformType))
				return null;

			using (SharedMemory memory = new SharedMemory((MaxTextLength + 1) * 2, window.Process.Pid))
			{
				memory.FreeAllOnDispose = true;
				if (NativeMethods.SendMessageTimeout(window.Handle, message, new IntPtr(MaxTextLength), memory.Handle,
					NativeMethods.SMTO_ABORTIFHUNG, BrokerTimeout, out IntPtr length) == IntPtr.Zero)
				{
					throw new SendMessageTimeoutException(window.Handle, message, BrokerTimeout);
				}

				return length.ToInt32() > 0 ? memory.ReadStringUnicode(length.ToInt32()) : string.Empty;
			}
		}
	}
}
