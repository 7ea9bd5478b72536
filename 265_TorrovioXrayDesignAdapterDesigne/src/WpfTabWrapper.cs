/*
 * A Windows Forms UserControl implements IAdapterDesignerControlTab by hosting a WPF
 * MainTabControl inside an ElementHost that fills the control. Initialize passes the adapter on to
 * the hosted control. GetTabText returns a fixed constant for any adapter. Dispose also disposes
 * the hosted control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Interop;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
    public class WpfTabWrapper : UserControl, IAdapterDesignerControlTab
    {
        public WpfTabWrapper()
        {
            this.InitializeComponent();
        }

        #region IAdapterDesignerControlTab

        public void Initialize(IAdapter adapter)
        {
            this.mainTabControl.InitializeTabs(adapter);
        }

        public string GetTabText(IAdapter adapter)
        {
            return global::RaltaRix.Adapters.Design.Tabs.TabConsts.XRAY_ADAPTER_DESIGNER_TAB;
        }

        #endregion

        #region Disposing

        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();

                // The hosted WPF control is disposed explicitly, and only on the disposing path.
                this.mainTabControl.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Creates the host and the WPF control, docks the host to fill the wrapper and makes the
        /// WPF control its Child. This runs between SuspendLayout and ResumeLayout so that layout
        /// is not recalculated after each property is set.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.mainTabControl = new Torrovio.Xray.Design.AdapterDesignerTab.MainTabControl();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Margin = new System.Windows.Forms.Padding(2);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(363, 188);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.mainTabControl;
            // 
            // WpfTabWrapper
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.elementHost1);
            this.Margin = new System.Windows.Forms.Padding(4, 7, 4, 4);
            this.Name = "WpfTabWrapper";
            this.Size = new System.Drawing.Size(363, 188);
            this.ResumeLayout(false);

        }

        private IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private MainTabControl mainTabControl;
    }
}
