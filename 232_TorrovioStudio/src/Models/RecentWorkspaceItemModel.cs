/*
 * A bindable record of one recently opened workspace: its project name, location and last opened
 * time. Each setter stores the new value and then raises a change notification for that property,
 * so bound lists refresh; the debugger display shows the location.
 */
using System;
using System.Diagnostics;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Studio.Models
{
    /// <summary>
    /// Recent workspace item model
    /// </summary>
    [DebuggerDisplay("{Location,nq}")]
    public class RecentWorkspaceItemModel : ModelBindableBase
    {
        private string mProjectName;
        private string mLocation;
        private DateTime mLastOpenedTime;

        /// <summary>
        /// Project name
        /// </summary>
        public string ProjectName
        {
            get
            {
                return mProjectName;
            }

            set
            {
                // The notification is raised on every set, even when the new value equals the old
                // one.
                mProjectName = value;

                // raise property only 
                RaisePropertyChanged(nameof(ProjectName));
            }
        }

        /// <summary>
        /// Last opened time
        /// </summary>
        public DateTime LastOpenedTime
        {
            get
            {
                return mLastOpenedTime;
            }

            set
            {
                // Bound views that sort or show recent projects by time refresh from this
                // notification.
                mLastOpenedTime = value;

                // raise property only 
                RaisePropertyChanged(nameof(LastOpenedTime));
            }
        }

        /// <summary>
        /// Location
        /// </summary>
        public string Location
        {
            get
            {
                return mLocation;
            }

            set
            {
                // The location is what the debugger display shows for this item.
                mLocation = value;

                // raise property only 
                RaisePropertyChanged(nameof(Location));
            }
        }
    }
}
