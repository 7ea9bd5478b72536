/*
 * Finds and loads assemblies for a named product and any dependent products, searching each
 * product's test folder, then its versioned cache folders (newest first), then its install folder.
 * The constructor builds the product list, decides whether resolution is needed at all, and hooks
 * the loader's resolve and load events plus a shared static fallback handler. A resolve request
 * goes through Setup (one-time log4net load and trace routing), the processed-assembly cache,
 * AssemblyResolveAction for the search order, and LoadAssembly, which first walks the file's
 * references through ResolveReference. VerifySignedAssembly then checks the public key token of
 * product assemblies that came from outside the product folders. GetReferences reuses the same
 * search with a callback that only records file paths, and Dispose releases the shared handler
 * when the last resolver using it goes away.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

using log4net;
using log4net.Util;

namespace Torrovio.Updater.TypeManagement
{
    [Serializable]
    public class ProductAssemblyResolver : IDisposable
    {
        /// <summary>
        /// Keyed case-insensitively by simple assembly name, or by "tfm\name" when a
        /// target-framework folder is in play. Shared by Setup, AssemblyResolve and LoadAssembly so
        /// each name is loaded at most once. Failed or rejected resolves are stored with a null
        /// value, so later requests for the same name return null without searching again.
        /// GetReferences clears it at the start of every call.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, System.Reflection.Assembly> mProcessedAssemblies =
            new System.Collections.Concurrent.ConcurrentDictionary<string, System.Reflection.Assembly>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reference file names, with extension, that ResolveReference found through file
        /// discovery. It is cleared together with the assembly cache in GetReferences and is
        /// exposed live through ProcessedReferences.
        /// </summary>
        private readonly List<string> mProcessedReferences = new List<string>(4);

        private readonly string mProductName;
        /// <summary>
        /// Null when no dependent products were given; GetProducts then builds only the main
        /// product.
        /// </summary>
        private readonly string[]? mDependentProducts;
        /// <summary>
        /// Folder names tried under the cache and install folders when an assembly is not at their
        /// root, or before the root when PrioritizeSubfolders is set. Null means no subfolders are
        /// searched.
        /// </summary>
        private readonly string[]? mSubFolders;
        private readonly IProductEnvironment mProductEnvironment;
        private readonly IInstalledProductsResolver mProductsResolver;
        private readonly IProductFileDiscovery mProductFileDiscovery;

        /// <summary>
        /// Dispose disposes the loader and sets this field to null. The resolving members call it
        /// without a null check, so they are meant to run only before Dispose.
        /// </summary>
        private IAssemblyLoader? mAssemblyLoader;

        private readonly bool mFlagAssemblyResolution;
        private readonly bool mFlagUseLog4net;
        private readonly bool mFlagPrioritizeSubfolders;

        private readonly List<Product> mProducts;

        /// <summary>
        /// Together with mTraceToLogSettingUp, this makes SetupTraceToLog run once. The in-progress
        /// flag blocks re-entry, because creating the logger can load assemblies, raise resolve
        /// events and call Setup again.
        /// </summary>
        private bool mTraceToLogSetup;
        private bool mTraceToLogSettingUp;

        /// <summary>
        /// The in-progress flag stops a nested resolve of log4net, raised while it is being loaded,
        /// from trying to load it again. The stored assembly marks the load as done.
        /// </summary>
        private bool mLog4netResolving;
        private System.Reflection.Assembly? mLog4netAssembly;

        /// <summary>
        /// LogSetup uses these two flags to hold back the product summary until the core updater
        /// assembly has loaded and one more assembly load has followed it.
        /// </summary>
        private bool mLog4netDependentAssemblyResolving;
        private bool mLog4netDependentAssemblyResolved;

        private bool mSetupLogged;

        private readonly object mSetupLock = new();
        private readonly object mReferencesLock = new();
        private readonly object mReferenceDiscoveryLock = new();

        /// <summary>
        /// Looked up lazily on the first signature check. The resolving flag blocks re-entry, and
        /// the resolved flag is set in a finally block, so even a throwing lookup is attempted only
        /// once.
        /// </summary>
        private bool mSignatureValidationTypeResolving;
        private bool mSignatureValidationTypeResolved;

        protected internal const string LOG4NET_ASSEMBLY_NAME = "log4net";
        private const string TORROVIO_UPDATER_CORE_ASSEMBLY = "Torrovio.Updater";

        private const string ASSEMBLY_EXTENSION = ".dll";
        private const string EXE_EXTENSION = ".exe";

        private byte[]? mSignatureValidationPublicKey;

        /// <summary>
        /// Static because ProductLibraryResolve is a single handler shared by every instance.
        /// sLibraryResolvers counts the instances that registered it, and the handler is removed
        /// only when that count returns to zero.
        /// </summary>
        private static readonly object sLibraryLock = new();
        private static int sLibraryResolvers;
        /// <summary>
        /// Records whether this instance took part in the shared count, so Dispose decrements it at
        /// most once, even when Dispose is called more than once.
        /// </summary>
        private bool mLibraryResolving;

        /// <summary>
        /// Enables both assembly resolution and log4net, with no dependent products or subfolders,
        /// using the default environment, discovery and loader.
        /// </summary>
        public ProductAssemblyResolver(string productName)
            : this(productName, null,
                  AssemblyResolverFlag.AssemblyResolution | AssemblyResolverFlag.UseLog4net, null,
                  new ProductEnvironment(), new InstalledProductsResolver(), new ProductFileDiscovery(), new AssemblyLoader())
        {
        }
        /// <summary>
        /// Unlike the single-name overload, this one enables resolution without UseLog4net, so
        /// Setup never loads log4net.
        /// </summary>
        public ProductAssemblyResolver(string productName, params string[] dependentProducts)
            : this(productName, dependentProducts,
                  AssemblyResolverFlag.AssemblyResolution, null,
                  new ProductEnvironment(), new InstalledProductsResolver(), new ProductFileDiscovery(), new AssemblyLoader())
        {
        }
        public ProductAssemblyResolver(string productName, AssemblyResolverFlag flags, params string[] dependentProducts)
            : this(productName, dependentProducts,
                  flags, null,
                  new ProductEnvironment(), new InstalledProductsResolver(), new ProductFileDiscovery(), new AssemblyLoader())
        {
        }
        /// <summary>
        /// The only public overload that passes the subfolders and the PrioritizeSubfolders flag on
        /// to ProductFileDiscovery, as well as keeping them here for the search order.
        /// </summary>
        public ProductAssemblyResolver(string productName, string[] subFolders, AssemblyResolverFlag flags, params string[] dependentProducts)
            : this(productName, dependentProducts,
                  flags, subFolders,
                  new ProductEnvironment(), new InstalledProductsResolver(), new ProductFileDiscovery(subFolders, (flags & AssemblyResolverFlag.PrioritizeSubfolders) == AssemblyResolverFlag.PrioritizeSubfolders), new AssemblyLoader())
        {
        }
        /// <summary>
        /// An empty product name is rejected with ArgumentNullException, the same as a null one.
        /// All collaborators are required.
        /// </summary>
        protected internal ProductAssemblyResolver(string productName, string[]? dependentProducts, AssemblyResolverFlag flags, string[]? subFolders, IProductEnvironment productEnvironment, IInstalledProductsResolver productsResolver, IProductFileDiscovery productFileDiscovery, IAssemblyLoader assemblyLoader)
        {
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }
            if (productEnvironment == null)
            {
                throw new ArgumentNullException(nameof(productEnvironment));
            }
            if (productsResolver == null)
            {
                throw new ArgumentNullException(nameof(productsResolver));
            }
            if (productFileDiscovery == null)
            {
                throw new ArgumentNullException(nameof(productFileDiscovery));
            }
            if (assemblyLoader == null)
            {
                throw new ArgumentNullException(nameof(assemblyLoader));
            }

            mProductName = productName;
            mDependentProducts = dependentProducts;
            mSubFolders = subFolders;
            mProductEnvironment = productEnvironment;
            mProductsResolver = productsResolver;
            mProductFileDiscovery = productFileDiscovery;

            mAssemblyLoader = assemblyLoader;

            mFlagAssemblyResolution = (flags & AssemblyResolverFlag.AssemblyResolution) == AssemblyResolverFlag.AssemblyResolution;
            mFlagUseLog4net = (flags & AssemblyResolverFlag.UseLog4net) == AssemblyResolverFlag.UseLog4net;
            mFlagPrioritizeSubfolders = (flags & AssemblyResolverFlag.PrioritizeSubfolders) == AssemblyResolverFlag.PrioritizeSubfolders;

            // Must run after every field above is assigned, since GetProducts reads the product
            // name, dependents and collaborators. The first entry is always the main product.
            mProducts = GetProducts();

            mProducts.ForEach(p => Trace.WriteLine($"Resolver: assembly resolution is {(p.AssemblyResolutionRequired ? "" : "not ")}required for '{p.ProductName}' product"));

            // The main product needs resolution only when the application runs from its cache or
            // test folder, while dependent products always need it. So any dependent product that
            // exists makes this true.
            ProductAssemblyResolutionRequired = mProducts.Count(p => p.AssemblyResolutionRequired) > 0;

            AssemblyResolutionRequired = mFlagAssemblyResolution && ProductAssemblyResolutionRequired;

            if (AssemblyResolutionRequired)
            {
                try
                {
                    var productNames = string.Join(", ", mProducts.Select(p => p.ProductName).ToArray());
                    Trace.WriteLine("Resolver: assembly resolution is required for '" + productNames + "' product(s)");
                    // If subscribing throws, resolution is switched off and the exception is
                    // traced, rather than failing construction.
                    mAssemblyLoader.SubscribeToDomainEvents(AssemblyResolve, AssemblyLoad);
                }
                catch (Exception ex)
                {
                    AssemblyResolutionRequired = false;
                    Trace.WriteLine(ex);
                }
            }
            else
            {
                Trace.WriteLine("Resolver: assembly resolution is not required for '" + productName + "' product");
            }

            if (mFlagAssemblyResolution)
            {
                // This block depends only on the AssemblyResolution flag, so the shared handler is
                // registered even when no product needs resolution.
                lock (sLibraryLock)
                {
                    // kept the last handler: a resolver made later still looks in its product folders first
                    AppDomain.CurrentDomain.AssemblyResolve -= ProductLibraryResolve;
                    // Because the handler is a static method, the removal just before this line
                    // keeps a single subscription no matter how many resolvers exist. The counter
                    // below, not the subscription list, tracks how many still rely on it.
                    AppDomain.CurrentDomain.AssemblyResolve += ProductLibraryResolve;
                    sLibraryResolvers++;
                    mLibraryResolving = true;
                }
            }
        }

        /// <summary>
        /// The product's assemblies stand in one library, the one holding this class: a product assembly
        /// name (RaltaRix, RaltaRix.*, Torrovio.*) that no handler answered with a file resolves to it.
        /// </summary>
        private static System.Reflection.Assembly? ProductLibraryResolve(object sender, ResolveEventArgs args)
        {
            var name = new System.Reflection.AssemblyName { Name = args.Name.Split(',')[0].Trim() };
            var loader = new AssemblyLoader();
            // Satellite resource and serializer assemblies are never redirected to this library,
            // even when their base name is a product name.
            bool derived = name.Name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase) || name.Name.EndsWith(".XmlSerializers", StringComparison.OrdinalIgnoreCase);
            // A static handler has no instance loader, so a fresh AssemblyLoader makes the product
            // and third-party checks. Returning null lets other handlers or the runtime report the
            // failure.
            return !derived && loader.IsQualifiedProductAssembly(name) && !loader.IsThirdPartyAssembly(name) ? typeof(ProductAssemblyResolver).Assembly : null;
        }

        public void Dispose()
        {
            // Safe to call twice: mLibraryResolving makes only the first call decrement the shared
            // count, and the last instance to leave removes the static handler.
            lock (sLibraryLock)
            {
                if (mLibraryResolving && --sLibraryResolvers == 0)
                {
                    AppDomain.CurrentDomain.AssemblyResolve -= ProductLibraryResolve;
                }
                mLibraryResolving = false;
            }

            AssemblyResolutionRequired = false;
            ProductAssemblyResolutionRequired = false;

            if (mAssemblyLoader != null)
            {
                mAssemblyLoader.Dispose();
                mAssemblyLoader = null;
            }

            mProducts?.Clear();
        }

        public bool AssemblyResolutionRequired { get; internal set; }

        public bool ProductAssemblyResolutionRequired { get; internal set; }

        /// <summary>
        /// Builds a fresh product list from the environment rather than reusing mProducts, so the
        /// result reflects the folders as they are now. For each product the order is: test folder,
        /// then cache paths newest first if requested, then install folder. Test and install
        /// folders are added only if they exist and are not already listed. Cache paths are added
        /// without an existence or duplicate check.
        /// </summary>
        public ICollection<string> GetPaths(bool includeCache)
        {
            var allFiles = new List<string>(4);
            foreach (Product p in GetProducts())
            {
                if (!string.IsNullOrEmpty(p.TestPath) && !allFiles.Contains(p.TestPath, StringComparer.OrdinalIgnoreCase) && Directory.Exists(p.TestPath))
                {
                    allFiles.Add(p.TestPath);
                }

                if (includeCache)
                {
                    var cachePaths = p.GetCachePaths();
                    foreach (var cachePath in cachePaths)
                    {
                        allFiles.Add(cachePath.Path);
                    }
                }

                if (!allFiles.Contains(p.ProductPath, StringComparer.OrdinalIgnoreCase) && Directory.Exists(p.ProductPath))
                {
                    allFiles.Add(p.ProductPath);
                }
            }
            return allFiles;
        }

        /// <summary>
        /// Lists the files the resolver would load for an assembly and, recursively, for its
        /// references, without loading them. The name may be bare ("Lib.dll") or sit in one folder
        /// starting with "net" and a digit ("net6.0\Lib.dll" gives tfm "net6.0"); any other folder
        /// throws.
        /// </summary>
        public ICollection<string> GetReferences(string assemblyName)
        {
            if (string.IsNullOrEmpty(assemblyName))
            {
                throw new ArgumentNullException(nameof(assemblyName));
            }

            string tfm = Path.GetDirectoryName(assemblyName);
            if (!string.IsNullOrEmpty(tfm) && !Regex.IsMatch(tfm, @"^net\d"))
            {
                throw new ApplicationException("Assembly file name without path is expected: " + assemblyName);
            }

            var allFiles = new List<string>(4);
            // The lock makes concurrent calls wait, because each call clears and refills the
            // shared caches.
            lock (mReferencesLock)
            {
                Setup();

                mProcessedAssemblies.Clear();
                mProcessedReferences.Clear();

                Trace.WriteLine("Resolver: resolve assembly references '" + assemblyName + "'");
                AssemblyResolveAction(assemblyName, tfm, fileName =>
                {
                    if (!allFiles.Contains(fileName, StringComparer.OrdinalIgnoreCase))
                    {
                        allFiles.Add(fileName);
                    }
                    return GetType().Assembly;
                });
            }
            return allFiles;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Setup()
        {
            if (mFlagUseLog4net)
            {
                if (!mLog4netResolving && mLog4netAssembly == null)
                {
                    mLog4netResolving = true;
                    try
                    {
                        mLog4netAssembly = mAssemblyLoader.Load(LOG4NET_ASSEMBLY_NAME);
                        if (!mProcessedAssemblies.ContainsKey(LOG4NET_ASSEMBLY_NAME))
                        {
                            mProcessedAssemblies.TryAdd(LOG4NET_ASSEMBLY_NAME, mLog4netAssembly);
                        }
                    }
                    finally
                    {
                        mLog4netResolving = false;
                    }
                }

                // Trace routing waits for a successful log4net load and then happens once, guarded
                // against re-entry while the listener is being created.
                if (mLog4netAssembly != null && !mTraceToLogSettingUp && !mTraceToLogSetup)
                {
                    mTraceToLogSettingUp = true;
                    try
                    {
                        SetupTraceToLog();
                    }
                    finally
                    {
                        mTraceToLogSettingUp = false;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LogSetup(string assemblyName)
        {
            if (mSetupLogged)
            {
                return;
            }

            // A single listener is taken to be the default one, so there is nowhere useful to send
            // the summary yet.
            if (Trace.Listeners.Count <= 1)
            {
                return;
            }

            var traceListener = Trace.Listeners.Cast<TraceListener>().Where(t => !string.Equals(t.Name, "Default", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            if (traceListener == null)
            {
                return;
            }

            // With log4net, the summary waits for the load event of the core updater assembly.
            // That event only arms the flags, so the summary is written on the next assembly load
            // that follows.
            if (mFlagUseLog4net)
            {
                // AssemblyLoad passes a simple name, but a full display name would also be cut at
                // the first comma here.
                int index = assemblyName.IndexOf(',');
                if (index != -1)
                {
                    assemblyName = assemblyName.Substring(0, index);
                }

                if (string.Equals(assemblyName, TORROVIO_UPDATER_CORE_ASSEMBLY, StringComparison.OrdinalIgnoreCase))
                {
                    mLog4netDependentAssemblyResolving = true;
                }

                if (mLog4netDependentAssemblyResolving)
                {
                    mLog4netDependentAssemblyResolving = false;
                    mLog4netDependentAssemblyResolved = true;
                    return;
                }

                if (!mLog4netDependentAssemblyResolved)
                {
                    return;
                }
            }

            var productNames = string.Join(", ", mProducts.Select(p => p.ProductName).ToArray());
            Trace.WriteLine("Resolver: assembly resolution is required for " + productNames + " product(s)");
            mProducts.ForEach(p => Trace.WriteLine($"Resolver: product {p.ProductName} - path '{p.ProductPath}'"));

            mSetupLogged = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetupTraceToLog()
        {
            // mTraceToLogSetup is set whether or not a logger was returned, so this method runs at
            // most once.
            ILog log = LogManager.GetLogger("Log");
            if (log != null)
            {
                Trace.Listeners.Add(new LogTraceListener(log, "Resolver"));
            }
            else
            {
                Trace.WriteLine("Resolver: log is not available");
            }
            mTraceToLogSetup = true;
        }

        /// <summary>
        /// Adds ".dll" unless the name already ends in ".dll" or ".exe", ignoring case. For
        /// example, "Lib.Core" becomes "Lib.Core.dll" and "Tool.EXE" stays unchanged.
        /// </summary>
        private string ExpandAssemblyName(string assemblyName)
        {
            if (!assemblyName.EndsWith(EXE_EXTENSION, StringComparison.OrdinalIgnoreCase) &&
                !assemblyName.EndsWith(ASSEMBLY_EXTENSION, StringComparison.OrdinalIgnoreCase))
            {
                assemblyName += ASSEMBLY_EXTENSION;
            }
            return assemblyName;
        }

        #region Internal members

        protected internal IList<Product> Products => mProducts;

        /// <summary>
        /// A new list copied from the cache keys each time it is read. ProcessedReferences, by
        /// contrast, returns the live list.
        /// </summary>
        protected internal IList<string> ProcessedAssemblies => mProcessedAssemblies.Keys.ToList();

        protected internal IList<string> ProcessedReferences => mProcessedReferences;

        /// <summary>
        /// Builds the main product from the environment paths, then adds each dependent product
        /// that exists. The main product's version is read from the test-version record when the
        /// app runs from the test folder. Otherwise it is taken from the first folder under the
        /// cache path, or from the name of the application folder's parent.
        /// </summary>
        protected internal List<Product> GetProducts()
        {
            var products = new List<Product>(2);

            string productPath = mProductEnvironment.GetProductPath(mProductName, true);
            string productTestPath = mProductEnvironment.GetProductTestPath(mProductName);
            string cachePath = mProductEnvironment.GetCachePath(mProductName);
            var appPath = mProductEnvironment.GetApplicationPath();

            // Example: product folder "D:\P", cache "D:\Cache\P", app "D:\Cache\P\2.1.0\bin". The
            // app is not the product folder but lies under the cache, so resolution is required.
            // An app running from "D:\P" itself never needs it.
            bool assemblyResolutionFlag = !appPath.Equals(productPath, StringComparison.OrdinalIgnoreCase)
                && (
                    appPath.StartsWith(cachePath, StringComparison.OrdinalIgnoreCase)
                    || appPath.Equals(productTestPath, StringComparison.OrdinalIgnoreCase));

            Version? productVersion;
            if (appPath.Equals(productTestPath, StringComparison.OrdinalIgnoreCase))
            {
                var productVersionStr = mProductsResolver.GetProductTestVersion(mProductName);
                if (string.IsNullOrEmpty(productVersionStr))
                {
                    productVersion = null;
                }
                else
                {
                    // An unparsable test version leaves productVersion null, the same as a missing
                    // one.
                    Version.TryParse(productVersionStr, out productVersion);
                }
            }
            else
            {
                // For the example above, the remainder "\2.1.0\bin" splits into ["2.1.0", "bin"],
                // giving version 2.1.0. Outside the cache, an app at "D:\Apps\3.0\bin" yields the
                // parent folder name "3.0".
                var relativeCachePath = appPath.StartsWith(cachePath, StringComparison.OrdinalIgnoreCase)
                    ? appPath.Substring(cachePath.Length).Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries)
                    : new[] { Path.GetFileName(Path.GetDirectoryName(appPath)) };

                var versionStr = relativeCachePath[0];
                Version.TryParse(versionStr, out productVersion);
            }
            products.Add(new Product(productVersion, mProductEnvironment, mProductsResolver, mProductFileDiscovery)
            {
                ProductName = mProductName,
                ProductPath = productPath,
                ApplicationPath = appPath,
                AssemblyResolutionRequired = assemblyResolutionFlag
            });

            // A dependent product is skipped if its name is empty, it has no install folder, the
            // folder is missing, or its name is already listed, including the main product's name.
            // An added one has no version or application path and always needs resolution.
            if (mDependentProducts?.Length > 0)
            {
                foreach (string dependentProduct in mDependentProducts)
                {
                    if (!string.IsNullOrEmpty(dependentProduct))
                    {
                        string productDependentPath = mProductEnvironment.GetProductPath(dependentProduct, false);
                        if (!string.IsNullOrEmpty(productDependentPath) && Directory.Exists(productDependentPath) &&
                            !products.Any(p => p.ProductName.Equals(dependentProduct, StringComparison.OrdinalIgnoreCase)))
                        {
                            products.Add(new Product(null, mProductEnvironment, mProductsResolver, mProductFileDiscovery)
                            {
                                ProductName = dependentProduct,
                                ProductPath = productDependentPath,
                                ApplicationPath = null,
                                AssemblyResolutionRequired = true
                            });
                        }
                    }
                }
            }

            return products;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected internal void AssemblyLoad(System.Reflection.Assembly assembly)
        {
            var assemblyName = assembly.GetName().Name;
            if (!mSetupLogged)
            {
                LogSetup(assemblyName);
            }
            Trace.WriteLine("Resolver: assembly '" + assemblyName + "' is loaded successfully");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected internal System.Reflection.Assembly? AssemblyResolve(string assemblyName)
        {
            if (string.IsNullOrEmpty(assemblyName))
            {
                return null;
            }

            string simpleName;
            int indexAssemblyFullName = assemblyName.IndexOf(',');
            if (indexAssemblyFullName == -1)
            {
                simpleName = assemblyName;
            }
            else
            {
                simpleName = assemblyName.Substring(0, indexAssemblyFullName);
            }

            if (simpleName.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            Setup();

            if (mProcessedAssemblies.ContainsKey(simpleName))
            {
                return VerifySignedAssembly(mProcessedAssemblies[simpleName]);
            }

            // Resolves by the simple name with no target-framework folder, and actually loads the
            // file through the loader.
            var assembly = AssemblyResolveAction(simpleName, string.Empty, fileName => mAssemblyLoader.LoadFrom(fileName));

            assembly = VerifySignedAssembly(assembly);

            if (!mProcessedAssemblies.ContainsKey(simpleName))
            {
                mProcessedAssemblies.TryAdd(simpleName, assembly);
            }

            return assembly;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected internal System.Reflection.Assembly? AssemblyResolveAction(string assemblyName, string tfm, Func<string, System.Reflection.Assembly> loadAction)
        {
            Trace.WriteLine("Resolver: resolve assembly '" + assemblyName + "'");

            assemblyName = ExpandAssemblyName(assemblyName);

            System.Reflection.Assembly? assembly = null;
            var testAssemblyLoaded = false;

            // Shared by every LoadAssembly call in this search, so reference walks in nested loads
            // see which files already pulled in each reference.
            var processedDependentReferences = new Dictionary<string, List<string>>(10, StringComparer.OrdinalIgnoreCase);

            foreach (var product in mProducts)
            {
                if (product.AssemblyResolutionRequired)
                {
                    var cachePathList = product.GetCachePaths();
                    // The cache list is sorted newest first, so this is the newest cached version.
                    // It is passed down so references of the same product are looked up in that
                    // version.
                    var version = cachePathList.Count == 0 ? null : cachePathList[0].Version;

                    if (!string.IsNullOrEmpty(product.TestPath))
                    {
                        var filePath = Path.Combine(product.TestPath, assemblyName);
                        if (File.Exists(filePath))
                        {
                            assembly = LoadAssembly(filePath, tfm, product.ProductName, version, processedDependentReferences, true, loadAction);
                            // This flag only marks the trace message as a test-folder result.
                            testAssemblyLoaded = assembly != null;
                        }
                    }

                    if (assembly == null)
                    {
                        // An ".exe" request is looked for first in the discovery service's
                        // executables folder for that cache version, then in the cache folder
                        // itself.
                        var isExecutable = assemblyName.EndsWith(EXE_EXTENSION, StringComparison.OrdinalIgnoreCase);

                        foreach (var cachePath in cachePathList)
                        {
                            string? productAssemblyFilePath = null;

                            if (isExecutable)
                            {
                                var productExecutablePath = mProductFileDiscovery.GetCacheExecutablesPath(product.ProductName, cachePath.Version, null);
                                productAssemblyFilePath = Path.Combine(productExecutablePath, assemblyName);
                                if (!File.Exists(productAssemblyFilePath))
                                {
                                    productAssemblyFilePath = null;
                                }
                            }

                            if (productAssemblyFilePath == null)
                            {
                                productAssemblyFilePath = Path.Combine(cachePath.Path, assemblyName);
                                if (!File.Exists(productAssemblyFilePath))
                                {
                                    productAssemblyFilePath = null;
                                }
                            }

                            // Without PrioritizeSubfolders, subfolders are tried only when the
                            // root has no file. With it, a subfolder hit replaces a root hit. For
                            // executables, each subfolder's executables folder is checked before
                            // the same subfolder in the cache.
                            if (productAssemblyFilePath == null || mFlagPrioritizeSubfolders)
                            {
                                if (mSubFolders?.Length > 0)
                                {
                                    foreach (string subFolder in mSubFolders)
                                    {
                                        if (isExecutable)
                                        {
                                            var productExecutableSubPath = mProductFileDiscovery.GetCacheExecutablesPath(product.ProductName, cachePath.Version, subFolder);
                                            var productAssemblyFileSubPath = Path.Combine(productExecutableSubPath, assemblyName);
                                            if (File.Exists(productAssemblyFileSubPath))
                                            {
                                                productAssemblyFilePath = productAssemblyFileSubPath;
                                                break;
                                            }
                                        }

                                        var productAssemblyFileCachePath = Path.Combine(cachePath.Path, subFolder, assemblyName);
                                        if (File.Exists(productAssemblyFileCachePath))
                                        {
                                            productAssemblyFilePath = productAssemblyFileCachePath;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (productAssemblyFilePath != null)
                            {
                                assembly = LoadAssembly(productAssemblyFilePath, tfm, product.ProductName, version, processedDependentReferences, true, loadAction);
                                // Only the newest cache path holding the file is used. If loading
                                // it fails, the search moves on to the install folder rather than
                                // to older cache paths.
                                break;
                            }
                        }
                    }

                    if (assembly == null)
                    {
                        string? productAssemblyFilePath = Path.Combine(product.ProductPath, assemblyName);
                        if (!File.Exists(productAssemblyFilePath))
                        {
                            productAssemblyFilePath = null;
                        }

                        // The same root-then-subfolder rule as for cache paths, applied to the
                        // install folder.
                        if (productAssemblyFilePath == null || mFlagPrioritizeSubfolders)
                        {
                            if (mSubFolders?.Length > 0)
                            {
                                foreach (string subFolder in mSubFolders)
                                {
                                    var productAssemblyFileSubPath = Path.Combine(product.ProductPath, subFolder, assemblyName);
                                    if (File.Exists(productAssemblyFileSubPath))
                                    {
                                        productAssemblyFilePath = productAssemblyFileSubPath;
                                        break;
                                    }
                                }
                            }
                        }

                        if (productAssemblyFilePath != null)
                        {
                            assembly = LoadAssembly(productAssemblyFilePath, tfm, product.ProductName, version, processedDependentReferences, true, loadAction);
                        }
                    }

                    if (assembly != null)
                    {
                        break;
                    }
                }
            }

            if (assembly == null)
            {
                Trace.WriteLine("Resolver: failed to resolve assembly '" + assemblyName + "'");
            }
            else
            {
                Trace.WriteLine($"Resolver: resolved {(testAssemblyLoaded ? "test " : string.Empty)}assembly '{assemblyName}' to '{assembly.Location}'");
            }

            return assembly;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected internal System.Reflection.Assembly? LoadAssembly(string? fileName, string tfm, string? productName, Version? version, Dictionary<string, List<string>> processedReferences, bool load, Func<string, System.Reflection.Assembly> loadAction)
        {
            if (processedReferences == null)
            {
                throw new ArgumentNullException(nameof(processedReferences));
            }
            if (loadAction == null)
            {
                throw new ArgumentNullException(nameof(loadAction));
            }

            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return null;
            }

            var simpleName = Path.GetFileNameWithoutExtension(fileName);
            if (!string.IsNullOrEmpty(tfm))
            {
                simpleName = Path.Combine(tfm, simpleName);
            }

            if (mProcessedAssemblies.ContainsKey(simpleName))
            {
                return mProcessedAssemblies[simpleName];
            }

            System.Reflection.Assembly? assembly = null;
            try
            {
                var assemblyFileName = Path.GetFileName(fileName);
                if (mAssemblyLoader.IsQualifiedProductAssembly(assemblyFileName))
                {
                    var assemblyReferences = mAssemblyLoader.GetAssemblyReferences(fileName, tfm);
                    if (assemblyReferences != null && assemblyReferences.Length > 0)
                    {
                        var path = Path.GetDirectoryName(fileName);

                        foreach (var reference in assemblyReferences)
                        {
                            var resolveDone = false;
                            var referenceFileName = ExpandAssemblyName(reference);

                            // processedReferences maps a reference file name to the files that
                            // already pulled it in. If this file is already listed for the
                            // reference, the walk of this file's remaining references ends here.
                            var refFiles = processedReferences.ContainsKey(referenceFileName) ? processedReferences[referenceFileName] : null;
                            if (refFiles != null && refFiles.Contains(assemblyFileName, StringComparer.OrdinalIgnoreCase))
                            {
                                break;
                            }

                            foreach (var product in mProducts)
                            {
                                resolveDone = ResolveReference(assemblyFileName, tfm, productName, version, processedReferences, loadAction, path, referenceFileName, ref refFiles, product);

                                if (!resolveDone)
                                {
                                    resolveDone = ResolveReference(assemblyFileName, string.Empty, productName, version, processedReferences, loadAction, path, referenceFileName, ref refFiles, product);
                                }

                                if (resolveDone)
                                {
                                    break;
                                }
                            }

                            if (!resolveDone)
                            {
                                Trace.WriteLine("Resolver: failed to resolve referenced assembly '" + reference + "'");
                            }
                        }
                    }
                }

                if (load)
                {
                    // The reference walk above may already have loaded this same name through a
                    // nested call, so the cache is checked again before loading.
                    if (mProcessedAssemblies.ContainsKey(simpleName))
                    {
                        assembly = mProcessedAssemblies[simpleName];
                    }
                    else
                    {
                        Trace.WriteLine("Resolver: resolve file assembly '" + fileName + "'");
                        assembly = loadAction.Invoke(fileName);
                        mProcessedAssemblies.TryAdd(simpleName, assembly);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
            return assembly;
        }

        private bool ResolveReference(string? file, string tfm, string? productName, Version? version, Dictionary<string, List<string>> processedReferences, Func<string, System.Reflection.Assembly> loadAction, string path, string referenceFileName, ref List<string>? files, Product product)
        {
            var productReferenceFileName = Path.Combine(tfm, referenceFileName);

            if (!string.IsNullOrEmpty(product.TestPath))
            {
                var productPath = Path.Combine(product.TestPath, productReferenceFileName);
                if (File.Exists(productPath))
                {
                    LoadAssembly(productPath, tfm, productName, version, processedReferences, true, loadAction);
                    return true;
                }
            }

            string? discoveredFilePath = null;

            // Calls to file discovery are serialized across threads through this lock.
            lock (mReferenceDiscoveryLock)
            {
                // For the product that owns the referencing assembly and has a known version, the
                // reference comes from that same version. For other products, or with no version,
                // the latest file is taken.
                if (product.ProductName == productName && version != null)
                {
                    discoveredFilePath = mProductFileDiscovery.GetFile(product.ProductName, productReferenceFileName, version, false);
                }
                else
                {
                    discoveredFilePath = mProductFileDiscovery.GetLatestFile(product.ProductName, productReferenceFileName, false);
                }
            }

            if (string.IsNullOrEmpty(discoveredFilePath))
            {
                return false;
            }

            // The first time a reference is found, its list is created and registered. The ref
            // parameter hands the new list back to LoadAssembly's loop.
            if (files == null)
            {
                files = new List<string>(4);
                processedReferences.Add(referenceFileName, files);
            }

            if (!files.Contains(file, StringComparer.OrdinalIgnoreCase))
            {
                files.Add(file);
            }

            if (!mProcessedReferences.Contains(referenceFileName, StringComparer.OrdinalIgnoreCase))
            {
                mProcessedReferences.Add(referenceFileName);
            }

            string sourcePath = Path.GetDirectoryName(discoveredFilePath);
            // The discovered file is loaded only if it sits in a different folder from the
            // referencing file and a copy of the reference also exists beside the referencing
            // file. For example, referencing file in "A" and discovered file in "B": it loads only
            // if "A" also contains the reference. Otherwise only its references are walked.
            bool load = !path.Equals(sourcePath, StringComparison.OrdinalIgnoreCase)
                && File.Exists(Path.Combine(path, referenceFileName));

            LoadAssembly(discoveredFilePath, tfm, productName, version, processedReferences, load, loadAction);

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected internal System.Reflection.Assembly? VerifySignedAssembly(System.Reflection.Assembly? assembly)
        {
            if (assembly == null)
            {
                return null;
            }

            var path = assembly.Location;

            if (string.IsNullOrEmpty(path))
            {
                return assembly;
            }

            path = Path.GetDirectoryName(path);

            if (string.IsNullOrEmpty(path))
            {
                return assembly;
            }

            // Both sides of the folder comparison end in a separator, so "D:\P\lib" and
            // "D:\P\lib\" compare equal.
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                path = path + Path.DirectorySeparatorChar;
            }

            if (mSubFolders?.Length > 0)
            {
                foreach (var product in mProducts)
                {
                    foreach (string subFolder in mSubFolders)
                    {
                        string subFolderPath = Path.Combine(product.ProductPath, subFolder);
                        if (!subFolderPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            subFolderPath = subFolderPath + Path.DirectorySeparatorChar;
                        }

                        if (subFolderPath.Equals(path, StringComparison.OrdinalIgnoreCase))
                        {
                            return assembly;
                        }
                    }
                }
            }

            if (mProducts.Any(p => p.ProductPath.Equals(path, StringComparison.OrdinalIgnoreCase)))
            {
                return assembly;
            }

            var assemblyName = assembly.GetName();
            if (!mAssemblyLoader.IsQualifiedProductAssembly(assemblyName))
            {
                return assembly;
            }

            if (mAssemblyLoader.IsThirdPartyAssembly(assemblyName))
            {
                return assembly;
            }

            if (!mSignatureValidationTypeResolved && !mSignatureValidationTypeResolving)
            {
                mSignatureValidationTypeResolving = true;
                try
                {
                    mSignatureValidationPublicKey = mAssemblyLoader.GetExecutingAssemblyPublicKeyToken();
                }
                finally
                {
                    mSignatureValidationTypeResolved = true;
                    mSignatureValidationTypeResolving = false;
                }
            }

            // If the executing assembly has no public key token, no signature check is made.
            if (mSignatureValidationPublicKey == null || mSignatureValidationPublicKey.Length == 0)
            {
                return assembly;
            }

            var publicKeyToken = mAssemblyLoader.GetPublicKeyToken(assembly);
            // Byte-by-byte comparison, and tokens of different lengths never match.
            bool valid = mSignatureValidationPublicKey.Length == publicKeyToken.Length;

            if (valid)
            {
                for (int i = 0; i < mSignatureValidationPublicKey.Length; i++)
                {
                    if (mSignatureValidationPublicKey[i] != publicKeyToken[i])
                    {
                        valid = false;
                        break;
                    }
                }
            }

            if (valid)
            {
                return assembly;
            }

            Trace.WriteLine("Resolver: assembly '" + assemblyName.FullName + "' public key does not match product public key");
            return null;
        }

        #endregion

        #region Nested type: LogTraceListener
        /// <summary>
        /// Sends each WriteLine to the logger at Debug level and drops bare Write fragments. The
        /// name "Updater" keeps LogSetup from treating it as the default listener.
        /// </summary>
        private class LogTraceListener : TraceListener
        {
            protected internal LogTraceListener(ILog log, string category)
            {
                if (log == null)
                {
                    throw new ArgumentNullException(nameof(log));
                }
                Name = "Updater";
                Log = log;
                Category = category;
            }

            public ILog Log { private get; set; }

            public string Category { private get; set; }
            public override void Write(string message) { }
            public override void WriteLine(string message) => Log.Debug(message);
        }
        #endregion

        #region Nested type: Product
        [DebuggerDisplay("{ProductName}, Resolution Required = {AssemblyResolutionRequired}")]
        protected internal class Product
        {
            private readonly IProductEnvironment mProductEnvironment;
            private readonly IInstalledProductsResolver mProductsResolver;
            private readonly IProductFileDiscovery mProductFileDiscovery;

            private Version? mInstalledProductVersion;
            private bool mInstalledProductVersionResolved;

            private readonly List<CachePath> mCachePaths = new List<CachePath>(10);
            private bool mCachePathProcessed;

            protected internal Product(Version? productVersion, IProductEnvironment productEnvironment, IInstalledProductsResolver productsResolver, IProductFileDiscovery productFileDiscovery)
                => (ProductVersion, mProductEnvironment, mProductsResolver, mProductFileDiscovery) = (productVersion, productEnvironment, productsResolver, productFileDiscovery);

            public string ProductName { get; set; } = null!;

            public string ProductPath { get; set; } = null!;

            public Version? ProductVersion { get; private set; }

            public string? ApplicationPath { get; set; } = null;

            public bool AssemblyResolutionRequired { get; set; }

            /// <summary>
            /// Resolved only once, even when no version is installed or the text does not parse;
            /// both cases stay null.
            /// </summary>
            public Version? InstalledProductVersion
            {
                get
                {
                    if (!mInstalledProductVersionResolved)
                    {
                        mInstalledProductVersionResolved = true;
                        var installedProductVersion = mProductsResolver.GetProductVersion(ProductName);
                        if (!string.IsNullOrEmpty(installedProductVersion))
                        {
                            Version.TryParse(installedProductVersion, out mInstalledProductVersion);
                        }
                    }
                    return mInstalledProductVersion;
                }
            }

            string? mTestPath;
            /// <summary>
            /// A missing test path is stored as an empty string, so the environment is asked only
            /// once. Callers test it with IsNullOrEmpty.
            /// </summary>
            public string? TestPath
            {
                get
                {
                    if (mTestPath == null)
                    {
                        mTestPath = mProductEnvironment.GetProductTestPath(ProductName);

                        mTestPath ??= string.Empty;
                    }
                    return mTestPath;
                }
            }

            /// <summary>
            /// Built once. Each path's last folder name must parse as a version, and other folders
            /// are skipped. At the first version not newer than the installed one, the rest of the
            /// list is skipped. Example: installed 2.0 and paths ending "2.2", "2.1", "1.9" keep
            /// 2.2 and 2.1. The list is then sorted newest first.
            /// </summary>
            public IList<CachePath> GetCachePaths()
            {
                if (mCachePathProcessed)
                {
                    return mCachePaths;
                }

                mCachePathProcessed = true;

                mCachePaths.Clear();

                var cachePath = mProductFileDiscovery.GetCachePaths(ProductName, ProductVersion);

                if (cachePath != null)
                {
                    foreach (var path in cachePath)
                    {
                        var version = Path.GetFileName(path);
                        if (Version.TryParse(version, out var v))
                        {
                            if (InstalledProductVersion != null && v <= InstalledProductVersion)
                            {
                                break;
                            }

                            mCachePaths.Add(new CachePath { Version = v, Path = path });
                        }
                    }
                }
                else if (AssemblyResolutionRequired && ProductVersion != null && !string.IsNullOrEmpty(ApplicationPath))
                {
                    System.Diagnostics.Trace.WriteLine("Resolver: product " + ProductName + " running application is partially downloaded");
                }

                // The arguments are swapped so the sort is descending, with the newest version
                // first.
                mCachePaths.Sort((x, y) => y.CompareTo(x));

                return mCachePaths;
            }
        }
        #endregion

        #region Nested type: CachePath
        [DebuggerDisplay("{Version}")]
        protected internal class CachePath : IComparable
        {
            public Version Version { get; set; } = null!;
            public string Path { get; set; } = null!;
            /// <summary>
            /// Orders by Version alone. Anything that is not a CachePath, including null, compares
            /// as greater, so this entry sorts before it.
            /// </summary>
            public int CompareTo(object? cachePath)
            {
                var cp = cachePath as CachePath;
                if (cp == null)
                {
                    return -1;
                }
                return Version.CompareTo(cp.Version);
            }
        }
        #endregion
    }
}
