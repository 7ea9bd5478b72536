/*
 * Keeps a file of UTC launch timestamps, one per line, under the all-users path, so recent runtime
 * launch times can be read back. Initialize sets the cap and deletes any previous file,
 * RecordLaunchInfo trims and then appends, and GetLastLaunchInfos returns the newest entries
 * oldest-first in local time. The cap and the append counter are static state shared by all
 * callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RaltaRix.Security;
using RaltaRix.Security.Configuration;

namespace Torrovio.RpaService.Common
{
	public static class RuntimeLaunchStateHelper
	{
		const string STATE_FILE_NAME = @"RpaService\RuntimeLaunchState.dat";
		const int MAX_RETRY_ENTRIES = 100;

		static int mMaxEntries;
		/// <summary>
		/// Counts appends since start or since the last trim, not the lines currently in the file.
		/// </summary>
		static int mCount;

		public static void Initialize()
		{
			Initialize(MAX_RETRY_ENTRIES);
		}

		public static void Initialize(int maxEntries)
		{
			if (maxEntries < 0)
				throw new ArgumentNullException("maxEntries");

			mMaxEntries = maxEntries;
			string fileName = GetStateFileName();
			if (File.Exists(fileName))
				File.Delete(fileName);
		}

		public static void RecordLaunchInfo()
		{
			TrimStateFile();
			string fileName = GetStateFileName();
			// Written with the current culture's default date format and read back with TryParse,
			// so lines that fail to parse are skipped when reading.
			File.AppendAllLines(fileName, new string[] { DateTime.UtcNow.ToString() });
			mCount++;
		}

		public static IList<DateTime> GetLastLaunchInfos(int count)
		{
			if (count <= 0)
				throw new ArgumentNullException("count");
			string fileName = GetStateFileName();
			var lastTimes = new List<DateTime>();
			if (File.Exists(fileName))
			{
				var lines = File.ReadAllLines(fileName);
				for (int i = lines.Length - 1; i >= 0; i--)
				{
					DateTime time;
					// Walking backwards and inserting at index 0 keeps chronological order: lines
					// t1..t5 with count 2 give [t4, t5]. Unparseable lines do not count toward the
					// limit.
					if (DateTime.TryParse(lines[i], out time))
						lastTimes.Insert(0, time.ToLocalTime());
					if (lastTimes.Count == count)
						break;
				}
			}
			return lastTimes;
		}

		static string GetStateFileName()
		{
			return Path.Combine(CredentialManagerConfigHelper.GetCommonSingleton(new SecureDataStoreLogger()).AllUsersPath, STATE_FILE_NAME);
		}

		static void TrimStateFile()
		{
			// A cap of 0 turns trimming off. With a cap of 100, trimming first runs on the 102nd
			// record, when mCount is 101.
			if (mMaxEntries == 0 || mCount <= mMaxEntries)
				return;

			// ensure it always decreases
			mCount = 0;

			string fileName = GetStateFileName();
			if (!File.Exists(fileName))
				return;

			// the (mMaxEntries % 2) keeps the number of retry times as even (this is needed 
			//  when checking in RuntimeLaunchController.WaitForRuntimeBackoff)
			int toRemove = mMaxEntries / 2 + mMaxEntries % 2;
			var currentItems = File.ReadAllLines(fileName);
			// Leaves the file untouched when it holds fewer lines than would be removed.
			if (currentItems.Length < toRemove)
				return;
			// Removes the oldest toRemove lines and keeps the rest. With 100 entries that is 50;
			// with 101 it is 51.
			File.WriteAllLines(fileName, currentItems.Skip(toRemove));
		}
	}
}
