/*
 * Shows a borderless, always-on-top grid where a user enters start time, stop time, break minutes
 * and lunch minutes for seven consecutive days, starting at the week's date. The week's entries
 * are written back only when the dialog closes with OK. Show starts an STA thread that runs
 * ShowDialogProc. That thread builds the dialog: the constructor and InitializeHoursForm create
 * the controls, PromptForHours runs the modal loop and copies values back, and the using block
 * disposes the dialog. The control arrays are indexed by display row, each control's Tag holds its
 * row, and rows map to weekdays through (7 + day − DOW) % 7. Every edit reruns UpdateTotals, which
 * refreshes the per-row and grand totals and disables OK while any row is invalid.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RaltaRix.Diagnostics;
using Control=System.Windows.Forms.Control;
using Size = System.Drawing.Size;
using Timer = System.Threading.Timer;
using StyleHelper = Torrovio.RpaService.Tools.StyleHelper;

namespace RaltaRix.ApplicationFramework.ExpectedWorkHours
{
    // Construct and show an expected work time entry dialog box, with help from the native .Net dragger code located below, pretty easy.
    public class ExpectedWorkHoursDialog : System.IDisposable
    {
        /// <summary>
        /// Windows sends this message to ask which part of the window is under the cursor;
        /// DraggableForm turns the client answer (HTCLIENT) into the caption answer (HTCAPTION).
        /// </summary>
        private const int WM_NCHITTEST = 0x0084;
        private const int HTCLIENT = 1;
        private const int HTCAPTION = 2;

        /// <summary>
        /// Column widths in display order (start, stop, breaks, lunch, total), indexed like
        /// CELL_OFFSET and COL_HEAD_TEXT; the header loop assumes all three have exactly five
        /// entries.
        /// </summary>
        private static readonly int[] CELL_WIDTH = { CELL_TIME_WIDTH, CELL_TIME_WIDTH, CELL_DURATION_WIDTH, CELL_DURATION_WIDTH, CELL_TOTAL_WIDTH };
        private const int SIDE_PADDING = 5;
        private const int BOTTOM_PADDING = 5;
        private const int ABOVE_TITLE_PADDING = 8;
        private const int BELOW_TITLE_PADDING = 4;
        private const int FORM_BORDER_WIDTH = 2;
        private const int TITLE_SIDE_FUDGE = 4;
        private const int TITLE_TOP_FUDGE = 1;
        private const int TITLE_HEIGHT = 20;
        private const int TITLE_LEFT = TITLE_SIDE_FUDGE - 1;
        /// <summary>
        /// The title sits 2 + 1 + 8 = 11 px from the top, and TITLE_LEFT puts it 3 px from the left
        /// edge.
        /// </summary>
        private const int TITLE_TOP = FORM_BORDER_WIDTH + TITLE_TOP_FUDGE + ABOVE_TITLE_PADDING;

        private const int ROW_HEAD_WIDTH = 75;

        private const int CELL_TIME_WIDTH = 75;
        private const int CELL_DURATION_WIDTH = 50;
        private const int CELL_TOTAL_WIDTH = 35;
        private const int CELL_HEIGHT = 29;
        private const int CELL_SEPARATOR = 5;

        /// <summary>
        /// The first cell column starts at 2 + 5 + 75 + 5 = 87 px, just right of the row headers;
        /// ROW_HEAD_TOP and CELL_TOP both work out to 34 + 29 + 5 = 68 px.
        /// </summary>
        private const int CELL_LEFT = FORM_BORDER_WIDTH + SIDE_PADDING + ROW_HEAD_WIDTH + CELL_SEPARATOR;
        private const int CELL_TOP = COL_HEAD_TOP + COL_HEAD_HEIGHT + SIDE_PADDING;

        private const int ROW_HEAD_HEIGHT = 29;
        private const int COL_HEAD_HEIGHT = 29;

        /// <summary>
        /// Each column's offset from CELL_LEFT is the widths of the earlier columns plus one
        /// separator per earlier column, giving 0, 80, 160, 215 and 270 px.
        /// </summary>
        private static readonly int[] CELL_OFFSET = { 0, CELL_TIME_WIDTH + CELL_SEPARATOR, (2 * CELL_TIME_WIDTH) + (2 * CELL_SEPARATOR), (2 * CELL_TIME_WIDTH) + CELL_DURATION_WIDTH + (3 * CELL_SEPARATOR), (2 * CELL_TIME_WIDTH) + (2 * CELL_DURATION_WIDTH) + (4 * CELL_SEPARATOR) };

        private static readonly string[] COL_HEAD_TEXT = { "Start\nTime", "Stop\nTime", "Breaks\n(mins)", "Lunch\n(mins)", "Total\nHours" };

        private const int COL_HEAD_LEFT = CELL_LEFT;
        /// <summary>
        /// 2 + 8 + 20 + 4 = 34 px. Besides placing the headers, this value is the vertical pitch
        /// between rows in InitializeHoursForm, where it equals CELL_HEIGHT + CELL_SEPARATOR (29 +
        /// 5), so changing any title padding also moves every row.
        /// </summary>
        private const int COL_HEAD_TOP = FORM_BORDER_WIDTH + ABOVE_TITLE_PADDING + TITLE_HEIGHT + BELOW_TITLE_PADDING;

        private const int ROW_HEAD_LEFT = FORM_BORDER_WIDTH + SIDE_PADDING;
        private const int ROW_HEAD_TOP = COL_HEAD_TOP + COL_HEAD_HEIGHT + SIDE_PADDING;

        private const int BUTTON_WIDTH = 66;
        private const int BUTTON_HEIGHT = 24;
        private const int BUTTON_SEPARATOR = CELL_SEPARATOR;
        /// <summary>
        /// This is an instance field despite its constant-style name; the three bottom buttons
        /// share it.
        /// </summary>
        private readonly System.Drawing.Font BUTTON_FONT = new System.Drawing.Font(new System.Drawing.FontFamily("Arial"), 9.0F);

        private const int CLEAR_ROW_WIDTH = 15;
        private const int CLEAR_ROW_HEIGHT = 29;

        private const int COPY_PREV_WIDTH = 15;
        private const int COPY_PREV_HEIGHT = 29;

        /// <summary>
        /// The mini height covers one data row: 24+5+8+20+4+29+29+5+5+2+2 = 133 px. The expanded
        /// height adds six more rows and six separators, giving 337 px. The row navigation handlers
        /// compare against these exact heights to tell the two views apart.
        /// </summary>
        private const int MINI_FORM_HEIGHT = BUTTON_HEIGHT + SIDE_PADDING + ABOVE_TITLE_PADDING + TITLE_HEIGHT + BELOW_TITLE_PADDING + ROW_HEAD_HEIGHT + CELL_HEIGHT + SIDE_PADDING + BOTTOM_PADDING + FORM_BORDER_WIDTH + FORM_BORDER_WIDTH;
        private const int EXPANDED_FORM_HEIGHT = BUTTON_HEIGHT + SIDE_PADDING + ABOVE_TITLE_PADDING + TITLE_HEIGHT + BELOW_TITLE_PADDING + ROW_HEAD_HEIGHT + (7 * CELL_HEIGHT) + (6 * CELL_SEPARATOR) + SIDE_PADDING + BOTTOM_PADDING + FORM_BORDER_WIDTH + FORM_BORDER_WIDTH;

        /// <summary>
        /// Buttons sit just below the last visible row: at 102 px in the mini view (row 0 ends at
        /// 68 + 29 = 97) and at 306 px expanded (row 6 ends at 68 + 6 × 34 + 29 = 301).
        /// </summary>
        private const int MINI_BUTTON_TOP = FORM_BORDER_WIDTH + SIDE_PADDING + ABOVE_TITLE_PADDING + TITLE_HEIGHT + BELOW_TITLE_PADDING + ROW_HEAD_HEIGHT + CELL_HEIGHT + SIDE_PADDING;
        private const int EXPANDED_BUTTON_TOP = FORM_BORDER_WIDTH + SIDE_PADDING + ABOVE_TITLE_PADDING + TITLE_HEIGHT + BELOW_TITLE_PADDING + ROW_HEAD_HEIGHT + (7 * CELL_HEIGHT) + (6 * CELL_SEPARATOR) + SIDE_PADDING;

        /// <summary>
        /// Borders, padding, row headers, five columns, seven separators and the two icon columns
        /// add up to 439 px.
        /// </summary>
        private const int FORM_WIDTH = FORM_BORDER_WIDTH + SIDE_PADDING + ROW_HEAD_WIDTH + (2 * CELL_TIME_WIDTH) + (2 * CELL_DURATION_WIDTH) + CELL_TOTAL_WIDTH + (7 * CELL_SEPARATOR) + SIDE_PADDING + CLEAR_ROW_WIDTH + COPY_PREV_WIDTH + FORM_BORDER_WIDTH;

        /// <summary>
        /// Buttons are right-aligned against the inner edge at 439 − 2 − 5 = 432 px. More/Less
        /// starts at 224, OK at 295 and Cancel at 366; each is 66 px wide with 5 px gaps.
        /// </summary>
        private const int MORE_LESS_LEFT = FORM_WIDTH - FORM_BORDER_WIDTH - SIDE_PADDING - (3 * BUTTON_WIDTH) - (2 * BUTTON_SEPARATOR);
        private const int OK_LEFT = FORM_WIDTH - FORM_BORDER_WIDTH - SIDE_PADDING - (2 * BUTTON_WIDTH) - (1 * BUTTON_SEPARATOR);
        private const int CANCEL_LEFT = FORM_WIDTH - FORM_BORDER_WIDTH - SIDE_PADDING - (1 * BUTTON_WIDTH) - (0 * BUTTON_SEPARATOR);

        private const int TOTAL_SIDE_FUDGE = 5;

        private const int TOTAL_WIDTH = 132;
        private const int TOTAL_HEIGHT = 24;
        /// <summary>
        /// 2 + 5 − 5 = 2 px, so the total label starts near the left border. TOTAL_TOP equals
        /// EXPANDED_BUTTON_TOP, which lines the label up with the buttons in the expanded view.
        /// </summary>
        private const int TOTAL_LEFT = FORM_BORDER_WIDTH + SIDE_PADDING - TOTAL_SIDE_FUDGE;
        private const int TOTAL_TOP = FORM_BORDER_WIDTH + SIDE_PADDING + ABOVE_TITLE_PADDING + TITLE_HEIGHT + BELOW_TITLE_PADDING + ROW_HEAD_HEIGHT + (7 * CELL_HEIGHT) + (6 * CELL_SEPARATOR) + SIDE_PADDING;

        private const string TITLE_TEXT = "Enter Expected Hours";
        private const string MORE_TEXT = "More ▼";
        private const string LESS_TEXT = "▲ Less";
        private const string OK_TEXT = "OK";
        private const string CANCEL_TEXT = "Cancel";
        private const string TOTAL_TEXT = "Total hours: ";
        private const string CLEAR_ROW_TOOLTIP_TITLE = "Clear Row";
        private const string CLEAR_ROW_TOOLTIP_TEXT = "Clear entered hours";
        private const string COPY_PREV_TOOLTIP_TITLE = "Copy Previous";
        private const string COPY_PREV_TOOLTIP_TEXT = "Copy previous entered hours";

        /// <summary>
        /// The form and the week are fixed for the dialog's lifetime. The control arrays below all
        /// have seven entries indexed by display row: row 0 is mWeek.Date and row n is n days
        /// later.
        /// </summary>
        private readonly DraggableForm mHoursForm;
        private readonly ExpectedWorkHoursWeek mWeek;
        /// <summary>
        /// True when mWeek.Date is earlier than today's date. It relabels row 0 and locks that
        /// row's start time and icons.
        /// </summary>
        private readonly bool mCrossedMidnight;

        private System.Windows.Forms.ToolTip tipClearRow;
        private System.Windows.Forms.ToolTip tipCopyPrev;
        private Label lblTitle;

        private Label[] lblColumnHeaders;
        private Label[] lblRowHeaders;

        private StyleHelper.StyledTimePicker[] tpStartCells;
        private StyleHelper.StyledTimePicker[] tpEndCells;
        private StyleHelper.StyledNumberPicker[] npBreakCells;
        private StyleHelper.StyledNumberPicker[] npLunchCells;

        private Label[] lblTotalCells;

        private PictureBox[] picClearRow;
        private PictureBox[] picCopyPrev;

        private Label lblTotal;
        private Button btnMoreLess;
        private Button btnOk;
        private Button btnCancel;

        /// <summary>
        /// Tracks the view picked with More/Less; it starts false to match the SetMiniView call at
        /// the end of InitializeHoursForm.
        /// </summary>
        private bool mExpandedView = false;
        private readonly Bitmap mClearRowBitmap;
        private readonly Bitmap mClearRowBitmapHover;
        private readonly Bitmap mCopyPrevBitmap;
        private readonly Bitmap mCopyPrevBitmapHover;
        /// <summary>
        /// True when the OS major version is below 6. It selects the copy-previous glyph and that
        /// icon's extra padding.
        /// </summary>
        private readonly bool mIsXP;

        /// <summary>
        /// Blocks the caller until the dialog closes. The form runs on a new thread set to STA, as
        /// Windows Forms requires, and Join waits for that thread, so info.DialogResult is final
        /// when it is read. On OK, the entries of the passed week have been overwritten before this
        /// returns.
        /// </summary>
        public static DialogResult Show(ExpectedWorkHoursWeek week)
        {
            if (week == null) throw new ArgumentNullException("week");

            ShowDialogInfo info = new ShowDialogInfo(week);
            System.Threading.Thread thread = new System.Threading.Thread(ShowDialogProc);
            thread.Name = "ExpectedWorkHoursDialog";
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start(info);
            thread.Join();
            return info.DialogResult;
        }

        /// <summary>
        /// Carries the week into the worker thread and the result back out; the caller reads
        /// DialogResult only after Join returns.
        /// </summary>
        private class ShowDialogInfo
        {
            public DialogResult DialogResult { get; set; }
            public ExpectedWorkHoursWeek Week { get; private set; }

            public ShowDialogInfo(ExpectedWorkHoursWeek week)
            {
                if (week == null) throw new ArgumentNullException("week");
                this.Week = week;
            }
        }

        /// <summary>
        /// Thread entry point. The dialog is built, shown and disposed entirely on this thread, so
        /// every control is created and used on one thread.
        /// </summary>
        private static void ShowDialogProc(object stateInfo)
        {
            ShowDialogInfo info = stateInfo as ShowDialogInfo;
            
            using (ExpectedWorkHoursDialog dialog = new ExpectedWorkHoursDialog(info.Week))
            {
                info.DialogResult = dialog.PromptForHours();
            }
        }
        
        private ExpectedWorkHoursDialog(ExpectedWorkHoursWeek week)
        {
            mIsXP = Environment.OSVersion.Version.Major < 6;
            // Both clear-row images draw the same glyph and differ only in color; the MouseEnter
            // and MouseLeave handlers swap between them.
            mClearRowBitmap = StyleHelper.BitmapFromText("×", StyleHelper.AccentColor, StyleHelper.LightColor, new System.Drawing.Font(new System.Drawing.FontFamily("Arial"), 22.0F, System.Drawing.FontStyle.Bold), false);
            mClearRowBitmapHover = StyleHelper.BitmapFromText("×", StyleHelper.HoverColor, StyleHelper.LightColor, new System.Drawing.Font(new System.Drawing.FontFamily("Arial"), 22.0F, System.Drawing.FontStyle.Bold), false);

            // On XP the copy-previous icon is an up triangle rotated 90° clockwise to point right,
            // and its picture boxes later get 4 px top padding. Other systems use a return-arrow
            // glyph.
            if (mIsXP)
            {
                mCopyPrevBitmap = StyleHelper.BitmapFromText("▲", StyleHelper.AccentColor, StyleHelper.LightColor, new System.Drawing.Font(new System.Drawing.FontFamily("Arial"), 20.0F, System.Drawing.FontStyle.Bold), true);
                mCopyPrevBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                mCopyPrevBitmapHover = StyleHelper.BitmapFromText("▲", StyleHelper.HoverColor, StyleHelper.LightColor, new System.Drawing.Font(new System.Drawing.FontFamily("Arial"), 20.0F, System.Drawing.FontStyle.Bold), true);
                mCopyPrevBitmapHover.RotateFlip(RotateFlipType.Rotate90FlipNone);

            }
            else
            {
                mCopyPrevBitmap = StyleHelper.BitmapFromText("↲", StyleHelper.AccentColor, StyleHelper.LightColor, new System.Drawing.Font(new System.Drawing.FontFamily("Arial"), 22.0F, System.Drawing.FontStyle.Bold), false);
                mCopyPrevBitmapHover = StyleHelper.BitmapFromText("↲", StyleHelper.HoverColor, StyleHelper.LightColor, new System.Drawing.Font(new System.Drawing.FontFamily("Arial"), 22.0F, System.Drawing.FontStyle.Bold), false);
            }

            mWeek = week;
            // Only the date parts are compared, so the time of day does not matter: any week dated
            // before today sets the flag.
            mCrossedMidnight = mWeek.Date.Date < System.DateTime.Today;
            mHoursForm = new DraggableForm();
            // The week, the midnight flag and the bitmaps must all be set before this call,
            // because InitializeHoursForm reads them.
            InitializeHoursForm();
        }

        /// <summary>
        /// Disposing the form also disposes every control added to its Controls collection.
        /// </summary>
        public void Dispose()
        {
            if (mHoursForm != null) mHoursForm.Dispose();
        }
        
        /// <summary>
        /// Runs the modal loop. OK can be clicked only while UpdateTotals leaves it enabled, and
        /// Cancel or Escape leaves the week untouched.
        /// </summary>
        private DialogResult PromptForHours()
        {
            DialogResult result = mHoursForm.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                for (System.DayOfWeek day = System.DayOfWeek.Sunday; day <= DayOfWeek.Saturday; day++)
                {
                    // Maps each weekday back to its display row. With mWeek.DOW = Wednesday (3),
                    // Monday (1) gives (7 + 1 − 3) % 7 = 5, the sixth row. This agrees with the
                    // rows built from mWeek.Date only while mWeek.DOW is the weekday of
                    // mWeek.Date.
                    int index = (7 + (int)day - (int)mWeek.DOW) % 7;
                    mWeek[(int)day].StartTime = tpStartCells[index].Text;
                    mWeek[(int)day].EndTime = tpEndCells[index].Text;
                    mWeek[(int)day].BreakElapsed = npBreakCells[index].Value;
                    mWeek[(int)day].LunchElapsed = npLunchCells[index].Value;
                }
            }
            // The form closes on every path; the using block in ShowDialogProc then disposes it.
            mHoursForm.Close();
            return result;
        }
        
        private class DraggableForm : Form
        {
            protected override void WndProc(ref Message message)
            {
                // Base processing runs first so that message.Result holds the hit-test answer from
                // Windows before it is rewritten.
                base.WndProc(ref message);
                if (this.FormBorderStyle != System.Windows.Forms.FormBorderStyle.None)
                {
                    // Can't make these dragable unless the FormBorderStyle is None
                    return;
                }

                // Only hits on the form's own surface arrive here, because each child control
                // answers its own hit test; dragging therefore works from the gaps between
                // controls.
                if (message.Msg == WM_NCHITTEST && (int)message.Result == HTCLIENT)
                {
                    // Allow this window to be dragged when the user clicks on any "client" part of it, not just the caption area
                    message.Result = (IntPtr)HTCAPTION;
                }
            }

            protected override void OnHandleCreated(EventArgs e)
            {
                // A reflection failure is traced and published but not rethrown, so the form still
                // opens without the state change.
                try
                {
                    // You can't have any border at all and drag your window around.
                    //  To allow the window to be pulled around, we sneakily trick it into thinking that it's got a titlebar
                    //  by calling its internal SetState2 method.
                    MethodInfo mi = typeof(Control).GetMethod("SetState2", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
                    if (mi != null) // Sometimes this could return null depending on the framework version.
                    {
                        Diagnostic.TraceInfo(TraceCategory.WINDOWS, "ExpectedWorkHoursDialog DraggableForm.OnHandleCreated: Found internal SetState2");
                        mi.Invoke(this, new object[] { 8, false });
                    }
                    else
                    {
                        Diagnostic.TraceError(TraceCategory.WINDOWS, "ExpectedWorkHoursDialog DraggableForm.OnHandleCreated: Unable to find private SetState2");
                    }
                }
                catch (Exception exc)
                {
                    Diagnostic.TraceError(TraceCategory.WINDOWS, "ExpectedWorkHoursDialog DraggableForm.OnHandleCreated: Exception trying to find or call the internal SetState2 method");
                    Diagnostic.PublishException(exc);
                }

                // The base call runs after the state change on both the success and the failure
                // path.
                base.OnHandleCreated(e);
            }
        }
        
        private void InitializeHoursForm()
        {
            // DraggableForm's drag handling needs the borderless style. The height starts at the
            // expanded value and is reduced by the SetMiniView call at the end.
            mHoursForm.FormBorderStyle = FormBorderStyle.None;
            mHoursForm.StartPosition = FormStartPosition.CenterScreen;
            mHoursForm.Width = FORM_WIDTH;
            mHoursForm.Height = EXPANDED_FORM_HEIGHT;
            mHoursForm.TopMost = true;

            // Each icon column gets its own ToolTip so it can carry its own title while all seven
            // rows share it.
            tipClearRow = new System.Windows.Forms.ToolTip()
            {
                ToolTipTitle = CLEAR_ROW_TOOLTIP_TITLE,
                IsBalloon = false
            };

            tipCopyPrev = new System.Windows.Forms.ToolTip()
            {
                ToolTipTitle = COPY_PREV_TOOLTIP_TITLE,
                IsBalloon = false
            };

            lblTitle = new Label()
            {
                AutoSize = true,
                TextAlign = ContentAlignment.MiddleLeft,
                Height = TITLE_HEIGHT,
                Left = TITLE_LEFT,
                Top = TITLE_TOP,
                Text = TITLE_TEXT,
                Tag = "Header1"
            };
            this.mHoursForm.Controls.Add(this.lblTitle);
                
            lblColumnHeaders = new Label[5];
            // One header label per column, positioned with the shared CELL_WIDTH and CELL_OFFSET
            // tables; the hard-coded 5 must match their length.
            for (int index = 0; index < 5; index++)
            {
                lblColumnHeaders[index] = new Label()
                {
                    AutoSize = false,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Width = ExpectedWorkHoursDialog.CELL_WIDTH[index],
                    Height = COL_HEAD_HEIGHT,
                    Left = COL_HEAD_LEFT + CELL_OFFSET[index],
                    Top = COL_HEAD_TOP,
                    Text = COL_HEAD_TEXT[index]
                };
                this.mHoursForm.Controls.Add(this.lblColumnHeaders[index]);
            }

            lblRowHeaders = new Label[7];
            tpStartCells = new StyleHelper.StyledTimePicker[7];
            tpEndCells = new StyleHelper.StyledTimePicker[7];
            npBreakCells = new StyleHelper.StyledNumberPicker[7];
            npLunchCells = new StyleHelper.StyledNumberPicker[7];
            lblTotalCells = new Label[7];
            picClearRow = new System.Windows.Forms.PictureBox[7];
            picCopyPrev = new PictureBox[7];

            for (int row = 0; row < 7; row++)
            {
                // index is the weekday (Sunday = 0) of the date shown in this row. It selects
                // which entry of mWeek seeds the row's cells, while the controls themselves are
                // stored by row.
                int index = (int)mWeek.Date.AddDays(row).DayOfWeek;

                // Every control in a row uses Top = 68 + 34 × row; for example, row 3 sits at 170
                // px.
                lblRowHeaders[row] = new Label()
                {
                    AutoSize = false,
                    TextAlign = ContentAlignment.MiddleRight,
                    Width = ROW_HEAD_WIDTH,
                    Height = ROW_HEAD_HEIGHT,
                    Left = ROW_HEAD_LEFT,
                    Top = ROW_HEAD_TOP + (COL_HEAD_TOP * row),
                    Text = RowText(row)
                };
                this.mHoursForm.Controls.Add(this.lblRowHeaders[row]);

                // The row total sits at 87 + 150 + 100 + 20 = 357 px, the same as CELL_LEFT +
                // CELL_OFFSET[4].
                lblTotalCells[row] = new Label()
                {
                    TextAlign = ContentAlignment.MiddleCenter,
                    Width = ExpectedWorkHoursDialog.CELL_TOTAL_WIDTH,
                    Height = ROW_HEAD_HEIGHT,
                    Left = CELL_LEFT + (2 * CELL_TIME_WIDTH) + (2 * CELL_DURATION_WIDTH) + (4 * CELL_SEPARATOR),
                    Top = ROW_HEAD_TOP + (COL_HEAD_TOP * row)
                };
                this.mHoursForm.Controls.Add(this.lblTotalCells[row]);

                // The initializers set Text and Value before the TextChanged handlers are
                // attached, so UpdateTotals cannot run while btnOk, lblTotal and later rows are
                // still null. A missing time defaults to "12:00 AM", which the copy-previous
                // search and Clear Row also treat as empty.
                tpStartCells[row] = new StyleHelper.StyledTimePicker()
                {
                    Width = ExpectedWorkHoursDialog.CELL_TIME_WIDTH,
                    Height = ROW_HEAD_HEIGHT,
                    Left = CELL_LEFT,
                    Top = ROW_HEAD_TOP + (COL_HEAD_TOP  * row),
                    Text = mWeek[index].StartTime ?? "12:00 AM",
                    Tag = row
                };

                // Every cell in a row carries Tag = row, which is how the shared handlers find
                // their row. Up and down requests move focus only within the same column.
                tpStartCells[row].TextChanged += OnTextChanged;
                tpStartCells[row].NextRowRequested += StartCellsOnNextRowRequested;
                tpStartCells[row].PreviousRowRequested += StartCellsOnPreviousRowRequested;

                this.mHoursForm.Controls.Add(this.tpStartCells[row]);

                tpEndCells[row] = new StyleHelper.StyledTimePicker()
                {
                    Width = ExpectedWorkHoursDialog.CELL_TIME_WIDTH,
                    Height = ROW_HEAD_HEIGHT,
                    Left = CELL_LEFT + CELL_TIME_WIDTH + CELL_SEPARATOR,
                    Top = ROW_HEAD_TOP + (COL_HEAD_TOP  * row),
                    Text = mWeek[index].EndTime ?? "12:00 AM",
                    Tag = row
                };
                tpEndCells[row].TextChanged += OnTextChanged;
                tpEndCells[row].NextRowRequested += EndCellsOnNextRowRequested;
                tpEndCells[row].PreviousRowRequested += EndCellsOnPreviousRowRequested;

                this.mHoursForm.Controls.Add(this.tpEndCells[row]);
                
                // Break minutes step by 5 and lunch minutes by 15, and both are capped at 1440 (24
                // × 60).
                npBreakCells[row] = new StyleHelper.StyledNumberPicker()
                {
                    Width = CELL_DURATION_WIDTH,
                    Height = ROW_HEAD_HEIGHT,
                    Left = CELL_LEFT + (2 * CELL_TIME_WIDTH) + (2 * CELL_SEPARATOR),
                    Top = ROW_HEAD_TOP + (COL_HEAD_TOP * row),
                    Value = mWeek[index].BreakElapsed,
                    MaxValue = 1440,
                    Granularity = 5,
                    Tag = row
                };
                npBreakCells[row].TextChanged += OnTextChanged;
                npBreakCells[row].NextRowRequested += BreakCellsOnNextRowRequested;
                npBreakCells[row].PreviousRowRequested += BreakCellsOnPreviousRowRequested;
                this.mHoursForm.Controls.Add(this.npBreakCells[row]);

                npLunchCells[row] = new StyleHelper.StyledNumberPicker()
                {
                    Width = ExpectedWorkHoursDialog.CELL_DURATION_WIDTH,
                    Height = ROW_HEAD_HEIGHT,
                    Left = CELL_LEFT + (2 * CELL_TIME_WIDTH) + CELL_DURATION_WIDTH + (3 * CELL_SEPARATOR),
                    Top = ROW_HEAD_TOP + (COL_HEAD_TOP * row),
                    Value = mWeek[index].LunchElapsed,
                    MaxValue = 1440,
                    Granularity = 15,
                    Tag = row
                };
                npLunchCells[row].TextChanged += OnTextChanged;
                npLunchCells[row].NextRowRequested += LunchCellsOnNextRowRequested;
                npLunchCells[row].PreviousRowRequested += LunchCellsOnPreviousRowRequested;
                this.mHoursForm.Controls.Add(this.npLunchCells[row]);
                
                // The clear icon sits at 357 + 35 + 5 = 397 px, with 6 px top padding that moves
                // its glyph down inside the 29 px row.
                picClearRow[row] = new PictureBox

                {
                    Padding = new Padding(0, 6, 0, 0),
                    Width = ExpectedWorkHoursDialog.CLEAR_ROW_WIDTH,
                    Height = ExpectedWorkHoursDialog.CLEAR_ROW_HEIGHT,
                    Left = CELL_LEFT + (2 * CELL_TIME_WIDTH) + (2 * CELL_DURATION_WIDTH) + CELL_TOTAL_WIDTH + (5 * CELL_SEPARATOR),
                    Top = ROW_HEAD_TOP + (COL_HEAD_TOP * row),
                    BackColor = StyleHelper.LightColor,
                    Image = mClearRowBitmap,
                    SizeMode = PictureBoxSizeMode.Normal,
                    Tag = row
                };
                picClearRow[row].Click += ClearRowArrowOnClick;
                picClearRow[row].MouseEnter += ClearRowArrowOnMouseEnter;
                picClearRow[row].MouseLeave += ClearRowArrowOnMouseLeave;
                tipClearRow.SetToolTip(picClearRow[row], CLEAR_ROW_TOOLTIP_TEXT);

                mHoursForm.Controls.Add(this.picClearRow[row]);

                // The copy icon sits at 397 + 15 + 5 = 417 px and ends at 432, the inner right
                // edge that the buttons also align to.
                picCopyPrev[row] = new PictureBox
                {
                    Width = COPY_PREV_WIDTH,
                    Height = COPY_PREV_HEIGHT,
                    Left = CELL_LEFT + (2 * CELL_TIME_WIDTH) + (2 * CELL_DURATION_WIDTH) + CELL_TOTAL_WIDTH + (6 * CELL_SEPARATOR) + CLEAR_ROW_WIDTH,
                    Top = ROW_HEAD_TOP + (COL_HEAD_TOP * row),
                    BackColor = StyleHelper.LightColor,
                    Image = mCopyPrevBitmap,
                    SizeMode = PictureBoxSizeMode.Normal,
                    Tag = row
                };

                if (mIsXP) picCopyPrev[row].Padding = new Padding(0, 4, 0, 0);
                
                picCopyPrev[row].Click += CopyPrevArrowOnClick;
                picCopyPrev[row].MouseEnter += CopyPrevArrowOnMouseEnter;
                picCopyPrev[row].MouseLeave += CopyPrevArrowOnMouseLeave;
                tipCopyPrev.SetToolTip(picCopyPrev[row], COPY_PREV_TOOLTIP_TEXT);

                mHoursForm.Controls.Add(this.picCopyPrev[row]);
            }

            // For a week dated before today, row 0's start time cannot be edited and its clear and
            // copy icons are hidden. Its stop, break and lunch cells stay editable. Both view
            // methods touch only rows 1–6, so these icons stay hidden across toggles.
            if (mCrossedMidnight)
            {
                tpStartCells[0].Enabled = false;
                picClearRow[0].Visible = false;
                picCopyPrev[0].Visible = false;
            }

            lblTotal = new Label()
            {
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft,
                Width = TOTAL_WIDTH,
                Height = TOTAL_HEIGHT,
                Left = TOTAL_LEFT,
                Top = TOTAL_TOP,
                Text = TOTAL_TEXT
            };
            mHoursForm.Controls.Add(this.lblTotal);
            
            btnMoreLess = new Button()

            {
                Font = BUTTON_FONT,
                Width = BUTTON_WIDTH,
                Height = BUTTON_HEIGHT,
                Left = MORE_LESS_LEFT,
                Top = TOTAL_TOP,
                Text = MORE_TEXT
            };
            btnMoreLess.Click += BtnMoreLessOnClick;
            mHoursForm.Controls.Add(this.btnMoreLess);


            btnOk = new Button()

            {
                Font = BUTTON_FONT,
                Width = BUTTON_WIDTH,
                Height = BUTTON_HEIGHT,
                Left = OK_LEFT,
                Top = TOTAL_TOP,
                Text = OK_TEXT,
                DialogResult = System.Windows.Forms.DialogResult.OK
            };
            mHoursForm.Controls.Add(this.btnOk);

            btnCancel = new Button()
            {
                Font = BUTTON_FONT,
                Width = BUTTON_WIDTH,
                Height = BUTTON_HEIGHT,
                Left = CANCEL_LEFT,
                Top = TOTAL_TOP,
                Text = CANCEL_TEXT,
                DialogResult = System.Windows.Forms.DialogResult.Cancel
            };
            mHoursForm.Controls.Add(this.btnCancel);
            
            // This must follow the creation of btnOk and lblTotal, which UpdateTotals writes to.
            // Setting CancelButton makes Escape close the dialog with Cancel.
            UpdateTotals();
            mHoursForm.CancelButton = this.btnCancel;
            mHoursForm.TopMost = true;
            mHoursForm.ActiveControl = this.tpStartCells[0];

            // Styling runs once every control has been added to the form.
            StyleHelper.Style(mHoursForm);

            // The dialog opens in the mini view, showing only row 0 with the buttons right below
            // it.
            SetMiniView();
        }

        /// <summary>
        /// Row navigation is ignored in the mini view, detected through the locked form height. It
        /// stops at rows 0 and 6 instead of wrapping. Time pickers pass args.Section so the same
        /// part of the time stays selected in the target cell.
        /// </summary>
        private void StartCellsOnNextRowRequested(object sender, StyleHelper.RowRequestEventArgs args)
        {
            if (mHoursForm.Height == MINI_FORM_HEIGHT) return;
            
            // sender is the cell that raised the event; its Tag is the row number set in
            // InitializeHoursForm.
            int cellIndex = (int)(sender as StyleHelper.StyledTimePicker).Tag;

            if (cellIndex >= 6) return;

            cellIndex++;
            tpStartCells[cellIndex].SetFocus(args.Section);
        }

        private void StartCellsOnPreviousRowRequested(object sender, StyleHelper.RowRequestEventArgs args)
        {
            if (mHoursForm.Height == MINI_FORM_HEIGHT) return;

            int cellIndex = (int)(sender as StyleHelper.StyledTimePicker).Tag;
            if (cellIndex == 0) return;

            cellIndex--;
            tpStartCells[cellIndex].SetFocus(args.Section);
        }

        private void EndCellsOnNextRowRequested(object sender, StyleHelper.RowRequestEventArgs args)
        {
            if (mHoursForm.Height == MINI_FORM_HEIGHT) return;

            int cellIndex = (int)(sender as StyleHelper.StyledTimePicker).Tag;

            if (cellIndex >= 6) return;

            cellIndex++;
            tpEndCells[cellIndex].SetFocus(args.Section);
        }

        private void EndCellsOnPreviousRowRequested(object sender, StyleHelper.RowRequestEventArgs args)
        {
            if (mHoursForm.Height == MINI_FORM_HEIGHT) return;

            int cellIndex = (int)(sender as StyleHelper.StyledTimePicker).Tag;
            if (cellIndex == 0) return;

            cellIndex--;
            tpEndCells[cellIndex].SetFocus(args.Section);
        }

        /// <summary>
        /// Number pickers have no sections, so only focus moves to the neighbouring row.
        /// </summary>
        private void BreakCellsOnNextRowRequested(object sender, StyleHelper.RowRequestEventArgs args)
        {
            if (mHoursForm.Height == MINI_FORM_HEIGHT) return;

            int cellIndex = (int)(sender as StyleHelper.StyledNumberPicker).Tag;

            if (cellIndex >= 6) return;

            cellIndex++;
            npBreakCells[cellIndex].Focus();
        }

        private void BreakCellsOnPreviousRowRequested(object sender, StyleHelper.RowRequestEventArgs args)
        {
            if (mHoursForm.Height == MINI_FORM_HEIGHT) return;

            int cellIndex = (int)(sender as StyleHelper.StyledNumberPicker).Tag;
            if (cellIndex == 0) return;

            cellIndex--;
            npBreakCells[cellIndex].Focus();
        }

        private void LunchCellsOnNextRowRequested(object sender, StyleHelper.RowRequestEventArgs args)
        {
            if (mHoursForm.Height == MINI_FORM_HEIGHT) return;

            int cellIndex = (int)(sender as StyleHelper.StyledNumberPicker).Tag;

            if (cellIndex >= 6) return;

            cellIndex++;
            npLunchCells[cellIndex].Focus();
        }

        private void LunchCellsOnPreviousRowRequested(object sender, StyleHelper.RowRequestEventArgs args)
        {
            if (mHoursForm.Height == MINI_FORM_HEIGHT) return;
            
            int cellIndex = (int)(sender as StyleHelper.StyledNumberPicker).Tag;

            if (cellIndex == 0) return;

            cellIndex--;
            npLunchCells[cellIndex].Focus();
        }

        /// <summary>
        /// Row 0 reads "Today" unless the week is dated before today. Other rows use the first
        /// three letters of the English DayOfWeek name, followed by month/day without leading
        /// zeros.
        /// </summary>
        private string RowText(int idx)
        {
            DateTime day = this.mWeek.Date.AddDays(idx);
            string dow = (idx == 0 && !mCrossedMidnight) ? "Today" : day.DayOfWeek.ToString().Substring(0, 3);
            dow += " " + day.Month.ToString() + "/" + day.Day.ToString();
            return dow;
        }

        /// <summary>
        /// Resets the row to the values the dialog treats as empty: both times "12:00 AM" and both
        /// durations 0.
        /// </summary>
        private void ClearRowArrowOnClick(object sender, EventArgs eventArgs)
        {
            PictureBox picBox = sender as PictureBox;
            int row = (int)picBox.Tag;
            
            tpStartCells[row].Text = "12:00 AM";
            tpEndCells[row].Text = "12:00 AM";
            npBreakCells[row].Value = 0;
            npLunchCells[row].Value = 0;
        }

        private void ClearRowArrowOnMouseEnter(object sender, EventArgs eventArgs)
        {
            PictureBox picBox = sender as PictureBox;
            picBox.Image = mClearRowBitmapHover;
        }

        private void ClearRowArrowOnMouseLeave(object sender, EventArgs eventArgs)
        {
            PictureBox picBox = sender as PictureBox;
            picBox.Image = mClearRowBitmap;
        }

        /// <summary>
        /// Walks upward from the row above, wrapping from row 0 to row 6, and copies the first row
        /// with any non-default field. For example, clicking row 2 when rows 1 and 0 are empty and
        /// row 6 is filled copies row 6. If every other row is empty, the walk returns to the
        /// clicked row and nothing changes. Rows hidden in the mini view are searched too.
        /// </summary>
        private void CopyPrevArrowOnClick(object sender, EventArgs eventArgs)
        {
            PictureBox picBox = sender as PictureBox;
            int row = (int)picBox.Tag;
            int wrapIndex = row - 1;

            while (true)
            {
                if (wrapIndex < 0) wrapIndex = 6;
                if (wrapIndex == row) return;

                if (tpStartCells[wrapIndex].Text != "12:00 AM" || tpEndCells[wrapIndex].Text != "12:00 AM" || npBreakCells[wrapIndex].Value != 0 || npLunchCells[wrapIndex].Value != 0) break;

                wrapIndex--;
            }
            // Times are copied as DateTime values through Value, not as text.
            tpStartCells[row].Value = tpStartCells[wrapIndex].Value;
            tpEndCells[row].Value =  tpEndCells[wrapIndex].Value;
            npBreakCells[row].Value =  npBreakCells[wrapIndex].Value;
            npLunchCells[row].Value =  npLunchCells[wrapIndex].Value;
        }

        private void CopyPrevArrowOnMouseEnter(object sender, EventArgs eventArgs)
        {
            PictureBox picBox = sender as PictureBox;
            picBox.Image = mCopyPrevBitmapHover;
        }

        private void CopyPrevArrowOnMouseLeave(object sender, EventArgs eventArgs)
        {
            PictureBox picBox = sender as PictureBox;
            picBox.Image = mCopyPrevBitmap;
        }

        /// <summary>
        /// Equal minimum and maximum sizes lock the form at 439 × 133 px, which lets the navigation
        /// handlers' height check identify this view. Rows 1–6 and the grand total are hidden; row
        /// 0 keeps its current state.
        /// </summary>
        private void SetMiniView()
        {
            mHoursForm.MinimumSize = new System.Drawing.Size(FORM_WIDTH, MINI_FORM_HEIGHT);
            mHoursForm.MaximumSize = new System.Drawing.Size(FORM_WIDTH, MINI_FORM_HEIGHT);
            for (int CellRow = 1; CellRow < 7; CellRow++)
            {
                lblRowHeaders[CellRow].Visible = false;
                lblTotalCells[CellRow].Visible = false;
                tpStartCells[CellRow].Visible = false;
                tpEndCells[CellRow].Visible = false;
                npBreakCells[CellRow].Visible = false;
                npLunchCells[CellRow].Visible = false;
                picClearRow[CellRow].Visible = false;
                picCopyPrev[CellRow].Visible = false;
            }
            lblTotal.Visible = false;
            // The buttons move up to 102 px so they sit just under row 0.
            btnMoreLess.Top = MINI_BUTTON_TOP;
            btnOk.Top = MINI_BUTTON_TOP;
            btnCancel.Top = MINI_BUTTON_TOP;
            mHoursForm.Height = MINI_FORM_HEIGHT;
            mHoursForm.WindowState = FormWindowState.Normal;
            mHoursForm.Refresh();
        }
        
        /// <summary>
        /// Mirror of SetMiniView at 439 × 337 px; it must show the same controls the other hides so
        /// that toggling stays symmetric.
        /// </summary>
        private void SetExpandedView()
        {
            mHoursForm.MinimumSize = new System.Drawing.Size(FORM_WIDTH, EXPANDED_FORM_HEIGHT);
            mHoursForm.MaximumSize = new System.Drawing.Size(FORM_WIDTH, EXPANDED_FORM_HEIGHT);
            for (int CellRow = 1; CellRow < 7; CellRow++)
            {
                lblRowHeaders[CellRow].Visible = true;
                lblTotalCells[CellRow].Visible = true;
                tpStartCells[CellRow].Visible = true;
                tpEndCells[CellRow].Visible = true;
                npBreakCells[CellRow].Visible = true;
                npLunchCells[CellRow].Visible = true;
                picClearRow[CellRow].Visible = true;
                picCopyPrev[CellRow].Visible = true;
            }
            lblTotal.Visible = true;
            btnMoreLess.Top = EXPANDED_BUTTON_TOP;
            btnOk.Top = EXPANDED_BUTTON_TOP;
            btnCancel.Top = EXPANDED_BUTTON_TOP;
            mHoursForm.Height = EXPANDED_FORM_HEIGHT;
            mHoursForm.WindowState = FormWindowState.Normal;
            mHoursForm.Refresh();
        }

        private void BtnMoreLessOnClick(object sender, EventArgs eventArgs)
        {
            // The button text shows the opposite action: "▲ Less" while expanded and "More ▼"
            // while in the mini view.
            mExpandedView = !mExpandedView;
            if (mExpandedView)
            {
                btnMoreLess.Text = LESS_TEXT;
                SetExpandedView();
            }
            else
            {
                btnMoreLess.Text = MORE_TEXT;
                SetMiniView();
            }
        }
        /// <summary>
        /// Every cell shares this handler, so any edit recomputes all rows and the grand total.
        /// </summary>
        private void OnTextChanged(object sender, EventArgs eventArgs)
        {
            UpdateTotals();
        }
        
        /// <summary>
        /// Recomputes each row's hours from its start, stop and lunch values, colors invalid lunch
        /// or break cells red, and enables OK only when no row is flagged.
        /// </summary>
        private void UpdateTotals()
        {
            double total = 0.0;
            bool invalid = false;
            // The loop visits each row exactly once, because the index formula maps weekdays 0–6
            // onto rows 0–6 one to one.
            for (int day = (int)System.DayOfWeek.Sunday; day <= (int)DayOfWeek.Saturday; day++)
            {
                int index = (7 + day - (int)mWeek.DOW) % 7;
                DateTime startDT = tpStartCells[index].Value;
                DateTime endDT = tpEndCells[index].Value;
                // When both values share a date, a stop earlier than the start is taken as the
                // next day: 10:00 PM to 6:00 AM gives 8 hours. Equal times, including both at the
                // default 12:00 AM, give 0.
                if (endDT < startDT) endDT = endDT.AddDays(1);
                TimeSpan span = endDT - startDT;
                double workHours = span.TotalHours;

                double elapsedMinutes = workHours * 60;
                // Lunch is subtracted only when ExpectedWorkHoursSettings.DeductLunch is set. For
                // example, 9:00 AM to 5:00 PM is 480 minutes; minus 30 for lunch leaves 450, shown
                // as 7.5. Without the deduction the minutes cannot be negative, so lunch is
                // flagged only when deducting.
                if (ExpectedWorkHoursSettings.DeductLunch) 
                {
                    elapsedMinutes -= npLunchCells[index].Value;
                }

                if (elapsedMinutes < 0)
                {
                    npLunchCells[index].ForeColor = System.Drawing.Color.Red;
                    invalid = true;
                }
                else
                {
                    npLunchCells[index].ForeColor = StyleHelper.TextColor;
                }

                // Break minutes are checked against the remaining minutes but never subtracted
                // from the hours, and a zero break is always accepted.
                if (npBreakCells[index].Value > 0 && npBreakCells[index].Value > elapsedMinutes)
                {
                    npBreakCells[index].ForeColor = System.Drawing.Color.Red;
                    invalid = true;
                }
                else
                {
                    npBreakCells[index].ForeColor = StyleHelper.TextColor;
                }

                workHours = elapsedMinutes/60;

                // The format "#0.0" with the invariant culture always gives one decimal and a
                // period, for example 7.5 or 0.0.
                lblTotalCells[index].Text = workHours.ToString("#0.0", CultureInfo.InvariantCulture);
                total += workHours;
            }

            // Any flagged row disables OK, so PromptForHours writes back only values that passed
            // these checks; Cancel stays available.
            if (invalid)
            {
                btnOk.Enabled = false;
            }
            else
            {
                btnOk.Enabled = true;
            }

            lblTotal.Text = TOTAL_TEXT + total.ToString("#0.0", CultureInfo.InvariantCulture);
        }
    }
}
