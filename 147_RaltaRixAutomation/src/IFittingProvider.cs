/*
 * Supplies header and body fittings, signals changes and renames, and has a hook called after a
 * container add.
 */
namespace RaltaRix.Automation
{
	public interface IFittingProvider
	{
		FittingCollection HeaderFittings { get; }
		FittingCollection BodyFittings { get; }

		event System.EventHandler FittingsChanged;
		event FittingRenameEventHandler FittingRenamed;

		void PostContainerAdd();
	}


}
