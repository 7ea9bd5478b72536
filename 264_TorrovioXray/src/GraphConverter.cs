using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torrovio.Xray
{
    /// <summary>
    /// Saves a graph as its vertices and, in the same order, their edge lists; an edge saves the ids of its
    /// source and target vertices, which are numbered here in vertex order. Reading rebuilds the vertices
    /// (the "Type" vertex becomes the root) and links the edges to them by id.
    /// </summary>
    public class GraphConverter : JsonConverter<Graph>
    {
        public override Graph ReadJson(JsonReader reader, System.Type objectType, Graph existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (JsonUtility.IsNullOrEmpty(reader, out JToken graphToken))
            {
                return null;
            }

            Graph graph = new Graph();
            List<Vertex> vertices = new List<Vertex>();
            Dictionary<long, Vertex> verticesById = new Dictionary<long, Vertex>();

            foreach (JToken vertexToken in graphToken["Vertices"] ?? new JArray())
            {
                Vertex vertex;
                JToken ghostToken = vertexToken["Ghost"];
                if (!JsonUtility.IsNullOrEmpty(ghostToken))
                {
                    int ghostId = ghostToken.ToObject<int>();
                    vertex = graph.AddVertex(GhostList.GetGhost(ghostId) ?? Ghost.CreateTempGhost(ghostId));
                }
                else
                {
                    vertex = graph.AddVertex(vertexToken["AttributeName"]?.ToObject<string>() ?? string.Empty);
                }

                vertex.Id = vertexToken["Id"]?.ToObject<long>() ?? 0L;
                verticesById[vertex.Id] = vertex;
                vertices.Add(vertex);
            }

            int index = 0;
            foreach (JToken edgesToken in graphToken["EdgeLists"] ?? new JArray())
            {
                if (index >= vertices.Count)
                {
                    break;
                }

                foreach (JToken edgeToken in edgesToken)
                {
                    verticesById.TryGetValue(edgeToken["Source"]?.ToObject<long>() ?? -1L, out Vertex source);
                    verticesById.TryGetValue(edgeToken["Target"]?.ToObject<long?>() ?? -1L, out Vertex target);
                    Edge edge = new Edge(source, target, edgeToken["AttributeValue"]?.ToObject<string>() ?? string.Empty, edgeToken["Weight"]?.ToObject<int>() ?? 0);
                    graph.AddEdge(vertices[index], edge);
                }

                index++;
            }

            return graph;
        }

        public override void WriteJson(JsonWriter writer, Graph value, JsonSerializer serializer)
        {
            long id = 0;
            foreach (Vertex vertex in value.Vertices)
            {
                vertex.Id = id++;
            }

            serializer.Serialize(writer, value);
        }
    }
}
