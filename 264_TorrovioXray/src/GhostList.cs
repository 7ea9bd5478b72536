/*
 * Process-wide registry of ghosts held in static collections guarded by one lock: ghosts by id,
 * ghosts by wrapped instance, and parent-to-children lists. Clear seeds the registry with the root
 * ghost, whose children list is s_TopLevel. AddGhost links a ghost under its parent,
 * AssignInstance maps an instance to it, and RemoveGhost undoes both, optionally for a whole
 * subtree. Queries copy or search lists while the lock is held, using GhostSearch objects as
 * predicates for List.Find. TorrovioIdEventArgs carries a single ghost id to event handlers.
 */
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using Torrovio.Xray.Cryptography;

namespace Torrovio.Xray
{
    public class TorrovioIdEventArgs : System.EventArgs
    {
        /// <summary>
        /// Takes an int id, while GhostList keys its ghosts by long.
        /// </summary>
        public TorrovioIdEventArgs(int torrovioId)
        {
            TorrovioId = torrovioId;
        }

        public int TorrovioId { get; }
    }

    /// <summary>
    /// Process-wide registry of ghosts, indexed by TorrovioId, by the control instance they wrap,
    /// and as parent-to-child lists. Every access to these collections goes through s_Lock.
    /// </summary>
    public static class GhostList
    {
        /// <summary>
        /// A Monitor object shared by every lock block and by Lock/Unlock. Monitor is reentrant, so
        /// a thread that holds it can still call any method here, and methods can call each other
        /// while holding it.
        /// </summary>
        private static object s_Lock = new object();
        private static Dictionary<long, Ghost> s_Ghosts = new Dictionary<long, Ghost>();
        /// <summary>
        /// Filled only by AssignInstance; AddGhost does not add entries here.
        /// </summary>
        private static Dictionary<object, Ghost> s_GhostsByInstance = new Dictionary<object, Ghost>();
        /// <summary>
        /// The same list object is registered in s_GhostChildren as the root's children, so ghosts
        /// added under the root land here.
        /// </summary>
        private static List<Ghost> s_TopLevel = new List<Ghost>();
        /// <summary>
        /// Keyed by the parent ghost. A key stays in place after its last child is removed, so an
        /// entry can hold an empty list.
        /// </summary>
        private static Dictionary<Ghost, List<Ghost>> s_GhostChildren = new Dictionary<Ghost, List<Ghost>>();

        /// <summary>Dont change the value.</summary>
        public const uint CURRENT_VERSION = 1;

        public static uint Version { get; set; } = 0;

        private const string ClassName = "GhostList";

        /// <summary>
        /// Has the same shape as GhostListWithChecksum.AdapterChecksums.
        /// </summary>
        public static Dictionary<string, string> AdapterChecksums { get; set; } = new Dictionary<string, string>();


        /// <summary>Constructors</summary>
        static GhostList()
        {
            // Runs before first use, so the root is registered before any lookup or add.
            Clear();
        }

        public static string FileExtension { get { return "xrayDb.gz"; } }

        /// <summary>Exposure to lock and unlock mechanism.</summary>
        public static void Lock() { System.Threading.Monitor.Enter(s_Lock); }

        /// <summary>Exposure to lock and unlock mechanism.</summary>
        public static void Unlock() { System.Threading.Monitor.Exit(s_Lock); }

        /// <summary>Clears ghost list.</summary>
        public static void Clear()
        {
            // s_TopLevel is cleared rather than replaced, so the same list object is registered
            // again as the root's children. The root is re-added by id so that GetGhost and
            // GetAllGhosts still find it.
            lock (s_Lock)
            {
                s_Ghosts.Clear();
                s_Ghosts.Add(Ghost.RootGhost.TorrovioId, Ghost.RootGhost);
                s_TopLevel.Clear();
                s_GhostsByInstance.Clear();
                s_GhostChildren.Clear();
                s_GhostChildren.Add(Ghost.RootGhost, s_TopLevel);
            }
        }

        /// <summary>Returns true if <paramref name="ghost"/> corresponds to the root.</summary>
        public static bool IsRoot(Ghost ghost)
        {
            // Compares by id rather than by reference and takes no lock.
            if (ghost.TorrovioId == Ghost.RootGhost.TorrovioId) { return true; }
            return false;
        }

        /// <summary>Indicates whether the ghost corresponding to id has any children.</summary>
        public static bool HasChildren(long id)
        {
            lock (s_Lock)
            {
                // An unknown id reports no children instead of throwing.
                if (!s_Ghosts.ContainsKey(id)) { return false; }
                Ghost ghost = s_Ghosts[id];
                return HasChildren(ghost);
            }
        }

        /// <summary>Indicates whether ghost has any children.</summary>
        public static bool HasChildren(Ghost parent)
        {
            lock (s_Lock)
            {
                // Tests only whether a key exists. The root is always true after Clear, and a
                // parent whose last child was removed still reports true with an empty list.
                return s_GhostChildren.Keys.Contains(parent);
            }
        }

        /// <summary>Returns list of children for a parent Ghost.</summary>
        public static List<Ghost> GetChildren(Ghost parent)
        {
            List<Ghost> output = null;

            // A null parent means the root, so top-level ghosts can be listed with null.
            if (parent == null) { parent = Ghost.RootGhost; }

            lock (s_Lock)
            {
                if (s_GhostChildren.Keys.Contains(parent))
                {
                    // Returns a copy, so callers can iterate or change it after the lock is
                    // released without affecting the registry.
                    output = new List<Ghost>(s_GhostChildren[parent]);
                }
                else
                {
                    output = new List<Ghost>();
                }
            }

            return output;
        }

        /// <summary>Returns a list of all ghosts.</summary>
        public static List<Ghost> GetAllGhosts()
        {
            lock (s_Lock)
            {
                // The result includes the root ghost.
                return new List<Ghost>(s_Ghosts.Values);
            }
        }


        /// <summary>Returns ghost given unique Torrovio Id.</summary>
        public static Ghost GetGhost(long id)
        {
            Ghost output = null;

            lock (s_Lock)
            {
                if (s_Ghosts.Keys.Contains(id)) { output = s_Ghosts[id]; }

                return output;
            }
        }

        /// <summary>Returns ghost given instance reference.</summary>
        public static Ghost GetGhost(object instance)
        {
            // A null instance resolves to the root, while an unregistered instance returns null.
            if (instance == null) { return Ghost.RootGhost; }

            lock (s_Lock)
            {
                if (s_GhostsByInstance.TryGetValue(instance, out var instanceGhost))
                {
                    return instanceGhost;
                }

                return null;
            }
        }

        /// <summary>Gets a specific ghost.</summary>
        public static Ghost GetGhost(Ghost parent, string containerUniqueIdentifier)
        {
            GhostSearch searcher = new GhostSearch(containerUniqueIdentifier);

            lock (s_Lock)
            {
                List<Ghost> children = GetChildren(parent);
                // Returns the first child whose ContainerControlIdentifier.Value equals the
                // identifier, or null when none does. The nested lock in GetChildren is reentrant.
                return children.Find(searcher.GhostByContainerUniqueIdentifier);
            }
        }

        /// <summary>Gets the child of parent with the given underlying type name.</summary>
        public static Ghost GetGhostByUnderlyingTypeName(Ghost parent, string underlyingTypeName)
        {
            // A null or empty type name returns null without searching.
            if (string.IsNullOrEmpty(underlyingTypeName)) { return null; }

            GhostSearch searcher = new GhostSearch(underlyingTypeName);

            lock (s_Lock)
            {
                List<Ghost> children = GetChildren(parent);
                return children.Find(searcher.GhostByUnderlyingTypeName);
            }
        }

        /// <summary>Gets the child of parent with the given relative position index in the given direction.</summary>
        public static Ghost GetGhostByRelativePosition(Ghost parent, int direction, int index)
        {
            // An index of -1 returns null. Out-of-range directions are handled in the GhostSearch
            // constructor.
            if (index == -1) { return null; }

            GhostSearch searcher = new GhostSearch(direction, index);

            lock (s_Lock)
            {
                List<Ghost> children = GetChildren(parent);
                return children.Find(searcher.GhostByRelativePositionIndex);
            }
        }


        /// <summary>Searches children of container for a specific type.</summary>
        public static List<Ghost> GetChildrenByType(Ghost container, string typeName)
        {
            List<Ghost> output = new List<Ghost>();

            lock (s_Lock)
            {
                // Unlike GetChildren, a null container is not mapped to the root, and an unknown
                // container gives an empty list.
                if (s_GhostChildren.Keys.Contains(container))
                {
                    foreach (Ghost ghost in s_GhostChildren[container])
                    {
                        if (ghost.SupportedTypeName.Equals(typeName))
                        {
                            output.Add(ghost);
                        }
                    }
                }
            }

            return output;
        }

        /// <summary>Gets a list of the types of children that exist for the given container.</summary>
        public static List<string> GetGhostTypes(Ghost container)
        {
            List<string> output = new List<string>();

            lock (s_Lock)
            {
                if (s_GhostChildren.Keys.Contains(container))
                {
                    // Collects each distinct SupportedTypeName once, in the order of first
                    // appearance among the children.
                    foreach (Ghost ghost in s_GhostChildren[container])
                    {
                        if (!output.Contains(ghost.SupportedTypeName))
                        {
                            output.Add(ghost.SupportedTypeName);
                        }
                    }
                }
            }

            return output;
        }

        /// <summary>Adds a child ghost to its parent/</summary>
        public static void AddGhost(Ghost ghost)
        {
            // Uses the parent the ghost already records.
            AddGhost(ghost.Parent, ghost);
        }

        /// <summary>Adds a child ghost to a parent ghost.</summary>
        public static void AddGhost(Ghost parent, Ghost ghost)
        {
            // The root is never added as a child. A ghost whose id is already registered throws
            // before any collection is changed.
            if (ghost == Ghost.RootGhost) { return; }

            lock (s_Lock)
            {
                if (s_Ghosts.ContainsKey(ghost.TorrovioId))
                {
                    throw new System.InvalidOperationException($"Adding duplicate ghost : {ghost}");
                }
            }

            string funcName = Utilities.GetMethodName(ClassName, "AddGhost");

            if (ghost == Ghost.RootGhost) { return; }

            // A null parent places the ghost at top level, under the root.
            if (parent == null) { parent = Ghost.RootGhost; }

            lock (s_Lock)
            {
                s_Ghosts.Add(ghost.TorrovioId, ghost);
                Statistics.Instance.TotalGhosts += 1;

                // The parent's children list is created on its first child.
                if (!s_GhostChildren.TryGetValue(parent, out List<Ghost> kids))
                {
                    kids = new List<Ghost>();
                    s_GhostChildren.Add(parent, kids);
                }
                  
                // Keeps ghost.Parent equal to the list the ghost sits in; RemoveGhost later uses
                // ghost.Parent to find that list.
                if (ghost.Parent != parent)
                {
                    ghost.Parent = parent;
                }

                // Counts a container when its list goes from empty to one child. Example: the
                // first child of a new parent raises TotalContainers by 1, and the second does
                // not. A parent emptied and refilled is counted again.
                if (kids.Count == 0)
                {
                    Statistics.Instance.TotalContainers += 1;
                }

                // Even if we got the children already and are adding to it, no harm in assigning again
                kids.Add(ghost);
            }

            // Logs after the lock is released.
            Log.Info($"{funcName}: Parent={parent}, child={ghost}");
        }

        /// <summary>Removes a ghost from the hierarchy and the s_Ghosts collection.</summary>
        public static void RemoveGhost(Ghost ghost, bool removeChildren = false)
        {
            // Null and the root are ignored.
            if (ghost == null) { return; }
            if (ghost == Ghost.RootGhost) { return; }

            // The parent is read from the ghost itself, so it must still match the list the ghost
            // was added to.
            Ghost parent = ghost.Parent;

            lock (s_Lock)
            {
                if (s_Ghosts.ContainsKey(ghost.TorrovioId))
                {
                    s_Ghosts.Remove(ghost.TorrovioId);
                }

                if (ghost.Instance != null)
                {
                    if (s_GhostsByInstance.ContainsKey(ghost.Instance))
                    {
                        RemoveInstance(ghost.Instance);
                    }
                }

                // Unlinks the ghost from its parent's children list.
                if (s_GhostChildren.ContainsKey(parent))
                {
                    if (s_GhostChildren[parent].Contains(ghost))
                    {
                        s_GhostChildren[parent].Remove(ghost);
                    }
                }

                // Without removeChildren, only the ghost's children list is dropped; its children
                // stay registered by id and still name this ghost as their parent.
                if (s_GhostChildren.ContainsKey(ghost))
                {
                    if (removeChildren)
                    {
                        // Recursion on each child removes it from this same list, so the loop
                        // walks a snapshot array. Each recursive call also decrements TotalGhosts
                        // once.
                        Ghost[] children = GetChildren(ghost).ToArray();
                        foreach (Ghost child in children)
                        {
                            RemoveGhost(child, removeChildren);
                        }
                    }
                    s_GhostChildren.Remove(ghost);
                }
            }

            Statistics.Instance.TotalGhosts -= 1;
        }

        /// <summary>Iterates ghosts updating their attributes, returning a dictionary of parent and child names where it was found that the attribute namespace tree had changed.</summary>
        public static Dictionary<Ghost, List<string>> UpdateAttributes(TypeAttributeDictionary tad)
        {
            // Maps each parent to the distinct type names of its children whose attributes
            // changed. Example: two updated Buttons under one parent give {parent: ["Button"]}.
            Dictionary<Ghost, List<string>> output = new Dictionary<Ghost, List<string>>();

            // Iterates a snapshot taken under the lock; the loop and the calls to UpdateAttributes
            // run without holding it.
            foreach (Ghost ghost in GetAllGhosts())
            {
                if (IsRoot(ghost)) { continue; }

                bool updated = ghost.UpdateAttributes(tad);
                if (updated)
                {
                    if (!output.ContainsKey(ghost.Parent))
                    {
                        output.Add(ghost.Parent, new List<string>());
                    }

                    if (!output[ghost.Parent].Contains(ghost.SupportedTypeName))
                    {
                        output[ghost.Parent].Add(ghost.SupportedTypeName);
                    }
                }
            }

            return output;
        }

        internal static void AssignInstance(object instance, Ghost ghost)
        {
            lock (s_Lock)
            {
                // The indexer replaces any earlier ghost mapped to the same instance.
                s_GhostsByInstance[instance] = ghost;
            }
        }

        internal static bool RemoveInstance(object instance)
        {
            lock (s_Lock)
            {
                // Returns false when the instance was not mapped.
                return s_GhostsByInstance.Remove(instance);
            }
        }
    }

    #region GhostSearch helper class

    /// <summary>Predicates for finding a ghost in a list.</summary>
    public class GhostSearch
    {
        /// <summary>
        /// Each constructor sets only the fields its matching predicate reads; the other fields
        /// keep their defaults.
        /// </summary>
        public GhostSearch(object instance)
        {
            mInstance = instance;
        }
        public bool GhostByInstance(Ghost ghost)
        {
            if (ghost.InstanceAssigned(mInstance)) { return true; }
            return false;
        }

        public GhostSearch(long id)
        {
            mGhostId = id;
        }
        public bool GhostByIndex(Ghost ghost)
        {
            if (ghost.TorrovioId == mGhostId) { return true; }
            return false;
        }

        /// <summary>
        /// This string serves both GhostByContainerUniqueIdentifier and GhostByUnderlyingTypeName.
        /// </summary>
        public GhostSearch(string containerUniqueIdentifier)
        {
            mContainerUniqueIdentifier = containerUniqueIdentifier;
        }
        public bool GhostByContainerUniqueIdentifier(Ghost ghost)
        {
            if (ghost.ContainerControlIdentifier.Value.Equals(mContainerUniqueIdentifier)) { return true; }
            return false;
        }
        public bool GhostByUnderlyingTypeName(Ghost ghost)
        {
            // Ghosts with no underlying type name never match.
            if (string.IsNullOrEmpty(ghost.UnderlyingTypeName)) { return false; }
            if (mContainerUniqueIdentifier.Equals(ghost.UnderlyingTypeName)) { return true; }
            return false;
        }

        /// <summary>
        /// A direction outside 0..3 leaves mDirectionIndex at its default of 0, the left direction.
        /// Example: 5 searches by left position.
        /// </summary>
        public GhostSearch(int directionIndex, int index)
        {
            if (directionIndex < 0 || directionIndex > 3)
            {
                directionIndex = 0;
            }
            else
            {
                mDirectionIndex = directionIndex;
            }

            mIndex = index;
        }
        /// <summary>
        /// Directions map 0 to left, 1 to right, 2 to top and 3 to bottom. A ghost matches only
        /// when that position is unchanged and its value equals the index.
        /// </summary>
        public bool GhostByRelativePositionIndex(Ghost ghost)
        {
            switch (mDirectionIndex)
            {
                case 0:
                    if (!ghost.LeftRelativePosition.Changed && mIndex == ghost.LeftRelativePosition.Value)
                    {
                        return true;
                    }
                    break;

                case 2:
                    if (!ghost.TopRelativePosition.Changed && mIndex == ghost.TopRelativePosition.Value)
                    {
                        return true;
                    }
                    break;

                case 1:
                    if (!ghost.RightRelativePosition.Changed && mIndex == ghost.RightRelativePosition.Value)
                    {
                        return true;
                    }
                    break;

                case 3:
                    if (!ghost.BottomRelativePosition.Changed && mIndex == ghost.BottomRelativePosition.Value)
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        public GhostSearch(int directionIndex, object neighbor)
        {
            if (directionIndex < 0 || directionIndex > 3)
            {
                directionIndex = 0;
            }
            else
            {
                mDirectionIndex = directionIndex;
            }

            mNeighbor = neighbor;
        }
        public bool GhostByNeighbor(Ghost ghost)
        {
            // Compares the parent's neighbor result with the stored neighbor by reference.
            if (ghost.Parent.GetNeighborOfChild(mDirectionIndex, ghost.Instance) == mNeighbor) { return true; }
            return false;
        }

        readonly private object mInstance;
        readonly private long mGhostId;
        readonly private string mContainerUniqueIdentifier;
        readonly private int mIndex;
        readonly private int mDirectionIndex;
        readonly private object mNeighbor;
    }
    #endregion
}
