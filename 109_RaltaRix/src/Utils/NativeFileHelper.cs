/*
 * Locates native files for the runtime by probing a fixed order of directories, and reports those
 * directories as one semicolon-separated search path. Both methods read the NativeFilePath app
 * setting, the type resolution service's PrivatePath, the application base and application path,
 * and the product search path service when one is registered.
 */
using System;
using System.IO;
using System.Text;
using RaltaRix.TypeManagement;
using Microsoft.Win32;
using System.Configuration;
using Torrovio.Core.Shared.Services;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Utils {
    /// <summary>
    /// This class is used to retrieve files in the environment
    /// </summary>
    public static class NativeFileHelper {
		private const string NATIVE_FILE_PATH_SETTING = "NativeFilePath";

		/// <summary>
		/// Returns the first existing match in this order: each directory of the setting, then
		/// PrivatePath, then either the product service's latest "Runtime3" copy or, without that
		/// service, the application base and then ApplicationPath. When nothing matches it throws
		/// FileNotFoundException or returns null, as throwException selects.
		/// </summary>
		public static string GetNativeFilePath(string file, bool throwException, IServiceProvider serviceProvider) {
			if (string.IsNullOrEmpty(file)) {
				throw new ArgumentNullException("file");
			}
			if (serviceProvider == null) {
				throw new ArgumentNullException("serviceProvider");
			}
			var typeResolutionService 
				= serviceProvider.GetService<IExtendedTypeResolutionService>(true);
			string search;
			string[] searchParts;
			search = ConfigurationManager.AppSettings[NATIVE_FILE_PATH_SETTING];
			if (!string.IsNullOrEmpty(search)) {
				// The setting may hold several directories separated by semicolons; they are tried
				// left to right.
				searchParts = search.Split(';');
				foreach (var dir in searchParts) {
					string test = Path.Combine(dir, file);
					if (File.Exists(test)) {
						return test;
					}
				}
			}
			search = typeResolutionService.PrivatePath;
			if (!string.IsNullOrEmpty(search)) {
				string test = Path.Combine(search, file);
				if (File.Exists(test)) {
					return test;
				}
			}
			var productService = serviceProvider.GetService<IProductSearchPathService>(false);
			if (productService != null) {
				search = productService.GetLatestFile("Runtime3", file);
				if (!string.IsNullOrEmpty(search) && File.Exists(search)) {
					return search;
				}
			}
			else {
				search = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
				if (!string.IsNullOrEmpty(search)) {
					string test = Path.Combine(search, file);
					if (File.Exists(test)) {
						return test;
					}
				}
				search = EnvironmentProperties.ApplicationPath;
				if (!string.IsNullOrEmpty(search)) {
					string test = Path.Combine(search, file);
					if (File.Exists(test)) {
						return test;
					}
				}
			}
			if (throwException) {
				throw new FileNotFoundException("Could not locate file to inject.", file);
			}
			return null;
		}

		public static string GetNativeSearchPath(IServiceProvider serviceProvider) {
			if (serviceProvider == null) {
				throw new ArgumentNullException("serviceProvider");
			}
			var typeResolutionService
				= serviceProvider.GetService<IExtendedTypeResolutionService>(true);
			var result = new StringBuilder();
			var search = ConfigurationManager.AppSettings[NATIVE_FILE_PATH_SETTING];
			if (!string.IsNullOrEmpty(search)) {
				result.Append(search);
			}

			// PrivatePath is listed only outside the design environment.
			if (!EnvironmentProperties.DesignEnvironment) {
				search = typeResolutionService.PrivatePath;
				if (!string.IsNullOrEmpty(search)) {
					if (result.Length > 0) {
						result.Append(';');
					}
					result.Append(search);
				}
			}
			search = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
			if (!string.IsNullOrEmpty(search)) {
				// The trailing separator is trimmed so a base of "C:\App\" compares equal to an
				// ApplicationPath of "C:\App" and is not listed twice, since ApplicationPath is
				// appended next.
				if (search.EndsWith(Path.DirectorySeparatorChar.ToString())) {
					search = search.Substring(0, search.Length - 1);
				}
				if (!search.Equals(EnvironmentProperties.ApplicationPath, StringComparison.OrdinalIgnoreCase)) {
					if (result.Length > 0) {
						result.Append(';');
					}
					result.Append(search);
				}
			}
			search = EnvironmentProperties.ApplicationPath;
			if (!string.IsNullOrEmpty(search)) {
				if (result.Length > 0) {
					result.Append(';');
				}
				result.Append(search);
			}
			var productService 
				= serviceProvider.GetService<IProductSearchPathService>(false);
			if (productService != null) {
				var searchInfoSet = productService.GetSearchPath("Runtime3", "NativeFoundation", true);
				foreach (var info in searchInfoSet) {
					var path = info;
					if (path.EndsWith(Path.DirectorySeparatorChar.ToString())) {
						path = path.Substring(0, path.Length - 1);
					}
					// Product paths are trimmed and compared the same way; repeats among the other
					// sources are kept as they are.
					if (!path.Equals(EnvironmentProperties.ApplicationPath, StringComparison.OrdinalIgnoreCase)) {
						if (result.Length > 0) {
							result.Append(';');
						}
						result.Append(path);
					}
				}
			}
			return result.ToString();
		}

    }
}
