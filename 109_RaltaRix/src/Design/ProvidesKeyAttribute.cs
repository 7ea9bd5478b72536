/*
 * Repeatable class attribute declaring a named key, with Absolute and ClonesFireEvents flags.
 * Instances order by Name through CompareTo.
 */
using System;
using Torrovio.Exceptions;

namespace RaltaRix.Design
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=true)]
	public class ProvidesKeyAttribute : Attribute, System.IComparable
	{
		public ProvidesKeyAttribute(string name)
			: this(name, false)
		{
		}

		/// <summary>
		/// ClonesFireEvents stays false here. Only the three-argument constructor sets it.
		/// </summary>
		public ProvidesKeyAttribute(string name, bool absolute)
		{
			Name = name;
			Absolute = absolute;
		}

		public ProvidesKeyAttribute(string name, bool absolute, bool clonesFireEvents)
		{
			Name = name;
			Absolute = absolute;
			ClonesFireEvents = clonesFireEvents;
		}

		/// <summary>
		/// Name alone has a public setter, so it can change after construction.
		/// </summary>
		public string Name { get; set; }

		public bool Absolute { get; private set; }

		public bool ClonesFireEvents { get; private set; }

		public override string ToString()
		{ return this.Name; }

		#region IComparable Members

		/// <summary>
		/// Any argument that is not a ProvidesKeyAttribute, null included, returns -1. Names
		/// compare with string.Compare, where a null Name sorts before any string.
		/// </summary>
		public virtual int CompareTo(object obj)
		{
			if(!(obj is ProvidesKeyAttribute))
				return -1;

			return string.Compare(this.Name, ((ProvidesKeyAttribute)obj).Name);
		}

		#endregion
	} //class
} //ns
