/*
 * Gets and sets dynamic properties by name within one execution's context.
 */
namespace RaltaRix.Automation
{
	public interface IExtendedDynamicPropertyHandler
	{
		object GetPropertyValue(string propertyName, ExecutionEventArgs executionArgs);
		void SetPropertyValue(string propertyName, object newValue, ExecutionEventArgs executionArgs);
	}
}
