using System;
using System.Collections.Generic;
using System.IO;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// The settings of the open workspace, kept in the project's user settings file beside the workspace file. They are
    /// read when first asked for after a workspace is opened; Save writes them back. With no workspace open nothing is saved.
    /// </summary>
    [Registration(RegistrationType.Singleton, typeof(IWorkspaceSettingsService))]
    public class WorkspaceSettingsService : IWorkspaceSettingsService
    {
        private const string USER_SETTINGS_FILE = "project.pUser";

        private readonly IWorkspaceService mWorkspaceService;
        private readonly IFileService mFileService;
        private readonly ISerializerService mSerializerService;
        private Dictionary<string, object> mSettings;
        private string mSettingsFile;

        public WorkspaceSettingsService(IWorkspaceService workspaceService, IFileService fileService, ISerializerService serializerService)
        {
            mWorkspaceService = workspaceService;
            mFileService = fileService;
            mSerializerService = serializerService;
        }

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public bool HasSetting(string name)
        {
            return Settings.ContainsKey(name);
        }

        public T GetSettingValue<T>(string name)
        {
            return GetSettingValue(name, default(T));
        }

        public T GetSettingValue<T>(string name, T defaultValue)
        {
            var value = GetSettingValue(name, out bool exists);
            if (!exists || value == null)
            {
                return defaultValue;
            }

            // A value read from the file is JSON until asked for as its type.
            return value is T typed ? typed : mSerializerService.Deserialize<T>(mSerializerService.Serialize(value));
        }

        public object GetSettingValue(string name, out bool exists)
        {
            exists = Settings.TryGetValue(name, out object value);
            return value;
        }

        public void SetSettingValue(string name, object value)
        {
            Settings[name] = value;
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(name));
        }

        public void Save()
        {
            var settings = Settings;
            if (mSettingsFile == null)
            {
                return;
            }

            mFileService.WriteAllText(mSettingsFile, mSerializerService.Serialize(settings));
        }

        /// <summary>The settings of the workspace open now; read again when another workspace was opened.</summary>
        private Dictionary<string, object> Settings
        {
            get
            {
                var workspaceFile = mWorkspaceService.WorkspaceFile;
                var settingsFile = string.IsNullOrEmpty(workspaceFile) ? null : Path.Combine(Path.GetDirectoryName(workspaceFile), USER_SETTINGS_FILE);
                if (mSettings == null || settingsFile != mSettingsFile)
                {
                    mSettingsFile = settingsFile;
                    mSettings = settingsFile != null && mFileService.FileExists(settingsFile)
                        ? mSerializerService.Deserialize<Dictionary<string, object>>(mFileService.ReadAllText(settingsFile)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }

                return mSettings;
            }
        }
    }
}
