/*
 * Invisible host form with Opacity 0 and no taskbar entry. It shows its RobotRuntimeHelperWindow
 * when it loads and closes that window when disposed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Torrovio.RobotRuntimeHelper.UI.Windows
{
    public class HostForm : Form
    {
        #region Fields

        private System.ComponentModel.IContainer components;

        #endregion

        #region Properties

        public RobotRuntimeHelperWindow RobotRuntimeHelperWindow { get; set; }

        #endregion

        #region Constructors

        public HostForm()
        {
            InitializeComponent();
            Opacity = 0;
            // RobotRuntimeHelperWindow must be set before the form loads, since Load is the only
            // point here where it is shown.
            Load += HostForm_Load;
        }

        private void HostForm_Load(object sender, EventArgs e)
        {
            RobotRuntimeHelperWindow?.Show();
        }

        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (RobotRuntimeHelperWindow != null)
                {
                    // Clearing the reference after closing keeps a second Dispose from closing the
                    // window again.
                    RobotRuntimeHelperWindow.Close();
                    RobotRuntimeHelperWindow = null;
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // HostForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(120, 61);
            Name = "HostForm";
            ShowInTaskbar = false;
            Text = "HostForm";
            ResumeLayout(false);
        }

        #endregion
    }
}
