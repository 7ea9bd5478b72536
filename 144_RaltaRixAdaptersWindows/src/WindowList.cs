using System.Collections;

namespace RaltaRix.Adapters.Windows;

/// <summary>
/// The list of windows of a process or adapter, also found by HWND.
/// </summary>
public class WindowList : IList
{
	/// <summary> The window at the specified index. </summary>
	public IWindow this[int index]
	{
		get { return (IWindow)mItems![index]!; }
		set
		{
			var item = (IWindow)mItems![index]!;
			if (!ReferenceEquals(item, value))
			{
				if (item != null)
				{
					mItems.Remove(item);
					mItemsByKey.Remove(item.Handle);
				}
				mItems.Insert(index, value);
				mItemsByKey.Add(value.Handle, value);
			}
		}
	}

	/// <summary> The window with the specified Handle </summary>
	public IWindow? GetWindowByHandle(IntPtr hwnd)
	{
		if (mItemsByKey.ContainsKey(hwnd))
			return mItemsByKey[hwnd];

		return null;
	}

	/// <summary> Insert a window at the specified index. </summary>
	/// <param name="index">An index in the collection where the item is to be inserted.</param>
	/// <param name="item">A item to insert into the collection.</param>
	/// <exclude/>
	public void Insert(int index, IWindow item)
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
		mItemsByKey.Add(item.Handle, item);
	}

	/// <summary> Returns true if this collection contains the specified item, otherwise false. </summary>
	public bool Contains(IWindow item)
	{
		return mItems.Contains(item);
	}

	/// <summary>
	///  Returns true if this collection contains an item with the specified HWND, otherwise false.
	/// </summary>
	public bool Contains(IntPtr hwnd)
	{
		return mItemsByKey.ContainsKey(hwnd);
	}

	/// <summary> Removes the specified window from the collection. </summary>
	public void Remove(IWindow item)
	{
		if (mItems.Contains(item))
		{
			mItems.Remove(item);
			mItemsByKey.Remove(item.Handle);
		}
	}

	/// <summary> Removes the window with the specified HWND from the collection. </summary>
	public void Remove(IntPtr hwnd)
	{
		IWindow? item = GetWindowByHandle(hwnd);
		if (item != null)
			Remove(item);
	}

	/// <summary> Removes the window at the specified index. </summary>
	public void RemoveAt(int index)
	{
		var item = this[index];
		if (item != null)
			Remove(item);
	}

	/// <summary> Returns the index of the specified item in the collection. </summary>
	public int IndexOf(IWindow item)
	{
		return mItems.IndexOf(item);
	}

	/// <summary>
	/// Adds the item to the collection if it doesnt already exist and returns the index.
	/// </summary>
	/// <param name="item">The item to add.</param>
	/// <returns>The index of the item in the collection.</returns>
	public int Add(IWindow item)
	{
		if (!mItems.Contains(item))
		{
			mItems.Add(item);
			mItemsByKey.Add(item.Handle, item);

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
		set { mItems![index] = (IWindow)value!; }
	}

	void IList.Insert(int index, object? value)
	{
		Insert(index, (IWindow)value!);
	}

	void IList.Remove(object? value)
	{
		Remove((IWindow)value!);
	}

	bool IList.Contains(object? value)
	{
		return Contains((IWindow)value!);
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
		return IndexOf((IWindow)value!);
	}

	int IList.Add(object? value)
	{
		return Add((IWindow)value!);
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

	private readonly Dictionary<IntPtr, IWindow> mItemsByKey = [];
	private readonly ArrayList mItems = [];
}
