#region Usings

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;

using RaltaRix.Adapters.Design.Models;
using Torrovio.Shared;

#endregion

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// The .cache file of the factory and translator implementations found in the plug-in
    /// directory: written by <see cref="TargetFactoryConfigurationCacheGenerator"/> and searched
    /// with the raltarix:text-match function of <see cref="TargetFactoryConfigurationContext"/>.
    /// </summary>
    public static class TargetFactoryConfigurationCache
    {
        private const string CACHE_FILE = "TargetFactoryConfiguration.cache";
        private static readonly object mSyncRoot = new object();
        private static XPathDocument mDocument;

        /// <summary>
        /// The plug-in directory scanned for factory and translator assemblies.
        /// </summary>
        public static string Directory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string CachePath
        {
            get { return Path.Combine(Directory, CACHE_FILE); }
        }

        public static bool DoesCacheFileExist
        {
            get { return File.Exists(CachePath); }
        }

        /// <summary>
        /// Framework assemblies hold no factory or translator, so their files are not loaded.
        /// </summary>
        public static bool IsPossibleTargetFactoryAssembly(string file)
        {
            string name = Path.GetFileName(file);
            return !(name.StartsWith("System.", StringComparison.OrdinalIgnoreCase)
                || name.StartsWith("Microsoft.", StringComparison.OrdinalIgnoreCase)
                || name.Equals("mscorlib.dll", StringComparison.OrdinalIgnoreCase)
                || name.Equals("netstandard.dll", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Loads the cache file, generating it first when there is none.
        /// </summary>
        public static bool Initialize(IServiceProvider serviceProvider, IProgress<TargetFactoryCacheProgress> progress)
        {
            if (DoesCacheFileExist)
            {
                Load();
                return true;
            }
            return Refresh(serviceProvider, progress);
        }

        /// <summary>
        /// Generates the cache file anew and loads it.
        /// </summary>
        public static bool Refresh(IServiceProvider serviceProvider, IProgress<TargetFactoryCacheProgress> progress)
        {
            TargetFactoryConfigurationCacheConfigModel config = null;
            IConfigurationService configurationService = serviceProvider.GetService(typeof(IConfigurationService)) as IConfigurationService;
            if (configurationService != null)
            {
                configurationService.Load(TargetFactoryConfigurationCacheConfigModel.TARGETFACTORYCONFIGURATIONCACHE_CONFIG, out config);
            }

            bool valid = new TargetFactoryConfigurationCacheGenerator().Generate(
                serviceProvider,
                Directory,
                CachePath,
                config != null && config.AllowSiebelOpenUi,
                config != null && config.AllowElectron,
                progress);
            Load();
            return valid;
        }

        public static IList<ITargetFactoryConfigurationData> AllFactories
        {
            get { return SelectFactories("/Cache/Factories/Factory"); }
        }

        /// <summary>
        /// The factories whose module (and version, where they name one) match the given module.
        /// </summary>
        public static IList<ITargetFactoryConfigurationData> SearchFactories(string moduleName, Version version)
        {
            string query = "/Cache/Factories/Factory[raltarix:text-match(string(@moduleMatchMode), " + Literal(moduleName) + ", string(@module))";
            if (version != null)
            {
                query += " and (not(@version) or raltarix:text-match(string(@versionMatchMode), " + Literal(version.ToString()) + ", string(@version)))";
            }
            return SelectFactories(query + "]");
        }

        /// <summary>
        /// The translators of the given factory whose native type matches <paramref name="type"/>.
        /// </summary>
        public static IList<ITranslatorData> SearchTranslators(string type, ITargetFactory factory)
        {
            Type factoryType = factory.GetType();
            string factoryName = string.Format("{0},{1}", factoryType.FullName, factoryType.Assembly.GetName().Name);
            string query = "/Cache/Translators/Translator[@factory=" + Literal(factoryName)
                + " and raltarix:text-match(string(@nativeTypeMatchMode), " + Literal(type) + ", string(@nativeType))]";

            List<ITranslatorData> result = new List<ITranslatorData>();
            foreach (XPathNavigator navigator in Select(query))
            {
                result.Add(new TranslatorData(navigator, type));
            }
            return result;
        }

        private static IList<ITargetFactoryConfigurationData> SelectFactories(string query)
        {
            List<ITargetFactoryConfigurationData> result = new List<ITargetFactoryConfigurationData>();
            foreach (XPathNavigator navigator in Select(query))
            {
                result.Add(new TargetFactoryConfigurationData(navigator));
            }
            return result;
        }

        private static XPathNodeIterator Select(string query)
        {
            XPathNavigator root = Document.CreateNavigator();
            TargetFactoryConfigurationContext context = new TargetFactoryConfigurationContext(new System.Xml.NameTable());
            context.AddNamespace("raltarix", "urn:raltarix");
            XPathExpression expression = XPathExpression.Compile(query);
            expression.SetContext(context);
            return root.Select(expression);
        }

        private static XPathDocument Document
        {
            get
            {
                lock (mSyncRoot)
                {
                    if (mDocument == null)
                    {
                        Load();
                    }
                    return mDocument;
                }
            }
        }

        private static void Load()
        {
            lock (mSyncRoot)
            {
                mDocument = new XPathDocument(CachePath);
            }
        }

        /// <summary>
        /// An XPath string literal of <paramref name="value"/>, using concat() where it holds both quote kinds.
        /// </summary>
        private static string Literal(string value)
        {
            if (value == null) value = "";
            if (!value.Contains("'")) return "'" + value + "'";
            if (!value.Contains("\"")) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
    }
}
