/*
 * Wraps one IUtilityInfo for display under a service on the home page. It exposes the utility's
 * name, description and image, plus an IsMatch flag that ServiceControl sets during filtering.
 */
namespace Torrovio.Robot.Diagnostics.ViewModels
{
	using Torrovio.Diagnostics.Common;
	using Torrovio.Diagnostics.Common.Services.Utilities;
	using System;

	public class UtilityControl : BaseNotifyPropertyChanged
	{
		private bool mIsMatch;

		private readonly IUtilityInfo mUtilityInfo;

		public UtilityControl(IUtilityInfo utilityInfo)
		{
			mUtilityInfo = utilityInfo;
			mIsMatch = true;
		}

		public bool IsMatch
		{
			get => mIsMatch;
			set
			{
				// The change notification fires only when the value actually differs.
				if (mIsMatch != value)
				{
					mIsMatch = value;
					RaisePropertyChanged(nameof(IsMatch));
				}
			}
		}

		public string ImageSource => mUtilityInfo.ImageSource;

		public string Name => mUtilityInfo.Name;

		public String Description => mUtilityInfo.Description;

		/// <summary>
		/// HomeViewModel.Navigate uses this to pass the wrapped info to
		/// IUtilityService.OpenUtility.
		/// </summary>
		protected internal IUtilityInfo GetUtilityInfo()
		{
			return this.mUtilityInfo;
		}
	}
}
