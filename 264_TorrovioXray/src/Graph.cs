/*
 * Holds a decision graph over ghost attributes. Attribute vertices name an attribute, and their
 * outgoing edges are labelled with values of that attribute. Ghost vertices wrap one ghost and end
 * a path. Starting at the "Type" root vertex, FindCollision and GetGhost follow, at each attribute
 * vertex, the edge whose value matches, until they reach a ghost vertex. Adjacency is kept in a
 * dictionary keyed by Vertex reference, and for JSON each edge refers to its end vertices by Id.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace Torrovio.Xray
{
    public class Vertex
    {
        /// <summary>
        /// Every vertex starts with Id 0, an empty attribute name and no ghost; the public
        /// constructors then set one of the two roles.
        /// </summary>
        private Vertex()
        {
            Id = 0;
            AttributeName = string.Empty;
            Ghost = null;
        }

        public Vertex(string attributeName) : this()
        {
            AttributeName = attributeName;
        }

        public Vertex(Ghost ghost) : this()
        {
            Ghost = ghost;
        }

        public long Id { get; set; }

        [ReadOnly(true)]
        public string AttributeName { get; set; }

        /// <summary>
        /// Serialized through MinimalGhostConverter rather than as a full ghost.
        /// </summary>
        [JsonConverter(typeof(MinimalGhostConverter))]
        public Ghost Ghost { get; set; }


        public void Reset(string attributeName)
        {
            AttributeName = attributeName;
            Ghost = null;
        }

        public void Reset(Ghost ghost)
        {
            AttributeName = string.Empty;
            Ghost = ghost;
        }

        /// <summary>Returns a string that represents the current object.</summary>
        public override string ToString()
        {
            if (Ghost != null) { return $"{Ghost}"; }
            return AttributeName ?? "";
        }
    }

    #pragma warning disable CA1036 // Override methods on comparable types

    /// <summary>A weighted edge between two vertices, labelled with an attribute value.</summary>
    public class Edge
    {
        public Edge(Vertex sourceVertex, Vertex targetVertex, object attributeValue, int weight)
        {
            Source = sourceVertex;
            Target = targetVertex;
            Weight = weight;
            // The value is stored as text, so all later comparisons are string comparisons; a null
            // value throws here.
            AttributeValue = attributeValue.ToString();
        }

        public string AttributeValue { get; set; }

        #region do not delete ************************** IMPORTANT *********************************************
        // Do not delete the pair of Source & Target ID properties and Source & Target properties, especially the ID properties,
        // because the first part of the IF statement below handles files created from Xray V6.1 and earlier. 
        // This was a major release of Xray and these new ID properties were introduced on LDO Winter '18.
        //
        // We still need to handle the earlier file format, encapsulate older json in a new json with file version number, 
        // add migration code based on versioning, and then delete Source & Target ID properties.

        [JsonProperty("Source")]
        [DefaultValue(-1)]
        public long SourceId { get { return Source.Id; } }

        /// <summary>
        /// A missing target is written as -1 rather than null.
        /// </summary>
        [JsonProperty("Target")]
        [DefaultValue(-1)]
        public long? TargetId { get { return Target != null ? Target.Id : -1L; } }

        /// <summary>
        /// The #endregion line sits between this attribute and the property, but region directives
        /// do not separate them, so Source is still not serialized.
        /// </summary>
        [JsonIgnore]
        #endregion
        public Vertex Source { get; set; }

        [JsonIgnore]
        public Vertex Target { get; set; }

        public int Weight { get; set; }

        public override string ToString() { return $"[{Source}]->[{Target}], Weight={Weight}, Value={AttributeValue}"; }
    }

    /// <summary>Graph of attribute vertices and ghost vertices, connected by attribute value edges.</summary>
    public class Graph
    {
        public Graph()
        {
            // AddVertex returns the existing root only once RootVertex is set; here it is still
            // null, so a new "Type" vertex is created.
            RootVertex = AddVertex("Type");
        }

        [JsonIgnore]
        public Vertex RootVertex { get; set; }

        public IEnumerable<Vertex> Vertices { get { return mVertices.Keys; } }
        public IEnumerable<List<Edge>> EdgeLists { get { return mVertices.Values; } }

        /// <summary>
        /// True when some vertex with this attribute name has no outgoing edges.
        /// </summary>
        public bool IsDuplicateVertex(string attributeName)
        {
            foreach (Vertex vertex in mVertices.Keys)
            {
                if (vertex.AttributeName == attributeName
                    && GetEdges(vertex).Count == 0)
                {
                    return true;
                }
            }

            return false;
        }

        public Vertex AddVertex(string attributeName)
        {
            // Requests for "Type" reuse the root, so the graph holds only one "Type" vertex
            // created this way.
            if (attributeName.Equals("Type") && RootVertex != null) { return RootVertex; }

            Vertex vertex = new Vertex(attributeName);
            List<Edge> edges = new List<Edge>();
            // Vertex has no equality override in this code, so each new vertex is its own key;
            // adding the same instance twice throws.
            mVertices.Add(vertex, edges);
            return vertex;
        }

        public Vertex AddVertex(Ghost ghost)
        {
            Vertex vertex = new Vertex(ghost);
            List<Edge> edges = new List<Edge>();
            mVertices.Add(vertex, edges);
            return vertex;
        }

        public void RemoveVertex(Vertex vertex)
        {
            // Only the vertex and its own outgoing list are removed; edges elsewhere that target
            // it remain.
            mVertices.Remove(vertex);
        }

        public void AddEdge(Vertex vertex, Edge edge)
        {
            // Throws if the vertex was never added to this graph.
            mVertices[vertex].Add(edge);
        }

        public void RemoveEdge(Vertex vertex, Edge edge)
        {
            mVertices[vertex].Remove(edge);
        }

        public IList<Edge> GetEdges(Vertex vertex)
        {
            // Returns the live list, not a copy.
            return mVertices[vertex];
        }

        public int VertexCount()
        {
            return mVertices.Keys.Count;
        }

        public int EdgeCount()
        {
            int output = 0;
            foreach (List<Edge> edges in mVertices.Values)
            {
                output += edges.Count;
            }
            return output;
        }

        private bool FindAttribute(Vertex root, string attributeName)
        {
            // Searches depth-first from root along every outgoing edge. Ghost vertices have an
            // empty name and no edges, so they end a branch.
            if (root.AttributeName.Equals(attributeName)) { return true; }
            foreach (Edge edge in mVertices[root])
            {
                if (FindAttribute(edge.Target, attributeName)) { return true; }
            }
            return false;
        }

        public bool UsesAttribute(string typeName, string attributeName)
        {
            Vertex typeVertex = null;
            // The type's subtree is the target of the root edge whose value equals typeName;
            // without one, the attribute is not used.
            foreach (Edge edge in mVertices[RootVertex])
            {
                if (edge.AttributeValue.Equals(typeName))
                {
                    typeVertex = edge.Target;
                    break;
                }
            }

            if (typeVertex == null) { return false; }

            return FindAttribute(typeVertex, attributeName);
        }

        public Ghost FindCollision(Ghost newGhost)
        {
            Vertex iter = RootVertex;
            // Stops only on a ghost vertex. A missing attribute on the new ghost, or no edge with
            // its value, returns null.
            while (iter.Ghost == null)
            {
                string attributeName = iter.AttributeName;
                string attributeValue = null;
                if (!newGhost.GetAttributeValue(attributeName, out attributeValue))
                {
                    return null;
                }

                bool found = false;
                foreach (Edge edge in mVertices[iter])
                {
                    if (edge.AttributeValue.Equals(attributeValue.ToString()))
                    {
                        found = true;
                        iter = edge.Target;
                        break;
                    }
                }

                if (!found) { return null; }
            }

            return iter.Ghost;
        }

        /// <summary>
        /// Example: "↨Type♦Text↨" loses its outer root markers and splits into ["Type", "Text"].
        /// Null or empty input gives an empty array.
        /// </summary>
        public static string[] GetAttributePathSegments(string attributePath)
        {
            if (string.IsNullOrEmpty(attributePath))
            {
                return new string[0];
            }

            return attributePath.Trim(attributeRoot).Split(attributeSeperator);
        }

        public Ghost GetGhost(string attributePath)
        {
            Vertex iter = RootVertex;

            string cleanedPath = attributePath.Trim(attributeRoot);
            string[] pathSegments = ContainerIdUtils.SplitTorrovioId(cleanedPath, new[] { attributeSeperator }, '╠', '╣');
            foreach (string path in pathSegments)
            {
                // Each segment is split into an attribute name and a value; the value is read from
                // index 1.
                string[] pair = ContainerIdUtils.SplitTorrovioId(path, new[] { '═' }, '╠', '╣');
                string attributeName = pair[0];
                string attributeValue = pair[1];

                // Segments whose name differs from the current vertex are skipped, and when no
                // edge value matches, iter stays where it is. The result is null unless the walk
                // ends on a ghost vertex.
                if (attributeName == iter.AttributeName)
                {
                    foreach (Edge edge in mVertices[iter])
                    {
                        if (edge.AttributeValue.Equals(attributeValue))
                        {
                            iter = edge.Target;
                            break;
                        }
                    }
                }
            }

            return iter.Ghost;
        }

        const char attributeRoot = '↨';
        const char attributeSeperator = '♦';
        const string ClassName = "Graph";

        /// <summary>
        /// Adjacency map from each vertex to its outgoing edges; Vertices and EdgeLists expose its
        /// keys and values directly.
        /// </summary>
        private Dictionary<Vertex, List<Edge>> mVertices = new Dictionary<Vertex, List<Edge>>();
    }

    #pragma warning restore CA1036
}
