/*
 * Designer view contract covering several areas. These are the Windows Forms designer host, cursor
 * and view size; scrolling to a block by identity, text, object or part id; and clipboard, delete,
 * select-all and undo/redo commands. It also covers zoom and document position control, with
 * change events.
 */
using Northwoods.Go;
using RaltaRix.Automation.Design.Models;
using RaltaRix.Automation.Model;
using RaltaRix.Design;
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Automation.Design
{
    public interface IAutomationView
    {
        IDesignerHost DesignerHost { get; }
        Cursor DefaultCursor { get; set; }
        Point IntellisenseLocation { get; }

        /// <summary>
        /// The four ScrollToVisible overloads find their target by component identity, text, any
        /// object or part id. Each takes a select flag and returns a bool.
        /// </summary>
        bool ScrollToVisible(ComponentIdentity hostId, bool select);
        bool ScrollToVisible(string text, bool select);
        bool ScrollToVisible(object obj, bool select);
        bool ScrollToVisible(int partId, bool select);
        string GetBlockFullName(ComponentIdentity hostId);
        int ViewWidth { get; }
        int ViewHeight { get; }
        void CreateInstance(Type type);
        void ScaleAutomationDocument(Single scaleFactor);
        void SelectAll();
        void Delete();
        /// <summary>
        /// Each edit command has a matching Can method that callers can check before invoking it.
        /// </summary>
        bool CanDelete();
        void Cut();
        bool CanCut();
        void Copy();
        bool CanCopy();
        void Paste();
        bool CanPaste();
        void Undo();
        bool CanUndo();
        void Redo();
        bool CanRedo();
        /// <summary>
        /// The scale is read as a float but written as a double through UpdateDocScale.
        /// </summary>
        float GetDocScale();
        PointF GetDocPosition();
        void UpdateDocScale(double scale);
        void UpdateDocPosition(PointF position);
        void UpdateModel(AutomationPropertiesModel model);
        void FitToView();
        void ExecuteShortcut(AutomationShortcut shortcut);
        void SetReviewReadOnly(bool isReadOnly);
        
        /// <summary>
        /// ZoomScaleChanged carries ZoomScaleChangeEventArgs, while DocScaleChanged uses plain
        /// EventArgs.
        /// </summary>
        event EventHandler<ZoomScaleChangeEventArgs> ZoomScaleChanged;
        event EventHandler DocScaleChanged;
    }
}
