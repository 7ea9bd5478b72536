/*
 * Keeps the Studio's in-memory list of breakpoints, each identified by an automation id and a link
 * part id, and saves the whole list through IBreakpointLoader after every change. The list is
 * loaded lazily by VerifyLoad on first use, or when a workspace opens. During that load, entries
 * whose linked components no longer exist are dropped, and stored component names are refreshed.
 * Public methods validate the id, ensure the load, take mLock, and change entries only through the
 * Internal helpers, which raise the per-breakpoint events. Closing the workspace clears the list
 * and resets the loaded flag, so the next call reloads.
 */
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Debugging;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Torrovio.Studio.Debugging.Services
{
    /// <summary>
    /// Singleton, so one breakpoint list and one set of workspace subscriptions are shared by the
    /// whole Studio container.
    /// </summary>
    [Service(typeof(IBreakpointService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class BreakpointService : IBreakpointService
    {
        public event BreakpointEventHandler BreakpointAdded;

        public event BreakpointEventHandler BreakpointRemoved;

        public event BreakpointEventHandler BreakpointEnabled;

        public event BreakpointEventHandler BreakpointDisabled;

        public event EventHandler BreakpointsAdded;

        public event EventHandler BreakpointsRemoved;

        private readonly IBreakpointLoader mBreakpointLoader;

        private readonly IComponentDictionaryService mComponentDictionaryService;

        private readonly IComponentInfoService mComponentInfoService;

        private readonly IWorkspaceIndexService mWorkspaceIndexService;

        /// <summary>
        /// False until VerifyLoad has filled mBreakpoints; the workspace Closed handler sets it
        /// back to false so the next workspace reloads from its own file.
        /// </summary>
        private bool mLoaded;

        /// <summary>
        /// AddBreakpoint and ToggleBreakpoint both look up the (AutomationId, LinkPartId) pair
        /// before adding, so adds through this service never create a second entry for the same
        /// pair.
        /// </summary>
        private readonly List<BreakpointInfo> mBreakpoints = new List<BreakpointInfo>(10);

        /// <summary>
        /// Guards mBreakpoints; a C# lock is re-entrant on the same thread, so public methods that
        /// call each other while holding it do not deadlock.
        /// </summary>
        private readonly object mLock = new object();

        public BreakpointService(IBreakpointLoader breakpointLoader, IComponentDictionaryService componentDictionaryService, IComponentInfoService componentInfoService, IWorkspaceIndexService workspaceIndexService)
        {
            mBreakpointLoader = breakpointLoader;
            mComponentDictionaryService = componentDictionaryService;
            mComponentInfoService = componentInfoService;
            mWorkspaceIndexService = workspaceIndexService;
            mWorkspaceIndexService.Opened += WorkspaceIndexService_Opened;
            mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
        }

        /// <summary>
        /// Adding an existing pair does nothing and skips the save. Adding a new pair throws
        /// ApplicationException if the automation is unknown, its designer is closed, or the link
        /// is missing.
        /// </summary>
        public void AddBreakpoint(ComponentIdentity automationId, int linkPartId, bool enabled)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException("automationId");
            }
            VerifyLoad();
            lock (mLock)
            {
                // GetBreakpoint repeats the id check and VerifyLoad and takes mLock again, which
                // is harmless because the lock is re-entrant.
                if (GetBreakpoint(automationId, linkPartId) == null)
                {
                    InternalAddBreakpoint(automationId, enabled, linkPartId);
                    mBreakpointLoader.Save(mBreakpoints);
                }
            }
        }

        public void RemoveBreakpoint(ComponentIdentity automationId, int linkPartId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException("automationId");
            }
            VerifyLoad();
            lock (mLock)
            {
                BreakpointInfo breakpoint = GetBreakpoint(automationId, linkPartId);
                if (breakpoint != null)
                {
                    InternalRemoveBreakpoint(breakpoint);
                    mBreakpointLoader.Save(mBreakpoints);
                }
            }
        }

        /// <summary>
        /// Removes every breakpoint on one automation, whatever its link part id, and saves only
        /// when at least one was removed.
        /// </summary>
        public void RemoveBreakpoints(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException("automationId");
            }
            VerifyLoad();
            lock (mLock)
            {
                IEnumerable<BreakpointInfo> breakpoints = GetBreakpoints(automationId);
                // The count is taken before the loop because the query is lazy; evaluated after
                // the removals, it would find nothing and the save would be skipped.
                bool hasBreakpoints = breakpoints.Count() > 0;
                // ToList copies the matches first, since removing from mBreakpoints while
                // enumerating the lazy query over it would throw.
                foreach (BreakpointInfo item in breakpoints.ToList())
                {
                    InternalRemoveBreakpoint(item);
                }
                if (hasBreakpoints)
                {
                    mBreakpointLoader.Save(mBreakpoints);
                }
            }
        }

        public void EnableBreakpoint(ComponentIdentity automationId, int linkPartId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException("automationId");
            }
            VerifyLoad();
            lock (mLock)
            {
                BreakpointInfo breakpoint = GetBreakpoint(automationId, linkPartId);
                if (breakpoint != null)
                {
                    InternalEnableBreakpoint(breakpoint);
                    mBreakpointLoader.Save(mBreakpoints);
                }
            }
        }

        public void DisableBreakpoint(ComponentIdentity automationId, int linkPartId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException("automationId");
            }
            VerifyLoad();
            lock (mLock)
            {
                BreakpointInfo breakpoint = GetBreakpoint(automationId, linkPartId);
                if (breakpoint != null)
                {
                    InternalDisableBreakpoint(breakpoint);
                    mBreakpointLoader.Save(mBreakpoints);
                }
            }
        }

        /// <summary>
        /// A toggle adds an enabled breakpoint when none exists and removes it otherwise. It never
        /// just disables one, and it always saves.
        /// </summary>
        public void ToggleBreakpoint(ComponentIdentity automationId, int linkPartId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException("automationId");
            }
            VerifyLoad();
            lock (mLock)
            {
                // InternalGetBreakpoint is used directly because the lock is already held and the
                // id was checked above.
                BreakpointInfo breakpoint = InternalGetBreakpoint(automationId, linkPartId);
                if (breakpoint == null)
                {
                    InternalAddBreakpoint(automationId, enabled: true, linkPartId);
                }
                else
                {
                    InternalRemoveBreakpoint(breakpoint);
                }
                mBreakpointLoader.Save(mBreakpoints);
            }
        }

        /// <summary>
        /// Every breakpoint gets a BreakpointEnabled event, including ones already enabled, and the
        /// list is saved even when it is empty.
        /// </summary>
        public void EnableAllBreakpoints()
        {
            VerifyLoad();
            lock (mLock)
            {
                foreach (BreakpointInfo mBreakpoint in mBreakpoints)
                {
                    InternalEnableBreakpoint(mBreakpoint);
                }
                mBreakpointLoader.Save(mBreakpoints);
            }
        }

        public void DisableAllBreakpoints()
        {
            VerifyLoad();
            lock (mLock)
            {
                foreach (BreakpointInfo mBreakpoint in mBreakpoints)
                {
                    InternalDisableBreakpoint(mBreakpoint);
                }
                mBreakpointLoader.Save(mBreakpoints);
            }
        }

        public void RemoveAllBreakpoints()
        {
            VerifyLoad();
            lock (mLock)
            {
                // Iterates a copy because InternalRemoveBreakpoint removes from mBreakpoints, so
                // each removal still raises its own BreakpointRemoved event.
                foreach (BreakpointInfo item in mBreakpoints.ToList())
                {
                    InternalRemoveBreakpoint(item);
                }
                mBreakpointLoader.Save(mBreakpoints);
            }
        }

        /// <summary>
        /// Counts what is in memory without calling VerifyLoad, so before the first load or after a
        /// workspace closes it returns 0.
        /// </summary>
        public int GetBreakpointCount()
        {
            lock (mLock)
            {
                return mBreakpoints.Count;
            }
        }

        public IEnumerable<BreakpointInfo> GetBreakpoints(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException("automationId");
            }
            VerifyLoad();
            lock (mLock)
            {
                // The query runs only when the caller enumerates it, so it reflects the list at
                // that moment rather than when this method returned.
                return from b in mBreakpoints
                       where b.AutomationId == automationId
                       select b;
            }
        }

        public ICollection<BreakpointInfo> GetAllBreakpoints()
        {
            VerifyLoad();
            lock (mLock)
            {
                // Returns the live list itself, so the caller sees later additions and removals.
                return mBreakpoints;
            }
        }

        public BreakpointInfo GetBreakpoint(ComponentIdentity automationId, int linkPartId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException("automationId");
            }
            VerifyLoad();
            lock (mLock)
            {
                return InternalGetBreakpoint(automationId, linkPartId);
            }
        }

        /// <summary>
        /// Writes the in-memory list as it stands; no VerifyLoad is done first.
        /// </summary>
        public void Save()
        {
            mBreakpointLoader.Save(mBreakpoints);
        }

        /// <summary>
        /// Double-checked load: the unlocked test is the fast path, and the test inside the lock
        /// stops a second thread from reloading after the first one finished.
        /// </summary>
        private void VerifyLoad()
        {
            if (mLoaded)
            {
                return;
            }
            lock (mLock)
            {
                if (mLoaded)
                {
                    return;
                }
                mBreakpoints.Clear();
                mBreakpoints.AddRange(mBreakpointLoader.Load());
                // Set before the pruning loop, so a BreakpointRemoved handler that calls back into
                // this service on the same thread sees the list as loaded. Without it, VerifyLoad
                // would run again inside the lock and clear and refill the list mid-loop.
                mLoaded = true;
                bool changed = false;
                // Runs backwards so removing entry index does not shift the entries still to be
                // visited.
                for (int index = mBreakpoints.Count - 1; index >= 0; index--)
                {
                    BreakpointInfo breakpointInfo = mBreakpoints[index];
                    bool noFromComponent = ComponentIdentity.IsNullOrEmpty(breakpointInfo.FromComponentId);
                    bool noToComponent = ComponentIdentity.IsNullOrEmpty(breakpointInfo.ToComponentId);
                    // A breakpoint is dropped when either end names a component id that the
                    // component dictionary no longer holds; an empty id on an end is not checked.
                    if ((!noFromComponent && !mComponentDictionaryService.TryGet(breakpointInfo.FromComponentId, out var _)) || (!noToComponent && !mComponentDictionaryService.TryGet(breakpointInfo.ToComponentId, out var _)))
                    {
                        InternalRemoveBreakpoint(breakpointInfo);
                        changed = true;
                    }
                    else
                    {
                        // With no component ids at either end there is nothing to validate or
                        // rename, so the entry is kept unchanged.
                        if (noFromComponent && noToComponent)
                        {
                            continue;
                        }
                        // Only non-empty stored names are refreshed. An empty name means the
                        // component's DebuggerShowComponentName attribute hid it when the
                        // breakpoint was added, and it stays hidden.
                        if (!noFromComponent && !string.IsNullOrEmpty(breakpointInfo.FromComponentName))
                        {
                            string fromComponentName = mComponentInfoService.GetName(breakpointInfo.FromComponentId);
                            // For example, a stored FromComponentName of Timer1 on a component now
                            // named Timer2 is overwritten and marks the list as changed.
                            if (breakpointInfo.FromComponentName != fromComponentName)
                            {
                                breakpointInfo.FromComponentName = fromComponentName;
                                changed = true;
                            }
                        }
                        if (!noToComponent && !string.IsNullOrEmpty(breakpointInfo.ToComponentName))
                        {
                            string toComponentName = mComponentInfoService.GetName(breakpointInfo.ToComponentId);
                            if (breakpointInfo.ToComponentName != toComponentName)
                            {
                                breakpointInfo.ToComponentName = toComponentName;
                                changed = true;
                            }
                        }
                    }
                }
                // All prunes and renames are written in one save, and nothing is written when the
                // stored file already matched.
                if (changed)
                {
                    mBreakpointLoader.Save(mBreakpoints);
                }
            }
        }

        /// <summary>
        /// Matches on both keys; callers must already hold mLock. Returns null when the pair is
        /// absent.
        /// </summary>
        private BreakpointInfo? InternalGetBreakpoint(ComponentIdentity automationId, int linkPartId)
        {
            return mBreakpoints.FirstOrDefault((b) => b.AutomationId == automationId && b.LinkPartId == linkPartId);
        }

        /// <summary>
        /// The automation's designer must be open, because the link details are read from it. The
        /// new entry copies block ids, host instance ids, display names and component names from
        /// both ends of that link.
        /// </summary>
        private void InternalAddBreakpoint(ComponentIdentity automationId, bool enabled, int linkPartId)
        {
            if (!mComponentDictionaryService.TryGet(automationId, out var component))
            {
                throw new ApplicationException($"Automation with id: {automationId} does not exist");
            }
            IAutomationDesigner? automationDesigner = component.Site?.GetService<IAutomationDesigner>(false);
            if (automationDesigner == null)
            {
                throw new ApplicationException($"Error - Cannot toggle breakpoint for the closed automation '{automationId}'");
            }
            IAutomationLink link = automationDesigner.GetLink(linkPartId);
            if (link == null)
            {
                throw new ApplicationException($"Link with id: {linkPartId} cannot be null");
            }
            BreakpointInfo breakpointInfo = new BreakpointInfo
            {
                AutomationId = automationId,
                LinkPartId = linkPartId,
                Enabled = enabled,
                IsExecutionLink = link.IsExecutionLink,
                FromBlockId = link.FromBlock.ConnectableUniqueId,
                ToBlockId = link.ToBlock.ConnectableUniqueId,
                FromComponentId = link.FromBlock.ConnectableHost.InstanceUniqueId,
                ToComponentId = link.ToBlock.ConnectableHost.InstanceUniqueId,
                FromBlockName = ((BaseConnectable)link.FromBlock.ConnectableHost).DisplayName,
                ToBlockName = ((BaseConnectable)link.ToBlock.ConnectableHost).DisplayName,
                FromComponentName = link.FromBlock.ConnectableHost.ComponentName,
                ToComponentName = link.ToBlock.ConnectableHost.ComponentName
            };
            // InstanceType may be null, giving no attribute; then the component names copied above
            // are kept.
            DebuggerShowComponentNameAttribute fromNameAttribute = link.FromBlock.ConnectableHost.InstanceType?.GetCustomAttribute<DebuggerShowComponentNameAttribute>();
            DebuggerShowComponentNameAttribute toNameAttribute = link.ToBlock.ConnectableHost.InstanceType?.GetCustomAttribute<DebuggerShowComponentNameAttribute>();
            // ShowComponentName false blanks the name, which VerifyLoad later treats as "do not
            // refresh".
            if (fromNameAttribute != null && !fromNameAttribute.ShowComponentName)
            {
                breakpointInfo.FromComponentName = string.Empty;
            }
            if (toNameAttribute != null && !toNameAttribute.ShowComponentName)
            {
                breakpointInfo.ToComponentName = string.Empty;
            }
            // The entry is added before the event is raised, so handlers already find it in the
            // list; this runs inside the caller's lock.
            mBreakpoints.Add(breakpointInfo);
            this.BreakpointAdded?.Invoke(this, new BreakpointEventArgs(breakpointInfo));
        }

        private void InternalRemoveBreakpoint(BreakpointInfo breakpoint)
        {
            mBreakpoints.Remove(breakpoint);
            this.BreakpointRemoved?.Invoke(this, new BreakpointEventArgs(breakpoint));
        }

        private void InternalDisableBreakpoint(BreakpointInfo breakpoint)
        {
            // The event is raised even if the breakpoint was already disabled.
            breakpoint.Enabled = false;
            this.BreakpointDisabled?.Invoke(this, new BreakpointEventArgs(breakpoint));
        }

        private void InternalEnableBreakpoint(BreakpointInfo breakpoint)
        {
            breakpoint.Enabled = true;
            this.BreakpointEnabled?.Invoke(this, new BreakpointEventArgs(breakpoint));
        }

        /// <summary>
        /// Opening a workspace forces the load and pruning, then raises one bulk BreakpointsAdded
        /// instead of a per-breakpoint event.
        /// </summary>
        private void WorkspaceIndexService_Opened(object? sender, WorkspaceOpenedEventArgs e)
        {
            VerifyLoad();
            this.BreakpointsAdded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The list is cleared and BreakpointsRemoved raised before mLoaded is reset, so the next
        /// public call loads the new workspace's file.
        /// </summary>
        private void WorkspaceIndexService_Closed(object? sender, EventArgs e)
        {
            mBreakpoints.Clear();
            this.BreakpointsRemoved?.Invoke(this, EventArgs.Empty);
            mLoaded = false;
        }
    }
}
