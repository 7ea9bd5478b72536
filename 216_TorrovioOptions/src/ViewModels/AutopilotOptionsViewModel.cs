/*
 * Backs the autopilot options page. Initialize copies the confirmation, confidence threshold and
 * page transition settings, plus six highlight and text colors, out of the autopilot configuration
 * service into two editable models. Each OptionsChanged raised by the options service validates
 * them and, if they pass, saves both back through that service. The subscription is made in the
 * constructor, not in Initialize, and Dispose removes it. Property grid errors arrive through
 * ErrorOccurredCommand and are recorded by property name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.UI;

namespace Torrovio.Options.ViewModels
{
	[Service(typeof (AutopilotOptionsViewModel), ServiceType.Shared, SupportedContainers.ToolWindow)]
	public class AutopilotOptionsViewModel : ModelBindableBase, IStartupInitialization, System.IDisposable
	{
		private readonly IAutopilotConfigurationService mAutopilotConfigurationService;
		private          IOptionsService                mOptionsService;

		public ICommand ErrorOccurredCommand { get; }

		/// <summary>
		/// Both models start empty so bindings have a target before Initialize replaces them.
		/// </summary>
		public AutopilotOptionsModel AutopilotOptions { get; set; } = new();

		public AutopilotHighlightColorsModel HighlightColors { get; set; } = new();

		/// <summary>
		/// Constructor for WPF designer support.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public AutopilotOptionsViewModel()
		{

		}

		public AutopilotOptionsViewModel(IAutopilotConfigurationService autopilotConfigurationService,
		                                 IOptionsService                optionsService,
		                                 ICommandFactory                commandFactory)
		{
			mAutopilotConfigurationService = autopilotConfigurationService;
			mOptionsService                = optionsService;

			ErrorOccurredCommand = commandFactory.CreateCommand(ErrorExecute);
			mOptionsService.OptionsChanged += OptionsService_OptionsChanged;
		}

		public void Initialize()
		{
			// Fresh instances are built rather than existing ones updated, so the two
			// notifications at the end are what make the view pick up the new objects.
			AutopilotOptions = new AutopilotOptionsModel
			{
				ConfirmationVerbosity     = mAutopilotConfigurationService.ConfirmationVerbosity,
				HighConfidenceThreshold   = mAutopilotConfigurationService.HighConfidenceThreshold,
				MediumConfidenceThreshold = mAutopilotConfigurationService.MediumConfidenceThreshold,
				PageTransitionEventWait   = mAutopilotConfigurationService.PageTransitionEventWait,
				PageTransitionMaxWait     = mAutopilotConfigurationService.PageTransitionMaxWait
			};

			HighlightColors = new AutopilotHighlightColorsModel
			{
				WindowsApplicationHighlightColor = mAutopilotConfigurationService.WindowsApplicationHighlightColor,
				WebApplicationHighlightColor     = mAutopilotConfigurationService.WebApplicationHighlightColor,
				TextApplicationHighlightColor    = mAutopilotConfigurationService.TextApplicationHighlightColor,
				WindowsApplicationTextColor      = mAutopilotConfigurationService.WindowsApplicationTextColor,
				WebApplicationTextColor          = mAutopilotConfigurationService.WebApplicationTextColor,
				TextApplicationTextColor         = mAutopilotConfigurationService.TextApplicationTextColor
			};

			RaisePropertyChanged(nameof(AutopilotOptions));
			RaisePropertyChanged(nameof(HighlightColors));
		}

		public void Dispose()
		{
			if (mOptionsService != null)
			{
				mOptionsService.OptionsChanged -= OptionsService_OptionsChanged;
				mOptionsService                =  null;
			}
		}

		public override bool Validate()
		{
			ClearErrors();

			// If ContainsErrors is still true after clearing, those errors are raised again and no
			// threshold is checked.
			if (ContainsErrors)
			{
				RaiseErrors();
				return false;
			}

			// Both bounds derive from the service's LowConfidenceThreshold. With 30 there, medium
			// must be 31 to 99 and high 32 to 100, and medium must also be below high, so medium
			// 60 with high 60 fails.
			int lowConfidenceThreshold   = mAutopilotConfigurationService.LowConfidenceThreshold + 1;
			int minMediumConfidenceValue = lowConfidenceThreshold + 1;

			if (AutopilotOptions.HighConfidenceThreshold > 100 ||
			    AutopilotOptions.HighConfidenceThreshold < minMediumConfidenceValue)
			{
				RaiseError(nameof(AutopilotOptions.HighConfidenceThreshold)
				         , $"High confidence threshold must be at least {minMediumConfidenceValue} and at most 100.");
				return false;
			}

			if (AutopilotOptions.MediumConfidenceThreshold > 99 ||
			    AutopilotOptions.MediumConfidenceThreshold < lowConfidenceThreshold)
			{
				RaiseError(nameof(AutopilotOptions.MediumConfidenceThreshold)
				         , $"Medium confidence threshold must be at least {lowConfidenceThreshold} and at most 99.");
				return false;
			}

			// Checked after the range checks, so a medium of 99 with a high of 100 passes, but 99
			// with 99 fails here.
			if (AutopilotOptions.MediumConfidenceThreshold >= AutopilotOptions.HighConfidenceThreshold)
			{
				RaiseError(nameof(AutopilotOptions.MediumConfidenceThreshold), "Medium confidence threshold must be less than high confidence threshold.");
				return false;
			}

			// Wait times may be zero but not negative. Each check returns at its first failure, so
			// only one error is raised per call.
			if (AutopilotOptions.PageTransitionEventWait < 0)
			{
				RaiseError(nameof(AutopilotOptions.PageTransitionEventWait)
				         , "'Page transition event wait' should be greater than or equal to 0.");
				return false;
			}

			if (AutopilotOptions.PageTransitionMaxWait < 0)
			{
				RaiseError(nameof(AutopilotOptions.PageTransitionMaxWait)
				         , "'Page transition max wait' should be greater than or equal to 0.");
				return false;
			}

			// Reached only when every check above passes; the final result comes from the base
			// class.
			return base.Validate();
		}

		/// <summary>
		/// Both models are saved together only after Validate passes. A failing threshold or wait
		/// check also blocks saving the colors, though Validate checks no color.
		/// </summary>
		protected internal void OptionsService_OptionsChanged(object sender, System.EventArgs e)
		{
			if (!Validate())
			{
				return;
			}

			mAutopilotConfigurationService.SaveOptionsConfiguration(AutopilotOptions);
			mAutopilotConfigurationService.SaveHighlightColorsConfiguration(HighlightColors);
		}

		protected internal void ErrorExecute(object parameter)
		{
			// Other parameter types, null included, throw. Added records the error through
			// NotifyError, Removed clears it, and any other action is ignored.
			if (parameter is not PropertyGridValidationErrorEventArgs eventArgs)
			{
				throw new System.ArgumentException("Invalid type ", nameof(parameter));
			}

			if (eventArgs.Action == System.Windows.Controls.ValidationErrorEventAction.Added)
			{
				NotifyError(eventArgs.PropertyName, eventArgs.Error);
			}
			else
			{
				if (eventArgs.Action == System.Windows.Controls.ValidationErrorEventAction.Removed)
				{
					ClearError(eventArgs.PropertyName);
				}
			}
		}
	}
}
