#nullable disable
using Newtonsoft.Json;
using RaltaRix.Security.Configuration;
using RaltaRix.Security.Providers.BeyondTrust;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;

namespace RaltaRix.Security
{
	/// <summary>
	/// Reads managed account passwords from a BeyondTrust Password Safe server through its REST API
	/// (the provider's baseUrl). The API key and run-as user are the "Beyond Trust API Group" and
	/// "Beyond Trust Runas User" entries of the machine DPAPI store.
	/// </summary>
	internal static class BeyondTrustProvider
	{
		#region [  Private members  ]

		private const string PROVIDER_NAME = "BeyondTrust";
		private const string BASE_URL = "baseUrl";
		private const string API_GROUP_ENTRY = "Beyond Trust API Group";
		private const string RUNAS_USER_ENTRY = "Beyond Trust Runas User";
		private const string WORKGROUP = "Workgroup";
		private const string SYSTEM_NAME = "systemName";
		private const string ACCOUNT_NAME = "accountName";
		private const string APPLICATION_NAME = "applicationName";
		private const string MATCHING_METHOD = "matchingMethod";
		private const string REASON = "reason";
		private const string DOMAIN = "domain";

		private static Provider mProvider;

		#endregion [  Private members  ]

		#region [  Public Properties  ]
		public static ISecureDataStoreLogger Logger { get; set; }
		#endregion [  Public Properties  ]

		public static void Initialize(Provider provider)
		{
			mProvider = provider ?? throw new ArgumentNullException(nameof(provider));
			if (string.IsNullOrEmpty(provider[BASE_URL]))
			{
				Logger.TraceError($"{PROVIDER_NAME}: Provider '{provider.Name}' has no '{BASE_URL}' attribute.");
			}
		}

		/// <summary>
		/// Method to get credential store stored data. This functions should have all try catch and eat exception.
		/// </summary>
		/// <param name="credential">Credential whose information is requested.</param>
		/// <param name="parameter">Parameter of the request; its workgroup picks the API group and run-as user.</param>
		public static Dictionary<string, string> GetCredential(Credential credential, CredentialParameter parameter)
		{
			var credentialProperties = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			try
			{
				Logger.TraceInfo($"{PROVIDER_NAME}: Requesting credentials for {credential.Name} from {PROVIDER_NAME}");

				var workgroup = credential[WORKGROUP];
				ISecureDataStoreService service = new SecureDataStoreService(Logger);
				var apiGroup = ReadSignInEntry(service, API_GROUP_ENTRY, SourceComponent.BeyondTrustAPIGroup, workgroup);
				var runas = ReadSignInEntry(service, RUNAS_USER_ENTRY, SourceComponent.BeyondTrustRunasUser, workgroup);
				if (apiGroup == null || runas == null)
				{
					Logger.TraceError($"{PROVIDER_NAME}: '{API_GROUP_ENTRY}' and '{RUNAS_USER_ENTRY}' credentials must be set.");
					return credentialProperties;
				}

				var baseUrl = mProvider[BASE_URL].TrimEnd('/') + "/";
				using (var handler = new HttpClientHandler { CookieContainer = new CookieContainer() })
				using (var client = new HttpClient(handler) { BaseAddress = new Uri(baseUrl) })
				{
					var signIn = new HttpRequestMessage(HttpMethod.Post, "Auth/SignAppin");
					signIn.Headers.TryAddWithoutValidation("Authorization", $"PS-Auth key={apiGroup.Password}; runas={runas.UserName}; pwd=[{runas.Password}];");
					Send(client, signIn);
					try
					{
						var account = FindAccount(client, credential);
						if (account == null)
						{
							Logger.TraceError($"{PROVIDER_NAME}: Managed account for {credential.Name} not found.");
							return credentialProperties;
						}

						var request = new CreateRequestId
						{
							SystemId = account.SystemId,
							AccountId = account.AccountID,
							ApplicationId = account.ApplicationID,
							Reason = credential[REASON] ?? credential.Name
						};
						var requestId = Send(client, new HttpRequestMessage(HttpMethod.Post, "Requests") { Content = Json(request) });
						var password = JsonConvert.DeserializeObject<string>(Send(client, new HttpRequestMessage(HttpMethod.Get, $"Credentials/{requestId}?type=password")));
						Send(client, new HttpRequestMessage(HttpMethod.Put, $"Requests/{requestId}/Checkin") { Content = Json(new { Reason = request.Reason }) });

						if (string.IsNullOrEmpty(password))
						{
							Logger.TraceError($"{PROVIDER_NAME}: {nameof(GetCredential)} failed to retrieve credentials from {PROVIDER_NAME} for {credential.Name}");
							return credentialProperties;
						}

						credentialProperties.Add("Name", credential.Name);
						credentialProperties.Add("UserName", account.AccountName);
						credentialProperties.Add("Password", password);
						credentialProperties.Add("Domain", credential[DOMAIN] ?? account.DomainName);
						Logger.TraceInfo($"{PROVIDER_NAME}: Credentials from {PROVIDER_NAME} received successfully.");
					}
					finally
					{
						Send(client, new HttpRequestMessage(HttpMethod.Post, "Auth/Signout"));
					}
				}
			}
			catch (Exception ex) // Eating errors.
			{
				Logger.TraceException(ex);
			}

			return credentialProperties;
		}

		/// <summary>
		/// By account name the server looks the account up on its system; by application the
		/// account is picked from the managed accounts of the API user.
		/// </summary>
		private static ManagedAccount FindAccount(HttpClient client, Credential credential)
		{
			// Without a matchingMethod attribute the account is matched by application.
			Enum.TryParse(credential[MATCHING_METHOD], true, out MatchingMethod method);

			if (method == MatchingMethod.Application)
			{
				var application = credential[APPLICATION_NAME] ?? credential.Name;
				var accounts = JsonConvert.DeserializeObject<List<ManagedAccount>>(Send(client, new HttpRequestMessage(HttpMethod.Get, "ManagedAccounts?type=application")));
				return accounts?.FirstOrDefault(a => string.Equals(a.ApplicationDisplayName, application, StringComparison.OrdinalIgnoreCase)
													|| string.Equals(a.ApplicationID, application, StringComparison.OrdinalIgnoreCase));
			}

			var query = $"ManagedAccounts?systemName={Uri.EscapeDataString(credential[SYSTEM_NAME] ?? string.Empty)}&accountName={Uri.EscapeDataString(credential[ACCOUNT_NAME] ?? credential.Name)}";
			return JsonConvert.DeserializeObject<ManagedAccount>(Send(client, new HttpRequestMessage(HttpMethod.Get, query)));
		}

		private static SecureDataEntry ReadSignInEntry(ISecureDataStoreService service, string entryName, SourceComponent source, string workgroup)
		{
			var store = service.GetStore(DataStoreType.Machine, source);
			store.Load<CredentialStoreSecureDataEntryCollection>();

			var parameter = new CredentialParameter(CredentialParameterType.Workgroup, workgroup ?? string.Empty);
			return store.GetCredentials(entryName, out SecureDataEntry entry, parameter) && !entry.IsEmpty() ? entry : null;
		}

		private static StringContent Json(object value)
		{
			return new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
		}

		private static string Send(HttpClient client, HttpRequestMessage request)
		{
			using (var response = client.SendAsync(request).GetAwaiter().GetResult())
			{
				var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
				if (!response.IsSuccessStatusCode)
				{
					throw new HttpRequestException($"{PROVIDER_NAME}: {request.Method} {request.RequestUri} returned {(int)response.StatusCode}: {body}");
				}
				return body;
			}
		}
	}
}
