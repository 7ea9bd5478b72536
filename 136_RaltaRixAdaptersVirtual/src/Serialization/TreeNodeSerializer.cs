using System.Collections;
using Newtonsoft.Json.Linq;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Virtual.Interfaces.Serialization
{
    /// <summary>
    /// Writes the nodes of a tree view target as the "Nodes" metadata of its control model: a JSON array in
    /// which every node has its Text and, if it has children, its Nodes.
    /// </summary>
    public static class TreeNodeSerializer
    {
        /// <summary>
        /// Serializes the nodes and all their children; nodeCount is the number of nodes written.
        /// </summary>
        public static string SerializeTree(IList nodes, out int nodeCount)
        {
            nodeCount = 0;
            return SerializeNodes(nodes, ref nodeCount).ToString(Newtonsoft.Json.Formatting.None);
        }

        private static JArray SerializeNodes(IList nodes, ref int nodeCount)
        {
            JArray result = new JArray();
            if (nodes == null)
            {
                return result;
            }

            foreach (ITreeViewTargetNode node in nodes)
            {
                nodeCount++;
                JObject item = new JObject { ["Text"] = node.Text };
                IList children = node.Nodes;
                if (children != null && children.Count > 0)
                {
                    item["Nodes"] = SerializeNodes(children, ref nodeCount);
                }
                result.Add(item);
            }

            return result;
        }
    }
}
