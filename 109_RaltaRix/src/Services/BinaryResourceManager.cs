/*
 * Keeps a list of named byte arrays, each with a type name, in memory. The list is loaded either
 * from a file in a custom binary layout or from the first entry of an embedded .resources manifest
 * resource, and in file mode it is written back in that same layout. Both constructors fetch an
 * ITypeResolutionService and then call Open, which clears the list and parses the header, version,
 * reserved word, count and item records. WriteValue, RemoveValue and ClearValues change only the
 * list and the modified flag; nothing reaches disk until Save, or Dispose through Close(true),
 * calls Flush. Flush consults IsWriteable and the Writeable event, rewrites the whole file and
 * raises Changed, while in manifest mode every mutator changes nothing.
 */
#pragma warning disable CS0419

using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Reflection;
using System.Resources;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace RaltaRix.Services
{
    /// <summary>
    /// Manages named binary values persisted in a binary resource file, or read from
    /// a manifest resource of an assembly.
    /// </summary>
    public class BinaryResourceManager : IDisposable
    {
        #region DataMembers

        /// <summary>
        /// The service provider
        /// </summary>
        private IServiceProvider mServiceProvider;
        /// <summary>
        /// the assembly through which to read the resource
        /// </summary>
        private Assembly mAssembly;
        /// <summary>
        /// the name or name part of the resource
        /// </summary>
        private string mResourceName;
        /// <summary>
        /// the typ resolution service
        /// </summary>
        private ITypeResolutionService mTypeResolutionService;
        /// <summary>
        /// The collection of items
        /// </summary>
        private List<ItemInfo> mItems = new List<ItemInfo>(20);
        /// <summary>
        /// true if this manager has been changed
        /// </summary>
        private bool mModified;
        /// <summary>
        /// true if this manager has been disposed
        /// </summary>
        private bool mDisposed;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryResourceManager" /> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="fileName">The file name.</param>
        public BinaryResourceManager(IServiceProvider serviceProvider, string fileName)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            // Storing a non-empty FileName is what puts the manager in file mode, because
            // IsFileMode tests only whether this name is set.
            mServiceProvider = serviceProvider;
            FileName = fileName;
            // Initialize must run before Open, because Open resolves every stored type name
            // through the service it fetches; a missing service throws before any read happens.
            Initialize();
            // Open uses FileMode.Open, so a missing file throws FileNotFoundException out of this
            // constructor; CreateResourcesFile can make an empty file first, which opens with no
            // items.
            Open();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryResourceManager" /> class that loads resources
        /// from assemlby as a manifest resource.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="assembly">The assembly.</param>
        /// <param name="resourceName">The name of the manifest resource.</param>
        public BinaryResourceManager(IServiceProvider serviceProvider, Assembly assembly, string resourceName)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }
            if (String.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentNullException("resourceName");
            }
            // FileName stays null on this path, which makes IsFileMode false and turns the
            // instance into a read-only view of the manifest resource.
            mServiceProvider = serviceProvider;
            mAssembly = assembly;
            mResourceName = resourceName;
            Initialize();
            // If the manifest resource or its first entry is missing, Open only traces a warning
            // and the manager starts empty instead of throwing.
            Open();
        }
        #endregion

        #region Events

        /// <summary>
        /// Occurs when the resource manager has been changed.
        /// </summary>
        public event EventHandler Changed;
        /// <summary>
        /// Occurs when the resource manager is tested to see whether it is writeable
        /// </summary>
        public event System.ComponentModel.CancelEventHandler Writeable;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        public string FileName
        {
            // Assigned only by the file constructor; a null value marks assembly mode.
            get;
            private set;
        }

        #endregion

        #region Methods

        #region Static Logic

        /// <summary>
        /// Creates the resources file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public static void CreateResourcesFile(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            // An existing file is left as it is, even one whose content Open would reject.
            if (File.Exists(fileName) == true)
            {
                return;
            }
            // Nothing is written, so the result is a zero-length file; Open treats a read of zero
            // header bytes as a valid store with no items, matching what Flush writes for an empty
            // list.
            using (new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
            }
        }

        #endregion

        #region Instance Logic

        /// <summary>
        /// Determines whether this resource manager can be written to. Event is raised to check whether it should be written to.
        /// </summary>
        /// <returns>True if it IS writeable. False if not.</returns>
        public virtual bool IsWriteable()
        {
            // Returns false in assembly mode and when the file no longer exists; Flush checks this
            // before raising the Writeable event, so a derived class can refuse writes by
            // overriding it.
            if (IsFileMode() == true && File.Exists(FileName) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether this instance is empty.
        /// </summary>
        /// <returns>True if this instance is empty. False otherwise.</returns>
        public bool IsEmpty()
        {
            // Reflects the in-memory list, so unsaved writes and removals already count.
            if (mItems.Count == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the value names.
        /// </summary>
        /// <returns>The <see cref="IList{String}" /> of value names.</returns>
        public IList<string> GetValueNames()
        {
            // A new list in the in-memory order: file order from the last Open, followed by names
            // added since by WriteValue; changing it does not touch the stored items.
            List<string> resourceNames = new List<string>(mItems.Count);
            foreach (ItemInfo item in mItems)
            {
                resourceNames.Add(item.Key);
            }
            return resourceNames;
        }

        /// <summary>
        /// Determines whether the specified value exists.
        /// </summary>
        /// <param name="name">The name of the value.</param>
        /// <returns>True if the resource exists.</returns>
        public bool ValueExists(string name)
        {
            // Presence is judged by a non-null result from ReadValue, so an empty name throws here
            // as well.
            if (ReadValue(name) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the value of the specified name.
        /// </summary>
        /// <param name="name">The name of the value.</param>
        /// <returns>A value associated with the given name.</returns>
        public byte[] ReadValue(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            byte[] value;
            string valueType;
            // The type name is dropped; callers that need it use the three-argument overload.
            if (ReadValue(name, out value, out valueType) == true)
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Reads the value of the specified name.
        /// </summary>
        /// <param name="name">The name of the value.</param>
        /// <param name="value">The value.</param>
        /// <param name="valueType">The type of the value.</param>
        /// <returns>True if the value for the specified name found.</returns>
        public bool ReadValue(string name, out byte[] value, out string valueType)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            // The lookup is an exact, case-sensitive match on the key.
            ItemInfo item = GetItem(name);
            if (item != null)
            {
                // The stored array itself is handed out, so changing its bytes changes the held
                // value without setting the modified flag.
                value = item.Data;
                valueType = item.DataType;
                return true;
            }
            // On a miss the type comes back as the empty string, not null.
            value = null;
            valueType = String.Empty;
            return false;
        }

        /// <summary>
        /// Writes the value.
        /// </summary>
        /// <param name="name">The name of the value.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">Value cannot be converted to/from byte array. - value</exception>
        public void WriteValue(string name, object value)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // In assembly mode the call does nothing, after the argument checks have already run.
            if (IsFileMode() == false)
            {
                return;
            }
            byte[] data;
            if (value is byte[])
            {
                // A byte array is kept by reference without a copy, so later changes to the
                // caller's array alter the held value.
                data = value as byte[];
            }
            else
            {
                // Any other value needs a TypeConverter that supports both directions, or an
                // ArgumentException is thrown, although only ConvertTo is called here.
                TypeConverter converter = ComponentModel.Descriptor.GetConverter(value);
                if (converter.CanConvertTo(typeof(byte[])) == false || converter.CanConvertFrom(typeof(byte[])) == false)
                {
                    throw new ArgumentException("Value cannot be converted to/from byte array.", "value");
                }
                data = (byte[])converter.ConvertTo(value, typeof(byte[]));
            }
            // Writing an existing name replaces its bytes and type in place and keeps its
            // position; a new name is appended to the end of the list.
            ItemInfo item = GetItem(name);
            if (item == null)
            {
                // The runtime type's assembly-qualified name is recorded; for a byte[] value that
                // is the name of the byte array type, and Open later resolves it back through the
                // type resolution service.
                item = new ItemInfo(name, data, value.GetType().AssemblyQualifiedName);
                mItems.Add(item);
            }
            else
            {
                item.Data = data;
                item.DataType = value.GetType().AssemblyQualifiedName;
            }
            // Only memory changes here; Save or Dispose must follow for the file to be rewritten.
            mModified = true;
        }

        /// <summary>
        /// Removes the value.
        /// </summary>
        /// <param name="name">The name of the value.</param>
        public void RemoveValue(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            if (IsFileMode() == false)
            {
                return;
            }
            // Removing an unknown name leaves the modified flag as it was, so no rewrite is
            // triggered.
            ItemInfo item = GetItem(name);
            if (item != null)
            {
                mItems.Remove(item);
                mModified = true;
            }
        }

        /// <summary>
        /// Clears the values.
        /// </summary>
        public void ClearValues()
        {
            if (IsFileMode() == false)
            {
                return;
            }
            // Clearing an already empty list does not mark the manager modified; a cleared list
            // that is flushed produces a zero-length file.
            if (mItems.Count > 0)
            {
                mItems.Clear();
                mModified = true;
            }
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public void Save()
        {
            // Writes only when something changed in file mode; Flush can also skip the write
            // without an error when the file is not writeable or the Writeable event cancels.
            Flush();
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            // Discards unsaved changes and empties the list, but keeps the file name and services
            // so that Reload can read the source again.
            Close(false);
        }

        /// <summary>
        /// Reloads this instance.
        /// </summary>
        public void Reload()
        {
            // Unsaved changes are thrown away before re-reading, so afterwards the list matches
            // the source exactly.
            Close(false);
            Open();
        }
        #endregion

        #region Private Logic
        /// <summary>
        /// Resolves the ITypeResolutionService for this manager
        /// </summary>
        private void Initialize()
        {
            // The as-cast turns a service object of another type into null, which is then reported
            // as an unavailable service.
            mTypeResolutionService = mServiceProvider.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
            if (mTypeResolutionService == null)
            {
                throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
            }
        }

        /// <summary>
        /// Opens this instance.
        /// </summary>
        private void Open()
        {
            // Starts from an empty, unmodified list, so every early return below keeps whatever
            // items were parsed up to that point.
            mModified = false;
            mItems.Clear();
            Stream stream = null;
            try
            {
                if (IsFileMode() == true)
                {
                    // FileShare.Read lets other readers open the file while it is parsed; the
                    // finally block disposes this stream on every path.
                    stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                else
                {
                    // In assembly mode the manifest resource is read as a .resources container
                    // whose first entry holds the bytes of a store in the same layout as a file.
                    Stream manifestResourceStream = mAssembly.GetManifestResourceStream(mResourceName);
                    if (manifestResourceStream == null)
                    {
                        Diagnostics.Diagnostic.TraceWarning(Diagnostics.TraceCategory.DESIGNER, 
                            string.Format(BinaryResourceManager.RESOURCE_NAME_NOT_FOUND, mAssembly.GetName().Name, mResourceName));
                        return;
                    }
                    using (ResourceReader rr = new ResourceReader(manifestResourceStream))
                    {
                        // Only the first entry is examined: if its value is not a byte array, the
                        // loop stops with stream still null, and the check below reports the
                        // resource as not found.
                        foreach (DictionaryEntry entry in rr)
                        {
                            if (entry.Value is byte[] == false)
                            {
                                break;
                            }
                            byte[] data = (byte[])entry.Value;
                            // The bytes are wrapped in a MemoryStream that outlives the reader, so
                            // the parsing below runs exactly as it does for a file.
                            stream = new MemoryStream(data);
                            stream.Position = 0;
                            break;
                        }
                    }
                    if (stream == null)
                    {
                        Diagnostics.Diagnostic.TraceWarning(Diagnostics.TraceCategory.DESIGNER, 
                            string.Format(BinaryResourceManager.RESOURCE_NOT_FOUND, mResourceName));
                        return;
                    }
                }
                // Encoding the constant gives a buffer of exactly the header's byte length; the
                // read then overwrites its contents.
                byte[] header = Encoding.UTF8.GetBytes(BinaryResourceManager.HEADER);
                int bytesRead = stream.Read(header, 0, header.Length);
                // Zero bytes means an empty store, which is valid and yields no items without
                // marking anything modified.
                if (bytesRead == 0)
                {
                    return;
                }
                if (bytesRead != header.Length)
                {
                    // Marking the manager modified makes a later Save or Dispose rewrite the file
                    // in the current format; since no items were loaded, that rewrite leaves a
                    // zero-length file.
                    mModified = true;
                    Diagnostics.Diagnostic.TraceWarning(Diagnostics.TraceCategory.DESIGNER, 
                        string.Format(BinaryResourceManager.INVALID_FILE_FORMAT, FileName));
                    return;
                }
                string headerText = Encoding.UTF8.GetString(header);
                if (headerText != BinaryResourceManager.HEADER)
                {
                    mModified = true;
                    Diagnostics.Diagnostic.TraceWarning(Diagnostics.TraceCategory.DESIGNER, 
                        string.Format(BinaryResourceManager.INVALID_FILE_FORMAT, FileName));
                    return;
                }
                byte[] versionData = new byte[4];
                bytesRead = stream.Read(versionData, 0, versionData.Length);
                if (bytesRead != versionData.Length)
                {
                    return;
                }
                // BitConverter reads in the machine's byte order, the same order Flush used to
                // write it; any value other than VERSION (1) is rejected like a bad header.
                int version = BitConverter.ToInt32(versionData, 0);
                if (version != BinaryResourceManager.VERSION)
                {
                    mModified = true;
                    Diagnostics.Diagnostic.TraceWarning(Diagnostics.TraceCategory.DESIGNER, 
                        string.Format(BinaryResourceManager.INVALID_FILE_FORMAT, FileName));
                    return; // Unsupported version
                }
                // reserved
                byte[] reservedData = new byte[4];
                // The reserved word is read only to move past it; its value is not used.
                bytesRead = stream.Read(reservedData, 0, reservedData.Length);
                if (bytesRead != reservedData.Length)
                {
                    return;
                }
                int itemCount = 0;
                byte[] countData = new byte[4];
                bytesRead = stream.Read(countData, 0, countData.Length);
                if (bytesRead != countData.Length)
                {
                    return;
                }
                // The count only short-circuits the empty case; records are read until the stream
                // ends, not until this many have been read.
                itemCount = BitConverter.ToInt32(countData, 0);
                if (itemCount == 0)
                {
                    return;
                }
                // Each record is an int32 reserved word, an int32 key length, the UTF-8 key, an
                // int32 type-name length, the UTF-8 type name, an int32 data length and the data
                // bytes. For example, key "ab" with a 20-byte type name and 3 data bytes takes
                // 4+4+2+4+20+4+3 = 41 bytes. Any short read ends the loop and keeps the records
                // already parsed.
                while (true)
                {
                    if (stream.Position == stream.Length)
                    {
                        break;
                    }
                    // Item reserved
                    byte[] itemReservedData = new byte[4];
                    // The per-item reserved value is read and dropped; ItemInfo.Reserved is never
                    // filled from it.
                    bytesRead = stream.Read(itemReservedData, 0, itemReservedData.Length);
                    if (bytesRead != itemReservedData.Length)
                    {
                        break;
                    }
                    // Key
                    int keyLength = 0;
                    byte[] keyLengthData = new byte[4];
                    bytesRead = stream.Read(keyLengthData, 0, keyLengthData.Length);
                    if (bytesRead != keyLengthData.Length)
                    {
                        break;
                    }
                    keyLength = BitConverter.ToInt32(keyLengthData, 0);
                    // A negative stored length makes this allocation throw, and the catch below
                    // publishes that exception and rethrows it out of Open.
                    byte[] keyData = new byte[keyLength];
                    bytesRead = stream.Read(keyData, 0, keyData.Length);
                    if (bytesRead != keyData.Length)
                    {
                        break;
                    }
                    // A zero length gives an empty key, which the ItemInfo constructor rejects by
                    // throwing.
                    string key = Encoding.UTF8.GetString(keyData);
                    // Data type
                    byte[] typeLengthData = new byte[4];
                    bytesRead = stream.Read(typeLengthData, 0, typeLengthData.Length);
                    if (bytesRead != typeLengthData.Length)
                    {
                        break;
                    }
                    int typeLength = BitConverter.ToInt32(typeLengthData, 0);
                    byte[] typeData = new byte[typeLength];
                    bytesRead = stream.Read(typeData, 0, typeData.Length);
                    if (bytesRead != typeData.Length)
                    {
                        break;
                    }
                    string typeName = Encoding.UTF8.GetString(typeData);
                    // Passing false makes a failed resolution return null instead of throwing.
                    Type type = mTypeResolutionService.GetType(typeName, false);
                    // An unresolved but non-empty type name is kept as stored; only an empty name
                    // stops parsing, since ItemInfo would reject it.
                    if (type == null && String.IsNullOrEmpty(typeName))
                    {
                        break;
                    }
                    // Data itself
                    int dataSize = 0;
                    byte[] dataSizeData = new byte[4];
                    bytesRead = stream.Read(dataSizeData, 0, dataSizeData.Length);
                    if (bytesRead != dataSizeData.Length)
                    {
                        break;
                    }
                    dataSize = BitConverter.ToInt32(dataSizeData, 0);
                    byte[] data = new byte[dataSize];
                    bytesRead = stream.Read(data, 0, data.Length);
                    if (bytesRead != data.Length)
                    {
                        break;
                    }
                    // A resolved type is stored under its current assembly-qualified name, which
                    // may differ from the text found in the store.
                    ItemInfo itemInfo = new ItemInfo(key, data, type != null ? type.AssemblyQualifiedName : typeName);
                    if (mItems.Contains(itemInfo) == false)
                    {
                        mItems.Add(itemInfo);
                    }
                }
                return;
            }
            catch (Exception ex)
            {                
                // The exception is published for diagnostics and rethrown unchanged, so the
                // constructors and Reload see the original failure.
                Diagnostics.Diagnostic.PublishException(ex);
                throw;
            }
            finally
            {
                // Runs on every path, the early returns included, so the file handle or memory
                // stream is always released.
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Closes the specified save changes.
        /// </summary>
        /// <param name="saveChanges">if set to <c>true</c> changes are saved.</param>
        private void Close(bool saveChanges)
        {
            // Passing false discards pending changes by clearing the flag before the test below.
            if (saveChanges == false)
            {
                mModified = false;
            }
            if (mModified == false)
            {
                mItems.Clear();
                return;
            }
            // Flush can skip the write when the file is not writeable or the Writeable event
            // cancels; the list is cleared regardless, so those changes are lost.
            Flush();
            mItems.Clear();
        }

        /// <summary>
        /// Flushes this instance.
        /// </summary>
        private void Flush()
        {
            // Nothing is written when the list is unchanged or in assembly mode; the flag is
            // cleared so the state reads as saved.
            if (mModified == false || IsFileMode() == false)
            {
                mModified = false;
                return;
            }
            //write event, check Cancel event
            if (IsWriteable() == false)
            {
                // On this early return mModified stays true, so a later Save tries the write
                // again.
                Diagnostics.Diagnostic.TraceWarning(Diagnostics.TraceCategory.STUDIO, 
                    string.Format(BinaryResourceManager.CANNOT_WRITE_FILE, FileName));
                return;
            }
            if (this.Writeable != null)
            {
                CancelEventArgs e = new CancelEventArgs();
                // All handlers share one CancelEventArgs, so any handler may set or reset Cancel,
                // and the value left after the last handler decides.
                this.Writeable(this, e);
                if (e.Cancel == true)
                {
                    Diagnostics.Diagnostic.TraceWarning(Diagnostics.TraceCategory.STUDIO, 
                        string.Format(BinaryResourceManager.CANNOT_WRITE_FILE, FileName));
                    return;
                }
            }

            // FileMode.Create truncates the file, so the store is always rewritten in full from
            // the in-memory list and never patched.
            using (FileStream stream = new FileStream(FileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                // With no items nothing at all is written, leaving a zero-length file that Open
                // reads back as empty.
                if (mItems.Count > 0)
                {
                    // Write header
                    byte[] header = Encoding.UTF8.GetBytes(BinaryResourceManager.HEADER);
                    stream.Write(header, 0, header.Length);
                    // Write version
                    byte[] version = BitConverter.GetBytes(BinaryResourceManager.VERSION);
                    stream.Write(version, 0, version.Length);
                    // Set reserved variable
                    byte[] reserved = BitConverter.GetBytes(0);
                    stream.Write(reserved, 0, reserved.Length);
                    // Count is the number of items
                    byte[] countData = BitConverter.GetBytes(mItems.Count);
                    // The count written always equals the number of records that follow.
                    stream.Write(countData, 0, countData.Length);
                    // Nothing in this class assigns Reserved, so every record's reserved word is
                    // written as 0.
                    foreach (ItemInfo item in mItems)
                    {
                        // Item reserved
                        byte[] itemReserved = BitConverter.GetBytes(item.Reserved);
                        // Key length
                        byte[] keyBytes = Encoding.UTF8.GetBytes(item.Key);
                        // Lengths are UTF-8 byte counts, not character counts: a key of "é" is one
                        // character but two bytes.
                        byte[] keyLength = BitConverter.GetBytes(keyBytes.Length);
                        // Data type length
                        byte[] typeBytes = Encoding.UTF8.GetBytes(item.DataType);
                        byte[] typeLength = BitConverter.GetBytes(typeBytes.Length);
                        // Data length
                        byte[] dataLength = BitConverter.GetBytes(item.Data.Length);
                        // Write
                        stream.Write(itemReserved, 0, itemReserved.Length);
                        stream.Write(keyLength, 0, keyLength.Length);
                        stream.Write(keyBytes, 0, keyBytes.Length);
                        stream.Write(typeLength, 0, typeLength.Length);
                        stream.Write(typeBytes, 0, typeBytes.Length);
                        stream.Write(dataLength, 0, dataLength.Length);
                        stream.Write(item.Data, 0, item.Data.Length);
                    }
                }
            }
            // The flag is cleared and Changed is raised only after the stream has been closed, so
            // handlers see the complete file.
            mModified = false;

            //changed event here
            if (Changed != null) Changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The item corresponding to the key name. Null if not found.</returns>
        private ItemInfo GetItem(string key)
        {
            // A linear scan with an ordinal, case-sensitive comparison; the first matching key
            // wins.
            foreach (ItemInfo item in mItems)
            {
                if (item.Key == key)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Determines whether in file mode or in assembly mode.
        /// </summary>
        /// <returns>True if in file mode. False for assembly mode.</returns>
        private bool IsFileMode()
        {
            // FileName is set only by the file constructor, so the mode never changes during the
            // life of an instance.
            if (String.IsNullOrEmpty(FileName) == false)
            {
                return true;
            }
            return false;
        }
        #endregion

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing, so pending changes are flushed at most once.
            if (mDisposed == false)
            {
                if (disposing == true)
                {
                    // Dispose saves pending changes, unlike the public Close, which discards them;
                    // a write refused by Flush loses them without an error.
                    Close(true);
                    mServiceProvider = null;
                    mTypeResolutionService = null;
                    mAssembly = null;
                }
            }
            mDisposed = true;
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// The header data as written to the front of the resource file.
        /// </summary>
        private const string HEADER = "OSVSX";
        /// <summary>
        /// The version of the writer
        /// </summary>
        private const int VERSION = 1;
        /// <summary>
        /// the message as shown when the file is invalid
        /// </summary>
        private const string INVALID_FILE_FORMAT = "Invalid file format: {0}";
        /// <summary>
        /// The message as shown when the file cannot be written
        /// </summary>
        private const string CANNOT_WRITE_FILE = "Cannot write to resource file: {0}";
        /// <summary>
        /// the message as shown when the assembly returns a null for the given resource name
        /// </summary>
        private const string RESOURCE_NAME_NOT_FOUND = "Resource name is not found in the {0} assembly: {1}";
        /// <summary>
        /// the message as shown when the resource is not found
        /// </summary>
        private const string RESOURCE_NOT_FOUND = "Resource is not found: {0}";

        /// <summary>
        /// Represents an item in the CustomResources collection.
        /// </summary>
        [DebuggerDisplay("{Key}")]
        private class ItemInfo : IEqualityComparer<string>, IEqualityComparer<ItemInfo>
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="BinaryResourceManager.ItemInfo" /> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="data">The data.</param>
            /// <param name="dataType">Type of the data.</param>
            public ItemInfo(string key, byte[] data, string dataType)
            {
                // Empty keys and type names are rejected, which is why Open stops before building
                // an item with an empty type name.
                if (String.IsNullOrEmpty(key))
                {
                    throw new ArgumentNullException("key");
                }
                if (data == null)
                {
                    throw new ArgumentNullException("data");
                }
                if (String.IsNullOrEmpty(dataType))
                {
                    throw new ArgumentNullException("dataType");
                }
                Key = key;
                Data = data;
                DataType = dataType;
            }
            #endregion

            #region Properties

            /// <summary>
            /// Gets or sets the reserved.
            /// </summary>
            /// <value>The reserved.</value>
            public int Reserved
            {
                // Kept in memory only; Open does not fill it and nothing in the containing class
                // assigns it, so it stays 0.
                get;
                internal set;
            }

            /// <summary>
            /// Gets or sets the key.
            /// </summary>
            /// <value>The key.</value>
            public string Key
            {
                // The private setter fixes the key once the item is built, which keeps name
                // lookups in GetItem stable.
                get;
                private set;
            }

            /// <summary>
            /// Gets or sets the data.
            /// </summary>
            /// <value>The data.</value>
            public byte[] Data
            {
                get;
                internal set;
            }

            /// <summary>
            /// Gets or sets the type of the data.
            /// </summary>
            /// <value>The type of the data.</value>
            public string DataType
            {
                get;
                internal set;
            }
            #endregion

            #region IEqualityComparer<string> Members

            /// <summary>
            /// Equalses the specified x.
            /// </summary>
            /// <param name="x">The x.</param>
            /// <param name="y">The y.</param>
            /// <returns>When overridden in a derived class, determines whether the specified objects are equal.</returns>
            bool IEqualityComparer<string>.Equals(string x, string y)
            {
                // Plain string equality, which is ordinal and case-sensitive; null equals only
                // null.
                return x == y;
            }

            /// <summary>
            /// Gets the hash code.
            /// </summary>
            /// <param name="obj">The obj.</param>
            /// <returns>A hash code for the specified object.</returns>
            int IEqualityComparer<string>.GetHashCode(string obj)
            {
                if (obj != null)
                {
                    return (obj.GetHashCode());
                }
                return 0;
            }
            #endregion

            #region IEqualityComparer<ItemInfo> Members

            /// <summary>
            /// Determines whether the specified objects are equal.
            /// </summary>
            /// <param name="x">The first object of type ItemInfo to compare.</param>
            /// <param name="y">The second object of type ItemInfo to compare.</param>
            /// <returns>
            /// true if the specified objects are equal; otherwise, false.
            /// </returns>
            bool IEqualityComparer<ItemInfo>.Equals(ItemInfo x, ItemInfo y)
            {
                // Items compare by key alone, so two items with the same key but different data
                // count as equal.
                return x.Key == y.Key;
            }

            /// <summary>
            /// Returns a hash code for this instance.
            /// </summary>
            /// <param name="obj">The ItemInfo for which a hash code is to be returned.</param>
            /// <returns>
            /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
            /// </returns>
            int IEqualityComparer<ItemInfo>.GetHashCode(ItemInfo obj)
            {
                // Hashes the key, in line with Equals; a null item hashes to 0.
                if (obj != null)
                {
                    return (obj.Key.GetHashCode());
                }
                return 0;
            }
            #endregion
        }

    }
}
