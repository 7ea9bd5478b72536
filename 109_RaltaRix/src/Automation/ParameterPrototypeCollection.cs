/*
 * Holds ParameterPrototype items in list order alongside a Hashtable index keyed by Position,
 * which GetForPosition reads for MethodSignature.Matches. ChildMemberCastInfo pairs a member name
 * with a cast type name.
 */
using System;
using System.Collections;

namespace RaltaRix.Automation
{
	public class ChildMemberCastInfo
  {
    public string MemberName { get; set; }
    public string CastTypeName { get; set; }
  }

	public class ParameterPrototypeCollection : Collection
	{
		public ParameterPrototype this[ int index ]
		{
			get
			{
				// Out-of-range reads return null rather than throwing.
				if ( index < 0 || index >= List.Count )
					return null;

				return List[ index ] as ParameterPrototype;
			}
			set
			{
				ParameterPrototype old = List[ index ] as ParameterPrototype;
				List[ index ] = value;
				if ( old != null )
					mPrototypeFromPosition.Remove( old.Position );
				mPrototypeFromPosition[ value.Position ] = value;
			}
		}

		protected override void OnClear()
		{
			mPrototypeFromPosition.Clear();
			base.OnClear();
		}

		public int Add( ParameterPrototype prototype )
		{
			return List.Add( prototype );
		}

		protected override void OnInsert(int index, object value)
		{
			if(!(value is ParameterPrototype))
				throw new InvalidCastException("Can only add items of type ParameterPrototype.");

			ParameterPrototype prototype = (ParameterPrototype) value;
			// Hashtable.Add throws on a duplicate key, so two prototypes with the same Position
			// cannot both be added.
			mPrototypeFromPosition.Add(prototype.Position, prototype);
			base.OnInsert (index, value);
		}

		public void Remove( int index )
		{
			ParameterPrototype prototype = (ParameterPrototype) List[index];
			mPrototypeFromPosition.Remove(prototype.Position);
			List.RemoveAt( index );
		}

		public void Remove( ParameterPrototype prototype )
		{
			mPrototypeFromPosition.Remove(prototype.Position);
			List.Remove( prototype );
		}

		public int IndexOf( ParameterPrototype prototype )
		{
			return List.IndexOf( prototype );
		}

		public int Length
		{
			get
			{
				return List.Count;
			}
		}

		/// <summary>
		/// Hashtable returns null for a missing key, so an unknown position gives null. The index
		/// uses Position as it was at insertion, so changing Position afterwards leaves the
		/// prototype under the old key.
		/// </summary>
		public ParameterPrototype GetForPosition( int position )
		{
			return mPrototypeFromPosition[position] as ParameterPrototype;
		}

   private Hashtable mPrototypeFromPosition = new Hashtable();
	}
}
