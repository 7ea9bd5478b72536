/*
 * Holds MemberPrototype objects in the base class's List, with typed add, remove, index and copy
 * helpers; one constructor builds a prototype for each MemberInfo it is given.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RaltaRix.Design;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Collection of member prototypes
	/// </summary>
	[ExtendedMetadata(true)]
	public class MemberPrototypeCollection : Collection
	{
		public MemberPrototypeCollection()
		{
		}

		public MemberPrototypeCollection(IEnumerable<MemberInfo> members)
		{
			foreach (MemberInfo mi in members)
			{
				MemberPrototype proto = new MemberPrototype(mi);
				this.Add(proto);
			}
		}

		/// <summary>
		/// Gets or sets the member prototype at the specified index
		/// </summary>
		public MemberPrototype this[int index]
		{
			get
			{
				// Out-of-range reads return null instead of throwing, while the setter passes the
				// index straight to List.
				if (index < 0 || index >= List.Count)
				{
					return null;
				}

				return List[index] as MemberPrototype;
			}
			set
			{
				List[index] = value;
			}
		}

		public int Length
		{
			get { return List.Count; }
		}

		/// <summary>
		/// Removes the prototype for the given member info
		/// </summary>
		/// <param name="memberInfo"></param>
		public void Remove(MemberInfo memberInfo)
		{
			MemberPrototype mp = null;
			// Removes only the first prototype whose name, member kind and, for methods, signature
			// match; if none match, nothing changes.
			foreach (MemberPrototype proto in this)
			{
				if (proto.Matches(memberInfo, true))
				{
					mp = proto;
					break;
				}
			}

			if (mp != null)
			{
				this.Remove(mp);
			}
		}

		public void Add(MemberPrototype prototype)
		{
			List.Add(prototype);
		}

		public void Remove(int index)
		{
			List.RemoveAt(index);
		}

		public void Remove(MemberPrototype prototype)
		{
			List.Remove(prototype);
		}

		public int IndexOf(MemberPrototype prototype)
		{
			return List.IndexOf(prototype);
		}

		public IEnumerable<MemberPrototype> ToList()
		{
			// Copies the references into a new array, so adding or removing prototypes afterwards
			// does not change the returned sequence.
			MemberPrototype[] protoRay = new MemberPrototype[this.List.Count];
			List.CopyTo(protoRay, 0);
			return protoRay;
		}
	}
}
