/*
 * Compares ResourceType values by plain equality and hashes them by their integer value; the
 * private constructor makes the shared Default instance the only one.
 */
using System.Collections.Generic;


namespace RaltaRix.Services
{
	/// <summary>
	/// Provides a strongly typed object comparer for ResourceType.
	/// </summary>
	public class ResourceTypeComparer : IEqualityComparer<ResourceType>
	{
		private ResourceTypeComparer()
		{
		}
		
		public static readonly ResourceTypeComparer Default = new ResourceTypeComparer();
		
		public bool Equals(ResourceType x, ResourceType y)
		{
			return x == y;
		}
		
		public int GetHashCode(ResourceType obj)
		{
			return (int)obj;
		}
	}
}
