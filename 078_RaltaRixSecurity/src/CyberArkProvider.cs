/*
 * Fetches a credential from a password SDK that is located through an installed Windows service
 * and called entirely by reflection. The SDK path is computed once during static initialization:
 * WMI is queried for the service's executable path, and the code walks up to the SDK folder. The
 * static constructor then refuses to initialize if no path was found. GetCredential builds a
 * password request from the credential's safe, object and folder attributes and the provider's
 * application id. It reads the returned properties and password, normalizes the domain key and
 * strips service metadata; failures are logged and give an empty or partial dictionary.
 */
using RaltaRix.Security.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;

namespace RaltaRix.Security
{
	internal static class CyberArkProvider
	{
		#region [  Private members  ]

		const string TYPE_PSDK_PASSWORD_REQUEST = "CyberArk.AAM.NetStandardPasswordSDK.PSDKPasswordRequest";
		const string TYPE_PASSWORD_SDK = "CyberArk.AAM.NetStandardPasswordSDK.PasswordSDK";
		const string CYBERARK_SDK_LIB = "NetStandardPasswordSDK.dll";
		const string CYBERARK_PROCESS_NAME = "CyberArk Application Password Provider";
		const string CYBERARK_SDK_FOLDER = "ApplicationPasswordSdk";
		/// <summary>
		/// Must stay above mCyberArkSdkPath, because static field initializers run in textual order
		/// and GetCyberArkSdkPath reads this query while that field is being initialized.
		/// </summary>
		private static readonly string mServiceQuery = $"SELECT PathName FROM Win32_Service WHERE Name = '{CYBERARK_PROCESS_NAME}'";
		private const string PROVIDER_NAME = "CyberArk";
		private const string OBJECT_NAME = "objectname";
		private const string SAFE = "safe";
		private const string FOLDER = "folder";
		private const string APPLICATION_ID = "applicationId";
		private const string DOMAIN = "domain";

		/// <summary>
		/// Service metadata keys that RemoveDefaultProperties strips from every result that has a
		/// password.
		/// </summary>
		private static readonly string[] mCyberArkDefaultProps = ["CreationMethod", "LastTask", "PolicyID", "Address", "CPMStatus", "CPMDisabled", "LastFailDate",
								"CPMErrorDetails", "RetriesCount", "DeviceType"];
		private static string mCyberArkSdkPath = GetCyberArkSdkPath();

		#endregion [  Private members  ]

		/// <summary>
		/// Runs after all static field initializers, so mCyberArkSdkPath has already been computed;
		/// a null or empty path throws, and the type then fails to initialize for the whole
		/// process.
		/// </summary>
		static CyberArkProvider()
		{
			if (string.IsNullOrEmpty(mCyberArkSdkPath))
			{
				throw new DllNotFoundException($"{CYBERARK_PROCESS_NAME} is not installed in the machine.");
			}
		}

		private const string LOGON_DOMAIN = "LogonDomain";

		#region [  Public Properties  ]
		public static ISecureDataStoreLogger Logger { get; set; }
		#endregion [  Public Properties  ]

		/// <summary>
		/// Returns the full path of the SDK assembly, or null when the service is missing, has no
		/// PathName, or any step throws.
		/// </summary>
		private static string GetCyberArkSdkPath()
		{
			try
			{
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(mServiceQuery);
				var collection = searcher.Get();

				var serviceMo = collection.Cast<ManagementBaseObject>().FirstOrDefault();
				if (serviceMo == null)
				{
					Logger.TraceError($"CyberArk: Service with name '{CYBERARK_PROCESS_NAME}' is not found.");
					return null;
				}

				string exeFolderPath = serviceMo["PathName"] as string;
				if (string.IsNullOrEmpty(exeFolderPath))
				{
					Logger.TraceError($"CyberArk: Service '{CYBERARK_PROCESS_NAME}' PathName is not found.");
					return null;
				}

				// Handling path with double quote ('"') and spaces
				if (exeFolderPath.StartsWith("\""))
				{
					// A quoted PathName keeps the text between the first two quotes; an unquoted
					// one keeps only the text before the first space, dropping arguments. For
					// example, a quoted C:\Svc Dir\Bin\app.exe followed by arguments gives C:\Svc
					// Dir\Bin\app.exe.
					int lastDQuoteIndex = exeFolderPath.IndexOf("\"", 1);
					exeFolderPath = exeFolderPath.Substring(1, lastDQuoteIndex - 1);
				}
				else
				{
					exeFolderPath = exeFolderPath.Split(' ')[0];
				}

				// Goes two levels up from the executable, to the parent of its folder. Continuing
				// the example, C:\Svc Dir\Bin\app.exe gives C:\Svc Dir, so the SDK is expected at
				// C:\Svc Dir\ApplicationPasswordSdk\NetStandardPasswordSDK.dll.
				var cyberArkWorkingDir = Directory.GetParent(exeFolderPath)?.Parent?.FullName;
				var sdkAssemblyPath = System.IO.Path.Combine(cyberArkWorkingDir, CYBERARK_SDK_FOLDER, CYBERARK_SDK_LIB);

				return sdkAssemblyPath;
			}
			catch (Exception ex)
			{
				Logger.TraceError($"{PROVIDER_NAME}: Error while getting SDK Path.");
				Logger.TraceException(ex);
				return null;
			}
		}

		/// <summary>
		/// Removes each listed metadata key that is present; absent keys are ignored.
		/// </summary>
		private static void RemoveDefaultProperties(Dictionary<string, string> credentialProperties)
		{
			foreach (var cyberArkProp in mCyberArkDefaultProps)
			{
				if (credentialProperties.ContainsKey(cyberArkProp))
				{
					credentialProperties.Remove(cyberArkProp);
				}
			}
		}

		/// <summary>
		/// Method to get credential store stored data. This functions should have all try catch and eat exception.
		/// </summary>
		/// <param name="provider">Provider of the credential store.</param>
		/// <param name="credential">Credential whose information is requested.</param>
		public static Dictionary<string, string> GetCredential(Provider provider, Credential credential)
		{
			var credentialProperties = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			try
			{
				if (mCyberArkSdkPath == null)
				{
					return credentialProperties;
				}

				Logger.TraceInfo($"CyberArk: Requesting credentials for {credential.Name} from CyberArk");
				// Every type and member below is resolved by name from this assembly, so a missing
				// SDK member surfaces as an exception caught at the end of the method.
				var sdkAssembly = Assembly.LoadFile(mCyberArkSdkPath);

				var requesType = sdkAssembly.GetType(TYPE_PSDK_PASSWORD_REQUEST);
				var requestObject = Activator.CreateInstance(requesType);

				requesType = requestObject.GetType();
				var property = requesType.GetProperty("Safe");
				property.SetValue(requestObject, credential[SAFE]);
				property = requesType.GetProperty("Object");
				property.SetValue(requestObject, credential[OBJECT_NAME]);
				property = requesType.GetProperty("Folder");
				property.SetValue(requestObject, credential[FOLDER]);
				// AppID comes from the provider configuration, while safe, object and folder come
				// from the credential's attributes.
				property = requesType.GetProperty("AppID");
				property.SetValue(requestObject, provider[APPLICATION_ID]);
				property = requesType.GetProperty("RequiredProperties");
				// Asks the SDK to also return the account's user name and logon domain in
				// PasswordProperties.
				var method = property.PropertyType.GetMethod("Add");
				method.Invoke(property.GetValue(requestObject), new object[] { "userName" });
				method.Invoke(property.GetValue(requestObject), new object[] { LOGON_DOMAIN });
				var passwordSdk = sdkAssembly.GetType(TYPE_PASSWORD_SDK);
				var passwordSdkMethod = passwordSdk.GetMethod("GetPassword", BindingFlags.Public | BindingFlags.Static);
				var passwordResponse = passwordSdkMethod.Invoke(null, new[] { requestObject });

				var bulkProperties = (Hashtable)passwordResponse.GetType().GetProperty("PasswordProperties").GetValue(passwordResponse);
				// Replaces the dictionary created above, and ToDictionary uses the default
				// comparer, so from here on key lookups such as LogonDomain are case-sensitive.
				credentialProperties = bulkProperties.Cast<DictionaryEntry>().ToDictionary(d => d.Key.ToString(), d => d.Value.ToString());

				var isPasswordset = false;
				// The password arrives as a char array; it is copied into the result, and the
				// array is then zeroed.
				var passwordChars = (char[])passwordResponse.GetType().GetProperty("Content").GetValue(passwordResponse);
				if (passwordChars != null && passwordChars.Length > 0)
				{
					credentialProperties.Add("Password", new string(passwordChars));
					Array.Clear(passwordChars, 0, passwordChars.Length);
					isPasswordset = true;
				}

				// Without a password, the properties read so far are returned as they are, without
				// Name and without the domain and metadata handling below.
				if (!isPasswordset)
				{
					Logger.TraceError($"{PROVIDER_NAME}: {nameof(GetCredential)} failed to retrieve credentials from {PROVIDER_NAME} for {credential.Name}");
					return credentialProperties;
				}

				// Name is added only once a password was obtained. Next, a domain attribute on the
				// credential overrides the SDK value; otherwise a returned LogonDomain entry is
				// renamed to domain, so callers read the domain under that one key.
				credentialProperties.Add("Name", credential.Name);
				// If user requested for different Domain then override Default
				if (credential.Attributes.ContainsKey(DOMAIN))
				{
					credentialProperties[DOMAIN] = credential[DOMAIN];
				}
				else if (credentialProperties.ContainsKey(LOGON_DOMAIN))
				{
					var logonDomain = credentialProperties[LOGON_DOMAIN];
					credentialProperties.Remove(LOGON_DOMAIN);
					credentialProperties[DOMAIN] = logonDomain;
				}

				RemoveDefaultProperties(credentialProperties);
				Logger.TraceInfo("CyberArk: Credentials from CyberArk received successfully.");
			}
			catch (Exception ex) // Eating errors.
			{
				// We know this is thrown when the credential is not found at this service, so just logging that
				if (ex.InnerException != null && ex.InnerException.Message.Contains("APPAP004E"))
				{
					// Invoke wraps errors thrown by the SDK in an exception whose InnerException
					// holds the original; an inner message containing that code is logged as the
					// credential being absent from the store.
					Logger.TraceError("CyberArk: Requested credential is not available in CyberArk");
					Logger.TraceException(ex.InnerException);
				}
				else
				{
					Logger.TraceException(ex);
				}
			}

			return credentialProperties;
		}
	}
}
