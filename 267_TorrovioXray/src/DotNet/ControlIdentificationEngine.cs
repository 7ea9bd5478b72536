/*
 * Keeps the shared, process-wide state that ties live UI controls to ghosts and keeps their
 * identification current. Each framework registers once, which creates a ControlIdentifier stored
 * under the framework name; the first registration also loads the ghost database. AddControl,
 * RemoveControl and AttributeChanged keep the ghost tree in step with the live controls. When a
 * ghost's attributes change, its parent container is marked dirty by type name and queued for
 * graph solving. SolveFromRoot and SolveTopDown later prune the attributes of dirty containers and
 * re-solve the queued attribute graphs. All the static collections are guarded by sLock, and
 * AddControl throws for a framework that was never initialized.
 */
using Torrovio.Xray.DataLoaders;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torrovio.Xray.DotNet
{
    public static class ControlIdentificationEngine
    {
        public const string GHOSTLIST_FILE_EXTENSION = "ghostList";

        /// <summary>
        /// Used as the class prefix in log messages and in Utilities.GetMethodName.
        /// </summary>
        private const string ClassName = nameof(ControlIdentificationEngine);

        /// <summary>
        /// Guards every static collection below and sInitialized. C# lock is reentrant, so
        /// UpdateDirtyTypes can call AddDirtyType while it already holds this lock.
        /// </summary>
        private static readonly object sLock = new object();

        /// <summary>
        /// Holds containers whose attribute graph must be re-solved. A container enters the set
        /// when it first becomes dirty and leaves it only through
        /// MarkContainerAttributeGraphAsSolved, so clearing its dirty entry does not cancel a
        /// pending solve.
        /// </summary>
        private static HashSet<Ghost> sGhostsWithUnsolvedAttributeGraphs = new HashSet<Ghost>();

        /// <summary>
        /// The presence of a key marks that container as dirty. Its list holds each changed type
        /// name once.
        /// </summary>
        private static Dictionary<Ghost, List<string>> s_DirtyTypes =
            new Dictionary<Ghost, List<string>>();

        /// <summary>
        /// Holds one identifier per FrameworkName. Dictionary.Add throws ArgumentException if a
        /// second, distinct services object reports a name that is already registered.
        /// </summary>
        private static Dictionary<string, ControlIdentifier> sControlIdentifiers =
            new Dictionary<string, ControlIdentifier>();

        /// <summary>
        /// Lets a repeated initialization call for the same services object be detected and
        /// rejected.
        /// </summary>
        private static List<IFrameworkServices> sFrameworksInitializedWith =
            new List<IFrameworkServices>();

        /// <summary>
        /// Becomes true after the first framework initializes, so the database is loaded only once
        /// no matter how many frameworks register.
        /// </summary>
        private static bool sInitialized = false;


        public static void InitializeControlIdentificationForInjection<V>(IFrameworkServices frameworkServices,
            IDataLoader<List<Ghost>, V> dataLoader, V source)
        {
            lock (sLock)
            {
                // A second call for the same services object only logs a warning and leaves all
                // state unchanged.
                if (sFrameworksInitializedWith.Contains(frameworkServices))
                {
                    Log.Warning($"{ClassName}.{nameof(InitializeControlIdentificationForInjection)}: Already called for " +
                                                       $"framework {frameworkServices.FrameworkName}");
                    return;
                }

                sControlIdentifiers.Add(frameworkServices.FrameworkName, new ControlIdentifier(frameworkServices));
                sFrameworksInitializedWith.Add(frameworkServices);

                // Only the first framework to initialize loads the data; frameworks registered
                // later share what it loaded.
                if (!sInitialized)
                {
                    dataLoader.LoadData(source);

                    sInitialized = true;
                }
            }
        }

        public static void InitializeXrayForInjection<V>(IFrameworkServices frameworkServices,
            IDataLoader<GhostListWithChecksum, V> dataLoader, V source)
        {
            lock (sLock)
            {
                if (sFrameworksInitializedWith.Contains(frameworkServices))
                {
                    Log.Warning($"{ClassName}.{nameof(InitializeXrayForInjection)}: Already called for " +
                                                       $"framework {frameworkServices.FrameworkName}");
                    return;
                }

                sControlIdentifiers.Add(frameworkServices.FrameworkName, new ControlIdentifier(frameworkServices));
                sFrameworksInitializedWith.Add(frameworkServices);

                if (!sInitialized)
                {
                    // When the database is missing, the error is logged and identification
                    // continues with no learned data.
                    if (!dataLoader.DataExists(source))
                    {
                        Log.Error($"Xray identification database {source} was not found in project/package folder.");
                    }
                    else
                    {
                        GhostListJsonUtility.InitializeGhostList<V>(frameworkServices, dataLoader, source);
                        // Marks every container whose types were relearned as dirty and unsolved.
                        // SolveFromRoot then prunes and solves exactly those containers; without
                        // this step only the root, and only while its Graph is null, would be
                        // solved.
                        UpdateDirtyTypes(frameworkServices);
                        SolveFromRoot();
                    }

                    // This is set even when the data was missing, so frameworks registered later
                    // do not retry the load.
                    sInitialized = true;
                }
            }
        }

        public static void InitializeControlIdentificationForTest<V>(IFrameworkServices frameworkServices,
            IDataLoader<List<Ghost>, V> dataLoader, V source)
        {
            // Loads without taking the lock or registering a ControlIdentifier, so a later
            // AddControl for this framework still needs one of the injection initializers.
            dataLoader.LoadData(source);
            frameworkServices.NotifyXrayEvent("DatabaseLoaded",
                $"Source={source}, Controls Loaded={GhostList.GetAllGhosts().Count}",
                TraceLevel.Verbose);
        }

        public static void InitializeControlIdentificationForTest(IFrameworkServices frameworkServices, bool reset)
        {
            // With reset false this does nothing.
            if (reset)
            {
                GhostList.Clear();
            }
        }

        public static void MarkContainerAttributeGraphAsSolved(Ghost container)
        {
            lock (sLock)
            {
                sGhostsWithUnsolvedAttributeGraphs.Remove(container);
            }
        }

        /// <summary>
        /// This method determines whether we need to run the attribute graph, only
        /// if we haven't solved this before will we try to solve it.
        /// </summary>
        /// <param name="container">
        /// Should not be null.
        /// </param>
        /// <returns>
        /// Whether we should try to solve the Attribute Graph for this
        /// container.
        /// </returns>
        public static bool ShouldAttributeGraphBeSolved(Ghost container)
        {
            lock (sLock)
            {
                // The root is also solved while it has no Graph yet, even if it was never queued,
                // as on the first solve after loading.
                return (container == Ghost.RootGhost && null == Ghost.RootGhost.Graph) ||
                       sGhostsWithUnsolvedAttributeGraphs.Contains(container);
            }
        }

        public static void AddDirtyType(Ghost container, string typeName)
        {
            // Returns at once when the IsSet check on these two modes fails, leaving nothing
            // marked.
            if (!XrayMain.OperationModes.IsSet(XrayOperationModes.ControlIdentification |
                                               XrayOperationModes.AttributeIdentification)) return;

            lock (sLock)
            {
                List<string> types = null;
                // Only the first dirty type for a container queues its graph for solving. For
                // example, adding "Button" twice and then "Label" leaves the list as
                // ["Button","Label"] and queues the container once.
                if (!s_DirtyTypes.TryGetValue(container, out types))
                {
                    types = new List<string>();
                    s_DirtyTypes.Add(container, types);
                    sGhostsWithUnsolvedAttributeGraphs.Add(container);
                }

                if (!types.Contains(typeName))
                {
                    types.Add(typeName);
                }
            }
        }

        public static void ClearDirtyType(Ghost container, string typeName)
        {
            List<string> types = null;
            lock (sLock)
            {
                // Removing the last type leaves an empty list, but the key remains, so
                // IsContainerDirty still reports the container as dirty.
                if (s_DirtyTypes.TryGetValue(container, out types) && types.Contains(typeName))
                {
                    types.Remove(typeName);
                }
            }
        }

        public static void UpdateDirtyTypes(IFrameworkServices frameworkServices)
        {
            lock (sLock)
            {
                // Every (container, type) pair that TypeAttributeDictionary reports as relearned
                // is marked dirty through AddDirtyType, which also queues the container for
                // solving.
                Dictionary<Ghost, List<string>> typesReLearned = TypeAttributeDictionary.UpdateAttributes(frameworkServices);
                foreach (KeyValuePair<Ghost, List<string>> typesReLearnedForContainer in typesReLearned)
                {
                    Ghost container = typesReLearnedForContainer.Key;
                    List<string> typesReLearnedInContainer = typesReLearnedForContainer.Value;
                    foreach (string typeReLearned in typesReLearnedInContainer)
                    {
                        AddDirtyType(container, typeReLearned);
                    }
                }
            }
        }

        public static void ClearDirtyContainer(Ghost container)
        {
            if (!XrayMain.OperationModes.IsSet(XrayOperationModes.ControlIdentification |
                                               XrayOperationModes.AttributeIdentification)) return;

            lock (sLock)
            {
                // Removes only the dirty entry. A container still queued in
                // sGhostsWithUnsolvedAttributeGraphs will still be solved.
                if (s_DirtyTypes.ContainsKey(container))
                {
                    s_DirtyTypes.Remove(container);
                }
            }
        }

        public static bool IsContainerDirty(Ghost container, bool clear = false)
        {
            lock (sLock)
            {
                if (s_DirtyTypes.ContainsKey(container))
                {
                    // With clear set, the test and the removal happen under one lock, so only one
                    // caller sees a given dirty state.
                    if (clear)
                        s_DirtyTypes.Remove(container);

                    return true;
                }

                return false;
            }
        }

        public static void SolveFromRoot(bool saveIndicator = false)
        {
            if (!XrayMain.OperationModes.IsSet(XrayOperationModes.ControlIdentification |
                                               XrayOperationModes.AttributeIdentification)) return;

            // With no window under the root there is nothing to solve and no services object to
            // report through.
            if (Ghost.RootGhost.Children.Count == 0)
            {
                return;
            }

            // Every progress event for the whole pass is sent through the first window's services,
            // whatever framework the other windows belong to.
            IFrameworkServices frameworkServices = Ghost.RootGhost.Children[0].FrameworkServices;
            if (saveIndicator)
            {
                frameworkServices.NotifyXrayEvent(nameof(SolveFromRoot), "Save - Starting....", TraceLevel.Verbose);
            }
            else
            {
                frameworkServices.NotifyXrayEvent(nameof(SolveFromRoot), "Starting....", TraceLevel.Verbose);
            }

            // The root's children are the windows, so the root is pruned and solved before each
            // window subtree is processed top-down.
            PruneContainerChildAttributes(Ghost.RootGhost, AttributeTypesEnum.NotIntrinsics);
            SolveContainer(Ghost.RootGhost, frameworkServices);

            ClearDirtyContainer(Ghost.RootGhost);
            // Each window subtree is solved bottom-up by SolveTopDown, so a window's own graph is
            // solved after the graphs of its nested containers.
            for (int i = 0; i < Ghost.RootGhost.Children.Count; i++)
            {
                Ghost windowGhost = Ghost.RootGhost.Children[i];
                SolveTopDown(windowGhost, AttributeTypesEnum.NotIntrinsics);
            }

            if (saveIndicator)
            {
                frameworkServices.NotifyXrayEvent(nameof(SolveFromRoot), "Save - Complete", TraceLevel.Verbose);
            }
            else
            {
                frameworkServices.NotifyXrayEvent(nameof(SolveFromRoot), "Complete", TraceLevel.Verbose);
            }
        }

        public static void SolveTopDown(Ghost container, AttributeTypesEnum attributesToUpdate)
        {
            if (!XrayMain.OperationModes.IsSet(XrayOperationModes.ControlIdentification |
                                               XrayOperationModes.AttributeIdentification)) return;

            // Post-order walk: descendants that have children are handled before this container.
            // Leaf children are not recursed into because pruning and solving do nothing without
            // children.
            for (int i = 0; i < container.Children.Count; i++)
            {
                Ghost childGhost = container.Children[i];
                if (childGhost.Children.Count > 0)
                {
                    SolveTopDown(childGhost, attributesToUpdate);
                }
            }

            PruneContainerChildAttributes(container, attributesToUpdate);
            SolveContainer(container, container.FrameworkServices);
        }

        public static void PruneContainerChildAttributes(Ghost container, AttributeTypesEnum attributesToUpdate)
        {
            if (!XrayMain.OperationModes.IsSet(XrayOperationModes.ControlIdentification |
                                               XrayOperationModes.AttributeIdentification)) return;

            if (container.Children.Count == 0)
            {
                return;
            }

            // Clean containers keep their attributes. Only containers marked by AddDirtyType are
            // refreshed.
            if (!IsContainerDirty(container))
            {
                return;
            }

            // With None, the children are not re-read, but the container is still cleared as dirty
            // below.
            if (attributesToUpdate != AttributeTypesEnum.None)
            {
                for (int i = 0; i < container.Children.Count; i++)
                {
                    Ghost childToUpdate = container.Children[i];
                    if (childToUpdate.HasInstance)
                    {
                        // Prune mode removes every attribute whose value changed. UpdateAttributes
                        // also re-marks the child's parent dirty when a value changes.
                        UpdateAttributes(childToUpdate, childToUpdate.Instance,
                            attributesToUpdate, true);
                    }
                }
            }

            // This clears the dirty entry, including any re-marking done above. The container
            // stays queued in the unsolved set, so SolveContainer still re-solves its graph.
            ClearDirtyContainer(container);
        }

        public static void SolveContainer(Ghost container, IFrameworkServices frameworkServices)
        {
            if (container.Children.Count == 0)
            {
                return;
            }

            if (!ShouldAttributeGraphBeSolved(container))
            {
                return;
            }

            // Ids are calculated only after the graph is solved. If either call throws, the
            // container stays queued and is retried on the next solve.
            AttributeGraphEngine.Solve(container, container.Children, frameworkServices);
            AttributeGraphEngine.CalculateContainerIds(container);

            MarkContainerAttributeGraphAsSolved(container);
        }

        /// <summary>
        /// If the instance being added, removed or updated was previously known we
        /// find the appropriate ghost based on the neighbor applicable to the instance.
        /// </summary>
        /// <param name="parent">
        /// Container of the specified instance.
        /// </param>
        /// <param name="instance">
        /// Control being updated.
        /// </param>
        /// <param name="direction">
        /// The direction in which to search for the specified instance
        /// based on its neighbors.
        /// </param>
        /// <returns>
        /// Ghost Matching the neighbors of the instance, null otherwise.
        /// </returns>
        private static Ghost FindGhostByNeighbor(Ghost parent, object instance, out int direction)
        {
            // Slots are tried in the order 0, 2, 1, 3. A slot counts only when its neighbor
            // instance has a ghost found by some technique other than None. The first ghost that
            // FindGhostWithNeighbor matches is returned. Direction stays -1 when no slot had such
            // a neighbor; otherwise it holds the last slot tried. For example, if slot 0 is empty,
            // slot 2 qualifies but finds no match, and slot 1 matches, the match is returned with
            // direction 1.
            direction = -1;
            object neighbor = parent.GetNeighborOfChild(0, instance);
            if (null != neighbor)
            {
                Ghost neighborGhost = GhostList.GetGhost(neighbor);
                if (null != neighborGhost)
                {
                    if (neighborGhost.XrayTechniqueUsed != XrayTechniqueEnum.None)
                    {
                        direction = 0;
                        Ghost neighborToFind = Ghost.FindGhostWithNeighbor(parent, neighborGhost.TorrovioId, direction);
                        if (null != neighborToFind)
                        {
                            return neighborToFind;
                        }
                    }
                }
            }

            neighbor = parent.GetNeighborOfChild(2, instance);
            if (null != neighbor)
            {
                Ghost neighborGhost = GhostList.GetGhost(neighbor);
                if (null != neighborGhost)
                {
                    if (neighborGhost.XrayTechniqueUsed != XrayTechniqueEnum.None)
                    {
                        direction = 2;
                        Ghost neighborToFind = Ghost.FindGhostWithNeighbor(parent, neighborGhost.TorrovioId, direction);
                        if (null != neighborToFind)
                        {
                            return neighborToFind;
                        }
                    }
                }
            }

            neighbor = parent.GetNeighborOfChild(1, instance);
            if (null != neighbor)
            {
                Ghost neighborGhost = GhostList.GetGhost(neighbor);
                if (null != neighborGhost)
                {
                    if (neighborGhost.XrayTechniqueUsed != XrayTechniqueEnum.None)
                    {
                        direction = 1;
                        Ghost neighborToFind = Ghost.FindGhostWithNeighbor(parent, neighborGhost.TorrovioId, direction);
                        if (null != neighborToFind)
                        {
                            return neighborToFind;
                        }
                    }
                }
            }

            neighbor = parent.GetNeighborOfChild(3, instance);
            if (null != neighbor)
            {
                Ghost neighborGhost = GhostList.GetGhost(neighbor);
                if (null != neighborGhost)
                {
                    if (neighborGhost.XrayTechniqueUsed != XrayTechniqueEnum.None)
                    {
                        direction = 3;
                        Ghost neighborToFind = Ghost.FindGhostWithNeighbor(parent, neighborGhost.TorrovioId, direction);
                        if (null != neighborToFind)
                        {
                            return neighborToFind;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        ///     Add the specified instance to the GhostList, such that a unique TorrovioID
        ///     can be assigned to it.
        /// </summary>
        /// <param name="parentGhost">
        ///     The container control, this is used to provide a predecessor context for
        ///     this instance.
        /// </param>
        /// <param name="instance">
        ///     The control to be added to the GhostList.
        /// </param>
        /// <param name="insertMode">
        ///     Whether or not to insert the Ghost at the end of the list,
        ///     or insert it into the container.
        /// </param>
        /// <returns>    
        ///     The created or matched ghost object.
        /// </returns>
        public static Ghost AddControl(Ghost parentGhost, object instance, bool insertMode,
            IFrameworkServices frameworkServices)
        {
            string methodName = nameof(AddControl);
            string currentMethodName = Utilities.GetMethodName(ClassName, methodName);
            // A null identifier means no initializer ran for this framework name, so adding
            // controls cannot proceed.
            ControlIdentifier controlIdentifier = GetControlIdentifier(frameworkServices);
            if (null == controlIdentifier)
            {
                throw new InvalidOperationException("Failed to find control identifier for framework=" +
                                                    frameworkServices.FrameworkName + "when assigning " +
                                                    frameworkServices.ObjectToString(instance));
            }

            // A control that already has a ghost skips identification and creation and goes
            // straight to dirty marking and child handling.
            Ghost ghost = GhostList.GetGhost(instance);
            if (ghost == null)
            {
                // Matching against known ghosts is tried only in insert mode. AddControlChildren
                // passes true only when the container already had children before the call.
                if (insertMode)
                {
                    ghost = controlIdentifier.IdentifyInstance(parentGhost, instance, frameworkServices, methodName);
                    if (null != ghost)
                    {
                        // Clears the container's Changed flag on the identified ghost, except for
                        // ghosts matched by MANUAL_CONTAINER_DATA.
                        if (ghost.XrayTechniqueUsed != XrayTechniqueEnum.MANUAL_CONTAINER_DATA)
                        {
                            ghost.ContainerControlIdentifier.Changed = false;
                        }

                        UpdateAttributes(ghost, instance, AttributeTypesEnum.Intrinsic, true);
                    }
                }

                if (ghost == null)
                {
                    ghost = CreateGhostToAdd(parentGhost, instance, insertMode, frameworkServices);
                }

                // Null means creation was blocked by the operation-mode check in CreateGhostToAdd.
                if (ghost == null)
                {
                    return null;
                }

                // A freshly created ghost is checked again. If the techniques now return this same
                // ghost, it counts as a new ghost; any other result marks it Unidentified.
                if (ghost.XrayTechniqueUsed == XrayTechniqueEnum.Created)
                {
                    Ghost foundGhost = controlIdentifier.IdentifyInstance(parentGhost, instance, frameworkServices,
                        methodName);
                    
                    if (null == foundGhost || foundGhost != ghost)
                    {
                        AddUnidentifiedControl(ghost, instance);
                    }
                    else
                    {
                        Statistics.Instance.TotalNewGhosts += 1;
                    }
                }
            }

            // Unidentified ghosts are still returned, but they are not marked dirty, their
            // children are not added, and no add event is sent.
            if (ghost.XrayTechniqueUsed != XrayTechniqueEnum.Unidentified)
            {
                AddDirtyType(ghost.Parent, ghost.SupportedTypeName);

                // Calls back into AddControl for each child, so the whole subtree under this
                // control is added depth-first.
                AddControlChildren(ghost, instance, frameworkServices, controlIdentifier);
                // Neighbor verification skips framework containers and clones, and runs only when
                // the VerifyNeighbors mode is set.
                if (XrayMain.OperationModes.IsSet(XrayOperationModes.VerifyNeighbors)
                    && !frameworkServices.IsFrameworkContainer(ghost)
                    && !ghost.IsClone)
                {
                    VerifyNeighbors(ghost, frameworkServices);
                }

                frameworkServices.NotifyXrayEvent(methodName,
                    $"Control={frameworkServices.ObjectToString(instance)}, {ghost}, Control URI={ghost.CurrentInstanceUri}",
                    TraceLevel.Verbose);
            }

            return ghost;
        }

        /// <summary>
        /// Finds the current children of the specified instance
        /// and adds them to the instance and adds them to the
        /// GhostList.
        /// </summary>
        public static void AddControlChildren(Ghost ghost, object instance, IFrameworkServices frameworkServices,
            ControlIdentifier identifier)
        {
            string methodName = nameof(AddControlChildren);
            string currentMethodName = Utilities.GetMethodName(ClassName, methodName);

            /* After we add all the children, we need to make the call to identify 
             * each one of the children instances - we wait until after we've added
             * all the instances to the ghostlist before we call identify to ensure
             * that we are able to access neighbor information for all subclasses. */
            if (frameworkServices.HasChildControls(instance))
            {
                // Clones do not refresh container data here, nor their children's neighbor
                // intrinsics below.
                if(!ghost.IsClone)
                {
                    UpdateContainerData(ghost, instance, frameworkServices);
                }

                // Captured before adding, so that children are matched against known ghosts only
                // when the container was populated before. On the first visit they are created
                // instead.
                bool containsChildrenBeforeAdding = ghost.Children.Count > 0;

                object[] childControls = frameworkServices.GetChildControls(instance);

                // A change in child count switches a Static container to Extra_Children. For
                // example, 3 ghost children and 4 live controls trigger the switch.
                if (childControls.Length != ghost.Children.Count
                    && ghost.ContainerChildBehavior == ContainerChildBehavior.Static)
                {
                    ghost.ContainerChildBehavior = ContainerChildBehavior.Extra_Children;
                }

                for (int i = 0; i < childControls.Length; i++)
                {
                    object childControl = childControls[i];
                    // Children whose runtime type name contains this text are not added in this
                    // first pass.
                    if (childControl.GetType().FullName.Contains("UltraTabSharedControlsPage"))
                    {
                        continue;
                    }

                    // Hidden children are handed to DeferToVisible and not added now.
                    if (!frameworkServices.IsVisible(childControl))
                    {
                        frameworkServices.DeferToVisible(childControl);
                        continue;
                    }

                    Ghost childGhost = AddControl(ghost, childControl, containsChildrenBeforeAdding, frameworkServices);
                }
                
                if (!ghost.IsClone)
                {
                    // Neighbor intrinsics are refreshed only after every visible sibling has been
                    // added, so each child can see its full set of neighbors.
                    foreach (Ghost child in ghost.Children)
                    {
                        child.UpdateNeighborIntrinsics(false);
                    }
                }

                /* Try to identify the instances after we've added them 
                 * to the GhostList. */
                for (int i = 0; i < childControls.Length; i++)
                {
                    object childControl = childControls[i];
                    if (!frameworkServices.IsVisible(childControl))
                    {
                        frameworkServices.DeferToVisible(childControl);
                        continue;
                    }

                    // In this second pass each visible child is identified. A child that no
                    // technique identifies has its ghost removed from the GhostList.
                    Ghost childGhost = identifier.IdentifyInstance(ghost, childControl, frameworkServices, methodName);
                    if (childGhost == null)
                    {
                        frameworkServices.NotifyXrayEvent(methodName,
                            $"Failed to identify {childControl?.GetType()}",
                            TraceLevel.Error);

                        Ghost g = GhostList.GetGhost(childControl);
                        if (null != g)
                        {
                            GhostList.RemoveGhost(g, true);
                        }
                    }
                }
            }
        }

        public static void AddUnidentifiedControl(Ghost ghost, object instance)
        {
            // Unidentified ghosts keep their intrinsics unpruned and still mark their parent
            // dirty, but AddControl does not add their children.
            ghost.IsInserted = true;
            ghost.TorrovioIdAssignment = "Unidentified Create";
            ghost.XrayTechniqueUsed = XrayTechniqueEnum.Unidentified;
            UpdateAttributes(ghost, instance, AttributeTypesEnum.Intrinsic, false);
            AddDirtyType(ghost.Parent, ghost.SupportedTypeName);
        }

        public static void RemoveControl(Ghost ghost, object instance, bool disposing,
            IFrameworkServices frameworkServices)
        {
            // A null ghost is a no-op. This also covers children reached by the recursion below
            // that have no ghost.
            if (null == ghost)
            {
                return;
            }

            ghost.RemoveInstance(instance);
            // Only the top-level call refreshes the parent. The recursive calls pass disposing
            // true, so the parent is refreshed once per removal and not once per descendant.
            if (!disposing)
            {
                UpdateContainerData(
                    ghost.Parent, ghost.Parent.Instance, frameworkServices);
                UpdateAttributes(ghost.Parent, ghost.Parent.Instance,
                    AttributeTypesEnum.NotIntrinsics, true);

                if (!ghost.Parent.IsClone)
                {
                    foreach (Ghost child in ghost.Parent.Children)
                    {
                        child.UpdateNeighborIntrinsics(false);
                    }
                }
            }

            // The GhostList lock is held while descendants are removed recursively and is released
            // in finally even if a removal throws.
            GhostList.Lock();
            try
            {
                object[] childControls = frameworkServices.GetChildControls(instance);
                if (childControls.Length > 0)
                {
                    foreach (object childControl in childControls)
                    {
                        Ghost childGhost = GhostList.GetGhost(childControl);
                        RemoveControl(childGhost, childControl, true, frameworkServices);
                    }
                }
            }
            finally
            {
                GhostList.Unlock();
            }
        }

        public static void AttributeChanged(Ghost ghost, string attributeName,
            object attributeValue, IFrameworkServices frameworkServices)
        {
            string methodName = Utilities.GetMethodName(ClassName, nameof(AttributeChanged));
            bool valueChanged =
                ghost.SetAttributeValue(attributeName, attributeValue, frameworkServices);

            // The parent is marked dirty only when SetAttributeValue reports an actual change, so
            // repeated identical values cause no re-solve.
            if (valueChanged)
            {
                frameworkServices.NotifyXrayEvent(nameof(AttributeChanged),
                "Control=" + ghost.ToString() + ", Attribute=" + attributeName, TraceLevel.Verbose);

                AddDirtyType(ghost.Parent, ghost.SupportedTypeName);
            }
        }

        /// <summary>
        ///     Updates the attributes of the specified ghost from its instance.
        /// </summary>
        /// <param name="ghost">
        ///     The ghost to update.
        /// </param>
        /// <param name="instance">
        ///     The instance associated with the ghost.
        /// </param>        
        /// <param name="prune">
        ///     A value indicating whether attributes whose value changed are
        ///     removed from the ghost.
        /// </param>
        public static void UpdateAttributes(Ghost ghost, object instance,
            AttributeTypesEnum attributeTypesToUpdate, bool prune)
        {
            string methodName = Utilities.GetMethodName(ClassName, nameof(UpdateAttributes));
            if (!XrayMain.OperationModes.IsSet(XrayOperationModes.ControlIdentification |
                                               XrayOperationModes.AttributeIdentification)) return;

            if (ghost == null)
            {
                Log.Error($"{methodName} - Null ghost.");
                return;
            }

            Log.Verbose($"{methodName} - Control=" + ghost.ToString());

            if ((attributeTypesToUpdate & AttributeTypesEnum.Intrinsic) == AttributeTypesEnum.Intrinsic)
            {
                ghost.UpdateIntrinsics(prune);
            }

            // The attributes are copied first because RemoveAttribute changes the ghost's
            // collection while this loop runs.
            List<TypeAttribute> attributesToRemove =
                    new List<TypeAttribute>(ghost.Attributes.GetAttributesByType(attributeTypesToUpdate));

            foreach (TypeAttribute attribute in attributesToRemove)
            {
                // Any overlap with the requested flags is enough, so a combined mask like
                // NotIntrinsics covers each attribute type it contains.
                if ((attribute.AttributeType & attributeTypesToUpdate) != 0)
                {
                    // Fills in missing links to the ghost and its services, which UpdateValue may
                    // rely on when it reads the instance.
                    if (null == attribute.Ghost)
                    {
                        attribute.Ghost = ghost;
                    }

                    if (null == attribute.FrameworkServices)
                    {
                        attribute.FrameworkServices = ghost.FrameworkServices;
                    }

                    if (attribute.UpdateValue(instance))
                    {
                        // A changed attribute is dropped when prune is set, or when its new value
                        // is the Inaccessible marker, even without prune.
                        if (prune || attribute.Value.Equals(TypeAttribute.Inaccessible.ToString()))
                        {
                            ghost.RemoveAttribute(attribute);
                        }

                        ghost.LatestLearningTimestamp = DateTime.Now.ToString();
                        AddDirtyType(ghost.Parent, ghost.SupportedTypeName);
                    }
                }
            }
        }

        public static void UpdateContainerData(Ghost container, object instance,
            IFrameworkServices frameworkServices)
        {
            string methodName = Utilities.GetMethodName(ClassName, nameof(UpdateContainerData));

            // A null instance is a no-op, as for a parent with no live control in RemoveControl.
            if (instance == null)
            {
                return;
            }

            if (!XrayMain.OperationModes.IsSet(XrayOperationModes.ControlIdentification |
                                               XrayOperationModes.AttributeIdentification)) return;

            Log.Verbose($"{methodName} - Container=" + container.ToString());

            /* Find only child attributes of known containers. */
            ContainerAttributes.GetChildrenAttributes(frameworkServices, instance, container);

            /* Update all ghosts within this container with intrinsic data. */
            foreach (Ghost child in container.Children)
            {
                // Children without a live instance keep their intrinsics unchanged.
                if (child.HasInstance)
                {
                    child.UpdateIntrinsics(true);
                }
            }
        }

        private static Ghost CreateGhostToAdd(Ghost parent, object instance, bool insertMode,
            IFrameworkServices frameworkServices)
        {
            // Returns null when the operation-mode check fails. This is the only case in which
            // AddControl returns null.
            if (!XrayMain.OperationModes.IsSet(XrayOperationModes.ControlIdentification |
                                               XrayOperationModes.AttributeIdentification)) return null;

            Ghost ghost = Ghost.CreateGhost(parent, instance, insertMode, frameworkServices);
            // Counts how many times this ghost was assigned by creation rather than by
            // identification.
            ghost.AssignedByCreate++;
            ghost.TorrovioIdAssignment = "Create";

            ghost.XrayTechniqueUsed = XrayTechniqueEnum.Created;
            // Intrinsics are recorded without pruning, so a new ghost keeps every value it just
            // read.
            UpdateAttributes(ghost, instance, AttributeTypesEnum.Intrinsic, false);
            return ghost;
        }

        public static ControlIdentifier GetControlIdentifier(IFrameworkServices frameworkServices)
        {
            ControlIdentifier controlIdentifier;
            lock (sLock)
            {
                // An unregistered framework name logs an error and yields null, which AddControl
                // turns into an exception.
                if (!sControlIdentifiers.TryGetValue(frameworkServices.FrameworkName, out controlIdentifier))
                {
                    Log.Error("Failed to find control identifier for framework=" + frameworkServices.FrameworkName +
                              ".");
                }
            }

            return controlIdentifier;
        }

        public static object GetControl(int torrovioId, ulong automationId = 0)
        {
            // Ids below MinimumDynamicId return null at once, with no lookup and no log.
            if (torrovioId < TorrovioIdGenerator.MinimumDynamicId)
            {
                return null;
            }

            Ghost ghost = null;
            ghost = GhostList.GetGhost(torrovioId);

            if (ghost == null)
            {
                Log.Error($"GetControl({torrovioId} Fails to find control for {torrovioId}!");
                Log.Event($"GetControl({torrovioId} Fails to find control for {torrovioId}!");
                return null;
            }

            // automationId is passed to GetInstance unchanged and defaults to 0.
            return ghost.GetInstance(automationId);
        }

        /// <summary>
        /// Sanity check control identification.
        /// </summary>
        public static void VerifyNeighbors(Ghost parent, IFrameworkServices frameworkServices)
        {
            string methodName = nameof(VerifyNeighbors);
            string currentMethodName = Utilities.GetMethodName(ClassName, methodName);
            foreach (Ghost child in parent.Children)
            {
                if (null == child.Instance)
                {
                    continue;
                }

                int direction;
                // Compares the neighbor-based lookup with the live neighbor in the direction that
                // lookup reports. Three kinds of mismatch are sent as Error events: a match with
                // no live neighbor, a live neighbor with no match, and a match whose instance
                // differs from the live neighbor.
                Ghost foundGhostByNeighbor = FindGhostByNeighbor(parent, child.Instance, out direction);
                object neighbor = parent.GetNeighborOfChild(direction, child.Instance);
                if (null == neighbor && null != foundGhostByNeighbor)
                {
                    frameworkServices.NotifyXrayEvent(methodName,
                        $"Control={child}, Neighbor instance is null but" +
                        $"Neighbor Control = {foundGhostByNeighbor}",
                        TraceLevel.Error);
                }
                else if (null != neighbor && null == foundGhostByNeighbor)
                {
                    Ghost g = GhostList.GetGhost(neighbor);
                    frameworkServices.NotifyXrayEvent(methodName,
                        $"Control={child}, Neighbor ({frameworkServices.ObjectToString(neighbor)}) is not null but" +
                        $"Neighbor Control not found, should be {g}", TraceLevel.Error);
                }
                else if (foundGhostByNeighbor?.Instance != neighbor)
                {
                    Ghost g = GhostList.GetGhost(neighbor);
                    frameworkServices.NotifyXrayEvent(methodName,
                        $"Control={child}, Neighbor is not" +
                        $"Neighbor Control = {foundGhostByNeighbor}, should be {g}", TraceLevel.Error);
                }
            }
        }
    }
}
