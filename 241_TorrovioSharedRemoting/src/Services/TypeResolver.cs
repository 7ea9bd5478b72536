/*
 * Turns type names from the wire into Type objects. It tries Type.GetType first, then the type
 * helper's built-in names. Failing both, it searches the loaded assemblies by the split type and
 * assembly names under a reader-writer lock. Only successful searches are cached, so a miss is
 * searched again on every call.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Torrovio.Shared.Remoting.Services
{
	public class TypeResolver : ITypeResolver
	{
		private readonly ITypeHelperService mTypeHelperService;
		private readonly ReaderWriterLockSlim mTypeDictionaryLock = new ReaderWriterLockSlim();
		/// <summary>
		/// A null is never stored, so an assembly loaded later can still satisfy a name that failed
		/// before.
		/// </summary>
		private readonly Dictionary<string, Type?> mTypeDictionary = new Dictionary<string, Type?>();

		public TypeResolver(ITypeHelperService typeHelperService)
		{
			mTypeHelperService = typeHelperService;
		}

		public Type? ResolveType(string typeName, bool throwError)
		{
			if (string.IsNullOrWhiteSpace(typeName))
			{
				throw new ArgumentNullException(nameof(typeName));
			}

			Type? type = Type.GetType(typeName);
			if (type != null)
			{
				return type;
			}

			type = mTypeHelperService.GetBuiltinType(typeName);
			if (type != null)
			{
				return type;
			}

			// Only one thread can hold the upgradeable read lock at a time, so cache misses are
			// searched one after another, yet a write lock can be taken without giving up the
			// read.
			mTypeDictionaryLock.EnterUpgradeableReadLock();
			try
			{
				if (!mTypeDictionary.TryGetValue(typeName, out type))
				{
					mTypeDictionaryLock.EnterWriteLock();
					try
					{
						SplitTypeResolutionFriendlyName(typeName, out string fullyQualifiedTypeName, out string assemblyName);
						foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
						{
							// Without an assembly name every assembly is tried until one knows the
							// type. With a name, only the matching assembly is asked and the loop
							// stops there, found or not.
							if (string.IsNullOrEmpty(assemblyName) || asm.GetName().Name == assemblyName)
							{
								type = asm.GetType(fullyQualifiedTypeName);
								if (type != null || !string.IsNullOrEmpty(assemblyName))
								{
									break;
								}
							}
						}

						if ((type != null) && !mTypeDictionary.ContainsKey(typeName))
						{
							mTypeDictionary.Add(typeName, type);
						}
					}
					finally
					{
						mTypeDictionaryLock.ExitWriteLock();
					}
				}

			}
			finally
			{
				mTypeDictionaryLock.ExitUpgradeableReadLock();
			}

			// With throwError false, a miss comes back as null.
			if ((type == null) && throwError)
			{
				throw new ApplicationException("Unable to resolve type: '" + typeName + "'");
			}

			return type;
		}

		public void SplitTypeResolutionFriendlyName(string typeResolutionFriendlyName, out string typeName, out string assemblyName)
		{
			if (string.IsNullOrWhiteSpace(typeResolutionFriendlyName))
			{
				throw new ArgumentNullException(nameof(typeResolutionFriendlyName));
			}

			// Type resolution friendly names are in the format <type>, <assembly>
			// e.g. MyNS.MyType, MyAsm

			// The type name is everything before the last ", ", the assembly name everything after it.
			int firstCommaIndex = typeResolutionFriendlyName.LastIndexOf(", ", StringComparison.OrdinalIgnoreCase);

			// If no separator is found, the index is -1.
			if (firstCommaIndex >= 0)
			{
				typeName = typeResolutionFriendlyName.Substring(0, firstCommaIndex);
				assemblyName = typeResolutionFriendlyName.Substring(firstCommaIndex + ", ".Length);
			}
			else
			{
				// Without a separator the whole string is the type name.
				typeName = typeResolutionFriendlyName;
				// An empty assembly name makes ResolveType search every loaded assembly.
				assemblyName = string.Empty;
			}
		}
	}
}
