/*
 * Keeps two registration lists, one of script providers and one of precompiled script providers,
 * and answers lookups by returning the first provider in registration order whose ownership check
 * accepts the given script id, file or container id. Registration rejects nulls and providers
 * already listed. Lookups throw on a blank id or file. The non-precompiled lookups then either
 * throw or return null when nothing matches, depending on a flag. Dispose empties and drops both
 * lists.
 */
using System;
using System.Collections.Generic;
using Torrovio.RaltaRix;
using Torrovio.Design.Services;
using System.Linq;
using System.Collections.Immutable;
using Torrovio.Scripting.Design.ScriptProviders;

namespace Torrovio.Scripting.Design.Services
{
    /// <summary>
    /// This class manages all IScriptProviders in the current environment and offers the ability
    /// to get an appropriate one given a scriptId or scriptFile.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IScriptProviderManager), ServiceType.Singleton, SupportedContainers.Process)]
    public class ScriptProviderManager : IScriptProviderManager, IDisposable
    {
        /// <summary>
        /// Order matters: lookups take the first owning provider, so an earlier registration wins
        /// over a later one that claims the same script.
        /// </summary>
        private List<IScriptProvider> mProviders = new List<IScriptProvider>();
        private List<IPreCompiledScriptProvider> mPreCompiledProviders = new List<IPreCompiledScriptProvider>();

        public void AddProvider(IScriptProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            // Contains uses the provider's equality, so the same instance, or an equal one, cannot
            // be registered twice; the ApplicationException reports its type.
            if (mProviders.Contains(provider))
                throw new ApplicationException("ScriptProvider already added. Type: " + provider.GetType().FullName);

            mProviders.Add(provider);
        }

        public void AddPreCompiledProvider(IPreCompiledScriptProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            if (mPreCompiledProviders.Contains(provider))
                throw new ApplicationException("ScriptProvider already added. Type: " + provider.GetType().FullName);

            mPreCompiledProviders.Add(provider);
        }

        public IEnumerable<IScriptProvider> GetProviders()
        {
            // Returns a snapshot copy, so later registrations do not change what the caller holds.
            return mProviders.ToImmutableList();
        }

        public IScriptProvider GetProvider(string scriptId)
        {
            return GetProvider(scriptId, true);
        }

        public IPreCompiledScriptProvider GetPreCompiledProvider(string scriptId)
        {
            if (string.IsNullOrWhiteSpace(scriptId))
                throw new ArgumentNullException("scriptId");

            return mPreCompiledProviders.FirstOrDefault(p => p.OwnsScript(scriptId));
        }

        public IPreCompiledScriptProvider GetPreCompiledProviderForContainer(string containerId)
        {
            // Unlike the other lookups, containerId is not checked for blank values, and null is
            // returned when no provider claims the container.
            return mPreCompiledProviders.FirstOrDefault(p => p.OwnsContainerScripts(containerId));
        }

        public IEnumerable<IPreCompiledScriptProvider> GetPreCompiledProviders()
        {
            // Returns the list itself, not a copy as GetProviders does.
            return mPreCompiledProviders;
        }

        /// <summary>
        /// With throwsError false, a missing provider yields null; with true, an
        /// ApplicationException names the script id. A blank scriptId always throws
        /// ArgumentNullException.
        /// </summary>
        public IScriptProvider GetProvider(string scriptId, bool throwsError)
        {
            if (string.IsNullOrWhiteSpace(scriptId))
                throw new ArgumentNullException("scriptId");

            IScriptProvider theProvider = mProviders.FirstOrDefault(p => p.OwnsScript(scriptId));
            if (theProvider != null)
                return theProvider;
            
            if (throwsError)
                throw new ApplicationException("Unable to find IScriptProvider for scriptId: " + scriptId);
            
            return null;
        }

        /// <summary>
        /// Gets the first IScriptProvider that returns true from OwnsScriptFile()
        /// </summary>
        public IScriptProvider GetProviderForFile(string scriptFile)
        {
            return GetProviderForFile(scriptFile, true);
        }

        /// <summary>
        /// Gets the first IScriptProvider that returns true from OwnsScriptFile()
        /// </summary>
        public IScriptProvider GetProviderForFile(string scriptFile, bool throwsError)
        {
            if (string.IsNullOrWhiteSpace(scriptFile))
                throw new ArgumentNullException("scriptFile");

            IScriptProvider theProvider = mProviders.FirstOrDefault(p => p.OwnsScriptFile(scriptFile));
            if (theProvider != null)
                return theProvider;
            
            if (throwsError)
                throw new ApplicationException("Unable to find IScriptProvider for file: " + scriptFile);

            return null;
        }

        /// <summary>
        /// The null checks let Dispose run more than once. Afterwards both lists are null, so the
        /// other members can no longer be used.
        /// </summary>
        public void Dispose()
        {
            if (mProviders != null)
            {
                mProviders.Clear();
                mProviders = null;
            }

            if (mPreCompiledProviders != null)
            {
                mPreCompiledProviders.Clear();
                mPreCompiledProviders = null;
            }
        }
    }
}
