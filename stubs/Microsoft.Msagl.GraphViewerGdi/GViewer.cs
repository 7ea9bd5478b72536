// Stands in for Microsoft.Msagl.GraphViewerGdi.dll (MSAGL's Windows Forms viewer). The layout is a plain stand-in
// for MSAGL's: nodes are laid out in layers along the edges (a node one layer below its deepest source), drawn as
// boxes with their labels and joined by lines; the node under the mouse is reported.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Msagl.Drawing;
using DColor = Microsoft.Msagl.Drawing.Color;

namespace Microsoft.Msagl.GraphViewerGdi
{
    /// <summary>A node as the viewer draws it.</summary>
    public class DNode
    {
        internal DNode(Node node, RectangleF bounds)
        {
            Node = node;
            Bounds = bounds;
        }

        public Node Node { get; }
        internal RectangleF Bounds { get; }
    }

    public class ObjectUnderMouseCursorChangedEventArgs : EventArgs
    {
        public ObjectUnderMouseCursorChangedEventArgs(object oldObject, object newObject)
        {
            OldObject = oldObject;
            NewObject = newObject;
        }

        public object OldObject { get; }
        public object NewObject { get; }
    }

    public class GViewer : UserControl
    {
        private readonly Panel mPanel;
        private Graph mGraph;
        private List<DNode> mLayout = new List<DNode>();
        private DNode mUnderMouse;

        public GViewer()
        {
            mPanel = new DoubleBufferedPanel { Dock = DockStyle.Fill };
            mPanel.Paint += (s, e) => DrawGraph(e.Graphics);
            mPanel.MouseMove += (s, e) => OnPanelMouseMove(e.Location);
            Controls.Add(mPanel);
        }

        private sealed class DoubleBufferedPanel : Panel
        {
            public DoubleBufferedPanel() { DoubleBuffered = true; }
        }

        public event EventHandler<ObjectUnderMouseCursorChangedEventArgs> ObjectUnderMouseCursorChanged;

        public Graph Graph
        {
            get => mGraph;
            set
            {
                mGraph = value;
                if (NeedToCalculateLayout) mLayout = Layout(value);
                mPanel.Invalidate();
            }
        }

        public object ObjectUnderMouseCursor => mUnderMouse;

        public double ZoomF { get; set; } = 1;
        public double ZoomWindowThreshold { get; set; }
        public double ArrowheadLength { get; set; } = 10;
        public double MouseHitDistance { get; set; } = 0.05;
        public double LooseOffsetForRouting { get; set; }
        public double TightOffsetForRouting { get; set; }
        public double OffsetForRelaxingInRouting { get; set; }
        public double PaddingForEdgeRouting { get; set; }
        public bool BuildHitTree { get; set; } = true;
        public bool NeedToCalculateLayout { get; set; } = true;
        public bool LayoutEditingEnabled { get; set; }
        public bool EdgeInsertButtonVisible { get; set; }
        public bool LayoutAlgorithmSettingsButtonVisible { get; set; }
        public bool NavigationVisible { get; set; }
        public bool SaveAsImageEnabled { get; set; }
        public bool SaveAsMsaglEnabled { get; set; }
        public bool SaveButtonVisible { get; set; }
        public bool SaveGraphButtonVisible { get; set; }
        public bool SaveInVectorFormatEnabled { get; set; }
        public bool ToolBarIsVisible { get; set; }
        public bool UndoRedoButtonsVisible { get; set; }

        /// <summary>Redraws after the graph's nodes or attributes changed.</summary>
        public new void Invalidate()
        {
            mPanel.Invalidate();
            base.Invalidate();
        }

        private static List<DNode> Layout(Graph graph)
        {
            var result = new List<DNode>();
            if (graph == null) return result;
            var layer = graph.Nodes.ToDictionary(n => n.Id, n => 0);
            for (int pass = 0; pass < layer.Count; pass++)
            {
                bool changed = false;
                foreach (var e in graph.Edges)
                {
                    if (e.Source != e.Target && layer[e.Target] < layer[e.Source] + 1 && layer[e.Source] + 1 < layer.Count)
                    {
                        layer[e.Target] = layer[e.Source] + 1;
                        changed = true;
                    }
                }
                if (!changed) break;
            }
            const float width = 120, height = 30, gapX = 30, gapY = 40;
            foreach (var group in graph.Nodes.GroupBy(n => layer[n.Id]).OrderBy(g => g.Key))
            {
                int i = 0;
                foreach (var node in group)
                {
                    result.Add(new DNode(node, new RectangleF(10 + i * (width + gapX), 10 + group.Key * (height + gapY), width, height)));
                    i++;
                }
            }
            return result;
        }

        private static System.Drawing.Color ToGdi(DColor c) => System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);

        private void DrawGraph(Graphics g)
        {
            if (mGraph == null) return;
            g.ScaleTransform((float)ZoomF, (float)ZoomF);
            var byId = mLayout.ToDictionary(d => d.Node.Id);
            foreach (var e in mGraph.Edges)
            {
                if (!byId.TryGetValue(e.Source, out var from) || !byId.TryGetValue(e.Target, out var to)) continue;
                using (var pen = new Pen(ToGdi(e.Attr.Color)) { CustomEndCap = new System.Drawing.Drawing2D.AdjustableArrowCap(4, (float)ArrowheadLength / 2) })
                {
                    g.DrawLine(pen, from.Bounds.X + from.Bounds.Width / 2, from.Bounds.Bottom, to.Bounds.X + to.Bounds.Width / 2, to.Bounds.Top);
                }
            }
            foreach (var d in mLayout)
            {
                using (var fill = new SolidBrush(ToGdi(d.Node.Attr.FillColor)))
                using (var pen = new Pen(ToGdi(d.Node.Attr.Color)))
                {
                    g.FillRectangle(fill, d.Bounds);
                    g.DrawRectangle(pen, d.Bounds.X, d.Bounds.Y, d.Bounds.Width, d.Bounds.Height);
                    g.DrawString(d.Node.LabelText ?? d.Node.Id, Font, Brushes.Black, d.Bounds);
                }
            }
        }

        private void OnPanelMouseMove(Point location)
        {
            var p = new PointF((float)(location.X / ZoomF), (float)(location.Y / ZoomF));
            var under = mLayout.LastOrDefault(d => d.Bounds.Contains(p));
            if (under == mUnderMouse) return;
            var old = mUnderMouse;
            mUnderMouse = under;
            ObjectUnderMouseCursorChanged?.Invoke(this, new ObjectUnderMouseCursorChangedEventArgs(old, under));
        }
    }
}
