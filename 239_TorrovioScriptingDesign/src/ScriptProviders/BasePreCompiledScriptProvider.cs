/*
 * Base for providers whose script types already exist in compiled assemblies. Subclasses answer
 * the ownership and type queries. Initialize registers the instance with the provider manager as a
 * pre-compiled provider, which ScriptService then asks for types. An overriding Initialize must
 * call this base version, or the manager never learns of the provider.
 */
using System;
using System.Collections.Generic;
using Torrovio.RaltaRix;
using Torrovio.Scripting.Design.Services;

namespace Torrovio.Scripting.Design.ScriptProviders
{
    public abstract class BasePreCompiledScriptProvider : IPreCompiledScriptProvider, IStartupInitialization
    {
        private readonly IScriptProviderManager mScriptProviderManager;

        #region IScriptProvider
        public abstract bool OwnsScript(string scriptId);

        public abstract bool OwnsContainerScripts(string containerId);

        public abstract Type GetScriptType(string scriptId);

        public abstract IEnumerable<Type> GetScriptTypes();

        public abstract IEnumerable<Type> GetScriptTypes(string containerId);
        #endregion

        #region Constructors
        protected BasePreCompiledScriptProvider(IScriptProviderManager scriptProviderManager)
        {
            this.mScriptProviderManager = scriptProviderManager;
        }
        #endregion

        #region IStartupInitialization
        /// <summary>
        /// Registers on every call with no guard of its own. Subclasses that may be initialized
        /// twice must guard before calling this.
        /// </summary>
        public virtual void Initialize()
        {
            this.mScriptProviderManager.AddPreCompiledProvider(this);
        }
        #endregion
    }
}
