/*
 * Provides a COM-creatable class that implements ITypeLib in form only: every member throws
 * NotSupportedException, so any call made through it fails. The fixed Guid lets COM create it, and
 * ClassInterfaceType.None exposes only ITypeLib with no generated class interface.
 * ComSourceInterfaces also declares ITypeLib as its event source interface.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Torrovio.Tlb.Interop
{
    [ComVisible(true)]
    [Guid("0529d78d-3836-46d3-a4a2-d7f460b59a32")]
    [ComSourceInterfaces(typeof(ITypeLib))]
    [ClassInterface(ClassInterfaceType.None)]
    public class TypeLibDummy : ITypeLib
    {
        public void FindName(string szNameBuf, int lHashVal, ITypeInfo[] ppTInfo, int[] rgMemId, ref short pcFound)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Because this throws, passing the object to GetBaseNameForTypeLibrary fails instead of
        /// yielding a name.
        /// </summary>
        public void GetDocumentation(int index, out string strName, out string strDocString, out int dwHelpContext, out string strHelpFile)
        {
            throw new NotSupportedException();
        }

        public void GetLibAttr(out IntPtr ppTLibAttr)
        {
            throw new NotSupportedException();
        }

        public void GetTypeComp(out ITypeComp ppTComp)
        {
            throw new NotSupportedException();
        }

        public void GetTypeInfo(int index, out ITypeInfo ppTI)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This throws rather than returning zero, so callers cannot treat the object as an empty
        /// library.
        /// </summary>
        public int GetTypeInfoCount()
        {
            throw new NotSupportedException();
        }

        public void GetTypeInfoOfGuid(ref Guid guid, out ITypeInfo ppTInfo)
        {
            throw new NotSupportedException();
        }

        public void GetTypeInfoType(int index, out System.Runtime.InteropServices.ComTypes.TYPEKIND pTKind)
        {
            throw new NotSupportedException();
        }

        public bool IsName(string szNameBuf, int lHashVal)
        {
            throw new NotSupportedException();
        }

        public void ReleaseTLibAttr(IntPtr pTLibAttr)
        {
            throw new NotSupportedException();
        }
    }
}
