/*
 * Extends the asset item with publish details; only IsCurrent raises a change notification when
 * set.
 */
using System;

namespace Torrovio.Deployment.Design.Models;

public class AssetVersionItemModel : AssetItemModel
{
	public DateTime PublishedOn { get; set; }

	public string PublishedBy { get; set; }

	public bool IsCurrent
	{
		get
		{
			return mIsCurrent;
		}
		set
		{
			mIsCurrent = value;
			RaisePropertyChanged("IsCurrent");
		}
	}

	private bool mIsCurrent;
}
