/*
 * Shared base for log settings pages. A subclass supplies the log file name and its own user
 * location. Initialize finds the first existing log configuration file, loads it through the log
 * config service, and exposes its enabled flag and its categories, sorted by name, for editing.
 * AllCategoriesLogLevel shows the level shared by every category, or null when they differ, and
 * setting it pushes one level to all of them. OptionsChanged is subscribed in the constructor; on
 * each raise the enabled flag is written back and the configuration saved.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Options.Models;
using Torrovio.Options.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Options.ViewModels
{
	public abstract class LogOptionsViewModel : BindableBase, IStartupInitialization, System.IDisposable
	{
		private readonly   ILogConfigService        mLogConfigService;
		protected internal readonly IConfigurationService mConfigurationService;
		private readonly   IConfigurationLocationService mConfigurationLocationService;
		private readonly   IFileService mFileService;
		private            IOptionsService mOptionsService;
		private            CollectionViewSource mCategories;
		/// <summary>
		/// Nullable so IsLoggingEnabled reads false until a value is assigned.
		/// </summary>
		private            bool?                mIsLoggingEnabled;
		private            LogLevel?            mAllCategoriesLogLevel;
		private            Visibility           mLoggingOnVisibility;
		private            Visibility           mAllCategoriesVisibility;

		/// <summary>
		/// Constructor for WPF designer support.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public LogOptionsViewModel()
		{
			LogLevels       = new ObservableCollection<LogLevel>();
			CategoriesModel = new List<LogCategoryModel> { new("Test 1", LogLevel.Info), new("Test 2", LogLevel.Warn) };
			mCategories     = new CollectionViewSource { Source = CategoriesModel };
		}

		public LogOptionsViewModel(ICommandFactory              commandFactory,
		                           IOptionsService              optionsService,
		                           ILogConfigService            logConfigService,
		                           IConfigurationLocationService configurationLocationService,
		                           IConfigurationService        configurationService,
		                           IFileService fileService)
		{
			mOptionsService              = optionsService;
			mLogConfigService            = logConfigService;
			mConfigurationLocationService = configurationLocationService;
			mConfigurationService        = configurationService;
			mFileService = fileService;

			CategoryLogLevelChangedCommand = commandFactory.CreateCommand(CategoryLogLevelChangedExecute);

			mOptionsService.OptionsChanged += OptionsService_OptionsChanged;
		}

		public ObservableCollection<LogLevel> LogLevels { get; private set; }

		/// <summary>
		/// Null until Initialize or the designer constructor has built the view source.
		/// </summary>
		public ICollectionView Categories => mCategories?.View;

		public LogLevel? AllCategoriesLogLevel
		{
			get => mAllCategoriesLogLevel;
			set
			{
				if (value == mAllCategoriesLogLevel)
				{
					return;
				}

				// A concrete level is written to every category. Null leaves each category's own
				// level unchanged and only marks the levels as mixed.
				if (value.HasValue)
				{
					CategoriesModel.ForEach(c => c.LogLevel = value.Value);
				}

				if (value == mAllCategoriesLogLevel)
				{
					return;
				}

				mAllCategoriesLogLevel = value;
				RaisePropertyChanged(nameof(AllCategoriesLogLevel));
			}
		}

		public Visibility LoggingOnVisibility
		{
			get => mLoggingOnVisibility;
			set
			{
				mLoggingOnVisibility = value;
				RaisePropertyChanged(nameof(LoggingOnVisibility));
			}
		}

		public Visibility CategoriesVisibility
		{
			get => mAllCategoriesVisibility;
			set
			{
				mAllCategoriesVisibility = value;
				RaisePropertyChanged(nameof(CategoriesVisibility));
			}
		}

		public bool IsLoggingEnabled
		{
			get => mIsLoggingEnabled ?? false;
			set
			{
				mIsLoggingEnabled = value;
				RaisePropertyChanged(nameof(IsLoggingEnabled));
			}
		}

		/// <summary>
		/// The same list is the Source of the Categories view and the target of the bulk level
		/// change, so both work on the same entries.
		/// </summary>
		protected internal List<LogCategoryModel> CategoriesModel { get; set; }

		public ICommand CategoryLogLevelChangedCommand { get; }

		public void Initialize()
		{
			// The levels offered for selection, from Off to Debug.
			LogLevels = new ObservableCollection<LogLevel> { LogLevel.Off, LogLevel.Error, LogLevel.Warn, LogLevel.Info, LogLevel.Debug };

			// GetLogFilePath returns null when no candidate file exists; the service's IsValid
			// then decides what is shown.
			mLogConfigService.Initialize(GetLogFilePath());

			// Only a valid configuration exposes its enabled flag. Otherwise logging shows as off
			// and its switch is collapsed.
			if (mLogConfigService.IsValid)
			{
				IsLoggingEnabled     = mLogConfigService.IsEnabled;
				LoggingOnVisibility = Visibility.Visible;
			}
			else
			{
				IsLoggingEnabled     = false;
				LoggingOnVisibility = Visibility.Collapsed;
			}

			// The categories are copied into a new list that becomes the view source, sorted by
			// Name. An empty list collapses the category area.
			CategoriesModel = new(mLogConfigService.Categories);
			mCategories     = new CollectionViewSource { Source = CategoriesModel };
			mCategories.SortDescriptions.Add(new(nameof(LogCategoryModel.Name), System.ComponentModel.ListSortDirection.Ascending));

			CategoriesVisibility = CategoriesModel.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

			// Runs last, after CategoriesModel exists, so the summary level reflects the loaded
			// categories.
			RefreshAllCategoriesLogLevel();
		}

		public void Dispose()
		{
			if (mOptionsService != null)
			{
				mOptionsService.OptionsChanged -= OptionsService_OptionsChanged;
				mOptionsService                =  null;
			}
		}

		protected internal void RefreshAllCategoriesLogLevel()
		{
			// Yields null when the list is empty or any category differs from the first: Info,
			// Info, Warn gives null, while Info, Info gives Info.
			LogLevel? firstLogLevel = CategoriesModel.FirstOrDefault()?.LogLevel;
			if (!firstLogLevel.HasValue || CategoriesModel.Any(c => c.LogLevel != firstLogLevel.Value))
			{
				AllCategoriesLogLevel = null;
				return;
			}

			AllCategoriesLogLevel = firstLogLevel;
		}

		protected internal void OptionsService_OptionsChanged(object sender, System.EventArgs e)
		{
			// The enabled flag is written only for a valid configuration, but Save runs on every
			// raise.
			if (mLogConfigService.IsValid)
			{
				mLogConfigService.IsEnabled = IsLoggingEnabled;
			}

			mLogConfigService.Save();
		}

		protected internal void CategoryLogLevelChangedExecute(object parameter)
		{
			// Any parameter that isn't a LogCategoryModel is ignored; otherwise the summary level
			// is recomputed after a category's level changed.
			if (parameter is not LogCategoryModel)
			{
				return;
			}

			RefreshAllCategoriesLogLevel();
		}

		protected internal string GetLogFilePath()
		{
			string logFileName = GetLogFileName();
			
			// Candidates are tried in order: the subclass's user location, the local user base
			// location, then the application location. The first existing file wins, and null is
			// returned if none exists.
			string filePath = mFileService.CombinePaths(GetUserLocation(), logFileName);
			if (mFileService.FileExists(filePath))
			{
				return filePath;
			}
			
			filePath = mFileService.CombinePaths(mConfigurationLocationService.GetBaseUserLocation(ConfigurationLocation.LocalUser), logFileName);
			if (mFileService.FileExists(filePath))
			{
				return filePath;
			}
			
			filePath = mFileService.CombinePaths(mConfigurationLocationService.GetApplicationLocation(), logFileName);
			if (mFileService.FileExists(filePath))
			{
				return filePath;
			}

			return null;
		}

		protected internal abstract string GetLogFileName();

		protected internal abstract string GetUserLocation();
	}
}
