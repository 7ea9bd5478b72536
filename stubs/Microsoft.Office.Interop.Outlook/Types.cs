// Stands in for Microsoft.Office.Interop.Outlook.dll: the application class.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>Starts Outlook through COM. This machine has no COM and no Outlook, so creating it fails as it does where
    /// the class is not registered.</summary>
    public class ApplicationClass : Application
    {
        public ApplicationClass()
        {
            throw new COMException("Class not registered: Microsoft Outlook needs Windows COM.", unchecked((int)0x80040154));
        }

        // The constructor never returns, so no instance exists to answer these.
        private static Exception NoInstance() => new InvalidOperationException();

        public virtual object CreateItem(OlItemType p0) => throw NoInstance();
        public virtual object DefaultProfileName { get => throw NoInstance(); }
        public virtual NameSpace GetNamespace(string p0) => throw NoInstance();
        public virtual void Quit() => throw NoInstance();
        public virtual NameSpace Session { get => throw NoInstance(); }
        public virtual string Version { get => throw NoInstance(); }
    }
}
