/*
 * Flags whether a property takes part in CodeDom serialization, and offers shared Yes and No
 * instances.
 */
using System;
namespace RaltaRix.Serialization.CodeDom
{
	[Serializable]
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class CodeDomSerializableAttribute : Attribute
	{
		public readonly bool Serializable;

		public static readonly CodeDomSerializableAttribute Yes;
		public static readonly CodeDomSerializableAttribute No;

		static CodeDomSerializableAttribute()
		{
			Yes = new CodeDomSerializableAttribute(true);
			No = new CodeDomSerializableAttribute(false);
		}

		public CodeDomSerializableAttribute(bool serializable)
		{
			this.Serializable = serializable;
		}

		/// <summary>
		/// Equality compares only the flag, so an attribute collection lookup for No matches any
		/// instance created with false. GetHashCode follows the same flag so the two stay
		/// consistent.
		/// </summary>
		public override bool Equals(object value)
		{
			bool result;
			if (this == value)
			{
				result = true;
			}
			else
			{
				CodeDomSerializableAttribute codeDomSerializableAttribute = value as CodeDomSerializableAttribute;
				if (codeDomSerializableAttribute != null)
				{
					result = (codeDomSerializableAttribute.Serializable == this.Serializable);
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		public override int GetHashCode()
		{
			return this.Serializable.GetHashCode();
		}
	}
}
