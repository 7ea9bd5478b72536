using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

using RaltaRix.Adapters.Windows.Controls;

namespace RaltaRix.Adapters.Windows.Design.Forms;

/// <summary>
/// Shows a picture of a window control; the rectangles drawn on it become control regions of the control (areas
/// that are clicked and read as controls of their own), and deleting one removes its region.
/// </summary>
public class ControlRegionEditor : System.Windows.Forms.Form
{
    private readonly Windows.Targets.Control mTarget;
    private readonly IDesignerHost mDesignerHost;
    private readonly ControlRegionList mRegions = new ControlRegionList();
    private ImageMapper mMapper;
    private Panel mPanel;
    private System.Windows.Forms.Label lblInstructions;
    private System.Windows.Forms.Button btnClose;

    public ControlRegionEditor(Windows.Targets.Control target)
    {
        mTarget = target ?? throw new ArgumentNullException(nameof(target));
        mDesignerHost = target.Site?.GetService(typeof(IDesignerHost)) as IDesignerHost;
        if (mDesignerHost == null)
            throw new ServiceNotAvailableException(typeof(IDesignerHost));

        InitializeComponent();

        // The regions the control has already.
        if (target.Control != null)
        {
            foreach (IControl child in target.Control.Controls)
            {
                if (child is ControlRegion region)
                    mRegions.Add(region);
            }
        }

        mMapper.Image = target.CaptureBitmap(true, false) ?? target.GetScreenShot();
        mMapper.RectangleContainer = mRegions;
    }

    private void OnRectangleCreated(object sender, RectangleEventArgs e)
    {
        if (mTarget.Control == null)
            return;

        ControlRegion region = (ControlRegion)mDesignerHost.CreateComponent(typeof(ControlRegion));
        region.Rectangle = e.Rectangle;
        mTarget.Control.Controls.Add(region);
        mRegions.Add(region);

        // The control hands out the region target bound to the rectangle; the new region attaches to it.
        foreach (ITarget regionTarget in mTarget.GetTargets(region))
            region.Attach(regionTarget);
    }

    private void OnRectangleDeleted(object sender, RectangleEventArgs e)
    {
        foreach (IControl child in mTarget.Control != null ? mTarget.Control.Controls : new ControlList())
        {
            if (child is ControlRegion region && region.Rectangle == e.Rectangle)
            {
                mTarget.Control.Controls.Remove(region);
                mDesignerHost.DestroyComponent(region);
                break;
            }
        }
    }

    private void InitializeComponent()
    {
        this.mMapper = new ImageMapper();
        this.mPanel = new Panel();
        this.lblInstructions = new System.Windows.Forms.Label();
        this.btnClose = new System.Windows.Forms.Button();
        this.SuspendLayout();
        //
        // lblInstructions
        //
        this.lblInstructions.Dock = DockStyle.Top;
        this.lblInstructions.Height = 40;
        this.lblInstructions.Text = "Drag on the picture to add a control region. Click a region and press Delete to remove it.";
        this.lblInstructions.TextAlign = ContentAlignment.MiddleLeft;
        //
        // mPanel
        //
        this.mPanel.AutoScroll = true;
        this.mPanel.Dock = DockStyle.Fill;
        this.mPanel.Controls.Add(this.mMapper);
        //
        // mMapper
        //
        this.mMapper.Location = new Point(0, 0);
        this.mMapper.RectangleCreated += new RectangleCreatedEventHandler(this.OnRectangleCreated);
        this.mMapper.RectangleDeleted += new RectangleDeletedEventHandler(this.OnRectangleDeleted);
        //
        // btnClose
        //
        this.btnClose.Dock = DockStyle.Bottom;
        this.btnClose.Text = "Close";
        this.btnClose.DialogResult = DialogResult.OK;
        //
        // ControlRegionEditor
        //
        this.AcceptButton = this.btnClose;
        this.ClientSize = new Size(480, 360);
        this.Controls.Add(this.mPanel);
        this.Controls.Add(this.btnClose);
        this.Controls.Add(this.lblInstructions);
        this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
        this.Name = "ControlRegionEditor";
        this.Text = " Add Control Regions";
        this.ResumeLayout(false);
    }
}
