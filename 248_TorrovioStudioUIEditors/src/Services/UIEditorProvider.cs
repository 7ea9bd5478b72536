/*
 * Hosts WinForms UITypeEditors inside the WPF application by serving as their
 * IWindowsFormsEditorService. Editors get it through GetService, then show a control in a
 * DropDownEditor form with DropDownControl, or a modal form with ShowDialog. Initialize must run
 * first: it stores the provider and view service and, when a provider exists, subscribes to theme
 * changes and caches the colors applied to drop-down controls. DropDownControl blocks, pumping
 * messages, until CloseDropDown hides the form.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms.Design;
using System.Windows.Interop;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.UI.Editors.UI.Editors;

using Application = System.Windows.Forms.Application;
using Cursor = System.Windows.Forms.Cursor;
using Screen = System.Windows.Forms.Screen;

namespace Torrovio.Studio.UI.Editors.Services
{
    /// <summary>
    /// This services provides infrastructure to hosted uitypeeditor's.
    /// </summary>
    [Registration(RegistrationType.Singleton, typeof(IUIEditorProvider), typeof(IWindowsFormsEditorService))]
    public class UIEditorProvider : IUIEditorProvider, IServiceProvider, IWindowsFormsEditorService, IDisposable
    {
        /// <summary>
        /// Used in the drop-down loop as a timed wait of at most 250 ms, with no handles, between
        /// message pumps, so the loop does not spin continuously.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int MsgWaitForMultipleObjects(int nCount, int pHandles, bool bWaitAll, int dwMilliseconds, int dwWakeMask);

        /// <summary>
        /// Initializes this service, providing editors with a view interface.
        /// </summary>
        /// <param name="serviceProvider">A service provider.</param>
        /// <param name="editorViewService">An IUIEditorViewService to provide relevant information to the editor.</param>
        /// <exception cref="ArgumentNullException">editorViewService.</exception>
        public void Initialize(IServiceProvider serviceProvider, IUIEditorViewService editorViewService)
        {
            // A null view service is rejected, but a null provider is accepted. In that case
            // GetService answers only for IWindowsFormsEditorService, and the theme hookup is
            // skipped, leaving both color strings null.
            if (editorViewService == null)
            {
                throw new ArgumentNullException("editorViewService");
            }
            mServiceProvider = serviceProvider;
            mEditorViewService = editorViewService;

            if (mServiceProvider == null)
            {
                return;
            }
            mThemeService = mServiceProvider.GetService<IThemeService>(true);
            mThemeService.ThemeChanged += ThemeService_ThemeChanged;
            UpdateColorResources();
        }

        /// <summary>
        /// Gets the requested service.
        /// </summary>
        /// <param name="serviceType">The type of service to retrieve.</param>
        /// <exception cref="ArgumentNullException">serviceType.</exception>
        /// <returns>
        /// A valid service in this structure.
        /// </returns>
        public object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }
            // Requests for the editor service return this instance. Every other type is delegated
            // to the stored provider, or yields null when there is none.
            if (serviceType == typeof(IWindowsFormsEditorService))
            {
                return this;
            }
            return mServiceProvider?.GetService(serviceType);
        }

        /// <summary>
        /// Shows a visual editor interface using the specified control for the given value.
        /// </summary>
        /// <param name="control">A control  to display.</param>
        /// <exception cref="ArgumentNullException">control.</exception>
        [ExcludeFromCodeCoverage]
        public void DropDownControl(System.Windows.Forms.Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            // The form is disposed and nulled at the end of every drop-down, so a new one is
            // normally created here.
            mDropDownForm ??= new DropDownEditor(this);

            mDropDownForm.Visible = false;

            System.Drawing.Rectangle bounds = control.Bounds;
            mDropDownForm.Component = control;

            ApplyColor();

            // A control whose bounds sit at the origin has no position of its own. One is taken
            // from the view service location instead, or from the cursor when there is no view
            // service.
            if (bounds.Location.IsEmpty)
            {
                System.Windows.Point position;
                double height;
                if (mEditorViewService != null)
                {
                    position = mEditorViewService.Location;
                    height = mEditorViewService.Height;
                }
                else
                {
                    position = new System.Windows.Point(Cursor.Position.X - mDropDownForm.Width, Cursor.Position.Y + mDropDownForm.Font.Height);
                    height = mDropDownForm.Height;
                }

                var helper = new WindowInteropHelper(System.Windows.Application.Current.MainWindow);
                System.Drawing.Rectangle dropDownBounds = Screen.FromHandle(helper.Handle).WorkingArea;

                // Clamps X so the control stays inside the working area of the screen showing the
                // main window. For example, with a working area from 0 to 1920, a 300-wide control
                // and X at 1800, X becomes Min(1620, 1800) = 1620.
                double locationX = position.X;
                locationX = Math.Max(dropDownBounds.X, locationX);
                locationX = Math.Min(dropDownBounds.Right - control.Bounds.Width, locationX);
                position.X = (int)locationX;

                // Moves the control above the anchor when it would pass the bottom edge. With Y
                // 900, control height 200, row height 25 and bottom 1040, the sum 1125 exceeds
                // 1040, so Y becomes 900 - 225 = 675.
                if (control.Bounds.Height + position.Y + height > dropDownBounds.Bottom)
                {
                    position.Y -= control.Bounds.Height + height; // place above
                }

                mDropDownForm.SetBounds((int)position.X, (int)position.Y, control.Bounds.Width, control.Bounds.Height);
            }
            else
            {
                mDropDownForm.SetBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            }

            mDropDownForm.Visible = true;
            control.Focus();

            // Makes the call modal without a nested dialog: messages keep being pumped until
            // CloseDropDown hides the form, or until the field has been cleared.
            while (mDropDownForm != null && mDropDownForm.Visible)
            {
                Application.DoEvents();
                MsgWaitForMultipleObjects(0, 0, true, 250, 255);
            }

            if (mDropDownForm != null)
            {
                mDropDownForm.Dispose();
                mDropDownForm = null;
            }
        }

        #region Member Fields
        private System.IServiceProvider mServiceProvider;
        private IUIEditorViewService mEditorViewService;
        private IThemeService mThemeService;
        private DropDownEditor mDropDownForm;
        private bool mClosingDropDown;
        #endregion

        #region Public Methods
        /// <summary>
        /// Closes the current <see cref="DropDownControl"/>, if one exists
        /// </summary>
        [ExcludeFromCodeCoverage]
        public virtual void CloseDropDown()
        {
            // The flag stays set for the whole close, so any nested call made meanwhile returns at
            // once. The finally block clears it even if hiding throws.
            if (mClosingDropDown)
            {
                return;
            }
            mClosingDropDown = true;

            try
            {
                // Only a visible form is closed, so calls made before the form is shown or after
                // it is hidden do nothing. Hiding it ends the wait loop in DropDownControl.
                if (mDropDownForm != null && mDropDownForm.Visible)
                {
                    mDropDownForm.Component = null;
                    mDropDownForm.Visible = false;
                }
            }
            finally
            {
                mClosingDropDown = false;
            }
        }

        /// <summary>
        /// Shows the specified dialog, setting the caption to the specified value
        /// </summary>
        /// <param name="dialog">The dialog to be shown</param>
        /// <exception cref="ArgumentNullException">dialog</exception>
        /// <returns>The <see cref="System.Windows.Forms.DialogResult"/> returned from the dialog</returns>
        [ExcludeFromCodeCoverage]
        public System.Windows.Forms.DialogResult ShowDialog(System.Windows.Forms.Form dialog)
        {
            if (dialog == null)
            {
                throw new ArgumentNullException("dialog");
            }

            // The help button is turned off before the modal display, and the form's DialogResult
            // property is read once the form has closed.
            dialog.HelpButton = false;

            dialog.ShowDialog();

            return dialog.DialogResult;
        }

        /// <summary>
        /// Disposes the editor provider
        /// </summary>
        public void Dispose()
        {
            if (mThemeService != null)
            {
                mThemeService.ThemeChanged -= ThemeService_ThemeChanged;
                mThemeService = null;
            }
        }

        #endregion

        /// <summary>
        /// Handle theme change.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">EventArgs</param>
        private void ThemeService_ThemeChanged(object sender, EventArgs e)
        {
            UpdateColorResources();
            // Colors are reapplied only when both theme lookups gave non-blank strings.
            if (!string.IsNullOrWhiteSpace(mForeColor) && !string.IsNullOrWhiteSpace(mBackColor))
            {
                ApplyColor();
            } 
        }

        /// <summary>
        /// Update the color on dropdown editor.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected virtual void ApplyColor()
        {
            // Returns early when no drop-down component is open; otherwise the cached strings are
            // parsed in HTML color notation.
            if (mDropDownForm?.Component == null)
            {
                return;
            }

            mDropDownForm.Component.BackColor = ColorTranslator.FromHtml(mBackColor);
            mDropDownForm.Component.ForeColor = ColorTranslator.FromHtml(mForeColor);
        }

        /// <summary>
        /// Update color based ons set theme keys.
        /// </summary>
        private void UpdateColorResources()
        {
            mBackColor = mThemeService.GetColorFromResource("TorrovioPrimaryAccentBrush");
            mForeColor = mThemeService.GetColorFromResource("TextAccentLightBackgroundBrush");
        }

        #region Member Fields

        private string mBackColor;
        private string mForeColor;

        #endregion
    }
}
