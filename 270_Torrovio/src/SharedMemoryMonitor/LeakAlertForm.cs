/*
 * Shows a memory-leak warning window whose checkbox state is copied onto the main form's
 * ContinueAlerts control, once on construction and again on each toggle.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SharedMemoryMonitor;

public class LeakAlertForm : Form
{
    private MainForm mMainForm;

    public LeakAlertForm(MainForm mainForm)
    {
        mMainForm = mainForm;
        InitializeComponent();
        // Must follow InitializeComponent, which creates the checkbox already checked, so opening
        // this form re-checks ContinueAlerts.
        mMainForm.ContinueAlerts.Checked = this.cbContinueAlerts.Checked;
    }

    private void cbContinueAlerts_CheckedChanged(object? sender, EventArgs e)
    {
        // A non-CheckBox sender yields null and leaves the main form unchanged.
        var cb = sender as CheckBox;

        if (cb is not null)
        {
            mMainForm.ContinueAlerts.Checked = cb.Checked;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
        richTextBox1 = new RichTextBox();
        cbContinueAlerts = new CheckBox();
        SuspendLayout();
        // 
        // richTextBox1
        // 
        richTextBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        richTextBox1.Font = new Font("Microsoft Sans Serif", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 0);
        richTextBox1.Location = new Point(1, 96);
        richTextBox1.Name = "richTextBox1";
        richTextBox1.Size = new Size(387, 213);
        richTextBox1.TabIndex = 0;
        richTextBox1.Text = "A memory leak was detected! Change the leak alert timeout on the Advanced tab of the SharedMemoryMonitor to customize the timeout threshold for showing alerts.";
        // 
        // cbContinueAlerts
        //
        cbContinueAlerts.AutoSize = true;
        cbContinueAlerts.Checked = true;
        cbContinueAlerts.CheckState = CheckState.Checked;
        cbContinueAlerts.Location = new Point(37, 34);
        cbContinueAlerts.Name = "cbContinueAlerts";
        cbContinueAlerts.Size = new Size(183, 21);
        cbContinueAlerts.TabIndex = 1;
        cbContinueAlerts.Text = "Continue Showing Alerts";
        cbContinueAlerts.UseVisualStyleBackColor = true;
        cbContinueAlerts.CheckedChanged += cbContinueAlerts_CheckedChanged;
        // 
        // LeakAlertForm
        // 
        AutoScaleDimensions = new SizeF(8F, 16F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(389, 312);
        Controls.Add(cbContinueAlerts);
        Controls.Add(richTextBox1);
        Name = "LeakAlertForm";
        Text = "Memory Leak Alert";
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion

    private IContainer components;
    private RichTextBox richTextBox1;
    private CheckBox cbContinueAlerts;
}
