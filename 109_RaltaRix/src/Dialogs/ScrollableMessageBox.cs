/*
 * Shows a message box whose text sits in a read-only, non-wrapping text box, with an icon, up to
 * three action buttons and an optional details toggle for an exception. Setting MessageButtons or
 * MessageIcon reconfigures controls at once, while Message and Exception are only stored and
 * copied into the text box on Load. On Load and on each details toggle, ProcessTextMetrics
 * measures the longest line and line count, then resizes and centres the form, adding scroll bars
 * when the text outgrows the screen's working area. The constructor's captured designer sizes are
 * the baseline for that sizing, and OnShown beeps according to the icon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Dialogs
{
	/// <summary>
	/// Summary description for ScrollableMessageBox.
	/// </summary>
	public class ScrollableMessageBox : System.Windows.Forms.Form
	{

		#region Constants

		private const string OK = "&OK";
		private const string CANCEL = "&Cancel";
		private const string ABORT = "&Abort";
		private const string RETRY = "&Retry";
		private const string IGNORE = "&Ignore";
		private const string YES = "&Yes";
		private const string NO = "&No";

		private const string SHOW_DETAILS_CAPTION = "Show &Details";
		private const string HIDE_DETAILS_CAPTION = "Hide &Details";

		#endregion

		#region [VAR] Instance Variables

		/// <summary>
		/// False shows the exception's Message, true shows the full report; flipped only by
		/// btnShowDetails_Click.
		/// </summary>
		private bool mDetailsVisible;

		private string mMessageText = string.Empty;
		private System.Exception mException;
		private System.Windows.Forms.MessageBoxButtons mButtons;
		private System.Windows.Forms.MessageBoxIcon mIcon;

		/// <summary>
		/// Baseline sizes read once after InitializeComponent; ProcessTextMetrics grows the form by
		/// however much the text exceeds the message baseline.
		/// </summary>
		private int mDefaultMessageHeight;
		private int mDefaultMessageWidth;
		private int mDefaultDialogHeight;
		private int mDefaultDialogWidth;

		private System.Windows.Forms.TableLayoutPanel mainTableLayout;
		private System.Windows.Forms.TableLayoutPanel topRowTableLayout;
		private System.Windows.Forms.TextBox txtMessageText;
		private System.Windows.Forms.PictureBox pictMessageIcon;
		private System.Windows.Forms.FlowLayoutPanel buttonFlowLayout;
		private System.Windows.Forms.Button btnAction3;
		private System.Windows.Forms.Button btnAction2;
		private System.Windows.Forms.Button btnAction1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnShowDetails;

		#endregion

		#region [CTR] Constructor

		public ScrollableMessageBox()
		{
			InitializeComponent();

			// Keep copies of the default message, dialog sizes so they can be reset on details
			// switching.
			this.mDefaultMessageHeight = this.txtMessageText.Height;
			this.mDefaultMessageWidth = this.txtMessageText.Width;
			this.mDefaultDialogHeight = this.Height;
			this.mDefaultDialogWidth = this.Width;
		}

		#endregion

		#region PUB > Properties

		public string Message
		{
			get { return mMessageText; }
			set { mMessageText = value; }
		}

		/// <summary>
		/// The setter overwrites Message with the exception's message, so assign Message after
		/// Exception to show different text.
		/// </summary>
		public System.Exception Exception
		{
			get { return mException; }
			set
			{
				mException = value;
				this.mMessageText = mException.Message;
			}
		}

		public System.Windows.Forms.MessageBoxButtons MessageButtons
		{
			get { return mButtons; }
			set
			{
				mButtons = value;
				// Buttons are configured only here, so if MessageButtons is never assigned they
				// keep their designer captions.
				ConfigureButtons();
			}
		}

		public System.Windows.Forms.MessageBoxIcon MessageIcon
		{
			get { return mIcon; }
			set
			{
				mIcon = value;
				ConfigureIcon();
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Fills parallel caption/result arrays, then shows the first buttonCount of btnAction1..3
		/// in that order; with the right-to-left flow btnAction1 sits leftmost, so YesNoCancel
		/// reads Yes, No, Cancel.
		/// </summary>
		private void ConfigureButtons()
		{
			int buttonCount;
			string[] buttonCaptions;
			DialogResult[] buttonResults;
			Button[] buttonArray = new Button[] { this.btnAction1, this.btnAction2,
				this.btnAction3};
			switch(this.mButtons)
			{
				case MessageBoxButtons.AbortRetryIgnore:
					buttonCount = 3;
					buttonCaptions = new string[] { ABORT, RETRY, IGNORE};
					buttonResults = new DialogResult[] { DialogResult.Abort, DialogResult.Retry,
						DialogResult.Ignore};
					break;

				case MessageBoxButtons.OK:
					buttonCount = 1;
					buttonCaptions = new string[] { OK};
					buttonResults = new DialogResult[] { DialogResult.OK};
					break;

				case MessageBoxButtons.OKCancel:
					buttonCount = 2;
					buttonCaptions = new string[] { OK, CANCEL};
					buttonResults = new DialogResult[] { DialogResult.OK, DialogResult.Cancel};
					break;

				case MessageBoxButtons.RetryCancel:
					buttonCount = 2;
					buttonCaptions = new string[] { RETRY, CANCEL};
					buttonResults = new DialogResult[] { DialogResult.Retry, DialogResult.Cancel};
					break;

				case MessageBoxButtons.YesNo:
					buttonCount = 2;
					buttonCaptions = new string[] { YES, NO};
					buttonResults = new DialogResult[] { DialogResult.Yes, DialogResult.No};
					break;

				case MessageBoxButtons.YesNoCancel:
					buttonCount = 3;
					buttonCaptions = new string[] { YES, NO, CANCEL};
					buttonResults = new DialogResult[] { DialogResult.Yes, DialogResult.No,
						DialogResult.Cancel};
					break;

				default:
					// Zero hides all three action buttons; the one-entry arrays are never read.
					buttonCount = 0;
					buttonCaptions = new string[] { OK};
					buttonResults = new DialogResult[] {DialogResult.OK};
					break;
			}

			int count = 0;
			// Iterate through the button array placing captions on buttons.
			foreach (Button button in buttonArray)
			{
				// Test for the first 'n' buttons and show them.
				if (count < buttonCount)
				{
					button.Text = buttonCaptions[count];
					button.DialogResult = buttonResults[count];
					button.Visible = true;

					// Select the first button.
					if (count == 0)
						button.NotifyDefault(true);
				}
				// Hide all other buttons and reset their dialog results.
				else
				{
					button.Visible = false;
					// Hidden buttons are reset to Cancel so no earlier result survives on them.
					button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				}
				count++;
			}
		}

		/// <summary>
		/// Alias members such as Hand, Stop, Asterisk and Exclamation share values with these cases
		/// and so are covered; the image is replaced by a fresh bitmap each call.
		/// </summary>
		private void ConfigureIcon()
		{
			switch(this.mIcon)
			{
				case MessageBoxIcon.Error:
					pictMessageIcon.Image = System.Drawing.SystemIcons.Error.ToBitmap();
					break;

				case MessageBoxIcon.Information:
					pictMessageIcon.Image = System.Drawing.SystemIcons.Information.ToBitmap();
					break;

				case MessageBoxIcon.None:
					pictMessageIcon.Image = null;
					break;

				case MessageBoxIcon.Question:
					pictMessageIcon.Image = System.Drawing.SystemIcons.Question.ToBitmap();
					break;

				case MessageBoxIcon.Warning:
					pictMessageIcon.Image = System.Drawing.SystemIcons.Warning.ToBitmap();
					break;
			}
		}

		/// <summary>
		/// Splits on Environment.NewLine only and keeps the first strictly longest line;
		/// "ab"+NewLine+"cde" gives numLines 3 after the final increment, longestLine 3, text
		/// "cde", and "" gives numLines 2, longestLine 0.
		/// </summary>
		private void GetMessageTextStatistics(string searchString, out int numLines, out int longestLine, out string longestLineText)
		{
			// Initialise the return variables.
			numLines = 0;

			int index;
			int startPos = 0;
			longestLine = -1;
			longestLineText = string.Empty;

			string newLine = System.Environment.NewLine;

			do
			{
				// Find the next occurrence of newLine.
				index = searchString.IndexOf(newLine, startPos);

				if (index > -1)
				{
					numLines += 1;

					// Count the length of each line.
					int lineLength = index - startPos;
					if (lineLength > longestLine)
					{
						longestLine = lineLength;
						longestLineText = searchString.Substring(startPos, lineLength);
					}

					// Increment the startPos by the number of characters in newLine to ensure single line detection.
					startPos = index + newLine.Length;
				}
				else
				{
					// Takes everything after the last separator, which may be empty.
					string lastLine = searchString.Substring(startPos, searchString.Length - startPos);
					numLines += 1;

					// Count the length of the last line.
					if (lastLine.Length > longestLine)
					{
						longestLine = lastLine.Length;
						longestLineText = lastLine;
					}
				}
			} while (index > -1 && startPos < searchString.Length);

			if (numLines == 0)
			{
				longestLine = searchString.Length;
				longestLineText = searchString;
			}

			// Add one to the line count.
			numLines ++;
		}

		/// <summary>
		/// Must run after txtMessageText.Text is set because it measures that text; it resets
		/// ScrollBars to None and then only adds flags.
		/// </summary>
		private void ProcessTextMetrics()
		{
			// Initialise the TextBox status enabler.
			this.txtMessageText.ScrollBars = ScrollBars.None;

			// Obtain a Font for measuring.
			Font messageFont = this.txtMessageText.Font;

			// Get the statistics for the message text.
			int numLines;
			int longestLine;
			string longestLineText;
			GetMessageTextStatistics(this.txtMessageText.Text, out numLines, out longestLine, out longestLineText);

			// Sizing is bounded by the primary screen's working area, whatever screen the dialog
			// appears on.
			Rectangle rectDesktop = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
			// The character ranges to be found
			CharacterRange[] characterRange = new CharacterRange[] {new CharacterRange(0, longestLineText.Length)};

			// Set up the area for the search - make it bigger than the desktop (just to be safe).
			RectangleF layoutRect = new RectangleF(rectDesktop.Top, rectDesktop.Left, rectDesktop.Width * 2, rectDesktop.Height * 2);

			// Set up a new Formatting object
			StringFormat formatString = new StringFormat();
			// NoWrap measures the longest line as one row and MeasureTrailingSpaces counts
			// trailing blanks, matching the non-wrapping text box.
			formatString.FormatFlags = StringFormatFlags.NoClip | StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces;

			// Set the measurable character ranges on the StringFormat object
			formatString.SetMeasurableCharacterRanges(characterRange);

			// Get the graphics context so we can use the Region to get the bound rect.
			Graphics g = this.txtMessageText.CreateGraphics();

			// Measure the longest string in the textbox.
			Region[] stringRegion = g.MeasureCharacterRanges(longestLineText, messageFont, layoutRect, formatString);

			// Get the bounds to Region - this gives us the rectangle containing the string. This in turn
			// gives us the height and width of the string in the given font on the context of this graphics object.
			RectangleF regionRect = stringRegion[0].GetBounds(g);

			// Now we have all the information needed to calculate how big the textBox should be and
			// whether scroll bars are necessary.

			// Calculate horizontal extent.
			int messageWidth = this.mDefaultDialogWidth;
			int textWidth = (int)regionRect.Width;
			if (textWidth > this.mDefaultMessageWidth)
			{
				// The dialog grows by the text's overflow: dialog 400, message 336, text 500 gives
				// 400 + 164 = 564.
				messageWidth = this.mDefaultDialogWidth + (textWidth - this.mDefaultMessageWidth);
			}
			// Wider than the working area is capped there, and the text box scrolls horizontally
			// instead.
			if (messageWidth > rectDesktop.Width)
			{
				messageWidth = rectDesktop.Width;
				this.txtMessageText.ScrollBars = ScrollBars.Horizontal;
			}
			if (messageWidth <= 0) messageWidth = this.mDefaultDialogWidth;

			// Calculate vertical extent.
			int messageHeight = this.mDefaultDialogHeight;
			// Height is font height times numLines: font 13 and numLines 3 give 39, so a 37-pixel
			// message baseline adds 13 + 2 to the dialog height.
			int textHeight = messageFont.Height * numLines;
			if (textHeight > this.mDefaultMessageHeight)
			{
				messageHeight = this.mDefaultDialogHeight + messageFont.Height + (textHeight - this.mDefaultMessageHeight);
			}
			// The dialog-minus-message width is the fixed space around the text box; if the text
			// exceeds what remains for it after capping, horizontal scrolling is added.
			if (textWidth > messageWidth - (this.mDefaultDialogWidth - this.mDefaultMessageWidth))
			{
				this.txtMessageText.ScrollBars |= ScrollBars.Horizontal;
			}
			// Same capping as width, switching to vertical scrolling.
			if (messageHeight > rectDesktop.Height)
			{
				messageHeight = rectDesktop.Height;
				this.txtMessageText.ScrollBars |= ScrollBars.Vertical;
			}
			if (messageHeight <= 0) messageHeight = this.mDefaultDialogHeight;

			// Position the dialog.
			int top, left;
			// Centres on ParentForm when there is one; otherwise centres in a working-area-sized
			// rectangle measured from (0,0).
			if (this.ParentForm != null)
			{
				left = this.ParentForm.Left + (this.ParentForm.Width / 2) - (messageWidth / 2);
				top = this.ParentForm.Top + (this.ParentForm.Height / 2) - (messageHeight / 2);
			}
			else
			{
				left = (rectDesktop.Width - messageWidth) / 2;
				top = (rectDesktop.Height - messageHeight) / 2;
			}

			// Alter the size of the dialog
			SetDesktopBounds(left, top, messageWidth, messageHeight);

			// Select the chars at start of text 0.
			this.txtMessageText.SelectionStart = 0;
			// Puts the caret at the start so the text box shows the beginning of the text.
			this.txtMessageText.SelectionLength = 0;
		}
		#endregion

		#region [OVR] FORM [EVT] Event Handlers

		/// <summary>
		/// Each icon case beeps with its own value and None stays silent; the Question and Warning
		/// cases also reassign the same image ConfigureIcon sets.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown (e);

			// Beep appropriately.
			switch (this.mIcon)
			{
				case MessageBoxIcon.Error:
					User.MessageBeep(16);
					break;

				case MessageBoxIcon.Information:
					User.MessageBeep(64);
					break;

				case MessageBoxIcon.Question:
					User.MessageBeep(32);
					pictMessageIcon.Image = System.Drawing.SystemIcons.Question.ToBitmap();
					break;

				case MessageBoxIcon.Warning:
					User.MessageBeep(48);
					pictMessageIcon.Image = System.Drawing.SystemIcons.Warning.ToBitmap();
					break;
			}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Copies the clicked button's result to the form, which closes a modal dialog with that
		/// result.
		/// </summary>
		private void btnAction_Click(object sender, System.EventArgs e)
		{
			Button button = sender as Button;
			if(button != null)
				this.DialogResult = button.DialogResult;	//get the DialogResult for the button which was clicked 
		}

		/// <summary>
		/// Details are offered only when an exception was set; the text is copied before measuring
		/// because ProcessTextMetrics reads it.
		/// </summary>
		private void ScrollableMessageBox_Load(object sender, System.EventArgs e)
		{
			if (this.mException != null)
			{
				this.btnShowDetails.Visible = true;
				this.btnShowDetails.Text = SHOW_DETAILS_CAPTION;
			}
			else
			{
				this.btnShowDetails.Visible = false;
			}

			// Initialise message text control.
			this.txtMessageText.Text = mMessageText;

			// Process message text.
			ProcessTextMetrics();

			// Activate the first button.
			this.btnAction1.Focus();
		}

		/// <summary>
		/// Reachable only when an exception was set, since the button is otherwise hidden; it
		/// re-measures because the report is usually longer than the message.
		/// </summary>
		private void btnShowDetails_Click(object sender, System.EventArgs e)
		{
			if (this.mDetailsVisible)
			{
				this.mDetailsVisible = false;
				this.btnShowDetails.Text = SHOW_DETAILS_CAPTION;

				this.txtMessageText.Text = mException.Message;
			}
			else
			{
				this.mDetailsVisible = true;
				this.btnShowDetails.Text = HIDE_DETAILS_CAPTION;

				this.txtMessageText.Text = Diagnostics.Diagnostic.ExceptionReport(mException);
			}

			// Process message text.
			ProcessTextMetrics();

			// Activate the first button.
			this.btnAction1.Focus();
		}

		/// <summary>
		/// Refocuses btnAction1 on every activation, not just the first.
		/// </summary>
		private void ScrollableMessageBox_Activated(object sender, System.EventArgs e)
		{
			// Activate the first button.
			this.btnAction1.Focus();
		}
		#endregion

		#region Dispose method

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Both AcceptButton and CancelButton are btnAction1, so Enter and Escape both trigger the
		/// first action button.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainTableLayout = new System.Windows.Forms.TableLayoutPanel();
			this.topRowTableLayout = new System.Windows.Forms.TableLayoutPanel();
			this.txtMessageText = new System.Windows.Forms.TextBox();
			this.pictMessageIcon = new System.Windows.Forms.PictureBox();
			this.buttonFlowLayout = new System.Windows.Forms.FlowLayoutPanel();
			this.btnAction3 = new System.Windows.Forms.Button();
			this.btnAction2 = new System.Windows.Forms.Button();
			this.btnAction1 = new System.Windows.Forms.Button();
			this.btnShowDetails = new System.Windows.Forms.Button();
			this.mainTableLayout.SuspendLayout();
			this.topRowTableLayout.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictMessageIcon)).BeginInit();
			this.buttonFlowLayout.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainTableLayout
			// 
			this.mainTableLayout.ColumnCount = 1;
			this.mainTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.mainTableLayout.Controls.Add(this.topRowTableLayout, 0, 0);
			this.mainTableLayout.Controls.Add(this.buttonFlowLayout, 0, 1);
			this.mainTableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainTableLayout.Location = new System.Drawing.Point(0, 0);
			this.mainTableLayout.Name = "mainTableLayout";
			this.mainTableLayout.RowCount = 2;
			this.mainTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.mainTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
			this.mainTableLayout.Size = new System.Drawing.Size(388, 89);
			this.mainTableLayout.TabIndex = 4;
			// 
			// topRowTableLayout
			// 
			this.topRowTableLayout.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.topRowTableLayout.ColumnCount = 2;
			this.topRowTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
			this.topRowTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.topRowTableLayout.Controls.Add(this.txtMessageText, 0, 0);
			this.topRowTableLayout.Controls.Add(this.pictMessageIcon, 0, 0);
			this.topRowTableLayout.Location = new System.Drawing.Point(3, 3);
			this.topRowTableLayout.MinimumSize = new System.Drawing.Size(382, 43);
			this.topRowTableLayout.Name = "topRowTableLayout";
			this.topRowTableLayout.RowCount = 1;
			this.topRowTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.topRowTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 43F));
			this.topRowTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 43F));
			this.topRowTableLayout.Size = new System.Drawing.Size(382, 43);
			this.topRowTableLayout.TabIndex = 0;
			// 
			// txtMessageText
			// 
			this.txtMessageText.BackColor = System.Drawing.SystemColors.Control;
			this.txtMessageText.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtMessageText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtMessageText.Location = new System.Drawing.Point(43, 3);
			this.txtMessageText.Multiline = true;
			this.txtMessageText.Name = "txtMessageText";
			this.txtMessageText.ReadOnly = true;
			this.txtMessageText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtMessageText.Size = new System.Drawing.Size(336, 37);
			this.txtMessageText.TabIndex = 5;
			this.txtMessageText.Text = "message";
			this.txtMessageText.WordWrap = false;
			// 
			// pictMessageIcon
			// 
			this.pictMessageIcon.Location = new System.Drawing.Point(3, 3);
			this.pictMessageIcon.Name = "pictMessageIcon";
			this.pictMessageIcon.Size = new System.Drawing.Size(32, 32);
			this.pictMessageIcon.TabIndex = 2;
			this.pictMessageIcon.TabStop = false;
			// 
			// buttonFlowLayout
			// 
			this.buttonFlowLayout.Controls.Add(this.btnAction3);
			this.buttonFlowLayout.Controls.Add(this.btnAction2);
			this.buttonFlowLayout.Controls.Add(this.btnAction1);
			this.buttonFlowLayout.Controls.Add(this.btnShowDetails);
			this.buttonFlowLayout.Dock = System.Windows.Forms.DockStyle.Fill;
			this.buttonFlowLayout.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this.buttonFlowLayout.Location = new System.Drawing.Point(3, 52);
			this.buttonFlowLayout.Name = "buttonFlowLayout";
			this.buttonFlowLayout.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
			this.buttonFlowLayout.Size = new System.Drawing.Size(382, 34);
			this.buttonFlowLayout.TabIndex = 1;
			// 
			// btnAction3
			// 
			this.btnAction3.Location = new System.Drawing.Point(284, 3);
			this.btnAction3.Name = "btnAction3";
			this.btnAction3.Size = new System.Drawing.Size(75, 22);
			this.btnAction3.TabIndex = 3;
			this.btnAction3.Text = "button3";
			this.btnAction3.UseVisualStyleBackColor = true;
			this.btnAction3.Click += new System.EventHandler(this.btnAction_Click);
			// 
			// btnAction2
			// 
			this.btnAction2.Location = new System.Drawing.Point(203, 3);
			this.btnAction2.Name = "btnAction2";
			this.btnAction2.Size = new System.Drawing.Size(75, 22);
			this.btnAction2.TabIndex = 2;
			this.btnAction2.Text = "button2";
			this.btnAction2.UseVisualStyleBackColor = true;
			this.btnAction2.Click += new System.EventHandler(this.btnAction_Click);
			// 
			// btnAction1
			// 
			this.btnAction1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnAction1.Location = new System.Drawing.Point(122, 3);
			this.btnAction1.Name = "btnAction1";
			this.btnAction1.Size = new System.Drawing.Size(75, 22);
			this.btnAction1.TabIndex = 1;
			this.btnAction1.Text = "button1";
			this.btnAction1.UseVisualStyleBackColor = true;
			this.btnAction1.Click += new System.EventHandler(this.btnAction_Click);
			// 
			// btnShowDetails
			// 
			this.btnShowDetails.Location = new System.Drawing.Point(35, 3);
			this.btnShowDetails.Name = "btnShowDetails";
			this.btnShowDetails.Size = new System.Drawing.Size(81, 22);
			this.btnShowDetails.TabIndex = 4;
			this.btnShowDetails.Text = SHOW_DETAILS_CAPTION;
			this.btnShowDetails.UseVisualStyleBackColor = true;
			this.btnShowDetails.Click += new System.EventHandler(this.btnShowDetails_Click);
			// 
			// ScrollableMessageBox
			// 
			this.AcceptButton = this.btnAction1;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnAction1;
			this.ClientSize = new System.Drawing.Size(388, 89);
			this.Controls.Add(this.mainTableLayout);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ScrollableMessageBox";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "caption";
			this.Load += new System.EventHandler(this.ScrollableMessageBox_Load);
			this.Activated += new System.EventHandler(this.ScrollableMessageBox_Activated);
			this.mainTableLayout.ResumeLayout(false);
			this.topRowTableLayout.ResumeLayout(false);
			this.topRowTableLayout.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictMessageIcon)).EndInit();
			this.buttonFlowLayout.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
