/*
 * Marks a class as a secure data store, with a required name and a store type; it can appear at
 * most once per class, is not inherited by subclasses, and Default is set as a named argument.
 */
using System;

namespace RaltaRix.Security
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public class SecureDataStoreAttribute : Attribute
	{
		public SecureDataStoreAttribute(string name, DataStoreType scope)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			Name = name; this.Scope = scope;
		}

		public string Name { get; private set; }
		public DataStoreType Scope { get; private set; }
		public bool Default { get; set; }
	}
}
