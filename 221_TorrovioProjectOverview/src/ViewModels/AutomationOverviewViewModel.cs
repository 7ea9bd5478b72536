using System;
using RaltaRix.Design;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.ProjectOverview.Models;
using Torrovio.ProjectOverview.Services;
using Torrovio.Studio.Shared;

namespace Torrovio.ProjectOverview.ViewModels
{
	/// <summary>
	/// The automation overview window's view model: the overview of the automation the window is opened for
	/// (<see cref="AutomationOverviewWindowArgs"/>), its starting blocks followed along their links. Opened with
	/// <see cref="AutomationOverviewWindowArgs.CloseOnDesignerClosed"/>, the window closes when that automation's designer closes.
	/// </summary>
	public class AutomationOverviewViewModel : BindableBase, IDialogInitializer
	{
		private readonly IAutomationOverviewFactory mAutomationOverviewFactory;
		private readonly IDesignerIndexService mDesignerIndexService;
		private ComponentIdentity mAutomationId;
		private AutomationOverviewModel mOverview;
		private bool mCloseWindow;

		public AutomationOverviewViewModel(IAutomationOverviewFactory automationOverviewFactory, IDesignerIndexService designerIndexService)
		{
			mAutomationOverviewFactory = automationOverviewFactory;
			mDesignerIndexService = designerIndexService;
		}

		/// <summary>
		/// The overview of the automation, or null where the workspace holds no such automation.
		/// </summary>
		public AutomationOverviewModel Overview
		{
			get => mOverview;
			private set
			{
				mOverview = value;
				RaisePropertyChanged(nameof(Overview));
			}
		}

		public bool CloseWindow
		{
			get => mCloseWindow;
			set
			{
				mCloseWindow = value;
				RaisePropertyChanged(nameof(CloseWindow));
			}
		}

		public void InitializeDialog(object arguments = null)
		{
			if (arguments is not AutomationOverviewWindowArgs args)
			{
				throw new ArgumentException($"Expected an argument of {typeof(AutomationOverviewWindowArgs)} type.", nameof(arguments));
			}

			mAutomationId = args.ComponentIdentity;
			Overview = mAutomationOverviewFactory.Create(mAutomationId, false);
			if (args.CloseOnDesignerClosed)
			{
				mDesignerIndexService.DesignerClosed += OnDesignerClosed;
			}
		}

		private void OnDesignerClosed(object sender, DesignerClosedFileInformationEventArgs e)
		{
			if (e.FileInfo?.Id != mAutomationId.ToString())
			{
				return;
			}

			mDesignerIndexService.DesignerClosed -= OnDesignerClosed;
			CloseWindow = true;
		}
	}
}
