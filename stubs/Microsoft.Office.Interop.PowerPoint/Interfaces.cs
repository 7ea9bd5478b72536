// Stands in for Microsoft.Office.Interop.PowerPoint.dll: the COM interop interfaces of Microsoft PowerPoint.
// PowerPoint implements them through COM, which this machine does not have; here they are plain interfaces with
// the members the product calls.
using System;
using System.Collections;

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface _Application
    {
        void Activate();
        Presentation ActivePresentation { get; }
        object Build { get; }
        PpAlertLevel DisplayAlerts { get; set; }
        float Height { get; set; }
        float Left { get; set; }
        Presentations Presentations { get; }
        void Quit();
        object Run(string p0, object p1, object p2, object p3, object p4, object p5);
        float Top { get; set; }
        object Version { get; }
        Microsoft.Office.Core.MsoTriState Visible { get; set; }
        float Width { get; set; }
    }

    public interface Application : _Application, EApplication_Event
    {
    }

    public interface EApplication_Event
    {
    }

    public interface Presentations : IEnumerable
    {
        _Presentation Add(object p0);
        int Count { get; }
        _Presentation Open(object p0, object p1, object p2, object p3);
    }

    public interface _Presentation
    {
        _Application Application { get; }
        void ApplyTheme(string p0);
        void Close();
        string FullName { get; }
        Slides Slides { get; }
        void Save();
        void SaveAs(object p0, PpSaveAsFileType p1, object p2);
        void SaveAs(string p0, PpSaveAsFileType p1, object p2);
        void UpdateLinks();
    }

    public interface Presentation : _Presentation
    {
        SlideShowSettings SlideShowSettings { get; }
        SlideShowWindow SlideShowWindow { get; }
    }

    public interface Slides : IEnumerable
    {
        _Slide Add(int p0, PpSlideLayout p1);
        int Count { get; }
        void Paste(int p0);
        Slide this[object index] { get; }
    }

    public interface _Slide
    {
    }

    public interface Slide : _Slide
    {
        Shapes Shapes { get; }
        SlideShowTransition SlideShowTransition { get; }
        void Copy();
        void Cut();
        void Delete();
        void Select();
    }

    public interface SlideRange : IEnumerable
    {
    }

    public interface Shapes : IEnumerable
    {
        void AddPicture(string p0, object p1, object p2, object p3, object p4, object p5, object p6);
        int Count { get; }
        ShapeRange Paste();
        Shape this[object Index] { get; }
    }

    public interface Shape
    {
        Microsoft.Office.Core.MsoTriState HasTextFrame { get; }
        TextFrame TextFrame { get; }
        float Left { get; set; }
        float Top { get; set; }
        float Width { get; set; }
        float Height { get; set; }
    }

    public interface TextFrame
    {
        TextRange TextRange { get; }
    }

    public interface TextRange
    {
        string Text { get; set; }
        Font Font { get; }
    }

    public interface Font
    {
        string Name { get; set; }
        float Size { get; set; }
        ColorFormat Color { get; }
        Microsoft.Office.Core.MsoTriState Bold { get; set; }
        Microsoft.Office.Core.MsoTriState Italic { get; set; }
        Microsoft.Office.Core.MsoTriState Underline { get; set; }
    }

    public interface ColorFormat
    {
        int RGB { get; set; }
    }

    public interface SlideShowTransition
    {
        PpEntryEffect EntryEffect { get; set; }
        PpTransitionSpeed Speed { get; set; }
        float AdvanceTime { get; set; }
        Microsoft.Office.Core.MsoTriState AdvanceOnTime { get; set; }
        Microsoft.Office.Core.MsoTriState AdvanceOnClick { get; set; }
    }

    public interface ShapeRange : IEnumerable
    {
        object Height { get; set; }
        object Left { get; set; }
        object Top { get; set; }
        object Width { get; set; }
    }

    public interface Selection
    {
    }

    public interface SlideShowWindow
    {
        SlideShowView View { get; }
    }

    public interface DocumentWindow
    {
    }

    public interface ProtectedViewWindow
    {
    }

    public interface Effect
    {
    }

    public interface SlideShowSettings
    {
        PpSlideShowRangeType RangeType { get; set; }
        int StartingSlide { get; set; }
        int EndingSlide { get; set; }
        SlideShowWindow Run();
    }

    public interface SlideShowView
    {
        void Exit();
    }

}
