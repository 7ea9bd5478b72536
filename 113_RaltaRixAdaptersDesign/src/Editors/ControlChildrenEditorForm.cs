/*
 * Shows the controls of the edited match rule's control as a checklist and edits, in place, the
 * list of which of them are children. The constructor keeps the caller's list and reads Control
 * from the MatchRule being edited. It then fills a tree view with one checkable node per entry of
 * that control's Controls collection, each tagged with its control. Checking or unchecking a node
 * adds or removes that control from the same list at once, before OK or Cancel is pressed. Keeping
 * or dropping the result is left to the caller.
 */
namespace RaltaRix.Adapters.Design.Editors
{
    using System;
    using System.ComponentModel;
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    using Torrovio.Interop;

    using RaltaRix.Automation;
    using RaltaRix.Automation.Design;
    using RaltaRix.Adapters.Virtual;
    using RaltaRix.Adapters.Virtual.Design;
    using RaltaRix.Design;
    using RaltaRix.Extensions;


    /// <summary>
    /// An editor form for a <see cref="IControl"/>'.<see cref="IControl.Children"/>.
    /// </summary>
    public class ControlChildrenEditorForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// The list being edited, held by reference and changed directly by node checks.
        /// </summary>
        IList mList;
        /// <summary>
        /// The rule's control; its Controls collection supplies the nodes, and it is never added to
        /// the list itself.
        /// </summary>
        IControl mControl;
        System.Windows.Forms.Button btnCancel;
        System.Windows.Forms.Button btnOK;
        System.Windows.Forms.TreeView tvwChildren;
        System.Windows.Forms.GroupBox gbxChildren;
        private System.ComponentModel.Container components;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlChildrenEditorForm"/> class.
        /// </summary>
        /// <param name="context">The context of the current edit</param>
        /// <param Name="provider">The provider</param>
        /// <param Name="children">The current children collection.</param>
        public ControlChildrenEditorForm(ITypeDescriptorContext context,
            IServiceProvider provider, IList children) : this()
        {
            // mList must be assigned before Display runs, because Display reads it to set each
            // node's initial check state.
            mList = children;
            MatchRule p = context.Instance as MatchRule;
            // Only a MatchRule with a non-null Control is accepted; anything else throws before
            // the form can be shown.
            if (p != null)
            {
                if (p.Control != null)
                {
                    mControl = p.Control;
                    Display();
                }
                else
                {
                    throw new Exception("Unable to get control.");
                }
            }
            else
            {
                throw new Exception("The control list is not a property of a match rule.");
            }
            Icon = ApplicationMainFormIcon;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlChildrenEditorForm"/> class.
        /// </summary>
        public ControlChildrenEditorForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tvwChildren = new System.Windows.Forms.TreeView();
            this.gbxChildren = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.gbxChildren.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvwChildren
            // 
            this.tvwChildren.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.tvwChildren.CheckBoxes = true;
            this.tvwChildren.Location = new System.Drawing.Point(8, 19);
            this.tvwChildren.Name = "tvwChildren";
            this.tvwChildren.ShowLines = false;
            this.tvwChildren.ShowPlusMinus = false;
            this.tvwChildren.ShowRootLines = false;
            this.tvwChildren.Size = new System.Drawing.Size(300, 269);
            this.tvwChildren.TabIndex = 0;
            this.tvwChildren.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvwChildren_AfterCheck);
            // 
            // gbxChildren
            // 
            this.gbxChildren.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.gbxChildren.Controls.Add(this.tvwChildren);
            this.gbxChildren.Location = new System.Drawing.Point(8, 8);
            this.gbxChildren.Name = "gbxChildren";
            this.gbxChildren.Size = new System.Drawing.Size(316, 296);
            this.gbxChildren.TabIndex = 1;
            this.gbxChildren.TabStop = false;
            this.gbxChildren.Text = "Children";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(248, 310);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(76, 23);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "Cancel";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(164, 310);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(76, 23);
            this.btnOK.TabIndex = 10;
            this.btnOK.Text = "OK";
            // 
            // ControlChildrenEditorForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(334, 340);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gbxChildren);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MinimumSize = new System.Drawing.Size(200, 150);
            this.Name = "ControlChildrenEditorForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = " Control Children Editor";
            this.gbxChildren.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Nodes whose tag is not an IControl, and the rule's own control, are ignored. The
        /// Contains checks keep duplicates out and make removing an absent control a no-op, so
        /// repeating a check with the same state changes nothing.
        /// </summary>
        private void tvwChildren_AfterCheck(object sender, TreeViewEventArgs e)
        {
            IControl c = e.Node.Tag as IControl;

            if (c != null &&
                c != mControl)
            {
                if (e.Node.Checked &&
                    !mList.Contains(c))
                {
                    mList.Add(c);
                }
                else if (!(e.Node.Checked) &&
                    mList.Contains(c))
                {
                    mList.Remove(c);
                }
            }
        }

        /// <summary>
        /// Rebuilds the tree from scratch. Every entry must be an IControl with a Site, because
        /// Site.Name becomes the node text.
        /// </summary>
        private void Display(IList list)
        {
            tvwChildren.Nodes.Clear();

            foreach (IControl c in list)
            {
                TreeNode t = tvwChildren.Nodes.Add(c.Site.Name);
                t.Tag = c;
                // Controls already in the list start out checked.
                t.Checked = mList.Contains(c);
                SetNodeImage(t, c);
            }
        }
        private void Display()
        {
            Display((IList)mControl.Controls);
        }
        /// <summary>
        /// Each call clones the type's small image and appends it to an ImageList created on first
        /// use, with the tree's back color treated as transparent. Every node gets its own index
        /// even when types repeat: three nodes yield indices 0, 1 and 2.
        /// </summary>
        private void SetNodeImage(TreeNode node, System.ComponentModel.IComponent control)
        {
            System.Drawing.Image i = RaltaRix.ImageHelper.GetSmallImageFromAttribute(control.GetType());
            Image copy = (Image)i.Clone();

            if (tvwChildren.ImageList == null)
            {
                tvwChildren.ImageList = new ImageList();
            }
            int index = tvwChildren.ImageList.Images.Add(copy, this.tvwChildren.BackColor);
            node.SelectedImageIndex = index;
            node.ImageIndex = index;
        }

        /// <summary>
        /// Supplies the application's main form icon, assigned as this form's icon at the end of
        /// construction.
        /// </summary>
        private static System.Drawing.Icon ApplicationMainFormIcon
        {
            get
            {
                return IconHelper.GetApplicationMainFormIcon();
            }
        }
    }
}
