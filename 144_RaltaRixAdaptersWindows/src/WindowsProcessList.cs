using System.Collections;

namespace RaltaRix.Adapters.Windows;

/// <summary>
/// The list of processes an adapter hooks, also found by process id.
/// </summary>
public class WindowsProcessList : IList
{
	/// <summary> The process at the specified index. </summary>
	public IWindowsProcess this[int index]
	{
		get { return (IWindowsProcess)mItems![index]!; }
		set
		{
			var item = (IWindowsProcess)mItems![index]!;
			if (!ReferenceEquals(item, value))
			{
				if (item != null)
				{
					mItems.Remove(item);
					mItemsByKey.Remove(item.Pid);
				}
				mItems.Insert(index, value);
				mItemsByKey.Add(value.Pid, value);
			}
		}
	}

	/// <summary> The process with the specified Handle </summary>
	public IWindowsProcess? GetByPid(int pid)
	{
		if (mItemsByKey.ContainsKey(pid))
			return mItemsByKey[pid];

		return null;
	}

	/// <summary> Insert a process at the specified index. </summary>
	/// <param name="index">An index in the collection where the item is to be inserted.</param>
	/// <param name="item">A item to insert into the collection.</param>
	/// <exclude/>
	public void Insert(int index, IWindowsProcess item)
	{
		if (mItems.Contains(item))
		{
			if (mItems.IndexOf(item) < index)
				index--;

			mItems.Remove(item);
			mItems.Insert(index, item);
			return;
		}

		mItems.Insert(index, item);
		mItemsByKey.Add(item.Pid, item);
	}

	/// <summary> Returns true if this collection contains the specified item, otherwise false. </summary>
	public bool Contains(IWindowsProcess item)
	{
		return mItems.Contains(item);
	}

	/// <summary>
	///  Returns true if this collection contains an item with the specified process id, otherwise false.
	/// </summary>
	public bool Contains(int pid)
	{
		return mItemsByKey.ContainsKey(pid);
	}

	/// <summary> Removes the specified process from the collection. </summary>
	public void Remove(IWindowsProcess item)
	{
		if (mItems.Contains(item))
		{
			mItems.Remove(item);
			mItemsByKey.Remove(item.Pid);
		}
	}

	/// <summary> Removes the process with the specified process id from the collection. </summary>
	public void Remove(int pid)
	{
		IWindowsProcess? item = GetByPid(pid);
		if (item != null)
			Remove(item);
	}

	/// <summary> Removes the process at the specified index. </summary>
	public void RemoveAt(int index)
	{
		var item = this[index];
		if (item != null)
			Remove(item);
	}

	/// <summary> Returns the index of the specified item in the collection. </summary>
	public int IndexOf(IWindowsProcess item)
	{
		return mItems.IndexOf(item);
	}

	/// <summary>
	/// Adds the item to the collection if it doesnt already exist and returns the index.
	/// </summary>
	/// <param name="item">The item to add.</param>
	/// <returns>The index of the item in the collection.</returns>
	public int Add(IWindowsProcess item)
	{
		if (!mItems.Contains(item))
		{
			mItems.Add(item);
			mItemsByKey.Add(item.Pid, item);

			return mItems.IndexOf(item);
		}

		return mItems.IndexOf(item);
	}

	#region IList Members

	/// <summary>
	/// Returns false.
	/// </summary>
	public bool IsReadOnly
	{
		get { return mItems.IsReadOnly; }
	}

	object? IList.this[int index]
	{
		get { return mItems![index]; }
		set { mItems![index] = (IWindowsProcess)value!; }
	}

	void IList.Insert(int index, object? value)
	{
		Insert(index, (IWindowsProcess)value!);
	}

	void IList.Remove(object? value)
	{
		Remove((IWindowsProcess)value!);
	}

	bool IList.Contains(object? value)
	{
		return Contains((IWindowsProcess)value!);
	}

	/// <summary>
	/// Clear the list of items.
	/// </summary>
	public void Clear()
	{
		mItems.Clear();
		mItemsByKey.Clear();
	}

	int IList.IndexOf(object? value)
	{
		return IndexOf((IWindowsProcess)value!);
	}

	int IList.Add(object? value)
	{
		return Add((IWindowsProcess)value!);
	}

	/// <summary>
	/// Whether the collection has a fixed size.
	/// </summary>
	public bool IsFixedSize
	{
		get { return mItems!.IsFixedSize; }
	}
	#endregion

	#region ICollection Members

	/// <summary>
	/// Whether access to the collection is synchronized.
	/// </summary>
	public bool IsSynchronized
	{
		get { return mItems!.IsSynchronized; }
	}

	/// <summary>
	/// The number of items in the collection.
	/// </summary>
	public int Count
	{
		get { return mItems.Count; }
	}

	/// <summary>
	/// Copies the items to an array, starting at the specified index.
	/// </summary>
	public void CopyTo(Array array, int index)
	{
		mItems.CopyTo(array, index);
	}

	/// <summary>
	/// The object used to synchronize access to the collection.
	/// </summary>
	public object SyncRoot
	{
		get { return mItems.SyncRoot; }
	}
	#endregion

	#region IEnumerable Members

	/// <summary>
	/// Get the enumerator for this list.
	/// </summary>
	/// <returns>The enumerator for this list.</returns>
	public IEnumerator GetEnumerator()
	{
		return mItems.GetEnumerator()!;
	}

	#endregion

	private readonly Dictionary<int, IWindowsProcess> mItemsByKey = [];
	private readonly ArrayList mItems = [];
}
