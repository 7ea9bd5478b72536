namespace RaltaRix.Adapters
{
	/// <summary>
	/// Marks a target that groups the targets under it into one logical unit (a form, a document,
	/// a tool bar); Target.LogicalContainer returns the nearest such ancestor.
	/// </summary>
	public interface ILogicalContainer
	{
	}
}
