/*
 * Builds a lookup from interface IDs, as computed by Marshal.GenerateGuidForType, to managed
 * types. AddAssembly scans each assembly's exported types once. It registers interfaces,
 * non-primitive value types, and every interface that any exported type implements, keeping the
 * first type seen for each GUID. GetType resolves an IID to its type, or to null. UpdateIIDMap
 * registers or replaces a single type directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Torrovio.IPC;

namespace Torrovio.Remoting
{
	public class InterfaceIdResolutionService : IInterfaceIdResolutionService
	{
        private readonly Dictionary<Guid, Type> mIidToTypeMap;
        /// <summary>
        /// Holds the full names of assemblies already scanned, so a repeat call for the same
        /// assembly returns at once.
        /// </summary>
        private readonly ArrayList mProcessedAssemblies;

        public InterfaceIdResolutionService()
		{
            mIidToTypeMap = new Dictionary<Guid, Type>();
            mProcessedAssemblies = new ArrayList();
        }

        public void AddAssembly(Assembly assembly)
        {
            if (mProcessedAssemblies.Contains(assembly.FullName))
            {
                return;
            }

            mProcessedAssemblies.Add(assembly.FullName);

            Type[] allExportedTypes = assembly.GetExportedTypes();
            foreach (Type type in allExportedTypes)
            {
                if (type.IsInterface)
                {
                    Guid iid = Marshal.GenerateGuidForType(type);
                    if (!mIidToTypeMap.ContainsKey(iid))
                    {
                        mIidToTypeMap[iid] = type;
                    }
                }
                else if (type.IsValueType && !type.IsPrimitive)
                {
                    Guid iid = Marshal.GenerateGuidForType(type);
                    if (!mIidToTypeMap.ContainsKey(iid))
                    {
                        mIidToTypeMap[iid] = type;
                    }
                }

                // This runs for classes too, so an interface reached only through an exported type
                // that implements it is still registered.
                System.Type[] allInterfaceTypes = type.GetInterfaces();
                foreach (Type interfaceType in allInterfaceTypes)
                {
                    Guid iid = Marshal.GenerateGuidForType(interfaceType);
                    if (!mIidToTypeMap.ContainsKey(iid))
                    {
                        mIidToTypeMap[iid] = interfaceType;
                    }
                }
            }
        }

        public Type GetType(Guid iid)
        {
            if (mIidToTypeMap.ContainsKey(iid))
            {
                return mIidToTypeMap[iid];
            }
            else
                return null;
        }

        public void UpdateIIDMap(Type type)
        {
            var iid = Marshal.GenerateGuidForType(type);
            // Unlike AddAssembly, this overwrites any existing mapping for the same GUID.
            mIidToTypeMap[iid] = type;
        }
    }
}
