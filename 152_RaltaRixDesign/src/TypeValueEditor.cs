using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace RaltaRix.Design
{
	/// <summary>
	/// Edits one value of a given type in place, the way a property grid row does: a text box for the
	/// value's text, a button that opens the type's <see cref="UITypeEditor"/> (a drop-down, a dialog,
	/// or the list of the type's standard values), and a painted preview where the editor paints
	/// values. Enter, or focus leaving the control, commits the text (<see cref="EndEdit"/>); Escape
	/// drops it. Either way <see cref="LeaveEditor"/> is raised once.
	/// </summary>
	public class TypeValueEditor : Control, IWindowsFormsEditorService, IServiceProvider
	{
		private const int PREVIEW_WIDTH = 20;

		private readonly NoTabTextBox mTextBox;
		private readonly EditorButton mButton;
		private readonly PreviewControl mPreview;

		private object mValue;
		private ITypeDescriptorContext mContext;
		private IServiceProvider mServiceProvider;
		private UITypeEditor mEditor;
		private TypeConverter mConverter;
		private bool mSensitive;
		private bool mShowPreviewOnly;
		private bool mInEditor;
		private bool mLeft;
		private ToolStripDropDown mDropDown;

		/// <summary>
		/// True when the editor paints a preview of values; read by the standard values list.
		/// </summary>
		internal bool mPaintValueSupported;

		public TypeValueEditor()
		{
			mTextBox = new NoTabTextBox();
			mTextBox.BorderStyle = BorderStyle.None;
			mTextBox.KeyDown += new KeyEventHandler(OnTextBoxKeyDown);

			mButton = new EditorButton();
			mButton.Visible = false;
			mButton.Click += new EventHandler(OnOpenEditor);

			mPreview = new PreviewControl(this);
			mPreview.Visible = false;
			mPreview.TabStop = false;
			mPreview.Click += new EventHandler(OnOpenEditor);

			Controls.Add(mTextBox);
			Controls.Add(mButton);
			Controls.Add(mPreview);
		}

		/// <summary>
		/// Raised when the user commits a new value, from the text or from the editor.
		/// </summary>
		public event EventHandler ValueChanged;

		/// <summary>
		/// Raised once when editing ends, committed or dropped.
		/// </summary>
		public event EventHandler LeaveEditor;

		/// <summary>
		/// The object whose value is edited, kept for the caller.
		/// </summary>
		public object EditedObject { get; set; }

		/// <summary>
		/// The editor that opens from the button; null when the type has none.
		/// </summary>
		public UITypeEditor Editor
		{
			get { return mEditor; }
		}

		/// <summary>
		/// The value edited. Setting it shows it without raising <see cref="ValueChanged"/>.
		/// </summary>
		public object Value
		{
			get { return mValue; }
			set { SetValue(value, false); }
		}

		/// <summary>
		/// The first line of the value's text, with "..." when more follows; masked when the value
		/// is sensitive.
		/// </summary>
		public string ShortTextValue
		{
			get
			{
				string text = GetValueAsText(mValue);
				if (mSensitive)
				{
					return new string('*', text.Length);
				}
				int lineEnd = text.IndexOfAny(new[] { '\r', '\n' });
				return lineEnd == -1 ? text : text.Substring(0, lineEnd) + "...";
			}
		}

		/// <summary>
		/// True to let the text span several lines; Enter then starts a new line and Ctrl+Enter
		/// commits.
		/// </summary>
		public bool MultiLineText
		{
			get { return mTextBox.Multiline; }
			set
			{
				mTextBox.Multiline = value;
				mTextBox.AcceptsReturn = value;
				mTextBox.ScrollBars = value ? ScrollBars.Vertical : ScrollBars.None;
				PerformLayout();
			}
		}

		/// <summary>
		/// True to show the painted preview alone, without the value's text.
		/// </summary>
		public bool ShowPreviewOnly
		{
			get { return mShowPreviewOnly; }
			set
			{
				mShowPreviewOnly = value;
				PerformLayout();
			}
		}

		/// <summary>
		/// Sets up the editor for a value of <paramref name="type"/>. Without a given
		/// <paramref name="editor"/> the type's own editor is used, or else a list of its standard
		/// values when its converter has some.
		/// </summary>
		public void Initialize(Type type, object value, string propertyName, ITypeDescriptorContext context,
			IServiceProvider serviceProvider, UITypeEditor editor)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			mContext = context;
			mServiceProvider = serviceProvider;
			mConverter = (context != null && context.PropertyDescriptor != null)
				? context.PropertyDescriptor.Converter
				: TypeDescriptor.GetConverter(type);
			mEditor = editor ?? (UITypeEditor)TypeDescriptor.GetEditor(type, typeof(UITypeEditor));
			if (mEditor == null && mConverter.GetStandardValuesSupported(context))
			{
				mEditor = new StandardValuesUIEditor(this);
			}
			mPaintValueSupported = mEditor != null && mEditor.GetPaintValueSupported(context);
			mButton.Visible = mEditor != null;
			mButton.IsDialog = mEditor != null && mEditor.GetEditStyle(context) == UITypeEditorEditStyle.Modal;
			mTextBox.ReadOnly = !mConverter.CanConvertFrom(context, typeof(string))
				|| mConverter.GetStandardValuesExclusive(context);
			mLeft = false;
			SetValue(value, false);
			PerformLayout();
		}

		/// <summary>
		/// Masks the text of a sensitive value.
		/// </summary>
		public void SetSensitive(bool sensitive)
		{
			mSensitive = sensitive;
			mTextBox.UseSystemPasswordChar = sensitive;
		}

		/// <summary>
		/// The text of <paramref name="value"/> as the type's converter gives it; empty for null.
		/// </summary>
		public string GetValueAsText(object value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			if (mConverter != null && mConverter.CanConvertTo(mContext, typeof(string)))
			{
				return mConverter.ConvertToString(mContext, CultureInfo.CurrentCulture, value) ?? string.Empty;
			}
			return value.ToString();
		}

		/// <summary>
		/// The standard values of the type; empty when its converter has none.
		/// </summary>
		public object[] GetStandardValues()
		{
			if (mConverter == null || !mConverter.GetStandardValuesSupported(mContext))
			{
				return new object[0];
			}
			TypeConverter.StandardValuesCollection values = mConverter.GetStandardValues(mContext);
			return values == null ? new object[0] : values.Cast<object>().ToArray();
		}

		/// <summary>
		/// Commits the typed text. Returns false, and keeps editing, when the text is no value of
		/// the type; otherwise ends editing.
		/// </summary>
		public bool EndEdit()
		{
			if (mLeft)
			{
				return true;
			}
			if (!mTextBox.ReadOnly && mConverter != null && mTextBox.Text != GetValueAsText(mValue))
			{
				object newValue;
				try
				{
					newValue = mConverter.ConvertFromString(mContext, CultureInfo.CurrentCulture, mTextBox.Text);
				}
				catch (Exception)
				{
					mTextBox.Focus();
					mTextBox.SelectAll();
					return false;
				}
				SetValue(newValue, true);
			}
			OnLeaveEditor();
			return true;
		}

		protected virtual void OnLeaveEditor()
		{
			mLeft = true;
			LeaveEditor?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			mTextBox.Focus();
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);
			// Focus moves to the drop-down or dialog while the editor is open.
			if (!mInEditor)
			{
				EndEdit();
			}
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			Rectangle r = ClientRectangle;
			if (mButton.Visible)
			{
				int width = SystemInformation.VerticalScrollBarWidth;
				mButton.SetBounds(r.Right - width, r.Y, width, r.Height);
				r.Width -= width;
			}
			bool previewOnly = mShowPreviewOnly && mPaintValueSupported;
			mPreview.Visible = mPaintValueSupported;
			mTextBox.Visible = !previewOnly;
			if (previewOnly)
			{
				mPreview.SetBounds(r.X, r.Y, r.Width, r.Height);
				return;
			}
			if (mPaintValueSupported)
			{
				mPreview.SetBounds(r.X + 1, r.Y + 1, PREVIEW_WIDTH, Math.Max(0, r.Height - 2));
				r.X += PREVIEW_WIDTH + 2;
				r.Width -= PREVIEW_WIDTH + 2;
			}
			mTextBox.SetBounds(r.X, r.Y, Math.Max(0, r.Width), mTextBox.Multiline ? r.Height : mTextBox.PreferredHeight);
		}

		private void SetValue(object value, bool raise)
		{
			mValue = value;
			mTextBox.Text = GetValueAsText(value);
			mPreview.Invalidate();
			if (raise)
			{
				ValueChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		private void OnOpenEditor(object sender, EventArgs e)
		{
			if (mEditor == null)
			{
				return;
			}
			mInEditor = true;
			try
			{
				object newValue = mEditor.EditValue(mContext, this, mValue);
				if (!Equals(newValue, mValue))
				{
					SetValue(newValue, true);
				}
			}
			finally
			{
				mInEditor = false;
			}
			mTextBox.Focus();
		}

		private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter && (!mTextBox.Multiline || e.Control))
			{
				e.Handled = e.SuppressKeyPress = true;
				EndEdit();
			}
			else if (e.KeyCode == Keys.Escape)
			{
				e.Handled = e.SuppressKeyPress = true;
				mTextBox.Text = GetValueAsText(mValue);
				OnLeaveEditor();
			}
			else if ((e.KeyCode == Keys.Down && e.Alt) || e.KeyCode == Keys.F4)
			{
				e.Handled = true;
				OnOpenEditor(this, EventArgs.Empty);
			}
		}

		#region IWindowsFormsEditorService

		void IWindowsFormsEditorService.DropDownControl(Control control)
		{
			ToolStripControlHost host = new ToolStripControlHost(control);
			host.AutoSize = false;
			host.Margin = Padding.Empty;
			host.Padding = Padding.Empty;
			host.Size = control.Size;

			mDropDown = new ToolStripDropDown();
			mDropDown.AutoSize = false;
			mDropDown.Padding = Padding.Empty;
			mDropDown.Size = control.Size;
			mDropDown.Items.Add(host);
			try
			{
				mDropDown.Show(this, new Point(0, Height));
				control.Focus();
				// The editor expects the call to return only once the drop-down is closed.
				while (mDropDown.Visible)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(10);
				}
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
			{
				mDropDown.Close();
			}
		}

		DialogResult IWindowsFormsEditorService.ShowDialog(Form dialog)
		{
			return dialog.ShowDialog(this);
		}

		#endregion

		object IServiceProvider.GetService(Type serviceType)
		{
			if (serviceType == typeof(IWindowsFormsEditorService))
			{
				return this;
			}
			object service = mServiceProvider != null ? mServiceProvider.GetService(serviceType) : null;
			if (service == null && mContext != null)
			{
				service = mContext.GetService(serviceType);
			}
			return service;
		}
	}
}
