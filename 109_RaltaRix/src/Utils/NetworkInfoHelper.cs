/*
 * Reports whether a computer is joined to a domain or a workgroup, and that name, through the
 * Windows NetGetJoinInformation call. Every public query first refreshes two static fields through
 * GetNetGetJoinInformation and then reads them, so each answer reflects the call made just before
 * it and the fields are shared by all callers. The overloads without a name pass null, which the
 * API treats as the local computer.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace RaltaRix.Utils {
	public static class NetworkInfoHelper {
		private static string mDomainWorkGroupName = String.Empty;
		private static NetJoinStatus mNetJoinStatus = NetJoinStatus.NetSetupUnknownStatus;

		#region Windows API
		[DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int NetGetJoinInformation(string server, out IntPtr domain, out NetJoinStatus status);

		[DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int NetApiBufferFree(IntPtr buffer);
		#endregion

		public static bool IsInDomain() {
			return IsInDomain(null);
		}

		public static bool IsInDomain(string computerName) {
			GetNetGetJoinInformation(computerName);
			return (mNetJoinStatus == NetJoinStatus.NetSetupDomainName);
		}

		public static bool IsInWorkgroup() {
			return IsInWorkgroup(null);
		}

		public static bool IsInWorkgroup(string computerName) {
			GetNetGetJoinInformation(computerName);
			return (mNetJoinStatus == NetJoinStatus.NetSetupWorkgroupName);
		}

		public static string GetDomainName() {
			return GetDomainName(null);
		}

		public static string GetDomainName(string computerName) {
			GetNetGetJoinInformation(computerName);

			// One stored name serves both domain and workgroup, so the status decides whether it
			// is returned or an empty string.
			if (mNetJoinStatus == NetJoinStatus.NetSetupDomainName) {
				return mDomainWorkGroupName;
			} else {
				return String.Empty;
			}
		}

		public static string GetWorkgroupName() {
			return GetWorkgroupName(null);
		}

		public static string GetWorkgroupName(string computerName) {
			GetNetGetJoinInformation(computerName);

			if (mNetJoinStatus == NetJoinStatus.NetSetupWorkgroupName) {
				return mDomainWorkGroupName;
			} else {
				return String.Empty;
			}
		}

		private static void GetNetGetJoinInformation(string computerName) {
			IntPtr lpBuffer = IntPtr.Zero;

			try {
				int result = 0;
				NetJoinStatus status = NetJoinStatus.NetSetupUnknownStatus;

				result = NetGetJoinInformation(computerName, out lpBuffer, out status);

				// A non-zero return code, or any exception below, resets the state to unknown and
				// empty, so the queries then report false and empty.
				if (result == 0) {
					mNetJoinStatus = status;
					mDomainWorkGroupName = Marshal.PtrToStringAuto(lpBuffer);
				} else {
					mNetJoinStatus = NetJoinStatus.NetSetupUnknownStatus;
					mDomainWorkGroupName = String.Empty;
				}
			} catch {
				mNetJoinStatus = NetJoinStatus.NetSetupUnknownStatus;
				mDomainWorkGroupName = String.Empty;
			} finally {
				// The API allocates the name buffer; it is freed here on every path once it has
				// been set.
				if (lpBuffer != IntPtr.Zero)
					NetApiBufferFree(lpBuffer);
			}
		}

	}
}
