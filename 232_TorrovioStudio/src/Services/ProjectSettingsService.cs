using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix.Settings;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.Services
{
	/// <summary>
	/// The settings of the open project, kept in the "Settings" entry of its project file as [name, value] pairs
	/// (<see cref="ProjectSettingConverter"/>), the entry the project upgraders write. <see cref="Load"/> takes
	/// that content; with nothing loaded, the settings of the open project are loaded on first use.
	/// </summary>
	[RegistrationAttribute(RegistrationType.Singleton, typeof(IProjectSettingsService))]
	public class ProjectSettingsService : IProjectSettingsService
	{
		private readonly IProjectInformationService mProjectInformationService;
		private readonly IWorkspaceFileInformationService mWorkspaceFileInformationService;
		private List<ProjectSetting> mSettings;
		private string mProjectPath;

		public ProjectSettingsService(IProjectInformationService projectInformationService, IWorkspaceFileInformationService workspaceFileInformationService)
		{
			mProjectInformationService = projectInformationService;
			mWorkspaceFileInformationService = workspaceFileInformationService;
		}

		public event EventHandler Loaded;

		/// <summary>Loads the settings of the open project (none with no project open).</summary>
		public virtual void Initialize()
		{
			mProjectPath = mProjectInformationService.ProjectPath;
			Load(mProjectPath == null ? null : mWorkspaceFileInformationService.GetSettingsContent(mProjectPath));
		}

		public void Load(string content)
		{
			mSettings = string.IsNullOrWhiteSpace(content)
				? new List<ProjectSetting>()
				: JsonConvert.DeserializeObject<List<ProjectSetting>>(content) ?? new List<ProjectSetting>();
			Loaded?.Invoke(this, EventArgs.Empty);
		}

		public void Unload()
		{
			mSettings = null;
			mProjectPath = null;
		}

		public string GetContent()
		{
			return JsonConvert.SerializeObject(Settings);
		}

		public IEnumerable<ProjectSetting> GetModel()
		{
			return Settings.Select(setting => new ProjectSetting(setting)).ToList();
		}

		public void InitializeSetting<T>(string settingName, object initialValue)
		{
			if (!HasSetting(settingName))
			{
				Settings.Add(new ProjectSetting { Name = settingName, Type = typeof(T), Value = initialValue });
			}
		}

		public void GetSettingInfo(string settingName, out object value, out Type settingType)
		{
			var setting = Find(settingName);
			settingType = setting?.Type ?? setting?.Value?.GetType();
			value = setting == null ? null : setting.Value ?? (settingType == null ? setting.ValueText : ReadValue(setting, settingType));
		}

		public T GetSettingValue<T>(string settingName)
		{
			return GetSettingValue(settingName, default(T));
		}

		public T GetSettingValue<T>(string settingName, T defaultValue)
		{
			var setting = Find(settingName);
			if (setting == null || (setting.Value == null && string.IsNullOrEmpty(setting.ValueText)))
			{
				return defaultValue;
			}

			// a value read from the file is JSON text until asked for as its type
			return setting.Value is T typed ? typed : (T)ReadValue(setting, typeof(T));
		}

		public void SetSettingValue(string settingName, object value)
		{
			var setting = Find(settingName);
			if (setting == null)
			{
				Settings.Add(new ProjectSetting { Name = settingName, Type = value?.GetType(), Value = value });
				return;
			}

			setting.Value = value;
			setting.ValueText = null;
		}

		public bool HasSetting(string settingName)
		{
			return Find(settingName) != null;
		}

		public void RemoveSetting(string settingName)
		{
			Settings.RemoveAll(setting => setting.Name == settingName);
		}

		public IEnumerable<string> GetSettingNames()
		{
			return Settings.Select(setting => setting.Name).ToList();
		}

		private List<ProjectSetting> Settings
		{
			get
			{
				// the settings follow the open project: another project's are loaded on first use
				if (mSettings == null || (mProjectPath != null && mProjectPath != mProjectInformationService.ProjectPath))
				{
					Initialize();
				}

				return mSettings;
			}
		}

		private ProjectSetting Find(string settingName)
		{
			return Settings.FirstOrDefault(setting => setting.Name == settingName);
		}

		private static object ReadValue(ProjectSetting setting, Type type)
		{
			return setting.Value != null
				? JsonConvert.DeserializeObject(JsonConvert.SerializeObject(setting.Value), type)
				: JsonConvert.DeserializeObject(setting.ValueText, type);
		}
	}
}
