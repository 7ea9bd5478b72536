/*
 * Builds the set of violation types by scanning this assembly, and any *.dll files in the app-data
 * Analyzers folder, for analyzer classes marked with ViolationAttribute. It can then overlay
 * user-configured severities and custom values. The scan runs once, on the first GetModel call or
 * the first workspace-opened event, and mInitialized guards it. Every lookup and edit works on
 * mModel, a working set kept apart from mDefaultViolationTypes, and the methods that read mModel
 * directly need a load to have happened first. Save replaces that working set and persists it to
 * the user configuration path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Torrovio.Core.AssemblyServices;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.ProjectAnalysis.Analyzers;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.ProjectAnalysis.Services
{
	/// <summary>
	/// Load violation types from cache into a collection and get exposes helpful functionality to interact with the collection
	/// </summary>
	[Service(typeof(IViolationTypeLoaderService), Torrovio.RaltaRix.ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)] // the analyzers that take it stand in the studio and the designer, which the ProjectAnalyzer tool loads
	public class ViolationTypeLoaderService : IViolationTypeLoaderService, IStartupInitialization, IDisposable
	{
		/// <summary>
		/// Subfolder of AppDataFolder that is scanned for extra analyzer assemblies.
		/// </summary>
		private const string CUSTOM_ANALYZER_FOLDER = "Analyzers";

		private readonly IConfigurationService mConfigurationService;
		private readonly IPersistenceService mPersistenceService;
		private readonly IAssemblyLoaderService mAssemblyLoaderService;
		private readonly IKnownFolderService mKnownFolderService;
		private readonly IAssemblyHelperService mAssemblyHelperService;
		private readonly IDirectoryService mDirectoryService;
		/// <summary>
		/// Not readonly because Dispose clears it after unsubscribing.
		/// </summary>
		private IWorkspaceIndexService mWorkspaceIndexService;
		private readonly ILogger mLogger;
		private readonly IMessageService mMessageService;
		private readonly IFileService mFileService;

		/// <summary>
		/// Violation types exactly as discovered from assemblies, rebuilt on each load; mModel is
		/// created from clones of these.
		/// </summary>
		private IDictionary<string, ViolationTypeModel> mDefaultViolationTypes;
		/// <summary>
		/// Working set used by every lookup, null until the first load.
		/// </summary>
		private ViolationsConfigModel mModel;
		/// <summary>
		/// Set only after a load finishes, so a load that throws is tried again on the next call.
		/// </summary>
		private bool mInitialized;

		/// <summary>
		/// Indicates whether to load and use the default violations or to use the custom violations defined in the user configuration.
		/// </summary>
		/// <value><c>true</c> to use default violations; otherwise, <c>false</c>.</value>
		public bool UseDefaultViolationTypes
		{
			// Read only during the first load; when true, the user configuration is not applied.
			// Changing it afterwards has no effect because later loads return early.
			get;
			set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ViolationTypeLoaderService"/> class.
		/// </summary>
		/// <param name="configurationService">configuration service.</param>
		/// <param name="persistenceService">persistence service.</param>
		/// <param name="assemblyLoaderService">assembly loader service.</param>
		/// <param name="knownFolderService">known folder service.</param>
		/// <param name="assemblyHelperService">assembly helper service.</param>
		/// <param name="directoryService">directory service.</param>
		/// <param name="workspaceIndexService">workspace index service.</param>
		/// <param name="logger">logger service.</param>
		/// <param name="messageService">message service.</param>
		/// <param name="fileService">file service.</param>
		public ViolationTypeLoaderService(IConfigurationService configurationService, IPersistenceService persistenceService, IAssemblyLoaderService assemblyLoaderService, IKnownFolderService knownFolderService, IAssemblyHelperService assemblyHelperService, IDirectoryService directoryService, IWorkspaceIndexService workspaceIndexService, ILogger logger, IMessageService messageService, IFileService fileService)
		{
			mConfigurationService = configurationService;
			mPersistenceService = persistenceService;
			mAssemblyLoaderService = assemblyLoaderService;
			mKnownFolderService = knownFolderService;
			mAssemblyHelperService = assemblyHelperService;
			mDirectoryService = directoryService;
			mWorkspaceIndexService = workspaceIndexService;
			mLogger = logger;
			mMessageService = messageService;
			mFileService = fileService;

			// Ties loading to workspace opening; Dispose removes this handler.
			mWorkspaceIndexService.Opened += WorkspaceIndexService_Opened;
		}

		/// <summary>
		/// Gets the violation types for the current configuration and default violation types.
		/// </summary>
		public IEnumerable<ViolationTypeModel> GetModel()
		{
			// Does nothing after the first successful load, so the same dictionary's values come
			// back each time until Save replaces it.
			LoadViolationTypes();
			return mModel.ViolationTypes.Values;
		}

		/// <summary>
		/// Gets a violation by code.
		/// </summary>
		/// <param name="code">The code of the violation to be retrieved.</param>
		/// <returns>The violation for the specified code.</returns>
		public ViolationTypeModel GetViolationType(string code)
		{
			if (string.IsNullOrEmpty(code))
			{
				throw new ArgumentNullException("code");
			}

			ViolationTypeModel violation;
			// An unknown code throws instead of returning null, so callers must pass codes found
			// by LoadViolationsFromAssembly.
			if (!mModel.ViolationTypes.TryGetValue(code, out violation))
			{
				throw new ApplicationException("Violation does not exist for code " + code);
			}

			return violation;
		}

		/// <summary>
		/// Gets the <see cref="Severity" /> of a violation by code.
		/// </summary>
		/// <param name="code">The code of the violation severity to be retrieved.</param>
		/// <returns>The severity of the violation for the specified code.</returns>
		public ViolationSeverity GetSeverity(string code)
		{
			if (string.IsNullOrEmpty(code))
			{
				throw new ArgumentNullException("code");
			}

			ViolationTypeModel violation;
			if (!mModel.ViolationTypes.TryGetValue(code, out violation))
			{
				throw new ApplicationException("Violation does not exist for code " + code);
			}

			return violation.Severity;
		}

		/// <summary>
		/// Sets the severity of a violation by code.
		/// </summary>
		/// <param name="code">The code to be updated.</param>
		/// <param name="severity">The new severity level.</param>
		public void SetSeverity(string code, ViolationSeverity severity)
		{
			if (string.IsNullOrEmpty(code))
			{
				throw new ArgumentNullException("code");
			}

			ViolationTypeModel violation;
			if (!mModel.ViolationTypes.TryGetValue(code, out violation))
			{
				throw new ApplicationException("Violation does not exist for code " + code);
			}

			// Changes only the in-memory model; the change reaches the user configuration only
			// through Save.
			violation.Severity = severity;
		}

		/// <summary>
		/// Tries the get custom value by violation code and property.
		/// </summary>
		/// <returns><c>true</c>, if get custom value was tryed, <c>false</c> otherwise.</returns>
		/// <param name="code">Violation code.</param>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">Value.</param>
		public bool TryGetCustomValue(string code, string propertyName, out object value)
		{
			// Unlike the other lookups, this one also rejects arguments that are only whitespace.
			if (string.IsNullOrWhiteSpace(code))
			{
				throw new ArgumentNullException("code");
			}
			if (string.IsNullOrWhiteSpace(propertyName))
			{
				throw new ArgumentNullException("propertyName");
			}
			// This method never returns false: a missing code or missing property throws
			// ApplicationException, so true always comes with a value.
			if (!(mModel.ViolationTypes.ContainsKey(code) && mModel.ViolationTypes[code].CustomValues.TryGetValue(propertyName, out value)))
			{
				throw new ApplicationException("CustomValues does not exist for code " + code);
			}
			return true;
		}

		/// <summary>
		/// Save Violations.
		/// </summary>
		/// <param name="violationTypes">Violations to save.</param>
		public void Save(IEnumerable<ViolationTypeModel> violationTypes)
		{
			if (violationTypes == null)
			{
				throw new ArgumentNullException("violationTypes");
			}

			var path = mConfigurationService.GetUserPath<ViolationsConfigModel>();

			// load the Violations, replace the model, and save it
			mModel.ViolationTypes.Clear();
			// The new map is a plain Dictionary keyed by Code and is no longer sorted; two entries
			// with the same Code make ToDictionary throw ArgumentException.
			mModel.ViolationTypes = violationTypes.ToDictionary(item => item.Code);
			// The whole working set is written under the VIOLATION_CONFIG key, including defaults
			// the user never changed.
			mPersistenceService.Save(path, mModel, ViolationsConfigModel.VIOLATION_CONFIG);
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		public void Initialize()
		{
		}

		/// <summary>
		/// Dispose of the object
		/// </summary>
		public void Dispose()
		{
			if (mWorkspaceIndexService != null)
			{
				// Unsubscribing and then nulling the field makes a second Dispose call do nothing.
				mWorkspaceIndexService.Opened -= WorkspaceIndexService_Opened;
				mWorkspaceIndexService = null;
			}
		}

		#region Private Methods

		/// <summary>
		/// Load the default violation types on Project open
		/// </summary>
		protected internal void WorkspaceIndexService_Opened(object sender, WorkspaceOpenedEventArgs e)
		{
			// Only the first opened workspace triggers a scan; later openings stop at the
			// mInitialized guard.
			LoadViolationTypes();
		}

		private void LoadViolationTypes()
		{
			if (mInitialized)
			{
				return;
			}

			// Defaults are always scanned first, because ConfigureLoadedViolationTypes can only
			// update codes that already exist in mModel.
			LoadDefaultViolationTypes();

			if (!UseDefaultViolationTypes)
			{
				ConfigureLoadedViolationTypes();
			}

			mInitialized = true;
		}

		private void LoadDefaultViolationTypes()
		{
			// Each load starts a fresh dictionary; a duplicate code anywhere in the scan throws
			// from LoadViolationsFromAssembly and aborts the whole load.
			mDefaultViolationTypes = new SortedDictionary<string, ViolationTypeModel>();

			// Auto-discovered violations should be placed first as shipped Violations will fail otherwise
			var currentAssembly = mAssemblyHelperService.CreateWrapper(typeof(ViolationTypeLoaderService).Assembly);
			LoadViolationsFromAssembly(currentAssembly);

			var folder = Path.Combine(mKnownFolderService.AppDataFolder, CUSTOM_ANALYZER_FOLDER);

			// If the folder is missing, only the violations declared in this assembly are
			// registered.
			if (mDirectoryService.DirectoryExists(folder))
			{
				// Each *.dll is loaded and scanned in the order GetFilesInDirectory returns it; a
				// code already registered by this assembly or by an earlier file throws.
				var files = mDirectoryService.GetFilesInDirectory(folder, "*.dll");

				foreach (var file in files)
				{
					var assembly = mAssemblyLoaderService.LoadFile(file);
					LoadViolationsFromAssembly(assembly);
				}
			}

			// initialize our new model with a copy (not a reference) of our defaults
			mModel = new ViolationsConfigModel
			{
				ViolationTypes = new SortedDictionary<string, ViolationTypeModel>(mDefaultViolationTypes
					.ToDictionary(k => k.Key, k => (ViolationTypeModel)k.Value.Clone()))
			};
		}

		private void ConfigureLoadedViolationTypes()
		{
			// If this is still null after the load attempt, every default severity and custom
			// value stands.
			ViolationsConfigModel loadedModel = null;
			try
			{
				// Only JsonSerializationException is handled; any other failure from Load
				// propagates out of LoadViolationTypes and leaves mInitialized false.
				mConfigurationService.Load(Torrovio.ProjectAnalysis.Models.ViolationsConfigModel.VIOLATION_CONFIG, out loadedModel);
			}
			catch (JsonSerializationException serializationException)
			{
				var message = serializationException.Message;
				// Splitting on double quotes into at most three parts puts the first quoted text
				// in parsedMessage[1]. For Error converting value "Hgh" to type X, the parts are
				// the prefix, Hgh and the rest, so the reported severity is Hgh.
				var parsedMessage = serializationException.Message.Split(new char[] { '"' }, 3);
				if (serializationException.Message.Contains("Error converting value") && parsedMessage.Length == 3)
				{
					var fileName = mFileService.GetFileName(mConfigurationService.GetUserPath<ViolationsConfigModel>());
					var severityString = parsedMessage[1];

					message = fileName + " contains an invalid Violation Severity \"" + severityString + "\". Project analysis will use default severity values.";
				}

				mLogger.LogError<ViolationTypeLoaderService>(StudioLoggerConsts.ANALYSIS, serializationException, string.Empty);
				mMessageService.ShowError(message);
			}

			if (loadedModel != null)
			{
				// iterate over our model and update the severity
				foreach (var violation in loadedModel.ViolationTypes)
				{
					// Codes in the user file that no loaded assembly declares are logged and
					// skipped rather than added.
					if (!mModel.ViolationTypes.ContainsKey(violation.Key))
					{
						mLogger.LogWarning<ViolationTypeLoaderService>(StudioLoggerConsts.ANALYSIS, $"Violation with code '{violation.Key}' was not found.");
						continue;
					}
					SetSeverity(violation.Key, violation.Value.Severity);

					var mergedModel = mModel.ViolationTypes[violation.Key];
					// This is the working model's own dictionary, so the writes below update
					// mModel directly.
					var mergedViolation = mergedModel.CustomValues;
					// User custom values are merged only when the discovered violation declares at
					// least one; otherwise any user values for that code are ignored.
					if (mergedViolation.Any())
					{
						var violationToMergeWith = loadedModel.ViolationTypes[violation.Key];
						var customValues = violationToMergeWith.CustomValues;
						foreach (var customValue in customValues)
						{
							if (!mergedViolation.ContainsKey(customValue.Key))
							{
								// Keys that the analyzer does not declare are still added.
								mergedViolation[customValue.Key] = customValue.Value;
							}
							else
							{
								// Both branches store the user value, so the loaded value always
								// wins. For example, defaults {Max:5} with user values {Max:8,
								// Extra:1} end up as {Max:8, Extra:1}.
								if (!mergedViolation[customValue.Key].Equals(customValue.Value))
								{
									mergedViolation[customValue.Key] = customValue.Value;
								}
							}
						}
					}
				}
			}
		}

		private void LoadViolationsFromAssembly(IAssembly assembly)
		{
			// Every type assignable to either analyzer interface is checked; types without
			// ViolationAttribute add nothing.
			var violationTypes = assembly.GetTypes().Where(t => typeof(IAutomationAnalyzer).IsAssignableFrom(t) || typeof(IProjectAnalyzer).IsAssignableFrom(t));
			foreach (var violationType in violationTypes)
			{
				var customAttributes = violationType.GetCustomAttributes<ViolationAttribute>();
				// Creates one violation per ViolationAttribute, so a class that carries two
				// attributes registers two codes sharing the same custom values.
				foreach (var attr in customAttributes)
				{
					// Custom values come from public properties on the analyzer class that carry
					// CustomAnalyzerValueAttribute.
					var customValueAttributes = violationType.GetProperties().SelectMany(prop => prop.GetCustomAttributes()).OfType<CustomAnalyzerValueAttribute>();
					// Keyed by DisplayName rather than the property name; two properties with the
					// same DisplayName make ToDictionary throw.
					var defaultValueDictionary = customValueAttributes.ToDictionary(value => value.DisplayName, value => (object)value.DefaultValue);
					// Severity and DefaultSeverity both start from the attribute, and only
					// Severity is changed later by SetSeverity.
					var violation = new ViolationTypeModel
					{
						Code = attr.Code,
						Description = attr.Description,
						Name = attr.Name,
						Severity = attr.Severity,
						DefaultSeverity = attr.Severity,
						CustomValues = defaultValueDictionary,
						Group = attr.Group,
						IsReadOnly = attr.IsReadOnly
					};

					// cannot add duplicate violation codes
					if (mDefaultViolationTypes.ContainsKey(violation.Code))
					{
						// Codes must be unique across this assembly and every plug-in; the first
						// duplicate stops the scan with this exception.
						throw new ApplicationException("Unable to add violation with code '" + violation.Code + "'. A violation with that code already exists.");
					}

					mDefaultViolationTypes.Add(violation.Code, violation);
				}
			}
		}
		#endregion
	}
}
