// Stands in for Microsoft.Office.Interop.Excel.dll: the application class.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Starts Excel through COM. This machine has no COM and no Excel, so creating it fails as it does where
    /// the class is not registered.</summary>
    public class ApplicationClass : Application
    {
        public ApplicationClass()
        {
            throw new COMException("Class not registered: Microsoft Excel needs Windows COM.", unchecked((int)0x80040154));
        }

        // The constructor never returns, so no instance exists to answer these.
        private static Exception NoInstance() => new InvalidOperationException();

        public virtual Range ActiveCell { get => throw NoInstance(); }
        public virtual object ActiveSheet { get => throw NoInstance(); }
        public virtual Workbook ActiveWorkbook { get => throw NoInstance(); }
        public virtual bool AskToUpdateLinks { get => throw NoInstance(); set => throw NoInstance(); }
        public virtual object Build { get => throw NoInstance(); }
        public virtual Range Cells { get => throw NoInstance(); }
        public virtual bool DisplayAlerts { get => throw NoInstance(); set => throw NoInstance(); }
        public virtual bool EnableEvents { get => throw NoInstance(); set => throw NoInstance(); }
        public virtual double Height { get => throw NoInstance(); set => throw NoInstance(); }
        public virtual int Hwnd { get => throw NoInstance(); }
        public virtual double Left { get => throw NoInstance(); set => throw NoInstance(); }
        public virtual void Quit() => throw NoInstance();
        public virtual RangeIndexer Range { get => throw NoInstance(); }
        public virtual object Run(string p0, object p1, object p2, object p3, object p4, object p5, object p6, object p7, object p8, object p9, object p10, object p11, object p12, object p13, object p14, object p15, object p16, object p17, object p18, object p19, object p20, object p21, object p22, object p23, object p24, object p25, object p26, object p27, object p28, object p29, object p30) => throw NoInstance();
        public virtual bool ScreenUpdating { get => throw NoInstance(); set => throw NoInstance(); }
        public virtual double Top { get => throw NoInstance(); set => throw NoInstance(); }
        public virtual object Version { get => throw NoInstance(); }
        public virtual bool Visible { get => throw NoInstance(); set => throw NoInstance(); }
        public virtual double Width { get => throw NoInstance(); set => throw NoInstance(); }
        public virtual Windows Windows { get => throw NoInstance(); }
        public virtual Workbooks Workbooks { get => throw NoInstance(); }
        public virtual Sheets Worksheets { get => throw NoInstance(); }
        public virtual bool Interactive { get => throw NoInstance(); set => throw NoInstance(); }
    }
}
