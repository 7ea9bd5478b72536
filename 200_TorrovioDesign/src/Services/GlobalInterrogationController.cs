using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services;

/// <summary>
/// Starts and stops the interrogation of the workspace's adapters through the interrogation service of each
/// adapter's designer, and keeps which adapters are interrogating.
/// </summary>
[Service(typeof(IGlobalInterrogationController), ServiceType.Singleton, SupportedContainers.Studio)]
public class GlobalInterrogationController : IGlobalInterrogationController
{
    private readonly IDesignerIndexService mDesignerIndexService;
    private readonly IComponentDictionaryService mComponentDictionaryService;
    private readonly IUIThreadInvoker mUIThreadInvoker;
    private readonly HashSet<ComponentIdentity> mRunning = new HashSet<ComponentIdentity>();

    public GlobalInterrogationController(IDesignerIndexService designerIndexService,
        IComponentDictionaryService componentDictionaryService, IUIThreadInvoker uiThreadInvoker)
    {
        mDesignerIndexService = designerIndexService;
        mComponentDictionaryService = componentDictionaryService;
        mUIThreadInvoker = uiThreadInvoker;
    }

    public event EventHandler<InterrogationEventArgs> InterrogationStarted;
    public event EventHandler<InterrogationEventArgs> InterrogationStopped;

    public bool IsAnyRunning
    {
        get { lock (mRunning) return mRunning.Count > 0; }
    }

    public InterrogationStartType EnsureInterrogating(ComponentIdentity adapterId, bool showInterrogationForm, out IDesignComponent adapter)
    {
        if (ComponentIdentity.IsNullOrEmpty(adapterId))
        {
            throw new ArgumentNullException(nameof(adapterId));
        }

        // An adapter whose designer is closed is opened first; the caller closes it again when done.
        bool opened = false;
        if (!mDesignerIndexService.IsDesignerOpen(adapterId.ToString()))
        {
            mUIThreadInvoker.Invoke(() => opened = mDesignerIndexService.OpenDesigner(adapterId.ToString(), false));
        }

        adapter = mComponentDictionaryService.GetDesignComponent(adapterId, true);
        var interrogationService = adapter.Site.GetService<IInterrogationService>(true);
        if (interrogationService.Interrogating)
        {
            NotifyInterrogationStarted(adapterId);
            return InterrogationStartType.AlreadyStarted;
        }

        bool started = false;
        mUIThreadInvoker.Invoke(() => started = interrogationService.StartInterrogation(showInterrogationForm, showInterrogationForm));
        if (!started)
        {
            return InterrogationStartType.StartedAndFailed;
        }

        NotifyInterrogationStarted(adapterId);
        return opened ? InterrogationStartType.OpenedAndStarted : InterrogationStartType.Started;
    }

    public void StopInterrogation(ComponentIdentity adapterId)
    {
        if (ComponentIdentity.IsNullOrEmpty(adapterId))
        {
            throw new ArgumentNullException(nameof(adapterId));
        }

        Stop(adapterId);
    }

    public bool StopAllInterrogation()
    {
        ComponentIdentity[] running;
        lock (mRunning)
        {
            running = mRunning.ToArray();
        }

        bool allStopped = true;
        foreach (var adapterId in running)
        {
            allStopped &= Stop(adapterId);
        }

        return allStopped;
    }

    public bool TryGetOrCreateControl(CreateControlArgs args, out ComponentIdentity compId, out bool compNewlyCreated)
    {
        if (args == null)
        {
            throw new ArgumentNullException(nameof(args));
        }

        var adapter = mComponentDictionaryService.GetDesignComponent(new ComponentIdentity(args.AdapterId), true);
        return adapter.Site.GetService<IInterrogationService>(true).TryGetOrCreateControl(args, out compId, out compNewlyCreated);
    }

    public void FlashHighlightControl(ComponentIdentity compId)
    {
        if (ComponentIdentity.IsNullOrEmpty(compId))
        {
            throw new ArgumentNullException(nameof(compId));
        }

        // A control's identity has its adapter as parent.
        var adapter = mComponentDictionaryService.GetDesignComponent(compId.ParentId, true);
        adapter.Site.GetService<IInterrogationService>(true).FlashHighlightControl(compId);
    }

    public void NotifyInterrogationStarted(ComponentIdentity designComponentId)
    {
        if (ComponentIdentity.IsNullOrEmpty(designComponentId) || !Add(designComponentId))
        {
            return;
        }

        InterrogationStarted?.Invoke(this, new InterrogationEventArgs(designComponentId));
    }

    public void NotifyInterrogationStopped(ComponentIdentity designComponentId)
    {
        if (ComponentIdentity.IsNullOrEmpty(designComponentId))
        {
            return;
        }

        bool removed;
        lock (mRunning)
        {
            removed = mRunning.Remove(designComponentId);
        }

        if (removed)
        {
            InterrogationStopped?.Invoke(this, new InterrogationEventArgs(designComponentId));
        }
    }

    private bool Add(ComponentIdentity adapterId)
    {
        lock (mRunning)
        {
            return mRunning.Add(adapterId);
        }
    }

    // Stops the adapter's interrogation where its designer is still open; true when it no longer interrogates.
    private bool Stop(ComponentIdentity adapterId)
    {
        if (mDesignerIndexService.IsDesignerOpen(adapterId.ToString())
            && mComponentDictionaryService.GetDesignComponent(adapterId, false)?.Site?.GetService(typeof(IInterrogationService)) is IInterrogationService interrogationService
            && interrogationService.Interrogating)
        {
            bool stopped = false;
            mUIThreadInvoker.Invoke(() => stopped = interrogationService.StopInterrogation());
            if (!stopped)
            {
                return false;
            }
        }

        NotifyInterrogationStopped(adapterId);
        return true;
    }
}
