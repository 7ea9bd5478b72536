/*
 * Declares the service that hands out secure data stores by scope or by name, lists the registered
 * store names, and exposes the shared logger and configuration helper.
 */
using System.Collections.Generic;
using RaltaRix.Security.Configuration;

namespace RaltaRix.Security
{
	/// <summary>
	/// Interface that defines the properties and methods supported by the RaltaRix.SecureDataStoreService object.
	/// </summary>
	public interface ISecureDataStoreService
	{
		#region Attributes.

		/// <summary>
		/// Provides access to the traceBag that is used by the DPL logger.
		/// </summary>
		ISecureDataStoreLogger Logger { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Returns the labeled ISecureDataStore or creates and returns it.
		/// </summary>
		/// <param name="scope">The scope of the store.</param>
		/// <param name="sourceComponent">The component using the store.</param>
		/// <returns></returns>
		ISecureDataStore GetStore(DataStoreType scope, SourceComponent sourceComponent);

		/// <summary>
		/// Returns the labeled ISecureDataStore or creates and returns it.
		/// </summary>
		/// <param name="name">The name of the store.</param>
		/// <param name="sourceComponent">The component using the store.</param>
		/// <returns></returns>
		ISecureDataStore GetStore(string name, SourceComponent sourceComponent);

		/// <summary>
		/// Returns a string collection containing all of the store names currently registered.
		/// </summary>
		/// <returns></returns>
		ICollection<string> GetStoreNames();

		/// <summary>
		/// Gives consumers the process-wide CredentialManagerConfigHelper. GetCommonSingleton
		/// builds it once, so the logger passed on that first call is the one kept.
		/// </summary>
		CredentialManagerConfigHelper GetConfigHelperSingleton();
		#endregion
	}
}
