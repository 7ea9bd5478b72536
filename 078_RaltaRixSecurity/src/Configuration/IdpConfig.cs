/*
 * Immutable holder for the IdP server settings parsed by CredentialManagerConfigHelper. Missing
 * attributes arrive as empty strings, never null.
 */
namespace RaltaRix.Security.Configuration
{
	public class IdpConfig
	{
		public IdpConfig(string configXml, bool enabled, string baseUrl, string proxyAddress, string providerType, string technology, string certificateName, string certificateStoreName, string certificateStoreLocation)
		{
			ConfigXml = configXml;
			Enabled = enabled;
			BaseUrl = baseUrl;
			ProxyAddress = proxyAddress;
			ProviderType = providerType;
			Technology = technology;
			CertificateName = certificateName;
			CertificateStoreName = certificateStoreName;
			CertificateStoreLocation = certificateStoreLocation;
		}

		/// <summary>
		/// Raw outer XML of the IdP Server node, kept alongside the parsed values.
		/// </summary>
		public string ConfigXml { get; }
		public bool Enabled { get; }
		public string BaseUrl { get; }
		public string ProxyAddress { get; }
		public string ProviderType { get; }
		public string Technology { get; }
		public string CertificateName { get; }
		public string CertificateStoreName { get; }
		public string CertificateStoreLocation { get; }
	}
}
