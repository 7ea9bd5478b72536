// Stands in for Microsoft.Msagl.Drawing.dll (MSAGL): a graph of nodes and edges with their drawing attributes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Msagl.Drawing
{
    public struct Color : IEquatable<Color>
    {
        public Color(byte a, byte r, byte g, byte b)
        {
            A = a; R = r; G = g; B = b;
        }

        public Color(byte r, byte g, byte b) : this(255, r, g, b) { }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color LightBlue => new Color(173, 216, 230);
        public static Color LightGray => new Color(211, 211, 211);
        public static Color Transparent => new Color(0, 255, 255, 255);

        public bool Equals(Color other) => A == other.A && R == other.R && G == other.G && B == other.B;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
    }

    public class NodeAttr
    {
        public Color FillColor { get; set; } = Color.White;
        public Color Color { get; set; } = Color.Black;
        public string Id { get; set; }
    }

    public class EdgeAttr
    {
        public Color Color { get; set; } = Color.Black;
    }

    public class Label
    {
        public string Text { get; set; }
    }

    public class Node
    {
        public Node(string id)
        {
            Id = id;
            Attr = new NodeAttr { Id = id };
            Label = new Label { Text = id };
        }

        public string Id { get; }
        public NodeAttr Attr { get; }
        public Label Label { get; }
        public string LabelText { get => Label.Text; set => Label.Text = value; }
        public object UserData { get; set; }
    }

    public class Edge
    {
        public Edge(string source, string target)
        {
            Source = source;
            Target = target;
        }

        public string Source { get; }
        public string Target { get; }
        public EdgeAttr Attr { get; } = new EdgeAttr();
        public string LabelText { get; set; }
    }

    public class Graph
    {
        private readonly Dictionary<string, Node> mNodes = new Dictionary<string, Node>();
        private readonly List<Edge> mEdges = new List<Edge>();

        public Graph() { }

        public Graph(string label) { Label = label; }

        public string Label { get; set; }
        public IEnumerable<Node> Nodes => mNodes.Values;
        public IEnumerable<Edge> Edges => mEdges;
        public int NodeCount => mNodes.Count;

        public Node AddNode(string id)
        {
            if (!mNodes.TryGetValue(id, out var node))
            {
                node = new Node(id);
                mNodes.Add(id, node);
            }
            return node;
        }

        public void AddNode(Node node) => mNodes[node.Id] = node;

        public Node FindNode(string id) => mNodes.TryGetValue(id, out var node) ? node : null;

        public Edge AddEdge(string source, string target)
        {
            AddNode(source);
            AddNode(target);
            var edge = new Edge(source, target);
            mEdges.Add(edge);
            return edge;
        }

        public Edge AddEdge(string source, string edgeLabel, string target)
        {
            var edge = AddEdge(source, target);
            edge.LabelText = edgeLabel;
            return edge;
        }
    }
}
