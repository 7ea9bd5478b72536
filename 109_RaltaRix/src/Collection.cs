/*
 * Non-generic list that exposes CollectionBase's Capacity publicly while hiding it from designer
 * serialization; it adds no storage or behaviour of its own.
 */
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;

namespace RaltaRix
{
	[DebuggerDisplay("Count = {Count}")]
	public class Collection : CollectionBase
	{		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Capacity
		{
			get
			{
				return base.Capacity;
			}
			set
			{
				base.Capacity = value;
			}
		}

		#region Constructor
        public Collection() 
        {  
        }
		#endregion Constructor


    }
}
