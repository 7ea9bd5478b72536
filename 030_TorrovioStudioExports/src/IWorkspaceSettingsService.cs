using System;

namespace Torrovio.Studio.Exports
{
    public class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(string settingName)
        {
            SettingName = settingName;
        }

        public string SettingName { get; }
    }

    /// <summary>
    /// The settings of the open workspace, by name.
    /// </summary>
    public interface IWorkspaceSettingsService
    {
        event EventHandler<SettingChangedEventArgs> SettingChanged;

        bool HasSetting(string name);

        /// <returns>the value of the setting, or the default of T where it is not set.</returns>
        T GetSettingValue<T>(string name);

        /// <returns>the value of the setting, or <paramref name="defaultValue"/> where it is not set.</returns>
        T GetSettingValue<T>(string name, T defaultValue);

        object GetSettingValue(string name, out bool exists);

        void SetSettingValue(string name, object value);

        void Save();
    }
}
