using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Torrovio.Updater.Configuration;

namespace Torrovio.Updater.TypeManagement
{
	/// <summary>
	/// Class resolves the product related file system paths.
	/// Currently, the implementation is based on the environment variables:
	/// TORROVIO_PRODUCT_&lt;product_name&gt;
	/// - product path: _test_ - is for the development environment.  
	/// TORROVIO_PRODUCT_NATIVEFOUNDATION - path to the PNF (no product name is appended).  
	/// TORROVIO_PNF_PATH - path to the Native Foundation
	/// </summary>
	internal class ProductEnvironment : IProductEnvironment
	{
		#region Variables
		private readonly IConfiguration mConfiguration;
		private readonly EnvironmentVariableTarget mTarget;
		protected internal const string TORROVIO_PRODUCT_ENV_VAR = "TORROVIO_PRODUCT_";
		protected internal const string TORROVIO_PRODUCT_PNF_ENV_VAR = "TORROVIO_PRODUCT_NATIVEFOUNDATION";
		protected internal const string TORROVIO_PNF_PATH_ENV_VAR = "TORROVIO_PNF_PATH";
		protected internal const string CONFIG_CACHE_PATH = "cachePath";
		protected internal const string EMPTY_CACHE_PATH = "Cache";
		protected internal const string TEST_PATH = "_test_";
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public ProductEnvironment()
			:
			this(new ConfigurationManager())
		{
			Object current = AppDomain.CurrentDomain.GetData("EnvironmentVariableTarget");
			if (current != null)
			{
				if (current is EnvironmentVariableTarget)
				{
					mTarget = (EnvironmentVariableTarget)current;
				}
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="configuration"></param>
		public ProductEnvironment(IConfiguration configuration)
			:
			this(configuration, EnvironmentVariableTarget.Machine)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="configuration"></param>
		/// <param name="target"></param>
		protected internal ProductEnvironment(IConfiguration configuration, EnvironmentVariableTarget target)
		{
			if (configuration == null)
			{
				throw new ArgumentNullException("configuration");
			}
			mConfiguration = configuration;
			mTarget = target;
		}
		#endregion

		#region IProductEnvironment Members
		/// <summary>
		/// Enumerate products
		/// </summary>
		/// <returns></returns>
		public ICollection<string> GetProducts()
		{
			Dictionary<string, string> dictionary = new();
			foreach (DictionaryEntry envVar in Environment.GetEnvironmentVariables(mTarget))
			{
				string? key = envVar.Key?.ToString();
				string? value = envVar.Value?.ToString();
				if (key != null && value != null)
				{
					dictionary.Add(key, value);
				}
			}

			// sort it so native foundation is queried first
			var variables = dictionary.ToList().OrderBy(kvp => kvp.Key);

			// load all products, filtering out ones that have a bad path since those indicate products that have been uninstalled and not removed
			// filter out duplicate native foundation entry: since the same path is used for foundation variable and product variable 
			// Both indicate native foundation
			var products = new List<string>();
			bool foundNativeFoundation = false;
			foreach (var variable in variables)
			{
				string env = variable.Key;

				if (env.Equals(TORROVIO_PNF_PATH_ENV_VAR, StringComparison.OrdinalIgnoreCase))
				{
					env = TORROVIO_PRODUCT_PNF_ENV_VAR;
				}

				if (env.Equals(TORROVIO_PRODUCT_PNF_ENV_VAR, StringComparison.OrdinalIgnoreCase))
				{
					if (foundNativeFoundation)
						continue;
					foundNativeFoundation = true;
				}
				
				if (env.StartsWith(TORROVIO_PRODUCT_ENV_VAR, StringComparison.OrdinalIgnoreCase))
				{
					string product = env.Substring(TORROVIO_PRODUCT_ENV_VAR.Length);
					StringBuilder builder = new StringBuilder(product);
					product = builder.ToString();
					string? path = variable.Value;

					if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
					{
						products.Add(product);
					}
				}
			}
			products.Sort();
			return products;
		}

		/// <summary>
		/// Gets the application folder. The path end with the slash.
		/// </summary>
		/// <returns></returns>
		public string GetApplicationPath()
		{
			string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
			if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				path = path + Path.DirectorySeparatorChar;
			}
			return path;
		}

		/// <summary>
		/// Gets the product folder for the given product, which end with the slash.
		/// </summary>
		/// <param name="productName"></param>
		/// <param name="throwOnError"></param>
		/// <returns></returns>
		public string GetProductPath(string productName, bool throwOnError = true)
		{
			if (string.IsNullOrEmpty(productName))
			{
				throw new ArgumentNullException("productName");
			}
			string variable = TORROVIO_PRODUCT_ENV_VAR + productName;
			if (variable.Equals(TORROVIO_PRODUCT_PNF_ENV_VAR, StringComparison.OrdinalIgnoreCase))
			{
				variable = TORROVIO_PNF_PATH_ENV_VAR;
			}
			string? path = Environment.GetEnvironmentVariable(variable, mTarget);
			if (string.IsNullOrEmpty(path))
			{
				if (throwOnError)
				{
					throw new ArgumentException($"Product {productName} environment variable {variable} is not defined.");
				}
				return null;
			}
			if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				path = path + Path.DirectorySeparatorChar;
			}
			return path;
		}

		/// <summary>
		/// Gets the product test folder for the given product, which end with '/',
		/// or null if the test folder does not exist.
		/// </summary>
		/// <param name="productName"></param>
		/// <returns></returns>
		public string? GetProductTestPath(string productName)
		{
			if (string.IsNullOrEmpty(productName))
			{
				throw new ArgumentNullException("productName");
			}
			string? path = GetProductPath(productName, false);
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			path = Path.Combine(path, TEST_PATH);

			if (!Directory.Exists(path))
			{
				return null;
			}

			if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				path = path + Path.DirectorySeparatorChar;
			}

			return path;
		}

		/// <summary>
		/// Gets the product cache folder for the given product, which doesn't 
		/// end with '/'. The path name is created from the configured cache path
		/// and the product name, or else from the product folder and the standard
		/// relative cache path.
		/// </summary>
		/// <param name="productName"></param>
		/// <returns></returns>
		public string GetCachePath(string productName)
		{
			if (string.IsNullOrEmpty(productName))
			{
				throw new ArgumentNullException("productName");
			}
			string path = mConfiguration.GetValue(CONFIG_CACHE_PATH);

			if (string.IsNullOrEmpty(path))
			{
				path = Path.Combine(GetProductPath(productName), EMPTY_CACHE_PATH);
			}
			else
			{
				path = Path.Combine(Environment.ExpandEnvironmentVariables(path), productName);
			}
			if (path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase))
			{
				path = path.Substring(0, path.Length - 1);
			}
			return path;
		}
		#endregion
	}
}
