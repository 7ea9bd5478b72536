/*
 * Adds a Type to a provided key and gives value equality over Name, Type and Absolute, with
 * hashing kept consistent with that.
 */
using System;

namespace RaltaRix.Design
{
	public class ProvidesSmartKeyAttribute : ProvidesKeyAttribute
	{
		private Type mType;

		public ProvidesSmartKeyAttribute(string name, Type type) : this(name, type, false)
		{
		}

		public ProvidesSmartKeyAttribute(string name, Type type, bool absolute) : this(name, type, absolute, false)
		{
		}

		public ProvidesSmartKeyAttribute(string name, Type type, bool absolute, bool clonesFireEvents) : base(name, absolute, clonesFireEvents)
		{
			mType = type;
		}

		public Type Type
		{
			get { return mType;	}
		}

		/// <summary>
		/// ClonesFireEvents is not compared directly. Only the type check, Name, Type and Absolute
		/// are tested before base.Equals decides.
		/// </summary>
		public override bool Equals(object obj)
		{
			ProvidesSmartKeyAttribute other = obj as ProvidesSmartKeyAttribute;
			if (other == null)
				return false;

			if (this.Name != other.Name)
				return false;

			if (this.Type != other.Type)
				return false;

			if (this.Absolute != other.Absolute)
				return false;

			return base.Equals(obj);
		}

		/// <summary>
		/// Hashes only Name, which equal instances must share. For example, two attributes named
		/// "X" with different Types hash alike but are unequal. A null Name falls back to the base
		/// hash.
		/// </summary>
		public override int GetHashCode()
		{
			if (this.Name != null)
				return this.Name.GetHashCode();

			return base.GetHashCode();
		}
	}
}
