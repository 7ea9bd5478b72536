// Stands in for Interop.SHDocVw.dll: the interop interfaces of Internet Explorer's browser object.
// Internet Explorer implements them through COM, which this machine does not have; here they are plain
// interfaces with the members the product calls.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SHDocVw
{
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    public interface IWebBrowser2
    {
    }

    [Guid("0002DF05-0000-0000-C000-000000000046")]
    public interface IWebBrowserApp
    {
    }
}
