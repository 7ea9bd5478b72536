/*
 * Backs the automation designer options page. On first read, a working copy of the designer
 * options model is taken from the options service and bound for editing. Each time the options
 * service raises OptionsChanged and the values pass Validate, that copy is written back through
 * the same service. Property grid validation errors arrive through ErrorOccurredCommand and are
 * recorded by property name. Initialize must run before the OptionsChanged subscription exists,
 * and Dispose removes it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Design.Models;
using Torrovio.Studio.Shared;
using Torrovio.Studio.UI;

namespace Torrovio.Options.ViewModels
{
	[Service(typeof (AutomationDesignerOptionsViewModel), ServiceType.Shared, SupportedContainers.ToolWindow)]
	public class AutomationDesignerOptionsViewModel : ModelBindableBase, IStartupInitialization, System.IDisposable
	{
		/// <summary>
		/// Lower bounds checked by Validate: a horizontal margin of 9.5 fails and 10 passes, and a
		/// grid 0 wide fails.
		/// </summary>
		private const    float  MIN_ARRANGE_HORIZONTAL_MARGIN = 10;
		private const    float  MIN_ARRANGE_VERTICAL_MARGIN   = 10;
		private const    int    MIN_GRID_SIZE                = 1;
		private const    string ENTRY_BLOCK_ERROR            = "'Entry block position' should be minimum (0,0).";
		private const    string EXIT_BLOCK_ERROR             = "'Exit label position' should be minimum (0,0).";
		/// <summary>
		/// Set by the first read of AutomationDesignerOptions so the service model is cloned only
		/// once.
		/// </summary>
		private          bool                      mInitialized;
		private          AutomationDesignerOptionsModel mAutomationDesignerOptions;
		private readonly IAutomationDesignerOptionsService mAutomationDesignerOptionsService;
		private          IOptionsService           mOptionsService;

		/// <summary>
		/// Constructor for WPF designer support.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public AutomationDesignerOptionsViewModel()
		{
			AutomationDesignerOptions = new AutomationDesignerOptionsModel();
		}

		public AutomationDesignerOptionsViewModel(IAutomationDesignerOptionsService automationDesignerOptionsService,
		                                          IOptionsService optionsService,
		                                          ICommandFactory commandFactory)
		{
			mAutomationDesignerOptionsService = automationDesignerOptionsService;
			mOptionsService                   = optionsService;

			ErrorOccurredCommand = commandFactory.CreateCommand(ErrorExecute);
		}

		public AutomationDesignerOptionsModel AutomationDesignerOptions
		{
			get
			{
				// The first read stores what Clone() returns, and later reads return that same
				// object, which is also what Save receives. The setter doesn't set mInitialized,
				// so a value assigned before the first read is replaced by the clone on that read.
				if (!mInitialized)
				{
					mAutomationDesignerOptions = (AutomationDesignerOptionsModel)mAutomationDesignerOptionsService.GetModel().Clone();

					mInitialized = true;
				}

				return mAutomationDesignerOptions;
			}

			set
			{
				mAutomationDesignerOptions = value;
				RaisePropertyChanged(nameof(AutomationDesignerOptions));
			}
		}

		public ICommand ErrorOccurredCommand { get; set; }

		public void Initialize()
		{
			mOptionsService.OptionsChanged += OptionsService_OptionsChanged;
		}

		public void Dispose()
		{
			if (mOptionsService != null)
			{
				mOptionsService.OptionsChanged -= OptionsService_OptionsChanged;
				mOptionsService                =  null;
			}
		}

		/// <summary>
		/// Saves only when Validate passes. With invalid values nothing is written, and the raised
		/// error stays in place for the view.
		/// </summary>
		protected internal void OptionsService_OptionsChanged(object sender, System.EventArgs e)
		{
			if (!Validate())
			{
				return;
			}

			mAutomationDesignerOptionsService.Save(AutomationDesignerOptions);
		}

		protected internal void ErrorExecute(object parameter)
		{
			// Any other parameter, null included, throws. Actions other than Added and Removed are
			// ignored.
			if (parameter is not PropertyGridValidationErrorEventArgs propertyGridValidationErrorEventArgs)
			{
				throw new System.ArgumentException("Invalid type ", nameof(parameter));
			}

			if (propertyGridValidationErrorEventArgs.Action == System.Windows.Controls.ValidationErrorEventAction.Added)
			{
				NotifyError(propertyGridValidationErrorEventArgs.PropertyName, propertyGridValidationErrorEventArgs.Error);
			}
			else
			{
				if (propertyGridValidationErrorEventArgs.Action == System.Windows.Controls.ValidationErrorEventAction.Removed)
				{
					ClearError(propertyGridValidationErrorEventArgs.PropertyName);
				}
			}
		}

		public override bool Validate()
		{
			// Earlier errors are cleared first so each call reports fresh results. If
			// ContainsErrors is still true after clearing, those errors are raised again and
			// nothing else is checked.
			ClearErrors();

			if (ContainsErrors)
			{
				RaiseErrors();
				return false;
			}

			// Entry and exit positions are checked only when ArrangeEntryExitBlocks is on, and a
			// negative X or Y on either fails, e.g. (-1, 5). Every check returns at its first
			// failure, so at most one new error is raised per call.
			if (AutomationDesignerOptions.ArrangeEntryExitBlocks)
			{
				if (AutomationDesignerOptions.ArrangeEntryBlockPosition.X < 0 || AutomationDesignerOptions.ArrangeEntryBlockPosition.Y < 0)
				{
					RaiseError((nameof(AutomationDesignerOptionsModel.ArrangeEntryBlockPosition)), ENTRY_BLOCK_ERROR);
					return false;
				}

				if (AutomationDesignerOptions.ArrangeExitLabelPosition.X < 0 || AutomationDesignerOptions.ArrangeExitLabelPosition.Y < 0)
				{
					RaiseError((nameof(AutomationDesignerOptionsModel.ArrangeExitLabelPosition)), EXIT_BLOCK_ERROR);
					return false;
				}
			}

			if (AutomationDesignerOptions.ArrangeHorizontalMargin < MIN_ARRANGE_HORIZONTAL_MARGIN)
			{
				RaiseError((nameof(AutomationDesignerOptionsModel.ArrangeHorizontalMargin)), $"'Horizontal margin' should be greater than or equal to {MIN_ARRANGE_HORIZONTAL_MARGIN}.");
				return false;
			}

			if (AutomationDesignerOptions.ArrangeVerticalMargin < MIN_ARRANGE_VERTICAL_MARGIN)
			{
				RaiseError((nameof(AutomationDesignerOptionsModel.ArrangeVerticalMargin)), $"'Vertical margin' should be greater than or equal to {MIN_ARRANGE_VERTICAL_MARGIN}.");
				return false;
			}

			// Both dimensions must reach MIN_GRID_SIZE, so a size of 0 by 20 fails.
			if (AutomationDesignerOptions.GridSize.Height < MIN_GRID_SIZE || AutomationDesignerOptions.GridSize.Width < MIN_GRID_SIZE)
			{
				RaiseError((nameof(AutomationDesignerOptionsModel.GridSize)), $"GridSize should be minimum ({MIN_GRID_SIZE},{MIN_GRID_SIZE}).");
				return false;
			}

			// True only if no error remains in HasErrors after all the checks above pass.
			return !HasErrors;
		}
	}
}
