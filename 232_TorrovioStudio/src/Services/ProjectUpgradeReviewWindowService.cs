using System;
using System.Collections.Generic;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.UI.Windows;

namespace Torrovio.Studio.Services
{
	/// <summary>
	/// Represents project upgrade review window service.
	/// </summary>
	[RegistrationAttribute(RegistrationType.Transient)]
	public class ProjectUpgradeReviewWindowService : IProjectUpgradeReviewWindowService
	{
		private readonly IDialogService mDialogService;
		private readonly IDIProvider mDiProvider;
		private readonly IWindowManagementService mWindowManagementService;
		private readonly IUIThreadInvoker mUIThreadInvoker;

		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectUpgradeReviewWindowService" /> class.
		/// </summary>
		/// <param name="dialogService">A dialog service.</param>
		/// <param name="diProvider">A dependency injection provider.</param>
		/// <param name="windowManagementService">A window management service.</param>
		/// <param name="uIThreadInvoker">A UI thread invoker.</param>
		public ProjectUpgradeReviewWindowService(IDialogService dialogService,
												 IDIProvider diProvider,
												 IWindowManagementService windowManagementService,
												 IUIThreadInvoker uIThreadInvoker)
		{
			this.mDialogService = dialogService;
			this.mDiProvider = diProvider;
			this.mWindowManagementService = windowManagementService;
			this.mUIThreadInvoker = uIThreadInvoker;
		}

		/// <summary>
		/// Shows project upgrade review window.
		/// </summary>
		/// <param name="actionsPerformed">A collection of performed actions.</param>
		/// <param name="actionsRequired">A collection of required actions.</param>
		public void ShowProjectUpgradeReviewWindow(IEnumerable<string> actionsPerformed, IEnumerable<string> actionsRequired)
		{
			// Arguments are checked on the calling thread, so a null throws to the caller instead
			// of inside the UI invocation.
			if (actionsPerformed == null)
			{
				throw new ArgumentNullException(nameof(actionsPerformed));
			}

			if (actionsRequired == null)
			{
				throw new ArgumentNullException(nameof(actionsRequired));
			}

			// The dialog is shown through the UI thread invoker, so callers on other threads can
			// use this method.
			mUIThreadInvoker.Invoke(() =>
			{
				// Owned by the topmost window. The model array passes performed actions first and
				// required actions second. The bool result is discarded.
				mDialogService.ShowDialog<ProjectUpgradeReviewWindow, bool>(
					ownerWindow: mWindowManagementService.GetTopMostWindow(),
					provider: mDiProvider,
					arguments: new object[] { actionsPerformed, actionsRequired },
					properties: new Dictionary<string, object>());
			});
		}
	}
}
