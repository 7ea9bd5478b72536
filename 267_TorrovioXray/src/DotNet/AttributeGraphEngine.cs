/*
 * Builds and queries a per-container tree that tells sibling controls apart by their attribute
 * values. Solve starts a fresh graph. AddAttributePath then groups the ghosts by one attribute and
 * recurses. A value held by a single ghost ends in a leaf vertex. A value shared by several ghosts
 * gets a vertex for the attribute that GetUniqueAttribute picks, with a deeper subtree below it.
 * InsertControl later walks the tree from the root using a live control's values to find its
 * ghost, and in Graph mode it grows the tree when nothing matches. UpdateTypeBranch rebuilds one
 * type's subtree, and CalculateContainerIds writes each leaf ghost's attribute path from the edge
 * values met on the way down.
 */
namespace Torrovio.Xray.DotNet;

using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Static class that examine Attributes and Translation Values
/// to resolve controls at runtime using a Graph (tree).
/// </summary>
public static class AttributeGraphEngine
{
    /// <summary>
    /// The name of this class for use in logging.
    /// </summary>
    private const string ClassName = nameof(AttributeGraphEngine);

    /// <summary>
    /// Method for optimizing constituent ghosts using the attribute graph.
    /// </summary>
    /// <param name="container">The ancestor container for the list of ghosts.</param>
    /// <param name="ghosts">The list of ghosts that is a constituent of the conatiner.</param>
    /// <param name="frameworkServices">The instance of the framework services for the given control type.</param>
    public static void Solve(Ghost container, IList<Ghost> ghosts, IFrameworkServices frameworkServices)
    {
        string methodName = nameof(Solve);
        string fullMethodName = Utilities.GetMethodName(ClassName, methodName);

        // An empty list returns before the statistics counter or a new graph is touched, so any
        // existing container.Graph stays as it was.
        if (ghosts.Count == 0)
        {
            return;
        }

        Log.Verbose($"{fullMethodName}: For {ghosts.Count} ghosts");

        // Statistics
        Statistics.Instance.TotalSolves++;

        // Replaces any previous graph; the root vertex's AttributeName decides the first split,
        // and every vertex added later goes into this same graph object.
        container.Graph = new Graph();

        AddAttributePath(container, container.Graph.RootVertex, container.Graph.RootVertex.AttributeName, ghosts, frameworkServices);

        // Notification is optional here and is skipped when no services object is passed; the
        // calls inside AddAttributePath are made without such a check.
        if (frameworkServices != null)
        {
            frameworkServices.NotifyXrayEvent(methodName, "Container=" + container, TraceLevel.Verbose);
        }
    }

    /// <summary>
    /// Method for creating an attribute graph for controls.
    /// </summary>
    /// <param name="container">The ancestor container for the list of ghosts.</param>
    /// <param name="sourceVertex">The vertex for attributes to be added to.</param>
    /// <param name="attributeName">The name of the attribute to be used as the selection criteria.</param>
    /// <param name="ghosts">The list of ghosts that is a constituent of the conatiner.</param>
    /// <param name="frameworkServices">The instance of the framework services for the given control type.</param>
    public static void AddAttributePath(Ghost container, Vertex sourceVertex, string attributeName, IList<Ghost> ghosts, IFrameworkServices frameworkServices)
    {
        string methodName = nameof(AddAttributePath);
        string fullMethodName = Utilities.GetMethodName(ClassName, methodName);

        Log.Info($"{fullMethodName}: Vertex={sourceVertex}, attribute={attributeName}, ghost count={ghosts.Count}");

        // Groups the ghosts by their value of attributeName; each key becomes the value carried by
        // one outgoing edge of sourceVertex.
        AttributeBuckets attributeBuckets = AttributeBuckets.GetAttributeBuckets(ghosts, attributeName);

        // With no buckets no edge is added, so sourceVertex stays childless; InsertControl treats
        // an edgeless vertex as a leaf and throws if it holds no ghost.
        if (attributeBuckets.Count == 0)
        {
            Log.Error(fullMethodName + " - No Ghosts have attribute value for " + attributeName + ".");
            frameworkServices.NotifyXrayEvent(methodName, fullMethodName + " - No Controls have attribute value for " + attributeName + ".", TraceLevel.Error);
            return;
        }

        // Walk the ghosts sorted into buckets by their attribute values
        foreach (KeyValuePair<string, List<Ghost>> keyPair in attributeBuckets)
        {
            string attributeValue = keyPair.Key;

            List<Ghost> bucketGhosts = keyPair.Value;

            // Check to see if Controls are still there
            Vertex target = null;

            // An empty bucket leaves target null, and the edge added after these branches then
            // points to no vertex; InternalCalculateContainerIds skips such edges.
            if (bucketGhosts.Count == 0)
            {
                frameworkServices.NotifyXrayEvent(methodName, "No Controls: " + attributeName + "- " + attributeValue, TraceLevel.Error);
            }
            else if (bucketGhosts.Count == 1)
            {
                // Found only one.
                Ghost leafGhost = bucketGhosts[0];
                // One ghost for this value means the value alone identifies it, so the edge ends
                // in a leaf vertex that holds the ghost.
                target = container.Graph.AddVertex(leafGhost);
            }
            else if (bucketGhosts.Count > 1)
            {
                // We need to find another attribute which results in unique Ghosts.
                string nextUniqueAttribute = GetUniqueAttribute(container, bucketGhosts);

                if (!string.IsNullOrEmpty(nextUniqueAttribute))
                {
                    // A non-empty name is returned only when that attribute has at least two
                    // values here, so each recursive call works on strictly smaller buckets and
                    // the recursion ends.
                    target = container.Graph.AddVertex(nextUniqueAttribute);

                    // Add another subtree...
                    AddAttributePath(container, target, nextUniqueAttribute, bucketGhosts, frameworkServices);
                }
                else
                {
                    // All ghosts in this bucket have the same exact attribute values => identical.
                    frameworkServices.NotifyXrayEvent("AddAttributePath", "Could not solve for for control type " + bucketGhosts[0].RealTypeName, TraceLevel.Warning);

                    // Clearing AttributePath marks these indistinguishable ghosts as unresolved;
                    // target stays null for the edge added below.
                    foreach (Ghost bucketGhost in bucketGhosts)
                    {
                        bucketGhost.AttributePath = string.Empty;
                    }
                }
            }

            int weight;
            // Type edges get a fixed weight of 100000; any other attribute's weight is read from
            // the first ghost in the bucket, so that ghost must carry attributeName in its
            // collection.
            if (attributeName.Equals("Type"))
            {
                weight = 100000;
            }
            else
            {
                weight = bucketGhosts[0].Attributes.AttributeCollectionDictionary[attributeName].Weight;
            }

            // The edge stores the bucket's value; InsertControl compares a live control's value
            // with it to choose the branch.
            Edge edge = new Edge(sourceVertex, target, attributeValue, weight);
            container.Graph.AddEdge(sourceVertex, edge);
        }  // End of the foreach loop over the buckets
    }

    /// <summary>
    /// Locates (or inserts) the ghost for a runtime control by traversing the container's attribute graph.
    /// </summary>
    /// <param name="parent">The container holding the graph.</param>
    /// <param name="instance">The runtime control.</param>
    /// <param name="frameworkServices">The services interface to be used.</param>
    /// <returns>The ghost matched to the control, or null.</returns>
    public static Ghost InsertControl(Ghost parent, object instance, IFrameworkServices frameworkServices)
    {
        string methodName = Utilities.GetMethodName(ClassName, "InsertControl");
        Log.Info($"{methodName}: {parent} - {instance}");

        // Only use this technique if there's a graph available
        Graph graph = parent.Graph;

        // Without a graph built by Solve this technique does not apply, and null is returned with
        // nothing changed.
        if (graph == null)
        {
            return null;
        }

        // Get the unified (supported) version of the control type.
        string unifiedTypeName = UnifiedTypeAttributeDictionary
                                                .GetTypeAttributeDictionary(frameworkServices)
                                                .GetSupportedTypeName(instance.GetType());

        // Traverse the graph based on Attribute-Value pairs...
        Vertex sourceVertex = graph.RootVertex;

        // Each pass either returns or moves sourceVertex one edge down. The loop therefore ends at
        // a leaf, on an unmatched value, or when a followed edge has no target vertex.
        while (sourceVertex != null)
        {
            Ghost newGhost = null;

            // No outgoing edges means this is a leaf; AddAttributePath only ever puts a ghost on
            // such vertices, so a ghostless leaf is treated as an invalid state.
            IList<Edge> edges = graph.GetEdges(sourceVertex);

            // Derive if we have found our control...
            if (edges.Count == 0)
            {
                if (sourceVertex.Ghost == null)
                {
                    throw new System.InvalidOperationException($"{methodName} - Vertex Ghost is Null : {sourceVertex}.");
                }

                // Then we are at a LEAF
                // 1) If instance is already assigned by another technique, just return the ghost
                if (sourceVertex.Ghost.InstanceAssigned(instance) && sourceVertex.Ghost.XrayTechniqueUsed != XrayTechniqueEnum.Combinatorial)
                {
                    // This ghost was already assigned by another process; therefore, just return the ghost.
                    return sourceVertex.Ghost;
                }

                // Means the instance is compatible with the translation value i.e. the root control...
                // 2) Hit will prevent the creation of an unecessary ghost...
                if (frameworkServices.IsCompatible(sourceVertex.Ghost, instance))
                {
                    // This check is for properties with same values as parents.
                    if (sourceVertex.Ghost.HasInstance && sourceVertex.Ghost.XrayTechniqueUsed != XrayTechniqueEnum.Combinatorial)
                    {
                        // A compatible leaf that already holds an instance still takes the new one
                        // and is counted as a clone. Ghosts marked Combinatorial skip this branch
                        // and are reassigned as a plain match instead.
                        frameworkServices.NotifyXrayEvent("InsertControl", $"Control={sourceVertex.Ghost}, {sourceVertex.Ghost} and {frameworkServices.ObjectToString(instance)} are clones!", TraceLevel.Verbose);

                        // We have a locator for the instance. Even if this is a clone, the locator may still be helpful for debugging purposes.
                        sourceVertex.Ghost.AssignInstance(instance);

                        // The clone counter and the assignment label record which technique
                        // matched this ghost.
                        sourceVertex.Ghost.AssignedByAttributePathClone++;
                        sourceVertex.Ghost.TorrovioIdAssignment = "Attribute Path Clone";
                    }
                    else
                    {
                        // This ghost doesn't have an instance assigned, so assign.
                        sourceVertex.Ghost.AssignInstance(instance);

                        // First match for this leaf's ghost through the tree.
                        sourceVertex.Ghost.AssignedByAttributePath++;
                        sourceVertex.Ghost.TorrovioIdAssignment = "Attribute Path";
                    }

                    // Set on both branches, so a ghost created earlier as Combinatorial becomes
                    // AttributePath at its next match.
                    sourceVertex.Ghost.XrayTechniqueUsed = XrayTechniqueEnum.AttributePath;

                    // Refreshes the ghost's extended attributes from the live instance before it
                    // is returned.
                    ControlIdentificationEngine.UpdateAttributes(sourceVertex.Ghost, instance, AttributeTypesEnum.NotInRuntimeCacheExtended, false);

                    return sourceVertex.Ghost;
                }
                else
                {
                    // Obviously, the instance does not fall into the same bucket so we can create a new Ghost here at this leaf.
                    if (XrayMain.OperationModes.IsSet(XrayOperationModes.Graph))
                    {
                        // Reached only in Graph mode. Otherwise the leaf block is left, the loop
                        // over the empty edge list finds nothing, and the method returns null
                        // further down.
                        Statistics.Instance.TotalNewGhosts++;

                        // This means there wasn't enough different attributes to discover the instance... such as for cloned controls.
                        // Let's be lenient and provide the most granular control for the clone...
                        newGhost = Ghost.CreateTempGhost(parent, instance, frameworkServices);
                        // The new ghost for the unmatched instance is marked as inserted and so
                        // differs from ghosts built by Solve.
                        newGhost.IsInserted = true;

                        // Only has limited data
                        ControlIdentificationEngine.UpdateAttributes(newGhost, instance, AttributeTypesEnum.NotInRuntimeCacheExtended, false);

                        // There is/are more attribute(s), so we have to do more work...
                        // Let's just create a new sub branch for where we took over...
                        List<Ghost> ghosts = new () { sourceVertex.Ghost, newGhost };

                        // Need to create a new sub branch...
                        string nextUniqueAttribute = GetUniqueAttribute(parent, ghosts);

                        // No attribute separates the old leaf ghost from the new one. The vertex's
                        // ghost is cleared, the local walk ends, and null is returned; the vertex
                        // stays in the graph without a ghost.
                        if (string.IsNullOrEmpty(nextUniqueAttribute))
                        {
                            // Then the two controls are identical; they reside at the same offset from the root control.
                            // This should never happen...

                            // Deletes the ghost but does not dispose of it.
                            sourceVertex.Ghost = null;
                            sourceVertex = null;

                            frameworkServices.NotifyXrayEvent("InsertControl", "Attribute Path Ran out of attributes for " + frameworkServices.ObjectToString(instance) + "!", TraceLevel.Warning);

                            return null;
                        }

                        // The id is assigned before the ghost joins the parent's list and is
                        // recomputed by UpdateTorrovioId after it has joined.
                        newGhost.AssignTorrovioId();
                        newGhost.AssignInstance(instance);
                        GhostList.AddGhost(parent, newGhost);

                        // Need to update it because its folderized id and constructed id has changed...
                        newGhost.UpdateTorrovioId();

                        newGhost.AssignedByAttributePathCreate++;
                        newGhost.TorrovioIdAssignment = "Attribute Path Create";

                        // Marking Combinatorial lets a later match at this leaf bypass the early
                        // return for already assigned ghosts and be reassigned.
                        newGhost.XrayTechniqueUsed = XrayTechniqueEnum.Combinatorial;

                        frameworkServices.NotifyXrayEvent("ControlDiscovered", "Control=" + frameworkServices.ObjectToString(instance) + ", " + newGhost, TraceLevel.Info);

                        // At a leaf if we haven't noticed.. so reset the source vertex.
                        sourceVertex.Reset(nextUniqueAttribute);  // Sets localSource.Ghost=null;

                        // The former leaf is reset into an attribute vertex for
                        // nextUniqueAttribute, and AddAttributePath hangs one leaf per ghost below
                        // it, splitting both on that attribute.
                        AddAttributePath(parent, sourceVertex, nextUniqueAttribute, ghosts, frameworkServices);

                        return newGhost;
                    }
                }
            }

            // For At an intermediate vertex (meaning there's edges...): ensure the edge is actually there and event potentially insert a new vertex
            string attr = sourceVertex.AttributeName;
            // attrVal is the live control's value for this vertex's attribute; for Type the
            // unified supported type name is used rather than the raw runtime type.
            object attrVal = null;

            // If the vertex represents the type name, then we'll use the supported type
            // when evaluating whether the edge exists in the tree.  Of course, this is
            // only important when using combinatorial techniques; otherwise, the control
            // wouldn't be in the committed tree.
            if (attr.Equals("Type"))
            {
                attrVal = unifiedTypeName;
            }
            else if (!frameworkServices.GetAttributeValue(instance, attr, out attrVal))
            {
                // A control that cannot report the vertex's attribute stops the walk with an
                // exception rather than a null result.
                throw new System.InvalidOperationException($"Unable to get {attr} from {unifiedTypeName}.");
            }

            bool edgeFound = false;

            // Traverse the intermediate edges.
            foreach (Edge edge in edges)
            {
                // For attributes other than Type, both the live value and the edge value are
                // hashed. A match is accepted when the hashed live value equals either the stored
                // edge value unchanged or that value hashed.
                string attrValStr = attrVal.ToString();
                string edgeVal = edge.AttributeValue;

                // Don't hash type names
                if (!attr.Equals("Type"))
                {
                    // Hash the attribute values
                    attrValStr = Torrovio.Xray.Cryptography.XrayHash.Hash(attrValStr);
                    edgeVal = Torrovio.Xray.Cryptography.XrayHash.Hash(edge.AttributeValue);
                }

                // Compare the hashed attribute values for control matches
                if (attrValStr.Equals(edge.AttributeValue) || attrValStr.Equals(edgeVal))
                {
                    // Only the first matching edge is followed; later edges with the same value
                    // are never visited.
                    sourceVertex = edge.Target;
                    edgeFound = true;
                    break;
                }
            }

            if (!edgeFound)
            {
                // Outside Graph mode an unknown value ends the search with null and leaves the
                // graph unchanged.
                if (!XrayMain.OperationModes.IsSet(XrayOperationModes.Graph))
                {
                    return null;
                }

                // The new ghost and a new edge are added under the current vertex, so the tree
                // grows by one leaf for this value.
                Statistics.Instance.TotalNewGhosts++;

                // Then hook up new attribute node...
                newGhost = Ghost.CreateGhost(parent, instance, true, frameworkServices);

                // But, we have more attributes to calculate to update the newghost...
                ControlIdentificationEngine.UpdateAttributes(newGhost, instance, AttributeTypesEnum.NotInRuntimeCacheExtended, false);

                // Methodology assignment
                newGhost.AssignedByAttributePathCreate++;
                newGhost.TorrovioIdAssignment = "Attribute Path Create";

                newGhost.XrayTechniqueUsed = XrayTechniqueEnum.Combinatorial;

                // The new ghost becomes a leaf directly below the current vertex, so a later
                // control with the same value stops here.
                Vertex newTarget = parent.Graph.AddVertex(newGhost);

                int weight;
                if (attr.Equals("Type"))
                {
                    weight = 100000;
                }
                else
                {
                    // The weight is read from the new ghost's attributes after UpdateAttributes
                    // has filled them, following the same Type rule as AddAttributePath.
                    weight = newGhost.Attributes.AttributeCollectionDictionary[attr].Weight;
                }

                // The edge carries the live value read above, so the next walk for an equal value
                // takes this branch.
                Edge newEdge = new Edge(sourceVertex, newTarget, attrVal, weight);
                graph.AddEdge(sourceVertex, newEdge);

                // Even though this is a new ghost, that doesn't mean that we'll get a new control... but we aren't considering type names here.
                return newGhost;
            }
        }

        // Reached when a followed edge had no target vertex, such as the edge AddAttributePath
        // adds for an empty bucket.
        return null;
    }

    /// <summary>
    /// Updates the branch of the type in the tree. This includes insuring that the Ghost in any leaf is updated.
    /// </summary>
    /// <param name="container">The container with the tree to update.</param>
    /// <param name="typeName">The type name of the Controls to be updated.</param>
    /// <param name="ghosts">The list of Ghosts corresponding to the type.</param>
    /// <param name="frameworkServices">The services interface to be used.</param>
    public static void UpdateTypeBranch(Ghost container, string typeName, IList<Ghost> ghosts, IFrameworkServices frameworkServices)
    {
        string methodName = Utilities.GetMethodName(ClassName, "UpdateTypeBranch");

        // Get edges to root with value = typeName.
        foreach (Edge edge in container.Graph.GetEdges(container.Graph.RootVertex))
        {
            // Make sure we've got the edge.
            if (edge.AttributeValue == typeName)
            {
                // Remove target and replace with the appropriate target.
                AttributeGraphEngine.RemoveVertex(container.Graph, edge.Target);
                // The old subtree has already been removed recursively at this point; the root
                // edge itself is kept and repointed to the new vertex t below.
                Vertex t;

                // Now target later to modify is a leaf.
                if (ghosts.Count == 1)
                {
                    // A single ghost needs no further split, so the edge now ends in a leaf.
                    t = container.Graph.AddVertex(ghosts[0]);
                    edge.Target = t;
                }
                else
                {
                    // Get next attribute for solve of equal ghosts types.
                    string nextAttribute = AttributeGraphEngine.GetUniqueAttribute(container, ghosts);

                    // Again, we have more branches to solve...
                    t = container.Graph.AddVertex(nextAttribute);
                    // Several ghosts of this type are split again under the attribute with the
                    // most distinct values, reusing AddAttributePath.
                    edge.Target = t;
                    AttributeGraphEngine.AddAttributePath(container, t, nextAttribute, ghosts, frameworkServices);
                }

                // The walk below starts at t rather than the root, so the type step of the path is
                // built here. Example: typeName Button gives ↨Type═Button, and a Text edge with
                // value OK below t then appends ♦Text═OK, because the prefix does not end with ↨.
                string partDiscAttributeValue = "↨Type═" + typeName;
                AttributeGraphEngine.InternalCalculateContainerIds(container.Graph, t, partDiscAttributeValue);
                // Only the first root edge whose value equals typeName is rebuilt; if none
                // matches, the graph is left unchanged.
                return;
            }
        }
    }

    /// <summary>
    /// Method for selecting a bucket of Ghosts based on an Attribute value.
    /// </summary>
    /// <param name="ghosts">The list of ghosts to consider.</param>
    /// <param name="attributeName">The name of the attribute.</param>
    /// <param name="attributeValue">The attribute value to search for.</param>
    /// <returns>The list of Ghosts corresponding to the attribute value.</returns>
    public static IList<Ghost> GetGhosts(IList<Ghost> ghosts, string attributeName, string attributeValue)
    {
        // Lesson: Had to create a new list in case we were adding the new target
        //         which pointed to the source... avoiding a circular path.
        List<Ghost> aList = new();

        // The original list is only read; matches go into a new list in input order.
        foreach (var ghost in ghosts)
        {
            // Compares each ghost's value for attributeName with Equals, so every ghost must have
            // that attribute.
            if (ghost[attributeName].Value.Equals(attributeValue))
            {
                aList.Add(ghost);
            }
        }

        // An empty list is returned when no ghost has the value.
        return aList;
    }

    /// <summary>
    /// Method for finding the next unique (differentiating) attribute in a bucket of Ghosts based on their attributes.
    /// </summary>
    /// <param name="container">The Ghost used to get the list of attributes known about for all Controls.</param>
    /// <param name="ghosts">The list of Ghosts, used to differentiate them.</param>
    /// <returns>The next differentiating attribute name.</returns>
    public static string GetUniqueAttribute(Ghost container, IList<Ghost> ghosts)
    {
        string methodName = Utilities.GetMethodName(ClassName, nameof(GetUniqueAttribute));

        // Each entry's Value.Count is compared below as the number of different values the
        // attribute takes across the ghosts.
        AttributeCounts attributeCounts = AttributeCounts.CalculateAttributeCounts(ghosts);

        int maxValuesPerAttribute = 0;
        string bestAttributeName = string.Empty;

        // Now, let's find the max thats equal to the ghost collection size (or the next unique).
        foreach (KeyValuePair<string, ValueCounts> outerKeyPair in attributeCounts)
        {
            // Equal counts are settled by weights read from the first ghost, and the earlier
            // attribute is kept unless the new one weighs strictly more. Example: Text with 3
            // values and weight 5, then Name with 3 values and weight 8, gives Name.
            if (outerKeyPair.Value.Count == maxValuesPerAttribute)
            {
                // Then there's a tie in the counts, so use the attribute weights to determine,
                // which is the best path.
                if (ghosts[0].Attributes.AttributeCollectionDictionary[outerKeyPair.Key].Weight > ghosts[0].Attributes.AttributeCollectionDictionary[bestAttributeName].Weight)
                {
                    bestAttributeName = outerKeyPair.Key;
                    continue;
                }
                else
                {
                    continue;
                }
            }

            // Lower counts never displace the current best attribute.
            if (outerKeyPair.Value.Count <= maxValuesPerAttribute)
            {
                // Fewer distinct values than the best so far.
                continue;
            }

            // A strictly higher count takes over, regardless of weight.
            maxValuesPerAttribute = outerKeyPair.Value.Count;
            bestAttributeName = outerKeyPair.Key;
        }

        // A maximum of 1 means every attribute has a single value across all the ghosts, so none
        // can split them. With no attributes counted, the maximum stays 0 and the initial empty
        // name is returned as well.
        if (maxValuesPerAttribute == 1)
        {
            // That means that all the ghosts are completely parallel...
            return string.Empty;
        }

        // A Unique Attribute has been found... so further partioning the controls is possible...
        return bestAttributeName;
    }

    /// <summary>
    /// Recursively removes a vertex and all of its descendants from the graph.
    /// </summary>
    /// <param name="graph">The graph to modify.</param>
    /// <param name="start">The vertex to remove.</param>
    public static void RemoveVertex(Graph graph, Vertex start)
    {
        string methodName = Utilities.GetMethodName(ClassName, nameof(RemoveVertex));

        // The edges are read once, then the children are removed depth first before the vertex
        // itself, so the whole subtree leaves the graph.
        IList<Edge> edges = graph.GetEdges(start);

        foreach (Edge edge in edges)
        {
            RemoveVertex(graph, edge.Target);
        }

        graph.RemoveVertex(start);
    }

    /// <summary>
    /// A recursive function that assigns the attribute path to each leaf ghost below a vertex.
    /// </summary>
    /// <param name="graph">The graph to examine.</param>
    /// <param name="vertex">The current vertex.</param>
    /// <param name="path">The path built so far.</param>
    private static void InternalCalculateContainerIds(Graph graph, Vertex vertex, string path)
    {
        // Null targets end the recursion quietly.
        if (vertex == null)
        {
            return;
        }

        // A vertex holding a ghost is treated as a leaf and receives the accumulated path; its
        // edges, if any, are not followed.
        if (vertex.Ghost != null)
        {
            // Leaf Node...
            vertex.Ghost.AttributePath = path;
        }
        else
        {
            // Traverse...
            foreach (Edge edge in graph.GetEdges(vertex))
            {
                if (edge.Target != null)
                {
                    string fixedPath = path;
                    string attributeName = vertex.AttributeName;
                    string attributeValue = edge.AttributeValue;

                    // Edge values recognised as UI controls are replaced by a control reference
                    // before they are joined into the path.
                    if (XrayMain.IsUIControl(attributeValue))
                    {
                        attributeValue = XrayMain.GetControlReference(attributeValue);
                    }

                    // Search for leading edge character... and include correctly...
                    if (fixedPath.Equals(string.Empty) || (fixedPath.EndsWith("↨")))
                    {
                        // Directly after the starting ↨, or when the path is empty, the pair is
                        // appended without a separator; otherwise pairs are joined with ♦.
                        // Example: ↨ then Type═Button then Text═OK gives ↨Type═Button♦Text═OK.
                        fixedPath = path + attributeName + "═" + attributeValue;
                    }
                    else
                    {
                        fixedPath = $"{path}♦{attributeName}═{attributeValue}";
                    }

                    // Each branch gets its own copy of the path, so sibling leaves never see each
                    // other's pairs.
                    InternalCalculateContainerIds(graph, edge.Target, fixedPath);
                }
            }
        }
    }

    /// <summary>
    /// A recursive function calculates the true attribute path (ids) for each ghost based on the graph.
    /// </summary>
    /// <param name="container">The Ghost to calculate on.</param>
    public static void CalculateContainerIds(Ghost container)
    {
        // Without a graph, or with a graph that has no edges, every ghost keeps its current
        // AttributePath.
        if (container.Graph == null)
        {
            return;
        }

        if (container.Graph.EdgeCount() == 0)
        {
            return;
        }

        Graph graph = container.Graph;
        Vertex vertex = container.Graph.RootVertex;
        // The path starts with ↨ so that the first pair is joined without a ♦ separator.
        string path = "↨";

        AttributeGraphEngine.InternalCalculateContainerIds(graph, vertex, path);
        return;
    }
}
