/*
 * A collection readable by integer index; the indexer is get-only and declared new.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RaltaRix.Adapters
{
	public interface IIndexedCollection : ICollection
	{
		new Object this[int index]
		{
			get;
		}
	}
}
