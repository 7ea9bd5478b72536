/*
 * Keeps modules in an ordered ArrayList and in a dictionary keyed by handle, so lookups work both
 * by position and by module handle. The typed Add, Insert, Remove and Clear members update both
 * stores together. The non-generic Insert, Remove, Contains, IndexOf and Add cast their object
 * arguments to IWindowsModule and forward to the typed versions, so any other object type fails
 * with a cast exception. Adding a different module whose Handle is already in the dictionary
 * throws from Dictionary.Add.
 */
using System.Collections;

namespace RaltaRix.Adapters.Windows;

/// <summary>
/// The windows specific implementation of a module list.
/// </summary>
public class WindowsModuleList : IList
{
	/// <summary> The WindowsModule at the specified index. </summary>
	public IWindowsModule this[int index]
	{
		// An index out of range throws from the ArrayList.
		get { return (IWindowsModule)mModules![index]!; }
		set
		{
			var mod = (IWindowsModule)mModules![index]!;
			// Assigning the instance already stored at that slot changes nothing.
			if (!ReferenceEquals(mod, value))
			{
				if (mod != null)
				{
					// Removing the old module and then inserting at the same index puts the new
					// module in its slot. For example, setting [1] = D on [A, B, C] gives [A, D,
					// C].
					mModules.Remove(mod);
					mModulesByHandle.Remove(mod.Handle);
				}
				mModules.Insert(index, value);
				// Throws if another module already holds D's handle.
				mModulesByHandle.Add(value.Handle, value);
			}
		}
	}

	/// <summary> The WindowsModule with the specified Handle </summary>
	public IWindowsModule? GetByHandle(ulong handle)
	{
		// Returns null for an unknown handle rather than throwing.
		if (mModulesByHandle.ContainsKey(handle))
			return mModulesByHandle[handle];

		return null;
	}

	/// <summary> Insert a WindowsModule at the specified index. </summary>
	/// <param name="index">An index in the collection where the module is to be inserted.</param>
	/// <param name="module">A module to insert into the collection.</param>
	/// <exclude/>
	public void Insert(int index, IWindowsModule module)
	{
		// A module already present is moved, not duplicated. Its handle entry is unchanged, so the
		// dictionary is not touched.
		if (mModules.Contains(module))
		{
			// Removing the module first shifts later items down by one. Example: Insert(2, A) on
			// [A, B, C] lowers the index to 1, removal gives [B, C], and insertion gives [B, A,
			// C].
			if (mModules.IndexOf(module) < index)
				index--;

			mModules.Remove(module);
			mModules.Insert(index, module);
			return;
		}

		mModules.Insert(index, module);
		// A new module is recorded under its handle, which throws if that handle is already
		// present.
		mModulesByHandle.Add(module.Handle, module);
	}

	/// <summary> Returns true if this collection contains the specified module, otherwise false. </summary>
	public bool Contains(IWindowsModule module)
	{
		// Matches by list equality, not by handle.
		return mModules.Contains(module);
	}

	/// <summary>
	///  Returns true if this collection contains a module with the specified HMODULE, otherwise false.
	/// </summary>
	public bool Contains(ulong handle)
	{
		return mModulesByHandle.ContainsKey(handle);
	}

	/// <summary> Removes the specified WindowsModule from the collection. </summary>
	public void Remove(IWindowsModule module)
	{
		// The handle entry is removed only when the module was in the list, which keeps both
		// stores consistent.
		if (mModules.Contains(module))
		{
			mModules.Remove(module);
			mModulesByHandle.Remove(module.Handle);
		}
	}

	/// <summary> Removes the WindowsModule with the specified HMODULE from the collection. </summary>
	public void Remove(ulong handle)
	{
		// Resolves the handle through the dictionary, then removes the module from both stores.
		IWindowsModule? mod = GetByHandle(handle);
		if (mod != null)
			Remove(mod);
	}

	/// <summary> Removes the WindowsModule at the specified index. </summary>
	public void RemoveAt(int index)
	{
		// Goes through the typed indexer, so an invalid index throws before anything is removed.
		var mod = this[index];
		if (mod != null)
			Remove(mod);
	}

	/// <summary> Returns the index of the specified module in the collection. </summary>
	public int IndexOf(IWindowsModule module)
	{
		return mModules.IndexOf(module);
	}

	/// <summary>
	/// Adds the module to the collection if it doesnt already exist and returns the index.
	/// </summary>
	/// <param name="module">The module to add.</param>
	/// <returns>The index of the module in the collection.</returns>
	public int Add(IWindowsModule module)
	{
		// A module already present is not added again. Its current index is returned.
		if (!mModules.Contains(module))
		{
			mModules.Add(module);
			mModulesByHandle.Add(module.Handle, module);

			// A newly added module is appended, so this is Count - 1.
			return mModules.IndexOf(module);
		}

		return mModules.IndexOf(module);
	}

	#region IList Members

	/// <summary>
	/// Returns false.
	/// </summary>
	public bool IsReadOnly
	{
		get { return mModules.IsReadOnly; }
	}

	object? IList.this[int index]
	{
		// Reads directly from the list.
		get { return mModules![index]; }
		set { mModules![index] = (IWindowsModule)value!; }
	}

	void IList.Insert(int index, object? value)
	{
		// A null or non-module value fails the cast or the typed call.
		Insert(index, (IWindowsModule)value!);
	}

	void IList.Remove(object? value)
	{
		Remove((IWindowsModule)value!);
	}

	bool IList.Contains(object? value)
	{
		return Contains((IWindowsModule)value!);
	}

	/// <summary>
	/// Clear the list of modules.
	/// </summary>
	public void Clear()
	{
		// Both stores are cleared together so that lookups by handle cannot find removed modules.
		mModules.Clear();
		mModulesByHandle.Clear();
	}

	int IList.IndexOf(object? value)
	{
		return IndexOf((IWindowsModule)value!);
	}

	int IList.Add(object? value)
	{
		return Add((IWindowsModule)value!);
	}

	/// <summary>
	/// Whether the collection has a fixed size.
	/// </summary>
	public bool IsFixedSize
	{
		get { return mModules!.IsFixedSize; }
	}
	#endregion

	#region ICollection Members

	/// <summary>
	/// Whether access to the collection is synchronized.
	/// </summary>
	public bool IsSynchronized
	{
		get { return mModules!.IsSynchronized; }
	}

	/// <summary>
	/// The number of modules in the collection.
	/// </summary>
	public int Count
	{
		get { return mModules.Count; }
	}

	/// <summary>
	/// Copies the modules to an array, starting at the specified index.
	/// </summary>
	public void CopyTo(Array array, int index)
	{
		mModules.CopyTo(array, index);
	}

	/// <summary>
	/// The object used to synchronize access to the collection.
	/// </summary>
	public object SyncRoot
	{
		get { return mModules.SyncRoot; }
	}
	#endregion

	#region IEnumerable Members

	/// <summary>
	/// Get the enumerator for this list.
	/// </summary>
	/// <returns>The enumerator for this list.</returns>
	public IEnumerator GetEnumerator()
	{
		// Enumerates in list order. Changing the list during enumeration invalidates the
		// enumerator.
		return mModules.GetEnumerator()!;
	}

	#endregion

	/// <summary>
	/// Must always hold exactly one entry for each module in mModules, keyed by that module's
	/// Handle.
	/// </summary>
	private readonly Dictionary<ulong, IWindowsModule> mModulesByHandle = [];
	private readonly ArrayList mModules = [];
}
