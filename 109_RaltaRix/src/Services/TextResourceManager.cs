/*
 * Reads and writes named values in a .resx file, optionally storing strings in compressed form
 * through Compressor. Writes are batched: the outermost BeginUpdate loads every node into
 * mWriteValues, changes edit that map, and the matching outermost EndUpdate writes the whole map
 * back through Close if anything changed and the file exists. Outside a batch, ReadValue scans the
 * file on each call; inside one, it reads the pending nodes. Nested BeginUpdate/EndUpdate pairs
 * share one load and one save, so they must balance, and Dispose also attempts the save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;

using System.ComponentModel;
using System.ComponentModel.Design;

using RaltaRix.Diagnostics;
using RaltaRix.Utils;

namespace RaltaRix.Services
{
	/// <summary>
	/// Provides storage of text resources in a .resx file.
	/// </summary>
	/// <remarks>This class implements IDisposable. It is the responsibility of the caller to ensure that this object
	/// is disposed of.</remarks>
	public class TextResourceManager : IDisposable
	{
		protected System.IServiceProvider mServiceProvider;
		protected ITypeResolutionService mTypeResolutionService;
		
		private Dictionary<string, object> mReadValues = new Dictionary<string, object>(20);
		/// <summary>
		/// Pending nodes keyed by name, loaded by Open and written out by Close; Close empties it
		/// after a save.
		/// </summary>
		private Dictionary<string, ResXDataNode> mWriteValues = new Dictionary<string, ResXDataNode>(20);
		
		private string mFileName;
		private bool mCompress;
		/// <summary>
		/// Nesting depth of BeginUpdate calls; the file is loaded when the depth rises from zero
		/// and saved when it falls back to zero.
		/// </summary>
		private int mUpdateCount = 0;
		private bool mUpdating = false;
		private bool mModified = false;

		private const string CANNOT_WRITE_FILE = "Cannot write to resource file: {0}";
		private bool mDisposed;

		public TextResourceManager(System.IServiceProvider serviceProvider, string fileName, bool compress)
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("serviceProvider");
			}
			
			if (String.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException("fileName");
			}
			
			mServiceProvider = serviceProvider;
			mFileName = fileName;
			mCompress = compress;
			
			mTypeResolutionService = mServiceProvider.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
			if (mTypeResolutionService == null)
			{
				throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
			}
			
			// A registry setting BuildSaveResourcesAsIs can turn compression off: a nonzero Int32
			// disables it and zero keeps it on. It is consulted only when compression was
			// requested and honoured only when stored as an Int32.
			if (mCompress)
			{
				IRegistrySettingsService settingsService = mServiceProvider.GetService(typeof(IRegistrySettingsService)) as IRegistrySettingsService;
				if (settingsService != null)
				{
					object value = settingsService.GetValue("BuildSaveResourcesAsIs");
					if (value is Int32)
					{
						mCompress = !Convert.ToBoolean(value);
					}
				}
			}
		}

		/// <summary>
		/// Disposes of this object and all resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing)
		{
			if (!this.mDisposed)
			{
				if (disposing)
				{
					Close();
					mServiceProvider = null;
					mTypeResolutionService = null;
				}
			}
			this.mDisposed = true;
		}

		/// <summary>
		/// Creates a .resx file on disk if it does not already exist.
		/// </summary>
		/// <param name="fileName">File name.</param>
		public static void CreateResourcesFile(string fileName)
		{
			if (String.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException("fileName");
			}
			
			// An existing file is left untouched; otherwise disposing a writer with nothing added
			// creates a resource file with no entries.
			if (File.Exists(fileName) == true)
			{
				return;
			}
			
			using (ResXResourceWriter resXWriter = new ResXResourceWriter(fileName))
			{
			}
		}

		private void Open()
		{
			// Each batch starts from the file's current contents, discarding any nodes and
			// modified state left over from an earlier batch.
			mModified = false;
			mWriteValues.Clear();
			string fileName = FileName;
			if (String.IsNullOrEmpty(fileName) == true)
			{
				return;
			}
			
			using (ResXResourceReader resXReader = new ResXResourceReader(fileName))
			{
				// UseResXDataNodes keeps each entry as a ResXDataNode, preserving its comment and
				// deferring value resolution to the type resolution service.
				resXReader.UseResXDataNodes = true;
				
				foreach (System.Collections.DictionaryEntry entry in resXReader)
				{
					if (entry.Key != null && entry.Key is string && entry.Value is ResXDataNode)
					{
						mWriteValues.Add((string)entry.Key, (ResXDataNode)entry.Value);
					}
				}
			}
		}

		private void Close()
		{
			// Nothing is written unless this batch changed something.
			if (mModified == false)
			{
				return;
			}
			
			string fileName = FileName;
			if (String.IsNullOrEmpty(fileName) == true)
			{
				return;
			}
			
			// A missing file blocks the save, so CreateResourcesFile must run first; the unsaved
			// changes are discarded by the next BeginUpdate, which reloads the file.
			if (IsWriteable() == false)
			{
				Diagnostic.TraceWarning(TraceCategory.STUDIO, String.Format(CANNOT_WRITE_FILE, fileName));
				return;
			}
			
			// Any Writeable handler can veto the save by setting Cancel, and the veto is only
			// traced.
			if (Writeable != null)
			{
				CancelEventArgs e = new CancelEventArgs(false);
				Writeable(this, e);
				if (e.Cancel == true)
				{
					Diagnostic.TraceWarning(TraceCategory.STUDIO, String.Format(CANNOT_WRITE_FILE, fileName));
					return;
				}
			}
			
			BeforeClose();
			
			mReadValues.Clear();

			// The writer recreates the file from mWriteValues alone, so entries removed from the
			// map also vanish from the file.
			using (ResXResourceWriter resXWriter = new ResXResourceWriter(fileName))
			{
				foreach (ResXDataNode resourceValue in mWriteValues.Values)
					resXWriter.AddResource(resourceValue);
				resXWriter.Generate();
			}
			
			mWriteValues.Clear();
			AfterClose();
			
			mModified = false;
			
			// Changed is raised only after the file has actually been written.
			if (Changed != null)
			{
				Changed(this, EventArgs.Empty);
			}
		}

		public event EventHandler Changed;
		public event CancelEventHandler Writeable;
		
		public string FileName
		{
			get
			{
				return mFileName;
			}
		}
		
		/// <summary>
		/// Relies on ReadValue, so it throws for a null or empty name, and a value that reads back
		/// as null counts as absent.
		/// </summary>
		public bool ValueExists(string name)
		{
			if (ReadValue(name) != null)
			{
				return true;
			}
			return false;
		}
		
		public object ReadValue(string name)
		{
			if (String.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			
			string fileName = FileName;
			if (String.IsNullOrEmpty(fileName) == true)
			{
				return null;
			}
			
			object value = null;
			
			// Inside a batch the value comes from the pending node, so writes made earlier in the
			// same batch are visible before they are saved; any other name returns null.
			if (mUpdating)
			{
				if (mWriteValues.ContainsKey(name) == false)
				{
					return null;
				}
				// The node is resolved through the type resolution service; strings are
				// decompressed when compression is on, because WriteValue stored them compressed.
				object resourceValue = mWriteValues[name].GetValue(mTypeResolutionService);
				if (resourceValue is string)
				{
					if (mCompress)
					{
						value = Compressor.DecompressFromXmlString((string)resourceValue);	
					}
					else
					{
						value = (string)resourceValue;
					}
				}
				else
				{
					value = resourceValue;
				}
				return value;
			}
			
			if (!mUpdating && mReadValues.Count > 0)
			{
				mReadValues.Clear();
			}
			
			if (value == null && mReadValues.Count == 0)
			{
				// Outside a batch the file is read on every call, and scanning stops at the first
				// entry with the requested name; entries whose value is null are skipped, so those
				// names read as missing.
				using (ResXResourceReader resXReader = new ResXResourceReader(fileName))
				{
					foreach (System.Collections.DictionaryEntry entry in resXReader)
					{
						if ((entry.Key != null && entry.Key is string) && entry.Value != null)
						{
							string entryName = (string)entry.Key;
							if (mUpdating)
							{
								if (mReadValues.ContainsKey(entryName) == false)
								{
									object entryValue = entry.Value;
									mReadValues.Add(entryName, entryValue);
								}
							}
							else
							{
								if (entryName == name)
								{
									value = entry.Value;	
									// Non-string values are returned as read; strings are
									// decompressed only when compression is on.
									if (!mCompress || !(value is string))
									{
										break;
									}
									value = Compressor.DecompressFromXmlString((string)value);
									break;
								}
							}
						}
					}
				}
			}
			
			if (value == null && mReadValues.ContainsKey(name))
			{
				value = mReadValues[name];
				if (mCompress && ( value is string ))
				{
					value = Compressor.DecompressFromXmlString((string)value);
				}
			}
			
			return value;
		}
		
		public virtual bool IsWriteable()
		{
			string fileName = FileName;
			if (String.IsNullOrEmpty(fileName) == true)
			{
				return false;
			}
			
			// Only the file's existence is checked, not its attributes or permissions; derived
			// classes can override this with a stricter test.
			if (!File.Exists(fileName) == true)
			{
				return false;
			}
			
			return true;
		}
		
		public void WriteValue(string name, object value)
		{
			WriteValue(name, value, null);
		}
		
		public void WriteValue(string name, object value, string comment)
		{
			if (String.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			
			// Each write runs inside its own BeginUpdate/EndUpdate pair, so a single call outside
			// a batch loads, changes and saves the file at once; inside a batch, the save waits
			// for the outermost EndUpdate.
			this.BeginUpdate();
			try
			{
				if (mWriteValues.ContainsKey(name))
				{
					mWriteValues.Remove(name);
				}
				
				// Strings are compressed before being wrapped in a node, which is why ReadValue
				// decompresses strings when mCompress is set; other values are stored as given.
				if (mCompress && value is string)
				{
					value = Compressor.CompressToXmlString((string)value);
				}
				
				ResXDataNode resourceValue = new ResXDataNode(name, value);
				if (comment != null)
				{
					resourceValue.Comment = comment;
				}
				
				mWriteValues.Add(name, resourceValue);
				mModified = true;
			}
			finally
			{
				this.EndUpdate();
			}
		}
		
		public void RemoveValue(string name)
		{
			if (String.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			
			this.BeginUpdate();
			try
			{
				// Removing an absent name neither marks the batch as modified nor causes a save.
				if (mWriteValues.ContainsKey(name))
				{
					mWriteValues.Remove(name);
					mModified = true;
				}
			}
			finally
			{
				this.EndUpdate();
			}
		}
		
		public void ClearValues()
		{
			this.BeginUpdate();
			try
			{
				mWriteValues.Clear();
				// Marked as modified even when the map was already empty, so the file is rewritten
				// with no entries.
				mModified = true;
			}
			finally
			{
				this.EndUpdate();
			}
		}
		
		public void BeginUpdate()
		{
			// Only the outermost call loads the file; nested calls just increase the count.
			if (mUpdateCount == 0)
			{
				mUpdating = true;
				Open();
			}
			
			mUpdateCount++;
		}
		
		public void EndUpdate()
		{
			// EndUpdate calls beyond the matching BeginUpdate calls are ignored rather than
			// driving the count negative.
			if (mUpdateCount > 0)
			{
				mUpdateCount--;
				if (mUpdateCount == 0)
				{
					Close();
					mUpdating = false;
				}
			}
		}
	
		/// <summary>
		/// Hooks for derived classes around the save: BeforeClose runs once the writeable checks
		/// pass and before the file is written, and AfterClose runs after the writer is closed and
		/// the pending map is cleared.
		/// </summary>
		protected virtual void BeforeClose()
		{
		}
		
		protected virtual void AfterClose()
		{
		}
	}
}
