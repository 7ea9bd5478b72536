using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RaltaRix.Adapters.Windows
{
	/// <summary>
	/// Pairs targets that wait to be replaced (<see cref="ITargetReplacer"/>) with the higher fidelity targets that
	/// replace them: targets of the native types added with <see cref="AddTypeToTrack"/>, created for the window the
	/// replacer names in <see cref="ITargetReplacer.ReplacementHwnd"/>. Whichever of the two comes first waits for
	/// the other.
	/// </summary>
	public class ReplacementTargetManager
	{
		private readonly HashSet<string> mTrackedTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<IntPtr, ITarget> mReplacements = new Dictionary<IntPtr, ITarget>();
		private readonly Dictionary<IntPtr, ITargetReplacer> mReplacers = new Dictionary<IntPtr, ITargetReplacer>();
		private readonly object mSyncRoot = new object();

		/// <summary>
		/// Targets of this native type created from now on may replace a waiting target.
		/// </summary>
		public void AddTypeToTrack(string nativeType)
		{
			lock (mSyncRoot)
				mTrackedTypes.Add(nativeType);
		}

		/// <summary>
		/// Tells of a newly created target. One of a tracked type replaces the target that waits for its window,
		/// or is kept for the replacer that will ask for it.
		/// </summary>
		public void OnTargetCreated(ITarget target, string nativeType)
		{
			ITargetReplacer replacer = null;
			lock (mSyncRoot)
			{
				if (target == null || nativeType == null || !mTrackedTypes.Contains(nativeType))
					return;

				IntPtr hwnd = target.GetHandle();
				if (mReplacers.TryGetValue(hwnd, out replacer))
				{
					mReplacers.Remove(hwnd);
				}
				else
				{
					mReplacements[hwnd] = target;
					target.Disposed += OnReplacementDisposed;
				}
			}

			if (replacer != null)
				replacer.OnReplacementCreated(target);
		}

		/// <summary>
		/// Returns the target that replaces this one if it exists already; else keeps the replacer waiting for it
		/// and returns null.
		/// </summary>
		public ITarget GetOrTrackReplacement(ITargetReplacer replacer)
		{
			lock (mSyncRoot)
			{
				IntPtr hwnd = replacer.ReplacementHwnd;
				if (mReplacements.TryGetValue(hwnd, out ITarget replacement))
				{
					mReplacements.Remove(hwnd);
					replacement.Disposed -= OnReplacementDisposed;
					return replacement;
				}

				mReplacers[hwnd] = replacer;
				replacer.Disposed += OnReplacerDisposed;
				return null;
			}
		}

		private void OnReplacementDisposed(object sender, EventArgs e)
		{
			lock (mSyncRoot)
				RemoveValue(mReplacements, sender);
		}

		private void OnReplacerDisposed(object sender, EventArgs e)
		{
			lock (mSyncRoot)
				RemoveValue(mReplacers, sender);
		}

		private static void RemoveValue<T>(Dictionary<IntPtr, T> map, object value)
		{
			foreach (KeyValuePair<IntPtr, T> pair in map)
			{
				if (ReferenceEquals(pair.Value, value))
				{
					map.Remove(pair.Key);
					return;
				}
			}
		}
	}
}
