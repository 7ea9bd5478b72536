/*
 * Shows a landmark's extracted value in a modal, draggable window. The constructor picks the
 * layout from the landmark's type: tables are bound to a grid, text values fill a text box, and
 * optical mark landmarks start a background thread. That thread takes a static lock, so only one
 * mark read runs at a time across all open dialogs, and it passes its result back through the
 * window's Dispatcher. Closing while the thread is still alive sets a shared abort flag and gives
 * a Cancel result, which ShowLandmarkValue returns once ShowDialog ends.
 */
using System;


using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RaltaRix;
using RaltaRix.Runtime.ComTypes;
using RaltaRix.Diagnostics;
using RaltaRix.Design;

namespace RaltaRix.Pdf.PdfConnector.Design
{
    /// <summary>
    /// Interaction logic for ShowValueDialog.xaml
    /// </summary>
    public partial class ShowValueDialog : Window, IDisposable
    {
        /// <summary>
        /// Set only in btnClose_Click, so it keeps its default value if the window is closed any
        /// other way.
        /// </summary>
        FormResult mFormResult;

        /// <summary>
        /// Static, so the lock covers reads from every dialog instance, not just this one.
        /// </summary>
        static readonly object mThreadLock = new object();
        Thread mAbbyyThread;
        /// <summary>
        /// The worker checks this before and after the value call, and once it is set the worker
        /// returns without touching the controls.
        /// </summary>
        bool mAbortThread;

        #region Construction
        /// <summary>
        /// The width follows the editor, so an 800-wide editor gives a 600-wide dialog. Landmarks
        /// of any other type leave the default layout.
        /// </summary>
        public ShowValueDialog(PdfConnector connector, DocumentTypeEditorForm editor, Landmark landmark)
        {
            InitializeComponent();

            Width = 0.75 * editor.Width;

            if (landmark is TableLandmark)
            {
                lblTitle.Content = "Table Value";
                Height = 280;
                txtValue.Visibility = System.Windows.Visibility.Collapsed;
                gridTable.Visibility = System.Windows.Visibility.Visible;
                // Window_Loaded later rebinds this same table object, so it must stay the grid's
                // DataContext.
                gridTable.DataContext = ((TableLandmark)landmark).GetTable(connector, true);
            }
            else if (landmark is TextLandmark)
                txtValue.Text = ((TextLandmark)landmark).GetValue(connector, true, true);
            else if (landmark is OmrLandmark)
            {
                // Abbyy GUI testing can take several seconds.
                // So we need to do this work in a thread.
                btnClose.Content = "Cancel";
                lblTitle.Content = "Waiting for previous Abbyy work to finish...";
                OmrLandmark omrLandmark = (OmrLandmark)landmark;
                // The thread starts before the window is shown, so the waiting title is what the
                // user first sees.
                mAbbyyThread = new Thread(new ThreadStart(() => ProcessOmrValue(connector, omrLandmark)));
                mAbbyyThread.Start();
            }
            else
                return;
        }
        #endregion

        public void Dispose()
        {
            // Stop any thread that is running.
            mAbortThread = true;
            // Only the flag and the reference change here, and the worker exits at its next flag
            // check.
            mAbbyyThread = null;
        }

        public static FormResult ShowLandmarkValue(PdfConnector connector, DocumentTypeEditorForm editor, Landmark landmark)
        {
            using (var dialog = new ShowValueDialog(connector, editor, landmark))
            {
                dialog.ShowDialog();
                // The result is read before the using block disposes the dialog.
                return dialog.mFormResult;
            }
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Lets the user drag the borderless window from any area that child controls don't
            // handle.
            DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional check covers landmarks that never started a thread and a
            // reference already cleared by Dispose.
            if (mAbbyyThread?.IsAlive == true)
            {
                // The value is still being retrieved, so abandon it
                // and close the dialog as cancelled.
                mAbortThread = true;
                mAbbyyThread = null;
                mFormResult = FormResult.Cancel;
            }
            else
                mFormResult = FormResult.Ok;

            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only table landmarks make the grid visible.
            if (gridTable.Visibility != System.Windows.Visibility.Visible)
                return;

            // Work out if there is enough horizontal screen space to display the data in the grid.
            //
            // The ActualWidth property gets the width of a column text.
            // If it is larger than the grid width then there is not enough horizontal width
            // and we need a horizontal scrollbar.
            double columnTotalWidthRequired = 0;
            foreach (var column in gridTable.Columns)
                columnTotalWidthRequired += column.ActualWidth;

            // Columns of 150, 200 and 300 total 650, so a 500-wide grid gets a scrollbar while a
            // 700-wide grid gets star sizing.
            if (columnTotalWidthRequired > gridTable.ActualWidth)
                svValue.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            else
            {
                // The table fits, but as the controls are being loaded we cannot expand the columns
                // to take all the available space. So force everything to be reloaded
                // with star-sized columns.
                object dataContext = gridTable.DataContext;
                gridTable.DataContext = null;
                gridTable.ColumnWidth = new DataGridLength(1, DataGridLengthUnitType.Star);
                // Setting the same object back makes the grid rebuild its columns with the new
                // star width.
                gridTable.DataContext = dataContext;
            }
        }

        void ProcessOmrValue(PdfConnector connector, OmrLandmark omrLandmark)
        {
            // Only one Abbyy API call at a time.
            lock (mThreadLock)
            {
                // This runs only after the lock is taken, so while another dialog holds it the
                // waiting title stays up.
                Dispatcher?.Invoke(() => lblTitle.Content = "Getting Abbyy Value...");

                if (mAbortThread)
                    return;

                string value  = string.Empty;
                string errorMessage;

                // Get the Abbyy value in the thread.
                try
                {
                    // The out message, when not empty, is shown in place of the checked or
                    // unchecked text.
                    value = omrLandmark.GetValue(connector, true, out errorMessage) ? "Checked" : "Unchecked";
                }
                catch (Exception exception)
                {
                    Diagnostic.TraceInfo(TraceCategory.PDF, connector, "Exception getting optical mark value");
                    Diagnostic.PublishException(exception, null);
                    // Setting the message here also means errorMessage is always assigned before
                    // it is read.
                    errorMessage = "Exception when Retrieving Value";
                }

                // A cancel that arrives during the slow call discards the result.
                if (mAbortThread)
                    return;

                // Display the value back in the UI thread.
                Dispatcher?.Invoke(() =>
                {
                    // Abbyy can be very slow, so the user probably closed the dialog while is was stil waiting.
                    // If they did so, then these control will be null and we just need to exit silently.
                    if (lblTitle == null || txtValue == null || btnClose == null)
                        return;

                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        txtValue.Text = value;
                        lblTitle.Content = "Landmark Value";
                    }
                    else
                    {
                        txtValue.Text = string.Empty;
                        lblTitle.Content = errorMessage;
                    }

                    btnClose.Content = "Ok";
                });
            }
        }
    }
}
