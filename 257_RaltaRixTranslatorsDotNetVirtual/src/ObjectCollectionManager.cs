using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RaltaRix.Translators.DotNet.Virtual
{
    /// <summary>
    /// Holds the objects of one broker under ids that stand while the object is held (id 0 means "no object").
    /// Objects are told apart by reference, not by their own Equals.
    /// </summary>
    public class ObjectCollectionManager : IObjectCollectionManager
    {
        private readonly ulong mBrokerId;
        private readonly object mLock = new object();
        private readonly Dictionary<ulong, object> mObjectFromId = new Dictionary<ulong, object>();
        private readonly Dictionary<object, ulong> mIdFromObject = new Dictionary<object, ulong>(ReferenceComparer.Instance);
        private ulong mNextId = 1;

        public ObjectCollectionManager(ulong brokerId)
        {
            mBrokerId = brokerId;
        }

        public int Count
        {
            get { lock (mLock) { return mObjectFromId.Count; } }
        }

        public bool ContainsObject(object o)
        {
            if (o == null)
                return false;
            lock (mLock)
            {
                return mIdFromObject.ContainsKey(o);
            }
        }

        public ulong GetObjectId(object o)
        {
            if (o == null)
                return 0;
            lock (mLock)
            {
                ulong id;
                if (!mIdFromObject.TryGetValue(o, out id))
                {
                    id = mNextId++;
                    mIdFromObject.Add(o, id);
                    mObjectFromId.Add(id, o);
                }
                return id;
            }
        }

        public ulong GetIdFromExistingObject(object o)
        {
            if (o == null)
                return 0;
            lock (mLock)
            {
                ulong id;
                return mIdFromObject.TryGetValue(o, out id) ? id : 0;
            }
        }

        public object GetObject(ulong id)
        {
            lock (mLock)
            {
                object o;
                return mObjectFromId.TryGetValue(id, out o) ? o : null;
            }
        }

        public void RemoveObject(object o)
        {
            if (o == null)
                return;
            lock (mLock)
            {
                ulong id;
                if (mIdFromObject.TryGetValue(o, out id))
                {
                    mIdFromObject.Remove(o);
                    mObjectFromId.Remove(id);
                }
            }
        }

        public override string ToString()
        {
            return "ObjectCollectionManager(B=" + mBrokerId + ", Count=" + Count + ")";
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
