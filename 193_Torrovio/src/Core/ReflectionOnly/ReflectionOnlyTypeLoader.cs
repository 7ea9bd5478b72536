/*
 * Finds one type by full name in an assembly file. The loader comes from the DI provider for this
 * call alone and is disposed when the call ends. Any failure is caught, logged and turned into
 * null. That includes LoadFrom returning null for a missing or unreadable file, which makes the
 * GetTypes call fail. A name that matches no type also gives null.
 */
using System;
using System.Linq;
using ITorrovioLogger = Torrovio.Shared.ILogger;
using Torrovio.Shared;

namespace Torrovio.Core.ReflectionOnly
{
    public class ReflectionOnlyTypeLoader : IReflectionOnlyTypeLoader
    {
        private readonly ITorrovioLogger mLogger;
        private readonly IDIProvider mDIProvider;

        public ReflectionOnlyTypeLoader(ITorrovioLogger logger, IDIProvider diProvider)
        {
            mLogger = logger;
            mDIProvider = diProvider;
        }

        public IReflectionOnlyType LoadTypeByName(string assemblyPath, string typeName)
        {
            if (string.IsNullOrWhiteSpace(assemblyPath))
            {
                throw new ArgumentNullException(nameof(assemblyPath));
            }

            if (string.IsNullOrWhiteSpace(typeName))
            {
                throw new ArgumentNullException(nameof(typeName));
            }

            try
            {
                using (var loader = mDIProvider.GetInstance<IReflectionOnlyAssemblyLoader>())
                {
                    var assembly = loader.LoadFrom(assemblyPath);

                    var types = assembly.GetTypes();

                    // Requires an exact full-name match, so nested types need the '+' form of
                    // their name.
                    return types.FirstOrDefault(t => t.FullName == typeName);
                }
            }
            catch (Exception ex)
            {
                mLogger.LogError<ReflectionOnlyTypeLoader>(RuntimeLoggerConsts.RUNTIME, ex, $"Error loading type by name: {typeName}");
                return null;
            }
        }
    }
}
