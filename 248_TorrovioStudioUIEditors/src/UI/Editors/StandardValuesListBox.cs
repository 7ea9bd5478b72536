/*
 * Owner-drawn WinForms list used as drop-down content for standard values. Each row shows the
 * value's text from the editor service and, when that service can paint values, a small framed
 * preview to the left of the text. Text width follows the view service width, and the list height
 * is capped at 200 pixels.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using Torrovio.Studio.UI.Editors.Services;

namespace Torrovio.Studio.UI.Editors.UI.Editors
{
    /// <summary>
    /// This class implements a specialized ListBox that displays the available values of a
    /// standard values type editor.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [System.ComponentModel.DesignerCategory("Code")]
    internal class StandardValuesListBox : ListBox
    {
        private readonly IUIEditorViewService mEditorViewService;
        private readonly IUIEditorService mEditorService;

        #region Constructor

        public StandardValuesListBox(IUIEditorViewService editorViewService, IUIEditorService editorService)
        {
            // Both services are required because drawing reads the view width and asks the editor
            // service for previews and text.
            if (editorViewService == null)
            {
                throw new ArgumentNullException("editorViewService");
            }
            if (editorService == null)
            {
                throw new ArgumentNullException("editorService");
            }
            mEditorViewService = editorViewService;
            mEditorService = editorService;
            BorderStyle = BorderStyle.None;
            // With IntegralHeight off, the height can be any pixel value instead of snapping to
            // whole rows. The variable draw mode makes OnMeasureItem run for each item.
            IntegralHeight = false;
            Font = new Font("Open Sans", 10, FontStyle.Regular);
            MaximumSize = new Size(MaximumSize.Width, LISTBOX_MAX_DROPDOWN_HEIGHT);
            DrawMode = DrawMode.OwnerDrawVariable;
        }

        #endregion

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            // The background is drawn first, so even an invalid index such as -1 leaves a cleared
            // row.
            if (e.Index < 0 || e.Index >= Items.Count)
            {
                return;
            }
            object value = Items[e.Index];
            Rectangle bounds = e.Bounds;
            bounds.Width = (int)mEditorViewService.Width;
            if (mEditorService.GetPaintValueSupported())
            {
                var pen = new Pen(ForeColor);
                try
                {
                    // The icon box is 24 pixels wide, 2 pixels in, and one pixel shorter than the
                    // row, so its outline stays inside. The text then starts 26 pixels to the
                    // right and loses 26 of width; for example, a 180-wide view leaves 154 for the
                    // text.
                    Rectangle iconBounds = e.Bounds;
                    iconBounds.Height -= 1;
                    iconBounds.Width = PAINT_VALUE_WIDTH;
                    iconBounds.X += 2;
                    bounds.X += PAINT_VALUE_WIDTH + 2;
                    bounds.Width -= PAINT_VALUE_WIDTH + 2;
                    mEditorService.PaintValue(value, e.Graphics, iconBounds);
                    e.Graphics.DrawRectangle(pen, iconBounds);
                }
                finally
                {
                    pen.Dispose();
                }
            }
            {
                var brush = new SolidBrush(e.ForeColor);
                var sf = new StringFormat();
                try
                {
                    e.Graphics.DrawString(mEditorService.GetValueAsText(value), Font, brush, bounds, sf);
                }
                finally
                {
                    brush.Dispose();
                    sf.Dispose();
                }
            }
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            // Adds one pixel to the default height of each row.
            e.ItemHeight += 1;
        }

        #region Member Fields

        protected internal const int PAINT_VALUE_WIDTH = 24;
        private const int LISTBOX_MAX_DROPDOWN_HEIGHT = 200;

        #endregion
    }
}
