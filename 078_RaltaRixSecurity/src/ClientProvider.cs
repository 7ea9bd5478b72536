/*
 * Loads a credential provider class from an external assembly named in configuration and forwards
 * get and set requests for credentials to it through reflection. The static constructor runs once,
 * before first use. It picks the configured provider entry, loads the assembly, checks that the
 * class implements IClientCredentialProvider from the expected namespace and IDisposable, and
 * caches the three MethodInfo objects. Each GetCredentials or SetCredentials call then creates a
 * fresh instance under a shared lock, invokes the cached method, disposes the instance, and turns
 * the boxed result into a bool with CheckReturnValue. Both calls log through Logger and catch
 * every exception, returning an empty dictionary or false.
 */
using RaltaRix.Security.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RaltaRix.Security
{
	public static class ClientProvider
	{
		#region [  Private members  ]

		private const string NAME_GET_METHOD = "GetCredentials";
		private const string NAME_SET_METHOD = "SetCredentials";
		private const string NAME_DISPOSE_METHOD = "Dispose";
		/// <summary>
		/// Namespace that the IClientCredentialProvider interface must live in; an interface with
		/// the same name in any other namespace is rejected by the static constructor.
		/// </summary>
		private const string NAME_NAMESPACE = "Torrovio.ClientCredentialProvider";
		private const string PROVIDER_NAME = "Client Provider";
		/// <summary>
		/// Shared by both public methods, so that across threads only one provider instance exists
		/// and runs at a time.
		/// </summary>
		private static readonly object mLock = new object();
		#endregion [  Private members  ]

		#region [  Public Properties  ]

		// Caters to direct tracing of individual provider related events
		public static ISecureDataStoreLogger Logger { get; set; }
		#endregion [  Public Properties  ]

		#region [  Private Properties  ]

		private static Provider ClientTypeProvider { get; set; }
		private static string AssemblyName { get; set; }
		private static string ClassName { get; set; }
		private static Type ClassType { get; set; }
		private static MethodInfo GetMethodInfo { get; set; }
		private static MethodInfo SetMethodInfo { get; set; }
		private static MethodInfo DisposeMethodInfo { get; set; }
		#endregion [  Private Properties  ]

		#region [  Ctor  ]

		/// <summary>
		/// Any exception thrown here surfaces as TypeInitializationException on first access to the
		/// class, and the class stays unusable for the rest of the process, so a bad configuration
		/// fails every later call.
		/// </summary>
		static ClientProvider()
		{
			// When ProviderType names the Custom store type, the entry to look for is the one
			// named by CustomProviderName; otherwise ProviderType itself is the entry name.
			var providerName = CredentialManagerConfigHelper.GetCommonSingleton().ProviderType;
			if (providerName == DataStoreType.Custom.ToString())
			{
				providerName = CredentialManagerConfigHelper.GetCommonSingleton().CustomProviderName;
			}

			// Matches an entry whose ProviderType attribute equals the Client type name ignoring
			// case and whose Name equals providerName exactly; a null CredentialManagerConfig
			// short-circuits to null and ends at the throw below.
			ClientTypeProvider = CredentialManagerConfigHelper.GetCommonSingleton().CredentialManagerConfig?.Providers
				.Find(p => ((p["ProviderType"]?.Equals(DataStoreType.Client.ToString(), StringComparison.OrdinalIgnoreCase) ?? false)) && p.Name == providerName);
			if (ClientTypeProvider == null)
			{
				throw new Exception("Client Provider not found in 'CredentialManagerConfig.xml' file.");
			}

			AssemblyName = ClientTypeProvider["AssemblyName"];
			ClassName = ClientTypeProvider["ClassName"];
			if (string.IsNullOrWhiteSpace(AssemblyName))
			{
				throw new ArgumentNullException($"'AssemblyName' value is invalid in the client provider '{providerName}'.");
			}

			if (string.IsNullOrWhiteSpace(ClassName))
			{
				throw new ArgumentNullException($"'ClassName' value is invalid in the client provider '{providerName}'.");
			}

			// LoadFrom treats AssemblyName as a file path to the assembly.
			var assembly = Assembly.LoadFrom(AssemblyName);
			var classType = assembly?.GetType(ClassName);
			if (classType == null)
			{
				throw new TypeAccessException(ClassName + " class is not found in the provided assembly.");
			}

			// GetInterface looks up by simple name only, so the namespace comparison that follows
			// is what pins the exact interface.
			var interfaceType = classType.GetInterface("IClientCredentialProvider");
			if (interfaceType == null || interfaceType.Namespace != NAME_NAMESPACE)
			{
				throw new NotImplementedException($"Interface IClientCredentialProvider not implemented by the provided assembly {AssemblyName} in class {ClassName}.");
			}

			ClassType = classType;

			var methodInfo = interfaceType.GetMethod(NAME_GET_METHOD);
			if (methodInfo == null)
			{
				throw new NotImplementedException($"Method {NAME_GET_METHOD} not implemented by the provided assembly {AssemblyName} in class {ClassName}.");
			}

			GetMethodInfo = methodInfo;

			methodInfo = interfaceType.GetMethod(NAME_SET_METHOD);
			if (methodInfo == null)
			{
				throw new NotImplementedException($"Method {NAME_SET_METHOD} not implemented by the provided assembly {AssemblyName} in class {ClassName}.");
			}

			SetMethodInfo = methodInfo;

			interfaceType = classType.GetInterface("IDisposable");
			if (interfaceType == null)
			{
				throw new NotImplementedException($"Interface IDisposable not implemented by the provided assembly {AssemblyName} in class {ClassName}.");
			}

			methodInfo = interfaceType.GetMethod(NAME_DISPOSE_METHOD);
			if (methodInfo == null)
			{
				throw new NotImplementedException($"Method {NAME_DISPOSE_METHOD} not implemented by the provided assembly {AssemblyName} in class {ClassName}.");
			}

			DisposeMethodInfo = methodInfo;
		}
		#endregion [  Ctor  ]

		/// <summary>
		/// Returns Name, Domain, UserName and Password on success, and an empty dictionary on any
		/// failure, including a missing credential name or a non-true result from the provider.
		/// </summary>
		public static Dictionary<string, string> GetCredentials(Credential credential)
		{
			var result = new Dictionary<string, string>();
			var applicationKey = credential.Name;

			Logger.TraceInfo($"{PROVIDER_NAME}: Requesting credentials for {applicationKey} from {ClassName}.");
			try
			{
				if (string.IsNullOrEmpty(applicationKey))
				{
					throw new ArgumentNullException("applicationKey");
				}

				// Slots 2 to 4 start as null and are filled by the provider: Invoke copies
				// by-reference arguments back into this array, which is why domain, user name and
				// password are read from parameters afterwards rather than from the return value.
				var parameters = new object[] { applicationKey, credential.Attributes, null, null, null };

				object invokeResult = null;
				lock (mLock)
				{ // Need concurrency handling since we use External Secure Store Client DLL for Desktop Modeller flow
					// A new instance is created and disposed inside the lock on every call, so no
					// provider state carries over between requests.
					var providerInstance = Activator.CreateInstance(ClassType); // No need to throw exception if instance creation fails.
					Logger.TraceInfo($"Workgroup: {credential["Workgroup"]}, CurrentUser: {credential["CurrentUser"]}, Domain: {credential["Domain"]}, AdapterFriendlyName: {credential["AdapterFriendlyName"]}, RobotName: {credential["RobotName"]}, MachineName: {credential["MachineName"]} values for {applicationKey} to Client");
					invokeResult = GetMethodInfo.Invoke(providerInstance, parameters);
					_ = DisposeMethodInfo.Invoke(providerInstance, null);
				}

				// Only a boxed true counts as success; false, null or a non-bool return all take
				// the failure branch.
				var valueStatus = CheckReturnValue(invokeResult);
				if (valueStatus)
				{
					result["Name"] = credential.Name;
					// Convert.ToString turns a slot left null into an empty string, so all four
					// keys are present on success. For example, a provider that returns true and
					// sets only the password yields empty Domain and UserName.
					result["Domain"] = Convert.ToString(parameters[2]);
					result["UserName"] = Convert.ToString(parameters[3]);
					result["Password"] = Convert.ToString(parameters[4]);
					Logger.TraceInfo($"{PROVIDER_NAME}: Credentials from {ClientTypeProvider.Name} received successfully for {applicationKey}.");
				}
				else
				{
					Logger.TraceError($"{PROVIDER_NAME}: Failed to receive credentials from {ClientTypeProvider.Name} for {applicationKey}.");
				}
			}
			catch (Exception ex)
			{
				Logger.TraceError($"{PROVIDER_NAME}: Exception thrown while requesting credentials from {ClientTypeProvider.Name} for {applicationKey}.");
				Logger.TraceException(ex);
			}

			return result;
		}

		/// <summary>
		/// Passes domain, userName and password in the last three slots and reports the provider's
		/// bool result; any exception, including the one for an empty applicationKey, is logged and
		/// turned into false.
		/// </summary>
		public static bool SetCredentials(string applicationKey, Credential credential, string domain, string userName, string password)
		{
			// Logging at INFO since this is a application framework
			Logger.TraceInfo("Client Provider: Requesting Set credentials for " + applicationKey + " to Client");
			try
			{
				if (string.IsNullOrEmpty(applicationKey))
				{
					throw new ArgumentNullException("applicationKey");
				}

				var parameters = new object[] { applicationKey, credential.Attributes, domain, userName, password };

				object invokeResult = null;
				lock (mLock)
				{ // Need concurrency handling since we use External Secure Store Client DLL for Desktop Modeller flow
					var providerInstance = Activator.CreateInstance(ClassType); // No need to throw exception if instance creation fails.
					Logger.TraceInfo($"Workgroup: {credential["Workgroup"]}, CurrentUser: {credential["CurrentUser"]}, Domain: {credential["Domain"]} values for {applicationKey} to Client");
					invokeResult = SetMethodInfo.Invoke(providerInstance, parameters);
					_ = DisposeMethodInfo.Invoke(providerInstance, null);
				}

				var successStatus = CheckReturnValue(invokeResult);
				if (successStatus)
				{
					Logger.TraceInfo($"{PROVIDER_NAME}: Credentials in {ClientTypeProvider.Name} set successfully for {applicationKey}.");
				}
				else
				{
					Logger.TraceError($"{PROVIDER_NAME}: Failed to set credentials in {ClientTypeProvider.Name} for {applicationKey}.");
				}

				return successStatus;
			}
			catch (Exception ex)
			{
				Logger.TraceError($"{PROVIDER_NAME}: Exception thrown while setting credentials in {ClientTypeProvider.Name} for {applicationKey}.");
				Logger.TraceException(ex);
				return false;
			}
		}

		/// <summary>
		/// Pattern match that is true only when result is a bool holding true, so a provider
		/// returning null or an int 1 is treated as failure.
		/// </summary>
		private static bool CheckReturnValue(object result)
		{
			if (result is bool b && b)
			{
				return b;
			}

			return false;
		}
	}
}
