using System;
using System.Reflection;
using System.Collections.Generic;
using Translators.DotNet.Common;
using RaltaRix.Translators;
using Torrovio.Common;
using Torrovio.Interop;

namespace Torrovio.Brokers.Platform.DotNet
{
	/// <summary>
	/// Holds at most one broker per UI framework. Brokers are loaded either from an explicit
	/// configured list or as framework assemblies appear in the AppDomain.
	/// </summary>
	internal class FrameworkBrokers
	{
		#region Events... ---------------------//

		public delegate void FrameworkBrokerCreatedDelegate(IFrameworkBroker frameworkBroker);

		public event FrameworkBrokerCreatedDelegate FrameworkBrokerCreated;

		#endregion

		#region Properties... 

		public IFrameworkBroker[] AllFrameworkBrokers
		{
			get
			{
				// Returns a copy, so brokers loaded after this call do not appear in the array.
				List<IFrameworkBroker> results = new List<IFrameworkBroker>(mFrameworkBrokers.Values);
				return results.ToArray();
			}
		}

		#endregion

		#region Methods... --------------------//

		private Dictionary<string, DotNetUiFramework> mFrameworkAssemblies = new Dictionary<string, DotNetUiFramework>();
		private Dictionary<DotNetUiFramework, IFrameworkBroker> mFrameworkBrokers = new Dictionary<DotNetUiFramework, IFrameworkBroker>();
		private IPlatformBroker mPlatformBroker;
		private const string WINFORMS_BROKER_NAME = "Torrovio.Brokers.Framework.DotNetWinforms.v20.dll";
		private const string WPF_BROKER_NAME = "Torrovio.Brokers.Framework.DotNetWpf.v20.dll";
		private const string ClassName = "FrameworkBrokers";

		/// <summary>
		/// Initializes the FrameworkBrokers container.
		/// </summary>
		/// <param name="platformBroker">The runtime IPlatformBroker.</param>
		public void Initialize(IPlatformBroker platformBroker)
		{
			const string methodName = "FrameworkBrokers.Initialize";

			mPlatformBroker = platformBroker;

			// GetConfiguredFrameworks reads through mPlatformBroker, so it must run after the
			// assignment above.
			List<DotNetUiFramework> configFrameworks = GetConfiguredFrameworks();
			if (configFrameworks.Count == 0)
			{
				// No configuration for which framework brokers to load.  We will kick off an AssemblyLoad
				// handler to listen for the target Frameworks to be loaded.				
				AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;
				// The handler is attached before scanning assemblies that are already loaded, so
				// an assembly loaded between the two steps is not missed. A framework seen by both
				// paths is skipped the second time by LoadFramework.
				LoadBrokersForExistingAssemblies();				
			}
			else
			{
				// Only load brokers for the frameworks specified in the advanced config
				foreach (DotNetUiFramework framework in configFrameworks)	
				{
					// With an explicit list no AssemblyLoad handler is attached, so frameworks not
					// listed are never loaded later.
					LoadFramework(framework);
				}
			}

			ScoutInterop.Trace(Logging.LogServer, TraceLevel.Informational, methodName + ": Initialized");
		}

		public IFrameworkBroker GetFrameworkBroker(DotNetUiFramework uiFramework)
		{
			const string methodName = "FrameworkBrokers.GetFrameworkBroker";

			if (mFrameworkBrokers.ContainsKey(uiFramework))
				return mFrameworkBrokers[uiFramework];

			ScoutInterop.Trace(Logging.LogServer, TraceLevel.Critical, $"{methodName}: No {nameof(IFrameworkBroker)} loaded for {uiFramework}");
			return null;
		}

		public IFrameworkBroker GetFrameworkBrokerForWindow(IntPtr hwnd, string className)
		{
			// The first broker that claims the window wins, in dictionary enumeration order.
			foreach(IFrameworkBroker broker in mFrameworkBrokers.Values)
			{
				if (broker.IsFrameworkWindow(hwnd, className))
					return broker;
			}

			return null;
		}

		/// <summary>
		/// Allows the .Net translator to cleanup a .Net control that is no longer used by the Agent.
		/// </summary>
		/// <param name="o">An Object passed to us in the IVirtualControlTranslator.FreeControl call.</param>
		/// <returns>Returns true if we handled this object, otherwise false.</returns>
		public bool UntrackControl(object o)
		{
			// The search stops at the first broker that reports it handled the object.
			foreach (IFrameworkBroker broker in mFrameworkBrokers.Values)
			{
				if (broker.UntrackControl(o))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the Hwnd for the top-level ancestor of a .Net object Id.
		/// </summary>
		/// <param name="objectId">The Id for a tracked .Net object.</param>
		/// <returns>The control handle of the top-level parent window for this object.</returns>
		public IntPtr GetTopLevelHwndForObject(ulong objectId)
		{
			foreach (IFrameworkBroker broker in mFrameworkBrokers.Values)
			{
				IntPtr hwnd = broker.GetTopLevelHwndForObject(objectId);
				// IntPtr.Zero from a broker means that broker does not track the object, so the
				// next one is asked.
				if (hwnd != IntPtr.Zero)
				{
					return hwnd;
				}
			}

			return IntPtr.Zero;
		}

		#endregion

		#region Private... --------------------//

		private Dictionary<string, DotNetUiFramework> FrameworkAssemblies
		{
			get
			{
				// Filled on first use. The ".ni" names map native-image assemblies to the same
				// framework. Several WPF assemblies map to Wpf, and LoadFramework ignores every
				// one after the first.
				if (mFrameworkAssemblies.Count == 0)
				{
					// WinForms
					mFrameworkAssemblies["System.Windows.Forms"] = DotNetUiFramework.WinForms;
					mFrameworkAssemblies["System.Windows.Forms.ni"] = DotNetUiFramework.WinForms;

					// WPF
					mFrameworkAssemblies["PresentationCore"] = DotNetUiFramework.Wpf;
					mFrameworkAssemblies["PresentationCore.ni"] = DotNetUiFramework.Wpf;
					mFrameworkAssemblies["PresentationFramework"] = DotNetUiFramework.Wpf;
					mFrameworkAssemblies["PresentationFramework.ni"] = DotNetUiFramework.Wpf;

					// Sparkle in WPF 4.0
					mFrameworkAssemblies["PresentationNative_v0400"] = DotNetUiFramework.Wpf;
				}

				return mFrameworkAssemblies;
			}
		}

		private void LoadBrokersForExistingAssemblies()
		{
			const string methodName = "FrameworkBrokers.LoadBrokersForExistingAssemblies";
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly assembly in assemblies)
			{
				ScoutInterop.Trace(Logging.LogServer, TraceLevel.Informational, $"{methodName}: Examining already-loaded {assembly}");
				CheckAssembly(assembly);
			}
		}

		private void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
		{
			const string methodName = "FrameworkBrokers.CurrentDomain_AssemblyLoad";
			ScoutInterop.Trace(Logging.LogServer, TraceLevel.Informational, $"{methodName}: Assembly {args.LoadedAssembly} loaded");
			CheckAssembly(args.LoadedAssembly);
		}

		private void CheckAssembly(Assembly assembly)
		{
			string assemblyName = assembly.GetName().Name;

			// Matching uses the dictionary's default comparer, so assembly names must match in
			// exact case.
			if (FrameworkAssemblies.ContainsKey(assemblyName))
			{
				LoadFramework(FrameworkAssemblies[assemblyName]);
			}
		}

		private void LoadFramework(DotNetUiFramework framework)
		{
			const string methodName = "FrameworkBrokers.LoadFramework";

			// This check makes repeated triggers for one framework harmless: a second WPF assembly
			// load, or a framework listed twice in configuration.
			if (mFrameworkBrokers.ContainsKey(framework))
			{
				// This framework has already been loaded. Bail.
				ScoutInterop.Trace(Logging.LogServer, TraceLevel.Error, $"{methodName}: Framework {framework} is already loaded.  Skipping load");
				return;
			}

			// Determine the name of the correct FrameworkBroker assembly
			string assemblyName = null;
			switch (framework)
			{
				case DotNetUiFramework.WinForms:
					assemblyName = WINFORMS_BROKER_NAME;
					break;
				case DotNetUiFramework.Wpf:
					assemblyName = WPF_BROKER_NAME;
					break;
				default:
					ScoutInterop.Trace(Logging.LogServer, TraceLevel.Critical, $"{methodName}: Unknown DotNetUiFramework {framework}");
					break;
			}

			if (assemblyName != null)
			{
				// We found the correct assembly name - attempt to load it
				string assemblyLocation = GetFileLocation(assemblyName);
				// The resolver result may hold several paths separated by ';'. Each is loaded in
				// order, but only the assembly from the last path is searched for the attribute
				// below.
				String[] assemblyLocations = string.IsNullOrEmpty(assemblyLocation) ? new String[0] : assemblyLocation.Split(';');
				Assembly foundAssembly = null;
				foreach (var location in assemblyLocations)
				{
					foundAssembly = Assembly.LoadFrom(location);
					ScoutInterop.Trace(Logging.LogServer, TraceLevel.Warning, methodName + ": Loading " + location);
				}
																
				if (foundAssembly != null)
				{
					// This assembly has the DotNetFrameworkBrokerAttribute which must point to the type/method
					// to create and initialize the Broker
					object[] customAttributes = foundAssembly.GetCustomAttributes(typeof(DotNetFrameworkBrokerAttribute), false);
					// Only the first DotNetFrameworkBrokerAttribute is used if an assembly carries
					// several.
					if (customAttributes != null && customAttributes.Length > 0 && customAttributes[0] is DotNetFrameworkBrokerAttribute)
					{
						DotNetFrameworkBrokerAttribute scoutBrokerAttribute = customAttributes[0] as DotNetFrameworkBrokerAttribute;

						// Find the type in the assembly
						Type type = foundAssembly.GetType(scoutBrokerAttribute.TypeName);
						if (type != null)
						{
							// Find the static method in the type
							MethodInfo method = type.GetMethod(scoutBrokerAttribute.MethodName);
							if (method != null)
							{
								// Invoke the static method to create an instance of the broker.
								IFrameworkBroker frameworkBroker = method.Invoke(null, null) as IFrameworkBroker;
								if (frameworkBroker != null)
								{
									ScoutInterop.Trace(Logging.LogServer, TraceLevel.Warning, $"{methodName}: Obtained {nameof(IFrameworkBroker)} for {frameworkBroker.Name}");

									// Store IFrameworkBroker
									mFrameworkBrokers[framework] = frameworkBroker;

									// Add associated DotNetTranslators
									mPlatformBroker.TranslatorManager.AddConfiguredTranslators(frameworkBroker.ConfiguredTranslators);

									// Alert consumers of the creation of a IFrameworkBroker
									FrameworkBrokerCreated?.Invoke(frameworkBroker);
								}
								else
								{
									ScoutInterop.Trace(Logging.LogServer, TraceLevel.Critical, methodName + ": Method " + scoutBrokerAttribute.TypeName + "." + scoutBrokerAttribute.MethodName + " returned null");
								}
							}
							else
							{
								ScoutInterop.Trace(Logging.LogServer, TraceLevel.Critical, methodName + ": Method " + scoutBrokerAttribute.TypeName + "." + scoutBrokerAttribute.MethodName + " not found in assembly " + assemblyLocation);
							}
						}
						else
						{
							ScoutInterop.Trace(Logging.LogServer, TraceLevel.Critical, methodName + ": Type " + scoutBrokerAttribute.TypeName + " not found in assembly " + assemblyLocation);
						}
					}
					else
					{
						ScoutInterop.Trace(Logging.LogServer, TraceLevel.Critical, methodName + ": DotNetFrameworkBrokerAttribute not found in assembly " + assemblyLocation);
					}
				}
				else
				{
					ScoutInterop.Trace(Logging.LogServer, TraceLevel.Critical, methodName + ": Assembly " + assemblyLocation + " not found");
				}
			}
		}

		//
		// Retrieves the specified file location for version net35	
		//
		private string GetFileLocation(String assemblyNameOnly)
		{
			return RpcInterop.GetFileLocationTFM(assemblyNameOnly, "net35");
		}

		//
		// Determine if the XrayDotNetFrameworks setting is in the advanced configuration.
		// If it is present, we will only intialize specified frameworks and avoid the
		// extra load step of discovering that frameworks exist in the AppDomain.
		//
		private List<DotNetUiFramework> GetConfiguredFrameworks()
		{
			List<DotNetUiFramework> result = new List<DotNetUiFramework>();
			string jsonString;
			string xrayframeworks;
			// Any failure reading or parsing the advanced configuration returns an empty list,
			// which switches Initialize to automatic discovery.
			if (AdvancedConfigurationHelper.GetAdvancedConfigJson(mPlatformBroker.VirtualBroker.ReponseWindowHandle, out jsonString))
			{
				if (AdvancedConfigurationHelper.ParseStringConfiguration(jsonString, "XrayDotNetFrameworks", out xrayframeworks))
				{
					// Names are matched exactly and case-sensitively. "Wpf,WinForms" yields both
					// frameworks, while "wpf" or " WinForms" with a leading space is silently
					// dropped.
					var frameworks = xrayframeworks.Split(',');
					foreach (var framework in frameworks)
					{
						if (framework == "Wpf")
							result.Add(DotNetUiFramework.Wpf);
						else if (framework == "WinForms")
							result.Add(DotNetUiFramework.WinForms);
					}
				}
			}
			return result;
		}

			#endregion
		}
}
