/*
 * Shows a notification message in a bordered bar with an optional close button and a context menu
 * built from designer verbs. Changing Message or MenuItemVerbs refreshes the link styling.
 * Message, resizing and close-button visibility all recompute the height from the label's
 * preferred size, capped at MaximumLines. Clicks on the message open the menu, and menu item
 * clicks and the close button are re-raised as the bar's own events.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Design
{
	public class NotificationBar : UserControl
	{
		//Colors
		static readonly Color HighlightedBackgroundColor = Color.BurlyWood;
		static readonly Color NormalBackgroundColor = SystemColors.Info;

		//members
		DesignerVerbCollection mMenuItemVerbs;
		int mOneLineHeight;
		int mMessagePadding;
		const int LabelBottomPadding = 4;

		private IContainer components = null;
		private Panel pnlCloseButton;
		private Button btnClose;
		private LinkLabel lblMessage;
		private ContextMenu mnuActions;

		public NotificationBar()
		{
			InitializeComponent();

			//Keep track of the font height
			mOneLineHeight = TextRenderer.MeasureText("1", lblMessage.Font).Height;

			//Keep track of the amount of padding autofit applies
			mMessagePadding = (this.lblMessage.PreferredHeight - mOneLineHeight);
		}

		[Category("RaltaRix")]
		[Description("Gets or sets the notification message that is displayed by this component.")]
		public string Message
		{
			get
			{
				return this.lblMessage.Text;
			}
			set
			{
				if (value != null)
				{
					this.lblMessage.Text = value;
				}
				else
				{
					this.lblMessage.Text = string.Empty;
				}

				// The link area spans the whole text, so it has to be reset whenever the text
				// changes.
				UpdateLinkAppearance();
				UpdateVerticalHeight();
			}
		}

		[Browsable(false)]
		[Category("RaltaRix")]
		[Description("Gets or sets the menu items that are show in the context menu for this control.")]
		public DesignerVerbCollection MenuItemVerbs
		{
			get { return mMenuItemVerbs; }
			set
			{
				// This is a reference comparison, so assigning the same collection again after
				// changing its contents does not rebuild the menu.
				if (mMenuItemVerbs != value)
				{
					mMenuItemVerbs = value;
					UpdateLinkAppearance();
					PopulateContextMenu();
				}
			}
		}

		int mMaximumLines = 2;
		[Category("RaltaRix")]
		[Description("Gets or sets the maximum number of lines that this control will show.")]
		[DefaultValue(2)]
		public int MaximumLines
		{
			get { return mMaximumLines; }
			set
			{
				if (mMaximumLines <= 0)
				{
					throw new ArgumentException("MaximumLines property must be set to 1 or greater");
				}
				mMaximumLines = value;
			}
		}

		bool mCloseButtonVisible = true;
		[Category("RaltaRix")]
		[Description("Gets or sets whether the close button is visible.")]
		[DefaultValue(true)]
		public bool CloseButtonVisible
		{
			get { return mCloseButtonVisible; }
			set
			{
				if (mCloseButtonVisible != value)
				{
					mCloseButtonVisible = value;
					pnlCloseButton.Visible = mCloseButtonVisible;
					UpdateVerticalHeight();
				}
			}
		}

		[Category("RaltaRix")]
		[Description("Occurs when the user pressed the close button on the notification bar.")]
		public event EventHandler CloseButtonClick;
		[Category("RaltaRix")]
		[Description("Occurs when the user clicks on a menu item in the context menu.")]
		public event EventHandler MenuItemClick;

		#region Internal Functionality
		/// <summary>
		/// Populates the context menu with the designer verbs
		/// </summary>
		void PopulateContextMenu()
		{
			// Handlers are detached before Clear so discarded items no longer route clicks to
			// menuItem_Click.
			foreach (MenuItem item in this.mnuActions.MenuItems)
			{
				item.Click -= new EventHandler(menuItem_Click);
			}
			this.mnuActions.MenuItems.Clear();

			if (mMenuItemVerbs != null)
			{
				foreach (DesignerVerb verb in mMenuItemVerbs)
				{
					DesignerVerbMenuItem menuItem = new DesignerVerbMenuItem(verb);
					menuItem.Click += menuItem_Click;
					this.mnuActions.MenuItems.Add(menuItem);
				}
			}
		}

		/// <summary>
		/// Updates the look of the link to indicate whether or not the user can right-click
		/// </summary>
		void UpdateLinkAppearance()
		{
			//If there are no menu items, then no reason for the link to appear
			if (mMenuItemVerbs == null)
			{
				// A zero-length link area renders the message as plain text; a non-null but empty
				// verb collection still takes the else branch.
				SetCursor(Cursors.Default);
				lblMessage.LinkArea = new LinkArea(0, 0);
			}
			else
			{
				SetCursor(Cursors.Hand);
				lblMessage.LinkArea = new LinkArea(0, lblMessage.Text.Length);
			}
		}

		void SetCursor(Cursor cursor)
		{
			this.Cursor = cursor;
			lblMessage.Cursor = cursor;
			pnlCloseButton.Cursor = cursor;
		}


		/// <summary>
		/// Handles resizing
		/// </summary>
		private void NotificationBar_Resize(object sender, EventArgs e)
		{
			UpdateVerticalHeight();
		}

		/// <summary>
		/// Updates the height
		/// </summary>
		private void UpdateVerticalHeight()
		{
			Size size;
			Size preferred;

			//Compute the preferred size with width held constant
			size = new Size(lblMessage.Width, 0);
			// Passing the label's current width with zero height asks for the height the text
			// needs when wrapped at that width.
			preferred = lblMessage.GetPreferredSize(size);

			//Calculate how many lines we have
			int lines = (preferred.Height - mMessagePadding) / mOneLineHeight;

			//Constrain height per max number of lines
			if (lines > mMaximumLines)
			{
				//Set the height
				Height = (mOneLineHeight * mMaximumLines) + mMessagePadding + LabelBottomPadding;
			}
			else
			{
				//Set the height
				Height = preferred.Height + LabelBottomPadding;
			}
		}

		void Highlight()
		{
			this.BackColor = HighlightedBackgroundColor;
		}

		void Unhighlight()
		{
			this.BackColor = NormalBackgroundColor;
		}

		#region Events
		private void btnClose_Click(object sender, EventArgs e)
		{
			this.Hide();

			if (this.CloseButtonClick != null)
			{
				this.CloseButtonClick(this, EventArgs.Empty);
			}
		}

		void menuItem_Click(object sender, EventArgs e)
		{
			if (this.MenuItemClick != null)
			{
				// The sender passed on is the bar, not the menu item; the original event args are
				// forwarded unchanged.
				this.MenuItemClick(this, e);
			}
		}

		private void lblMessage_MouseClick(object sender, MouseEventArgs e)
		{
			// Also wired to the close-button panel; it opens the menu at the click point for any
			// mouse button.
			mnuActions.Show(this, e.Location);
		}
		#endregion

		#region Mouse Event Handlers
		private void NotificationBar_MouseEnter(object sender, EventArgs e)
		{
			Highlight();
		}

		private void NotificationBar_MouseLeave(object sender, EventArgs e)
		{
			Unhighlight();
		}

		private void btnClose_MouseEnter(object sender, EventArgs e)
		{
			// The bar is highlighted again here because moving onto the button fires the panel's
			// MouseLeave.
			btnClose.FlatAppearance.BorderSize = 1;
			Highlight();
		}

		private void btnClose_MouseLeave(object sender, EventArgs e)
		{
			Unhighlight();
			btnClose.FlatAppearance.BorderSize = 0;
		}
		#endregion
		#endregion

		#region Designer Generated Code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotificationBar));
			this.pnlCloseButton = new System.Windows.Forms.Panel();
			this.btnClose = new System.Windows.Forms.Button();
			this.lblMessage = new System.Windows.Forms.LinkLabel();
			this.mnuActions = new System.Windows.Forms.ContextMenu();
			this.pnlCloseButton.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlCloseButton
			// 
			this.pnlCloseButton.Controls.Add(this.btnClose);
			this.pnlCloseButton.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlCloseButton.Location = new System.Drawing.Point(394, 0);
			this.pnlCloseButton.Name = "pnlCloseButton";
			this.pnlCloseButton.Size = new System.Drawing.Size(24, 19);
			this.pnlCloseButton.TabIndex = 4;
			this.pnlCloseButton.MouseLeave += new System.EventHandler(this.NotificationBar_MouseLeave);
			this.pnlCloseButton.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lblMessage_MouseClick);
			this.pnlCloseButton.MouseEnter += new System.EventHandler(this.NotificationBar_MouseEnter);
			// 
			// btnClose
			// 
			this.btnClose.FlatAppearance.BorderColor = System.Drawing.Color.DarkRed;
			this.btnClose.FlatAppearance.BorderSize = 0;
			this.btnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.NavajoWhite;
			this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnClose.Image = ((System.Drawing.Image)(resources.GetObject("btnClose.Image")));
			this.btnClose.Location = new System.Drawing.Point(3, 1);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(18, 15);
			this.btnClose.TabIndex = 0;
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.MouseLeave += new System.EventHandler(this.btnClose_MouseLeave);
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			this.btnClose.MouseEnter += new System.EventHandler(this.btnClose_MouseEnter);
			// 
			// lblMessage
			// 
			this.lblMessage.ActiveLinkColor = System.Drawing.Color.RoyalBlue;
			this.lblMessage.AutoEllipsis = true;
			this.lblMessage.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblMessage.DisabledLinkColor = System.Drawing.Color.RoyalBlue;
			this.lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblMessage.Image = ((System.Drawing.Image)(resources.GetObject("lblMessage.Image")));
			this.lblMessage.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
			this.lblMessage.LinkColor = System.Drawing.Color.RoyalBlue;
			this.lblMessage.Location = new System.Drawing.Point(0, 0);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Padding = new System.Windows.Forms.Padding(20, 2, 0, 0);
			this.lblMessage.Size = new System.Drawing.Size(394, 19);
			this.lblMessage.TabIndex = 5;
			this.lblMessage.TabStop = true;
			this.lblMessage.Text = "This is a test of what the text looks like";
			this.lblMessage.VisitedLinkColor = System.Drawing.Color.RoyalBlue;
			this.lblMessage.MouseLeave += new System.EventHandler(this.NotificationBar_MouseLeave);
			this.lblMessage.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lblMessage_MouseClick);
			this.lblMessage.MouseEnter += new System.EventHandler(this.NotificationBar_MouseEnter);
			// 
			// NotificationBar
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Info;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.pnlCloseButton);
			this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "NotificationBar";
			this.Size = new System.Drawing.Size(418, 19);
			this.Resize += new System.EventHandler(this.NotificationBar_Resize);
			this.MouseEnter += new System.EventHandler(this.NotificationBar_MouseEnter);
			this.MouseLeave += new System.EventHandler(this.NotificationBar_MouseLeave);
			this.pnlCloseButton.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
		#endregion
	}
}
