/*
 * Service that decides, for each automator, whether that automator's errors should be suppressed.
 */
namespace RaltaRix.Automation
{
	public interface IAutomationBehaviorService
	{
		bool ShouldSuppressErrors(IAutomator automator);
	}

}
