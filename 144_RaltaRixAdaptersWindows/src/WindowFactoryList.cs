/*
 * Orders window factories in an ArrayList and indexes them by ModuleName in a Hashtable that
 * compares keys without regard to case, giving access by position and by module name. Add, Insert,
 * Remove, Clear and the indexer setter each change the list and the table in step. Non-generic
 * IList calls cast their object argument to IWindowFactory and reuse the typed members.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace RaltaRix.Adapters.Windows;

/// <summary>
/// Strongly-typed collection of windows factories
/// </summary>
public class WindowFactoryList : IList
{
	private ArrayList mList = new ArrayList();
	private Hashtable mHash = CollectionsUtil.CreateCaseInsensitiveHashtable();

	#region IList Members

	public IWindowFactory this[int index]
	{
		get => (IWindowFactory)mList[index];
		// The old factory leaves both stores and the new one is inserted at the same index, so its
		// neighbours keep their order; a value equal to the current one leaves everything as is.
		set
		{
			var item = mList[index] as IWindowFactory;
			if (item != value)
			{
				if (item != null)
				{
					mList.Remove(item);
					mHash.Remove(item.ModuleName);
				}
				mList.Insert(index, value);
				mHash.Add(value.ModuleName, value);
			}
		}
	}

	/// <summary>
	/// Returns null for an unknown module name; the match is case-insensitive.
	/// </summary>
	public IWindowFactory this[string module] => mHash[module] as IWindowFactory;

	/// <summary>
	/// Moving an existing factory further down: with [A,B,C] and Insert(2, A), A sits at 0 &lt; 2,
	/// so the index becomes 1, removal leaves [B,C], and A lands at 1, giving [B,A,C].
	/// </summary>
	public void Insert(int index, IWindowFactory factory)
	{
		if (mList.Contains(factory))
		{
			if (mList.IndexOf(factory) < index)
				index--;
			mList.Remove(factory);
			mList.Insert(index, factory);
		}
		else
		{
			mList.Insert(index, factory);
			mHash.Add(factory.ModuleName, factory);
		}
	}

	public bool Contains(IWindowFactory factory) => mList.Contains(factory);

	public bool Contains(string module) => mHash.Contains(module);

	public void Remove(IWindowFactory factory)
	{
		if (mList.Contains(factory))
		{
			mList.Remove(factory);
			mHash.Remove(factory.ModuleName);
		}
	}

	public void RemoveAt(int index)
	{
		var factory = this[index];
		if (factory != null)
			Remove(factory);
	}

	public int IndexOf(IWindowFactory factory) => mList.IndexOf(factory);

	/// <summary>
	/// Returns the existing index when the factory is already listed, without touching the table.
	/// </summary>
	public int Add(IWindowFactory factory)
	{
		if (!mList.Contains(factory))
		{
			var result = mList.Add(factory);
			mHash.Add(factory.ModuleName, factory);
			return result;
		}
		return mList.IndexOf(factory);
	}

	public bool IsReadOnly => mList.IsReadOnly;

	object System.Collections.IList.this[int index]
	{
		get => mList[index];
		set => this[index] = (IWindowFactory)value;
	}

	void System.Collections.IList.Insert(int index, object value)
	{
		Insert(index, (IWindowFactory)value);
	}

	void System.Collections.IList.Remove(object value)
	{
		Remove((IWindowFactory)value);
	}

	bool System.Collections.IList.Contains(object value) => Contains((IWindowFactory)value);

	public void Clear()
	{
		mList.Clear();
		mHash.Clear();
	}

	int System.Collections.IList.IndexOf(object value) => IndexOf((IWindowFactory)value);

	int System.Collections.IList.Add(object value) => Add((IWindowFactory)value);

	public bool IsFixedSize => mList.IsFixedSize;

	#endregion

	#region ICollection Members

	public bool IsSynchronized => mList.IsSynchronized;

	public int Count => mList.Count;

	public void CopyTo(System.Array array, int index) => mList.CopyTo(array, index);

	public object SyncRoot => mList.SyncRoot;

	#endregion

	#region IEnumerable Members

	public IEnumerator GetEnumerator() => mList.GetEnumerator();

	#endregion
}
