/*
 * Gives standard WinForms controls a flat look drawn from one shared palette, and supplies flat
 * replacement controls. The static constructor computes the palette once, and every styling method
 * and nested control reads those static color properties. Style collects a whole control tree and
 * passes each control by type to a per-type styler. Those stylers set colors and fonts and, for
 * forms, grids and buttons, hook paint or state-change handlers that StopStyling later removes.
 * BitmapFromText renders a glyph into a tightly cropped bitmap, which the combo box and both
 * picker panels use for their arrows. The time and number pickers keep a private value, mirror it
 * through an inner textbox and their own Text property, and raise row-request events so a host can
 * move between rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Torrovio.RpaService.Common;

namespace Torrovio.RpaService.Tools
{
    /// <summary>
    /// A helper class to facilitate styling applications that use standard WinForms controls
    /// to give them a flat design.
    /// </summary>
    public static class StyleHelper
    {
        #region Constants and ReadOnly Fields

        /// <summary>
        /// Node name containing all settings for Agile Desktop in CxDApp.xml 
        /// </summary>
        private const string AGILE_DESKTOP_SETTINGS_NODE = "AgileDesktop";

        /// <summary>
        /// Node name containing accent color for client in CxDApp.xml
        /// </summary>
        private const string ACCENT_COLOR_NODE = "AccentColor";

        /// <summary>
        /// Node name containing the secondary line color for client in CxDApp.xml
        /// </summary> 
        private const string LINE_COLOR_NODE = "LineColor";

        /// <summary>
        /// The name of the value attribute of given setting
        /// </summary> 
        private const string VALUE_ATTRIB = "value";

        /// <summary>
        /// Default accent color for client in CxDApp.xml
        /// </summary>
        private static readonly Color DEFAULT_ACCENT_COLOR = ColorTranslator.FromHtml("#3CB3D1");

        /// <summary>
        /// Default secondary line color for client in CxDApp.xml
        /// </summary>
        private static readonly Color DEFAULT_LINE_COLOR = Color.LightGray;

        /// <summary>
        /// Font used throughout flat design. Resembles Helvetica but doesn't need any extra fonts loaded
        /// </summary>
        private static readonly Font PROTOTYPE_FONT = new Font(new FontFamily("Arial"), 9f);

        /// <summary>
        /// Font used throughout flat design. Resembles Helvetica but doesn't need any extra fonts loaded
        /// </summary>
        private static readonly Font PROTOTYPE_TEXTBOX_FONT = new Font(new FontFamily("Arial"), 9f);

        /// <summary>
        /// Width in pixels of primary accent border surrounding a form
        /// </summary>
        private const int FORM_BORDER_WIDTH = 4;

        /// <summary>
        /// Width in pixels of secondary line border surrounding a control
        /// </summary>
        private const int CONTROL_BORDER_WIDTH = 1;

        /// <summary>
        /// Width in pixels of grid active cell highlight
        /// </summary>
        private const int GRID_HIGHLIGHT_WIDTH = 2;

        /// <summary>
        /// Font size of Header1 type of label
        /// </summary>
        private const int HEADER1_FONT_SIZE = 11;

        /// <summary>
        /// Label tag used to indicate a Header1 type of label
        /// </summary>
        private const string HEADER1_TAG = "Header1";

        /// <summary>
        /// Label tag used to label a cell containing a Gridbody1 type of label
        /// </summary>
        private const string GRIDBODY1_TAG = "GridBody1";

        /// <summary>
        /// Label tag used to label a cell containing a PanelSides1 type of panel
        /// </summary>
        private const string PANEL_SIDES1_TAG = "PanelSides1";

        /// <summary>
        /// Label tag used to label a background of color squares in IntegrationBuilder's timeslot grid
        /// </summary>
        private const string CELL1_TAG = "Cell1";

        /// <summary>
        /// Label tag used to label a background of color squares in IntegrationBuilder's timeslot grid
        /// </summary>
        private const string CELL2_TAG = "Cell2";

        /// <summary>
        /// Label tag used to label a background of color squares in IntegrationBuilder's timeslot grid
        /// </summary>
        private const string CELL3_TAG = "Cell3";

        /// <summary>
        /// Font size standing for more or less normal body text
        /// </summary>
        private const int BODY_FONT_SIZE = 9;

        /// <summary>
        /// Font size for editing text inside a textbox
        /// </summary>
        private const int TEXTBOX_FONT_SIZE = 9;

        /// <summary>
        /// Percentage value of how much lighter a color appears when mouse hovers over the control
        /// </summary>
        private const int HOVER_FACTOR = 30;

        #endregion Constants and ReadOnly Fields

        #region Constructors

        /// <summary>
        /// Static constructor of the StyleHelper class
        /// </summary>
        static StyleHelper()
        {
            // TextColor, LightColor and GridHighlightColor are fixed. AccentColor and LineColor
            // must be assigned before the cell and hover colors, which are derived from them.
            TextColor = Color.Black;

            // Both getters return the fixed defaults, and every later color in this constructor is
            // computed from these two values.
            AccentColor = GetAccentColor();
            LineColor = GetLineColor();
            LightColor = Color.White;
            GridHighlightColor = Color.Firebrick;
            // Active cells reuse the accent itself, normal cells a much lighter tint of it, and
            // inactive cells a lighter tint of the line color. StylePanel maps the Cell1, Cell2
            // and Cell3 tags onto these three.
            ActiveCellColor = AccentColor;
            NormalCellColor = ControlPaint.LightLight(AccentColor);
            InactiveCellColor = ControlPaint.Light(LineColor);

            // Calculate the hover color
            int red, green, blue;
            red = AccentColor.R;
            green = AccentColor.G;
            blue = AccentColor.B;
            // Each channel moves HOVER_FACTOR percent of the way toward 255 using integer
            // division. For example, a channel of 100 becomes ((155 * 30) / 100) + 100 = 46 + 100
            // = 146. A channel already at 255 stays 255, and Math.Min keeps every result within a
            // byte.
            red = Math.Min((((255 - red) * HOVER_FACTOR) / 100) + red, 255);
            green = Math.Min((((255 - green) * HOVER_FACTOR) / 100) + green, 255);
            blue = Math.Min((((255 - blue) * HOVER_FACTOR) / 100) + blue, 255);

            // Alpha is copied from the accent so only the RGB channels lighten. HoverColor is used
            // for the hover arrow bitmaps of the picker controls.
            HoverColor = Color.FromArgb(AccentColor.A, red, green, blue);
        }

        #endregion Constructors

        #region Other Properties
        /// <summary>
        /// Color of text in flat design.
        /// </summary>
        public static Color TextColor { get; private set; }

        /// <summary>
        /// Color of things that stand out in flat design.
        /// </summary>
        public static Color AccentColor { get; private set; }

        /// <summary>
        /// Color of things that stand out in flat design during mouse hover.
        /// </summary>
        public static Color HoverColor { get; private set; }

        /// <summary>
        /// Color of things that are helpful but not as important as the accent color in flat design.
        /// </summary>
        public static Color LineColor { get; private set; }

        /// <summary>
        /// Color of the flat background.
        /// </summary>
        public static Color LightColor { get; private set; }

        /// <summary>
        /// Color of the flat highlight used for highlighting rows.
        /// </summary>
        public static Color GridHighlightColor { get; private set; }

        /// <summary>
        /// Color of a cell with user focused in a time slot grid.
        /// </summary>
        public static Color ActiveCellColor { get; private set; }

        /// <summary>
        /// Color of a cell where time slot start and time slot end intersect.
        /// </summary>
        public static Color NormalCellColor { get; private set; }

        /// <summary>
        /// Color of a cell in a disabled row in a time slot grid.
        /// </summary>
        public static Color InactiveCellColor { get; private set; }

        #endregion Other Properties

        #region Public Methods

        /// <summary>
        /// Applies the flat design to all supported controls inside a control.
        /// </summary>
        /// <param name="rootControl">Control containing zero or more child controls that will receive the flat style.</param>
// ReSharper disable once UnusedMethodReturnValue.Global
        public static void Style(Control rootControl)
        {
            // A null root is rejected up front. The per-type styling methods below also throw
            // ArgumentNullException on null rather than skipping it.
            if (rootControl == null)
            {
                throw new ArgumentNullException("rootControl");
            }

            // The whole tree, rootControl included, is collected before any styling runs. As a
            // result, the border labels and cover panels that ApplyStyling inserts into a parent
            // are not styled again, and no Controls collection is changed while it is being
            // enumerated.
            List<Control> styledControls = new List<Control>();
            GetAllControls(rootControl, styledControls);

            // The first matching type wins, so the order of the tests matters. TabPage derives
            // from Panel in WinForms, so it is tested before Panel. Textboxes and combo boxes are
            // matched only as their Styled subclasses, which leaves plain TextBox and ComboBox
            // instances untouched. Controls that match no branch are skipped.
            foreach (Control control in styledControls)
            {
                // ReSharper disable once MergeCastWithTypeCheck
                if (control is Form)
                {
                    StyleForm((Form)control);
                }
                else if (control is DataGridView)
                {
                    StyleDataGridView((DataGridView)control);
                }
                else if (control is StyledTextBox)
                {
                    // ApplyStyling reads the textbox's Parent, position and size, so the textbox
                    // must already be parented and laid out when Style runs.
                    StyleTextBox((StyledTextBox)control);
                }
                else if (control is Button)
                {
                    StyleButton((Button)control);
                }
                else if (control is Label)
                {
                    StyleLabel((Label)control);
                }
                else if (control is TabControl)
                {
                    StyleTabControl((TabControl)control);
                }
                else if (control is TabPage)
                {
                    StyleTabPage((TabPage)control);
                }
                else if (control is Panel)
                {
                    // StylePanel returns at once for Panel subclasses, so StyledPanel and the two
                    // picker panels keep their own colors.
                    StylePanel((Panel)control);
                }
                else if (control is RadioButton)
                {
                    StyleRadioButton((RadioButton)control);
                }
                else if (control is StyledComboBox)
                {
                    // Like the textbox, the combo box must already have a parent, because
                    // ApplyStyling adds sibling controls to it.
                    StyleComboBox((StyledComboBox)control);
                }
            }
        }

        /// <summary>
        /// Removes the flat design from all supported controls inside a control.
        /// Certain controls, like textboxes for instance, will keep some of
        /// their features as they won't update anyway unless they are recreated
        /// from scratch - which can't be undone.
        /// </summary>
        /// <param name="rootControl">Control containing zero or more child controls that will receive the flat style.</param>
        public static void StopStyling(Control rootControl)
        {
            // Only the handlers that Style attached are removed. Colors, fonts, flat styles, fixed
            // form sizes, and any border labels or cover panels added to parents all stay in
            // place.
            if (rootControl == null)
            {
                throw new ArgumentNullException("rootControl");
            }

            List<Control> styledControls = new List<Control>();
            GetAllControls(rootControl, styledControls);

            // Forms, grids and buttons are the only types whose stylers subscribe to events, so
            // they are the only ones handled here.
            foreach (Control control in styledControls)
            {
                if (control is Form)
                {
                    StopStylingForm((Form)control);
                }
                else if (control is DataGridView)
                {
                    StopStylingDataGridView((DataGridView)control);
                }
                else if (control is Button)
                {
                    StopStylingButton((Button)control);
                }
            }
        }

        /// <summary>
        /// Sizes a flat themed grid's columns to fit the grid's width
        /// </summary>
        /// <param name="grid">DataGridView whose columns are to be resized</param>
        public static void SizeGridColumnsToFit(DataGridView grid)
        {
            if (grid == null)
            {
                throw new ArgumentNullException("grid");
            }

            // Passing Visible makes GetColumnsWidth sum only the visible columns. The row header
            // width is added when the header shows, giving the width the content actually
            // occupies.
            int columnsWidth = grid.Columns.GetColumnsWidth(DataGridViewElementStates.Visible);

            if (grid.RowHeadersVisible)
            {
                columnsWidth += grid.RowHeadersWidth;
            }

            // Example: a 500-pixel grid with 300 pixels of visible columns and a 41-pixel row
            // header leaves 159 pixels, all of which go to the last visible column. A zero or
            // negative difference changes nothing, so this method only widens, never narrows.
            int widthDifference = grid.Width - columnsWidth;

            if (widthDifference > 0)
            {
                // With no visible column the helper returns null and the grid is left as is.
                DataGridViewColumn lastVisibleColumn = GetLastVisibleColumn(grid);
                if (lastVisibleColumn != null)
                {
                    lastVisibleColumn.Width += widthDifference;
                }
            }
        }

        /// <summary>
        /// Draws a flat border on a form
        /// </summary>
        /// <param name="form">Form to draw the border on</param>
        /// <param name="g">Graphics object used for drawing</param>
        public static void DrawFormBorder(Form form, Graphics g)
        {
            // The rectangle spans the full client area from its origin. DrawRectangle centres its
            // pen on the outline, so roughly half of the FORM_BORDER_WIDTH stroke on each side
            // falls outside the client area.
            Rectangle rect = new Rectangle(
                0,
                0,
                form.ClientRectangle.Width,
                form.ClientRectangle.Height);
            g.DrawRectangle(
                new Pen(AccentColor, FORM_BORDER_WIDTH),
                rect);
        }

        #endregion Public Methods

        #region Style Methods

        /// <summary>
        /// Turns off the theme-drawn headers so the header colors below take effect. Also hands
        /// border drawing to grid_CellPainting and grid_Paint, and gives frozen columns and row
        /// headers a bold, pale-accent look.
        /// </summary>
        private static void StyleDataGridView(DataGridView grid)
        {
            if (grid == null)
            {
                throw new ArgumentNullException("grid");
            }

            // Column Headers
            grid.EnableHeadersVisualStyles = false;
            grid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;

            grid.CellBorderStyle = DataGridViewCellBorderStyle.None;
            grid.GridColor = ControlPaint.DarkDark(AccentColor);
            grid.BackColor = LightColor;
            grid.Font = new Font(PROTOTYPE_FONT, FontStyle.Regular); ;
            grid.BorderStyle = BorderStyle.None;
            // The background is lightened from its current value rather than set outright, so the
            // result depends on the color the grid had before styling.
            grid.BackgroundColor = ControlPaint.LightLight(grid.BackgroundColor);
            grid.GridColor = ControlPaint.LightLight(ControlPaint.LightLight(AccentColor));
            // Column headers reverse the palette, using bold light text on an accent background.
            grid.ColumnHeadersDefaultCellStyle.BackColor = AccentColor;
            grid.ColumnHeadersDefaultCellStyle.ForeColor = LightColor;
            grid.ColumnHeadersDefaultCellStyle.Font = new Font(PROTOTYPE_FONT, FontStyle.Bold); ;

            grid.DefaultCellStyle.BackColor = LightColor;
            grid.DefaultCellStyle.Font = new Font(PROTOTYPE_FONT, FontStyle.Regular);
            grid.DefaultCellStyle.ForeColor = TextColor;
            // Selected cells keep the normal text color on a doubly lightened accent, so selection
            // reads as a pale tint instead of the system highlight.
            grid.DefaultCellStyle.SelectionBackColor = ControlPaint.LightLight(ControlPaint.LightLight(AccentColor));
            grid.DefaultCellStyle.SelectionForeColor = TextColor;

            // The cell outlines seen on screen are drawn in LineColor by grid_CellPainting, on top
            // of the grid's own painting of each cell.
            grid.CellBorderStyle = DataGridViewCellBorderStyle.Single;
            grid.CellPainting += grid_CellPainting;
            grid.Paint += grid_Paint;

            // Only columns that are frozen when Style runs get the bold, tinted look. Columns
            // frozen or added later keep the grid defaults.
            foreach (DataGridViewColumn column in grid.Columns)
            {
                if (column.Frozen)
                {
                    column.DefaultCellStyle.BackColor = ControlPaint.LightLight(ControlPaint.LightLight(AccentColor));
                    column.DefaultCellStyle.Font = new Font(PROTOTYPE_FONT, FontStyle.Bold);
                }
            }

            grid.RowHeadersDefaultCellStyle.BackColor = ControlPaint.LightLight(ControlPaint.LightLight(AccentColor));
            grid.RowHeadersDefaultCellStyle.Font = new Font(PROTOTYPE_FONT, FontStyle.Bold);
            grid.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
        }

        /// <summary>
        /// Only the two paint handlers are removed; the colors and fonts set by StyleDataGridView
        /// remain.
        /// </summary>
        private static void StopStylingDataGridView(DataGridView grid)
        {
            if (grid == null)
            {
                throw new ArgumentNullException("grid");
            }

            // Remove the event handlers
            grid.CellPainting -= grid_CellPainting;
            grid.Paint -= grid_Paint;
        }

        private static void StyleTextBox(StyledTextBox textBox)
        {
            if (textBox == null)
            {
                throw new ArgumentNullException("textBox");
            }

            // The border label is sized and placed from the textbox's current bounds, so later
            // moves or resizes of the textbox are not followed by the label.
            textBox.ApplyStyling();
        }

        private static void StyleButton(Button button)
        {
            if (button == null)
            {
                throw new ArgumentNullException("button");
            }

            // FlatAppearance.BorderColor, set in SetButtonColors, has a visible effect only when
            // FlatStyle is Flat.
            button.FlatStyle = FlatStyle.Flat;

            // Colors are applied once now for the current Enabled state, then again from
            // button_EnabledChanged each time that state changes.
            SetButtonColors(button);

            // Colorize accordingly to the enabled status of the button
            button.EnabledChanged += button_EnabledChanged;
        }

        private static void StopStylingButton(Button button)
        {
            if (button == null)
            {
                throw new ArgumentNullException("button");
            }

            // Remove the event handler
            button.EnabledChanged -= button_EnabledChanged;
        }

        /// <summary>
        /// One shared handler serves every styled button. A sender that is not a Button is ignored.
        /// </summary>
        private static void button_EnabledChanged(object sender, EventArgs e)
        {
            Button button = sender as Button;

            if (button == null)
            {
                return;
            }

            SetButtonColors(button);
        }

        private static void SetButtonColors(Button button)
        {
            if (button == null)
            {
                throw new ArgumentNullException("button");
            }

            // Enabled buttons get a solid accent fill. Disabled ones use a very light accent tint
            // with a matching border, so the outline blends into the fill. Text stays LightColor
            // in both states.
            if (button.Enabled == true)
            {
                button.FlatAppearance.BorderColor = AccentColor;
                button.BackColor = AccentColor;
                button.ForeColor = LightColor;
            }
            else
            {
                button.BackColor = ControlPaint.LightLight(AccentColor);
                button.FlatAppearance.BorderColor = button.BackColor;
                button.ForeColor = LightColor;
            }
        }

        private static void StyleRadioButton(RadioButton radioButton)
        {
            if (radioButton == null)
            {
                throw new ArgumentNullException("radioButton");
            }

            // The accent colors the flat border and the text, over the light background.
            radioButton.FlatStyle = FlatStyle.Flat;
            radioButton.FlatAppearance.BorderColor = AccentColor;
            radioButton.BackColor = LightColor;
            radioButton.ForeColor = AccentColor;
        }

        private static void StyleComboBox(StyledComboBox comboBox)
        {
            if (comboBox == null)
            {
                throw new ArgumentNullException("comboBox");
            }

            comboBox.ApplyStyling();
        }

        private static void StyleLabel(Label label)
        {
            if (label == null)
            {
                throw new ArgumentNullException("label");
            }

            // Labels default to bold, body-size, accent-colored text. The tag can override the
            // size, color or weight before the font is built at the end.
            FontStyle fontStyle = FontStyle.Bold;
            label.ForeColor = AccentColor;

            int bodyFontSize = BODY_FONT_SIZE;

            // Tags are compared case-insensitively, so "header1" matches. A tag that matches none
            // of the five names leaves the defaults unchanged.
            if (label.Tag != null)
            {
                string tagText = label.Tag.ToString();

                // Header1 changes only the size to HEADER1_FONT_SIZE and keeps the bold accent
                // look. GridBody1 is the only tag that drops bold, giving regular text-colored
                // body text. The Cell tags change only the text color.
                if (tagText.Equals(HEADER1_TAG, StringComparison.OrdinalIgnoreCase))
                {
                    bodyFontSize = HEADER1_FONT_SIZE;
                }
                else if (tagText.Equals(GRIDBODY1_TAG, StringComparison.OrdinalIgnoreCase))
                {
                    label.ForeColor = TextColor;
                    fontStyle = FontStyle.Regular;
                }
                else if (tagText.Equals(CELL1_TAG, StringComparison.OrdinalIgnoreCase))
                {
                    label.ForeColor = LightColor;
                }
                else if (tagText.Equals(CELL2_TAG, StringComparison.OrdinalIgnoreCase))
                {
                    label.ForeColor = ControlPaint.Dark(AccentColor);
                }
                else if (tagText.Equals(CELL3_TAG, StringComparison.OrdinalIgnoreCase))
                {
                    label.ForeColor = ControlPaint.Dark(LineColor);
                }
            }

            // A new Font is built from the prototype family on every call, so the label's previous
            // size and style are discarded.
            label.Font = new Font(
                PROTOTYPE_FONT.FontFamily,
                bodyFontSize,
                fontStyle);
        }

        /// <summary>
        /// With no border style the form loses its system title bar and resize frame, so form_Paint
        /// draws the accent border instead.
        /// </summary>
        private static void StyleForm(Form form)
        {
            if (form == null)
            {
                throw new ArgumentNullException("form");
            }

            form.BackColor = LightColor;
            form.ForeColor = AccentColor;

            form.FormBorderStyle = FormBorderStyle.None;
            form.Paint += form_Paint;

            // Setting the minimum and maximum sizes to the current Size fixes the form at the size
            // it had when it was styled.
            form.MinimumSize = form.Size;
            form.MaximumSize = form.Size;
        }

        /// <summary>
        /// Only form_Paint is unsubscribed; the border style, colors and fixed size set by
        /// StyleForm are not restored.
        /// </summary>
        private static void StopStylingForm(Form form)
        {
            if (form == null)
            {
                throw new ArgumentNullException("form");
            }

            // Remove the event handlers
            form.EnabledChanged -= button_EnabledChanged;
            form.Paint -= form_Paint;
        }

        private static void StyleTabPage(TabPage tabPage)
        {
            if (tabPage == null)
            {
                throw new ArgumentNullException("tabPage");
            }

            // Only the background changes; text colors on the page come from its child controls'
            // own stylers.
            tabPage.BackColor = LightColor;
        }

        private static void StyleTabControl(TabControl tabControl)
        {
            if (tabControl == null)
            {
                throw new ArgumentNullException("tabControl");
            }

            // Sets the tab control's back and fore colors; its tab pages are styled separately by
            // StyleTabPage as the tree walk reaches them.
            tabControl.BackColor = LightColor;
            tabControl.ForeColor = AccentColor;
        }

        private static void StylePanel(Panel panel)
        {
            if (panel == null)
            {
                throw new ArgumentNullException("panel");
            }

            // IsSubclassOf is true only for derived types such as StyledPanel, StyledTimePicker
            // and StyledNumberPicker, which manage their own painting and colors. A plain Panel
            // continues to the tag checks.
            if (panel.GetType().IsSubclassOf(typeof(Panel)))
            {
                return;
            }

            // A null tag becomes an empty string, so the comparisons need no null check and fall
            // through to LightColor.
            string tagText = panel.Tag == null ? string.Empty : panel.Tag.ToString();

            if (tagText.Equals(CELL1_TAG, StringComparison.OrdinalIgnoreCase))
            {
                panel.BackColor = ActiveCellColor;
            }
            else if (tagText.Equals(CELL2_TAG, StringComparison.OrdinalIgnoreCase))
            {
                panel.BackColor = NormalCellColor;
            }
            else if (tagText.Equals(CELL3_TAG, StringComparison.OrdinalIgnoreCase))
            {
                panel.BackColor = InactiveCellColor;
            }
            else
            {
                panel.BackColor = LightColor;
            }
        }

        /// <summary>
        /// Redraws the accent border every time a styled form paints. Any sender that is not a Form
        /// is ignored.
        /// </summary>
        private static void form_Paint(object sender, PaintEventArgs e)
        {
            Form form = sender as Form;
            if (form == null)
            {
                return;
            }

            DrawFormBorder(form, e.Graphics);
        }

        /// <summary>
        /// Setting Handled stops the grid's own painting of this cell, and e.Paint then draws every
        /// part of it. The outline and the optional highlight are drawn on top, so they are never
        /// painted over by the cell contents.
        /// </summary>
        private static void grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Paint the cell background ourselves. Also, no need to let the grid do any work.
            e.Handled = true;
            e.Paint(e.CellBounds, DataGridViewPaintParts.All);

            using (Pen pen = new Pen(LineColor, CONTROL_BORDER_WIDTH))
            {
                // The outline is shifted one pixel up and left. With a 1-pixel pen, its right and
                // bottom lines then fall on this cell's last pixel, and its left and top lines
                // fall on the neighbouring cells' last pixel. Adjacent cells therefore share one
                // line instead of doubling it.
                Rectangle col = e.CellBounds;
                col.X -= CONTROL_BORDER_WIDTH;
                col.Y -= CONTROL_BORDER_WIDTH;
                e.Graphics.DrawRectangle(pen, col);
            }

            // The grid's Tag can request a highlight rectangle in the form
            // "Highlight1:x,y,width,height". A null tag or any other shape returns after the plain
            // outline.
            DataGridView grid = (DataGridView)sender;

            if (grid.Tag == null)
            {
                return;
            }

            string tagValue = grid.Tag.ToString();
            // Splitting on ':' must give exactly two parts, and the first must be the literal
            // Highlight1. That test is case-sensitive, unlike the label tags. The second part must
            // then split into exactly four comma-separated values.
            string[] splitStage1 = tagValue.Split(new[] { ':' });

            if (splitStage1.Length != 2)
            {
                return;
            }

            if (splitStage1[0] != "Highlight1")
            {
                return;
            }

            string[] highlightParams = splitStage1[1].Split(new[] { ',' });

            if (highlightParams.Length != 4)
            {
                return;
            }

            int x;
            int y;
            int width;
            int height;

            // Any coordinate that fails to parse stops silently, so a malformed tag simply shows
            // no highlight.
            if (!int.TryParse(highlightParams[0], out x))
            {
                return;
            }

            if (!int.TryParse(highlightParams[1], out y))
            {
                return;
            }

            if (!int.TryParse(highlightParams[2], out width))
            {
                return;
            }

            if (!int.TryParse(highlightParams[3], out height))
            {
                return;
            }

            // The four numbers are pixel coordinates within the grid, not cell indexes. The
            // rectangle is drawn again during each cell's painting, on the Graphics that event
            // supplies.
            using (Pen pen = new Pen(GridHighlightColor, GRID_HIGHLIGHT_WIDTH))
            {
                Rectangle highlightCell = new Rectangle(
                    x,
                    y,
                    width,
                    height);

                // The rectangle is moved down by one and shortened by one. At x = 0 it is also
                // moved right by one and narrowed by one. Example: "Highlight1:0,20,100,22" is
                // drawn at (1, 21) with size 99 x 21.
                highlightCell.Y += 1;
                highlightCell.Height -= 1;

                if (highlightCell.X == 0)
                {
                    highlightCell.X += 1;
                    highlightCell.Width -= 1;
                }

                e.Graphics.DrawRectangle(pen, highlightCell);
            }
        }

        /// <summary>
        /// Draws a LineColor frame around the grid's bounds on the parent's surface, so the frame
        /// sits outside the grid's own client area.
        /// </summary>
        private static void grid_Paint(object sender, PaintEventArgs e)
        {
            DataGridView grid = sender as DataGridView;
            if (grid == null)
            {
                return;
            }

            if (grid.Parent == null)
            {
                return;
            }

            // The Graphics is created for this call and disposed afterwards. A grid with no parent
            // returns earlier and gets no outer frame.
            using (Graphics gridGraphics = grid.Parent.CreateGraphics())
            {
                using (Pen pen = new Pen(LineColor, CONTROL_BORDER_WIDTH * 2))
                {
                    Rectangle rect = new Rectangle(grid.Location, grid.Size);
                    gridGraphics.DrawRectangle(pen, rect);
                }
            }
        }

        #endregion Style Methods

        #region Private Helper Methods

        /// <summary>
        /// Returns the fixed default accent, from which the static constructor derives the hover
        /// and cell colors.
        /// </summary>
        private static Color GetAccentColor()
        {
            return DEFAULT_ACCENT_COLOR;
        }

        /// <summary>
        /// Returns the fixed default line color, used for borders and, lightened, for inactive
        /// cells.
        /// </summary>
        private static Color GetLineColor()
        {
            return DEFAULT_LINE_COLOR;
        }

        private static DataGridViewColumn GetLastVisibleColumn(DataGridView grid)
        {
            if (grid == null)
            {
                throw new ArgumentNullException("grid");
            }

            // Scans from the highest column index downward and returns the first visible column,
            // or null if none is visible.
            for (int cIndex = grid.ColumnCount - 1; cIndex >= 0; cIndex--)
            {
                if (grid.Columns[cIndex].Visible)
                {
                    return grid.Columns[cIndex];
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first, with the parent before its children, so a form is handled before its
        /// contents and a container before what it holds. Callers validate the root before this
        /// runs.
        /// </summary>
        private static void GetAllControls(Control control, List<Control> list)
        {
            list.Add(control);

            foreach (Control childControl in control.Controls)
            {
                GetAllControls(childControl, list);
            }
        }

        #endregion Private Helper Methods

        #region Text to Image

        /// <summary>
        /// This shortest overload draws accent text on the light background in the bold prototype
        /// font. Each overload fills in one default and forwards to the next.
        /// </summary>
        public static Bitmap BitmapFromText(string text)
        {
            return BitmapFromText(text, AccentColor);
        }

        public static Bitmap BitmapFromText(string text, Color fontColor)
        {
            return BitmapFromText(text, fontColor, LightColor);
        }

        public static Bitmap BitmapFromText(string text, Color fontColor, Color backColor)
        {
            // A new bold Font is created from the prototype on each call.
            Font font = new Font(PROTOTYPE_TEXTBOX_FONT, FontStyle.Bold);
            return BitmapFromText(text, fontColor, backColor, font);
        }

        public static Bitmap BitmapFromText(string text, Color fontColor, Color backColor, Font font, bool flipIt = false)
        {
            // The 1 x 1 bitmap exists only to obtain a Graphics for MeasureString. It is then
            // scaled to the measured box, cleared to backColor and drawn on.
            Bitmap bmp = new Bitmap(1, 1);
            try
            {
                Graphics graphics = Graphics.FromImage(bmp);
                // MeasureString returns float sizes that are truncated to whole pixels here. The
                // measured box includes padding around the glyphs, which the scans below trim
                // away.
                int width = (int)graphics.MeasureString(text, font).Width;
                int height = (int)graphics.MeasureString(text, font).Height;

                // The scaled content of the 1 x 1 bitmap does not matter, because Clear repaints
                // every pixel with backColor right after.
                bmp = new Bitmap(bmp, new Size(width, height));
                graphics = Graphics.FromImage(bmp);

                graphics.Clear(backColor);
                // Anti-aliasing produces blended edge pixels that differ from backColor, so the
                // trimming scans count them as ink.
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                graphics.DrawString(text, font, new SolidBrush(fontColor), 0, 0);
                graphics.Flush();

                // Four scans find the ink's bounding box. They look for the first column from the
                // left and the first row from the top with any pixel unlike backColor, then the
                // last such column and row scanning backward. Example: in a 24 x 22 render whose
                // ink spans x 3-18 and y 4-19, the crop below is 16 x 16, starting at (3, 4).
                int startX = 0;
                bool foundStartX = false;
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        if (!IsSameColor(bmp.GetPixel(x, y), backColor))
                        {
                            startX = x;
                            foundStartX = true;
                            break;
                        }
                    }

                    if (foundStartX)
                    {
                        break;
                    }
                }

                int startY = 0;
                bool foundStartY = false;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        if (!IsSameColor(bmp.GetPixel(x, y), backColor))
                        {
                            startY = y;
                            foundStartY = true;
                            break;
                        }
                    }

                    if (foundStartY)
                    {
                        break;
                    }
                }

                int endX = 0;
                bool foundEndX = false;
                for (int x = width - 1; x >= 0; x--)
                {
                    for (int y = 0; y < height; y++)
                    {
                        if (!IsSameColor(bmp.GetPixel(x, y), backColor))
                        {
                            endX = x;
                            foundEndX = true;
                            break;
                        }
                    }

                    if (foundEndX)
                    {
                        break;
                    }
                }

                int endY = 0;
                bool foundEndY = false;
                for (int y = height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < width; x++)
                    {
                        if (!IsSameColor(bmp.GetPixel(x, y), backColor))
                        {
                            endY = y;
                            foundEndY = true;
                            break;
                        }
                    }

                    if (foundEndY)
                    {
                        break;
                    }
                }

                // All four flags depend on the same ink pixels, so they are set together or not at
                // all. If no pixel differs from backColor, as with whitespace or a font color
                // equal to backColor, the untrimmed bitmap is returned.
                if (foundStartX & foundStartY & foundEndX & foundEndY)
                {
                    // One is added because endX and endY are inclusive pixel indexes.
                    int newWidth = endX - startX + 1;
                    int newHeight = endY - startY + 1;

                    Bitmap newBmp = new Bitmap(newWidth, newHeight);
                    graphics = Graphics.FromImage(newBmp);
                    Rectangle src = new Rectangle(startX, startY, newWidth, newHeight);
                    Rectangle dst = new Rectangle(0, 0, newWidth, newHeight);
                    graphics.DrawImage(bmp, dst, src, GraphicsUnit.Pixel);

                    bmp = newBmp;
                }
            }
            catch
            {
            }

            // The flip runs after trimming, on whichever bitmap is kept. Rotating by 180 degrees
            // is how the pickers turn the up-triangle glyph into their down arrows.
            if (flipIt)
            {
                bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
            }

            return bmp;
        }

        /// <summary>
        /// Requires exact equality in A, R, G and B with no tolerance, so a pixel differing by one
        /// in any channel counts as ink.
        /// </summary>
        private static bool IsSameColor(Color color1, Color color2)
        {
            if (color1.A != color2.A)
            {
                return false;
            }
            if (color1.R != color2.R)
            {
                return false;
            }
            if (color1.B != color2.B)
            {
                return false;
            }
            if (color1.G != color2.G)
            {
                return false;
            }

            return true;
        }

        #endregion Text to Image

        /// <summary>
        /// A flat textbox that can not be resized and has a border
        /// </summary>
        public sealed class StyledTextBox : TextBox
        {
            #region Private Variables

            /// <summary>
            /// Textbox border
            /// </summary>
            private Label mBackgroundLabel;

            #endregion Private Variables

            #region Constructors

            /// <summary>
            /// Creates a StyledTextBox
            /// </summary>
// ReSharper disable once RedundantBaseQualifier
            public StyledTextBox()
                : base()
            {
                // Font, borderless style and dark accent text are set at construction. The visible
                // border appears only once ApplyStyling adds the label behind the box.
                this.Font = (new Font(PROTOTYPE_TEXTBOX_FONT, FontStyle.Regular));
                BorderStyle = BorderStyle.None;
                ForeColor = ControlPaint.DarkDark(AccentColor);
            }

            #endregion Constructors

            #region Public Methods

            /// <summary>
            /// Styles the textbox and adds it's background border label.
            /// </summary>
            public void ApplyStyling()
            {
                // Background border label
                mBackgroundLabel = new Label
                {
                    Width = this.Width + 2,
                    Height = this.Height + 2,
                    Left = this.Left - 1,
                    Top = this.Top - 1,
                    BackColor = LineColor
                };

                // Add the background label to the parent.
                this.Parent.Controls.Add(mBackgroundLabel);
                // Index 0 is the front of the z-order. The label is moved to the front first, then
                // the textbox in front of it. This leaves the label directly behind the box, where
                // its extra pixel on every side shows as a LineColor border.
                this.Parent.Controls.SetChildIndex(mBackgroundLabel, 0);
                this.Parent.Controls.SetChildIndex(this, 0);
            }

            #endregion Public Methods
        }

        /// <summary>
        /// A flat combobox that doesn't have a drop arrow
        /// </summary>
        public sealed class StyledComboBox : ComboBox
        {
            #region Private Variables

            /// <summary>
            /// ComboBox border
            /// </summary>
            // ReSharper disable once NotAccessedField.Local
            private Label mBackgroundLabel;

            /// <summary>
            /// ComboBox arrow cover
            /// </summary>
            // ReSharper disable once NotAccessedField.Local
            private Panel mCoverPanel;

            /// <summary>
            /// Win32 known-folder lookup. On success pszPath receives a string allocated by the
            /// shell, which the caller must release with CoTaskMemFree; GetKnownFolderPath does
            /// this in its finally block.
            /// </summary>
            [DllImport("shell32.dll")]
            private static extern int SHGetKnownFolderPath(
                [MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags,
                IntPtr hToken,
                out IntPtr pszPath);

            /// <summary>
            /// This is the known-folder ID that GetUiCachePathBase passes to GetKnownFolderPath.
            /// </summary>
            private readonly Guid FOLDERID_LocalAppDataLow =
                new Guid("A520A1A4-1780-4FF6-BD18-167343C5AF16");

            #endregion Private Variables

            #region Constructors

            /// <summary>
            /// Creates a StyledComboBox
            /// </summary>
// ReSharper disable once RedundantBaseQualifier
            public StyledComboBox()
                : base()
            {
                // Uses the same font and text color as StyledTextBox. Flat style removes the 3D
                // frame, so the label added by ApplyStyling serves as the border.
                this.Font = new Font(PROTOTYPE_TEXTBOX_FONT, FontStyle.Regular);
                FlatStyle = FlatStyle.Flat;
                ForeColor = ControlPaint.DarkDark(AccentColor);
            }

            #endregion Constructors

            #region Public Methods

            /// <summary>
            /// Styles the combobox, adds a background border label and a cover panel.
            /// </summary>
            public void ApplyStyling()
            {
                // Background border label
                mBackgroundLabel = new Label
                {
                    Width = this.Width + 2,
                    Height = this.Height + 2,
                    Left = this.Left - 1,
                    Top = this.Top - 1,
                    BackColor = LineColor
                };

                // Cover panel (to hide the normal drop-down arrow)
                mCoverPanel = new Panel
                {
                    Width = this.Height,
                    Height = this.Height,
                    Left = this.Left + (this.Width - this.Height),
                    Top = this.Top,
                    BackColor = this.BackColor,
                    BackgroundImage = (Image)LoadImage(),
                    BackgroundImageLayout = ImageLayout.Center
                };

                // The cover panel is a square, as tall as the combo box, placed over its right
                // end. It is filled with the combo's BackColor and the rendered arrow glyph.
                // Because it intercepts clicks there, this handler restores the dropdown toggle.
                mCoverPanel.Click += CoverPanelOnClick;

                // Each SetChildIndex(..., 0) moves its control to the very front, so the last call
                // takes the top spot. The final order is cover panel in front, then the combo box,
                // then the border label behind. Parent must not be null here.
                this.Parent.Controls.Add(mBackgroundLabel);
                this.Parent.Controls.Add(mCoverPanel);
                this.Parent.Controls.SetChildIndex(mBackgroundLabel, 0);
                this.Parent.Controls.SetChildIndex(this, 0);
                this.Parent.Controls.SetChildIndex(mCoverPanel, 0);
            }

            #endregion Public Methods

            #region Private Methods

            /// <summary>
            /// Opens and closes the dropdown by clicking the cover panel.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void CoverPanelOnClick(object sender, EventArgs eventArgs)
            {
                // Flipping DroppedDown opens a closed list and closes an open one, the same as a
                // click on the covered arrow.
                DroppedDown = !DroppedDown;
            }

            /// <summary>
            /// Resolves a Known Folder GUID to a path.
            /// Known folder GUIDs are registered and can be found here:
            /// http://msdn.microsoft.com/en-us/library/dd378457.aspx
            /// </summary>
            /// <param name="knownFolderId">Guid for the known folder</param>
            /// <returns>Path of the known folder</returns>
            private string GetKnownFolderPath(Guid knownFolderId)
            {
                // pszPath starts at zero so the finally block frees only a buffer the call
                // actually returned.
                IntPtr pszPath = IntPtr.Zero;
                try
                {
                    int hr = SHGetKnownFolderPath(knownFolderId, 0, IntPtr.Zero, out pszPath);
                    // HRESULT values of zero or above mean success. The path is copied into a
                    // managed string before the finally block frees the native buffer.
                    if (hr >= 0)
                    {
                        return Marshal.PtrToStringAuto(pszPath);
                    }
                    // A failure HRESULT is turned into the matching .NET exception. The finally
                    // block still runs and frees any buffer that was set.
                    throw Marshal.GetExceptionForHR(hr);
                }
                finally
                {
                    if (pszPath != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(pszPath);
                    }
                }
            }

            /// <summary>
            /// Gets the base folder where the Common UI stores its local cache. In later versions
            /// of the UI it is shifted to use KnownFolders API.
            /// </summary>
            /// <returns>Base part of the Ui Cache path</returns>
            private string GetUiCachePathBase()
            {
                // The known-folder API is used on OS major version 6 or later. Below that, the
                // LocalApplicationData special folder is returned instead.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    return GetKnownFolderPath(FOLDERID_LocalAppDataLow);
                }
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }

            /// <summary>
            /// Renders the drop-down arrow image from text.
            /// </summary>
            /// <returns>returns the arrow image</returns>
            private Image LoadImage()
            {
                // Renders the arrow in accent over the combo's current BackColor, so the cover
                // panel's image blends with its background.
                return BitmapFromText("▼", AccentColor, BackColor);
            }

            #endregion Private Methods
        }

        /// <summary>
        /// A flat panel that cannot resized and has a border that changes color by using the panel's Tag
        /// </summary>
        public sealed class StyledPanel : Panel
        {
            #region Constructors

            /// <summary>
            /// Creates a StyledPanel
            /// </summary>
// ReSharper disable once RedundantBaseQualifier
            public StyledPanel()
                : base()
            {
                // UserPaint with AllPaintingInWmPaint sends all drawing through OnPaint, and
                // DoubleBuffer avoids flicker. ResizeRedraw repaints the whole panel on every
                // resize, so the border follows the new edges.
                this.SetStyle(
                    ControlStyles.UserPaint |
                    ControlStyles.ResizeRedraw |
                    ControlStyles.AllPaintingInWmPaint |
                    ControlStyles.DoubleBuffer,
                    true);
            }

            #endregion Constructors

            #region Overrides

            /// <summary>
            /// OnPaint is overriden for drawing control of the painting of a StyledPanel
            /// Instead of drawing a really thick border around the panel, this method only draws a rectangle line
            /// around the client area of the panel
            /// </summary>
            /// <param name="e">PaintEventArgs w/ the Graphics to draw on and Rectangle of the whole control area</param>
            protected override void OnPaint(PaintEventArgs e)
            {
                // The client area is filled with LightColor on every paint, whatever the panel's
                // BackColor is set to.
                using (SolidBrush bkgd = new SolidBrush(LightColor))
                {
                    e.Graphics.FillRectangle(bkgd, this.ClientRectangle);
                }

                // A 2-pixel pen is centred on its line, so lines at x = 1 and x = Width - 1 cover
                // the outermost pixel columns. The full rectangle starts at (1, 1) with size
                // (Width - 2) x (Height - 2) for the same reason. PanelSides1 draws only the left
                // and right edges; any other tag, or none, draws all four.
                using (Pen pen = new Pen(AccentColor, 2f))
                {
                    string tag = string.Empty;

                    if (this.Tag != null)
                    {
                        tag = this.Tag.ToString();
                    }

                    if (tag.Equals(PANEL_SIDES1_TAG, StringComparison.OrdinalIgnoreCase))
                    {
                        e.Graphics.DrawLine(pen, 1, 0, 1, this.ClientSize.Height);
                        e.Graphics.DrawLine(pen, this.ClientSize.Width - 1, 0, this.ClientSize.Width - 1, this.ClientSize.Height);
                    }
                    else
                    {
                        e.Graphics.DrawRectangle(pen, 1, 1, this.ClientSize.Width - 2, this.ClientSize.Height - 2);
                    }
                }
            }

            #endregion Overrides
        }

        /// <summary>
        /// EventArg to be used for requests to other rows from a timepicker or number picker
        /// </summary>
        public class RowRequestEventArgs : EventArgs
        {
            /// <summary>
            /// Section property indicating which section of a timepicker should retain focus 
            /// </summary>
            public TimePickerSection Section { get; private set; }

            /// <summary>
            /// Creates a RowRequestEventArgs
            /// </summary>
            public RowRequestEventArgs()
            {
                // The parameterless form leaves Section as None. The number picker raises its row
                // requests this way because it has no sections.
                Section = TimePickerSection.None;
            }

            /// <summary>
            /// Creates a RowRequestEventArgs to which to given section
            /// </summary>
            /// <param name="section">Timeslot section in a timepicker</param>
            public RowRequestEventArgs(TimePickerSection section)
            {
                Section = section;
            }
        }

        /// <summary>
        /// A flat time picker control that can be styled
        /// </summary>
        public sealed class StyledTimePicker : Panel
        {
            #region Private Variables

            /// <summary>
            /// Bitmap for the up arrow
            /// </summary>
            private readonly Bitmap mUpBitmap;

            /// <summary>
            /// Bitmap for the up arrow on hover
            /// </summary>
            private readonly Bitmap mUpBitmapHover;

            /// <summary>
            /// Bitmap for the down arrow
            /// </summary>
            private readonly Bitmap mDownBitmap;

            /// <summary>
            /// Bitmap for the down arrow on hover
            /// </summary>
            private readonly Bitmap mDownBitmapHover;

            /// <summary>
            /// Border for control
            /// </summary>
            private readonly Label mBackgroundLabel;

            /// <summary>
            /// TextBox containing the value of our picker
            /// </summary>
            private readonly TextBox mValueTextBox;

            /// <summary>
            /// PictureBox containing the up arrow
            /// </summary>
            private readonly PictureBox mUpArrow;

            /// <summary>
            /// PictureBox containing the down arrow
            /// </summary>
            private readonly PictureBox mDownArrow;

            /// <summary>
            /// The current value in our picker
            /// </summary>
            private DateTime mValue;

            /// <summary>
            /// The number of minutes we increment by when we do minute by minute increments in our 
            /// picker.
            /// </summary>
            private int mMinuteGranularity;

            /// <summary>
            /// The section in our timepicker that currently has focus.
            /// </summary>
            private TimePickerSection mCurrrentSection;

            /// <summary>
            /// Keeps track of intermittent numeric entry
            /// </summary>
            private int mNumericEntry;

            #endregion Private Variables

            #region Properties

            /// <summary>
            /// Gets or sets the value of our control.
            /// </summary>
            public DateTime Value
            {
                get { return mValue; }
                set
                {
                    // The date is always today and the seconds are zeroed, so only hour and minute
                    // survive. Stepping past midnight therefore wraps back onto the same day. The
                    // invariant "hh:mm tt" format gives fixed positions: 14:05 becomes "02:05 PM",
                    // with hour at 0-1, minute at 3-4 and AM/PM at 6-7. UpdateSelection and the
                    // key handlers rely on this layout.
                    mValue = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, value.Hour, value.Minute, 0);
                    string displayString = mValue.ToString("hh:mm tt", CultureInfo.InvariantCulture);
                    // The text is written only when it differs. This ends the loop with
                    // ValueTextBoxOnTextChanged, which sets Value again whenever the text changes.
                    if (mValueTextBox.Text != displayString)
                    {
                        mValueTextBox.Text = displayString;
                        UpdateSelection();
                    }
                }
            }

            /// <summary>
            /// The number of minutes we increment by when we do minute by minute increments in our 
            /// picker.
            /// </summary>
            public int MinuteGranularity
            {
                get { return mMinuteGranularity; }
                set
                {
                    // The value is clamped to at least 1, then lowered until it divides 60 evenly,
                    // so minute steps land on the same marks every hour. Examples: 25 becomes 20,
                    // 7 becomes 6, and 0 or any negative number becomes 1.
                    int granularity = Math.Max(value, 1);

                    while (((60 % granularity) != 0))
                    {
                        granularity--;
                    }

                    mMinuteGranularity = granularity;
                }
            }
            #endregion

            #region Events

            /// <summary>
            /// Event for requesting for next time slot
            /// </summary>
            public event EventHandler<RowRequestEventArgs> NextRowRequested;

            
            /// <summary>
            /// Event for requesting for previous time slot
            /// </summary>
            public event EventHandler<RowRequestEventArgs> PreviousRowRequested;
            #endregion Events

            #region Constructors

            /// <summary>
            /// Creates a StyledTimePicker
            /// </summary>
            public StyledTimePicker()
            {
                // The up glyph is rendered four times: in the normal and the hover color, and each
                // of those flipped 180 degrees for the down arrow.
                var font = new Font(new FontFamily("Arial"), 14);

                mUpBitmap = BitmapFromText("▲", AccentColor, LightColor, font, false);
                mUpBitmapHover = BitmapFromText("▲", HoverColor, LightColor, font, false);
                mDownBitmap = BitmapFromText("▲", AccentColor, LightColor, font, true);
                mDownBitmapHover = BitmapFromText("▲", HoverColor, LightColor, font, true);

                // HOVER_FACTOR is 30, so a new picker steps minutes in 30-minute increments until
                // MinuteGranularity is changed.
                MinuteGranularity = HOVER_FACTOR;
                BorderStyle = BorderStyle.None;
                // The panel's own BackColor is LineColor. The LightColor label added last covers
                // all but a 1-pixel strip, which shows as the border.
                BackColor = LineColor;
                // Font and ForeColor are set here, before mValueTextBox exists. This is why
                // OnFontChanged and OnForeColorChanged check that field for null.
                this.Font = new Font(PROTOTYPE_TEXTBOX_FONT, FontStyle.Regular);
                ForeColor = ControlPaint.DarkDark(AccentColor);

                // Focus that lands on the panel is forwarded to the inner textbox, where all the
                // keyboard handling lives.
                GotFocus += OnGotFocus;

                // ReSharper disable once UseObjectOrCollectionInitializer
                mValueTextBox = new TextBox
                {
                    Font = Font,
                    ForeColor = ForeColor,
                    TextAlign = HorizontalAlignment.Right,
                    BorderStyle = BorderStyle.None,
                    Width = Width - 2,
                    Height = Height - 2,
                    Left = 1,
                    Top = 1
                };

                // The textbox handlers carry the editing logic. Focus and click choose a section,
                // KeyDown handles navigation and stepping, KeyPress handles digit entry, and
                // TextChanged parses the text back into Value.
                mValueTextBox.GotFocus += ValueTextBoxOnGotFocus;
                mValueTextBox.KeyDown += ValueTextBoxOnKeyDown;
                mValueTextBox.KeyPress += ValueTextBoxOnKeyPress;
                mValueTextBox.Click += ValueTextBoxOnClick;
                mValueTextBox.TextChanged += ValueTextBoxOnTextChanged;

                // Controls added earlier sit in front, so the textbox and arrows stay above the
                // background label added last. All sizes and positions set here are provisional
                // until OnSizeChanged runs RecalculateSizesAndPositions.
                Controls.Add(mValueTextBox);

                // ReSharper disable once UseObjectOrCollectionInitializer
                mUpArrow = new PictureBox()
                {
                    Width = 20,
                    Height = 20,
                    Left = 1,
                    Top = 1,
                    BackColor = BackColor,
                    Image = mUpBitmap,
                    SizeMode = PictureBoxSizeMode.StretchImage
                };

                mUpArrow.Click += UpArrowOnClick;
                mUpArrow.MouseEnter += UpArrowOnMouseEnter;
                mUpArrow.MouseLeave += UpArrowOnMouseLeave;
                Controls.Add(mUpArrow);

                // ReSharper disable once UseObjectOrCollectionInitializer
                mDownArrow = new PictureBox()
                {
                    Width = 20,
                    Height = 20,
                    Left = 1,
                    Top = 1,
                    BackColor = BackColor,
                    Image = mDownBitmap,
                    SizeMode = PictureBoxSizeMode.StretchImage
                };

                mDownArrow.Click += DownArrowOnClick;
                mDownArrow.MouseEnter += DownArrowOnMouseEnter;
                mDownArrow.MouseLeave += DownArrowOnMouseLeave;
                Controls.Add(mDownArrow);

                // ReSharper disable once UseObjectOrCollectionInitializer
                mBackgroundLabel = new Label()
                {
                    Width = Width - 1,
                    Height = Height - 1,
                    Left = 1,
                    Top = 1,
                    BackColor = LightColor
                };

                Controls.Add(mBackgroundLabel);
            }

            #endregion Constructors

            #region Public Methods

            /// <summary>
            /// Sets focus to the given section in our control.
            /// </summary>
            /// <param name="section">Section to set focus to</param>
            public void SetFocus(TimePickerSection section)
            {
                // The section is assigned after Focus because ValueTextBoxOnGotFocus resets it to
                // Hour. The Section carried by a RowRequestEventArgs can be passed straight back
                // here.
                mValueTextBox.Focus();
                mCurrrentSection = section;
                UpdateSelection();
            }

            #endregion Public Methods

            #region Private Methods

            #region Event Methods

            /// <summary>
            /// Set focus to our value text box
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void OnGotFocus(object sender, EventArgs eventArgs)
            {
                // Forwarding focus keeps it off the panel itself, which has no key handling of its
                // own.
                mValueTextBox.Focus();
            }

            /// <summary>
            /// Update the image of our up arrow.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void UpArrowOnMouseEnter(object sender, EventArgs eventArgs)
            {
                // Swaps in the pre-rendered hover bitmap, so no bitmap is created per hover.
                mUpArrow.Image = mUpBitmapHover;
            }

            /// <summary>
            /// Update the image of our up arrow.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void UpArrowOnMouseLeave(object sender, EventArgs eventArgs)
            {
                mUpArrow.Image = mUpBitmap;
            }

            /// <summary>
            /// Click our up arrow.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void UpArrowOnClick(object sender, EventArgs eventArgs)
            {
                // Focusing first matters when the textbox did not have focus yet: its GotFocus
                // handler resets the section to Hour, so an arrow click from outside steps the
                // hour. If the textbox was already focused, the step applies to the current
                // section.
                mValueTextBox.Focus();
                IncreaseValue();
            }

            /// <summary>
            /// Update the image of our down arrow.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void DownArrowOnMouseEnter(object sender, EventArgs eventArgs)
            {
                mDownArrow.Image = mDownBitmapHover;
            }

            /// <summary>
            /// Update the image of our down arrow.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void DownArrowOnMouseLeave(object sender, EventArgs eventArgs)
            {
                mDownArrow.Image = mDownBitmap;
            }

            /// <summary>
            /// Click our down arrow.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void DownArrowOnClick(object sender, EventArgs eventArgs)
            {
                mValueTextBox.Focus();
                // As with the up arrow, the step applies to the current section, which is Hour if
                // focus has only just arrived.
                DecreaseValue();
            }

            /// <summary>
            /// Set the value of our control based on what we have in our textbox.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void ValueTextBoxOnTextChanged(object sender, EventArgs eventArgs)
            {
                // The text is joined with today's date as month/day/year and parsed in the
                // invariant culture, so "02:30 PM" becomes today at 14:30. Unparseable text falls
                // back to midnight, and the Value setter then rewrites the box as "12:00 AM".
                string timeString = string.Format("{0}/{1}/{2} {3}", DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Year, mValueTextBox.Text);
                DateTime dt;
                if (!DateTime.TryParse(timeString, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                {
                    dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                }

                Value = dt;

                // Keeps the text up to date in case consuming application is data-binding to the text property.
                if (mValueTextBox.Text != this.Text)
                {
                    // Copying into this.Text raises OnTextChanged, whose inequality check stops it
                    // from writing the same text back.
                    this.Text = mValueTextBox.Text;
                }
            }

            /// <summary>
            /// Set which section of the date we are in when clicking.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void ValueTextBoxOnClick(object sender, EventArgs eventArgs)
            {
                // Figure out which section of the time string we are currently in after a click.
                int index = mValueTextBox.SelectionStart;

                // SelectionStart is the caret index after the click in the "hh:mm tt" text.
                // Indexes 0-2 pick Hour, including a caret just after the hour digits; 3-5 pick
                // Minute; 6 onward pick AM/PM. UpdateSelection then replaces the caret with a
                // whole-section selection.
                if (index <= 2)
                {
                    mCurrrentSection = TimePickerSection.Hour;
                }
                else if (index <= 5)
                {
                    mCurrrentSection = TimePickerSection.Minute;
                }
                else
                {
                    mCurrrentSection = TimePickerSection.AmPm;
                }

                UpdateSelection();
            }

            /// <summary>
            /// Default handling of data entry in our control.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="args">Event arguments</param>
            private void ValueTextBoxOnKeyPress(object sender, KeyPressEventArgs args)
            {
                // The space and colon are for semantics (to the user) of moving to different sections.
                if (args.KeyChar >= '0' && args.KeyChar <= '9')
                {
                    // mNumericEntry builds up the digits typed for one section. A previous value
                    // of 1-9 is shifted left one decimal place, 10 or more starts over, and 0
                    // simply takes the new digit. Example in Hour: '1' gives 1 and shows "01".
                    // Then '5' gives 15, shown as "03" with PM. A third key '2' starts over at 2
                    // and shows "02".
                    if (mNumericEntry > 0)
                    {
                        if (mNumericEntry > 9)
                        {
                            mNumericEntry = 0;
                        }
                        else
                        {
                            mNumericEntry *= 10;
                        }
                    }

                    // lets try and prohibit non-valid numbers for the current section we are on.
                    // For instance, we can only have a number between 1 and 12 inside the hour section.
                    mNumericEntry += args.KeyChar - '0';
                    // Out-of-range entries change nothing on screen but stay in mNumericEntry, so
                    // the next digit follows the start-over rule above. Example in Minute: '7'
                    // shows "07", then '5' makes 75, which is ignored, and the next digit starts
                    // over. Digits typed while AM/PM is selected only change the counter.
                    switch (mCurrrentSection)
                    {
                        case TimePickerSection.Hour:
                            if (mNumericEntry <= 12)
                            {
                                // Only the two hour characters are replaced and the AM/PM marker
                                // is left as is, so entries from 1 to 12 keep the current half of
                                // the day.
                                mValueTextBox.Text = mValueTextBox.Text.Remove(0, 2).Insert(0, mNumericEntry.ToString("00"));
                                UpdateSelection();
                            }
                            else if (mNumericEntry < 24)
                            {
                                // Entries from 13 to 23 are read as 24-hour times: 12 is
                                // subtracted for the hh field and the marker at index 6 is forced
                                // to PM, so 18 shows "06" PM. Entries of 24 or more are ignored.
                                mValueTextBox.Text = mValueTextBox.Text.Remove(0, 2).Insert(0, (mNumericEntry - 12).ToString("00")).Remove(6, 2).Insert(6, "PM");
                                UpdateSelection();
                            }

                            break;

                        case TimePickerSection.Minute:
                            if (mNumericEntry < 60)
                            {
                                mValueTextBox.Text = mValueTextBox.Text.Remove(3, 2).Insert(3, mNumericEntry.ToString("00"));
                                UpdateSelection();
                            }
                            break;
                    }
                }
                else
                {
                    // Any non-digit key ends the current multi-digit entry.
                    mNumericEntry = 0;
                }

                // Space and colon step to the next section, matching the separators in the
                // displayed text. 'p' and 'a' set the half of the day, but only while the AM/PM
                // section is selected and only when this would change it.
                switch (args.KeyChar)
                {
                    case ' ':
                    case ':':
                        MoveSectionRight();
                        break;

                    case 'P':
                    case 'p':
                        if (mCurrrentSection == TimePickerSection.AmPm)
                        {
                            if (Value.Hour < 12)
                            {
                                // In the AmPm section IncreaseValue toggles by 12 hours, so this
                                // switches AM to PM. The 'a' branch uses DecreaseValue the same
                                // way.
                                IncreaseValue();
                            }
                        }
                        break;

                    case 'A':
                    case 'a':
                        if (mCurrrentSection == TimePickerSection.AmPm)
                        {
                            if (Value.Hour >= 12)
                            {
                                DecreaseValue();
                            }
                        }
                        break;

                    // Returning here skips args.Handled = true, so these control characters reach
                    // the textbox's default handling.
                    case '\u0003':
                    case '\u0016':
                    case '\u0018':
                        // allow copy, paste, and cut operations.
                        return;
// ReSharper disable once RedundantJumpStatement
                    default:
                        break;
                }

                // Every other key is marked handled, digits included, so the textbox never inserts
                // typed characters itself. The text changes only through the rewrites above and
                // the Value setter.
                args.Handled = true;
            }

            /// <summary>
            /// Special handling of data entry in our control
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="args">Event arguments</param>
            private void ValueTextBoxOnKeyDown(object sender, KeyEventArgs args)
            {
                // Arrow and Return keys are caught here, before KeyPress, and marked handled so
                // the textbox does not move its caret. Each one also clears mNumericEntry, so the
                // next digit starts a new entry.
                switch (args.KeyCode)
                {
                    case Keys.Right:
                        {
                            MoveSectionRight();
                            args.Handled = true;
                            mNumericEntry = 0;
                        }

                        break;

                    case Keys.Left:
                        {
                            MoveSectionLeft();
                            args.Handled = true;
                            mNumericEntry = 0;
                        }

                        break;

                    case Keys.Up:
                        // Ctrl+Up and Ctrl+Down ask the host for the previous or next row, passing
                        // the current section. Without Ctrl they step the value of the selected
                        // section. Nothing is raised if no handler is subscribed.
                        if (args.Control)
                        {
                            if (PreviousRowRequested != null)
                            {
                                PreviousRowRequested(this, new RowRequestEventArgs(mCurrrentSection));                                
                            }
                        }
                        else
                        {
                            IncreaseValue();
                        }

                        args.Handled = true;
                        mNumericEntry = 0;
                        break;

                    case Keys.Down:
                        if (args.Control)
                        {
                            if (NextRowRequested != null)
                            {
                                NextRowRequested(this, new RowRequestEventArgs(mCurrrentSection));
                            }
                        }
                        else
                        {
                            DecreaseValue();
                        }

                        args.Handled = true;
                        mNumericEntry = 0;
                        break;

                    case Keys.Return:
                        // Return on the last section moves focus on with a simulated Tab; on the
                        // other sections it advances one section.
                        if (mCurrrentSection == TimePickerSection.AmPm)
                        {
                            SendKeys.Send("{TAB}");
                        } 
                        else
                        {
                            MoveSectionRight();
                        }

                        args.Handled = true;
                        mNumericEntry = 0;
                        break;
                }
            }

            /// <summary>
            /// Sets the appropriate section of the control based on what gets focus.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void ValueTextBoxOnGotFocus(object sender, EventArgs eventArgs)
            {
                // Each time the textbox gains focus, editing starts at the hour with a fresh digit
                // entry.
                mCurrrentSection = TimePickerSection.Hour;
                mNumericEntry = 0;
                UpdateSelection();
            }

            #endregion Event Methods

            #region Helper Methods

            /// <summary>
            /// Updates the selection to match what section of the control we should be in
            /// </summary>
            private void UpdateSelection()
            {
                // The offsets match the fixed "hh:mm tt" layout written by the Value setter. For
                // None nothing is selected and the current selection stays.
                switch (mCurrrentSection)
                {
                    case TimePickerSection.Hour:
                        mValueTextBox.Select(0, 2);
                        break;

                    case TimePickerSection.Minute:
                        mValueTextBox.Select(3, 2);
                        break;

                    case TimePickerSection.AmPm:
                        mValueTextBox.Select(6, 2);
                        break;
                }
            }

            /// <summary>
            /// Moves focus to the next section to the right of the current section
            /// </summary>
            private void MoveSectionRight()
            {
                // Minute and AmPm are the only moves right, and Hour and Minute the only moves
                // left. Going past either end, or from None, changes nothing.
                switch (mCurrrentSection)
                {
                    case TimePickerSection.Hour:
                        mCurrrentSection = TimePickerSection.Minute;
                        UpdateSelection();
                        break;

                    case TimePickerSection.Minute:
                        mCurrrentSection = TimePickerSection.AmPm;
                        UpdateSelection();
                        break;
                }
            }

            /// <summary>
            /// Moves focus to the next section to the left of the current section
            /// </summary>
            private void MoveSectionLeft()
            {
                switch (mCurrrentSection)
                {
                    case TimePickerSection.Minute:
                        mCurrrentSection = TimePickerSection.Hour;
                        UpdateSelection();
                        break;

                    case TimePickerSection.AmPm:
                        mCurrrentSection = TimePickerSection.Minute;
                        UpdateSelection();
                        break;
                }
            }

            /// <summary>
            /// Increases our value for the current section. AM to PM could also be considered with increases.
            /// </summary>
            private void IncreaseValue()
            {
                switch (mCurrrentSection)
                {
                    case TimePickerSection.Hour:
                        // Example: 11:xx PM plus one hour reaches tomorrow's 12:xx AM, which the
                        // Value setter moves back onto today's date.
                        Value = Value.AddHours(1);
                        UpdateSelection();
                        break;

                    case TimePickerSection.Minute:
                        // Minutes snap up to the next multiple of the granularity. Example with
                        // 30: 10:10 has an offset of 10 and moves +20 to 10:30. Then 10:30 has an
                        // offset of 0 and moves +30 to 11:00.
                        int minuteOffset = Value.Minute % MinuteGranularity;

                        if (minuteOffset == 0)
                        {
                            Value = Value.AddMinutes(MinuteGranularity);
                        }
                        else
                        {
                            Value = Value.AddMinutes(MinuteGranularity - minuteOffset);
                        }
                        UpdateSelection();
                        break;

                    case TimePickerSection.AmPm:
                        // Both directions toggle between AM and PM by 12 hours, keeping the hour
                        // on the clock face and the minute.
                        if (Value.Hour >= 12)
                        {
                            Value = Value.AddHours(-12);
                        }
                        else
                        {
                            Value = Value.AddHours(12);
                        }
                        UpdateSelection();
                        break;
                }
            }

            /// <summary>
            /// Decreases our value for the current section. PM to AM could also be considered with decreases.
            /// </summary>
            private void DecreaseValue()
            {
                switch (mCurrrentSection)
                {
                    case TimePickerSection.Hour:
                        // From 12:xx AM, one hour back lands on the previous day at 11:xx PM, and
                        // the Value setter moves it onto today.
                        Value = Value.AddHours(-1);
                        UpdateSelection();
                        break;

                    case TimePickerSection.Minute:
                        // Minutes snap down to the previous multiple. Example with 30: 10:10 drops
                        // by 10 to 10:00, and 10:00 drops by 30 to 9:30.
                        int minuteOffset = Value.Minute % MinuteGranularity;

                        if (minuteOffset == 0)
                        {
                            Value = Value.AddMinutes(-MinuteGranularity);
                        }
                        else
                        {
                            Value = Value.AddMinutes(-minuteOffset);
                        }
                        UpdateSelection();
                        break;

                    case TimePickerSection.AmPm:
                        // Identical to IncreaseValue's AmPm branch, so this section acts as a
                        // toggle in both directions.
                        if (Value.Hour >= 12)
                        {
                            Value = Value.AddHours(-12);
                        }
                        else
                        {
                            Value = Value.AddHours(12);
                        }
                        UpdateSelection();
                        break;
                }
            }

            #endregion Helper Methods

            #region Overrides

            /// <summary>
            /// Recalculates the size and positions of our control when the size has changed.
            /// </summary>
            /// <param name="e">Event arguments</param>
            protected override void OnSizeChanged(EventArgs e)
            {
                // Layout is recomputed before the base raises SizeChanged, so subscribers see the
                // inner controls already in place.
                RecalculateSizesAndPositions();
                base.OnSizeChanged(e);
            }

            /// <summary>
            /// Recalculates the size and positions of our control when the size has changed.
            /// </summary>
            private void RecalculateSizesAndPositions()
            {
                // Each arrow gets about half of the inner height, and the two are stacked at the
                // right edge. Example with Height 30: arrowSizes = (26 / 2) - 2 = 11. The up arrow
                // sits at top 4 and the down arrow at top 16, both at left Width - 13, and the
                // textbox is Width - 15 wide.
                int arrowSizes = ((Height - 4) / 2) - 2;

                // The background label covers from (1, 1) to one pixel short of the right and
                // bottom edges, so a 1-pixel strip of the panel's LineColor shows around it as the
                // border.
                mBackgroundLabel.Width = Width - 2;
                mBackgroundLabel.Height = Height - 2;

                mValueTextBox.Width = Width - arrowSizes - 4;
                mValueTextBox.Left = 1;
                // The textbox keeps the height its font gives it and is centred vertically.
                mValueTextBox.Top = (Height - mValueTextBox.Height) / 2;

                mUpArrow.Width = arrowSizes;
                mUpArrow.Height = arrowSizes;
                mUpArrow.Left = Width - arrowSizes - 2;
                mUpArrow.Top = 4;

                mDownArrow.Width = arrowSizes;
                mDownArrow.Height = arrowSizes;
                mDownArrow.Left = Width - arrowSizes - 2;
                mDownArrow.Top = arrowSizes + 5;
            }

            /// <summary>
            /// Updates our value when the base text property has been changed. Because Text is
            /// the actual data bound property in a data grid.
            /// </summary>
            /// <param name="e">Event arguments</param>
            protected override void OnTextChanged(EventArgs e)
            {
                // Text set from outside, for example through data binding, is pushed into the
                // textbox, whose TextChanged handler parses it into Value. The inequality check
                // ends the round trip when that handler copies the text back. The null check
                // covers any call before the constructor has created mValueTextBox.
                if (mValueTextBox != null && mValueTextBox.Text != Text)
                {
                    mValueTextBox.Text = Text;
                }
                base.OnTextChanged(e);
            }

            /// <summary>
            /// When the base font property has been changed update our value textbox's font.
            /// </summary>
            /// <param name="e">Event arguments</param>
            protected override void OnFontChanged(EventArgs e)
            {
                if (mValueTextBox != null)
                {
                    // Keeps the inner textbox in the panel's font. The null guard is needed
                    // because the constructor sets Font before mValueTextBox exists.
                    mValueTextBox.Font = Font;
                }

                base.OnFontChanged(e);
            }

            /// <summary>
            /// When the base fore color property is changed, set our internal value textbox's fore color also.
            /// </summary>
            /// <param name="e">Event arguments</param>
            protected override void OnForeColorChanged(EventArgs e)
            {
                if (mValueTextBox != null)
                {
                    // Keeps the inner text color in step with the panel's, with the same null
                    // guard for calls made during construction.
                    mValueTextBox.ForeColor = ForeColor;
                }

                base.OnForeColorChanged(e);
            }

            #endregion Overrides

            #endregion Private Methods
        }

        /// <summary>
        /// A styled control that is a number picker, complete with an up and 
        /// down arrows, with fixed granularity. This picker does not allow the user
        /// to type in a random value, but rather to use the arrows or up and down
        /// keys to increase or decrease the value by the granularity amount only.
        /// It also restricts the value to the min and max values - inclusive, and
        /// will not allow the value to be set to anything outside that range, unlike
        /// the Windows update control, which allows a value to be set to
        /// a value outside the min and max.
        /// </summary>
        public sealed class StyledNumberPicker : Panel
        {
            #region Private Variables
            /// <summary>
            /// Bitmap of the up arrow
            /// </summary>
            private readonly Bitmap mUpBitmap;

            /// <summary>
            /// Bitmap of the up arrow, on hover
            /// </summary>
            private readonly Bitmap mUpBitmapHover;

            /// <summary>
            /// Bitmap of the down arrow
            /// </summary>
            private readonly Bitmap mDownBitmap;

            /// <summary>
            /// Bitmap of the down arrow, on hover
            /// </summary>
            private readonly Bitmap mDownBitmapHover;

            /// <summary>
            /// The border that this control creates
            /// </summary>
            private readonly Label mBackgroundLabel;

            /// <summary>
            /// The numeric textbox that displays the numeric value
            /// </summary>
            private readonly TextBox mValueTextBox;

            /// <summary>
            /// PictureBox containing the up arrow
            /// </summary>
            private readonly PictureBox mUpArrow;

            /// <summary>
            /// PictureBox containing the down arrow
            /// </summary>
            private readonly PictureBox mDownArrow;

            /// <summary>
            /// The current numeric value of this control
            /// </summary>
            private int mValue;

            /// <summary>
            /// The maximum value (inclusive) of this control
            /// </summary>
            private int mMaxValue;

            /// <summary>
            /// The granularity by which to increment or decrement this value. For instance
            /// a granularity of 5, would increment by 5, such as 5, 10, 15, and so forth.
            /// Sometimes you need the numeric control to increment or decrement by something
            /// other than one, such as in seconds - multiples of 5.
            /// </summary>
            private int mGranularity;
            #endregion Private Variables

            #region Properties

            /// <summary>
            /// The current value of this control.
            /// </summary>
            public int Value
            {
                get { return mValue; }
                set
                {
                    // The raw value is stored, but the text shows it clamped to 0..MaxValue, so
                    // 150 with a maximum of 100 displays "100". When the displayed text changes,
                    // ValueTextBoxOnTextChanged parses it back and sets Value again, and mValue
                    // then holds the clamped number.
                    mValue = value;
                    string displayString = Math.Min(Math.Max(mValue, 0), mMaxValue).ToString();

                    if (mValueTextBox.Text != displayString)
                    {
                        mValueTextBox.Text = displayString;
                        // After a change made in code, the caret moves to the end with nothing
                        // selected.
                        mValueTextBox.SelectionStart = mValueTextBox.Text.Length;
                        mValueTextBox.SelectionLength = 0;
                    }
                }
            }

            /// <summary>
            /// The maximum value (inclusive) for this control.
            /// </summary>
            public int MaxValue
            {
                get { return mMaxValue; }
                set
                {
                    // The maximum is clamped to at least 1, then Granularity is applied again so
                    // it still divides the new maximum evenly. Example: with Granularity 30,
                    // setting MaxValue to 100 lowers Granularity to 25.
                    int max = Math.Max(value, 1);
                    mMaxValue = max;
                    Granularity = mGranularity;
                }
            }

            /// <summary>
            /// The granularity by which to increment or decrement this value. For instance
            /// a granularity of 5, would increment by 5, such as 5, 10, 15, and so forth.
            /// </summary>
            public int Granularity
            {
                get { return mGranularity; }
                set
                {
                    // Clamped to at least 1 and lowered until it divides mMaxValue, so stepping up
                    // from 0 reaches MaxValue exactly. Example with MaxValue 100: 30 becomes 25
                    // and 7 becomes 5.
                    int granularity = Math.Max(value, 1);

                    while (((mMaxValue % granularity) != 0))
                    {
                        granularity--;
                    }

                    mGranularity = granularity;
                }
            }

            #endregion

            #region Events

            /// <summary>
            /// Event for requesting for next up cell
            /// </summary>
            public event EventHandler<RowRequestEventArgs> NextRowRequested;

            /// <summary>
            /// Event for requesting for next down cell
            /// </summary>
            public event EventHandler<RowRequestEventArgs> PreviousRowRequested;
            #endregion Events

            #region Constructors

            /// <summary>
            /// Creates a StyledNumberPicker
            /// </summary>
            public StyledNumberPicker()
            {
                // As in the time picker, one up glyph is rendered in the normal and hover colors,
                // and each is flipped for the down arrow.
                var font = new Font(new FontFamily("Arial"), 14);

                mUpBitmap = BitmapFromText("▲", AccentColor, LightColor, font, false);
                mUpBitmapHover = BitmapFromText("▲", HoverColor, LightColor, font, false);
                mDownBitmap = BitmapFromText("▲", AccentColor, LightColor, font, true);
                mDownBitmapHover = BitmapFromText("▲", HoverColor, LightColor, font, true);

                // MaxValue is set before Granularity because the granularity is reduced to a
                // divisor of the maximum. At this point mGranularity is 0, so MaxValue's re-apply
                // yields 1. The next line then sets 5, which divides 100.
                MaxValue = 100;
                Granularity = 5;
                BorderStyle = BorderStyle.None;
                // This uses the same border scheme as StyledTimePicker: a LineColor panel behind a
                // LightColor label that is added last.
                BackColor = LineColor;
                Font = new Font(PROTOTYPE_TEXTBOX_FONT, FontStyle.Regular);
                ForeColor = ControlPaint.DarkDark(AccentColor);

                GotFocus += OnGotFocus;

                // ReSharper disable once UseObjectOrCollectionInitializer
                mValueTextBox = new TextBox
                {
                    Font = Font,
                    ForeColor = ForeColor,
                    BorderStyle = BorderStyle.None,
                    TextAlign = HorizontalAlignment.Right,
                    Width = Width - 2,
                    Height = Height - 2,
                    Left = 1,
                    Top = 1
                };
                // There is no click handler here, because the number is edited as a single
                // section.
                mValueTextBox.GotFocus += ValueTextBoxOnGotFocus;
                mValueTextBox.KeyDown += ValueTextBoxOnKeyDown;
                mValueTextBox.KeyPress += ValueTextBoxOnKeyPress;
                mValueTextBox.TextChanged += ValueTextBoxOnTextChanged;
                Controls.Add(mValueTextBox);

                // ReSharper disable once UseObjectOrCollectionInitializer
                mUpArrow = new PictureBox()
                {
                    Width = 20,
                    Height = 20,
                    Left = 1,
                    Top = 1,
                    BackColor = BackColor,
                    Image = mUpBitmap,
                    SizeMode = PictureBoxSizeMode.StretchImage
                };
                mUpArrow.Click += UpArrowOnClick;
                mUpArrow.MouseEnter += UpArrowOnMouseEnter;
                mUpArrow.MouseLeave += UpArrowOnMouseLeave;
                Controls.Add(mUpArrow);

                // ReSharper disable once UseObjectOrCollectionInitializer
                mDownArrow = new PictureBox()
                {
                    Width = 20,
                    Height = 20,
                    Left = 1,
                    Top = 1,
                    BackColor = BackColor,
                    Image = mDownBitmap,
                    SizeMode = PictureBoxSizeMode.StretchImage
                };
                mDownArrow.Click += DownArrowOnClick;
                mDownArrow.MouseEnter += DownArrowOnMouseEnter;
                mDownArrow.MouseLeave += DownArrowOnMouseLeave;
                Controls.Add(mDownArrow);

                // ReSharper disable once UseObjectOrCollectionInitializer
                mBackgroundLabel = new Label()
                {
                    Width = Width - 1,
                    Height = Height - 1,
                    Left = 1,
                    Top = 1,
                    BackColor = LightColor
                };
                Controls.Add(mBackgroundLabel);
            }

            #endregion Constructors

            #region Private Methods

            #region Event Methods

            /// <summary>
            /// Set focus to our text value box, when we get focus.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void OnGotFocus(object sender, EventArgs eventArgs)
            {
                mValueTextBox.Focus();
            }

            /// <summary>
            /// Set the image of our up arrow to the hover version.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void UpArrowOnMouseEnter(object sender, EventArgs eventArgs)
            {
                mUpArrow.Image = mUpBitmapHover;
            }

            /// <summary>
            /// Set the image of our up arrow to the regular version.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void UpArrowOnMouseLeave(object sender, EventArgs eventArgs)
            {
                mUpArrow.Image = mUpBitmap;
            }

            /// <summary>
            /// Increase the value when our up arrow is clicked.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void UpArrowOnClick(object sender, EventArgs eventArgs)
            {
                // Stepping works on the stored Value whatever has focus; the textbox is focused
                // only so keyboard entry can continue there.
                mValueTextBox.Focus();
                IncreaseValue();
            }

            /// <summary>
            /// Set the image of our down arrow to the hover version.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void DownArrowOnMouseEnter(object sender, EventArgs eventArgs)
            {
                mDownArrow.Image = mDownBitmapHover;
            }

            /// <summary>
            /// Set the image of our down arrow to the regular version.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void DownArrowOnMouseLeave(object sender, EventArgs eventArgs)
            {
                mDownArrow.Image = mDownBitmap;
            }

            /// <summary>
            /// Decrease the value when our down arrow is clicked.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void DownArrowOnClick(object sender, EventArgs eventArgs)
            {
                mValueTextBox.Focus();
                DecreaseValue();
            }

            /// <summary>
            /// Highlight all of our text when we get focus.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void ValueTextBoxOnGotFocus(object sender, EventArgs eventArgs)
            {
                // With all the text selected on focus, the first typed digit replaces the whole
                // number.
                mValueTextBox.SelectAll();
            }

            /// <summary>
            /// Update the text of our entire control when our regular text has changed.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="eventArgs">Event arguments</param>
            private void ValueTextBoxOnTextChanged(object sender, EventArgs eventArgs)
            {
                int value;
                // Text that is not an integer, such as an empty box or pasted letters, counts as
                // 0. The Value setter then rewrites the box, so "abc" becomes "0", and "250"
                // becomes "100" with a maximum of 100.
                if (!int.TryParse(mValueTextBox.Text, out value))
                {
                    value = 0;
                }

                Value = value;

                // Keeps the text up to date in case consuming application is data-binding to the text property.
                if (mValueTextBox.Text != Text)
                {
                    // Assigning Text reaches OnTextChanged, whose inequality check stops the text
                    // from being echoed back.
                    Text = mValueTextBox.Text;
                }
            }

            /// <summary>
            /// Only allow numeric values, and don't allow spaces.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="args">Event arguments</param>
            private void ValueTextBoxOnKeyPress(object sender, KeyPressEventArgs args)
            {
                // Only allow numeric values, and don't allow spaces.
                if (args.KeyChar >= '0' && args.KeyChar <= '9')
                {
                    // Returning without setting Handled lets the textbox insert the digit
                    // normally. Parsing and clamping happen afterwards in
                    // ValueTextBoxOnTextChanged.
                    return;
                }

                switch (args.KeyChar)
                {
                    case '\u0003':
                    // These control characters, backspace included, also pass through unhandled.
                    // Every other key, including space and minus, is swallowed, so a minus sign
                    // cannot be typed.
                    case '\u0008':
                    case '\u0016':
                    case '\u0018':
                        // allow copy, paste, backspace, and cut operations.
                        break;

                    default:
                        args.Handled = true;
                        break;
                }
            }

            /// <summary>
            /// Allow increases and decreases based on keyboard input.
            /// </summary>
            /// <param name="sender">Object firing the event</param>
            /// <param name="args">Event arguments</param>
            private void ValueTextBoxOnKeyDown(object sender, KeyEventArgs args)
            {
                // Ctrl+Up and Ctrl+Down raise row requests with no section. Plain Up and Down step
                // by the granularity, and Return moves focus on with a simulated Tab. Other keys,
                // including Left and Right, keep their normal caret behavior.
                switch (args.KeyCode)
                {
                    case Keys.Up:
                        if (args.Control)
                        {
                            if (PreviousRowRequested != null)
                            {
                                PreviousRowRequested(this, new RowRequestEventArgs());
                            }
                        }
                        else
                        {
                            IncreaseValue();
                        }

                        args.Handled = true;
                        break;

                    case Keys.Down:
                        if (args.Control)
                        {
                            if (NextRowRequested != null)
                            {
                                NextRowRequested(this, new RowRequestEventArgs());
                            }
                        }
                        else
                        {
                            DecreaseValue();
                        }
                        
                        args.Handled = true;
                        break;

                    case Keys.Return:
                        SendKeys.Send("{TAB}");
                        args.Handled = true;
                        break;
                }
            }

            #endregion Event Methods

            #region Helper Methods

            /// <summary>
            /// Increase the value of this control based on the maximum value and the granularity.
            /// </summary>
            private void IncreaseValue()
            {
                // Values snap up to the next multiple of the granularity and stop at MaxValue.
                // Example with 5: 12 has an offset of 2 and becomes 15, 15 becomes 20, and 98 with
                // a maximum of 100 becomes 100.
                int offset = Value % Granularity;

                if (offset == 0)
                {
                    Value = Math.Min(Value + mGranularity, mMaxValue);
                }
                else
                {
                    Value = Math.Min(Value + (mGranularity - offset), mMaxValue);
                }
            }

            /// <summary>
            /// Decrease the value of this control based on the maximum value and the granularity.
            /// </summary>
            private void DecreaseValue()
            {
                // Values snap down to the previous multiple and stop at 0. Example with 5: 12
                // becomes 10, 10 becomes 5, and 3 becomes 0.
                int offset = Value % Granularity;

                if (offset == 0)
                {
                    Value = Math.Max(Value - mGranularity, 0);
                }
                else
                {
                    Value = Math.Max(Value - offset, 0);
                }
            }


            #endregion Helper Methods

            #region Overrides

            /// <summary>
            /// When our size is changed, recalculate out internal controls sizes and positions.
            /// </summary>
            /// <param name="e">Event arguments</param>
            protected override void OnSizeChanged(EventArgs e)
            {
                RecalculateSizesAndPositions();
                base.OnSizeChanged(e);
            }

            /// <summary>
            /// When our size is changed, recalculate out internal controls sizes and positions.
            /// </summary>
            private void RecalculateSizesAndPositions()
            {
                // Uses the same layout arithmetic as the time picker, so a height of 30 gives
                // 11-pixel arrows at tops 4 and 16.
                int arrowSizes = ((Height - 4) / 2) - 2;

                mBackgroundLabel.Width = Width - 2;
                mBackgroundLabel.Height = Height - 2;

                mValueTextBox.Width = Width - arrowSizes - 4;
                mValueTextBox.Left = 1;
                mValueTextBox.Top = (Height - mValueTextBox.Height) / 2;

                mUpArrow.Width = arrowSizes;
                mUpArrow.Height = arrowSizes;
                mUpArrow.Left = Width - arrowSizes - 2;
                mUpArrow.Top = 4;

                mDownArrow.Width = arrowSizes;
                mDownArrow.Height = arrowSizes;
                mDownArrow.Left = Width - arrowSizes - 2;
                mDownArrow.Top = arrowSizes + 5;
            }

            /// <summary>
            /// Update our text when the text property is changed - in case applications
            /// are data-binding this control to other values.
            /// </summary>
            /// <param name="e">Event arguments</param>
            protected override void OnTextChanged(EventArgs e)
            {
                // Outside changes to Text are pushed into the textbox and parsed there. The null
                // check covers any call before the constructor creates mValueTextBox.
                if (mValueTextBox != null && mValueTextBox.Text != Text)
                {
                    mValueTextBox.Text = Text;
                }
                base.OnTextChanged(e);
            }

            /// <summary>
            /// When our font has changed, update our text font.
            /// </summary>
            /// <param name="e">Event arguments</param>
            protected override void OnFontChanged(EventArgs e)
            {
                if (mValueTextBox != null)
                {
                    // Keeps the inner textbox in the panel's font. The guard is needed because the
                    // constructor sets Font before the textbox exists.
                    mValueTextBox.Font = Font;
                }

                base.OnFontChanged(e);
            }

            /// <summary>
            /// When our fore color has changed, update our text's fore color also.
            /// </summary>
            /// <param name="e">Event arguments</param>
            protected override void OnForeColorChanged(EventArgs e)
            {
                if (mValueTextBox != null)
                {
                    mValueTextBox.ForeColor = ForeColor;
                }

                base.OnForeColorChanged(e);
            }

            #endregion Overrides

            #endregion Private Methods
        }
    
        /// <summary>
        /// Section of timepicker - indicates which part of the time is retained.
        /// </summary>
        public enum TimePickerSection { 
            /// <summary>
            /// None - used in an instance where section is irrelevant
            /// </summary>
            None,

            /// <summary>
            /// Hour - used to indicate that hour should retain focus
            /// </summary>
            Hour,

            /// <summary>
            /// Minute - used to indicate that minute should retain focus
            /// </summary>
            Minute,

            /// <summary>
            /// AM/PM - used to indicate that AmPm should retain focus
            /// </summary>
            AmPm
        };
    }
}
