/*
 * Keeps window factory configurations in insertion order in an ArrayList while a case-insensitive
 * Hashtable maps each ModuleName to its entry, so items can be reached by position or by module
 * name. Every mutating member updates both stores together; membership by item is tested on the
 * list, by name on the table. The object-typed IList members only cast and forward, so an argument
 * of another type throws InvalidCastException.
 */
using System.Collections;
using System.Collections.Specialized;

namespace RaltaRix.Adapters.Windows;

public class WindowFactoryConfigurationList : IList
{
	private ArrayList mList = new ArrayList();
	private Hashtable mHash = CollectionsUtil.CreateCaseInsensitiveHashtable();

	#region IList Members

	public IWindowFactoryConfiguration this[int index]
	{
		get => (IWindowFactoryConfiguration)mList[index];
		// Replacing keeps the position: with [A,B,C], setting index 1 to X removes B from both
		// stores, leaving [A,C], then inserts X at 1, giving [A,X,C]; assigning the item already
		// there does nothing.
		set
		{
			var item = mList[index] as IWindowFactoryConfiguration;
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
	/// Lookup ignores case and yields null when no entry has that module name.
	/// </summary>
	public IWindowFactoryConfiguration this[string module] => mHash[module] as IWindowFactoryConfiguration;

	/// <summary>
	/// An item already present is moved, not added, and the table is untouched; when it sits before
	/// the target, removing it shifts later items left, so the index drops by one: in [A,B,C,D],
	/// Insert(3, B) gives [A,C,B,D].
	/// </summary>
	public void Insert(int index, IWindowFactoryConfiguration factory)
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

	public bool Contains(IWindowFactoryConfiguration factory) => mList.Contains(factory);

	public bool Contains(string module) => mHash.Contains(module);

	public void Remove(string module)
	{
		if (Contains(module))
			Remove(this[module]);
	}

	public void Remove(IWindowFactoryConfiguration factory)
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
		if (factory != null) Remove(factory);
	}

	public int IndexOf(IWindowFactoryConfiguration factory) => mList.IndexOf(factory);

	/// <summary>
	/// A duplicate item is not added twice; its current index is returned instead.
	/// </summary>
	public int Add(IWindowFactoryConfiguration factory)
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
		set => this[index] = (IWindowFactoryConfiguration)value;
	}

	void System.Collections.IList.Insert(int index, object value)
	{
		Insert(index, (IWindowFactoryConfiguration)value);
	}

	void System.Collections.IList.Remove(object value)
	{
		Remove((IWindowFactoryConfiguration)value);
	}

	bool System.Collections.IList.Contains(object value) => Contains((IWindowFactoryConfiguration)value);

	public void Clear()
	{
		mList.Clear();
		mHash.Clear();
	}

	int System.Collections.IList.IndexOf(object value) => IndexOf((IWindowFactoryConfiguration)value);

	int System.Collections.IList.Add(object value) => Add((IWindowFactoryConfiguration)value);

	public bool IsFixedSize => mList.IsFixedSize;

	#endregion

	#region ICollection Members

	public bool IsSynchronized => mList.IsSynchronized;

	public int Count => mList.Count;

	public void CopyTo(System.Array array, int index) => mList.CopyTo(array, index);

	public object SyncRoot => mList.SyncRoot;

	#endregion

	#region IEnumerable Members

	public System.Collections.IEnumerator GetEnumerator() => mList.GetEnumerator();

	#endregion
}
