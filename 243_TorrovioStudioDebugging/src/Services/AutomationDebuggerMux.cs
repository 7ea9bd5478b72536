/*
 * Routes every debugging command and query to whichever debugger is current: the alternate one
 * when set, otherwise the default debugger given to the constructor. Events from the current
 * debugger are re-raised with this object as sender, so listeners subscribe here once and keep
 * receiving events when the debugger is switched. Switching moves the event subscription from the
 * outgoing debugger to the incoming one, so exactly one underlying debugger feeds these events at
 * a time. Playback mode is reported whenever the current debugger is a playback debugger.
 */
using System;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Automation.Debugging;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Playback = Torrovio.Studio.Debugging.Services.Playback;

namespace Torrovio.Studio.Debugging.Services;

/// <summary>
/// Multiplexes IAutomationDebugger and IAutomationDebuggerInfoService implementations to maintain a single point of truth for automation debugging information. 
/// </summary>
[Service(typeof(IAutomationDebuggerService), ServiceType.Singleton, SupportedContainers.Design | SupportedContainers.Studio)]
[Service(typeof(IAutomationDebuggerMux), ServiceType.Singleton, SupportedContainers.Design | SupportedContainers.Studio)]
[Service(typeof(IAutomationDebuggerInfoService), ServiceType.Singleton, SupportedContainers.Design | SupportedContainers.Studio)]
public class AutomationDebuggerMux : IAutomationDebuggerMux, IAutomationDebuggerInfoService
{
    public AutomationDebuggerMux(IStandardAutomationDebugger debugger, ILogger logger, ISafeEventInvokerService safeEventInvokerService)
    {
        mDefaultDebugger = debugger;
        mLogger = logger;
        mSafeEventInvokerService = safeEventInvokerService;

        //we only need one instance of this, because it just delegates to the CurrentDebugger, which is what we're multiplexing
        mDefaultFittingEvaluator = mDefaultDebugger.GetFittingEvaluator();

        // No alternate exists yet, so the default debugger is the one whose events are forwarded
        // until SetAlternateDebugger moves the subscription.
        SubscribeToDebuggerEvents(mDefaultDebugger);
    }

    public IAutomationDebuggerService CurrentDebugger
    {
        // A null alternate means the default is current; every forwarding member below reads this
        // property, so a switch takes effect on the next call.
        get { return mAlternateDebugger ?? mDefaultDebugger; }
    }

    /// <summary>
    /// If an alternate is already set, only that one is unsubscribed, because the default was
    /// unsubscribed when the first alternate arrived. For example, setting A then B leaves the
    /// default and A unsubscribed and only B subscribed. Passing the current alternate again
    /// unsubscribes and resubscribes it, so handlers are not doubled.
    /// </summary>
    public void SetAlternateDebugger(IAutomationDebuggerService debugger)
    {
        if ( debugger == null )
        {
            throw new ArgumentNullException(nameof(debugger));
        }

        if ( mAlternateDebugger != null )
        {
            UnsubscribeFromDebuggerEvents(mAlternateDebugger);
        }
        else
        {
            UnsubscribeFromDebuggerEvents(mDefaultDebugger);
        }

        mAlternateDebugger = debugger;

        SubscribeToDebuggerEvents(debugger);
    }

    /// <summary>
    /// Returns early when no alternate is set, so repeated calls never subscribe the default
    /// debugger a second time.
    /// </summary>
    public void ClearAlternateDebugger()
    {
        if ( mAlternateDebugger == null )
        {
            return;
        }

        UnsubscribeFromDebuggerEvents(mAlternateDebugger);

        mAlternateDebugger = null;

        SubscribeToDebuggerEvents(mDefaultDebugger);
    }

    public event EventHandler Detached;

    public event EventHandler Paused;

    public event EventHandler Resumed;

    public event EventHandler Attached;

    public event EventHandler<DebugStatusEventArgs> StatusChanged;

    public event EventHandler<DebugLinkEventArgs> LinkStopped;

    public event EventHandler<DebugLinkEventArgs> LinkContinued;

    public bool IsAttached { get { return CurrentDebugger.IsAttached; } }

    public bool IsPaused { get { return CurrentDebugger.IsPaused; } }

    public LinkInfo PausedLink { get { return CurrentDebugger.PausedLink; } }

    public int PausedThreadId { get { return CurrentDebugger.PausedThreadId; } }

    public int PausedArgsHashCode { get { return CurrentDebugger.PausedArgsHashCode; } }

    public DebugStatus Status { get { return CurrentDebugger.Status; } }

    /// <summary>
    /// Decided purely by the runtime type of the current debugger, not by any state flag.
    /// </summary>
    public bool IsInPlaybackMode { get { return CurrentDebugger is Playback.IPlaybackDebugger; } }

    public void Start(bool attach)
    {
        CurrentDebugger.Start(attach);
    }

    public void Stop()
    {
        CurrentDebugger.Stop();
    }

    public void Stop(Torrovio.RaltaRix.Models.TestResult result)
    {
        CurrentDebugger.Stop(result);
    }

    public void Resume()
    {
        CurrentDebugger.Resume();
    }

    public void Step()
    {
        CurrentDebugger.Step();
    }

    public void StepInto()
    {
        CurrentDebugger.StepInto();
    }

    public void StepOut()
    {
        CurrentDebugger.StepOut();
    }

    /// <summary>
    /// When the current debugger cannot step back, the call is silently ignored rather than
    /// forwarded.
    /// </summary>
    public void StepBack()
    {
        if ( CurrentDebugger.StepBackSupported )
        {
            CurrentDebugger.StepBack();
        }
    }

    public void Pause()
    {
        CurrentDebugger.Pause();
    }

    public void Attach()
    {
        CurrentDebugger.Attach();
    }

    public void Detach()
    {
        CurrentDebugger.Detach();
    }

    public LinkInfo[] GetCallStack(int threadId)
    {
        return CurrentDebugger.GetCallStack(threadId);
    }

    public void TestAutomation(string id, bool attach)
    {
        CurrentDebugger.TestAutomation(id, attach);
    }

    public void TestAutomation(string id, bool attach, object[] paramValues, bool startApplications)
    {
        CurrentDebugger.TestAutomation(id, attach, paramValues, startApplications);
    }

    /// <summary>
    /// The default evaluator is reused from the constructor, while an alternate debugger is asked
    /// for a new evaluator on every call.
    /// </summary>
    public IFittingEvaluator GetFittingEvaluator()
    {
        if ( mAlternateDebugger == null )
        {
            return mDefaultFittingEvaluator;
        }

        return mAlternateDebugger.GetFittingEvaluator();
    }

    public void RunToLink(string automationId, int linkPartId)
    {
        CurrentDebugger.RunToLink(automationId, linkPartId);
    }

    public void RunToBlock(string automationId, string hostId)
    {
        CurrentDebugger.RunToBlock(automationId, hostId);
    }

    public bool StepBackSupported => CurrentDebugger.StepBackSupported;

    /// <summary>
    /// Clearing the alternate first resubscribes the default debugger, and the next line then
    /// removes those handlers, leaving neither debugger subscribed.
    /// </summary>
    public void Dispose()
    {
        ClearAlternateDebugger();
        UnsubscribeFromDebuggerEvents(mDefaultDebugger);
    }

    /// <summary>
    /// Each forwarding handler replaces the sender with this object and passes the original event
    /// arguments through unchanged.
    /// </summary>
    private void Debugger_StatusChanged(object sender, global::RaltaRix.Automation.Debugging.DebugStatusEventArgs e)
    {
        StatusChanged?.Invoke(this, e);
    }

    private void Debugger_Resumed(object sender, EventArgs e)
    {
        Resumed?.Invoke(this, e);
    }

    private void Debugger_Paused(object sender, EventArgs e)
    {
        Paused?.Invoke(this, e);
    }

    /// <summary>
    /// Unlike the other handlers, Detached goes through the safe invoker, so a subscriber's
    /// exception is logged under the debugging category instead of reaching the debugger that
    /// raised it; listeners receive EventArgs.Empty, not the original arguments.
    /// </summary>
    private void Debugger_Detached(object sender, EventArgs e)
    {
        mSafeEventInvokerService.Invoke(Detached, this, EventArgs.Empty, exception => mLogger.LogError<AutomationDebuggerMux>(StudioLoggerConsts.DEBUGGING, exception, "Exception while propagating Debugger Detached event:"));
    }

    private void Debugger_Attached(object sender, EventArgs e)
    {
        Attached?.Invoke(this, e);
    }

    private void Debugger_LinkStopped(object sender, DebugLinkEventArgs e)
    {
        LinkStopped?.Invoke(this, e);
    }

    private void Debugger_LinkContinued(object sender, DebugLinkEventArgs e)
    {
        LinkContinued?.Invoke(this, e);
    }

    /// <summary>
    /// These seven subscriptions must match UnsubscribeFromDebuggerEvents exactly, or a
    /// switched-out debugger would keep raising events through this object.
    /// </summary>
    private void SubscribeToDebuggerEvents(IAutomationDebugger debugger)
    {
        debugger.LinkContinued += Debugger_LinkContinued;
        debugger.LinkStopped += Debugger_LinkStopped;

        debugger.Attached += Debugger_Attached;
        debugger.Detached += Debugger_Detached;
        debugger.Paused += Debugger_Paused;
        debugger.Resumed += Debugger_Resumed;
        debugger.StatusChanged += Debugger_StatusChanged;
    }

    private void UnsubscribeFromDebuggerEvents(IAutomationDebugger debugger)
    {
        debugger.LinkContinued -= Debugger_LinkContinued;
        debugger.LinkStopped -= Debugger_LinkStopped;

        debugger.Attached -= Debugger_Attached;
        debugger.Detached -= Debugger_Detached;
        debugger.Paused -= Debugger_Paused;
        debugger.Resumed -= Debugger_Resumed;
        debugger.StatusChanged -= Debugger_StatusChanged;
    }

    /// <summary>
    /// Fixed for the object's lifetime; it becomes current again whenever the alternate is cleared.
    /// </summary>
    private readonly IStandardAutomationDebugger mDefaultDebugger;
    private readonly ILogger mLogger;
    private readonly ISafeEventInvokerService mSafeEventInvokerService;
    private readonly IFittingEvaluator mDefaultFittingEvaluator;

    /// <summary>
    /// Null when no alternate is set; the only mutable state, changed only by SetAlternateDebugger
    /// and ClearAlternateDebugger.
    /// </summary>
    private IAutomationDebuggerService mAlternateDebugger;
}
