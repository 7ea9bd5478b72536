/*
 * Holds the recording options shown on an options page. Initialize loads the model from the loader
 * service and notifies bindings. Each OptionsChanged event from the options service then validates
 * the model and saves it back only when validation passes. Property-grid validation errors arrive
 * through ErrorOccurredCommand and are added or cleared with NotifyError and ClearError. Dispose
 * detaches from the options service.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Options.Models;
using Torrovio.Options.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.UI;

namespace Torrovio.Options.ViewModels
{
	[Service(typeof(RecordingOptionsViewModel), ServiceType.Transient, SupportedContainers.NoContainer)]
	public class RecordingOptionsViewModel : InputValidationProviderBindableBase, IStartupInitialization, IDisposable
	{
		private readonly IRecordingOptionsLoaderService mRecordingOptionsLoaderService;
		private IOptionsService mOptionsService;

		public RecordingOptionsModel RecordingOptions { get; set; } = new RecordingOptionsModel();

		public RecordingOptionsViewModel(
			IRecordingOptionsLoaderService recordingOptionsLoaderService,
			IOptionsService optionsService,
			ICommandFactory commandFactory)
		{
			mRecordingOptionsLoaderService = recordingOptionsLoaderService;
			mOptionsService = optionsService;
			// The options service holds a reference to this instance through this subscription
			// until Dispose removes it.
			mOptionsService.OptionsChanged += OptionsService_OptionsChanged;
			ErrorOccurredCommand = commandFactory.CreateCommand(ErrorExecute, null);
		}

		public void Initialize()
		{
			// Until this runs, RecordingOptions is a fresh default model, so an OptionsChanged
			// event that arrives earlier would validate and save those defaults.
			RecordingOptions        = mRecordingOptionsLoaderService.GetModel();
			RaisePropertyChanged("RecordingOptions");
		}

		public void Dispose()
		{
			if (mOptionsService != null)
			{
				mOptionsService.OptionsChanged  -= OptionsService_OptionsChanged;
				// Clearing the field makes a second Dispose call do nothing.
				mOptionsService                          =  null;
			}
		}

		protected internal void OptionsService_OptionsChanged(object sender, EventArgs e)
		{
			// Invalid options are never saved; a hover delay of -5, for example, leaves the stored
			// options as they were.
			if (!Validate())
			{
				return;
			}
			mRecordingOptionsLoaderService.Save(RecordingOptions);
		}

		public override bool Validate()
		{
			// Errors are cleared first, and any errors that ContainsErrors still reports are
			// raised again before the result is false. The delay checks stop at the first failure,
			// so if both delays are -1, only the RecordingActionHoverDelay error is raised.
			ClearErrors();
			if (ContainsErrors)
			{
				RaiseErrors();
				return false;
			}
			if (RecordingOptions.RecordingActionHoverDelay < 0)
			{
				RaiseError("RecordingActionHoverDelay", "RecordingActionHoverDelay should be greater than or equal to 0.");
				return false;
			}
			if (RecordingOptions.RecordingHoverDelay < 0)
			{
				RaiseError("RecordingHoverDelay", "RecordingHoverDelay should be greater than or equal to 0.");
				return false;
			}

			return !HasErrors;
		}
		protected internal void ErrorExecute(object parameter)
		{
			var error = parameter as PropertyGridValidationErrorEventArgs;

			if (error == null)
			{
				// Null or any other argument type throws.
				throw new ArgumentException("Invalid type ", "parameter");
			}

			// Actions other than Added and Removed are ignored.
			if (error.Action == ValidationErrorEventAction.Added)
			{
				NotifyError(error.PropertyName, error.Error);
			}
			else if (error.Action == ValidationErrorEventAction.Removed)
			{
				ClearError(error.PropertyName);
			}
		}

		public ICommand ErrorOccurredCommand { get; }
	}
}
