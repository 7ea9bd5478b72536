using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Torrovio.Brokers.Platform.DotNet
{
    /// <summary>
    /// Resolves managed objects to process-specific object ids and back, for <see cref="Utilities"/>. An object keeps
    /// one id for its lifetime (a weak GC handle, so the id does not keep it alive); once it is collected its id
    /// resolves to nothing, as Utilities expects of a dead object.
    /// </summary>
    internal static class ManagedObjectIdResolution
    {
        private sealed class ObjectId
        {
            public GCHandle Handle;

            ~ObjectId()
            {
                if (Handle.IsAllocated)
                {
                    Handle.Free();
                }
            }
        }

        private static readonly ConditionalWeakTable<object, ObjectId> sIds = new ConditionalWeakTable<object, ObjectId>();

        public static IntPtr GetAddress(object o)
        {
            if (o == null)
            {
                throw new ArgumentNullException(nameof(o));
            }

            ObjectId id = sIds.GetValue(o, target => new ObjectId { Handle = GCHandle.Alloc(target, GCHandleType.Weak) });
            return GCHandle.ToIntPtr(id.Handle);
        }

        public static T GetInstance<T>(IntPtr address) where T : class
        {
            if (address == IntPtr.Zero)
            {
                return null;
            }

            return GCHandle.FromIntPtr(address).Target as T;
        }
    }
}
