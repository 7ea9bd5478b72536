/*
 * Pairs an object instance with the name of one of its properties.
 */
namespace RaltaRix.Automation
{
	public interface IPropertyNameProvider
	{
		/// <summary>
		/// Represents the property name.
		/// </summary>
		string PropertyName { get; }
		/// <summary>
		/// Represents the instance with the property.
		/// </summary>
		object Instance { get; }
	}
}
