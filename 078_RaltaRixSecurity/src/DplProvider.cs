using RaltaRix.Security.Configuration;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RaltaRix.Security
{
	/// <summary>
	/// Gets a password from the W0095751_Proxy assembly. The assembly is loaded by strong name,
	/// with version and token taken from the provider config.
	/// </summary>
	internal class DplProvider
	{
		#region [  Private members  ]
		private const string PROVIDER_NAME = "Dpl Provider";
		#endregion [  Private members  ]

		#region [  Public Properties  ]

		// Caters to direct tracing of individual provider related events
		public static ISecureDataStoreLogger Logger { get; set; }
		#endregion [  Public Properties  ]
		/// <summary>
		/// Method to get credential store stored data. This functions should have all try catch and eat exception.
		/// </summary>
		/// <param name="provider">Provider of the credential store.</param>
		/// <param name="credential">Credential whose information is requested.</param>
		public static Dictionary<string, string> GetCredential(Provider provider, Credential credential)
		{
			Dictionary<string, string> credentialProperties = new Dictionary<string, string>();
			string secretMessageText = null;
			try
			{
				// Logging it as Info since it's useful to see what requests are being made.
				Logger.TraceInfo("Dpl Provider: Requesting credentials for " + credential.Name + " from DPL.");

				var tokenKey = "PublicKeyToken";
				var dplProviderAssemblyName = "W0095751_Proxy, Culture=neutral, Version=" + provider["Version"] + ", " + tokenKey + "=" + provider[tokenKey];
				Assembly assembly = Assembly.Load(dplProviderAssemblyName);
				Type type = assembly.GetType("W0095751_Proxy.GetPassWord");
				object obj = Activator.CreateInstance(type);
				MethodInfo method = type.GetMethod("GetAccountPassWord");

				// The third slot is an out parameter. It goes in as null and is read back from the
				// array after Invoke.
				var methodParams = new object[] { credential["Domain"], credential["UserName"], secretMessageText };
				object responseResult = method.Invoke(obj, methodParams);
				secretMessageText = methodParams[2]?.ToString();

				// Success is judged by a non-empty password, not by the return value, which is
				// only logged.
				if (!string.IsNullOrEmpty(secretMessageText))
				{
					credentialProperties.Add("Password", secretMessageText);
					credentialProperties.Add("Name", credential.Name);
					credentialProperties.Add("Domain", credential["Domain"]);
					credentialProperties.Add("UserName", credential["UserName"]);
					Logger.TraceInfo("Dpl Provider: Credentials from DPL received successfully.");
				}
				else
				{
					Logger.TraceInfo($"{PROVIDER_NAME}: Failed to retrieve credentials from DPL. Return Value: {responseResult}");
				}
			}
			catch (Exception ex) // Eating errors.
			{
				// Exceptions are logged and an empty dictionary is returned.
				Logger.TraceException(ex);
			}

			return credentialProperties;
		}
	}
}
