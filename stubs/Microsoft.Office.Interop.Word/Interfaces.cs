// Stands in for Microsoft.Office.Interop.Word.dll: the COM interop interfaces of Microsoft Word.
// Word implements them through COM, which this machine does not have; here they are plain interfaces with
// the members the product calls.
using System;
using System.Collections;

namespace Microsoft.Office.Interop.Word
{
    public interface _Application
    {
    }

    public interface Application : _Application
    {
    }

    public interface Documents : IEnumerable
    {
    }

    public interface _Document
    {
    }

    public interface Document : _Document
    {
    }

}
