/*
 * A WPF window that builds or refreshes the target factory configuration cache on a worker task
 * and reports the result to the user. Callers show it through GenerateAndLoadCache or
 * RefreshCache, and Window_Loaded then either closes at once or starts GenerateCache.
 * GenerateCache runs Refresh, which reports progress, or Initialize, which reports none, awaits
 * the result, and sets the message text and the OK button. While generation runs, mGenerating
 * makes Window_Closing cancel any close. Failures are logged and kept in Exception for the caller.
 */
using System;
using System.ComponentModel;
using System.Windows;
using RaltaRix.Diagnostics;
using System.Threading.Tasks;
using RaltaRix.Services;
using System.Reflection;

namespace RaltaRix.Adapters.Design
{
	/// <summary>
	/// Interaction logic for TargetFactoryConfigurationCacheDialog.xaml
	/// </summary>
	public partial class TargetFactoryConfigurationCacheDialog : Window
	{
		private readonly IServiceProvider mServiceProvider;
		private bool mManualRefresh;
		/// <summary>
		/// Holds the running Refresh or Initialize call, whose bool result is false when some
		/// assemblies failed to parse.
		/// </summary>
		private Task<bool> mTask;
		private Exception mException;

		public Exception Exception { get { return mException; } }

        /// <summary>
        /// Window_Closing cancels every close while this is true; only the two-argument constructor
        /// sets it, and GenerateCache clears it.
        /// </summary>
        private bool mGenerating;

        public TargetFactoryConfigurationCacheDialog()
		{
			InitializeComponent();
		}

		public TargetFactoryConfigurationCacheDialog(IServiceProvider serviceProvider, bool manualRefresh) : this()
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            mServiceProvider = serviceProvider;
            mManualRefresh = manualRefresh;
            // Generation counts as in progress from construction, so the user cannot close the
            // window before Window_Loaded has decided what to do.
            mGenerating = true;
        }

        public async void GenerateAndLoadCache(IExtendedUIService uiService)
		{
			if (TargetFactoryConfigurationCache.DoesCacheFileExist)
			{
				await GenerateCache();
			}

			uiService.ShowDialog(this);
		}

		public void RefreshCache(IExtendedUIService uiService)
		{
			// Makes Window_Loaded regenerate even when a cache file exists, and makes
			// GenerateCache call Refresh with visible progress.
			mManualRefresh = true;
			uiService.ShowDialog(this);
		}

		#region Event Handlers

		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (TargetFactoryConfigurationCache.DoesCacheFileExist && !mManualRefresh)
			{
				// An exception stored by an earlier GenerateCache keeps the window open so its
				// message stays readable.
				if (Exception == null)
				{
					Close();
				}
			}
			else
			{
				await GenerateCache();
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			e.Cancel = mGenerating;
		}

		#endregion

		private async Task GenerateCache()
        {
			bool result = false;

            try
            {
                if (mManualRefresh)
                {
                    // The Progress object is created on the UI thread, so
                    // GeneratingProgressCallback runs there and may update controls directly.
                    var progress = new Progress<TargetFactoryCacheProgress>(p => { GeneratingProgressCallback(p); });

					mTask = Task.Run(() => TargetFactoryConfigurationCache.Refresh(mServiceProvider, progress));
				}
                else
                {
                    // Initialize gets a progress sink that ignores every report, so the dialog
                    // shows no per-file progress.
                    var progress = new Progress<TargetFactoryCacheProgress>(p => { });

                    mTask = Task.Run(() => TargetFactoryConfigurationCache.Initialize(mServiceProvider, progress));
                }

				result = await mTask;

				mGenerating = false;

				if (!result)
				{
					mText.Text = "The cache file was refreshed. However, errors occurred while parsing some assemblies."+
								 " See log for more details.";
					mBtnOK.Focus();
					return;
				}

				if (mManualRefresh)
				{
					// A value above zero means at least one progress report arrived; with none,
					// the bar is filled and the user is told nothing changed.
					if (this.mPbProgress.Value > 0)
					{
						mText.Text = "The cache file was refreshed.";
					}
					else
					{
						this.mPbProgress.Value = this.mPbProgress.Maximum;
						mText.Text = "The cache file was not refreshed. No updated assemblies were detected.";
					}

					mBtnOK.IsEnabled = true;
					mBtnOK.Focus();

					return;
				}

				if (IsVisible)
				{
					Close();
				}
			}
            catch (Exception ex)
            {
                mException = ex;

				// Each loader exception is logged on its own, before the outer exception, because
				// those inner failures give the reasons for the load error.
				if (ex is ReflectionTypeLoadException)
				{
					ReflectionTypeLoadException typeLoadException = ex as ReflectionTypeLoadException;

					if (typeLoadException.LoaderExceptions != null)
					{
						foreach (Exception exx in typeLoadException.LoaderExceptions)
						{
							Diagnostic.PublishException(exx, null);
						}
					}
				}

				Diagnostic.PublishException(ex, null);

                if (mManualRefresh)
                {
                    mText.Text = "Unable to refresh cache due to exception. See log for more details.";
                    return;
                }
 
                mText.Text = "Unable to initialize cache due to exception. See log for more details.";
            }
            finally
            {
                mGenerating = false;

                // The OK button is enabled after a failure or after a non-manual success; a
                // successful manual refresh already enabled it before returning.
                if (!result || (result && !mManualRefresh))
                {
                    mBtnOK.IsEnabled = true;
                    mBtnOK.Focus();
                }
            }
        }

		private void GeneratingProgressCallback(TargetFactoryCacheProgress progress)
		{
			string action = (progress.checkingOnly ? "Checking" : "Refreshing");

			// With index 3 and total 10, the bar stands at 30 percent.
			mPbProgress.Value = progress.index;
			mPbProgress.Maximum = progress.total;

			// When the report has no name, only the processed file is shown.
			if (progress.name == null)
			{
				mText.Text = $"{action} target factory and translator cache.\r\n{progress.file} Processed.";
			}
			else
			{
				mText.Text = $"{action} target factory and translator cache.\r\n{progress.file} Processed. {progress.name} Loaded";
			}
		}
	}
}
