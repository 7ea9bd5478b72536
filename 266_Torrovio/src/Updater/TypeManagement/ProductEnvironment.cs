/*
 * Resolves product installation folders from TORROVIO_PRODUCT_<name> environment variables. These
 * are read at machine scope unless the default constructor finds an EnvironmentVariableTarget
 * stored in the current AppDomain's data. GetProducts lists the names whose variable points to an
 * existing directory. The test path adds _test_ to GetProductPath and the cache path adds Cache.
 * The native foundation product reads TORROVIO_PNF_PATH instead of its prefixed variable. Returned
 * directories end with a separator, except the cache path.
 */
using System.Text;
using Torrovio.Updater.Configuration;

namespace Torrovio.Updater.TypeManagement;

/// <summary>
/// This class provides a way to get information about the products and their locations.
///
/// Product installation locations are in environment variables:
///     <list type="bullet">
///         <item> name is always TORROVIO_PRODUCT_&lt;ProductName&gt;</item>
///         <item> value is physical location of the base directory</item>
///     </list>
///
/// The product file locations is necessary because the paths aren't consistent across products.
///
/// </summary>
internal class ProductEnvironment : IProductEnvironment
{
    #region Fields

    protected internal const string TORROVIO_PRODUCT_ENV_VAR = "TORROVIO_PRODUCT_";
    protected internal const string TORROVIO_PRODUCT_PNF_ENV_VAR = "TORROVIO_PRODUCT_NATIVEFOUNDATION";
    protected internal const string TORROVIO_PNF_PATH_ENV_VAR = "TORROVIO_PNF_PATH";

    protected internal const string CONFIG_CACHE_PATH = "cachePath";
    protected internal const string EMPTY_CACHE_PATH = "Cache";

    protected internal const string TEST_PATH = "_test_";

    private readonly IConfiguration mConfiguration;
    private readonly EnvironmentVariableTarget mTarget;

    #endregion Fields

    #region Constructors
    public ProductEnvironment()
        : this(new ConfigurationManager())
    {
        // Runs after the chained constructors have set Machine, so a target stored under this data
        // key overrides it; a value of any other type is ignored.
        var evt = AppDomain.CurrentDomain.GetData("EnvironmentVariableTarget");
        if (evt != null && evt is EnvironmentVariableTarget t)
        {
            mTarget = t;
        }
    }
    public ProductEnvironment(IConfiguration configuration)
        : this(configuration, EnvironmentVariableTarget.Machine)
    { }

    protected internal ProductEnvironment(IConfiguration configuration, EnvironmentVariableTarget target)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }
        mConfiguration = configuration;
        mTarget = target;
    }

    #endregion Constructors

    public ICollection<string> GetProducts()
    {
        Dictionary<string, string> envDictionary = [];
        foreach (System.Collections.DictionaryEntry kvp in Environment.GetEnvironmentVariables(mTarget))
        {
            string? keyName = kvp.Key?.ToString();
            string? value = kvp.Value?.ToString();
            if (keyName != null && value != null)
            {
                envDictionary.Add(keyName, value);
            }
        }
        // Sorting by name puts TORROVIO_PNF_PATH before TORROVIO_PRODUCT_NATIVEFOUNDATION, since N
        // comes before R after the shared TORROVIO_P prefix.
        var envList = from kvp in envDictionary.ToList() orderby kvp.Key select kvp;

        List<string> products = [];
        bool hasPNFEnv = false;
        foreach (var envKV in envList)
        {
            string envKey = envKV.Key;
            // Renamed to the product form so both spellings produce the product name
            // NATIVEFOUNDATION.
            if (envKey.Equals(TORROVIO_PNF_PATH_ENV_VAR, StringComparison.OrdinalIgnoreCase))
            {
                envKey = TORROVIO_PRODUCT_PNF_ENV_VAR;
            }

            if (envKey.Equals(TORROVIO_PRODUCT_PNF_ENV_VAR, StringComparison.OrdinalIgnoreCase))
            {
                // Only the first of the two native foundation variables in sorted order is
                // considered. The flag is set before the directory check, so the second is skipped
                // even if the first path does not exist.
                if (hasPNFEnv)
                {
                    continue;
                }
                hasPNFEnv = true;
            }

            if (envKey.StartsWith(TORROVIO_PRODUCT_ENV_VAR, StringComparison.OrdinalIgnoreCase))
            {
                // Example: TORROVIO_PRODUCT_Studio=C:\Apps\Studio yields Studio if C:\Apps\Studio
                // exists, and the name keeps the variable's casing.
                var productName = envKey[TORROVIO_PRODUCT_ENV_VAR.Length..];

                StringBuilder sb = new(productName);
                productName = sb.ToString();

                var path = envKV.Value;
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                {
                    products.Add(productName);
                }
            }
        }

        products.Sort();

        return products;
    }

    public string GetApplicationPath()
    {
        string appBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        // Callers get a separator-terminated path, so C:\App becomes C:\App\.
        if (!appBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            appBase = $"{appBase}{Path.DirectorySeparatorChar}";
        }
        return appBase;
    }

    public string? GetProductPath(string productName, bool throwOnError = true)
    {
        if (string.IsNullOrEmpty(productName)) { throw new ArgumentNullException(nameof(productName)); }

        string environment = TORROVIO_PRODUCT_ENV_VAR + productName;

        // Asking for NATIVEFOUNDATION, in any casing, reads only TORROVIO_PNF_PATH.
        if (environment.Equals(TORROVIO_PRODUCT_PNF_ENV_VAR, StringComparison.OrdinalIgnoreCase))
        {
            environment = TORROVIO_PNF_PATH_ENV_VAR;
        }

        string? path = Environment.GetEnvironmentVariable(environment, mTarget);
        // An unset or empty variable throws ArgumentException, or returns null when throwOnError
        // is false.
        if (string.IsNullOrEmpty(path))
        {
            if (throwOnError)
            {
                throw new ArgumentException($"Product {productName} environment variable {environment} is not defined.");
            }
            else
            {
                return null;
            }
        }
        if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            path = $"{path}{Path.DirectorySeparatorChar}";
        }
        return path;
    }

    public string? GetProductTestPath(string productName)
    {
        if (string.IsNullOrEmpty(productName)) { throw new ArgumentNullException(nameof(productName)); }
        var productPath = GetProductPath(productName, false);
        // Returns null rather than throwing when the product variable is unset, and also when the
        // _test_ folder does not exist.
        if (string.IsNullOrEmpty(productPath)) { return null; }

        var newPath = Path.Combine(productPath, TEST_PATH);
        if (!Directory.Exists(newPath)) { return null; }

        if (!newPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            newPath = $"{newPath}{Path.DirectorySeparatorChar}";
        }
        return newPath;
    }

    public string GetCachePath(string productName)
    {
        if (string.IsNullOrEmpty(productName)) { throw new ArgumentNullException(nameof(productName)); }
        string result = string.Empty;
        // Unlike the other getters, this throws when the product variable is unset, and the result
        // has no trailing separator: C:\Apps\Studio\ gives C:\Apps\Studio\Cache.
        result = Path.Combine(GetProductPath(productName)!, EMPTY_CACHE_PATH);
        if (result.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            result = result[..^1];
        }
        return result;
    }
}
