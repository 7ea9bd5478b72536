/*
 * Runs a windowed host process that exposes a WinHLLAPI remoting object to a parent client process
 * and raises a shutdown event once that client lets go of its mutex. Main and Run check the
 * command line and run the form. Loading the form starts the remoting server, registers the
 * object, signals the client through a named event, and starts a background thread that waits on
 * the client's mutex. Registered WinHLLAPI window messages and timer ticks are passed to
 * subscribers through events, and log text is appended to a rich text box on the UI thread.
 * Closing the form stops the timer and closes and disposes the remoting server and container.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using Torrovio.Shared.DependencyInjection;
using Torrovio.Shared.Remoting;
using Torrovio.Shared.Remoting.Channels.CrossProcess;
using Torrovio.Shared.Remoting.Server;
using Torrovio.Shared.Remoting.Services;
using Torrovio.Updater.TypeManagement;
using System.IO;

namespace RaltaRix.Adapters.Text.Host.WinHLLAPIHost;

/// <summary>
/// Implements WinHLLAPIHost, which listens for remote commands from the client adapter for interacting
/// with a WinHLLAPI host.  This class presents a Remoting interface to the client which allows interaction
/// with WinHLLAPI sessions.
/// </summary>
public class MonitorForm : Form
{
  /// <summary>
  /// Same shape as LogMessage, so LogMessage can re-invoke itself through it on the UI thread.
  /// </summary>
  private delegate void LogDelegate(string logText, bool newLine);

  public delegate void LogMessageDelegate(string message);

  /// <summary>
  /// Raised from the client-alive background thread, not the UI thread, after the client's mutex
  /// wait ends and no shutdown is under way.
  /// </summary>
  public event System.Windows.Forms.MethodInvoker ClientShutdownEvent;

  public event LogMessageDelegate LogMessageEvent;

  /// <summary>
  /// Raised from WndProc with the message's WParam for each registered WinHLLAPI async message
  /// while not shutting down.
  /// </summary>
  public event WinHllapi.WinHLLAPIAsyncNotificationDelegate WinHLLAPIAsyncNotification;

  /// <summary>
  /// Raised on each tick of the two-second monitor timer.
  /// </summary>
  public event EventHandler UpdatePresentationSpace;

  /// <summary>
  /// Checked before forwarding async notifications and before raising ClientShutdownEvent; while it
  /// is true, neither is raised.
  /// </summary>
  internal static bool shuttingDown = false;

  internal static MonitorForm mMonitorForm;

  internal static string mLogPath;

  /// <summary>
  /// Name of the named Win32 event that is set once the remoting object is registered.
  /// </summary>
  private string isReadyEventName;
  private IContainer components = null;

  /// <summary>
  /// Stays 0 unless InitializeForm enables extended functions; RegisterWindowMessage returns the
  /// same id for the same string in every process, so WinHLLAPI and this window agree on it.
  /// </summary>
  private int mWinHllapiAsyncMsg = 0; // Async registered message

  private System.Windows.Forms.Timer tmrMonitor;
  private bool mUseExtendedFunctions;
  private RichTextBox rtMessages;
  private CheckBox chkLogMessages;

  private WinHllapiRemotingObject mRemotingObject;
  private DIContainer mDIContainer;

  private IRemotingServer mRemotingServer;
  /// <summary>
  /// The alive thread acquires this named mutex only after its current owner releases or abandons
  /// it.
  /// </summary>
  private readonly string mClientMutexName;

  private Mutex mClientMutex = null;
  private Thread mClientAliveThread = null;
  private readonly string mNativeSearchPath;

  public MonitorForm(string isReadyEventName, string mutexName, string nativeSearchPath)
  {
    this.isReadyEventName = isReadyEventName;
    mClientMutexName = mutexName;
    mNativeSearchPath = nativeSearchPath;
    InitializeComponent();
  }

  /// <summary>
  /// Must run before async messages can be recognised, because their message id is registered here.
  /// </summary>
  public void InitializeForm(bool useExtendedFunctions)
  {
    mUseExtendedFunctions = useExtendedFunctions;
    Application.ThreadException += OnThreadException;

    if (mUseExtendedFunctions)
    {
      mWinHllapiAsyncMsg = User.RegisterWindowMessage("WinHLLAPIAsync");
    }
  }

  public void LogMessage(string logText, bool forced = false)
  {
    // Forced messages are always shown; others are shown only when the Log messages box is
    // checked.
    if (forced || chkLogMessages.Checked)
    {
      // Invoke blocks this thread until the UI thread has appended the text, and passes forced
      // along so the recursive call applies the same filter.
      if (InvokeRequired)
      {
        // Marshal to the UI thread

        Invoke(new LogDelegate(LogMessage), [logText, forced]);
      }
      else
      {
        rtMessages.AppendText($"[{DateTime.Now}]: {logText}\r\n");
      }
    }
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing && components is not null)
    {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  protected override void WndProc(ref Message m)
  {
    if (m.Msg == mWinHllapiAsyncMsg)
    {
      // WinHLLAPI asynchronous notification

      if (!shuttingDown)
      {
        // WriteLogMessage raises LogMessageEvent and returns the text, which is then shown only if
        // logging is checked.
        LogMessage(WriteLogMessage($"Async notification {m.WParam} received from WinHllapi"));

        if (WinHLLAPIAsyncNotification is not null)
        {
          WinHLLAPIAsyncNotification.Invoke(m.WParam);
        }
      }
    }
    else
    {
      base.WndProc(ref m);
    }
  }

  private void tmrMonitor_Tick(object sender, EventArgs e)
  {
    if (UpdatePresentationSpace is not null)
    {
      UpdatePresentationSpace.Invoke(this, EventArgs.Empty);
    }
  }

  private void OnThreadException(object sender, ThreadExceptionEventArgs e)
  {
    LogMessage($"Unhandled exception caught: {e.Exception.Message}\r\n\r\nStack trace:\r\n{e.Exception.StackTrace}", true);
  }

  private void StartRemoting()
  {
    try
    {
      mMonitorForm = this;
      LogMessage("Starting server-side remoting", true);

      // create remoting server

      mDIContainer = new DIContainer();

      // Core services must be registered and dependencies resolved before the registration,
      // factory and configuration services below are fetched.
      mDIContainer.RegisterCoreServices();

      mDIContainer.ResolveDependencies();

      IRemotingRegistrationService registrationService = mDIContainer.GetInstance<IRemotingRegistrationService>();
      registrationService.RegisterServices(mDIContainer);

      IRemotingServerFactory serverFactory = mDIContainer.GetInstance<IRemotingServerFactory>();

      // The process id makes the port name unique per host, e.g. WinHllapiRemotingObject_4120 for
      // process 4120.
      string serverPortName = $"WinHllapiRemotingObject_{Process.GetCurrentProcess().Id}";

      mRemotingServer = serverFactory.CreateServer<CrossProcessServerChannel>(serverPortName, mDIContainer);

      IRemotingConfigurationService config = mDIContainer.GetInstance<IRemotingConfigurationService>();

      // don't close the connection immediately, let the client shut down the remoting after it
      // gets the final shutdown message

      config.ServerCloseTimeout = 5000;
      config.CompressionEnabled = true;

      // The server opens first, the object is registered next, and only after both is the ready
      // event set.
      mRemotingServer.Open();

      mRemotingObject = new WinHllapiRemotingObject();
      mRemotingServer.RegisterObject("WinHllapiHostRemoteObject", mRemotingObject);

      // setting the event lets the parent process (the .NET adapter) know that remoting 
      // is ready and that it should try to access it

      LogMessage("Remoting started.  Setting named event so client can continue...", true);

      using (Win32Event readyEvent = new())
      {
        readyEvent.Open(isReadyEventName);
        readyEvent.Set();
      }

      LogMessage("Named event set", true);

      // Create client-alive thread

      mClientAliveThread = new Thread(ClientAliveThreadProc);
      // A background thread does not keep the process alive once the message loop ends.
      mClientAliveThread.IsBackground = true;
      mClientAliveThread.Name = "ClientAliveThread";
      mClientAliveThread.Start();
    }
    catch (Exception e)
    {
      // On failure the ready event is not set and the alive thread is not started.
      LogMessage("** Exception starting remoting: " + e.Message, true);
      LogMessage(e.StackTrace, true);
    }
  }

  private void MonitorForm_Load(object sender, EventArgs e)
  {
    StartRemoting();
  }

  private void MonitorForm_Closing(object sender, CancelEventArgs e)
  {
    // Stopping the timer first keeps ticks from raising UpdatePresentationSpace during teardown.
    tmrMonitor.Stop();

    try
    {
      if (mRemotingServer != null)
      {
        // The server is closed, then disposed, then cleared, so a later Closing skips it.
        mRemotingServer.Close();
        ((IDisposable)mRemotingServer).Dispose();
        mRemotingServer = null;
      }

      if (mDIContainer != null)
      {
        mDIContainer.Dispose();
        mDIContainer = null;
      }
    }
    catch (Exception ex)
    {
      LogMessage("** Exception stopping remoting: " + ex.Message, true);
      LogMessage(ex.StackTrace, true);
    }
  }

  private void ClientAliveThreadProc(object data)
  {
    Thread.Sleep(200);

    LogMessage(WriteLogMessage($"Starting monitoring for shutdown using mutex"), true);

    string logBuilder = string.Empty;

    try
    {
      // Throws WaitHandleCannotBeOpenedException if no mutex of that name exists; the thread then
      // goes straight on to the shutdown step.
      mClientMutex = Mutex.OpenExisting(mClientMutexName);

      const int DELAY_TIME = 500;

      // Polls in 500 ms slices until the owner releases the mutex; if the owner exits still
      // holding it, WaitOne throws AbandonedMutexException, which the general catch logs.
      do
      {
      }
      while (!mClientMutex.WaitOne(DELAY_TIME, false));

      logBuilder += WriteLogMessage($"Successfully acquired mutex at {DateTime.Now:hh:mm:ss.fff}");
      logBuilder += Environment.NewLine;
    }
    catch (WaitHandleCannotBeOpenedException)
    {
      logBuilder += WriteLogMessage($"Exception Opening mutex at {DateTime.Now}");
    }
    catch (Exception ex)
    {
      logBuilder += WriteLogMessage($"Exception acquiring mutex at {DateTime.Now}");
      logBuilder += Environment.NewLine;

      logBuilder += WriteLogMessage($"  ->{ex.Message}");
    }

    // All collected lines go out in one forced call, shown even when logging is unchecked.
    LogMessage(logBuilder, true);

    try
    {
      // Failures here are ignored, e.g. when the mutex was never opened and mClientMutex is still
      // null.
      mClientMutex.ReleaseMutex();
    }
    catch (Exception)
    {
    }

    // tell parent process to shut down

    if (!shuttingDown && ClientShutdownEvent is not null)
    {
      Thread.Sleep(500);

      ClientShutdownEvent.Invoke();
    }
  }

  /// <summary>
  /// Returns its input so callers can raise LogMessageEvent and pass the same text to LogMessage in
  /// one expression.
  /// </summary>
  private string WriteLogMessage(string message)
  {
    if (LogMessageEvent is not null)
    {
      LogMessageEvent.Invoke(message);
    }

    return message;
  }

  #region Windows Form Designer generated code

  private void InitializeComponent()
  {
    this.components = new Container();
    this.tmrMonitor = new System.Windows.Forms.Timer(this.components);
    this.rtMessages = new System.Windows.Forms.RichTextBox();
    this.chkLogMessages = new System.Windows.Forms.CheckBox();
    this.SuspendLayout();
    // 
    // tmrMonitor
    // 
    this.tmrMonitor.Interval = 2000;
    this.tmrMonitor.Tick += new System.EventHandler(this.tmrMonitor_Tick);
    // 
    // rtMessages
    // 
    this.rtMessages.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
    this.rtMessages.Location = new System.Drawing.Point(16, 40);
    this.rtMessages.Name = "rtMessages";
    this.rtMessages.Size = new System.Drawing.Size(568, 208);
    this.rtMessages.TabIndex = 0;
    this.rtMessages.Text = "";
    // 
    // chkLogMessages
    // 
    this.chkLogMessages.Location = new System.Drawing.Point(16, 8);
    this.chkLogMessages.Name = "chkLogMessages";
    this.chkLogMessages.TabIndex = 4;
    this.chkLogMessages.Text = "Log messages";
    // 
    // MonitorForm
    // 
    this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
    this.ClientSize = new System.Drawing.Size(600, 262);
    this.Controls.Add(this.chkLogMessages);
    this.Controls.Add(this.rtMessages);
    this.Name = "MonitorForm";
    this.Text = "WinHllapi Host";
    this.Closing += new System.ComponentModel.CancelEventHandler(this.MonitorForm_Closing);
    this.Load += new System.EventHandler(this.MonitorForm_Load);
    this.ResumeLayout(false);

  }

  #endregion

  [MTAThread]
  static void Main(string[] args)
  {
    // The /resolver switch, matched in any case, pauses on a message box so a debugger can attach
    // before the resolver is created.
    if (args is not null && args.Contains("/resolver", StringComparer.OrdinalIgnoreCase))
    {
      MessageBox.Show("Waiting for debugger to attach...", "Assembly Resolver", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    // The resolver stays in place for the whole message loop and is disposed after Run returns.
    using (new ProductAssemblyResolver("Runtime3", "NativeFoundation"))
    {
      Run(args);
    }
  }

  /// <summary>
  /// Keeping Run out of line means it is compiled, and the assemblies its types need are loaded,
  /// only when it is called inside Main's resolver block.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  static void Run(string[] args)
  {
    // Needs event name, mutex name and native search path; with fewer, e.g. two arguments, a
    // message box is shown and the process exits.
    if (args.Length < 3)
    {
      string fileName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);

      MessageBox.Show("Invalid number of command line arguments passed to " + fileName + ".  Minimum arguments are event name, mutex name, and native search path");

      return;
    }

    // A fourth argument sets the log path; with five or more arguments it is not read.
    if (args.Length == 4)
    {
      mLogPath = args[3];
    }

    // Blocks until the form closes.
    Application.Run(new MonitorForm(args[0], args[1], args[2]));
  }
}
