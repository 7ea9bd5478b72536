/*
 * Asks the user, through the message service, whether the project at ProjectPath should be
 * upgraded, and maps the answer to Yes or No. It never checks versions and never proposes a new
 * location.
 */
using System.IO;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Upgrade.Upgraders.Confirmer
{
	/// <summary>
	/// Handles the confirming by default.
	/// </summary>
	[Service(typeof(IDefaultUpgradeConfirmer))]
	[UpgraderOrder(100)]
	public class DefaultUpgradeConfirmer : BaseUpgradeConfirmer, IDefaultUpgradeConfirmer
	{
		private readonly IMessageService mMessageService;

		/// <summary>
		/// Initializes a new instance of the <see cref="DefaultUpgradeConfirmer" /> class
		/// </summary>
		/// <param name="messageService">The message service.</param>
		public DefaultUpgradeConfirmer(IMessageService messageService)
		{
			mMessageService = messageService;
		}

		/// <summary>
		/// Determines whether the target should be upgraded.
		/// </summary>
		/// <param name="newPath">File path of new project location.</param>
		/// <returns>If <c>true</> the target should be upgraded.</returns>
		public override ConfirmerResult ShouldUpgrade(out string newPath)
		{
			// newPath stays null on both outcomes, so the project keeps its current location.
			newPath = null;
			// Only the file name without folder or extension is shown, so a project path ending in
			// Demo.proj appears as 'Demo'.
			var confirmationResult = mMessageService.ShowMessageConfirmation("'" + Path.GetFileNameWithoutExtension(ProjectPath) + "' must be upgraded first.\r\n\r\nDo you want to continue?");
			if (!confirmationResult)
			{
				return ConfirmerResult.No;
			}

			return ConfirmerResult.Yes;
		}
	}
}
