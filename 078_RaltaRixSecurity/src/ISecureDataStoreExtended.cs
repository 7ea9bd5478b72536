/*
 * Declares per-key accessors for domain, user name and password, plus password-age queries. Every
 * ISecureDataStore must also implement these because it inherits this interface.
 */
using System;

namespace RaltaRix.Security
{
	/// <summary>
	/// Each method takes an application key identifying the entry it reads or writes.
	/// </summary>
	public interface ISecureDataStoreExtended
	{
		/// <summary>
		/// Gets and sets the domain, user name and password for the associated entry.
		/// </summary>
		#region SetGetMethods

		void SetDomain(string applicationKey, string domain);
		void SetUserName(string applicationKey, string userName);
		/// <summary>
		/// Passwords pass through as plain strings. A caller holding a SecureString can convert it
		/// with SecureStringExtensionHelper.ToStringExtension.
		/// </summary>
		void SetPassword(string applicationKey, string password);
		string GetDomain(string applicationKey);
		string GetUserName(string applicationKey);
		string GetPassword(string applicationKey);

		#endregion

		/// <summary>
		/// Returns the last modified time stamp of the data store.
		/// </summary>
		DateTime GetLastSaveTime();

		/// <summary>
		/// Determines whether or not the credentials specified by an application 
		/// are set.
		/// </summary>
		/// <param name="application">A valid application name or null.</param>
		/// <param name="passwordSet">Whether or not the password is set.</param>
		/// <returns>Date of the last password change.</returns>
		DateTime? GetDatePasswordChanged(string application, out bool passwordSet);

		/// <summary>
		/// Returns the number of days that a password has been set for this application key.
		/// </summary>
		int GetDaysSincePasswordChanged(string application);

		/// <summary>
		/// Determines whether or not the credentials specified by an application 
		/// are set.
		/// </summary>
		/// <param name="application">A valid application name or null.</param>
		/// <returns>Whether or not the password is set.</returns>
		bool IsPasswordSet(string application);
	}
}
