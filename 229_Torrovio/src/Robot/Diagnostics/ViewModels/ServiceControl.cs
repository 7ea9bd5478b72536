/*
 * Represents one service on the home page together with its utilities, each IUtilityInfo wrapped
 * in a UtilityControl. HomeViewModel calls FilterView and ResetView on it. Filtering sets each
 * utility's IsMatch from a case-insensitive substring test. It sets the service's own IsMatch from
 * whether any utility matched.
 */
namespace Torrovio.Robot.Diagnostics.ViewModels
{
	using System;
	using System.Collections.Generic;
	using Torrovio.Diagnostics.Common;
	using Torrovio.Diagnostics.Common.Services;
	using Torrovio.Diagnostics.Common.Services.Utilities;

	public class ServiceControl:BaseNotifyPropertyChanged
	{
        private bool mIsMatch;

        private readonly IServiceInfo mServiceInfo;

        public ServiceControl(IServiceInfo serviceInfo)
        {
            mServiceInfo = serviceInfo;
            mIsMatch = true;
            this.Utilities = new List<UtilityControl>();

            var utilityControls = serviceInfo.Utilities;
            foreach (IUtilityInfo controlItem in utilityControls)
            {
                this.Utilities.Add(new UtilityControl(controlItem));
            }
        }

        public List<UtilityControl> Utilities { get; }

        public bool IsMatch
        {
            get
            {
                // A service without utilities never reports a match, whatever the stored flag
                // holds.
                if (this.Utilities.Count == 0)
                {
                    return false;
                }
                return mIsMatch;
            }
            set
            {
                // The notification is raised only on a real change, so repeating a filter with the
                // same outcome raises no events.
                if (mIsMatch != value)
                {
                    mIsMatch = value;
                    RaisePropertyChanged(nameof(IsMatch));
                }
            }
        }

        public string ImageSource => mServiceInfo.ImageSource;

        public string Name => mServiceInfo.Name;

        protected internal void FilterView(string filterText)
        {
            var isMatch = false;
            foreach (UtilityControl controlItem in this.Utilities)
            {
                // For example, the filter "log" matches a utility named "File Logger", or one
                // whose description contains "LOG", because case is ignored.
                controlItem.IsMatch = controlItem.Name.Contains(filterText, StringComparison.OrdinalIgnoreCase) ||
                                      controlItem.Description.Contains(filterText, StringComparison.OrdinalIgnoreCase);
                // The flag accumulates across all utilities, so the service matches if at least
                // one of them does.
                isMatch = isMatch | controlItem.IsMatch;
            }
            this.IsMatch = isMatch;
        }

        protected internal void ResetView()
        {
            // Reset marks the service and all of its utilities as matching, which undoes any
            // earlier filter.
            this.IsMatch = true;
            foreach (UtilityControl controlItem in this.Utilities)
            {
                controlItem.IsMatch = true;
            }
        }
	}
}
