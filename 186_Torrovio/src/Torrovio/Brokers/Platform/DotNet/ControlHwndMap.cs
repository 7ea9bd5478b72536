/*
 * Maps control ids to window handles for use from several threads, and every operation takes the
 * same private lock so adds, lookups and removals never interleave.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Brokers.Platform.DotNet
{
    class ControlHwndMap : IControlHwndMap
    {
        private object mLock = new Object();
        private Dictionary<ulong, IntPtr> mControlHwndMap = new();

        public void AddOrUpdate(ulong controlId, IntPtr hwnd)
        {
            lock(mLock)
            {
                mControlHwndMap[controlId] = hwnd;
            }
        }

        public bool Contains(ulong controlId)
        {
            lock(mLock)
            {
                return mControlHwndMap.ContainsKey(controlId);
            }
        }

        public IntPtr GetHwnd(ulong controlId)
        {
            lock(mLock)
            {
                // Contains takes mLock again, but C# locks are reentrant on the same thread, so
                // this nested call does not block, and an unknown id yields a zero handle.
                if (Contains(controlId))
                {
                    return mControlHwndMap[controlId];
                }
                return (IntPtr)0;
            }
        }

        public bool Remove(ulong controlId)
        {
            lock (mLock)
            {
                if (Contains(controlId))
                {
                    return mControlHwndMap.Remove(controlId);
                }
                return false;
            }
        }
    }
}
