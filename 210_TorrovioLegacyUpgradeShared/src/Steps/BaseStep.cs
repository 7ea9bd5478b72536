/*
 * Provides the shared base for upgrade steps. A step is constructed with a logger and must receive
 * UpgradeOptions through Initialize before any member that reads the options is used. ShouldRun
 * then decides from those options whether Run is called. Every log helper forwards to the console
 * logger under the "Upgrade" category with a two-space margin, so step output appears indented.
 */
using System;
using System.Reflection;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
	public abstract class BaseStep : ILegacyUpgradeStep
	{
		protected BaseStep() { }

		public BaseStep(IConsoleLogger logger)
		{
			Logger = logger;
		}

		private IConsoleLogger Logger { get; }

		protected void LogInformation(string message) => Logger.LogInformation("Upgrade", STEP_RUN_LOGGING_MARGIN + message);

		protected void LogInformation<T>(string message) => Logger.LogInformation<T>("Upgrade", STEP_RUN_LOGGING_MARGIN + message);

		protected void LogError<T>(string message) => Logger.LogError<T>("Upgrade", STEP_RUN_LOGGING_MARGIN + message);

		protected void LogError<T>(Exception exception, string message) => Logger.LogError<T>("Upgrade", exception, STEP_RUN_LOGGING_MARGIN + message);

		protected void LogDebug<T>(string message) => Logger.LogDebug<T>("Upgrade", STEP_RUN_LOGGING_MARGIN + message);

		protected void LogWarning<T>(string message) => Logger.LogWarning<T>("Upgrade", STEP_RUN_LOGGING_MARGIN + message);

		protected void LogDebug(string message) => Logger.LogDebug("Upgrade", STEP_RUN_LOGGING_MARGIN + message);

		protected void LogWarning(string message) => Logger.LogWarning("Upgrade", STEP_RUN_LOGGING_MARGIN + message);

		protected void LogError(string message) => Logger.LogError("Upgrade", STEP_RUN_LOGGING_MARGIN + message);

		protected void LogError(Exception exception, string message) => Logger.LogError("Upgrade", exception, STEP_RUN_LOGGING_MARGIN + message);

		public abstract string Name { get; }

		public abstract string RunDescription { get; }

		public virtual string OptionsFlag => null;

		public string SolutionFile
		{
			get
			{
				VerifyInitialized();
				return mOptions.SolutionFile;
			}
		}

		public string ProjectDirectory
		{
			get
			{
				VerifyInitialized();
				return mOptions.ProjectDirectory;
			}
		}

		public UpgradeOptions Options
		{
			get
			{
				VerifyInitialized();
				return mOptions;
			}
		}

		public virtual void Initialize(UpgradeOptions options)
		{
			// Null is rejected here so VerifyInitialized can treat a null field as meaning
			// Initialize was never called.
			mOptions = options ?? throw new ArgumentNullException(nameof(options));
		}

		public virtual bool ShouldRun()
		{
			VerifyInitialized();
			if (mOptions.RunAll)
			{
				return true;
			}

			// Looks up the public instance property whose name a subclass returns from
			// OptionsFlag, such as "CleanUpItems", and reads it as a bool; when RunAll is set,
			// this lookup is skipped entirely.
			PropertyInfo flagProperty = mOptions.GetType().GetProperty(OptionsFlag, BindingFlags.Public | BindingFlags.Instance);
			if (flagProperty == null)
			{
				throw new ApplicationException($"Unable to find flag property: '{OptionsFlag}' for converter: '{GetType().Name}'");
			}

			return (bool)flagProperty.GetValue(mOptions);
		}

		public abstract StepResult Run();

		private void VerifyInitialized()
		{
			// Guards SolutionFile, ProjectDirectory, Options and ShouldRun so they fail with the
			// step's type name rather than with a null reference.
			if (mOptions == null)
			{
				throw new ApplicationException(GetType().Name + " not initialized");
			}
		}

		private UpgradeOptions mOptions;
		protected const string STEP_RUN_LOGGING_MARGIN = "  ";
	}
}
