/*
 * Holds credential fields as SecureString values and converts them to plain strings on demand.
 * SecureDataEntry carries one credential plus a list of further CredentialStoreSecureDataItem
 * entries. Its static Secure and Unsecure helpers are shared by both classes, and
 * CredentialStoreSecureDataEntryCollection groups entries by key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;

namespace RaltaRix.Security
{
	public class SecureDataEntry
	{
		private SecureString mUserName;
		private SecureString mPassword;
		private SecureString mDomain;
		private SecureString mWorkgroup;
		/// <summary>
		/// Extra data keys match ignoring case.
		/// </summary>
		private readonly Dictionary<string, string> mExtraData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public string Name { get; set; }
		/// <summary>
		/// Every get builds a new plain string from the SecureString, and every set replaces it; a
		/// field never set reads as an empty string, and setting null or empty stores an empty
		/// SecureString.
		/// </summary>
		public virtual string UserName { get => Unsecure(mUserName); set => mUserName = Secure(value); }
		public virtual string Password { get => Unsecure(mPassword); set => mPassword = Secure(value); }
		public virtual string Workgroup { get => Unsecure(mWorkgroup); set => mWorkgroup = Secure(value); }
		public virtual string Domain { get => Unsecure(mDomain); set => mDomain = Secure(value); }

		public Dictionary<string, string> ExtraData
		{
			get
			{
				return mExtraData;
			}
		}

		public virtual DateTime? DatePasswordChanged { get; set; }

		public List<CredentialStoreSecureDataItem> CredentialEntries { get; set; } = new List<CredentialStoreSecureDataItem>();

		public static SecureString Secure(string text)
		{
			SecureString secureString = new SecureString();
			if (string.IsNullOrEmpty(text))
			{
				return secureString;
			}

			foreach (char c in text)
			{
				secureString.AppendChar(c);
			}
			return secureString;
		}

		/// <summary>
		/// Copies the secure text into an unmanaged Unicode buffer and builds a managed string from
		/// it, then zeroes and frees the buffer in the finally block.
		/// </summary>
		public static string Unsecure(SecureString securedText)
		{
			if (securedText == null)
			{
				return string.Empty;
			}

			IntPtr unmanagedText = IntPtr.Zero;
			try
			{
				unmanagedText = Marshal.SecureStringToGlobalAllocUnicode(securedText);
				return Marshal.PtrToStringUni(unmanagedText);
			}
			finally
			{
				System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(unmanagedText);
			}
		}

		/// <summary>
		/// Resets the four secure fields and ExtraData; Name, DatePasswordChanged and
		/// CredentialEntries are left as they are.
		/// </summary>
		public void ClearDefault()
		{
			this.UserName = string.Empty;
			this.Password = string.Empty;
			this.Domain = string.Empty;
			this.Workgroup = string.Empty;

			this.ExtraData.Clear();
		}

		/// <summary>
		/// True only when the user name is null, empty or whitespace and there are no further
		/// credential entries; a password alone does not make the entry non-empty.
		/// </summary>
		public bool IsEmpty()
		{
			return string.IsNullOrWhiteSpace(this.UserName)
				&& this.CredentialEntries.Count == 0;
		}
	}

	public class CredentialStoreSecureDataItem
	{
		private SecureString mUserName;
		private SecureString mPassword;
		private SecureString mDomain;
		private SecureString mWorkgroup;

		private readonly Dictionary<string, string> mExtraData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public virtual string UserName { get => SecureDataEntry.Unsecure(mUserName); set => mUserName = SecureDataEntry.Secure(value); }
		public virtual string Password { get => SecureDataEntry.Unsecure(mPassword); set => mPassword = SecureDataEntry.Secure(value); }
		public virtual string Workgroup { get => SecureDataEntry.Unsecure(mWorkgroup); set => mWorkgroup = SecureDataEntry.Secure(value); }
		public virtual string Domain { get => SecureDataEntry.Unsecure(mDomain); set => mDomain = SecureDataEntry.Secure(value); }

		public Dictionary<string, string> ExtraData
		{
			get
			{
				return mExtraData;
			}
		}

		public CredentialStoreSecureDataItem(string userName, string password, string domain, string workgroup)
		{
			UserName = userName;
			Password = password;
			Domain = domain;
			Workgroup = workgroup;
		}
	}

	public class CredentialStoreSecureDataEntryCollection
	{
		/// <summary>
		/// Keys here use the default comparer, so unlike ExtraData they are case-sensitive.
		/// </summary>
		public Dictionary<string, SecureDataEntry> Credentials = new Dictionary<string, SecureDataEntry>();
	}
}
