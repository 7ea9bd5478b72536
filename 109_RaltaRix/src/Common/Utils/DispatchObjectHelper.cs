/*
 * Calls methods on a COM object through late binding. A method name is first resolved to its
 * DISPID with IDispatch.GetIDsOfNames, then IDispatch.Invoke is called with the arguments packed
 * into a DISPPARAMS block of VARIANTs. Name resolution and invocation both use the calling
 * thread's locale. Both turn a failing HRESULT into an exception rather than returning it.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices.ComTypes;
using RaltaRix.Interop.External.COM;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Common.Utils
{
    /// <summary>Manages dispatch object invokations.</summary>
    public class DispatchObjectHelper
    {
        #region Manage Invokation And Get DISPID(s)

        /// <summary>Gets the DISPID of the specified COM methods for the given IDispatch interface.
        /// </summary>
        /// <param name="dispatchObject">The IDispatch Object.</param>
        /// <param name="names">Collection containing name of methods for which the DISPID is to be fetched.</param>
        /// <returns>Collection of DISPIDs.</returns>
        public static int[] GetDispIdOfNames(IDispatch dispatchObject, string[] names)
        {
            // GetIDsOfNames requires IID_NULL, which is the empty GUID.
            Guid riid = Guid.Empty;
            int[] rgDispids = new int[names.Length];
            // Names are resolved for the calling thread's locale, the same locale that
            // InvokeMethod later passes to Invoke.
            int lcid = (int)Kernel.GetThreadLocale();
            //Get the DisPId for above method
            int ret = dispatchObject.GetIDsOfNames(ref riid, names, names.Length, lcid, rgDispids);
            const int DISPID_UNKNOWN = -2147352570; //DISP_E_UNKNOWNNAME
            // A negative HRESULT means failure. An unknown name gets its own exception type
            // carrying the requested names; any other failure becomes a COMException with the
            // HRESULT as its error code.
            if (ret < 0)
            {
                if (ret == DISPID_UNKNOWN)
                {
                    throw new UnknownNameDispIdException(names, "Unable to get DISPID for given names.");
                }
                throw new System.Runtime.InteropServices.COMException("Unable to get DISPID for given names. COM Error: " + ret, ret);
            }
            return rgDispids;
        }

        /// <summary>Gets the DISPID of the specified COM method for the given IDispatch interface.</summary>
        /// <param name="dispatchObject">The IDispatch Object.</param>
        /// <param name="name">Name of method for which the DISPID is to be fetched.</param>
        /// <returns>The DISPID corresponding to the get from name.</returns>
        /// <see cref="DispatchObjectHelper.GetDispIdOfNames"/>
        public static int GetDispIdOfName(IDispatch dispatchObject, string name)
        {
            int[] ids = GetDispIdOfNames(dispatchObject, new string[] { name });
            // Exactly one name was requested, so the result holds exactly one DISPID.
            return ids[0];
        }

        /// <summary>Invokes the method using IDispatch by supplying name of the method.
        /// </summary>
        /// <param name="dispatchObject">The IDispatch Object.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="arguments">The arguments.</param>
        /// <returns>The method return value.</returns>
        public static object[] InvokeMethod(IDispatch dispatchObject, string methodName, object[] arguments)
        {
            int dispId = GetDispIdOfName(dispatchObject, methodName);
            return InvokeMethod(dispatchObject, dispId, arguments);
        }

        /// <summary>Invokes the method using IDispatch by supplying the DISPID.</summary>
        /// <param name="dispatchObject">The IDispatch Object</param>
        /// <param name="dispId">The DISPID of the method.</param>
        /// <param name="arguments">The arguments.</param>
        /// <returns>The method return value.</returns>
        public static object[] InvokeMethod(IDispatch dispatchObject, int dispId, object[] arguments)
        {
            //Reverse the arguments
            if (arguments != null)
            {
                // DISPPARAMS holds arguments in reverse order, so arguments (a, b, c) are passed
                // as c, b, a; the array is cloned so the caller's array keeps its original order.
                arguments = (object[])arguments.Clone();
                Array.Reverse(arguments);
            }
            //Fill in DISPPARAMS struct
            DISPPARAMS dispParams = new DISPPARAMS
            {
                rgvarg = (arguments == null) ? IntPtr.Zero : VariantHelper.ArrayToVariantVector(arguments),
                cArgs = (arguments == null) ? 0 : arguments.Length,
                rgdispidNamedArgs = IntPtr.Zero,
                cNamedArgs = 0
            };

            Guid riid = Guid.Empty;
            // One-element array handed to Invoke and returned to the caller as the method's
            // result.
            object[] excepInfo = new object[1];
            EXCEPINFO pExcepInfo;
            pExcepInfo = new EXCEPINFO();
            try
            {
                //invoke the method
                int ret = dispatchObject.Invoke(dispId, ref riid, (int)Kernel.GetThreadLocale(),
                    INVOKEKIND.INVOKE_FUNC, ref dispParams, excepInfo, ref pExcepInfo, null);
                if (ret < 0)
                {
                    // The HRESULT is turned into readable text through Win32Exception and then
                    // wrapped in a COMException that keeps the original code.
                    string errMsg = new Win32Exception(ret).Message;
                    throw new System.Runtime.InteropServices.COMException("Error occurred while calling IDispatch.Invoke : " + errMsg, ret);
                }
                return excepInfo;
            }
            finally
            {
                //free variant vector
                if (dispParams.rgvarg != IntPtr.Zero)
                {
                    // The VARIANT vector built above is freed whether Invoke succeeded, failed or
                    // threw; cArgs tells the helper how many VARIANTs to clear.
                    VariantHelper.FreeVariantVector(dispParams.rgvarg, dispParams.cArgs);
                }
            }
        }
        #endregion
    }
}
