using System;
using System.Collections.Generic;
using System.Linq;

namespace RaltaRix.Security
{
	/// <summary>
	/// Interface that defines the properties and methods by a secure data store object.
	/// </summary>
	public interface ISecureDataStore : ISecureDataStoreExtended
	{
		#region Attributes.

		/// <summary>
		/// Provides access to the type of this scope.
		/// </summary>
		DataStoreType Scope { get; }

		/// <summary>
		/// Provides access to the component making use of this interface.
		/// </summary>
		SourceComponent Source { get; }

		/// <summary>
		/// Returns a collection of secure data entries accrording to the selected scope.
		/// </summary>
		Dictionary<string, SecureDataEntry> CredentialCollection { get; }

		/// <summary>
		/// The location on disk that a secure data store stores its values (specific to the scope)
		/// </summary>
		string StoreLocation { get; set; }

		/// <summary>
		/// Reference to an RaltaRix logger.
		/// </summary>
		ISecureDataStoreLogger Logger { get; }
		#endregion

		#region Methods

		/// <summary>
		/// Returns the path (File information or location that holds the data store) on disk.
		/// </summary>
		/// <returns></returns>
		string GetFilePath();

		/// <summary>
		/// Returns a generic ICollection containing all credentials.
		/// </summary>
		/// <returns></returns>
		System.Collections.Generic.ICollection<SecureDataEntry> GetCredentials();

		/// <summary>
		/// Validates that a customized method of a secure store is available and accessible.
		/// This method will not have any effect on the store's method flow. It is only 
		/// a reference that can be used by those customized secure data store methods that depend
		/// on specific methods.
		/// </summary>
		void ValidateMethod(string name);

		/// <summary>
		/// Gets all credentials associated with the application and workgroup using the provided scope.
		/// </summary>
		/// <param name="application">
		/// Name of the adapter or client making the request. Assigned to the SecureDataEntry Key property. 
		/// When domain/username/password are empty or null the key is used to search for an entry with a 
		/// matching key value.
		/// </param>
		/// <param name="entry">
		/// The SecureDataEntry which may not be null and contains the information for the current application.
		/// </param>
		/// <param name="parameter">
		/// The credental parameter that should be used when querying credentials.
		/// </param>
		/// <returns>Boolean indicating whether or not the credentials were sucessfully queried. </returns>
		bool GetCredentials(string application, out SecureDataEntry entry, CredentialParameter parameter = null);

		/// <summary>
		/// Sets all credentials associated with the application and associates it with the current scope.
		/// </summary>
		/// <param name="application">Name of the adapter or client making the request.</param>
		/// <param name="entry">The SecureDataEntry which may not be null and contains the information for the current application.</param>
		void SetCredentials(string application, SecureDataEntry entry);

		/// <summary>
		/// Determines whether or not credentials are set for the application.
		/// </summary>
		/// <param name="application">The application whose credentials are checked.</param>
		/// <returns>Whether or not the credentials are set.</returns>
		bool IsCredentialsSet(string application);

		/// <summary>
		/// Deletes all credentials associated with the application and workgroup belonging to the current store scope.
		/// </summary>
		/// <param name="application">The application whose credentials will be removed.</param>
		/// <returns>A boolean value that indicates whether the credentials were successfully deleted/removed.</returns>
		bool ClearCredentials(string application = null);

		/// <summary>
		/// Deletes all credentials associated with the application and workgroup belonging to the current store scope.
		/// </summary>
		/// <param name="application">The application whose credentials will be removed.</param>
		/// <param name="workgroup">The workgroup assocated with the application.</param>
		/// <returns>A boolean value that indicates whether the credentials were successfully deleted/removed.</returns>
		bool ClearCredentials(string application, string workgroup);

		/// <summary>
		/// Sets every SecureDataEntry in collection to a null or empty password.
		/// </summary>
		void ClearPasswords();

		/// <summary>
		/// Loads credentials from clear-text memory objects or file storage
		/// </summary>
		void Load<T>();

		/// <summary>
		/// Saves credentials to clear-text memory objects or file storage.
		/// </summary>
		void Save<T>();

		/// <summary>
		/// Deletes the store.
		/// </summary>
		void Clear();

		/// <summary>
		/// Deletes the Store.
		/// </summary>
		/// <param name="notFound"></param>
		/// <param name="cannotDelete"></param>
		/// <returns></returns>
		bool Clear(out bool notFound, out bool cannotDelete);
		#endregion
	}
}
