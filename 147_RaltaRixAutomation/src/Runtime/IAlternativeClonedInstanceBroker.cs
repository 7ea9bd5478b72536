namespace RaltaRix.Automation.Runtime
{
	/// <summary>
	/// Marks the cloned instance broker a container hands on as the one other brokers fall back to
	/// (ClonedInstanceBroker.Initialize takes it as its alternate broker).
	/// </summary>
	public interface IAlternativeClonedInstanceBroker
	{
	}
}
