/*
 * Shows member prototypes as a flat, sorted list with one icon per kind (method, property or
 * event). Each node's name is drawn in the control's color and the rest of its text in
 * DetailTextColor. SetMembers sets up the image list, display options and sorter on its first
 * call, then rebuilds the nodes. Selection changes are raised again as SelectionChanged, and
 * SelectedPrototype reads back the prototype behind the selected node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.CrossPlatform.Prototypes;

namespace RaltaRix.ExpressTranslators.Design
{
    public class MemberList : TreeView
    {
        #region Private fields

        /// <summary>
        /// The three image indexes are assigned by Initialize, so they hold meaningful values only
        /// after the first SetMembers call.
        /// </summary>
        private int mPropertyImageIndex;
        private int mMethodImageIndex;
        private int mEventImageIndex;
        /// <summary>
        /// Guards Initialize so the image list and sorter are created only once.
        /// </summary>
        private bool mInitialized;

        #endregion

        #region Public members

        public event EventHandler SelectionChanged;

        /// <summary>
        /// Returns null when nothing is selected or the selected node is not a MemberNode.
        /// </summary>
        public MemberPrototypeSlim SelectedPrototype
        {
            get
            {
                MemberNode node = SelectedNode as MemberNode;
                return node?.Prototype;
            }
        }

        /// <summary>
        /// Builds a new list on every call from top-level nodes only, and throws if any of them is
        /// not a MemberNode.
        /// </summary>
        public IEnumerable<MemberNode> MemberNodes
        {
            get
            {
                List<MemberNode> members = new List<MemberNode>();
                foreach (TreeNode node in Nodes)
                {
                    if (!(node is MemberNode tn))
                    {
                        throw new ApplicationException("Node must be a MemberNode");
                    }
                    members.Add(tn);
                }
                return members;
            }

        }

        /// <summary>
        /// Gets or sets the color of detail text (for overloads and other metadata).
        /// </summary>
        [Browsable(false)]
        public Color DetailTextColor { get; set; }

        #endregion

        #region Public methods

        public MemberList()
        {
            // OwnerDrawText routes text drawing through OnDrawNode, which renders each node in two
            // colors.
            DrawMode = TreeViewDrawMode.OwnerDrawText;
        }

        /// <summary>
        /// Sets the members.
        /// </summary>
        /// <param name="prototypes">The MemberPrototypes to show the user.</param>
        public void SetMembers(IEnumerable<MemberPrototypeSlim> prototypes)
        {
            // Runs before any node is created, so the image indexes assigned below already point
            // into a populated ImageList.
            Initialize();

            BeginUpdate();
            // The finally block calls EndUpdate on every exit path, including the early return for
            // null and the exception for an unknown prototype kind.
            try
            {
                Nodes.Clear();

                if (prototypes == null)
                {
                    return;
                }

                foreach (var prototype in prototypes)
                {
                    int imageIndex;
                    if (prototype is MethodPrototypeSlim)
                    {
                        imageIndex = mMethodImageIndex;
                    }
                    else if (prototype is PropertyPrototypeSlim)
                    {
                        imageIndex = mPropertyImageIndex;
                    }
                    else if (prototype is EventPrototypeSlim)
                    {
                        imageIndex = mEventImageIndex;
                    }
                    else
                    {
                        // Any other prototype kind aborts the rebuild, and nodes added before it
                        // stay in the list.
                        throw new ApplicationException("Unexpected MemberPrototype type: " + prototype.GetType().FullName);
                    }

                    var node = new MemberNode(prototype);
                    node.ForeColor = ForeColor;
                    node.BackColor = BackColor;
                    node.ImageIndex = imageIndex;
                    node.SelectedImageIndex = imageIndex;
                    // A tag of 1 gets an italic font; OnDrawNode picks it up through NodeFont.
                    if (prototype.GetTag() == 1)
                    {
                        node.NodeFont = new Font(Control.DefaultFont, FontStyle.Italic);
                    }
                    Nodes.Add(node);
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        #endregion

        #region Protected members

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);

            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            MemberNode node = e.Node as MemberNode;
            if (node == null)
            {
                base.OnDrawNode(e);
                return;
            }

            string memberName;
            string detail;
            // The text is split back into name and detail. For example, name "Add" with text
            // "Add(int a)" gives "Add" and "(int a)". Text equal to the name, or text not starting
            // with it, is drawn entirely in ForeColor.
            if (node.Text.StartsWith(node.Prototype.Name)
                && node.Text.Length > node.Prototype.Name.Length)
            {
                memberName = node.Prototype.Name;
                detail = node.Text.Substring(node.Prototype.Name.Length);
            }
            else
            {
                memberName = node.Text;
                detail = string.Empty;
            }

            // NodeFont is set only for italic nodes, so the others fall back to the tree's font.
            Font font = e.Node.NodeFont ?? e.Node.TreeView.Font;

            Point p = new Point(e.Bounds.Left, e.Bounds.Top + 1);
            // Uses the control's ForeColor rather than the node's ForeColor.
            TextRenderer.DrawText(e.Graphics, memberName, font, p, ForeColor, e.Node.BackColor);
            // Detail that is empty or whitespace only is not drawn.
            if (!string.IsNullOrWhiteSpace(detail))
            {
                Size memberNameSize = TextRenderer.MeasureText(e.Graphics, memberName, font);

                // Get rid of TextRenderer's weird padding
                const int PADDING_ADJUSTMENT = 5;
                // For example, with a left bound of 10 and a name measuring 30 pixels, the detail
                // starts at x = 35.
                p.X = p.X + memberNameSize.Width - PADDING_ADJUSTMENT;
                TextRenderer.DrawText(e.Graphics, detail, font, p, DetailTextColor, e.Node.BackColor);
            }
        }

        #endregion

        #region Private members

        private void Initialize()
        {
            if (mInitialized) { return; }

            ImageList = new ImageList();
            ImageList.Images.Add(RaltaRix.ImageHelper.GetIconFromEmbeddedFile("RaltaRix.ExpressTranslators.Design.Properties.ico"));
            // Each index is read as Count - 1 right after its Add, so it matches the icon just
            // added.
            mPropertyImageIndex = ImageList.Images.Count - 1;
            ImageList.Images.Add(RaltaRix.ImageHelper.GetIconFromEmbeddedFile("RaltaRix.ExpressTranslators.Design.Methods.ico"));
            mMethodImageIndex = ImageList.Images.Count - 1;
            ImageList.Images.Add(RaltaRix.ImageHelper.GetIconFromEmbeddedFile("RaltaRix.ExpressTranslators.Design.Events.ico"));
            mEventImageIndex = ImageList.Images.Count - 1;

            // Keeps the selection highlighted when the control loses focus. The settings below
            // remove lines, expanders and indent so the tree looks like a flat list.
            HideSelection = false;
            ShowNodeToolTips = true;
            ShowRootLines = false;
            ShowPlusMinus = false;
            ShowLines = false;
            Indent = 0;
            TreeViewNodeSorter = new MemberSorter();

            mInitialized = true;
        }

        #endregion

        #region Public types

        public class MemberNode : TreeNode
        {
            public MemberPrototypeSlim Prototype { get; }

            public MemberNode(MemberPrototypeSlim memberPrototype)
            {
                if (memberPrototype == null)
                { throw new ArgumentNullException(nameof(memberPrototype)); }

                this.Prototype = memberPrototype;

                // OnDrawNode depends on this name-first layout to find where the detail text
                // starts.
                Text = memberPrototype.Name + memberPrototype.GetDescription();
            }
        }

        #endregion

        #region Private types

        private class MemberSorter : IComparer
        {
            /// <summary>
            /// Orders methods first, then properties, then events. Nodes of the same kind, nodes of
            /// other kinds and non-MemberNode items are compared by text.
            /// </summary>
            public int Compare(object x, object y)
            {
                MemberNode xn = x as MemberNode;
                MemberNode yn = y as MemberNode;
                if (xn != null && yn != null)
                {
                    MemberTypes xType = xn.Prototype.MemberType;
                    MemberTypes yType = yn.Prototype.MemberType;
                    // If neither type is Method or Property, for example two different other
                    // kinds, execution falls through to the text comparison.
                    if (xType != yType)
                    {
                        // Methods should appear above properties and events
                        if (xType == MemberTypes.Method)
                        {
                            return -1;
                        }
                        else if (yType == MemberTypes.Method)
                        {
                            return 1;
                        }

                        // Properties should appear above events
                        if (xType == MemberTypes.Property)
                        {
                            return -1;
                        }
                        else if (yType == MemberTypes.Property)
                        {
                            return 1;
                        }
                    }
                }

                // Case-insensitive ordinal comparison, so "add" and "Add" compare equal. The casts
                // throw for items that are not TreeNodes.
                return string.Compare(((TreeNode)x).Text, ((TreeNode)y).Text, StringComparison.OrdinalIgnoreCase);
            }
        }

        #endregion
    }
}
