using System.ComponentModel;

namespace RaltaRix.Design
{
	public partial class ComponentIdentity
	{
		/// <summary>
		/// The unique id of <paramref name="comp"/>: its UniqueId extended property, or
		/// <see cref="Empty"/> when it has none.
		/// </summary>
		public static ComponentIdentity GetUniqueId(IComponent comp)
		{
			return ExtendedProperty.GetUniqueId(comp);
		}
	}
}
