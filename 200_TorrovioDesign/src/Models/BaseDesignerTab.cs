/*
 * Base for designer tabs: Header and Visibility notify bindings when set, Initialized is a plain
 * flag, and derived tabs override DelayedInitialization and ShowProperties, which are both false
 * here.
 */
using System.Diagnostics;
using System.Windows;

using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Design.Models
{
	[DebuggerDisplay("{Header}, Visibility = {Visibility}")]
	public class BaseDesignerTab : BindableBase
	{
		private string mHeader;
		private Visibility mVisibility;

		public string Header
		{
			get { return mHeader; }
			set
			{
				mHeader = value;
				RaisePropertyChanged(nameof(Header));
			}
		}

		public Visibility Visibility
		{
			get { return mVisibility; }
			set
			{
				mVisibility = value;
				RaisePropertyChanged(nameof(Visibility));
			}
		}

		/// <summary>
		/// Unlike Header and Visibility, this property raises no change notification.
		/// </summary>
		public bool Initialized { get; set; }

		public virtual bool DelayedInitialization
		{
			get
			{
				return false;
			}
		}

		public virtual bool ShowProperties
		{
			get
			{ 
				return false; 
			}
		}
	}
}
