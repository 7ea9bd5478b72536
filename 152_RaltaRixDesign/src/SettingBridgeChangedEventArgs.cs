/*
 * Event data naming a changed setting; the constructor throws ArgumentNullException for null,
 * empty or whitespace-only names.
 */
using System;

namespace RaltaRix.Design
{
    public class SettingBridgeChangedEventArgs : EventArgs
    {
        public string SettingName { get; }

        public SettingBridgeChangedEventArgs(string settingName)
        {
            if (string.IsNullOrWhiteSpace(settingName)) throw new ArgumentNullException(nameof(settingName));

            SettingName = settingName;
        }
    }
}
