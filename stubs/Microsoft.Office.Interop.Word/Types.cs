// Stands in for Microsoft.Office.Interop.Word.dll: the application class.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>Starts Word through COM. This machine has no COM and no Word, so creating it fails as it does where
    /// the class is not registered.</summary>
    public class ApplicationClass : Application
    {
        public ApplicationClass()
        {
            throw new COMException("Class not registered: Microsoft Word needs Windows COM.", unchecked((int)0x80040154));
        }

        // The constructor never returns, so no instance exists to answer these.
        private static Exception NoInstance() => new InvalidOperationException();


    }
}
