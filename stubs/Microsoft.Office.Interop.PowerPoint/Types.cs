// Stands in for Microsoft.Office.Interop.PowerPoint.dll: the application class.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>Starts PowerPoint through COM. This machine has no COM and no PowerPoint, so creating it fails as it does where
    /// the class is not registered.</summary>
    public class ApplicationClass : Application
    {
        public ApplicationClass()
        {
            throw new COMException("Class not registered: Microsoft PowerPoint needs Windows COM.", unchecked((int)0x80040154));
        }

        // The constructor never returns, so no instance exists to answer these.
        private static Exception NoInstance() => new InvalidOperationException();

        public virtual void Activate() => throw NoInstance();
        public virtual Presentation ActivePresentation { get => throw NoInstance(); }
        public virtual object Build { get => throw NoInstance(); }
        public virtual PpAlertLevel DisplayAlerts { get => throw NoInstance(); set => throw NoInstance(); }
        public virtual float Height { get => throw NoInstance(); set => throw NoInstance(); }
        public virtual float Left { get => throw NoInstance(); set => throw NoInstance(); }
        public virtual Presentations Presentations { get => throw NoInstance(); }
        public virtual void Quit() => throw NoInstance();
        public virtual object Run(string p0, object p1, object p2, object p3, object p4, object p5) => throw NoInstance();
        public virtual float Top { get => throw NoInstance(); set => throw NoInstance(); }
        public virtual object Version { get => throw NoInstance(); }
        public virtual Microsoft.Office.Core.MsoTriState Visible { get => throw NoInstance(); set => throw NoInstance(); }
        public virtual float Width { get => throw NoInstance(); set => throw NoInstance(); }
    }
}
