/*
 * Counts, for each virtual control id, how many references that control holds to one object, and
 * guards the counts with a lock on the dictionary itself. The object counts as referenced while
 * any control still has an entry.
 */
using System.Collections.Generic;

namespace Torrovio.Brokers.Platform.DotNet
{
    public class ObjectRefInfo
    {
        public ulong ObjectId
        {
            get;
        }
        public bool IsReferenced
        {
            get
            {
                lock(mRefCountFromControlId)
                {
                    return mRefCountFromControlId.Count > 0;
                }
            }
        }

        private readonly Dictionary<ulong, ulong> mRefCountFromControlId = new();
        public ObjectRefInfo(ulong objectId)
        {
            ObjectId = objectId;
        }

        /// <summary>
        /// Returns the new count: adding twice for control 5 returns 1 and then 2.
        /// </summary>
        public ulong AddReference(ulong virtualControlId)
        {
            ulong refCount;
            lock(mRefCountFromControlId)
            {
                if (mRefCountFromControlId.TryGetValue(virtualControlId, out refCount))
                {
                    refCount++;
                    mRefCountFromControlId[virtualControlId] = refCount;
                }
                else
                {
                    refCount = 1;
                    mRefCountFromControlId.Add(virtualControlId, refCount);
                }
            }
            return refCount;
        }

        /// <summary>
        /// Returns the count that is left. From 2 it goes to 1, and from 1 the entry is removed and
        /// 0 is returned. An unknown control also returns 0 and changes nothing.
        /// </summary>
        public ulong RemoveReference(ulong virtualControlId)
        {
            ulong refCount;
            lock (mRefCountFromControlId)
            {
                if (mRefCountFromControlId.TryGetValue(virtualControlId, out refCount))
                {
                    if (refCount > 1)
                    {
                        refCount--;
                        mRefCountFromControlId[virtualControlId] = refCount;
                    }
                    else
                    {
                        refCount = 0;
                        mRefCountFromControlId.Remove(virtualControlId);
                    }
                }
                // ELSE virtual control did not have any added references
            }
            return refCount;
        }

        public ulong GetReferenceCount(ulong virtualControlId)
        {
            lock(mRefCountFromControlId)
            {
                if (mRefCountFromControlId.TryGetValue(virtualControlId, out var refCount))
                    return refCount;
            }
            return 0;
        }

        /// <summary>
        /// Drops the control's entry whatever its count, so a following GetReferenceCount returns 0
        /// and the control no longer counts toward IsReferenced.
        /// </summary>
        public void FreeAllReferences(ulong virtualControlId)
        {
            lock (mRefCountFromControlId)
            {
                mRefCountFromControlId.Remove(virtualControlId);
            }
        }
    }
}
