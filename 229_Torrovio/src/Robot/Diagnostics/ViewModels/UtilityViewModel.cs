/*
 * Shows the view of whichever utility was opened most recently. On each open event from
 * IUtilityService, it asks the service for the matching diagnostics service and publishes that
 * service's View through UtilityControl. Hide notifications leave the current control in place.
 */
namespace Torrovio.Robot.Diagnostics.ViewModels
{
	using Torrovio.Diagnostics.Common;
	using Torrovio.Diagnostics.Common.Interfaces;
	using Torrovio.Diagnostics.Common.Services;
	using Torrovio.Diagnostics.Common.Services.Utilities;
	using Services;
	using System.Diagnostics.CodeAnalysis;
	using System.Windows;
	using System.Windows.Controls;

	public class UtilityViewModel : BaseNotifyPropertyChanged, IUtilityEvents
	{
		#region Private Members

		private UserControl mUserControl;
		private readonly IUtilityService mUtilityService;

		#endregion

		#region Properties
		public UserControl UtilityControl
		{
			get => mUserControl;
			protected internal set
			{
				this.mUserControl = value;
				RaisePropertyChanged(nameof(UtilityControl));
			}
		}

		#endregion
		#region Constructor
		[ExcludeFromCodeCoverage]
		public UtilityViewModel() { }

		public UtilityViewModel(IUtilityService utilityService)
		{
			this.mUtilityService = utilityService;
			// Only instances built with a utility service subscribe to its events. The
			// parameterless constructor never subscribes, so those instances receive no
			// notifications.
			mUtilityService.Subscription.SubscribeEvents(this);
		}
		#endregion

		#region Interface IUtilityEvents methods

		/// <summary>
		/// IUtilityEvents notification method called when a utility should be opened in the container.
		/// </summary>
		/// <param name="utilityInfo">The information for the utility to open.</param>
		public void NotifyUtilityOpen(IUtilityInfo utilityInfo)
		{
			IDiagnosticsService service = this.mUtilityService.GetDiagnosticsService(utilityInfo);
			// Replacing UtilityControl raises the change notification, so a bound content host
			// switches to the new view.
			this.UtilityControl = service.View;
		}

		/// <summary>
		/// IUtilityEvents notification method called when a utility should be hidden.
		/// </summary>
		/// <param name="utility">The information for the utility to hide.</param>
		[ExcludeFromCodeCoverage]
		public void NotifyUtilityHide(IUtilityInfo utility)
		{

		}
		#endregion
	}
}
