using Microsoft.Msagl.Drawing;
using Microsoft.Msagl.GraphViewerGdi;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using UIElement = System.Windows.UIElement;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
    /// <summary>
    /// A control that displays a GViewer instance and a popup panel in the upper right corner with a WPF control/content.
    /// </summary>
    public class PopupGraph : UserControl
    {
        #region Member vars

        /// <summary>
        /// The node that the user has clicked on and is 'selected'.
        /// </summary>
        Node mSelectedNode = null;

        /// <summary>
        /// Last node selected restored color.
        /// </summary>
        Color mSelectedNodeOldColor;

        /// <summary>
        /// Node that was hovered over last.
        /// </summary>
        Node mMouseOverNode = null;

        /// <summary>
        /// The graph
        /// </summary>
        private GViewer mGViewer;

        /// <summary>
        /// The main panel control of the actual 'graph'.
        /// </summary>
        private Control mInnerGraphPanel;

        private Panel mainPanel;
        private Panel upperPanel;
        private Panel lowerPanel;
        private Panel popupPanel;
        private System.Windows.Forms.Integration.ElementHost wpfElementHost;
        private System.Windows.Forms.Integration.ElementHost bannerElementHost;

        #endregion
        //--------------------------------------------------------
        #region Events

        /// <summary>
        /// Raised when the selected node changes.
        /// </summary>
        public event EventHandler<NodeSelectedArgs> SelectedNodeChanged;

        #endregion
        //--------------------------------------------------------
        #region Constructor(s)

        public PopupGraph()
        {
            this.InitializeComponent();

            //mainPanel
            this.mGViewer = new Microsoft.Msagl.GraphViewerGdi.GViewer();
            this.mGViewer.AutoScroll = true;
            this.mGViewer.BuildHitTree = true;
            this.mGViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mGViewer.EdgeInsertButtonVisible = true;
            this.mGViewer.Enabled = true;
            this.mGViewer.ForeColor = System.Drawing.Color.Black;
            this.mGViewer.LayoutAlgorithmSettingsButtonVisible = true;
            this.mGViewer.LayoutEditingEnabled = true;
            this.mGViewer.LooseOffsetForRouting = 0.25D;
            this.mGViewer.Margin = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.mGViewer.MouseHitDistance = 0.05D;
            this.mGViewer.NavigationVisible = true;
            this.mGViewer.NeedToCalculateLayout = true;
            this.mGViewer.OffsetForRelaxingInRouting = 0.6D;
            this.mGViewer.PaddingForEdgeRouting = 8D;
            this.mGViewer.SaveAsImageEnabled = true;
            this.mGViewer.SaveAsMsaglEnabled = true;
            this.mGViewer.SaveButtonVisible = true;
            this.mGViewer.SaveGraphButtonVisible = true;
            this.mGViewer.SaveInVectorFormatEnabled = true;
            this.mGViewer.TabStop = true;
            this.mGViewer.TabIndex = 9;
            this.mGViewer.ZoomWindowThreshold = 0.5D;
            this.mGViewer.ZoomF = 1D;
            this.mGViewer.Visible = true;
            this.mGViewer.UndoRedoButtonsVisible = true;
            this.mGViewer.ToolBarIsVisible = true;
            this.mGViewer.TightOffsetForRouting = 0.125D;
            this.mGViewer.ArrowheadLength = 10D;
            this.mGViewer.BackColor = System.Drawing.Color.Transparent;
            this.mGViewer.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;

            //Hide these particular controls.
            if (mGViewer.Controls[1] is ToolStrip toolStrip)
            {
                // The foreach casts every toolbar item to ToolStripButton, so every item must be a
                // button. All are hidden, and then only the first three (the zoom buttons) are
                // shown again.
                foreach (ToolStripButton button in toolStrip.Items)
                    button.Visible = false;
                
                (toolStrip.Items[0] as ToolStripButton)!.Visible = true; //Zoom in.
                (toolStrip.Items[1] as ToolStripButton)!.Visible = true; //Zoom out.
                (toolStrip.Items[2] as ToolStripButton)!.Visible = true; //Zoom to fit window.
            }

            // Must run after the toolbar lookup: removing Controls[0] here shifts the toolbar down
            // to index 0, so Controls[1] would no longer find it.
            ReparentGraphView();

            mGViewer.Click += (GViewer_Click);
            mGViewer.ObjectUnderMouseCursorChanged += GViewer_ObjectUnderMouseCursorChanged;

            // Keeps the popup above the docked graph area in lowerPanel. It stays hidden until
            // IsPopupVisisble is set.
            popupPanel.BringToFront();
            popupPanel.Visible = false;
        }

        /// <summary>
        /// Hack to bypass the odd rendering issues with GViewer and popups.
        /// </summary>
        /// <remarks>
        /// The issue was somehow related to the drawing that is done within GViewer and other consideratons. Through trial and error,
        /// we found that it was easier to move the control but not try and modify/refresh some portion of it.
        /// </remarks>
        private void ReparentGraphView()
        {
            //Store the main display area that lies in mGViewer. We'll re-parent this later.
            mInnerGraphPanel = mGViewer.Controls[0];

            //Remove main "display" area from mGViewer and its main control.
            mGViewer.Controls.RemoveAt(0);
            // InitializeComponent added mainPanel to this control. It moves inside the GViewer so
            // the banner and popup sit in the same area as the graph.
            this.Controls.Remove(mainPanel);

            //Place main display area now into our main control.
            lowerPanel.Controls.Add(mInnerGraphPanel);
            // The graph area fills what is left of lowerPanel below the 85-pixel banner.
            mInnerGraphPanel.Dock = DockStyle.Fill;

            //Place main control now into the GViewer and reset its bounds so that it fills the GViewer area.
            //This allows us to display popups that are placed on top of the GViewer
            mGViewer.Controls.Add(mainPanel);
            mainPanel.Dock = DockStyle.Fill;
            mGViewer.Dock = DockStyle.Fill;
            // The resulting tree is this, then GViewer, then mainPanel, then upperPanel (with the
            // banner) and lowerPanel (with popupPanel and the graph area).
            this.Controls.Add(mGViewer);
        }

        #endregion
        //--------------------------------------------------------
        #region Internals

        private void GViewer_ObjectUnderMouseCursorChanged(object sender, ObjectUnderMouseCursorChangedEventArgs e)
        {
            // Only node objects count. Hovering an edge or empty space clears the tracked node, so
            // a click there deselects.
            if (e.NewObject is DNode node)
                mMouseOverNode = node.Node;
            else
                mMouseOverNode = null;
        }

        /// <summary>
        /// The viewer's click gives no hit information, so the node tracked by the hover event is
        /// used instead. A null value clears the selection.
        /// </summary>
        private void GViewer_Click(object sender, EventArgs e)
        {
            //We want the user to use this event to do something with the node that was clicked on.
            SelectedNode = mMouseOverNode;
        }

        /// <summary>
        /// Points to the selected node in our graph.
        /// </summary>
        /// <remarks>
        /// Only one node can be selected at a time
        /// </remarks>
        public Node SelectedNode
        {
            get { return mSelectedNode; }
            set
            {
                //Prevent second time selection.
                if (mSelectedNode == value && value != null)
                    return;

                // Restores the previous node's colour before the new colour is saved. Together
                // with the early return for re-selecting the same node, this keeps the saved
                // colour from ever being LightBlue.
                ClearSelectedNode();

                mSelectedNode = value;

                // Clearing still repaints and raises the event, even if nothing was selected
                // before.
                if (mSelectedNode == null)
                {
                    mGViewer.Refresh();

                    //Raise the selection changed event.
                    OnSelectionChanged();

                    return;
                }

                // The original fill is saved so ClearSelectedNode can put it back when another
                // node is chosen or the selection is cleared.
                mSelectedNodeOldColor = mSelectedNode.Attr.FillColor;
                mSelectedNode.Attr.FillColor = Microsoft.Msagl.Drawing.Color.LightBlue;

                // Attribute changes are not drawn until the viewer repaints.
                mGViewer.Refresh();
                
                //Raise the selection changed event.
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Handles raising the selection changed event.
        /// </summary>
        private void OnSelectionChanged()
        {
            //Raise the selection changed event.
            SelectedNodeChanged?.Invoke(this, new NodeSelectedArgs(mSelectedNode));
        }

        /// <summary>
        /// Clear the selected node.
        /// </summary>
        void ClearSelectedNode()
        {
            if (mSelectedNode == null)
                return;

            //Restore prior color.
            mSelectedNode.Attr.FillColor = mSelectedNodeOldColor;

            mSelectedNode = null;
        }

        /// <summary>
        /// Exposes the displays area width of the inner "graph" area.
        /// </summary>
        public int GraphDisplayAreaWidth
        {
            // Returns 0 only while mInnerGraphPanel is not yet set during construction.
            get { return mInnerGraphPanel?.Width ?? 0; }
        }

        /// <summary>
        /// Exposes the displays area height of the inner "graph" area.
        /// </summary>
        public int GraphDisplayAreaHeight
        {
            get { return mInnerGraphPanel?.Height ?? 0; }
        }

        /// <summary>
        /// Exposes the GViewer.
        /// </summary>
        /// <remarks>
        /// This can be useful to gain access to the Graph and other elements and make modifications directly.
        /// </remarks>
        public GViewer GViewer
        {
            get { return mGViewer; }
        }

        /// <summary>
        /// Controls the visibility of the popup.
        /// </summary>
        public bool IsPopupVisisble
        {
            get { return popupPanel.Visible; }
            set { popupPanel.Visible = value; }
        }

        /// <summary>
        /// Sets the content of the graph's popup.
        /// </summary>
        public UIElement PopupContent
        {
            get { return wpfElementHost.Child; }
            set { wpfElementHost.Child = value; }
        }

        /// <summary>
        /// Sets the content of the graph's banner (upper panel).
        /// </summary>
        public UIElement BannerContent
        {
            get { return bannerElementHost.Child; }
            set { bannerElementHost.Child = value; }
        }

        #endregion
        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components = null;

        #endregion
        #region Component Designer generated code

        /// <summary>
        /// mainPanel is 895x555. upperPanel docks to the top at 85 pixels, and lowerPanel fills the
        /// remaining 470. The popup sits at x=732 and is 153 wide, ending at 885, which is 10
        /// pixels from the right edge. Its top-right anchor keeps it there when the control is
        /// resized.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainPanel = new System.Windows.Forms.Panel();
            this.lowerPanel = new System.Windows.Forms.Panel();
            this.popupPanel = new System.Windows.Forms.Panel();
            this.wpfElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.upperPanel = new System.Windows.Forms.Panel();
            this.bannerElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.mainPanel.SuspendLayout();
            this.lowerPanel.SuspendLayout();
            this.popupPanel.SuspendLayout();
            this.upperPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.BackColor = System.Drawing.Color.Transparent;
            this.mainPanel.Controls.Add(this.lowerPanel);
            this.mainPanel.Controls.Add(this.upperPanel);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(895, 555);
            this.mainPanel.TabIndex = 0;
            // 
            // lowerPanel
            // 
            this.lowerPanel.Controls.Add(this.popupPanel);
            this.lowerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lowerPanel.Location = new System.Drawing.Point(0, 85);
            this.lowerPanel.Name = "lowerPanel";
            this.lowerPanel.Size = new System.Drawing.Size(895, 470);
            this.lowerPanel.TabIndex = 4;
            // 
            // popupPanel
            // 
            this.popupPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.popupPanel.Controls.Add(this.wpfElementHost);
            this.popupPanel.Location = new System.Drawing.Point(732, 13);
            this.popupPanel.Margin = new System.Windows.Forms.Padding(3, 10, 10, 3);
            this.popupPanel.Name = "popupPanel";
            this.popupPanel.Size = new System.Drawing.Size(153, 100);
            this.popupPanel.TabIndex = 0;
            // 
            // wpfElementHost
            // 
            this.wpfElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wpfElementHost.Location = new System.Drawing.Point(0, 0);
            this.wpfElementHost.Margin = new System.Windows.Forms.Padding(0);
            this.wpfElementHost.Name = "wpfElementHost";
            this.wpfElementHost.Size = new System.Drawing.Size(153, 100);
            this.wpfElementHost.TabIndex = 0;
            this.wpfElementHost.Text = "elementHost1";
            this.wpfElementHost.Child = null;
            // 
            // upperPanel
            // 
            this.upperPanel.BackColor = System.Drawing.Color.LightGray;
            this.upperPanel.Controls.Add(this.bannerElementHost);
            this.upperPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.upperPanel.Location = new System.Drawing.Point(0, 0);
            this.upperPanel.Name = "upperPanel";
            this.upperPanel.Size = new System.Drawing.Size(895, 85);
            this.upperPanel.TabIndex = 3;
            // 
            // bannerElementHost
            // 
            this.bannerElementHost.BackColor = System.Drawing.Color.LightGray;
            this.bannerElementHost.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bannerElementHost.Location = new System.Drawing.Point(0, 25);
            this.bannerElementHost.Name = "bannerElementHost";
            this.bannerElementHost.Size = new System.Drawing.Size(895, 60);
            this.bannerElementHost.TabIndex = 0;
            this.bannerElementHost.Text = "elementHost1";
            this.bannerElementHost.Child = null;
            // 
            // PopupGraph
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mainPanel);
            this.Name = "PopupGraph";
            this.Size = new System.Drawing.Size(895, 555);
            this.mainPanel.ResumeLayout(false);
            this.lowerPanel.ResumeLayout(false);
            this.popupPanel.ResumeLayout(false);
            this.upperPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
