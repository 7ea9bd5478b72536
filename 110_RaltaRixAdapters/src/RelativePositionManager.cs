/*
 * Gives each child target of a parent control target a zero-based offset among the sibling targets
 * that the parent, acting as an ITargetProvider, reports for a given control. CreateInstance
 * checks the parent once. After that, GetRelativeOffset calls RefreshRelativeOffsets to bring a
 * per-control cache up to date, then reads the child's offset and the sibling count from it. A
 * rebuild gets the siblings from the parent, groups them by runtime type full name, and orders
 * each group by a reading-order score built from the child's location and the parent's client
 * width. It then numbers all groups one after another. The cache is kept per control for the
 * manager's lifetime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Design;
using RaltaRix.ApplicationFramework;

namespace RaltaRix.Adapters
{
    /// <summary>
    /// Keeps track of children targets that exist on a control to
    /// compute the relative positions of these children targets.
    /// </summary>    
    public class RelativePositionManager
    {
        /// <summary>
        /// Prefix used to build the method names shown in trace messages.
        /// </summary>
        private const string ClassName = $"{nameof(RelativePositionManager)}";

        /// <summary>
        /// Width of this parent's ClientRectangle is used to score children, and its
        /// ITargetProvider side supplies the sibling targets; it is assigned only after
        /// IsValidParent accepted it.
        /// </summary>
        private IBasicControlTarget mParent;
        /// <summary>
        /// Cache from control to a map of child UniqueId to offset; keys are ordered by the default
        /// comparer for IControl, so controls stored here must be comparable with each other.
        /// </summary>
        private SortedDictionary<IControl, SafeDictionary<string, int>> mControlToTargetOrders =
            new SortedDictionary<IControl, SafeDictionary<string, int>>();

        /// <summary>
        /// Returned by GetRelativeOffset when the control or the child is not in the cache; Target
        /// uses the same -1 when it has no Target parent.
        /// </summary>
        public const int InvalidOffset = -1;

        /// <summary>
        /// Create a new RelativePositionManager instance.
        /// </summary>
        /// <param name="parent">The parent of a control</param>
        private RelativePositionManager(IBasicControlTarget parent)
        {
            mParent = parent;
        }

        /// <summary>
        /// Returns null instead of throwing when the parent is rejected, so callers such as
        /// Target.GetChildRelativeOffset must check the result; the cast below cannot give null
        /// because validation already confirmed the interface.
        /// </summary>
        public static RelativePositionManager CreateInstance(ITarget parent,
            IControl control)
        {
            RelativePositionManager retVal = null;
            if (RelativePositionManager.IsValidParent(parent, control))
            {
                retVal = new RelativePositionManager(parent as IBasicControlTarget);
            }
            return retVal;
        }

        /// <summary>
        /// Accepts the parent only if control and parent are non-null and the parent implements
        /// both ITargetProvider and IBasicControlTarget; each failure traces its own error and
        /// yields false, and control is checked first because the later traces read
        /// control.Adapter.
        /// </summary>
        private static bool IsValidParent(ITarget parent,
            IControl control)
        {
            string UsageMethod = $"{ClassName}.{nameof(IsValidParent)}";
            bool retVal = false;
            if (control == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, $"{UsageMethod}: Control is null");
            }
            else if (parent == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS,
                    control.Adapter,
                    control,
                    $"{UsageMethod}: Parent target is null");
            }
            else if (!(parent is ITargetProvider))
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS,
                    control.Adapter,
                    control, $"{UsageMethod}: Parent target {parent} is not an {nameof(ITargetProvider)}");
            }
            else if (!(parent is IBasicControlTarget))
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS,
                    control.Adapter,
                    control, $"{UsageMethod}: Parent target {parent} is not an {nameof(IBasicControlTarget)}");
            }
            else
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Get a child's relative offset within the parent target.
        /// 
        /// If the control is not in the internal lookup or if there are numTargets
        /// changes, we'll refresh the lookup.
        /// 
        /// To determine whether or not we need to refresh the lookup, compare numTargets
        /// against the size of the current offset array.
        /// </summary>
        /// <param name="child">The child target</param>
        /// <param name="control">The control</param>
        /// <param name="targetCount">The number of children targets that return the same
        /// controls when GetControls is called on the parent</param>
        /// <returns><see cref="InvalidOffset"/> if there is an error</returns>
        public int GetRelativeOffset(ITarget child, IControl control, out int targetCount)
        {
            string UsageMethod = $"{ClassName}.{nameof(GetRelativeOffset)}";

            // On every error path targetCount stays 0 and the result stays InvalidOffset.
            targetCount = 0;
            int retVal = InvalidOffset;
            // Refreshing before the lookup lets a control seen for the first time, or a changed
            // sibling count, show up before the child is searched; if refresh rejects its inputs
            // the cache is left alone and the checks below report the miss.
            RefreshRelativeOffsets(child, control);

            if (!mControlToTargetOrders.ContainsKey(control))
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS,
                    control.Adapter,
                    control, $"{UsageMethod}: Could not find control {control}");
            }
            else if (!mControlToTargetOrders[control].ContainsKey(child.UniqueId))
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS,
                    control.Adapter,
                    control, $"{UsageMethod}: Could not find child target {child}");
            }
            else
            {
                // Offsets are numbered across all type groups, so the value is the child's place
                // among every sibling, not only those of its own type.
                retVal = mControlToTargetOrders[control][child.UniqueId];
                // The count is the number of ids cached for this control, covering all types; e.g.
                // two buttons and one label give 3 for each of them.
                targetCount = mControlToTargetOrders[control].Count;
            }
            return retVal;
        }

        /// <summary>
        /// Rebuilds the map for this control only when needed; an existing map is cleared and
        /// refilled in place, so the object stored in mControlToTargetOrders never changes for a
        /// control.
        /// </summary>
        private void RefreshRelativeOffsets(ITarget child,
            IControl control)
        {
            string UsageMethod = $"{ClassName}.{nameof(RefreshRelativeOffsets)}";

            ICollection targetCollection;
            if (IsValidRefreshValues(child, control, out targetCollection))
            {
                SafeDictionary<string, int> targetToRelativeOffset = new SafeDictionary<string, int>();
                if (this.mControlToTargetOrders.ContainsKey(control))
                {
                    targetToRelativeOffset = mControlToTargetOrders[control];
                }
                else
                {
                    // A new empty map is stored before any build, so the control gets an entry
                    // even if the build below adds no ids.
                    mControlToTargetOrders[control] = targetToRelativeOffset;
                }
                /*Build if not already cached*/
                if ((((targetCollection.Count != targetToRelativeOffset.Count)) ||
                    (!targetToRelativeOffset.ContainsKey(child.UniqueId))))
                {
                    // Example of the trigger: the cache holds 3 ids and the provider now returns 4
                    // targets, so the counts differ and all offsets are renumbered; with equal
                    // counts and the child already present, the cached numbers are reused.
                    SortedDictionary<string, SortedDictionary<int, string>> typeToSortedPositions =
                        this.GetTypeToSortedPositions(targetCollection,
                            control);
                    targetToRelativeOffset.Clear();
                    // Offsets run consecutively over the type groups in type-name order, then by
                    // score within a group; e.g. type A at scores 10 and 230 and type B at 5 give
                    // A:0, A:1, B:2.
                    int position = 0;
                    foreach (var matchedPosition in typeToSortedPositions.Values)
                    {
                        foreach (var uniqueId in matchedPosition.Values)
                        {
                            targetToRelativeOffset[uniqueId] = position++;
                        }
                    }
                    Diagnostic.TraceVerbose(TraceCategory.ADAPTERS,
                        control.Adapter,
                        control,
                        $"{UsageMethod}: Created relative offset dictionary for {control} with {targetToRelativeOffset.Count} targets");
                }
            }
        }

        /// <summary>
        /// Checks control and child for null and asks the parent, as ITargetProvider, for the
        /// targets of this control; it returns true only when a collection came back, and
        /// targetCollection is null on every other path.
        /// </summary>
        private bool IsValidRefreshValues(ITarget child,
            IControl control,
            out ICollection targetCollection)
        {
            string UsageMethod = $"{ClassName}.{nameof(IsValidRefreshValues)}";

            targetCollection = null;
            if (control == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, $"{UsageMethod}: Control is null");
            }
            else if (child == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS,
                    control.Adapter,
                    control, $"{UsageMethod}: Child target is null");
            }
            else
            {
                /*Parent is already verified in CreateInstance*/
                ITargetProvider targetProvider = mParent as ITargetProvider;

                targetCollection = targetProvider.GetTargets(control);

                if ((targetCollection == null) || (targetCollection.Count == 0))
                {
                    Diagnostic.TraceError(TraceCategory.ADAPTERS,
                        control.Adapter,
                        control, $"{UsageMethod}: No child targets were found for {mParent} using control {control}");
                }
            }
            return ((targetCollection != null));
        }

        /// <summary>
        /// Groups the targets by runtime type full name and, within a group, keys each target's
        /// UniqueId by a unique reading-order score. Entries that are not IBasicControlTarget are
        /// traced and left out, so they never receive an offset.
        /// </summary>
        private SortedDictionary<string, SortedDictionary<int, string>> GetTypeToSortedPositions(ICollection targetCollection,
            IControl control)
        {
            string UsageMethod = $"{ClassName}.{nameof(GetTypeToSortedPositions)}";

            SortedDictionary<string, SortedDictionary<int, string>> typeToSortedPositions =
                new SortedDictionary<string, SortedDictionary<int, string>>();
            SortedDictionary<int, string> sortedPositions;

            Rectangle parentRectangle = mParent.ClientRectangle;
            // Score is X plus Y times this width, so a lower row sorts before any X within the
            // width; e.g. width 100 gives (99, 1) a score of 199 and (30, 2) a score of 230, while
            // a width of 0 leaves only X.
            int parentWidth = mParent.ClientRectangle.Width;
            foreach (ITarget targetBase in targetCollection)
            {
                IBasicControlTarget basicControlTarget = targetBase as IBasicControlTarget;
                /*Controls matched should all be of type IBasicControlTarget*/
                if (basicControlTarget == null)
                {
                    Diagnostic.TraceError(TraceCategory.ADAPTERS, control.Adapter,
                            control, $"{UsageMethod}: Target {targetBase} is not of type {nameof(IBasicControlTarget)}. {nameof(RelativePositionOrderMatchRule)}" + " may not be applicable for this control.");
                }
                else
                {
                    // Grouping by concrete type keeps the offsets of one type contiguous, so
                    // siblings of different types never interleave.
                    string typeName = basicControlTarget.GetType().FullName;

                    if (typeToSortedPositions.ContainsKey(typeName))
                    {
                        sortedPositions = typeToSortedPositions[typeName];
                    }
                    else
                    {
                        sortedPositions = new SortedDictionary<int, string>();
                        typeToSortedPositions[typeName] = sortedPositions;
                    }

                    Point location = basicControlTarget.Location;
                    // Two same-type targets at the same location would share a score, so
                    // FindAvailablePosition moves the later one to the next free key.
                    int initialPos = location.X + (location.Y * parentWidth);
                    /*Find a position where ChildTarget can be placed on SortedDictionary*/
                    int position =
                        this.FindAvailablePosition(initialPos,
                                sortedPositions,
                                control);
                    if (sortedPositions.ContainsKey(position))
                    {
                        Diagnostic.TraceError(TraceCategory.ADAPTERS,
                            control.Adapter,
                            control, $"{UsageMethod}: Overwriting relative position {position} on {sortedPositions[position]} with {basicControlTarget} type {typeName}");
                    }
                    // The UniqueId is stored as the value, so walking the sorted keys gives the
                    // order that RefreshRelativeOffsets numbers.
                    sortedPositions[position] = basicControlTarget.UniqueId;
                }
            }
            return typeToSortedPositions;
        }

        /// <summary>
        /// Probes upward one step at a time from the score until a free key is found; e.g. with 230
        /// taken it returns 231, and with 231 also taken it returns 232.
        /// </summary>
        private int FindAvailablePosition(int initialPosition,
            SortedDictionary<int, string> sortedPositions,
            IControl control)
        {
            string UsageMethod = $"{ClassName}.{nameof(FindAvailablePosition)}";

            int position = initialPosition;
            while (sortedPositions.ContainsKey(position))
            {
                position++;
            }
            // Only moved positions are traced, at verbose level.
            if (position != initialPosition)
            {
                Diagnostic.TraceVerbose(TraceCategory.ADAPTERS,
                    control.Adapter,
                    control,
                    $"{UsageMethod}: Using {position} instead of initial position {initialPosition}");
            }
            return position;
        }

    }
}
