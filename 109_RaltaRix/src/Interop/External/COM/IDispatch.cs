using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DISPPARAMS = System.Runtime.InteropServices.ComTypes.DISPPARAMS;
using EXCEPINFO = System.Runtime.InteropServices.ComTypes.EXCEPINFO;
using INVOKEKIND = System.Runtime.InteropServices.ComTypes.INVOKEKIND;

namespace RaltaRix.Interop.External.COM
{
    /// <summary>
    /// The COM IDispatch interface. GetIDsOfNames and Invoke hand back their HRESULT.
    /// </summary>
    [ComImport]
    [Guid("00020400-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDispatch
    {
        int GetTypeInfoCount();

        ITypeInfo GetTypeInfo(int iTInfo, int lcid);

        [PreserveSig]
        int GetIDsOfNames(ref Guid riid, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] rgszNames,
            int cNames, int lcid, [Out, MarshalAs(UnmanagedType.LPArray)] int[] rgDispId);

        [PreserveSig]
        int Invoke(int dispIdMember, ref Guid riid, int lcid, INVOKEKIND wFlags, ref DISPPARAMS pDispParams,
            [Out, MarshalAs(UnmanagedType.LPArray)] object[] pVarResult, ref EXCEPINFO pExcepInfo,
            [Out, MarshalAs(UnmanagedType.LPArray)] IntPtr[] puArgErr);
    }
}
