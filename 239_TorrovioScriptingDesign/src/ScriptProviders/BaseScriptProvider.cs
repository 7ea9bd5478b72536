/*
 * Base for providers that hold script source rather than compiled types. Subclasses map files to
 * script ids, return source text and describe their scripts. Initialize adds the instance to the
 * provider manager's source providers. ScriptService asks those providers for source when it must
 * compile a script, and for script information when it builds a container's type list.
 */
using System.Collections.Generic;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Scripting.Design.Services;

namespace Torrovio.Scripting.Design.ScriptProviders
{
    public abstract class BaseScriptProvider : IScriptProvider, IStartupInitialization
    {
        private readonly IScriptProviderManager mScriptProviderManager;

        #region IScriptProvider
        public abstract bool OwnsScript(string scriptId);

        public abstract bool OwnsScriptFile(string filePath);

        public abstract string GetScriptId(string scriptFilePath);

        public abstract string GetSource(string scriptId);

        /// <summary>
        /// ScriptService calls this with false and filters the results on ContainerId and
        /// AssociatedWithComponent.
        /// </summary>
        public abstract IEnumerable<ScriptInfo> GetAllScriptInformation(bool useCache = false);

        public abstract bool ModifiesMembers { get; }

        public abstract bool AddDeploymentSyntax { get; }

        public abstract bool IsAssociatedWithComponent { get; }
        #endregion

        #region Constructors
        protected BaseScriptProvider(IScriptProviderManager scriptProviderManager)
        {
            this.mScriptProviderManager = scriptProviderManager;
        }
        #endregion

        #region IStartupInitialization
        /// <summary>
        /// Adds the provider on every call. A subclass that overrides this must call it once, or
        /// ScriptService never sees its scripts.
        /// </summary>
        public virtual void Initialize()
        {
            this.mScriptProviderManager.AddProvider(this);
        }
        #endregion
    }
}
