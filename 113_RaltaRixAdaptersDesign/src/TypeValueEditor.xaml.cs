using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms.Design;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// Edits one value of a given type in place, in a WPF form: a text box for the value's text
    /// (a password box for a sensitive value), a button that opens the type's
    /// <see cref="UITypeEditor"/> (a drop-down, a dialog, or the list of the type's standard values),
    /// and a painted preview where the editor paints values. Enter, or focus leaving the text,
    /// commits the text; Escape drops it.
    /// </summary>
    public partial class TypeValueEditor : UserControl, IWindowsFormsEditorService, IServiceProvider
    {
        private object mValue;
        private ITypeDescriptorContext mContext;
        private IServiceProvider mServiceProvider;
        private UITypeEditor mEditor;
        private TypeConverter mConverter;
        private bool mSensitive;
        private bool mReadOnly;
        private bool mTextInvalid;
        private System.Windows.Forms.ToolStripDropDown mDropDown;

        public TypeValueEditor()
        {
            InitializeComponent();
            mPreview.Editor = this;
        }

        /// <summary>Raised when the value changes by the user or through <see cref="Value"/>.</summary>
        public event EventHandler ValueChanged;

        /// <summary>The window dialogs and drop-downs of the editor are owned by.</summary>
        public Window Window { get; set; }

        /// <summary>The text box of the value's text.</summary>
        public TextBox TextBox
        {
            get { return txtValue; }
        }

        /// <summary>The button that opens the editor.</summary>
        public EditorButton EditorButton
        {
            get { return btnEditor; }
        }

        /// <summary>The editor that opens from the button; null when the type has none.</summary>
        public UITypeEditor Editor
        {
            get { return mEditor; }
        }

        /// <summary>The value edited. Setting another value raises <see cref="ValueChanged"/>.</summary>
        public object Value
        {
            get { return mValue; }
            set { SetValue(value, !Equals(value, mValue)); }
        }

        /// <summary>True to show the value without letting it be changed.</summary>
        public bool ReadOnly
        {
            get { return mReadOnly; }
            set
            {
                mReadOnly = value;
                UpdateTextReadOnly();
            }
        }

        /// <summary>
        /// Sets up the editor for a value of <paramref name="type"/>, with the type's own editor or
        /// else a list of its standard values.
        /// </summary>
        public void Initialize(Type type, object value, ITypeDescriptorContext context, IServiceProvider serviceProvider)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            Setup(TypeDescriptor.GetConverter(type), (UITypeEditor)TypeDescriptor.GetEditor(type, typeof(UITypeEditor)),
                false, context, serviceProvider);
            SetValue(value, false);
        }

        /// <summary>
        /// Sets up the editor for the property <paramref name="descriptor"/>, with the property's
        /// editor or else a list of its standard values.
        /// </summary>
        public void Initialize(PropertyDescriptor descriptor, object value, bool isSensitive, ITypeDescriptorContext context, IServiceProvider serviceProvider)
        {
            Initialize(descriptor, value, isSensitive, context, serviceProvider, null);
        }

        /// <summary>
        /// Sets up the editor for the property <paramref name="descriptor"/>; <paramref name="editor"/>,
        /// when given, opens from the button in place of the property's own.
        /// </summary>
        public void Initialize(PropertyDescriptor descriptor, object value, bool isSensitive, ITypeDescriptorContext context, IServiceProvider serviceProvider, UITypeEditor editor)
        {
            if (descriptor == null)
                throw new ArgumentNullException(nameof(descriptor));

            Setup(descriptor.Converter, editor ?? (UITypeEditor)descriptor.GetEditor(typeof(UITypeEditor)),
                isSensitive, context, serviceProvider);
            SetValue(value, false);
        }

        /// <summary>Shows the button only where there is an editor to open and the value may change.</summary>
        public void UpdateEditorButtonVisible()
        {
            btnEditor.Visibility = mEditor != null && !mReadOnly ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Commits typed text that was not committed yet. Text that is no value of the type keeps the
        /// old value and marks the text box.
        /// </summary>
        public void ForceValidation()
        {
            CommitText();
        }

        /// <summary>Shows <paramref name="value"/> without raising <see cref="ValueChanged"/>.</summary>
        public void SetValueNoEvents(object value)
        {
            SetValue(value, false);
        }

        private void Setup(TypeConverter converter, UITypeEditor editor, bool isSensitive, ITypeDescriptorContext context, IServiceProvider serviceProvider)
        {
            mContext = context;
            mServiceProvider = serviceProvider;
            mConverter = converter;
            mEditor = editor;
            mSensitive = isSensitive;

            bool paintValue = mEditor != null && mEditor.GetPaintValueSupported(context);
            mPreview.Visibility = paintValue ? Visibility.Visible : Visibility.Collapsed;
            btnEditor.IsDialog = mEditor != null && mEditor.GetEditStyle(context) == UITypeEditorEditStyle.Modal;
            if (mEditor == null && mConverter != null && mConverter.GetStandardValuesSupported(context))
                btnEditor.IsDialog = false;

            txtValue.Visibility = isSensitive ? Visibility.Collapsed : Visibility.Visible;
            pwdValue.Visibility = isSensitive ? Visibility.Visible : Visibility.Collapsed;
            UpdateTextReadOnly();
            UpdateEditorButtonVisible();
        }

        private bool HasStandardValues
        {
            get { return mConverter != null && mConverter.GetStandardValuesSupported(mContext); }
        }

        private bool CanEditText
        {
            get
            {
                return !mReadOnly && mConverter != null && mConverter.CanConvertFrom(mContext, typeof(string))
                    && !mConverter.GetStandardValuesExclusive(mContext);
            }
        }

        private void UpdateTextReadOnly()
        {
            bool readOnly = !CanEditText;
            txtValue.IsReadOnly = readOnly;
            pwdValue.IsEnabled = !readOnly;
        }

        private string EditedText
        {
            get { return mSensitive ? pwdValue.Password : txtValue.Text; }
            set
            {
                if (mSensitive)
                    pwdValue.Password = value;
                else
                    txtValue.Text = value;
            }
        }

        /// <summary>The text of <paramref name="value"/> as the converter gives it; empty for null.</summary>
        private string GetValueAsText(object value)
        {
            if (value == null)
                return string.Empty;
            if (mConverter != null && mConverter.CanConvertTo(mContext, typeof(string)))
            {
                try
                {
                    return mConverter.ConvertToString(mContext, CultureInfo.CurrentCulture, value) ?? string.Empty;
                }
                catch (Exception)
                {
                    // A value of another type (an exception read in place of the value) shows its own text.
                }
            }
            return value.ToString();
        }

        private void SetValue(object value, bool raise)
        {
            mValue = value;
            EditedText = GetValueAsText(value);
            MarkText(false);
            mPreview.UpdateImage();
            if (raise)
                ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool CommitText()
        {
            if (!CanEditText || EditedText == GetValueAsText(mValue))
                return true;

            object newValue;
            try
            {
                newValue = mConverter.ConvertFromString(mContext, CultureInfo.CurrentCulture, EditedText);
            }
            catch (Exception)
            {
                MarkText(true);
                return false;
            }
            SetValue(newValue, true);
            return true;
        }

        private void MarkText(bool invalid)
        {
            if (mTextInvalid == invalid)
                return;
            mTextInvalid = invalid;
            if (invalid)
            {
                txtValue.BorderBrush = Brushes.Red;
                pwdValue.BorderBrush = Brushes.Red;
            }
            else
            {
                txtValue.ClearValue(Control.BorderBrushProperty);
                pwdValue.ClearValue(Control.BorderBrushProperty);
            }
        }

        private void OnTextKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                CommitText();
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                EditedText = GetValueAsText(mValue);
                MarkText(false);
            }
            else if ((e.Key == Key.Down && Keyboard.Modifiers == ModifierKeys.Alt) || e.Key == Key.F4)
            {
                e.Handled = true;
                OpenEditor();
            }
        }

        private void OnTextLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CommitText();
        }

        private void OnOpenEditor(object sender, RoutedEventArgs e)
        {
            OpenEditor();
        }

        private void OpenEditor()
        {
            if (mReadOnly)
                return;

            if (mEditor == null)
            {
                if (HasStandardValues)
                    ShowStandardValues();
                return;
            }

            object newValue = mEditor.EditValue(mContext, this, mValue);
            if (!Equals(newValue, mValue))
                SetValue(newValue, true);
        }

        /// <summary>Drops down the standard values of the type; the one clicked becomes the value.</summary>
        private void ShowStandardValues()
        {
            TypeConverter.StandardValuesCollection values = mConverter.GetStandardValues(mContext);
            if (values == null || values.Count == 0)
                return;

            ContextMenu menu = new ContextMenu();
            foreach (object standardValue in values)
            {
                MenuItem item = new MenuItem();
                item.Header = GetValueAsText(standardValue);
                item.IsChecked = Equals(standardValue, mValue);
                object chosen = standardValue;
                item.Click += (s, args) => Value = chosen;
                menu.Items.Add(item);
            }
            menu.PlacementTarget = this;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.IsOpen = true;
        }

        private IntPtr OwnerHandle
        {
            get
            {
                Window window = Window ?? Window.GetWindow(this);
                return window != null ? new WindowInteropHelper(window).Handle : IntPtr.Zero;
            }
        }

        #region IWindowsFormsEditorService

        void IWindowsFormsEditorService.DropDownControl(System.Windows.Forms.Control control)
        {
            System.Windows.Forms.ToolStripControlHost host = new System.Windows.Forms.ToolStripControlHost(control);
            host.AutoSize = false;
            host.Margin = System.Windows.Forms.Padding.Empty;
            host.Padding = System.Windows.Forms.Padding.Empty;
            host.Size = control.Size;

            mDropDown = new System.Windows.Forms.ToolStripDropDown();
            mDropDown.AutoSize = false;
            mDropDown.Padding = System.Windows.Forms.Padding.Empty;
            mDropDown.Size = control.Size;
            mDropDown.Items.Add(host);

            // The editor expects the call to return only once the drop-down is closed.
            DispatcherFrame frame = new DispatcherFrame();
            mDropDown.Closed += (s, e) => frame.Continue = false;
            try
            {
                Point screen = PointToScreen(new Point(0, ActualHeight));
                mDropDown.Show(new System.Drawing.Point((int)screen.X, (int)screen.Y));
                control.Focus();
                Dispatcher.PushFrame(frame);
            }
            finally
            {
                // The editor may show the same control again, so it is taken out before disposal.
                mDropDown.Items.Remove(host);
                control.Parent = null;
                mDropDown.Dispose();
                mDropDown = null;
            }
        }

        void IWindowsFormsEditorService.CloseDropDown()
        {
            if (mDropDown != null)
                mDropDown.Close();
        }

        System.Windows.Forms.DialogResult IWindowsFormsEditorService.ShowDialog(System.Windows.Forms.Form dialog)
        {
            IntPtr handle = OwnerHandle;
            if (handle == IntPtr.Zero)
                return dialog.ShowDialog();

            System.Windows.Forms.NativeWindow owner = new System.Windows.Forms.NativeWindow();
            owner.AssignHandle(handle);
            try
            {
                return dialog.ShowDialog(owner);
            }
            finally
            {
                owner.ReleaseHandle();
            }
        }

        #endregion

        object IServiceProvider.GetService(Type serviceType)
        {
            if (serviceType == typeof(IWindowsFormsEditorService))
                return this;
            object service = mServiceProvider != null ? mServiceProvider.GetService(serviceType) : null;
            if (service == null && mContext != null)
                service = mContext.GetService(serviceType);
            return service;
        }
    }
}
