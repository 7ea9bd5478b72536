/*
 * Bindable stage of a deployment. Status and StageText raise PropertyChanged with their own names
 * on every set, even when the value is unchanged.
 */
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Deployment.Design.Models;

public class DeploymentStageModel : ModelBindableBase
{
	public DeploymentStageStatus Status
	{
		get
		{
			return mStatus;
		}
		set
		{
			mStatus = value;
			RaisePropertyChanged("Status");
		}
	}

	public string StageText
	{
		get
		{
			return mStageText;
		}
		set
		{
			mStageText = value;
			RaisePropertyChanged("StageText");
		}
	}

	private DeploymentStageStatus mStatus;

	private string mStageText;
}
