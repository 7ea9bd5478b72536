/*
 * Packs a managed value into a fixed-size tagged union whose vt field says which overlaid member
 * is valid, so the value can be passed to another process. Anything that does not fit inline is
 * written into a SharedMemory block, and only the block's handle is stored; this covers strings,
 * arrays, structs and object references. SetValue dispatches on the marshal type and hands arrays,
 * structs and object references to SetArrayValue, SetStructValue and SetObjectRefValue, which lay
 * out counted blocks of nested variants. The Get methods walk those same layouts with
 * AdjustPointer in the same order, recursing through GetValue and GetRecord to rebuild managed
 * values. Writer and reader must agree byte for byte on every layout, so a change on one side
 * needs the matching change on the other.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.COM;
using RaltaRix.Utils;
using Torrovio.Memory;
using Torrovio.Interop;

namespace Torrovio.Remoting
{
    /// <summary>
    /// Implements a thin class to represent an unmanaged Variant for use in IPC.
    /// </summary>
    /// <remarks>
    /// This class is a "C# View" of an unmanaged VARIANT that manages its own
    /// memory and works directly with the CLR Marshaler to move data into and out
    /// of memory. This class allows marshaling of primitives, some complex types (defined
    /// by the CLR Marshaler), and user-defined complex types. The class deals with
    /// both static and dynamic arrays.
    /// </remarks>
    [StructLayout(LayoutKind.Explicit, Size=16)]
    public struct IPC_VARIANT
    {
        /// <summary>
        /// Tag telling which overlaid member at offset 8 holds the value. Every reader switches on
        /// it or masks it, so it must always be set together with the member it describes.
        /// </summary>
        [FieldOffset(0)]
        public VARENUM vt;
        [FieldOffset(2)]
        public UInt16 wReserved1;
        [FieldOffset(4)]
        public UInt16 wReserved2;
        [FieldOffset(6)]
        public UInt16 wReserved3;

        /// <summary>
        /// Every member declared at offset 8 shares the same bytes, so writing one overwrites the
        /// others and only the member matching vt is meaningful. The IpcHandle members such as
        /// bstrVal, parray and pvRecord carry the handle of a SharedMemory block rather than the
        /// data itself.
        /// </summary>
        [FieldOffset(8)]
        public Int64 llVal;
        [FieldOffset(8)]
        public Int32 lVal;
        [FieldOffset(8)]
        public byte bVal;
        [FieldOffset(8)]
        public Int16 iVal;
        [FieldOffset(8)]
        public float fltVal;
        [FieldOffset(8)]
        public double dblVal;
        [FieldOffset(8)]
        public Int16 boolVal;
        [FieldOffset(8)]
        public int scode;
        [FieldOffset(8)]
        public double date;
        [FieldOffset(8)]
        public IpcHandle bstrVal;
        [FieldOffset(8)]
        public IpcHandle parray;
        [FieldOffset(8)]
        public IpcHandle pbVal;
        [FieldOffset(8)]
        public IpcHandle piVal;
        [FieldOffset(8)]
        public IpcHandle plVal;
        [FieldOffset(8)]
        public IpcHandle pllVal;
        [FieldOffset(8)]
        public IpcHandle pfltVal;
        [FieldOffset(8)]
        public IpcHandle pdblVal;
        [FieldOffset(8)]
        public IpcHandle pboolVal;
        [FieldOffset(8)]
        public IpcHandle pscode;
        [FieldOffset(8)]
        public IpcHandle pdate;
        [FieldOffset(8)]
        public IpcHandle pbstrVal;
        [FieldOffset(8)]
        public UInt16 uiVal;
        [FieldOffset(8)]
        public UInt32 ulVal;
        [FieldOffset(8)]
        public UInt64 ullVal;
        [FieldOffset(8)]
        public Int32 intVal;
        [FieldOffset(8)]
        public uint uintVal;
        [FieldOffset(8)]
        public IpcHandle puiVal;
        [FieldOffset(8)]
        public IpcHandle pulVal;
        [FieldOffset(8)]
        public IpcHandle pullVal;
        [FieldOffset(8)]
        public IpcHandle pintVal;
        [FieldOffset(8)]
        public IpcHandle puintVal;
        [FieldOffset(8)]
        public IpcHandle pvRecord;        // This is the pointer field for VT_RECORD types
        /// <summary>
        /// Sits at offset 12, so it overlaps the upper half of the eight-byte members such as
        /// llVal, ullVal and dblVal. Those members and pRecInfo therefore cannot be used together.
        /// </summary>
        [FieldOffset(12)]
        public IpcHandle pRecInfo;

        /// <summary>
        /// These follow the COM boolean convention, where false is 0 and true has all bits set.
        /// GetValue converts any nonzero boolVal back to true.
        /// </summary>
        private const short VARIANT_FALSE = 0;
        private const short VARIANT_TRUE = -1;

        /// <summary>
        /// Keeps only the low twelve bits of vt, so flag bits set above them do not affect the
        /// comparison in IsObjectRef.
        /// </summary>
        private const int VT_TYPEMASK = 0x0FFF;
        /// <summary>
        /// Access mask passed both to OpenFileMapping and to MapViewOfFile in GetLargeStringValue.
        /// </summary>
        private const uint FILE_MAP_ALL_ACCESS = 0xF001F;

        /// <summary>
        /// Sets this VARIANT to a NULL state.
        /// </summary>
        public void SetNull()
        {
            // Only the tag changes and the union bytes keep their old contents, which readers
            // ignore for VT_NULL. GetValue returns null for this state.
            this.vt = VARENUM.VT_NULL;
        }

        /// <summary>
        /// Sets this VARIANT to a VOID state.
        /// </summary>
        public void SetVoid()
        {
            // GetValue treats VT_VOID exactly like VT_NULL and VT_EMPTY and returns null.
            this.vt = VARENUM.VT_VOID;
        }

        /// <summary>
        /// Returns true if the VARIANT is a Record type, otherwise false.
        /// </summary>
        public bool IsRecord
        {
            get
            {
                // This is an exact comparison, so VT_RECORD combined with any flag bit reports
                // false.
                return this.vt == VARENUM.VT_RECORD;
            }
        }

        /// <summary>
        /// Returns true if the VARIANT is an Array type, otherwise false.
        /// </summary>
        public bool IsArray
        {
            get
            {
                // Tests flag bits rather than equality, because SetArrayValue stores the element
                // type in the same tag. For example, VT_ARRAY | VT_I4 still counts as an array.
                return (((int)this.vt & (int)VARENUM.VT_ARRAY) == (int)VARENUM.VT_ARRAY) ||
                       (((int)this.vt & (int)VARENUM.VT_SAFEARRAY) == (int)VARENUM.VT_SAFEARRAY);
            }
        }

        /// <summary>
        /// Returns true if the VARIANT is an Object Reference type, otherwise false.
        /// </summary>
        public bool IsObjectRef
        {
            get
            {
                // Masks before comparing, so an object-data tag still matches when flag bits are
                // set above the type bits.
                return (((int)this.vt & VT_TYPEMASK) == (int)VARENUM.VT_RALTARIX_OBJECTDATA);
            }
        }

        /// <summary>
        /// This method copies the value of the input variable into the internal state of the VARIANT.
        /// </summary>
        /// <param name="value">Value represented by the VARIANT.</param>
        /// <param name="marshalType">Type determining how to marshal the value.</param>
        /// <exception cref="ApplicationException">Thrown if the value's type cannot be marshalled.</exception>
        public void SetValue(object value, Type marshalType)
        {
            // Handle the NULL case first
            if (value == null)
            {
                // Null is checked before marshalType is consulted, so a null of any declared type
                // becomes VT_NULL and GetValue gives back null.
                this.vt = VARENUM.VT_NULL;
            }
            else if(marshalType.IsArray)
            {
                // Arrays are handled before the element-type test below, because array types also
                // report HasElementType. Each item is marshalled using the array's element type.
                this.SetArrayValue((Array)value, marshalType.GetElementType());
            }
            else
            {
                // HasElementType is true here for by-ref and pointer types. Their element type
                // drives the dispatch, and isByRef only changes the result for IntPtr, short and
                // int.
                bool isByRef = false;

                // Default tag if no branch assigns one, for example an IntPtr when IntPtr.Size is
                // neither 4 nor 8.
                this.vt = VARENUM.VT_VOID;

                Type t = marshalType;
                if (marshalType.HasElementType)
                {
                    isByRef = true;
                    t = marshalType.GetElementType();
                }

                if (t == typeof(bool))
                {
                    this.vt = VARENUM.VT_BOOL;
                    // For example, true is stored as -1 and false as 0.
                    this.boolVal = ((bool)value) ? VARIANT_TRUE : VARIANT_FALSE;
                }
                else if (t == typeof(double))
                {
                    this.vt = VARENUM.VT_R8;
                    this.dblVal = (double)value;
                }
                else if (t == typeof(IntPtr))
                {
                    // The tag follows the process bitness: a 32-bit process sends VT_I4 and a
                    // 64-bit process sends VT_I8. In the by-ref case the pointer value itself is
                    // wrapped in an IpcHandle.
                    if (IntPtr.Size == 4)
                    {
                        if (isByRef)
                        {
                            this.vt = VARENUM.VT_BYREF | VARENUM.VT_I4;
                            this.plVal = new IpcHandle((IntPtr)value);
                        }
                        else
                        {
                            this.vt = VARENUM.VT_I4;
                            this.lVal = ((IntPtr)value).ToInt32();
                        }
                    }
                    else if (IntPtr.Size == 8)
                    {
                        if (isByRef)
                        {
                            this.vt = VARENUM.VT_BYREF | VARENUM.VT_I8;
                            this.pllVal = new IpcHandle((IntPtr)value);
                        }
                        else
                        {
                            this.vt = VARENUM.VT_I8;
                            this.llVal = ((IntPtr)value).ToInt64();
                        }
                    }
                }
                else if (t.IsEnum)
                {
                    // Enums must be caught before the struct branch, because enum types are
                    // non-primitive value types and would otherwise be marshalled as records. They
                    // travel as VT_I4, so GetValue returns an int, not the enum.
                    this.vt = VARENUM.VT_I4;
                    this.lVal = (int)value;
                }
                else if (t == typeof(short))
                {
                    if (isByRef)
                    {
                        this.vt = VARENUM.VT_BYREF | VARENUM.VT_I2;
                        // For by-ref short and int, the value itself, widened to Int32, is wrapped
                        // in an IpcHandle and stored in the pointer member.
                        this.piVal = new IpcHandle((Int32)((short)value));
                    }
                    else
                    {
                        this.vt = VARENUM.VT_I2;
                        this.iVal = (short)value;
                    }
                }
                else if (t == typeof(int))
                {
                    if (isByRef)
                    {
                        this.vt = VARENUM.VT_BYREF | VARENUM.VT_I4;
                        this.plVal = new IpcHandle((int)value);
                    }
                    else
                    {
                        this.vt = VARENUM.VT_I4;
                        this.lVal = (int)value;
                    }
                }
                else if (t == typeof(long))
                {
                    // The long, float and unsigned branches ignore isByRef and always store the
                    // value inline.
                    this.vt = VARENUM.VT_I8;
                    this.llVal = (long)value;
                }
                else if (t == typeof(float))
                {
                    this.vt = VARENUM.VT_R4;
                    this.fltVal = (float)value;
                }
                else if (t == typeof(ushort))
                {
                    // ushort and char share VT_UI2, and GetValue always returns VT_UI2 as a char,
                    // so a ushort comes back as a char.
                    this.vt = VARENUM.VT_UI2;
                    this.uiVal = (UInt16)value;
                }
                else if (t == typeof(uint))
                {
                    this.vt = VARENUM.VT_UI4;
                    this.uintVal = (UInt32)value;
                }
                else if (t == typeof(ulong))
                {
                    this.vt = VARENUM.VT_UI8;
                    this.ullVal = (UInt64)value;
                }
                else if (t == typeof(string))
                {
                    this.vt = VARENUM.VT_BSTR;
                    // The string is copied into a new SharedMemory block and only its handle is
                    // kept in bstrVal. FreeOnDispose is cleared so the block stays allocated until
                    // the receiver reads it in GetValue's VT_BSTR case.
                    SharedMemory sm = new SharedMemory((string)value);
                    sm.FreeOnDispose = false;
                    this.bstrVal = new IpcHandle(sm.Handle);
                }
                else if (t == typeof(DateTime))
                {
                    // DateTime has to be matched here, ahead of the struct branch below, since it
                    // is also a non-primitive value type. The date is sent as an OLE Automation
                    // double, which GetValue turns back with FromOADate.
                    this.vt = VARENUM.VT_DATE;
                    this.date = ((DateTime)value).ToOADate();
                }
                else if (t == typeof(char))
                {
                    this.vt = VARENUM.VT_UI2;
                    this.uiVal = (char)value;
                }
                else if (t.IsValueType && !t.IsPrimitive)
                {
                    // Value type being passed type. This must be marshalled 
                    // as a record type.
                    this.SetStructValue(value, t);
                }
                else if (RaltaRixIPCProxy.IsVirtualInterface(value))
                {
                    // For a virtual interface only its IpcUri is sent, through SetObjectRefValue.
                    // The receiver reads it back with GetObjectDataUri.
                    IpcUri uri = (IpcUri)RaltaRixIPCProxy.GetUri(value);
                    this.SetObjectRefValue(uri);
                }
                else
                {
                    // Reached for any other type, for example an instance of a class that is not a
                    // virtual interface proxy.
                    throw new ApplicationException(string.Format("Unable to create IPC_VARIANT for type {0}", t));
                }
            }
        }

        /// <summary>
        /// This method returns the internal value represented by the VARIANT.
        /// </summary>
        public object GetValue(bool dispose)
        {
            object returnValue = null;

            // The switch compares the exact tag. Arrays, records, object references and VT_BYREF
            // combinations match no case and throw in the default branch; callers use GetArray,
            // GetRecord or GetObjectData for those.
            switch (this.vt)
            {
                case VARENUM.VT_BOOL:
                    // Any nonzero short converts to true, so VARIANT_TRUE (-1) round-trips.
                    returnValue = System.Convert.ToBoolean(this.boolVal);
                    break;
                case VARENUM.VT_R8:
                    returnValue = this.dblVal;
                    break;
                case VARENUM.VT_I2:
                    returnValue = this.iVal;
                    break;
                case VARENUM.VT_I4:
                    // VT_I4 yields an int for ints, enums and IntPtr values from 32-bit senders
                    // alike.
                    returnValue = this.lVal;
                    break;
                case VARENUM.VT_I8:
                    returnValue = this.llVal;
                    break;
                case VARENUM.VT_R4:
                    returnValue = this.fltVal;
                    break;
                case VARENUM.VT_DATE:
                    returnValue = System.DateTime.FromOADate(this.date);
                    break;
                case VARENUM.VT_UI2:
                    {
                        char tmpChar = (char)this.uiVal;
                        returnValue = tmpChar;
                        break;
                    }
                case VARENUM.VT_UI4:
                    returnValue = this.uintVal;
                    break;
                case VARENUM.VT_UI8:
                    returnValue = this.ullVal;
                    break;
                case VARENUM.VT_BSTR:
                    {
                        // A negative handle value is rejected before any attempt to open the
                        // block.
                        if (this.bstrVal.ToIntPtr().ToInt64() < 0)
                        {
                            string textError = string.Format("Invalid shared memory handle specified for string type variant: {0}", this.bstrVal);

                            throw new ApplicationException(textError);
                        }

                        {
                            string returnStr;
                            // The dispose argument is passed on as SharedMemory's second
                            // constructor argument. GetArray, GetArrayDataUri and GetRecord pass
                            // true for every nested element.
                            SharedMemory sm = new SharedMemory(this.bstrVal.ToIntPtr(), dispose);
                            returnStr = sm.ReadStringUnicode();
                            sm.Dispose();
                            returnValue = returnStr;
                            break;
                        }
                    }

                case VARENUM.VT_RALTARIX_LARGE_STRING:
                    {
                        // For large strings, bstrVal is the handle of a small block holding a
                        // token string. The text itself lives in the named file mapping that the
                        // token describes, which GetLargeStringValue resolves.
                        IntPtr memoryHandle = this.bstrVal.ToIntPtr();
                        if (memoryHandle == SharedMemory.INVALID_MEMORY)
                        {
                            string textError = string.Format("Invalid shared memory handle specified for large string type variant: {0}", this.bstrVal);

                            throw new ApplicationException(textError);
                        }

                        using (SharedMemory sm = new SharedMemory(this.bstrVal.ToIntPtr(), dispose))
                        {
                            // The token is read before the using block closes, so the small block
                            // is released before the mapping is opened.
                            string fileMappingToken = sm.ReadStringUnicode();

                            returnValue = GetLargeStringValue(fileMappingToken);
                        }
                        break;
                    }
                case VARENUM.VT_EMPTY:   // fall through
                case VARENUM.VT_NULL:
                case VARENUM.VT_VOID:
                    {
                        returnValue = null;
                        break;
                    }
                default:
                    {
                        throw new ApplicationException(string.Format("Variant type {0} is not supported at this time", this.vt));
                    }
            }
            return returnValue;
        }

        /// <summary>
        /// Resolves a token of the form status|byte length|mapping name, for example
        /// S|10|&lt;name&gt;. The named mapping is opened, that many bytes are copied out, and they
        /// are decoded as UTF-16.
        /// </summary>
        private static string GetLargeStringValue(string fileMappingToken)
        {
            Diagnostic.TraceVerbose(IPCLogCategory.IPC, "Large String Marshal token: <" + fileMappingToken + ">");

            // Requires exactly three fields, so a mapping name or error message containing |
            // splits into more tokens and is rejected. Only the status E is treated as an error,
            // with the message in the third field; any other status carries on.
            string[] tokens = fileMappingToken.Split('|');
            if (tokens.Length != 3)
                throw new ApplicationException("Invalid LargeString Marshal token: expected format <status (E|S)|string length|file mapping name>");

            // Check if there was an exception
            if (tokens[0].CompareTo("E") == 0)
                throw new ApplicationException("LargeString Marshal Exception: " + tokens[2]);

            // Parse file mapping length
            int fileMappingLength;
            // The second field is a byte count, not a character count. For example, 10 bytes
            // decode to 5 UTF-16 characters.
            if (!Int32.TryParse(tokens[1], out fileMappingLength))
                throw new ApplicationException("Invalid LargeString Marshal token: failed to parse File Mapping Length from <" + tokens[1] + ">");

            // The variable is reused to hold only the mapping name from here on.
            fileMappingToken = tokens[2];

            // "Open" file mapping (in order to check if it exists - started from C++)
            IntPtr fileMapping = KernelEx.OpenFileMapping(FILE_MAP_ALL_ACCESS, true, fileMappingToken);
            // OpenFileMapping returns zero when no mapping of that name can be opened.
            if (fileMapping == IntPtr.Zero)
                throw new ApplicationException("Invalid LargeString File Mapping Name");

            // Map a view of the file mapping
            IntPtr buffer = KernelEx.MapViewOfFile(fileMapping, FILE_MAP_ALL_ACCESS, 0, 0, new UIntPtr((uint)fileMappingLength));
            // The view covers only the first fileMappingLength bytes of the mapping, starting at
            // offset zero.
            if (buffer == IntPtr.Zero)
                throw new ApplicationException("Invalid LargeString File View");

            // The bytes are copied into a managed array so that the view can be unmapped before
            // decoding.
            byte[] memoryFromC = new byte[fileMappingLength];

            // Copy unmanaged/native memory to a managed array
            Marshal.Copy(buffer, memoryFromC, 0, fileMappingLength);

            // Close mapped view and file mapping
            KernelEx.UnmapViewOfFile(buffer);
            // The view is unmapped before the mapping handle is closed, the reverse of the order
            // they were opened.
            KernelEx.CloseHandle(fileMapping);

            // Convert Unicode to .NET String
            return System.Text.Encoding.Unicode.GetString(memoryFromC, 0, fileMappingLength);
        }

        /// <summary>
        /// Returns IpcUri instance for an object passed by reference (VT_RALTARIX_OBJECTDATA)
        /// This method is useful when the calling code knows the parameter is an uri instance
        /// and wishes to optimize memory allocations.
        /// </summary>
        /// <returns>An instance of IpcUri or null on error.</returns>
        /// <exception cref="InvalidOperationException">Thrown if method called for instance containing a natively stored type value.</exception>
        public object GetObjectDataUri()
        {
            // Reads only the leading IpcUri, so it works both on the short block from
            // SetObjectRefValue and on the longer one from SetObjectRefValueFull. The block is
            // opened with true.
            object uri = null;

            // Ensure we have data that this method can handle
            if (!this.IsObjectRef)
            {
                throw new InvalidOperationException("This method can only be called for object ref type VARIANT (VT_RALTARIX_OBJECTDATA)");
            }

            // lVal holds the handle of the block written by SetObjectRefValue or
            // SetObjectRefValueFull.
            using (SharedMemory sm = new SharedMemory(new IpcHandle(this.lVal), true))
            {
                IntPtr p = sm.Pointer;
                uri = Marshal.PtrToStructure(p, typeof(IpcUri));
            }

            return (uri);
        }

        /// <summary>
        /// Returns the various pieces of data that comprise a reference type parameter.
        /// </summary>
        /// <param name="parentUri">The URI of the caller reference</param>
        /// <param name="virtualInterfaceTypeName">The name of the .NET interface for the proxy class, if one is required, otherwise null.</param>
        /// <param name="virtualTargetTypeName">The name of the .NET target type for the proxy class, if one is required, otherwise null.</param>
        /// <param name="nativeTypeName">The name of the native type for the proxy class.</param>
        /// <param name="nativeVersion">The version of the proxy class.</param>
        /// <returns>An instance of IpcUri.</returns>
        /// <exception cref="InvalidOperationException">Thrown if method called for instance containing a natively stored type value.</exception>
        public object GetObjectData(out object parentUri, out string virtualInterfaceTypeName, out string virtualTargetTypeName, out string nativeTypeName, out string nativeVersion)
        {
            // Walks the layout written by SetObjectRefValueFull: two IpcUri structures followed by
            // four Int32 handles, each naming a separate string block.
            object uri = null;

            // Ensure we have data that this method can handle
            if (!this.IsObjectRef)
            {
                throw new InvalidOperationException("This method can only be called for object ref type VARIANT (VT_RALTARIX_OBJECTDATA)");
            }

            using (SharedMemory sm = new SharedMemory(new IpcHandle(this.lVal), true))
            {
                IntPtr p = sm.Pointer;

                // Uri
                uri = Marshal.PtrToStructure(p, typeof(IpcUri));
                // After each read the pointer advances by the size just read. The fields must be
                // read in exactly the order SetObjectRefValueFull wrote them.
                p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(IpcUri)));

                // Parent Uri
                parentUri = Marshal.PtrToStructure(p, typeof(IpcUri));
                p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(IpcUri)));

                // Virtual interface type name
                Int32 memId = (Int32)Marshal.PtrToStructure(p, typeof(Int32));
                p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(Int32)));

                // Virtual target type name
                Int32 memId2 = (Int32)Marshal.PtrToStructure(p, typeof(Int32));
                p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(Int32)));

                // Native type name
                Int32 memId3 = (Int32)Marshal.PtrToStructure(p, typeof(Int32));
                p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(Int32)));

                // Native version
                Int32 memId4 = (Int32)Marshal.PtrToStructure(p, typeof(Int32));

                // Each Int32 read above is the handle of its own string block, and each is opened
                // with true, like the outer block.
                using (SharedMemory sm1 = new SharedMemory(new IpcHandle(memId), true))
                {
                    virtualInterfaceTypeName = sm1.ReadStringUnicode();
                }

                using (SharedMemory sm2 = new SharedMemory(new IpcHandle(memId2), true))
                {
                    virtualTargetTypeName = sm2.ReadStringUnicode();
                }

                using (SharedMemory sm3 = new SharedMemory(new IpcHandle(memId3), true))
                {
                    nativeTypeName = sm3.ReadStringUnicode();
                }

                using (SharedMemory sm4 = new SharedMemory(new IpcHandle(memId4), true))
                {
                    nativeVersion = sm4.ReadStringUnicode();
                }
            }

            return (uri);
        }

        /// <summary>
        /// Gets the interface Id for Record types
        /// </summary>
        public Guid GetRecordInterfaceId()
        {
            // Ensure we have data that this method can handle
            if (this.vt != VARENUM.VT_RECORD)
            {
                throw new InvalidOperationException("This method can only be called for record type VARIANT (VT_RECORD)");
            }

            // Opens the block with false, unlike the true that GetRecord uses, and reads only the
            // leading Guid that SetStructValue writes there.
            SharedMemory sm = new SharedMemory(this.pvRecord, false);

            return ((Guid)sm.ReadStructure(typeof(Guid)));
        }

        /// <summary>
        /// Gets an array from the variant.
        /// </summary>
        /// <param name="arrayType">System.Type representing the type of the array</param>
        /// <exception cref="InvalidOperationException">Thrown if the variant does not have an array or the type is not an array.</exception>
        public object GetArray(Type arrayType, IInvokeManagementService invokeManagementService, System.ComponentModel.Design.ITypeResolutionService typeResolutionService)
        {
            // Ensure we have data that this method can handle
            if (!this.IsArray)
            {
                throw new InvalidOperationException("This method can only be called for type ARRAY (VT_ARRAY)");
            }

            // Ensure we have a record type in src and the dst type is an array of the proper type.
            if (!arrayType.IsArray)
            {
                throw new InvalidOperationException("Passed-in arrayType is not an array.");
            }

            // The returned array is created with this element type, so every decoded element must
            // be assignable to it.
            Type pureType = arrayType.GetElementType();

            // Array begins with the element count.
            using (SharedMemory sm = new SharedMemory(this.parray, true))
            {
                IntPtr p = sm.Pointer;

                // Next is the array count
                Int16 arrayCount = (Int16)Marshal.PtrToStructure(p, typeof(short));
                p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(Int16)));

                // Create the new array now that we know the element type and size.
                Array arr = Array.CreateInstance(pureType, (Int32)arrayCount);

                for (int i = 0; i < arrayCount; i++)
                {
                    IPC_VARIANT curVariant = (IPC_VARIANT)Marshal.PtrToStructure(p, typeof(IPC_VARIANT));
                    p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(IPC_VARIANT)));

                    // How each element is decoded depends on the declared element type, not on the
                    // element's vt. Struct elements are read as records, and object references
                    // become proxies built by RaltaRixIPCProxy.CreateProxyByType from the six
                    // parts and the two services. Everything else goes through GetValue(true).
                    if (arrayType.HasElementType)
                    {
                        Type elementType = arrayType.GetElementType();
                        if (elementType.IsValueType && !elementType.IsPrimitive)
                        {
                            // Alert we are marshalled as a record
                            arr.SetValue(curVariant.GetRecord(elementType), i);
                        }
                        else if (curVariant.IsObjectRef)
                        {
                            object parentUri;
                            string virtualInterfaceTypeName;
                            string virtualTargetTypeName;
                            string nativeTypeName;
                            string nativeVersion;
                            IpcUri uri = (IpcUri)curVariant.GetObjectData(out parentUri, out virtualInterfaceTypeName, out virtualTargetTypeName, out nativeTypeName, out nativeVersion);
                            object proxy = RaltaRixIPCProxy.CreateProxyByType(invokeManagementService, typeResolutionService, virtualInterfaceTypeName, virtualTargetTypeName, nativeTypeName, nativeVersion, uri, parentUri);

                            arr.SetValue(proxy, i);
                        }
                        else
                        {
                            arr.SetValue(curVariant.GetValue(true), i);
                        }
                    }
                    else
                    {
                        arr.SetValue(curVariant.GetValue(true), i);
                    }
                }
                return arr;
            }
        }

        /// <summary>
        /// Gets an array from the variant.
        /// </summary>
        /// <param name="arrayType">System.Type representing the type of the array</param>
        /// <exception cref="ArgumentNullException">Thrown if arrayType is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown if the variant does not have an array or the type is not an array.</exception>
        public object GetArrayDataUri(Type arrayType)
        {
            // Reads the same layout as GetArray and differs only for object-reference elements.
            // Those come back as IpcUri values from GetObjectDataUri and no proxies are built, so
            // no services are needed. The element type must therefore accept IpcUri.
            if (arrayType == null)
            {
                throw new ArgumentNullException("arrayType");
            }

            // Ensure we have data that this method can handle
            if (!this.IsArray)
            {
                throw new InvalidOperationException("This method can only be called for type ARRAY (VT_ARRAY)");
            }

            // Ensure we have a record type in src and the dst type is an array of the proper type.
            if (!arrayType.IsArray)
            {
                throw new InvalidOperationException("Passed-in arrayType is not an array.");
            }

            Type pureType = arrayType.GetElementType();

            // Array begins with the element count.
            using (SharedMemory sm = new SharedMemory(this.parray, true))
            {
                IntPtr p = sm.Pointer;

                // Next is the array count
                Int16 arrayCount = (Int16)Marshal.PtrToStructure(p, typeof(short));
                p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(Int16)));

                // Create the new array now that we know the element type and size.
                Array arr = Array.CreateInstance(pureType, (Int32)arrayCount);

                for (int i = 0; i < arrayCount; i++)
                {
                    IPC_VARIANT curVariant = (IPC_VARIANT)Marshal.PtrToStructure(p, typeof(IPC_VARIANT));
                    p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(IPC_VARIANT)));

                    if (arrayType.HasElementType)
                    {
                        Type elementType = arrayType.GetElementType();
                        if (elementType.IsValueType && !elementType.IsPrimitive)
                        {
                            // Alert we are marshalled as a record
                            arr.SetValue(curVariant.GetRecord(elementType), i);
                        }
                        else if (curVariant.IsObjectRef)
                        {
                            // Only the URI is read here, so the shorter block written by
                            // SetObjectRefValue is enough for these elements.
                            object uri = curVariant.GetObjectDataUri();

                            arr.SetValue(uri, i);
                        }
                        else
                        {
                            arr.SetValue(curVariant.GetValue(true), i);
                        }
                    }
                    else
                    {
                        arr.SetValue(curVariant.GetValue(true), i);
                    }
                }
                return arr;
            }
        }

        /// <summary>
        /// Gets a record from the variant.
        /// </summary>
        /// <param name="recordType">System.Type representing the record</param>
        /// <returns>Object with type equal to recordType</returns>
        /// <exception cref="InvalidOperationException">Thrown if the variant does not have a record.</exception>
        /// <exception cref="ApplicationException">Thrown if the record does not have a default constructor, or if it does not contain all fields required by a record.</exception>
        public object GetRecord(Type recordType)
        {
            // Ensure we have data that this method can handle
            if (this.vt != VARENUM.VT_RECORD)
            {
                throw new InvalidOperationException("This method can only be called for record type VARIANT (VT_RECORD)");
            }

            // This will CloseHandle the pvRecord
            using (SharedMemory sm = new SharedMemory(this.pvRecord, true))
            {
                IntPtr p = sm.Pointer;

                Type actualRecordType = recordType;
                // A by-ref record type is unwrapped to its element type before the instance is
                // created and its fields are looked up.
                bool isByRef = recordType.HasElementType;
                if (isByRef)
                {
                    actualRecordType = recordType.GetElementType();
                }

                // Create a new instance of the struct.
                // This seems to work in all conditions, but causes a warning.
                // This warning is normally thrown when the default constructor is missing.
                object retVal = Activator.CreateInstance(actualRecordType);
                if (retVal == null)
                {
                    throw new ApplicationException(String.Format("Struct {0} does not have a default constructor and cannot be unmarshalled", actualRecordType));
                }

                // Skip over Guid since this has been added for supporting
                // proxies in the future.
                Guid recGuid = (Guid)Marshal.PtrToStructure(p, typeof(Guid));
                p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(Guid)));

                // Member count as an Int16, followed by one name-plus-variant entry per member, as
                // written by SetStructValue.
                Int16 memberCount = (Int16)Marshal.PtrToStructure(p, typeof(Int16));
                p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(Int16)));

                for (UInt16 i = 0; i < memberCount; i++)
                {
                    // nameLen is a byte count, characters × 2, while PtrToStringUni takes
                    // characters, so it is halved; the pointer still advances the full byte count.
                    // For example, a field called Name has nameLen 8, reads 4 characters and
                    // advances 8 bytes.
                    Int32 nameLen = (Int32)Marshal.PtrToStructure(p, typeof(Int32));
                    p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(Int32)));

                    String strName = Marshal.PtrToStringUni(p, (nameLen / 2));
                    p = IPC_VARIANT.AdjustPointer(p, nameLen);

                    IPC_VARIANT memberVariant = (IPC_VARIANT)Marshal.PtrToStructure(p, typeof(IPC_VARIANT));
                    p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(IPC_VARIANT)));

                    // Reflect over the defined structure fields to set our struct
                    System.Reflection.FieldInfo fi = actualRecordType.GetField(strName,
                                                        System.Reflection.BindingFlags.Public |
                                                        System.Reflection.BindingFlags.NonPublic | 
                                                        System.Reflection.BindingFlags.Instance);
                    // Fields are matched by name, including non-public ones, so entry order in the
                    // block does not have to match declaration order. A name missing from the
                    // receiving type throws. Receiving-type fields that are absent from the block
                    // keep their default values.
                    if (fi == null)
                    {
                        throw new ApplicationException(String.Format("Struct {0} does not contain a field with name {1} and cannot be unmarshalled", actualRecordType, strName));
                    }

                    if (memberVariant.IsRecord)
                    {
                        // Nested records recurse with the field's declared type. Other members are
                        // decoded with GetValue(true), so their runtime type must suit the field.
                        fi.SetValue(retVal, memberVariant.GetRecord(fi.FieldType));
                    }
                    else
                    {
                        fi.SetValue(retVal, memberVariant.GetValue(true));
                    }
                }

                // retVal is a boxed struct, so each FieldInfo.SetValue above wrote into this same
                // box. Unboxing it into a typed local first would have discarded those writes.
                return retVal;
            }
        }

        /// <summary>
        /// Writes two URIs followed by four Int32 handles, each pointing to a separate string
        /// block; GetObjectData reads them back in the same order. The block size is 2 ×
        /// SizeOf(IpcUri) + 16.
        /// </summary>
        public void SetObjectRefValueFull(IpcUri uri, IpcUri parentUri, string virtualInterfaceTypeName, string virtualTargetTypeName, string nativeTypeName, string nativeVersion)
        {
            int len = (Marshal.SizeOf(uri.GetType()) * 2) + (Marshal.SizeOf(typeof(int)) * 4);
            SharedMemory sm = new SharedMemory(len);
            IntPtr p = sm.Pointer;

            Marshal.StructureToPtr(uri, p, true);
            p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(uri.GetType()));

            Marshal.StructureToPtr(parentUri, p, true);
            // The parent URI is advanced by the size of uri's type, so both structures are assumed
            // to be IpcUri.
            p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(uri.GetType()));

            SharedMemory sm1 = new SharedMemory(virtualInterfaceTypeName);
            // Each handle is narrowed to Int32 because GetObjectData reads each slot back as an
            // Int32.
            Marshal.WriteInt32(p, sm1.Handle.ToInt32());
            p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(int)));

            SharedMemory sm2 = new SharedMemory(virtualTargetTypeName);
            Marshal.WriteInt32(p, sm2.Handle.ToInt32());
            p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(int)));

            SharedMemory sm3 = new SharedMemory(nativeTypeName);
            Marshal.WriteInt32(p, sm3.Handle.ToInt32());
            p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(int)));

            SharedMemory sm4 = new SharedMemory(nativeVersion);
            Marshal.WriteInt32(p, sm4.Handle.ToInt32());

            vt = VARENUM.VT_RALTARIX_OBJECTDATA;
            // The outer block's handle goes into lVal, where IsObjectRef callers and GetObjectData
            // expect it.
            lVal = sm.Handle.ToInt32();
        }

        /// <summary>
        /// The block holds only the URI, which matches what GetObjectDataUri reads. GetObjectData
        /// expects the longer layout from SetObjectRefValueFull instead.
        /// </summary>
        private void SetObjectRefValue(IpcUri uri)
        {
            int len = Marshal.SizeOf(uri.GetType());
            SharedMemory sm = new SharedMemory(len);
            IntPtr p = sm.Pointer;

            Marshal.StructureToPtr(uri, p, true);
            p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(uri.GetType()));

            vt = VARENUM.VT_RALTARIX_OBJECTDATA;
            lVal = sm.Handle.ToInt32();
        }

        /// <summary>
        /// Sets the internal state of the variant to be an array of data.
        /// </summary>
        /// <param name="value">Array of data.</param>
        /// <param name="marshalType">Type determining how to marshal the value.</param>
        private void SetArrayValue(System.Array value, Type marshalType)
        {
            // Allocate a memory block that can hold all the elements
            int len = Marshal.SizeOf(typeof(short)) + (value.Length * Marshal.SizeOf(typeof(IPC_VARIANT)));
            // The size is an Int16 count plus one variant slot per element. For example, three
            // elements need 2 + 3 × SizeOf(IPC_VARIANT) bytes.
            SharedMemory sm = new SharedMemory(len);
            IntPtr p = sm.Pointer;

            // Array begins with the element count.
            Marshal.WriteInt16(p, (Int16)value.Length);
            // The count is written first so that GetArray knows how many variants follow.
            p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(Int16)));

            // Marshal the array items into the shared memory block. Also check the type
            // of the items that are being marshalled so we can set the marshalType of the
            // array correctly (based on the itemType).
            VARENUM arrMarshalType = VARENUM.VT_NULL;

            // Items that are already IPC_VARIANT are copied as they are. Others go through
            // SetValue with the element type, which may allocate further blocks for strings or
            // records whose handles stay inside the element.
            foreach (object item in value)
            {
                IPC_VARIANT itemVariant;

                if (item is IPC_VARIANT)
                {
                    itemVariant = (IPC_VARIANT)item;
                }
                else
                {
                    itemVariant = new IPC_VARIANT();
                    itemVariant.SetValue(item, marshalType);
                }

                Marshal.StructureToPtr(itemVariant, p, true);
                p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(IPC_VARIANT)));
                // The array tag takes the first element type that is not VT_NULL. For example,
                // [null, 5] gives VT_ARRAY | VT_I4, and an empty array gives VT_ARRAY | VT_NULL.
                if (arrMarshalType == VARENUM.VT_NULL)
                {
                    // If we have not set the marshal type, use this one
                    arrMarshalType = itemVariant.vt;
                }
            }

            // Signal that we have an array
            this.vt = VARENUM.VT_ARRAY | arrMarshalType;
            // Only the handle of the block is kept; the receiver opens it through parray in
            // GetArray.
            this.parray = new IpcHandle(sm.Handle);
        }

        /// <summary>
        /// Sets the internal state of the variant to be a struct.
        /// </summary>
        /// <param name="value">Struct data.</param>
        /// <param name="type">Type of the struct.</param>
        private void SetStructValue(Object value, Type type)
        {
            // Determine the length of the data
            int len = Marshal.SizeOf(typeof(Guid)) + Marshal.SizeOf(typeof(Int16)); // Size of Guid, number of members

            // Reflect over the defined structure fields to write out only the struct information we need.
            System.Reflection.FieldInfo[] fArr = type.GetFields(System.Reflection.BindingFlags.Public |
                                                  System.Reflection.BindingFlags.NonPublic |
                                                  System.Reflection.BindingFlags.Instance);
            // Each field needs a 4-byte name length, its UTF-16 name and one variant. Fields X and
            // Name need 16 + 2 + (4 + 2 + S) + (4 + 8 + S) bytes in total, where S =
            // SizeOf(IPC_VARIANT).
            foreach (System.Reflection.FieldInfo fi in fArr)
            {
                // name length,          name,         sizeof(IPC_VARIANT)
                len += (Marshal.SizeOf(typeof(Int32)) + fi.Name.Length * 2 + Marshal.SizeOf(typeof(IPC_VARIANT)));
            }

            // The size computed above has to match the bytes written below exactly, because each
            // write advances p by the same amounts.
            SharedMemory sm = new SharedMemory(len);
            IntPtr p = sm.Pointer;

            // Record begins with the Guid for the type.
            Marshal.StructureToPtr(Marshal.GenerateGuidForType(type), p, true);
            // The Guid comes from Marshal.GenerateGuidForType. GetRecord skips over it, and
            // GetRecordInterfaceId returns it.
            p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(Guid)));

            // The next portion of the record is the number of members.
            Marshal.WriteInt16(p, (Int16)fArr.Length);
            // The member count is written as an Int16, which GetRecord reads back with the same
            // width.
            p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(Int16)));

            // Marshal each field's name and value into the shared memory block.
            foreach (System.Reflection.FieldInfo fi in fArr)
            {
                // Write out the length and then the name
                Marshal.WriteInt32(p, (int)(fi.Name.Length * 2));
                // The name length is written in bytes, characters × 2, which equals the length of
                // Encoding.Unicode.GetBytes and so agrees with the size computed above.
                p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(Int32)));

                byte[] bName = System.Text.Encoding.Unicode.GetBytes(fi.Name);
                Marshal.Copy(bName, 0, p, bName.Length);
                p = IPC_VARIANT.AdjustPointer(p, bName.Length);

                // Write the value next
                IPC_VARIANT itemVariant = new IPC_VARIANT();
                Object oValue = fi.GetValue(value);
                // Each field is marshalled by its declared type through SetValue. Nested struct
                // fields therefore become nested records, and string fields get their own blocks.
                itemVariant.SetValue(oValue, fi.FieldType);

                Marshal.StructureToPtr(itemVariant, p, true);
                p = IPC_VARIANT.AdjustPointer(p, Marshal.SizeOf(typeof(IPC_VARIANT)));
            }

            // Signal that we have a record
            this.vt = VARENUM.VT_RECORD;
            // The record block's handle is stored in pvRecord, which GetRecord and
            // GetRecordInterfaceId open.
            this.pvRecord = new IpcHandle(sm.Handle);
        }

        /// <summary>
        /// Steps a pointer forward by a byte count using integer arithmetic of the process's
        /// pointer width. For example, address 0x1000 advanced by 2 gives 0x1002.
        /// </summary>
        private static IntPtr AdjustPointer(IntPtr pointer, int adjustment)
        {
            if (IntPtr.Size == 4)
            {
                return new IntPtr(pointer.ToInt32() + adjustment);
            }
            else
            {
                return new IntPtr(pointer.ToInt64() + adjustment);
            }
        }
    }
}
