/*
 * Declares project settings that load from and return text content, with a Loaded event, typed
 * reads with optional defaults, writes, existence checks, removal and name listing.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Settings
{
    public interface IProjectSettingsService
	{
		void Initialize();

		event EventHandler Loaded;

		void Load( string content);

		void Unload();

		string GetContent();

		IEnumerable<ProjectSetting> GetModel();

		void InitializeSetting<T>( string settingName, object initialValue);

		/// <summary>
		/// Returns both the stored value and its type through out parameters.
		/// </summary>
		void GetSettingInfo( string settingName, out object value, out Type settingType);

		T GetSettingValue<T>( string settingName);

		T GetSettingValue<T>( string settingName, T defaultValue);

		void SetSettingValue( string settingName, object value);

		bool HasSetting( string settingName);

		void RemoveSetting( string settingName);

		IEnumerable<string> GetSettingNames();
	}
}
