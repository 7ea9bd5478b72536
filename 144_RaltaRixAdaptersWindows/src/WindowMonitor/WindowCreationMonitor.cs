using System;
using System.Diagnostics;
using System.Threading;

using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows.WindowMonitor
{
	/// <summary>
	/// Watches for a visible top level window whose title and class match, of the given process or of any, and hands
	/// the first one found to the adapter (<see cref="IWindowFinderAdapter.OnWindowFound"/>); then it stops.
	/// </summary>
	public class WindowCreationMonitor : IDisposable
	{
		private readonly IWindowFinderAdapter mAdapter;
		private readonly Process mProcess;
		private readonly TextMatchData mTitleMatchData;
		private readonly TextMatchData mClassMatchData;
		private readonly int mPollInterval;
		private Timer mTimer;
		private int mFound;

		public WindowCreationMonitor(IWindowFinderAdapter adapter, Process process, TextMatchData titleMatchData, TextMatchData classMatchData, int pollInterval)
		{
			mAdapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
			mProcess = process;
			mTitleMatchData = titleMatchData;
			mClassMatchData = classMatchData;
			mPollInterval = pollInterval;
		}

		/// <summary>Starts looking, every poll interval, until a window is found or Stop is called.</summary>
		public void StartMonitoring()
		{
			Stop();
			mFound = 0;
			mTimer = new Timer(OnPoll, null, 0, mPollInterval);
		}

		public void Stop()
		{
			Timer timer = Interlocked.Exchange(ref mTimer, null);
			if (timer != null)
				timer.Dispose();
		}

		public void Dispose()
		{
			Stop();
		}

		/// <summary>
		/// The first visible top level window that matches, IntPtr.Zero if there is none yet.
		/// </summary>
		public IntPtr FindWindow()
		{
			IntPtr found = IntPtr.Zero;
			User.EnumWindows((hwnd, lParam) =>
			{
				if (IsMatch(hwnd))
				{
					found = hwnd;
					return false;
				}
				return true;
			}, 0);
			return found;
		}

		/// <summary>
		/// True if the window is visible, belongs to the process watched (if any) and its title and class match.
		/// </summary>
		public bool IsMatch(IntPtr hwnd)
		{
			if (!User.IsWindowVisible(hwnd))
				return false;

			if (mProcess != null && WindowHelper.GetProcessIdByHandle(hwnd) != mProcess.Id)
				return false;

			return IsMatch(mTitleMatchData, WindowHelper.GetWindowText(hwnd, 256))
				&& IsMatch(mClassMatchData, WindowHelper.GetWindowClassName(hwnd));
		}

		private static bool IsMatch(TextMatchData matchData, string text)
		{
			return matchData == null || string.IsNullOrEmpty(matchData.Text) || matchData.IsMatch(text ?? string.Empty);
		}

		private void OnPoll(object state)
		{
			try
			{
				IntPtr hwnd = FindWindow();
				if (hwnd != IntPtr.Zero && Interlocked.Exchange(ref mFound, 1) == 0)
				{
					Stop();
					mAdapter.OnWindowFound(hwnd);
				}
			}
			catch (Exception ex)
			{
				Diagnostic.PublishException(ex, null);
			}
		}
	}
}
