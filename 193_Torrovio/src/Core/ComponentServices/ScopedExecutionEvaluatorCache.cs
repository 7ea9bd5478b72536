/*
 * Stores a bool per combination of automation id, type, instance and member, so a computed
 * can-execute answer can be looked up instead of worked out again. Callers try TryGetCanExecute
 * first, and on a miss compute the answer and store it with SetCanExecute; both methods build the
 * same private key from their arguments. A ConcurrentDictionary holds the entries, so concurrent
 * readers and writers need no extra locking.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using Torrovio.RaltaRix;

namespace Torrovio.Core.ComponentServices
{
    [Service(typeof(IScopedExecutionEvaluatorCache), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class ScopedExecutionEvaluatorCache : IScopedExecutionEvaluatorCache
    {
        /// <summary>
        /// The instance part compares by reference, so two distinct but equal objects form
        /// different keys. The automation id compares by string value and the member by MemberInfo
        /// equality.
        /// </summary>
        private class CacheKey
        {
            private string AutomationId { get; }
            private Type InstancedType { get; }
            private object Instance { get; }
            private MemberInfo MemberInfo { get; }

            public CacheKey(string automationId, Type instancedType, object instance, MemberInfo memberInfo)
            {
                AutomationId = automationId;
                InstancedType = instancedType;
                Instance = instance;
                MemberInfo = memberInfo;
            }

            public override bool Equals(object obj)
            {
                if (obj is not CacheKey other) return false;
                if (AutomationId != other.AutomationId) return false;
                if (InstancedType != other.InstancedType) return false;
                if (Instance != other.Instance) return false;
                if (MemberInfo != other.MemberInfo) return false;
                return true;
            }

            /// <summary>
            /// The branches leave null parts out of the XOR so that nothing null is dereferenced.
            /// Equal keys have the same null pattern, so they always take the same branch and get
            /// the same hash.
            /// </summary>
            public override int GetHashCode()
            {
                //Note:  Instance may be null for program level executables
                //      MemberInfo may be null for types with CanExecute but no members with (RequiresScopedExecutable = true)
                if (Instance == null && MemberInfo == null)
                {
                    return AutomationId.GetHashCode() ^ InstancedType.GetHashCode();
                }
                if(Instance == null)
                {
                    return AutomationId.GetHashCode() ^ InstancedType.GetHashCode() ^ MemberInfo.GetHashCode();
                }
                if (MemberInfo == null)
                {
                    return AutomationId.GetHashCode() ^ InstancedType.GetHashCode() ^ Instance.GetHashCode();
                }
                return AutomationId.GetHashCode() ^ InstancedType.GetHashCode() ^ Instance.GetHashCode() ^
                       MemberInfo.GetHashCode();
            }
        }

        private ConcurrentDictionary<CacheKey, bool> mCache = new ConcurrentDictionary<CacheKey, bool>();

        #region ICacheExecutableCache
        public bool TryGetCanExecute(string automationId, Type instanceType, object instance, MemberInfo memberInfo, out bool canExecute)
        {
            if (string.IsNullOrWhiteSpace(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (instanceType == null)
            {
                throw new ArgumentNullException(nameof(instanceType));
            }

            // Instance and member may be null; only the automation id and the type are required.
            var key = new CacheKey(automationId, instanceType, instance, memberInfo);
            return mCache.TryGetValue(key, out canExecute);
        }

        public void SetCanExecute(string automationId, Type instanceType, object instance, MemberInfo memberInfo, bool canExecute)
        {
            if (string.IsNullOrWhiteSpace(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (instanceType == null)
            {
                throw new ArgumentNullException(nameof(instanceType));
            }

            var key = new CacheKey(automationId, instanceType, instance, memberInfo);
            // The update delegate ignores the old value, so the last write for a key wins.
            mCache.AddOrUpdate(key, canExecute, (cacheKey, oldValue) => canExecute);
        }

        public void Dispose()
        {
            if (mCache != null)
            {
                // After Dispose every entry is gone and the field is null.
                mCache.Clear();
                mCache = null;
            }
        }

        #endregion
    }
}
