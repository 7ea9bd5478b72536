/*
 * Supplies script types to a process that has no local script assemblies, by downloading their
 * bytes from the remote IScriptAssemblyProvider and loading them in memory. The first call to
 * GetScriptType or either GetScriptTypes overload triggers LoadAssemblies. That method fetches all
 * assembly ids, then each assembly's data, and keeps the loaded assemblies in mAssemblies for the
 * lifetime of the instance. Type lookups then run locally over that list with no further remote
 * calls.
 */
using Torrovio.Core;
using Torrovio.Core.AssemblyServices;
using Torrovio.RaltaRix.Services;
using Torrovio.Scripting.Services;
using Torrovio.Shared;
using Torrovio.Shared.Remoting.Common;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torrovio.Citrix.RemoteServices
{
    public class RemoteScriptTypeLoader : IScriptTypeLoader
    {
        private readonly IRemoteServiceCreator mRemoteServiceCreator;
        private readonly IAssemblyLoaderService mAssemblyLoader;
        private readonly IScriptAssemblyHelper mScriptAssemblyHelper;
        private readonly ILogger mLogger;
        /// <summary>
        /// LoadAssemblies fills this list once and also uses it as its lock object; the order
        /// follows the ids returned by the remote side.
        /// </summary>
        private readonly List<IAssembly> mAssemblies = new List<IAssembly>();
        /// <summary>
        /// The flag is set only after the whole id list has been processed. If fetching the ids
        /// throws, it stays false and the next call retries the download.
        /// </summary>
        private bool mAssembliesLoaded;

        private IProxyObject mProxy;

        public RemoteScriptTypeLoader(IRemoteServiceCreator remoteServiceCreator, IAssemblyLoaderService assemblyLoader, IScriptAssemblyHelper scriptAssemblyHelper, ILogger logger)
        {
            mRemoteServiceCreator = remoteServiceCreator;
            mAssemblyLoader = assemblyLoader;
            mScriptAssemblyHelper = scriptAssemblyHelper;
            mLogger = logger;
        }

        public Type GetScriptType(string scriptId, bool throwIfInvalid = true)
        {
            if (string.IsNullOrEmpty(scriptId))
            {
                throw new ArgumentNullException(nameof(scriptId));
            }

            LoadAssemblies();

            foreach(var assembly in mAssemblies)
            {
                // Assemblies are searched in load order and the first one that yields a type wins,
                // so a script id present in two assemblies resolves to the earlier one.
                var type = mScriptAssemblyHelper.GetScriptType(scriptId, assembly);

                if (type != null) return type;
            }

            // Returns null when no loaded assembly knows the id.
            return null;
        }

        public IEnumerable<Type> GetScriptTypes()
        {
            LoadAssemblies();

            var types = new List<Type>();

            foreach(var assembly in mAssemblies)
            {
                // Collects every type from every loaded assembly, with no filtering.
                types.AddRange(assembly.GetTypes());
            }

            return types;
        }

        public IEnumerable<Type> GetScriptTypes(string containerId, bool throwIfInvalid = true)
        {
            return GetScriptTypes();
        }

        private void LoadAssemblies()
        {
            // The lock makes concurrent first calls wait for a single download instead of loading
            // each assembly twice.
            lock(mAssemblies)
            {
                if (mAssembliesLoaded)
                {
                    return;
                }

                var proxy = GetProxy();

                // These remote method names are strings because they are not members of this
                // class, so nameof cannot supply them.
                var assemblyIds = (List<string>) proxy.InvokeMethod("GetAssemblyIds");

                foreach (var assemblyId in assemblyIds)
                {
                    try
                    {
                        // A null reply means there is no data for that id, and the id is skipped
                        // without logging.
                        byte[] assemblyData = (byte[])proxy.InvokeMethod("GetAssemblyData", new string[] { assemblyId});

                        if (assemblyData != null)
                        {
                            var assembly = mAssemblyLoader.LoadBytes(assemblyData);
                            mAssemblies.Add(assembly);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing assembly is logged with its id and skipped, so the rest still
                        // load. It is never retried, because the loaded flag below is set anyway.
                        mLogger.LogError<RemoteScriptTypeLoader>(RuntimeLoggerConsts.CITRIX, e, $"Error loading script assembly.  Assembly Id: {assemblyId}");
                    }
                }

                mAssembliesLoaded = true;
            }
        }

        private IProxyObject GetProxy()
        {
            if (mProxy != null)
            {
                return mProxy;
            }

            // Get a proxy to the remote service
            mProxy = mRemoteServiceCreator.CreateRemoteServiceProxy(typeof(IScriptAssemblyProvider));
            return mProxy;
        }
    }
}
