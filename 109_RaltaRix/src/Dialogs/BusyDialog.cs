/*
 * A borderless, topmost busy indicator form with a marquee bar above a message label, plus static
 * helpers that show it. ShowBusyDialog always returns a BusyDialogController as the
 * IBusyDialogHandler, but asks it to show the dialog only while no Suspend call is outstanding, so
 * callers use the handler the same way either way. Suspend and Resume keep one shared nesting
 * count that Resume never takes below zero. The form is centered either on a parent form or on a
 * given screen rectangle.
 */
namespace RaltaRix.Dialogs
{
    using RaltaRix.Utils;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;

    [ToolboxItem(false)]
    public class BusyDialog : Form
    {
        private IContainer components;
        private static int mSuspendCount;
        private Panel pnlMain;
        private Form mParentForm;
        private Label lblBusyMessage;
        private Panel pnlMiddleSeparator;
        private MarqueeProgressBar marqueeProgressBar;

        public BusyDialog()
        {
            this.InitializeComponent();
        }

        public BusyDialog(string message, Form parentForm)
            : this()
        {
            this.Message = message;
            this.mParentForm = parentForm;
            this.CenterOnParent();
        }

        public BusyDialog(string message, Form parentForm, Rectangle centerArea)
            : this()
        {
            this.Message = message;
            this.mParentForm = parentForm;
            this.CenterFormOnArea(centerArea);
        }

        /// <summary>
        /// Places the form's center on the area's center using integer halves and switches to
        /// manual positioning, overriding the CenterScreen start set in InitializeComponent. Area
        /// (100, 50, 400, 300) and the 253x54 form give (174, 173).
        /// </summary>
        private void CenterFormOnArea(Rectangle centerArea)
        {
            int left = (centerArea.X + (centerArea.Width / 2)) - (base.Width / 2);
            int top = (centerArea.Y + (centerArea.Height / 2)) - (base.Height / 2);
            base.StartPosition = FormStartPosition.Manual;
            base.Location = new Point(left, top);
        }

        /// <summary>
        /// Uses the parent's location and size. With no parent, the form keeps its CenterScreen
        /// start position.
        /// </summary>
        private void CenterOnParent()
        {
            if (this.mParentForm != null)
            {
                this.CenterFormOnArea(new Rectangle(this.mParentForm.Location, this.mParentForm.Size));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        public static bool DropShadowSupported
        {
            get
            {
                return IsWindowsXPOrAbove;
            }
        }

        private void InitializeComponent()
        {
            this.pnlMain = new Panel();
            this.pnlMiddleSeparator = new Panel();
            this.lblBusyMessage = new Label();
            this.marqueeProgressBar = new MarqueeProgressBar();
            this.pnlMain.SuspendLayout();
            base.SuspendLayout();
            this.pnlMain.BackColor = SystemColors.Info;
            this.pnlMain.BorderStyle = BorderStyle.FixedSingle;
            this.pnlMain.Controls.Add(this.pnlMiddleSeparator);
            this.pnlMain.Controls.Add(this.lblBusyMessage);
            this.pnlMain.Controls.Add(this.marqueeProgressBar);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new Size(253, 0x36);
            this.pnlMain.TabIndex = 6;
            this.pnlMiddleSeparator.BackColor = Color.White;
            this.pnlMiddleSeparator.BorderStyle = BorderStyle.FixedSingle;
            this.pnlMiddleSeparator.Dock = DockStyle.Top;
            this.pnlMiddleSeparator.Location = new Point(0, 0x1a);
            this.pnlMiddleSeparator.Name = "pnlMiddleSeparator";
            this.pnlMiddleSeparator.Size = new Size(0xfb, 1);
            this.pnlMiddleSeparator.TabIndex = 10;
            this.lblBusyMessage.Dock = DockStyle.Fill;
            this.lblBusyMessage.Font = new Font("Arial", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblBusyMessage.Location = new Point(0, 0x1a);
            this.lblBusyMessage.Name = "lblBusyMessage";
            this.lblBusyMessage.Size = new Size(0xfb, 0x1a);
            this.lblBusyMessage.TabIndex = 6;
            this.lblBusyMessage.TextAlign = ContentAlignment.MiddleCenter;
            this.marqueeProgressBar.Dock = DockStyle.Top;
            this.marqueeProgressBar.Location = new Point(0, 0);
            this.marqueeProgressBar.Name = "marqueeProgressBar";
            this.marqueeProgressBar.Size = new Size(0xfb, 0x1a);
            this.marqueeProgressBar.TabIndex = 8;
            this.marqueeProgressBar.Text = "";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Black;
            base.ClientSize = new Size(0xfd, 0x36);
            base.Controls.Add(this.pnlMain);
            base.FormBorderStyle = FormBorderStyle.None;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "BusyDialog";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.SizeGripStyle = SizeGripStyle.Hide;
            base.StartPosition = FormStartPosition.CenterScreen;
            base.TopMost = true;
            this.pnlMain.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        public static bool IsWindowsXPOrAbove
        {
            get
            {
                bool isWinNT = System.Environment.OSVersion.Platform == PlatformID.Win32NT;
                // Windows XP is NT version 5.1, so this holds for XP and later NT-family systems.
                bool isXPOrAbove = System.Environment.OSVersion.Version.CompareTo(new System.Version(5, 1, 0, 0)) >= 0;
                return (isWinNT & isXPOrAbove);
            }
        }

        public string Message
        {
            [DebuggerStepThrough]
            get
            {
                return this.lblBusyMessage.Text;
            }

            [DebuggerStepThrough]
            set
            {
                this.lblBusyMessage.Text = value;
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                // Read when the window handle is created. It adds the Win32 CS_DROPSHADOW class
                // style where DropShadowSupported is true.
                CreateParams cp = base.CreateParams;
                if (DropShadowSupported)
                {
                    cp.ClassStyle |= 0x20000;
                }
                return cp;
            }
        }

        public static IBusyDialogHandler ShowBusyDialog(Form parentForm, string message, Rectangle centerArea)
        {
            BusyDialogController controller = new BusyDialogController();
            if (mSuspendCount == 0)
            {
                controller.ShowBusyDialog(parentForm, message, centerArea);
            }
            return controller;
        }

        public static IBusyDialogHandler ShowBusyDialog()
        {
            // Goes through the two-argument overload and ends with Rectangle.Empty as the area.
            return ShowBusyDialog(null, string.Empty);
        }

        public static IBusyDialogHandler ShowBusyDialog(Form parentForm)
        {
            return ShowBusyDialog(parentForm, string.Empty);
        }

        public static IBusyDialogHandler ShowBusyDialog(string message)
        {
            return ShowBusyDialog(null, message, Rectangle.Empty);
        }

        public static IBusyDialogHandler ShowBusyDialog(Form parentForm, string message)
        {
            return ShowBusyDialog(parentForm, message, Rectangle.Empty);
        }

        public static void Suspend()
        {
            mSuspendCount++;
        }

        public static void Resume()
        {
            // Unmatched Resume calls are ignored once the count is zero.
            if (mSuspendCount > 0)
            {
                mSuspendCount--;
            }
        }
    }
}
