using Torrovio.Core.Shared.ViewModels;
using System;
using System.Diagnostics;

namespace Torrovio.Studio.Models
{
	/// <summary>Represents a recent workspace item.</summary>
	[DebuggerDisplay("{Location,nq}")]
	public class RecentWorkspaceItemModel : ModelBindableBase
	{
		private string mProjectName;
		private string mLocation;
		/// <summary>
		/// Holds DateTime.MinValue until a time is assigned.
		/// </summary>
		private DateTime mLastOpenedTime;

		/// <summary>
		/// Gets or sets the name of the workspace project.
		/// </summary>
		/// <value>The project name.</value>
		public string ProjectName
		{
			get
			{
				return mProjectName;
			}
			set
			{
				mProjectName = value;
				// Every assignment raises PropertyChanged, even when the value is unchanged. The
				// same holds for the other two properties.
				RaisePropertyChanged(nameof(ProjectName));
			}
		}

		/// <summary>
		/// Gets or sets the time the project was last opened 
		/// </summary>
		/// <value>The time of last opening</value>
		public DateTime LastOpenedTime
		{
			get
			{
				return mLastOpenedTime;
			}
			set
			{
				mLastOpenedTime = value;
				RaisePropertyChanged(nameof(LastOpenedTime));
			}
		}
		/// <summary>
		/// Gets or sets the location.
		/// </summary>
		/// <value>The location.</value>
		public string Location
		{
			get
			{
				return mLocation;
			}
			set
			{
				mLocation = value;
				RaisePropertyChanged(nameof(Location));
			}
		}
	}
}
