/*
 * Keeps application settings in an in-memory dictionary that mirrors one registry key under the
 * current user hive. The key path combines a fixed prefix, the major.minor assembly file version
 * and a runtime or studio name. The constructor builds that path and loads every value; reads,
 * writes and deletes afterwards touch only the dictionary and set a dirty flag. Flush, or the
 * first Dispose, rewrites the whole key from the dictionary when it is dirty, so changes made
 * without either never reach the registry.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using RaltaRix.Diagnostics;
using RaltaRix.Utils;
using Torrovio.Exceptions;

namespace RaltaRix.Services
{
	/// <summary>
	/// Provides an <see cref="IRegistrySettingsService"/> implementation that stores all values under 
	/// the HKCU node in the registry.
	/// </summary>
	public class RegistrySettingsService : IRegistrySettingsService, IDisposable
	{
		/// <summary>
		/// Constant string for RaltaRix key.
		/// </summary>
		private const string RALTARIX_KEY = @"Software\Dalrera\";
		
		/// <summary>
		/// Working copy of all values, keyed by registry value name; no entry ever holds null.
		/// </summary>
		private Dictionary<string, object> mSettings = new Dictionary<string, object>(10);
		private string mKeyName;
		private RegistryKey mKeyType;
		/// <summary>
		/// Set by any change to mSettings and cleared after a load or a successful write, so Flush
		/// can skip the registry when nothing changed.
		/// </summary>
		private bool mDirty;
		private bool mDisposed;
		
		/// <summary>
		/// Initializes an instance of the <see cref="RegistrySettingsService"/> class.
		/// </summary>
		public RegistrySettingsService()
		{
			Type currentType = GetType();
			System.Reflection.Assembly assembly = currentType.Assembly;
			Version version = RuntimeHelper.GetAssemblyFileVersion(assembly);
			// A major version of zero is taken to mean no file version was found, and construction
			// fails rather than building a key path from it.
			if (version.Major == 0)
			{
				throw new BaseApplicationException(String.Format("Assembly {0} version information is not available.", assembly));
			}

			string runtimeName;
			if (EnvironmentProperties.DesignEnvironment)
			{
				runtimeName = BrandingResourceManager.GetStudioName();
			}
			else
			{
				runtimeName = BrandingResourceManager.GetRuntimeName();
			}

			mKeyName = RALTARIX_KEY + @"\" + version.ToString(2) + @"\" + runtimeName;
			mKeyType = Registry.CurrentUser;
			Reload();
		}
		
		/// <summary>
		/// Disposes of this object and writes pending changes.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls harmless: only the first call with disposing
			// true writes pending changes.
			if (!this.mDisposed)
			{
				if (disposing)
				{
					Flush();
				}
			}
			this.mDisposed = true;
		}

		/// <summary>
		/// Forces all pending changes to be written to persistent storage.
		/// </summary>
		public void Flush()
		{
			Flush(false);
		}
		
		/// <summary>
		/// Removes all key/value pairs from the registry settings service.
		/// </summary>
		public void Clear()
		{
			// Only memory is emptied here; the registry values disappear at the next flush, since
			// Flush deletes every existing value before writing.
			mSettings.Clear();
			mDirty = true;
		}
		
		/// <summary>
		/// Determines if a value by the specified name already exists.
		/// </summary>
		/// <param name="name">Name of value to search for.</param>
		/// <exception cref="ArgumentNullException">The name parameter has a null reference.</exception>
		/// <returns>true or false.</returns>
		public bool ValueExists(string name)
		{
			// Only the in-memory copy is consulted, so values written to the registry by others
			// after construction are not seen.
			if (mSettings.ContainsKey(name))
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Retrieves the value of a setting.
		/// </summary>
		/// <param name="name">The name of the setting to retrieve.</param>
		/// <exception cref="ArgumentNullException">The name parameter has a null reference.</exception>
		/// <returns>The value of the setting or <c>null</c> if the specified setting does not exist.</returns>
		public object GetValue(string name)
		{
			if (mSettings.ContainsKey(name))
			{
				return mSettings[name];
			}
			return null;
		}
		
		/// <summary>
		/// Sets the value of the specified setting. The setting
		/// and value will be created if they do not already exist.
		/// </summary>
		/// <param name="name">The name of the setting to set.</param>
		/// <param name="value">Setting value.</param>
		/// <exception cref="ArgumentNullException">The name parameter has a null reference.</exception>
		public void SetValue(string name, object value)
		{
			// Passing null removes the setting, because the old entry is dropped and null is never
			// stored; the dirty flag is set even when nothing changed.
			if (mSettings.ContainsKey(name))
			{
				mSettings.Remove(name);
			}
			if (value != null)
				mSettings[name] = value;
			mDirty = true;
		}
		
		/// <summary>
		/// Deletes the specified setting. If the setting does not exist, nothing is done.
		/// </summary>
		/// <param name="name">Setting to delete.</param>
		/// <exception cref="ArgumentNullException">The name parameter has a null reference.</exception>
		public void DeleteValue(string name)
		{
			if (mSettings.ContainsKey(name))
			{
				mSettings.Remove(name);
				mDirty = true;
			}
		}
		
		/// <summary>
		/// Reloads all values.
		/// </summary>
		private void Reload()
		{
			mSettings.Clear();
			
			RegistryKey regKey;
			try
			{
				// Opened read-only; a missing key returns null, and a failure to open is traced
				// and treated the same way, leaving the settings empty.
				regKey = mKeyType.OpenSubKey(mKeyName, false);
			}
			catch(Exception e)
			{
				Diagnostic.TraceError(e.Message);
				regKey = null;
			}
			
			if (regKey != null)
			{
				using (regKey)
				{
					// Values whose data comes back null are skipped, keeping the rule that the
					// dictionary holds no nulls.
					foreach (string valueName in regKey.GetValueNames())
					{
						object value = regKey.GetValue(valueName);
						if (value != null)
							mSettings.Add(valueName, value);
					}
				}
			}
			
			mDirty = false;
		}
		
		/// <summary>
		/// Saves all settings.
		/// </summary>
		/// <param name="forceFlush">Specifies whether we should update the backing store always or only if something changed.</param>
		private void Flush(bool forceFlush)
		{
			// Returns without touching the registry unless there are changes or the caller forces
			// a write; only this private overload can force one.
			if (!mDirty && !forceFlush)
				return;
			
			RegistryKey regKey;
			try
			{
				// Opens the key writable first and falls back to CreateSubKey when it is absent or
				// cannot be opened; if both fail the error is only traced and mDirty stays true,
				// so a later flush tries again.
				regKey = mKeyType.OpenSubKey(mKeyName, true);
			}
			catch(Exception e)
			{
				Diagnostic.TraceError(e.Message);
				regKey = null;
			}
			
			if (regKey == null)
			{
				try
				{
					regKey = mKeyType.CreateSubKey(mKeyName);
				}
				catch(Exception e)
				{
					Diagnostic.TraceError(e.Message);
					regKey = null;
				}
			}
			
			if (regKey != null)
			{
				using (regKey)
				{
					// Remove all existing values.
					foreach (string valueName in regKey.GetValueNames())
					{
						// Deleting every value before writing makes the key an exact copy of the
						// dictionary, so cleared or deleted settings also vanish from the
						// registry.
						regKey.DeleteValue(valueName, false);
					}
					
					// Write new values.
					foreach (string key in mSettings.Keys)
						regKey.SetValue(key, mSettings[key]);
				}
				
				mDirty = false;
			}
		}
	}
}
