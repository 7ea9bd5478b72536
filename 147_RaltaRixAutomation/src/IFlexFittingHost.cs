/*
 * Host whose fittings can be removed in batches or added one at a time.
 */
namespace RaltaRix.Automation
{
	public interface IFlexFittingHost
	{
		void RemoveFittings(BaseFitting[] fittings);

		void AddFitting();
	}

}
