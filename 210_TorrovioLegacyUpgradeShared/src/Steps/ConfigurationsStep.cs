/*
 * Folds legacy XML configuration override files into one JSON environment overrides file in the
 * project directory. Each source file's project configuration becomes an environment, merged by
 * name with environments from earlier files. Each of its properties becomes an override, split
 * into component id and property name. Source files are deleted once processed. A file that fails
 * keeps its copy on disk and flags the step as an error, while the combined model is still
 * serialized and saved after the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Torrovio.Core.Environments;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
	[Service(typeof(IConfigurationsStep), ServiceType.InstanceService)]
	public class ConfigurationsStep : BaseStep, IConfigurationsStep
	{
		public ConfigurationsStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IFileService fileService, IConsoleLogger logger) : base(logger)
		{
			mProjectHelper = projectHelper;
			mPersistenceService = persistenceService;
			mFileService = fileService;
		}

		public override string Name => "Add Environment overrides";

		public override string RunDescription => "Add Environment overrides to the upgrade";

		public override string OptionsFlag => nameof(UpgradeOptions.AddEnvironmentOverrides);

		public override StepResult Run()
		{
			// The output file shares the overrides extension, so it is excluded by name to keep it
			// from being read as a legacy source.
			List<string> configFiles = mProjectHelper.GetProjectFiles()
				.Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_OVERRIDES_EXTENSION, StringComparison.OrdinalIgnoreCase)
					&& !Path.GetFileName(f).Equals(OVERRIDE_FILENAME, StringComparison.OrdinalIgnoreCase)).ToList();

			var isSuccess = true;

			// With no legacy files, no output file is created.
			if (!configFiles.Any())
			{
				return StepResult.Success;
			}

			var overrideFilePath = Path.Combine(ProjectDirectory, OVERRIDE_FILENAME);

			if (!mFileService.CreateFile(overrideFilePath, true))
			{
				LogError<ConfigurationsStep>($"Failed to create Environment overrides file: '{overrideFilePath}'");
				return StepResult.Error;
			}
			LogInformation<ConfigurationsStep>($"Created Environment overrides file: '{overrideFilePath}'");

			var environmentOverrideModel = new EnvironmentOverrideModel();
			var environmentItems = new List<EnvironmentInformation>();

			foreach (string file in configFiles)
			{
				try
				{
					LogDebug<ConfigurationsStep>($"Started processing '{file}'");

					var content = mPersistenceService.Load(file);
					var doc = new XDocument().Parse(content);

					var xmlRoot = doc.Root;

					var projectConfigurationRoot = xmlRoot.Descendants().First(e => e.Name.LocalName == PROJECT_CONFIGURATION);
					var propertyRoot = projectConfigurationRoot.Descendants().Where(e => e.Name.LocalName == PROPERTY).ToList();

					var configurationName = projectConfigurationRoot.Attributes(DesignCompXmlConsts.NAME_ATTRIBUTE).First().Value;

					// Files with the same configuration name share one environment, so their
					// overrides accumulate in it and only the first file's id is used.
					EnvironmentInformation environmentItem = environmentItems.FirstOrDefault(e => e.Name == configurationName);
					if (environmentItem == null)
					{
						environmentItem = new EnvironmentInformation { Name = configurationName };

						// An id such as "Config-abc" splits into two parts and yields
						// "EnvironmentInformation-abc". An id with no dash, more than one dash or
						// an empty second part gives an empty component id.
						var id = projectConfigurationRoot.Attributes(DesignCompXmlConsts.ID_ATTRIBUTE).First().Value.Split('-');
						var componentId = string.Empty;
						if (id.Length == 2 && !string.IsNullOrEmpty(id[1]))
						{
							componentId = $"EnvironmentInformation-{id[1]}";
						}

						environmentItem.Id = new ComponentIdentity(componentId);
						environmentOverrideModel.Environments.Add(environmentItem);
						environmentItems.Add(environmentItem);
					}

					foreach (var property in propertyRoot)
					{
						var envOverride = new EnvironmentOverride();

						// A name like "Comp1.Timeout" gives component "Comp1" and property
						// "Timeout". Any other shape, such as "A.B.C", leaves both empty, while
						// the value is still recorded.
						var propertyName = property.Attributes("name").First().Value.Split('.');
						var componentId = string.Empty;
						var nameOfProperty = string.Empty;
						if (propertyName.Length == 2 && !string.IsNullOrEmpty(propertyName[1]))
						{
							componentId = propertyName[0];
							nameOfProperty = propertyName[1];
						}
						string value = property.Attributes("value").First().Value;

						envOverride.ComponentId = new ComponentIdentity(componentId);
						envOverride.PropertyName = nameOfProperty;
						envOverride.ValueText = value;

						environmentItem.Overrides.Add(envOverride);
					}
					LogInformation<ConfigurationsStep>($"Added Environments from '{file}' to the upgrade");

					// Deletion comes only after every property was read, so a file that throws
					// earlier stays in place, though an environment or overrides already added
					// from it remain in the model.
					mFileService.DeleteFile(file);
					LogInformation<ConfigurationsStep>($"Processed and deleted file '{file}'");
				}
				catch (Exception)
				{
					isSuccess = false;
					LogError<ConfigurationsStep>($"Error while processing '{file}'.");
				}
			}

			var resultEnv = JsonConvert.SerializeObject(environmentOverrideModel, Formatting.Indented);

			mPersistenceService.Save(overrideFilePath, resultEnv);

			if (!isSuccess)
			{
				return StepResult.Error;
			}

			return StepResult.Success;
		}

		private readonly IProjectHelper mProjectHelper;
		private readonly IPersistenceService mPersistenceService;
		private readonly IFileService mFileService;

		private const string OVERRIDE_FILENAME = "Environment overrides.pOverrides";
		private const string PROPERTY = "Property";
		private const string PROJECT_CONFIGURATION = "RaltaRix.Design.ProjectConfiguration";
	}
}
