using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Torrovio.ProductLoader.Contracts;
using Torrovio.ProductLoader.Services;

namespace Torrovio.ProductLoader.UI
{
  /// <summary>
  /// Splash screen shown while loading products.
  /// </summary>
  public class SplashScreen : Form, ISplashScreen
  {

    /// <summary>
    /// Sending WM_SYSCOMMAND with SC_MOVE | HTCAPTION (0xF012) starts the system move loop as if
    /// the caption were being dragged. The form has no border or caption, so this is how the user
    /// moves it.
    /// </summary>
    const int SC_MOVE = 0xF010;
    const int WM_SYSCOMMAND = 0x0112;
    const int HTCAPTION = 0x0002;

    private IContainer components;
    private PictureBox pbSplash;
    private Label lblStatus;
    private Label lblVersion;
    private Label lblCopyright;

    /// <summary>
    /// Local delegate that wraps the SetImage method for multi-threaded access.
    /// </summary>
    /// <param name="image">The image to set.</param>
    private delegate void SetImageDelegate(Image image);

    /// <summary>
    /// Sends the specified message to a window or windows.
    /// </summary>
    /// <param name="hwnd">A handle to the window.</param>
    /// <param name="wMsg">The message to be sent.</param>
    /// <param name="wParam">Additional message-specific information.</param>
    /// <param name="lParam">Additional message-specific information.</param>
    [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Gets the loaded wait handle.
    /// </summary>
    /// <value>The wait handle.</value>
    public ManualResetEvent LoadedWaitHandle { get; internal set; } = new ManualResetEvent(false);

    /// <summary>
    /// Initializes a new instance of the <see cref="SplashScreen"/> class.
    /// </summary>
    public SplashScreen()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Runs the form message loop.
    /// </summary>
    public void Run()
    {
      // The calling thread owns the form and pumps its messages here until the form closes.
      Application.Run(this);
    }

    /// <summary>
    /// Sets the splash image.
    /// </summary>
    /// <param name="image">The image to set.</param>
    public void SetImage(Image image)
    {
      // Each public method re-enters itself on the form's UI thread through Invoke, which blocks
      // the caller until the UI thread has run it.
      if (this.InvokeRequired)
        this.Invoke(new SetImageDelegate(this.SetImage), image);
      else
      {
        this.pbSplash.Image = image;
        // DoEvents repaints at once in case the UI thread is busy. It may also run other queued
        // messages, including pending Invoke calls, before this returns.
        Application.DoEvents();
      }
    }

    /// <summary>
    /// Shows the splash screen.
    /// </summary>
    public void ShowSplash()
    {
      if (this.InvokeRequired)
        this.Invoke(new ThreadStart(this.ShowSplash));
      else
        this.Show();
    }

    /// <summary>
    /// Hides the splash screen.
    /// </summary>
    public void HideSplash()
    {
      if (this.InvokeRequired)
        this.Invoke(new ThreadStart(this.HideSplash));
      else
        this.Hide();
    }

    /// <summary>
    /// Closes the splash screen.
    /// </summary>
    public void CloseSplash()
    {
      if (this.InvokeRequired)
        this.Invoke(new ThreadStart(this.CloseSplash));
      else
        this.Close();
    }

    /// <summary>
    /// Shows the following controls:
    /// 1. Product version
    /// 2. Copyright label
    /// </summary>
    public void ShowVersionInfo()
    {
      if (this.InvokeRequired)
        this.Invoke(new ThreadStart(this.ShowVersionInfo));
      else
      {
        this.lblVersion.Show();
        this.lblCopyright.Show();
      }
    }

    /// <summary>
    /// Hides the following controls:
    /// 1. Product version
    /// 2. Copyright label
    /// </summary>
    public void HideVersionInfo()
    {
      if (this.InvokeRequired)
        this.Invoke(new ThreadStart(this.HideVersionInfo));
      else
      {
        this.lblVersion.Hide();
        this.lblCopyright.Hide();
      }
    }

    /// <summary>
    /// Sets the loading message.
    /// </summary>
    /// <param name="statusMessage">The loading message.</param>
    public void SetStatusText(string statusMessage)
    {
      if (this.InvokeRequired)
      {
        this.Invoke(new Action(() => this.SetStatusText(statusMessage)));
      }
      else
      {
        this.lblStatus.Text = statusMessage;
        Application.DoEvents();
      }
    }

    /// <summary>
    /// Sets the version of the application loading.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <exception cref="System.ArgumentNullException">version</exception>
    public void SetVersion(string version)
    {
      // This is checked before marshalling, so the exception is raised on the caller's thread.
      if (string.IsNullOrWhiteSpace(version))
      {
        throw new ArgumentNullException(version);
      }

      if (this.InvokeRequired)
      {
        this.Invoke(new Action(() => this.SetVersion(version)));
      }
      else
      {
        this.lblVersion.Text = "Version " + version;
      }
    }

    /// <summary>
    /// Raises the <see cref="E:System.Windows.Forms.Form.Load" /> event.
    /// </summary>
    /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
    protected override void OnLoad(EventArgs e)
    {
      // Load runs once the window handle exists, so after this signal other threads can reach the
      // form through Invoke.
      base.OnLoad(e);

      // signal anybody waiting on the Loader to run
      this.LoadedWaitHandle.Set();
    }

    /// <summary>
    /// Handles the MouseDown event of the Control and lbl controls.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
    private void Control_MouseDown(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
      {
        if (sender is Control)
        {
          Control control = sender as Control;
          // The control must release capture first, or it keeps the mouse and the move loop does
          // not start.
          control.Capture = false;
        }

        SendMessage(Handle, WM_SYSCOMMAND, (IntPtr)(SC_MOVE | HTCAPTION), IntPtr.Zero);
      }
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing">
    /// <c>true</c> to release both managed and unmanaged resources; <c>false</c>
    /// to release only unmanaged resources.
    /// </param>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The handle is set before it is disposed, so a thread still waiting is released even when
        // the form closes before Load. Nulling it makes a second Dispose skip this block.
        if (this.LoadedWaitHandle != null)
        {
          // signal anybody waiting on the Loader to run
          this.LoadedWaitHandle.Set();
          this.LoadedWaitHandle.Dispose();
          this.LoadedWaitHandle = null;
        }

        if (this.components != null)
        {
          this.components.Dispose();
        }
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Creates and lays out the form controls.
    /// </summary>
    private void InitializeComponent()
    {
      this.lblStatus = new Label();
      this.lblVersion = new Label();
      this.lblCopyright = new Label();
      this.pbSplash = new PictureBox();
      ((ISupportInitialize)this.pbSplash).BeginInit();
      this.SuspendLayout();
      //
      // lblStatus
      //
      this.lblStatus.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.lblStatus.Location = new Point(13, 461);
      this.lblStatus.Name = "lblStatus";
      this.lblStatus.Size = new Size(1368, 25);
      this.lblStatus.TabIndex = 1;
      this.lblStatus.Text = "lblStatus";
      this.lblStatus.MouseDown += new MouseEventHandler(this.Control_MouseDown);
      //
      // lblVersion
      //
      this.lblVersion.AutoSize = true;
      this.lblVersion.Font = new Font("Segoe UI", 15F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.lblVersion.Location = new Point(385, 133);
      this.lblVersion.Name = "lblVersion";
      this.lblVersion.Size = new Size(118, 28);
      this.lblVersion.TabIndex = 2;
      this.lblVersion.Text = "Version 19.1";
      this.lblVersion.Visible = false;
      //
      // lblCopyright
      //
      this.lblCopyright.Font = new Font("Source Sans Pro", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this.lblCopyright.Location = new Point(385, 253);
      this.lblCopyright.Name = "lblCopyright";
      this.lblCopyright.Size = new Size(254, 53);
      this.lblCopyright.TabIndex = 3;
      this.lblCopyright.Text = "© Copyright 2000-2020 All rights reserved Dalrera Inc.";
      this.lblCopyright.Visible = false;
      //
      // pbSplash
      //
      this.pbSplash.Location = new Point(0, 0);
      this.pbSplash.MaximumSize = new Size(800, 451);
      this.pbSplash.MinimumSize = new Size(800, 451);
      this.pbSplash.Name = "pbSplash";
      this.pbSplash.Size = new Size(800, 451);
      this.pbSplash.TabIndex = 0;
      this.pbSplash.TabStop = false;
      this.pbSplash.MouseDown += new MouseEventHandler(this.Control_MouseDown);
      //
      // SplashScreen
      //
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(800, 491);
      this.ControlBox = false;
      this.Controls.Add(this.lblCopyright);
      this.Controls.Add(this.lblVersion);
      this.Controls.Add(this.lblStatus);
      this.Controls.Add(this.pbSplash);
      this.DoubleBuffered = true;
      this.FormBorderStyle = FormBorderStyle.None;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SplashScreen";
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "SplashScreen";
      this.TopMost = true;
      this.MouseDown += new MouseEventHandler(this.Control_MouseDown);
      ((ISupportInitialize)this.pbSplash).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
