using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace RaltaRix.Utils.Interop
{
    /// <summary>
    /// The COM IProvideClassInfo interface: hands out the type information of an object's coclass.
    /// </summary>
    [ComImport]
    [Guid("B196B283-BAB4-101A-B69C-00AA00341D07")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IProvideClassInfo
    {
        ITypeInfo GetClassInfo();
    }
}
