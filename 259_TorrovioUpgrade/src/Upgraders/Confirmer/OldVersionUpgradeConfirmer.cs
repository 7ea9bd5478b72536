/*
 * Decides whether an older project should be upgraded. Projects whose major version is at least
 * the product's major version get NA. Others go through a yes/no message and then the
 * OldProjectUpgradeWindow dialog, which supplies the final decision and a project path. Both steps
 * must be confirmed for a Yes result.
 */
using System.IO;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Upgrade.UI.Windows;

namespace Torrovio.Upgrade.Upgraders.Confirmer
{
	/// <summary>
	/// Handles the checking of whether the old version upgrade should occur.
	/// </summary>
	[Service(typeof(IOldVersionUpgradeConfirmer))]
	[UpgraderOrder(1)]
	public class OldVersionUpgradeConfirmer : BaseUpgradeConfirmer, IOldVersionUpgradeConfirmer
	{
		private readonly IMessageService mMessageService;
		private readonly IDialogService mDialogService;
		private readonly IApplicationInformation mApplicationInformation;

		/// <summary>
		/// Initializes a new instance of the <see cref="OldVersionUpgradeConfirmer" /> class
		/// </summary>
		/// <param name="messageService">The message service.</param>
		/// <param name="dialogService">The dialogue service.</param>
		/// <param name="applicationInformation">The application information.</param>
		public OldVersionUpgradeConfirmer(IMessageService messageService, IDialogService dialogService, IApplicationInformation applicationInformation)
		{
			mMessageService = messageService;
			mDialogService = dialogService;
			mApplicationInformation = applicationInformation;
		}

		/// <summary>
		/// Determines whether the target should be upgraded.
		/// </summary>
		/// <param name="newPath">File path of new project location.</param>
		/// <returns>If <c>true</> the target should be upgraded.</returns>
		public override ConfirmerResult ShouldUpgrade(out string newPath)
		{
			newPath = null;
			// A null ProjectVersion counts as older. Only major numbers are compared, so a 24.x
			// project under a 25.x product is asked about, while 25.x under 25.y returns NA.
			if (ProjectVersion != null && ProjectVersion.Major >= ProductVersion.Major)
			{
				return ConfirmerResult.NA;
			}
			var confirmationResult =
				mMessageService.ShowMessageConfirmation(
					$"'{Path.GetFileNameWithoutExtension(ProjectPath)}' was developed with an earlier version of {mApplicationInformation.ProductName} and needs to be upgraded.\r\n\r\nDo you want to continue?");

			if (!confirmationResult)
			{
				return ConfirmerResult.No;
			}

			// The dialog is opened with the current project path and only runs after the first
			// confirmation.
			var result = mDialogService.ShowDialog<OldProjectUpgradeWindow, OldProjectUpgradeDialogResult>(ProjectPath);

			// newPath takes the dialog's path before the confirmation check, so it is set even
			// when the result is No.
			newPath = result.ProjectPath;

			if (!result.UpgradeConfirmed)
			{
				return ConfirmerResult.No;
			}

			return ConfirmerResult.Yes;
		}
	}
}
