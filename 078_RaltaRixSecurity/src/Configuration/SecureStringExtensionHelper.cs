/*
 * Extension methods that move text between string and SecureString, used for example by
 * GenerateRobotPassword, plus a null-or-empty test for SecureString.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace RaltaRix.Security.Configuration
{
	/// <summary>
	/// A helper class that allows a SecureString to be converted into 
	/// a normal string (and vice versa).
	/// </summary>
	public static class SecureStringExtensionHelper
	{
		/// <summary>
		/// Converts a SecureString instance into a normal string.
		/// This should help facilitate encrypted strings floating around in memory.
		/// </summary>
		/// <param name="thisSecureString">A SecureString instance.</param>
		/// <returns>A normal string.</returns>
		public static string ToStringExtension(this SecureString thisSecureString)
		{
			if (thisSecureString == null)
			{
				return string.Empty;
			}
			
			// ReSharper disable once JoinDeclarationAndInitializer
			nint valuePtr = IntPtr.Zero;
			try
			{
				// Copies the SecureString to unmanaged memory and reads it into a managed string.
				// The unmanaged copy is zeroed and freed in finally even if reading fails.
				valuePtr = Marshal.SecureStringToGlobalAllocUnicode(thisSecureString);
				return Marshal.PtrToStringUni(valuePtr);
			}
			finally
			{
				Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
			}
		}

		/// <summary>
		/// Converts a normal string to a SecureString.
		/// </summary>
		/// <param name="thisString">A normal string.</param>
		/// <returns>A SecureString instance.</returns>
		public static SecureString ToSecureString(this string thisString)
		{
			// Null or empty input yields null rather than an empty SecureString, and IsNullOrEmpty
			// below treats both outcomes alike.
			if (string.IsNullOrEmpty(thisString))
			{
				return null;
			}
			
			var secured = new SecureString();
			foreach (char c in thisString)
			{
				secured.AppendChar(c);
			}

			return secured;
		}

		/// <summary>
		/// Determines whether or not a SecureString is null or empty.
		/// </summary>
		/// <param name="thisSecureString">A SecureString instance.</param>
		/// <returns>True, if it is null or empty.</returns>
		public static bool IsNullOrEmpty(this SecureString thisSecureString)
		{
			return thisSecureString == null || thisSecureString.Length == 0;
		}
	}
}
