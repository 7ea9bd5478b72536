/*
 * Enumerates the kinds of secure data store accepted by ISecureDataStore.Scope and
 * ISecureDataStoreService.GetStore. Members are numbered implicitly from zero in declaration
 * order, so inserting or reordering a member changes the integer value of every later one. The
 * default provider type string in CredentialManagerConfigHelper, "DPAPI", spells the same name as
 * a member here.
 */
using System.Linq;

namespace RaltaRix.Security
{
	/// <summary>
	/// Defines the types of secure data stores available.
	/// </summary>
	public enum DataStoreType
	{
		/// <summary>
		/// Reads from the CYBERARK application password repository.
		/// </summary>
		CyberArk,

		/// <summary>
		/// Reads from the standard RaltaRix.SecureDataStore.xml file.
		/// </summary>
		DPL,

		/// <summary>
		/// Stores secure values for the client based on the current user. 
		/// This is used by the client only.
		/// </summary>
		User,

		/// <summary>
		/// Stores secure values for the RaltaRix Secure Data Storage.
		/// </summary>
		Machine,

		/// <summary>
		/// Stores values securely using the Windows Data Protection API.
		/// </summary>
		DPAPI,

		/// <summary>
		/// Stores credentials in a store that is defined by the value used when registering the component.
		/// Store should inherit the ISecureDataStore and must be a dll or exe with the same name as this value.
		/// </summary>
		Custom,

		/// <summary>
		/// Stores credentials within the client's memeory.  This can be used where RaltaRix must communicate with
		/// an already authenticated client.
		/// </summary>
		Client,

		/// <summary>
		/// Reads from the BEYONDTRUST application password repository.
		/// </summary>
		BeyondTrust,

		/// <summary>
		/// ASO takes the implicit value 8, after BeyondTrust. Appending new members after
		/// AzureKeyVault keeps every existing value unchanged.
		/// </summary>
		ASO,

		/// <summary>
		/// Registration Operator credentials are set up by the user from the RPA page and a dialog.
		/// </summary>
		RpaPageAndCredentialsSetUp,

		/// <summary>
		/// Registration Operator credentials are set up by the user from a dialog.
		/// </summary>
		RpaCredentialsSetUp,

		/// <summary>
		/// Credentials are configured in the RPA credential store portal.
		/// </summary>
		RpaCredentialStore,

		/// <summary>
		/// Credentials are configured in the Azure portal.
		/// </summary>
		Azure,

		/// <summary>
		/// Credentials are configured in an Azure Key Vault.
		/// </summary>
		AzureKeyVault
	}
}
