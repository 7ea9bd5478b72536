/*
 * Supplies product names, the file names of the runtime, studio and deployment executables, and
 * icon and image resources, mostly by key lookup in a resource set held by a separate branding
 * assembly. Every lookup goes through GetString, GetObject or GetImage, which call
 * GetResourceManager. That method loads the branding assembly on first use and keeps one
 * ResourceManager for all later calls. Lookup failures are published to diagnostics and returned
 * as an empty string or null instead of being thrown, so callers get blank names rather than
 * exceptions. The executable-name overloads all lead to one switch over RuntimePlatform that
 * chooses between the 32-bit and 64-bit runtime names.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using RaltaRix;
using RaltaRix.Diagnostics;

namespace RaltaRix
{
	/// <summary>
	/// Provides branding details for the product.
	/// </summary>
	public static class BrandingResourceManager 
	{
		#region Static Fields
		/// <summary>
		/// The assembly name
		/// </summary>
		private static string mAssemblyName = "RaltaRix.Branding";
		/// <summary>
		/// The resource name
		/// </summary>
		private static string mResourceName = "BrandResources";
		/// <summary>
		/// The resource manager
		/// </summary>
		private static ResourceManager mResourceManager;
		#endregion

		#region Constants

		#region Product Branding Strings
		/// <summary>
		/// The product name base constant
		/// </summary>
		private const string PRODUCT_NAME_BASE = "ProductNameBase";
		/// <summary>
		/// The product icon constant
		/// </summary>
		private const string PRODUCT_ICON = "RaltaRix";
		private const string STUDIO_NAME = "ProductNameStudio";
		/// <summary>
		/// The runtime name constant
		/// </summary>
		private const string RUNTIME_NAME = "ProductNameRuntime";
		/// <summary>
		/// The runtime image constant.
		/// </summary>
		private const string RUNTIME_IMAGE = "LogoRuntime";
		#endregion

		#region Branding Keys
		/// <summary>
		/// Keys into the branding resource set; the stored values are file names without extension,
		/// which the getters below extend with .exe or .dll.
		/// </summary>
		private const string RUNTIME_EXECUTABLE_NAME = "RuntimeProductExecutableFileName";
		private const string RUNTIME_EXECUTABLE_X64_NAME = "RuntimeProductExecutable64FileName";
		private const string RUNTIME_CORE_ASSEMBLY_NAME = "RuntimeCoreAssemblyFileName";
		private const string STUDIO_INTEGRATED_SHELL_EXECUTABLE_NAME = "IntegratedShellExecutableFileName";
		private const string STUDIO_ISOLATED_SHELL_EXECUTABLE_NAME = "IsolatedShellExecutableFileName";
		private const string STUDIO_SHELL_ASSEMBLY_NAME = "StudioShellAssemblyFileName";
		private const string DEPLOYMENT_UTILITY_EXECUTABLE_NAME = "DeploymentUtilityExecutableFileName";
		#endregion

		#endregion

		// static constructor...
		/// <summary>
		/// Initializes static members of the <see cref="BrandingResourceManager"/> type.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static BrandingResourceManager ()
		{
		}


		#region Branding Methods

		/// <summary>
		/// Gets the product name base.
		/// </summary>
		/// <returns></returns>
		public static string GetProductNameBase ()
		{
			// Returns a fixed literal and does not read the resource set, so swapping the branding
			// assembly does not change this value.
			String result = "Torrovio Robot";
			return result;
		}

		/// <summary>
		/// Gets the name of the studio.
		/// </summary>
		/// <returns></returns>
		public static string GetStudioName ()
		{
			// Also a fixed literal, independent of the branding resources.
			String result = "Robot Studio";
			return result;
		}

		/// <summary>
		/// Gets the name of the runtime.
		/// </summary>
		/// <returns></returns>
		public static string GetRuntimeName ()
		{
			return GetString(RUNTIME_NAME);
		}

		/// <summary>
		/// Gets the runtime executable file name.
		/// </summary>
		/// <param name="includeExtension">if set to <c>true</c> [include extension].</param>
		/// <returns></returns>
		public static string GetRuntimeExecutableFileName (bool includeExtension)
		{
			// Delegates with RuntimePlatform.Default, which the switch below resolves to the
			// 32-bit runtime name.
			return GetRuntimeExecutableFileName(RuntimePlatform.Default, includeExtension);
		}

		/// <summary>
		/// Gets the runtime executable file name.
		/// </summary>
		/// <param name="platform">The runtime platform.</param>
		/// <param name="includeExtension">if set to <c>true</c> [include extension].</param>
		/// <returns></returns>
		public static string GetRuntimeExecutableFileName(RuntimePlatform platform, bool includeExtension)
		{
			// Passes mustExist as true, so an x64 request falls back to the 32-bit name when the
			// 64-bit file is absent.
			return GetRuntimeExecutableFileName(platform, includeExtension, true);
		}

		/// <summary>
		/// Gets the runtime executable file name.
		/// </summary>
		/// <param name="platform">The runtime platform.</param>
		/// <param name="includeExtension">if set to <c>true</c> [include extension].</param>
		/// <param name="mustExist">if set to <c>true</c> [must exist].</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentException">Invalid runtime platform: + platform.ToString()</exception>
		public static string GetRuntimeExecutableFileName(RuntimePlatform platform, bool includeExtension, bool mustExist)
		{
			String executableName;
			// Default and x32 share the 32-bit name, x64 gets the 64-bit name only on a 64-bit OS,
			// and any other enum value raises ArgumentException.
			switch (platform)
			{
				case RuntimePlatform.Default:
				case RuntimePlatform.x32:
					executableName = GetString(RUNTIME_EXECUTABLE_NAME);
					break;
				case RuntimePlatform.x64:
					// On a 32-bit OS an x64 request still gets the 32-bit executable name, and no
					// file check is made.
					if (EnvironmentProperties.Is32bitOS)
                        executableName = GetString(RUNTIME_EXECUTABLE_NAME);
					else 
					{
						executableName = GetString(RUNTIME_EXECUTABLE_X64_NAME);
						if (mustExist)
						{
							// The existence check always probes the name plus .exe inside
							// ApplicationPath, whatever includeExtension says.
							String fileName = Path.Combine(EnvironmentProperties.ApplicationPath, executableName + ".exe");
							if (!File.Exists(fileName))
							{
								// for backwards compatability, use 32-bit process to launch active portal
								executableName = GetString(RUNTIME_EXECUTABLE_NAME);

								Diagnostic.TraceVerbose(String.Format("64-bit {0} is not found, use 32-bit one instead.", GetRuntimeName()));
							}
						}
					}
					break;
				default:
					throw new ArgumentException("Invalid runtime platform: " + platform.ToString());
			}

			// Only the extension depends on includeExtension; without it the bare resource value
			// is returned.
			return includeExtension ? executableName + ".exe" : executableName;
		}

		/// <summary>
		/// Gets the runtime executable full path.
		/// </summary>
		/// <param name="platform">The runtime platform.</param>
		/// <returns></returns>
		public static string GetRuntimeExecutableFullPath(RuntimePlatform platform)
		{
			// Defaults mustExist to true, so an x64 path is used only if that file was found on
			// disk, and the 32-bit path otherwise.
			return GetRuntimeExecutableFullPath(platform, true);
		}
		/// <summary>
		/// Gets the runtime executable full path.
		/// </summary>
		/// <param name="platform">The runtime platform.</param>
		/// <param name="mustExist">if set to <c>true</c> [must exist].</param>
		/// <returns></returns>
		public static string GetRuntimeExecutableFullPath(RuntimePlatform platform, bool mustExist)
		{
			// Always asks for the extension, so the combined path ends in .exe.
			string execName = GetRuntimeExecutableFileName(platform, true, mustExist);
			string result = System.IO.Path.Combine(EnvironmentProperties.ApplicationPath, execName);
			return result;
		}


		/// <summary>
		/// Gets the name of the runtime core assembly file name.
		/// </summary>
		/// <returns></returns>
		public static string GetRuntimeCoreAssemblyFileName (bool includeExtension)
		{
			if (includeExtension)
				return GetString(RUNTIME_CORE_ASSEMBLY_NAME) + ".dll";
			else
				return GetString(RUNTIME_CORE_ASSEMBLY_NAME);
		}

		/// <summary>
		/// Gets the agent deployment utility executable file name.
		/// </summary>
		/// <param name="includeExtension">if set to <c>true</c> [include extension].</param>
		/// <returns></returns>
		public static string GetDeploymentUtilityExecutableFileName(bool includeExtension)
		{
			string name = GetString(DEPLOYMENT_UTILITY_EXECUTABLE_NAME);
			if (includeExtension)
				return name + ".exe";
			else
				return name;
		}

		/// <summary>
		/// Gets the name of the studio shell assembly.
		/// </summary>
		/// <param name="includeExtension">if set to <c>true</c> [include extension].</param>
		/// <returns></returns>
		public static string GetStudioShellAssemblyName (bool includeExtension)
		{
			if (includeExtension)
				return GetString(STUDIO_SHELL_ASSEMBLY_NAME) + ".dll";
			else
				return GetString(STUDIO_SHELL_ASSEMBLY_NAME);
		}
		/// <summary>
		/// Gets the name of the studio isolated shell file.
		/// </summary>
		/// <param name="includeExtension">if set to <c>true</c> [include extension].</param>
		/// <returns></returns>
		public static string GetStudioIsolatedShellFileName(bool includeExtension)
		{
			string shellFileName = GetString(STUDIO_ISOLATED_SHELL_EXECUTABLE_NAME);
			if (includeExtension)
				return shellFileName + ".exe";
			else
				return shellFileName;
		}
		/// <summary>
		/// Gets the name of the studio integrated shell file.
		/// </summary>
		/// <param name="includeExtension">if set to <c>true</c> [include extension].</param>
		/// <returns></returns>
		public static string GetStudioIntegratedShellFileName(bool includeExtension)
		{
			string shellFileName = GetString(STUDIO_INTEGRATED_SHELL_EXECUTABLE_NAME);
			if (includeExtension)
				return shellFileName + ".exe";
			else
				return shellFileName;
		}


		#endregion

		#region Branding Resources Methods

		/// <summary>
		/// Gets the string.
		/// </summary>
		/// <param name="resourceName">Name of the resource.</param>
		/// <returns></returns>
		public static string GetString (string resourceName)
		{
			try
			{
				// ResourceManager.GetString returns null for a key that is not in the set, so
				// callers can receive null as well as the empty string from the catch.
				return GetResourceManager().GetString(resourceName);
			}
			catch (Exception x)
			{
				// Any failure is published and swallowed here, including the FileNotFoundException
				// from GetResourceManager when the branding assembly cannot be found.
				Diagnostic.PublishException(x);
				return String.Empty;
			}
		}

		/// <summary>
		/// Gets the object.
		/// </summary>
		/// <param name="resourceName">Name of the resource.</param>
		/// <returns></returns>
		public static object GetObject (string resourceName)
		{
			try
			{
				return GetResourceManager().GetObject(resourceName);
			}
			catch (Exception x)
			{
				Diagnostic.PublishException(x);
				return null;
			}
		}

		/// <summary>
		/// Gets the product icon.
		/// </summary>
		/// <returns></returns>
		public static Icon GetProductIcon()
		{
			try
			{
				// The as cast yields null when the resource exists but is not an Icon; a missing
				// key gives null too.
				return GetResourceManager().GetObject(PRODUCT_ICON) as Icon;
			}
			catch (Exception x)
			{
				Diagnostic.PublishException(x);
				return null;
			}
		}

		/// <summary>
		/// Gets the runtime image.
		/// </summary>
		/// <returns></returns>
		public static Image GetRuntimeImage()
		{
			return GetImage(RUNTIME_IMAGE);
		}

		/// <summary>
		/// Gets the image.
		/// </summary>
		/// <param name="resourceName">Name of the resource.</param>
		/// <returns></returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
		public static Image GetImage(string resourceName)
		{
			try
			{
				// A missing key and a non-Image object both give null, and so does any exception
				// after it is published.
				return GetResourceManager().GetObject(resourceName) as Image;
			}
			catch (Exception x)
			{
				Diagnostic.PublishException(x);
				return null;
			}
		}

		/// <summary>
		/// Gets the resource manager.
		/// </summary>
		/// <returns></returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.Reflection.Assembly.LoadFrom")]
		private static ResourceManager GetResourceManager()
		{
			// Only the first successful call builds the manager; if loading throws, the field
			// stays null and the next lookup tries again.
			if (mResourceManager == null)
			{
				// Loads by simple name through the normal probing rules; the path-based fallback
				// below runs only if this yields null.
				Assembly assembly = Assembly.Load(new AssemblyName(mAssemblyName));
				if (assembly == null)
				{
					String path = EnvironmentProperties.ApplicationPath;

					// The fallback location is the application directory plus the assembly name
					// with .dll appended.
					String brandingLocation = Path.Combine(path, mAssemblyName + ".dll");
					if (!File.Exists(brandingLocation))
						throw new FileNotFoundException("BrandingResourceManager cannot load branding resource assembly.", brandingLocation);

					assembly = Assembly.LoadFrom(brandingLocation);
				}
				// The base name is assembly name, dot, resource name, here
				// RaltaRix.Branding.BrandResources, which must match the embedded .resources name
				// in that assembly.
				mResourceManager = new ResourceManager(mAssemblyName + "." + mResourceName, assembly);
			}
			return mResourceManager;
		}

		#endregion
	}
}
