/*
 * Pairs an adapter's controls with the targets offered by target providers. Controls can be
 * matched one at a time, in bulk, or as the children of an already matched parent. Each control
 * walks its provider's targets, starting from its MatchingIndex and fanning outward, and attaches
 * to the first free ones that it accepts. Bulk operations bracket their work in BeginUpdate and
 * EndUpdate calls on the cloned instance broker. When a playback status service is available,
 * stopping playback rematches every top-level control. Starting playback reports the adapter as
 * unmatched. Dispose drops the adapter and unsubscribes from playback events.
 */
using System.ComponentModel.Design;

namespace RaltaRix.Adapters
{
    using System;
    using System.Linq;
    using System.Diagnostics.CodeAnalysis;
    using System.Collections;
    using System.Collections.Generic;

    using RaltaRix.Adapters;
    using RaltaRix.Automation;
    using RaltaRix.Diagnostics;
    using RaltaRix.Design;
    using RaltaRix.Utils.Extensions;
    using Torrovio.Exceptions;

    using System.ComponentModel;

    [DesignerCategory("Code")]
    public class MatchingService : IMatchingService, IDisposable
    {
        private ITypeResolutionService mTypeResolutionService;
        private IClonedInstanceBroker mClonedInstanceBroker;
        private Torrovio.RaltaRix.Services.IPlaybackStatusService mPlaybackStatusService;
        private Torrovio.RaltaRix.Services.IMatchingStatusService mMatchingStatusService;

        public MatchingService(IAdapter adapter)
        {
            Adapter = adapter;
            // Both status services come from the adapter's site, and only when the adapter is a
            // component that has one. If they are missing, the fields stay null and no playback
            // handlers are attached.
            mPlaybackStatusService = (Adapter as System.ComponentModel.IComponent)?.Site?.GetService<Torrovio.RaltaRix.Services.IPlaybackStatusService>(false);
            mMatchingStatusService = (Adapter as System.ComponentModel.IComponent)?.Site?.GetService<Torrovio.RaltaRix.Services.IMatchingStatusService>(false);
            if (mPlaybackStatusService != null)
            {
                // These handlers are detached again in Dispose. Until then the playback service
                // holds a reference to this instance.
                mPlaybackStatusService.PlaybackStopped += PlaybackStatusService_OnPlaybackStopped;
                mPlaybackStatusService.PlaybackStarted += PlaybackStatusService_OnPlaybackStarted;
            }
        }

        protected ITypeResolutionService TypeResolutionService
        {
            get
            {
                // Resolved once from the adapter's site and cached. A site without the service
                // throws ServiceNotAvailableException on first use.
                if (mTypeResolutionService == null)
                {
                    mTypeResolutionService = Adapter.Site.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
                    if (mTypeResolutionService == null)
                    {
                        throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
                    }
                }

                return mTypeResolutionService;
            }
        }

        protected IClonedInstanceBroker ClonedInstanceBroker
        {
            get
            {
                // Resolved lazily and cached like the type resolution service. Every matching path
                // goes through this property, so a missing broker makes matching throw.
                if (mClonedInstanceBroker == null)
                {
                    mClonedInstanceBroker = Adapter.Site.GetService(typeof(IClonedInstanceBroker)) as IClonedInstanceBroker;
                    if (mClonedInstanceBroker == null)
                    {
                        throw new ServiceNotAvailableException(typeof(IClonedInstanceBroker));
                    }
                }

                return mClonedInstanceBroker;
            }
        }

        protected IAdapter Adapter { get; private set; }

        public virtual void Rematch(bool detach)
        {
            // When asked, every top-level control first gives up its target, and the collection is
            // locked while that happens. The controls are then matched against the adapter itself,
            // then against the alternate provider if there is one. The second pass reaches only
            // controls that can still match.
            if (detach)
            {
                lock (Adapter.Controls.SyncRoot)
                {
                    foreach (IControl control in Adapter.Controls)
                    {
                        control.Detach();
                    }
                }
            }

            MatchControls(Adapter.Controls, Adapter, false);
            if (Adapter.AlternateTargetProvider != null)
            {
                MatchControls(Adapter.Controls, Adapter.AlternateTargetProvider, false);
            }
        }

        public void Rematch(IControl control, bool executingQuery = false)
        {
            Diagnostic.TraceInfo(TraceCategory.MATCHING, Adapter, control, "Rematch Invoked");
            // The control is detached first, so its current target becomes free and can be matched
            // again, possibly by this same control.
            if (control.IsCreated)
            {
                control.Detach();
            }

            if (control.Parent != null)
            {
                // A child can only be rematched inside a matched parent. The parent's target
                // serves as the provider when it is an ITargetProvider, and otherwise the adapter
                // does. A top-level control tries the adapter and then any alternate provider.
                if (control.Parent.IsCreated)
                {
                    MatchControl(control, control.Parent.Target as ITargetProvider ?? Adapter, executingQuery);
                }
                else
                {
                    Diagnostic.TraceVerbose(TraceCategory.MATCHING, Adapter, control, "Unable to re-match control since its parent is not currently matched.");
                }
            }
            else
            {
                MatchControl(control, Adapter, executingQuery);
                if (Adapter.AlternateTargetProvider != null)
                {
                    MatchControl(control, Adapter.AlternateTargetProvider, executingQuery);
                }
            }
        }

        public virtual void RematchChildren(IControl control, bool detach, bool executingQuery = false)
        {
            Diagnostic.TraceInfo(TraceCategory.MATCHING, Adapter, control, "Rematch Children Invoked");
            ITargetProvider provider = control.Target as ITargetProvider;
            // A null target also lands here, because the "as" cast yields null.
            if (provider == null)
            {
                throw new BaseApplicationException("Control target is not an ITargetProvider.");
            }

            if (detach)
            {
                lock (control.Controls.SyncRoot)
                {
                    foreach (IControl childControl in control.Controls)
                    {
                        childControl.Detach();
                    }
                }
            }

            MatchControls(control.Controls, provider, executingQuery);
        }

        public void MatchControls(IEnumerable controls, ITargetProvider provider, bool executingQuery = false)
        {
            try
            {
                // The broker update spans the whole loop, and each MatchControl call opens and
                // closes its own update nested inside it. EndUpdate runs in finally, so it still
                // happens if a match throws.
                ClonedInstanceBroker.BeginUpdate();

                foreach (IControl control in controls)
                {
                    MatchControl(control, provider, executingQuery);
                }
            }
            finally
            {
                ClonedInstanceBroker.EndUpdate();
            }
        }

        public ITarget FindMatchingTarget(IMatchControl control, ITargetProvider provider)
        {
            // Controls handled in-process delegate the search entirely. Otherwise the first target
            // that IsMatch accepts is returned. The result is null when the provider returns no
            // collection or nothing matches. Nothing is attached here.
            IMatchInProcess processControl = control as IMatchInProcess;
            bool matchInProcess = processControl != null && Adapter.ShouldMatchInProcess(control);
            if (matchInProcess)
            {
                return processControl.FindMatchingTargetInProcess(provider);
            }

            ITarget result = null;

            ICollection targets = provider.GetTargets(control);
            if (targets != null)
            {
                lock (targets.SyncRoot)
                {
                    foreach (ITarget target in targets)
                    {
                        if (control.IsMatch(target))
                        {
                            result = target;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        public void MatchTarget(ITarget target, IEnumerable controls)
        {
            try
            {
                ClonedInstanceBroker.BeginUpdate();

                // Matching in the opposite direction: one target is offered to the controls in
                // order until one of them claims it. A disposed target returns early, and the
                // finally block still ends the update.
                lock (target.SyncRoot)
                {
                    if (target.IsDisposed)
                    {
                        return;
                    }

                    foreach (IControl control in controls)
                    {
                        // Checked before each control, because an earlier attach, or another
                        // thread before the lock, may already have claimed the target.
                        if (target.IsAttached)
                        {
                            break;
                        }

                        if (control.CanMatch && control.Attach(target))
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                ClonedInstanceBroker.EndUpdate();
            }
        }

        public bool MatchControl(IControl control, ITargetProvider provider, bool executingQuery = false)
        {
            bool matched = false;
            bool updateBegun = false;
            MatchControl matchControl = control as MatchControl;
            // Controls set to match by query are skipped unless the call comes from executing that
            // query, and the result is reported as not matched.
            if (matchControl != null && matchControl.UseKeysOrQuery == Torrovio.RaltaRix.UseKeysOrQuery.UseQuery && !executingQuery)
            {
                return matched;
            }

            try
            {
                if (control.CanMatch)
                {
                    ClonedInstanceBroker.BeginUpdate();
                    // The flag makes sure EndUpdate runs only when BeginUpdate was reached, since
                    // CanMatch may be false.
                    updateBegun = true;

                    // Diagnostic stuff
                    DateTime start = DateTime.Now;

                    IMatchInProcess processControl = control as IMatchInProcess;
                    // Check if control has a match rule to determine whether or not it can match
                    bool canMatch = true;
                    bool matchInProcess = processControl != null && Adapter.ShouldMatchInProcess(control);
                    if (matchInProcess)
                    {
                        // In-process matching returns whether the ordinary target scan should
                        // still run afterwards.
                        canMatch = processControl.MatchInProcess(provider);
                    }

                    if (canMatch)
                    {
                        ICollection targets = provider.GetTargets(control);
                        if (targets != null)
                        {
                            // Both the collection and each target are locked, so a target cannot
                            // be attached or disposed between the check and the Attach call.
                            lock (targets.SyncRoot)
                            {
                                foreach (ITarget target in IterateTargets(control, targets))
                                {
                                    lock (target.SyncRoot)
                                    {
                                        if (target.IsDisposed || target.IsAttached)
                                        {
                                            continue;
                                        }

                                        if (control.Attach(target))
                                        {
                                            matched = true;
                                            // A control may attach several targets. The scan stops
                                            // once the control reports that it can take no more.
                                            if (!control.CanMatch)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    TimeSpan diff = DateTime.Now - start;
                    string diagString = $"MatchingService.Match({control.Name},{matchInProcess})\t{diff.TotalMilliseconds}";
                }
            }
            catch (Exception ex)
            {
                // Failures are published rather than rethrown. The caller receives whatever
                // matched state had been reached, and the finally block still closes the update.
                Diagnostic.PublishException(ex);
            }
            finally
            {
                if (updateBegun)
                {
                    ClonedInstanceBroker.EndUpdate();
                }
            }

            return matched;
        }

        private void PlaybackStatusService_OnPlaybackStopped(object sender, EventArgs e)
        {
            // The controls are copied to a list first, so rematching does not iterate the live
            // control collection. Each control is rematched outside query execution.
            var controls = this.Adapter.Controls.OfType<IControl>().ToList();
            controls.ForEach((control) =>
            {
                this.Rematch(control, false);
            });
        }

        private void PlaybackStatusService_OnPlaybackStarted(object sender, EventArgs e)
        {
            // The true argument is passed through to the matching status service unchanged.
            // Nothing happens when that service is absent.
            mMatchingStatusService?.UnMatched(this.Adapter, true);
        }

        public IEnumerable<ITarget> IterateTargets(IControl control, ICollection targets)
        {
            // IList is tested first, so a collection implementing both interfaces takes the IList
            // walk. Other collections are yielded in their own order.
            if (targets is IList)
            {
                foreach (ITarget target in IterateTargets(control, targets as IList))
                {
                    yield return target;
                }
            }
            else if (targets is IIndexedCollection)
            {
                foreach (ITarget target in IterateTargets(control, targets as IIndexedCollection))
                {
                    yield return target;
                }
            }
            else
            {
                foreach (ITarget target in targets)
                {
                    yield return target;
                }
            }

            yield break;
        }

        /// <summary>
        /// Starts at the control's MatchingIndex and fans outward: start, +1, -1, +2, -2 and so on.
        /// For 5 targets and index 2, the order is 2,3,1,4,0. Once one side runs out, the rest come
        /// linearly. For index 1 the order is 1,2,0,3,4, and for index 3 it is 3,4,2,1,0. The
        /// visited indices always form a contiguous range, so each target is yielded exactly once.
        /// </summary>
        protected IEnumerable<ITarget> IterateTargets(IControl control, IList targets)
        {
            int multiplier = 1;
            int index = 0;
            int count = 0;
            int position = control is IMatchControl ? ((IMatchControl)control).MatchingIndex : 0;

            while (count < targets.Count)
            {
                // The left side is exhausted, so indices 0 through count-1 have been visited and
                // the rest are count upward. A starting index below zero yields every target in
                // ascending order.
                if (position < 0)
                {
                    for (position = count; position < targets.Count; position++)
                    {
                        yield return (ITarget)targets[position];
                    }
                    break;
                }

                // The right side is exhausted, so the last count indices have been visited and the
                // rest run downward from Count-count-1. A starting index at or beyond Count yields
                // every target in descending order.
                if (position >= targets.Count)
                {
                    for (position = targets.Count - count - 1; position >= 0; position--)
                    {
                        yield return (ITarget)targets[position];
                    }
                    break;
                }

                yield return (ITarget)targets[position];

                index++;
                count++;
                position = position + (index * multiplier);
                multiplier = multiplier * -1;
            }
        }

        protected IEnumerable<ITarget> IterateTargets(IControl control, IIndexedCollection targets)
        {
            // The same outward walk from MatchingIndex, applied to an indexed collection that is
            // not an IList.
            int multiplier = 1;
            int index = 0;
            int count = 0;
            int position = control is IMatchControl ? ((IMatchControl)control).MatchingIndex : 0;

            while (count < targets.Count)
            {
                if (position < 0)
                {
                    for (position = count; position < targets.Count; position++)
                    {
                        yield return (ITarget)targets[position];
                    }

                    break;
                }

                if (position >= targets.Count)
                {
                    for (position = targets.Count - count - 1; position >= 0; position--)
                    {
                        yield return (ITarget)targets[position];
                    }

                    break;
                }

                yield return (ITarget)targets[position];

                index++;
                count++;
                position = position + (index * multiplier);
                multiplier = multiplier * -1;
            }
        }

        public void Dispose()
        {
            // Clearing Adapter makes later calls that use it fail. Only the playback service is
            // released here.
            Adapter = null;

            if (mPlaybackStatusService != null) 
            {
                mPlaybackStatusService.PlaybackStopped -= this.PlaybackStatusService_OnPlaybackStopped;
                mPlaybackStatusService.PlaybackStarted -= this.PlaybackStatusService_OnPlaybackStarted;
                mPlaybackStatusService = null;
            }
        }
    }
}
