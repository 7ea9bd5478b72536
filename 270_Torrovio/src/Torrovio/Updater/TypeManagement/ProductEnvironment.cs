using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Torrovio.Updater.Configuration;

using System.Linq;
using System.Text;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Describes design-time Torrovio environment.
    /// </summary>
    internal class ProductEnvironment : IProductEnvironment
    {
        private readonly IConfiguration mConfiguration;
        private readonly EnvironmentVariableTarget mTarget;
        
        /// <summary>
        /// Represents a prefix for Torrovio environment variable.
        /// </summary>
        protected internal const string TORROVIO_PRODUCT_ENV_VAR = "TORROVIO_PRODUCT_";

        /// <summary>
        /// Represents a name of the native foundation environment variable.
        /// Torrovio Toolkit (Software Factory) uses this variable to compute products it can work with.
        /// </summary>
        protected internal const string TORROVIO_PRODUCT_PNF_ENV_VAR = "TORROVIO_PRODUCT_NATIVEFOUNDATION";

        /// <summary>
        /// Represents a name of the native foundation environment variable.
        /// Torrovio Product uses this variable to resolve PevDll path.
        /// </summary>
        protected internal const string TORROVIO_PNF_PATH_ENV_VAR = "TORROVIO_PNF_PATH";
        
        /// <summary>
        /// Represents a name of the configuration setting for full path to the Torrovio cache.
        /// </summary>
        protected internal const string CONFIG_CACHE_PATH = "cachePath";

        /// <summary>
        /// Represents a name of the cache folder assuming that full path is not specified.
        /// </summary>
        protected internal const string EMPTY_CACHE_PATH = "Cache";

        /// <summary>
        /// Represents a name of the test folder to be computed relative from product folder.
        /// </summary>
        protected internal const string TEST_PATH = "_test_";

        /// <summary>
        /// Initializes a new instance of the product design environment class.
        /// </summary>
        public ProductEnvironment() : this(new ConfigurationManager())
        {
            object target = AppDomain.CurrentDomain.GetData(
                nameof(System.EnvironmentVariableTarget)
                );

            if (target is not null && target is EnvironmentVariableTarget)
            {
                this.mTarget = (EnvironmentVariableTarget)target;
            }
        }

        /// <summary>
        /// Initializes a new instance of the product design environment class.
        /// </summary>
        /// <param name="configuration">Represents configuration of the product design environment.</param>
        /// <remarks>Outside Windows there are no machine-level variables (Mono returns none); the product variables come with the process environment.</remarks>
        public ProductEnvironment(IConfiguration configuration)
            : this(configuration, Environment.OSVersion.Platform == PlatformID.Win32NT ? EnvironmentVariableTarget.Machine : EnvironmentVariableTarget.Process)
        {
        }

        /// <summary>
        /// Initializes a new instance of the product design environment class.
        /// Internal constructor to facilitate unit testing.
        /// </summary>
        /// <param name="configuration">Represents configuration of the product design environment.</param>
        /// <param name="target">Specifies where the environment variable is stored and retrieved from.</param>
        protected internal ProductEnvironment(IConfiguration configuration, EnvironmentVariableTarget target)
        {
            if (configuration is null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            this.mConfiguration = configuration;
            this.mTarget = target;
        }

        #region IProductEnvironment Members

        /// <summary>
        /// Gets all user's products in the Torrovio design environment.
        /// </summary>
        /// <returns>Name of the products.</returns>
        public ICollection<string> GetProducts()
        {
            // Get dictionary of environment variables

            Dictionary<string, string?> dict = new Dictionary<string, string?>();

            foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables(this.mTarget))
            {
                var key = entry.Key?.ToString();
                var value = entry.Value?.ToString();

                if (key is not null && value is not null)
                {
                    dict.Add(key, value);
                }
            }

            // Order the variable by its original name, orinal result is ordered by product name which is case sensitive

            IOrderedEnumerable<KeyValuePair<string, string?>> query = dict
                .ToList()
                .OrderBy(kvp => kvp.Key);

            // Process names of variables

            var products = new List<string>();

            bool processed = false;

            foreach (KeyValuePair<string, string?> kvp in query)
            {
                string name = kvp.Key;

                // Replace TORROVIO_PNF_PATH with TORROVIO_PRODUCT_NATIVEFOUNDATION,
                // which is higher in priority by the sorting order

                if (name.Equals(TORROVIO_PNF_PATH_ENV_VAR, StringComparison.OrdinalIgnoreCase))
                {
                    name = TORROVIO_PRODUCT_PNF_ENV_VAR;
                }

                // Eliminate possible duplicates
                
                if (name.Equals(TORROVIO_PRODUCT_PNF_ENV_VAR, StringComparison.OrdinalIgnoreCase))
                {
                    if (processed)
                    {
                        continue;
                    }
                    else
                    {
                        processed = true;
                    }
                }

                // Process Torrovio Product variables, and consider only existing folders
                
                if (name.StartsWith(TORROVIO_PRODUCT_ENV_VAR, StringComparison.OrdinalIgnoreCase))
                {
                    string productName = name.Substring(TORROVIO_PRODUCT_ENV_VAR.Length);

                    StringBuilder corrected = new StringBuilder(productName);

                    productName = corrected.ToString();

                    string? path = kvp.Value;

                    if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                    {
                        products.Add(productName);
                    }
                }
            }

            products.Sort();

            return products;
        }

        /// <summary>
        /// Returns the absolute path to the application directory.
        /// </summary>
        /// <returns>The absolute path to the application directory.</returns>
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
        /// Returns the absolute path to the specified product.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <param name="throwOnError">Controls behavior on the non-existing product.</param>
        /// <returns>The absolute path to the specified product.</returns>
        /// <remarks>
        /// Product path (assuming typical installation, pro-forma)
        /// TORROVIO_PRODUCT_NATIVEFOUNDATION pro-forma: C:\ProgramData\Dalrera\NativeFoundation_version\6.0.203.0085_Studio_b705\.
        /// TORROVIO_PRODUCT_TOOLKIT pro-forma: C:\ProgramData\Dalrera\Torrovio_Toolkit\6.0.203.0088_Studio_b714\.
        /// TORROVIO_PRODUCT_ARCHITECTURESTUDIO pro-forma: C:\ProgramData\Dalrera\Architect_Studio\6.0.201.0110_Studio_c079\.
        /// </remarks>
        public string GetProductPath(string productName, bool throwOnError = true)
        {
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }

            string variableName = TORROVIO_PRODUCT_ENV_VAR + productName;

            if (variableName.Equals(TORROVIO_PRODUCT_PNF_ENV_VAR, StringComparison.OrdinalIgnoreCase))
            {
                variableName = TORROVIO_PNF_PATH_ENV_VAR;
            }

            string? path = Environment.GetEnvironmentVariable(variableName, this.mTarget);

            if (string.IsNullOrEmpty(path))
            {
                if (throwOnError)
                {
                    throw new ArgumentException($"Product {productName} environment variable {variableName} is not defined.");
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
        /// Returns the absolute path to the specified product test folder.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <returns>The absolute path to the specified product test folder.</returns>
        /// <remarks>
        /// Product test folder (assuming typical installation, pro-forma)
        /// TORROVIO_PRODUCT_NATIVEFOUNDATION pro-forma: C:\ProgramData\Dalrera\NativeFoundation_version\6.0.203.0085_Studio_b705\_test_\.
        /// TORROVIO_PRODUCT_TOOLKIT pro-forma: C:\ProgramData\Dalrera\Torrovio_Toolkit\6.0.203.0088_Studio_b714\_test_\.
        /// TORROVIO_PRODUCT_ARCHITECTURESTUDIO pro-forma: C:\ProgramData\Dalrera\Architect_Studio\6.0.201.0110_Studio_c079\_test_\.
        /// </remarks>
        public string GetProductTestPath(string productName)
        {
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }

            string path = GetProductPath(productName, false);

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
        /// Gets the path to the Torrovio cache.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <returns>The path to the Torrovio cache.</returns>
        /// <remarks>
        /// Cache path (assuming typical installation, pro-forma)
        /// TORROVIO_PRODUCT_NATIVEFOUNDATION: C:\ProgramData\Dalrera\NativeFoundation_version\6.0.203.0085_Studio_b705\Cache\NativeFoundation
        /// TORROVIO_PRODUCT_TOOLKIT: C:\ProgramData\Dalrera\Torrovio_Toolkit\6.0.203.0088_Studio_b714\Cache\Torrovio_Toolkit
        /// TORROVIO_PRODUCT_ARCHITECTURESTUDIO: C:\ProgramData\Dalrera\Architect_Studio\6.0.201.0110_Studio_c079\Cache\Architect_Studio
        /// </remarks>
        public string GetCachePath(string productName)
        {
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }

            string cache = this.mConfiguration.GetValue(CONFIG_CACHE_PATH);

            if (string.IsNullOrEmpty(cache))
            {
                cache = Path.Combine(GetProductPath(productName), EMPTY_CACHE_PATH);
            }
            else
            {
                cache = Path.Combine(Environment.ExpandEnvironmentVariables(cache), productName);
            }

            if (cache.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                cache = cache.Substring(0, cache.Length - 1);
            }

            return cache;
        }
        #endregion
    }
}
