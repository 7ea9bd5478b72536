/*
 * Handler signature for IFittingProvider.FittingRenamed, receiving FittingRenameEventArgs.
 */
namespace RaltaRix.Automation
{
	public delegate void FittingRenameEventHandler(object sender, FittingRenameEventArgs e);

}
