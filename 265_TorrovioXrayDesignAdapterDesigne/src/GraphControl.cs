using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using RaltaRix.Adapters.Design.Xray;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
    using Microsoft.Msagl.Drawing;
    using Color = Microsoft.Msagl.Drawing.Color;
    using Graph = Microsoft.Msagl.Drawing.Graph;
    using Node = Microsoft.Msagl.Drawing.Node;

    /// <summary>
    /// The diagnostics tab's graph: the ghost of the selected tree entry and the ghosts of its child entries, drawn in a
    /// <see cref="PopupGraph"/>. Selecting a node shows, in the graph's popup, how its ghost is identified (the tab info
    /// provider's popup text).
    /// </summary>
    public class GraphControl : UserControl
    {
        private readonly PopupGraph mPopupGraph = new PopupGraph();
        private bool mForceAttributePath;

        public GraphControl()
        {
            Content = new WindowsFormsHost { Child = mPopupGraph };
            mPopupGraph.SelectedNodeChanged += (sender, e) => ShowPopup(e.SelectedNode?.UserData as Ghost);
        }

        /// <summary>
        /// The provider of the popup text; it changes with the framework of the selected process.
        /// </summary>
        public IXrayTabInfoProvider XrayTabInfoProvider { get; set; }

        /// <summary>
        /// Shows the attribute path details of a ghost even where another technique identified it.
        /// </summary>
        public bool ForceAttributePath
        {
            get => mForceAttributePath;
            set
            {
                mForceAttributePath = value;
                ShowPopup(SelectedGhost);
            }
        }

        /// <summary>
        /// The ghost of the selected node; setting it selects the node of that ghost, when the graph holds one.
        /// </summary>
        public Ghost SelectedGhost
        {
            get => mPopupGraph.SelectedNode?.UserData as Ghost;
            set => mPopupGraph.SelectedNode = value == null ? null : mPopupGraph.GViewer.Graph?.FindNode(value.TorrovioId.ToString());
        }

        public void Initialize(IXrayTabInfoProvider xrayTabInfoProvider)
        {
            XrayTabInfoProvider = xrayTabInfoProvider;
            ClearGraph();
        }

        /// <summary>
        /// Draws the ghost with an edge to each ghost of the entry's children and selects the ghost's node. While the
        /// process is alive, ghosts that match no control are drawn grey, as the tree marks them.
        /// </summary>
        public void PopulateGraph(Ghost ghost, ControlTreeEntry entry, bool isProcessAlive)
        {
            var graph = new Graph();
            var root = AddNode(graph, ghost, entry, isProcessAlive);
            foreach (var item in entry.Items)
            {
                if (item is ControlTreeEntry child && child.Ghost != null)
                {
                    AddNode(graph, child.Ghost, child, isProcessAlive);
                    graph.AddEdge(root.Id, child.Ghost.TorrovioId.ToString());
                }
            }

            mPopupGraph.SelectedNode = null;
            mPopupGraph.GViewer.Graph = graph;
            mPopupGraph.SelectedNode = root;
        }

        public void ClearGraph()
        {
            mPopupGraph.SelectedNode = null;
            mPopupGraph.GViewer.Graph = null;
            ShowPopup(null);
        }

        private static Node AddNode(Graph graph, Ghost ghost, ControlTreeEntry entry, bool isProcessAlive)
        {
            var node = graph.AddNode(ghost.TorrovioId.ToString());
            node.LabelText = entry.Text;
            node.UserData = ghost;
            if (isProcessAlive && !entry.IsMatching)
            {
                node.Attr.FillColor = Color.LightGray;
            }

            return node;
        }

        private void ShowPopup(Ghost ghost)
        {
            List<XrayTechniquePopupTextEntry> entries = ghost == null ? null : XrayTabInfoProvider?.GetPopupText(ghost, ForceAttributePath);
            if (entries == null)
            {
                mPopupGraph.PopupContent = null;
                mPopupGraph.IsPopupVisisble = false;
                return;
            }

            var panel = new StackPanel();
            foreach (var textEntry in entries)
            {
                panel.Children.Add(new HeaderedTextBlock { HeaderText = textEntry.Header, Lines = textEntry.Lines });
            }

            mPopupGraph.PopupContent = panel;
            mPopupGraph.IsPopupVisisble = true;
        }
    }
}
