#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Torrovio.Updater.Configuration;

#endregion

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Implementation of <see cref="IProductEnvironment"/>
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class determines various locations of product files relative to the <see cref="AppDomain.BaseDirectory"/>.
    /// </para>
    /// </remarks>
    public class ProductEnvironment : IProductEnvironment
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductEnvironment"/> class.
        /// </summary>
        public ProductEnvironment() : this(new ConfigurationManager())
        {
            // Check for the EnvironmentVariableTarget value in the domain data, set during unit tests.
            object o = AppDomain.CurrentDomain.GetData("EnvironmentVariableTarget");
            if (o != null && o is System.EnvironmentVariableTarget)
            {
                mTarget = (System.EnvironmentVariableTarget)o;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductEnvironment"/> class,
        /// using a specified configuration object.
        /// </summary>
        /// <param name="configuration">A configuration object.</param>
        public ProductEnvironment(IConfiguration configuration) : this(configuration, EnvironmentVariableTarget.Machine) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductEnvironment"/> class with a target location from which
        /// to retrieve environment variables.
        /// </summary>
        /// <param name="configuration">An <see cref="IConfiguration"/> instance.</param>
        /// <param name="target">
        /// One of these values that specifies the location from which to retrieve the environment variables.
        /// </param>
        protected internal ProductEnvironment(IConfiguration configuration, EnvironmentVariableTarget target)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration");

            mConfiguration = configuration;
            mTarget = target;
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Returns the list of products.
        /// </summary>
        /// <returns>
        /// The list of products.
        /// </returns>
        /// <remarks>
        /// The list of products is obtained from environment variables, having path <c>TORROVIO_PRODUCT_&lt;Name&gt;</c>, where <c>&lt;Name&gt;</c> is the product name.
        /// </remarks>
        public ICollection<string> GetProducts()
        {
            // Get the list of the environment variables on the machine.
            IDictionary variables = Environment.GetEnvironmentVariables(mTarget);
            List<string> result = new List<string>();
            foreach (DictionaryEntry entry in variables)
            {
                // Check the variables related to the products.
                string key = entry.Key.ToString();
                if (key.StartsWith(TORROVIO_PRODUCT_ENV_VAR, StringComparison.OrdinalIgnoreCase))
                {
                    string productCaseSensitive = key.Substring(TORROVIO_PRODUCT_ENV_VAR.Length);

                    StringBuilder sb = new StringBuilder(productCaseSensitive);
                    string product = sb.ToString();
                    string path = entry.Value.ToString();

                    // Validate the product path exists.
                    if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                    {
                        result.Add(product);
                    }
                }
            }

            result.Sort();

            return result;
        }

        /// <summary>
        /// Gets the application path of the current <see cref="AppDomain"/>.
        /// </summary>
        /// <returns>
        /// The application path of the current <see cref="AppDomain"/>.
        /// </returns>
        /// <remarks>
        /// Always ends with a backslash.
        /// </remarks>
        public string GetApplicationPath()
        {
            string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                path += Path.DirectorySeparatorChar;

            return path;
        }


        /// <summary>
        /// Returns the full path to a product.
        /// </summary>
        /// <param name="productName">Product name.</param>
        /// <param name="throwOnError">Whether to throw an exception when the product environment variable is missing</param>
        /// <returns>
        /// The full path to a product.
        /// </returns>
        /// <remarks>
        /// Returns <c>null</c> when the product environment variable is missing and <paramref name="throwOnError"/> is <c>false</c>.
        /// Always ends with a backslash.
        /// </remarks>
        public string GetProductPath(string productName, bool throwOnError = true)
        {
            if (String.IsNullOrEmpty(productName)) throw new ArgumentNullException("productName");

            string environmentVariable = TORROVIO_PRODUCT_ENV_VAR + productName;

            // 1. First, check whether there's an environment variable named TORROVIO_PRODUCT_<Name>
            string productPath = Environment.GetEnvironmentVariable(environmentVariable, mTarget);
            if (string.IsNullOrEmpty(productPath))
            {
                if (throwOnError)
                    throw new ArgumentException("Product " + productName + " environment variable " + environmentVariable + " is not defined.");
                else
                    return null;
            }
            if (!productPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                productPath += Path.DirectorySeparatorChar;

            return productPath;
        }

        /// <summary>
        /// Returns the full path to a <c>Test</c> folder of a product.
        /// </summary>
        /// <param name="productName">A product name.</param>
        /// <returns>
        /// The full path to a <c>Test</c> folder of a product.
        /// </returns>
        /// <remarks>
        /// Checks whether the <c>Test</c> folder exists.
        /// Returns <c>null</c> if there's an error, or when <see cref="Directory.Exists"/> call fails.
        /// Always ends with a backslash.
        /// </remarks>
        public string GetProductTestPath(string productName)
        {
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException("productName");
            }

            string productPath = this.GetProductPath(productName, false);
            if (string.IsNullOrEmpty(productPath))
            {
                return null;
            }

            // Check whether the test folder exists
            productPath = Path.Combine(productPath, TEST_PATH);
            if (!Directory.Exists(productPath))
            {
                return null;
            }

            // Insert the trailing back slash
            if (!productPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                productPath += Path.DirectorySeparatorChar;
            }

            return productPath;
        }

        /// <summary>
        /// Gets the cache path of a product.
        /// </summary>
        /// <param name="productName">A product name.</param>
        /// <returns>The full path to the product cache.</returns>
        /// <remarks>
        /// This method doesn't check whether the path exists or not.
        /// Never ends with a backslash.
        /// </remarks>
        public string GetCachePath(string productName)
        {
            if (string.IsNullOrEmpty(productName)) throw new ArgumentNullException("productName");

            string cachePath = mConfiguration.GetValue(CONFIG_CACHE_PATH);
            if (string.IsNullOrEmpty(cachePath))
            {
                cachePath = Path.Combine(GetProductPath(productName, true), EMPTY_CACHE_PATH);
            }
            else
            {
                cachePath = Path.Combine(Environment.ExpandEnvironmentVariables(cachePath), productName);
            }

            if (cachePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                cachePath = cachePath.Substring(0, cachePath.Length - 1);
            }

            return cachePath;
        }

        #endregion
        #region Private Members

        // Product environment variable
        protected internal const string TORROVIO_PRODUCT_ENV_VAR = "TORROVIO_PRODUCT_";

        // Configuration key of the cache path setting
        protected internal const string CONFIG_CACHE_PATH = "cachePath";

        // Path where cached versions are stored
        protected internal const string EMPTY_CACHE_PATH = "Cache";

        // Folder inside product path where test files are stored
        protected internal const string TEST_PATH = "_test_";

        private readonly IConfiguration mConfiguration;
        private readonly System.EnvironmentVariableTarget mTarget;

        #endregion
    }
}
