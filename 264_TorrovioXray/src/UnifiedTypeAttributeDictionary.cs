/*
 * Keeps one process-wide TypeAttributeDictionary per framework name in a private static instance.
 * Initialization loads a framework's dictionary only the first time, while reload always replaces
 * it. Lookups return whichever object is current, so callers holding an older object keep it after
 * a reload. All three methods lock the shared instance, a lock separate from each dictionary's
 * own.
 */
using RaltaRix;
using RaltaRix.Services;
using Torrovio.Xray.DataLoaders;
using System.Collections.Generic;

namespace Torrovio.Xray
{
    public class UnifiedTypeAttributeDictionary
    {

        private static UnifiedTypeAttributeDictionary Instance { get; } = new UnifiedTypeAttributeDictionary();

        private IDictionary<string, TypeAttributeDictionary> mFrameworkToTad;

        private UnifiedTypeAttributeDictionary()
        {
            mFrameworkToTad = new Dictionary<string, TypeAttributeDictionary>();
        }

        public static TypeAttributeDictionary GetTypeAttributeDictionary(IFrameworkServices frameworkServices)
        {
            lock (Instance)
            {
                // Returns null when the framework has not been initialized.
                Instance.mFrameworkToTad.TryGetValue(frameworkServices.FrameworkName, out TypeAttributeDictionary result);
                return result;
            }
        }

        /// <summary>
        /// Initialize the internal Framework TAD if it hasn't been initialized yet.
        /// </summary>
        /// <param name="frameworkServices"></param>
        /// <param name="dataLoader"></param>
        /// <param name="source"></param>
        public static bool InitializeFrameworkTad(IFrameworkServices frameworkServices, IDataLoader<TypeAttributeDictionary, string> dataLoader, string source)
        {
            lock (Instance)
            {
                // Only install the TAD if it hasn't happened yet for this framework.
                if (!Instance.mFrameworkToTad.ContainsKey(frameworkServices.FrameworkName))
                {
                    // Later calls for the same framework return false without calling the loader,
                    // so a different source is ignored.
                    TypeAttributeDictionary baseLayer = dataLoader.LoadData(source);
                    Instance.mFrameworkToTad.Add(frameworkServices.FrameworkName, baseLayer);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reload the internal Framework TAD. 
        /// </summary>
        /// <param name="frameworkServices"></param>
        /// <param name="dataLoader"></param>
        /// <param name="source"></param>
        /// <param name="changeAction">An Action to run after completion</param>
        public static void ReloadFrameworkTad(IFrameworkServices frameworkServices, IDataLoader<TypeAttributeDictionary, string> dataLoader, string source, System.Action changeAction)
        {
            lock (Instance)
            {
                // Replaces or adds the entry unconditionally, then runs changeAction while still
                // holding the registry lock, so lookups wait until it finishes.
                TypeAttributeDictionary newBaseLayer = dataLoader.LoadData(source);
                Instance.mFrameworkToTad[frameworkServices.FrameworkName] = newBaseLayer;
                changeAction?.Invoke();
            }
        }
    }
}
