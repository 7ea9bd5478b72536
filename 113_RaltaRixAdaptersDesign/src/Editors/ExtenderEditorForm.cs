/*
 * Lets the user pick a type from an assembly and shows which of its members carry
 * ExtendMemberAttribute, next to members already in a DynamicMemberCollection. The types offered
 * are only those assignable to the given interface type. The constructor loads the current
 * extender's assembly and preselects that type. The browse button loads another assembly through
 * LoadFile and LoadAssembly. Choosing a type in the combo box stores it in mExtenderType and
 * rebuilds the member tree with LoadMembers. After the dialog closes through OK or Cancel,
 * ExtenderType returns whatever type was last selected.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;

using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Adapters.Design.Editors
{
    public class ExtenderEditorForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Current extender choice, replaced on every combo box selection change and read back
        /// through ExtenderType.
        /// </summary>
        private System.Type mExtenderType;
        /// <summary>
        /// Filter for the combo box: a type is listed only if a value of it can be assigned to this
        /// type.
        /// </summary>
        private System.Type mInterfaceType;
        /// <summary>
        /// Members already defined; names found here but not on the extender are shown in red.
        /// </summary>
        private RaltaRix.DynamicMembers.DynamicMemberCollection mMembers;

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox txtAssembly;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.ComboBox cbxType;
        private System.Windows.Forms.OpenFileDialog ofdAssembly;
        private System.Windows.Forms.Label lblAssembly;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.GroupBox gbxExtender;
        private System.Windows.Forms.GroupBox gbxMembers;
        private System.Windows.Forms.TreeView tvwMembers;
        private System.Windows.Forms.Label lblWarning;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Fetched from IconHelper on every access rather than cached.
        /// </summary>
        private static Icon ApplicationMainFormIcon {
            get {
                return IconHelper.GetApplicationMainFormIcon();
            }
        }

        /// <summary>
        /// Gets the extender type.
        /// </summary>
        /// <value>The type of the extender.</value>
        public System.Type ExtenderType
        {
            get { return mExtenderType; }
        }

        /// <summary>
        /// The chained this() runs InitializeComponent first, so the controls exist before
        /// LoadAssembly fills them. The three fields must also be set before that call, because it
        /// reads mInterfaceType and may reach LoadMembers, which reads mMembers.
        /// </summary>
        public ExtenderEditorForm(RaltaRix.DynamicMembers.DynamicMemberCollection members, System.Type extenderType, System.Type interfaceType)
            : this()
        {
            mMembers = members;
            mExtenderType = extenderType;
            mInterfaceType = interfaceType;

            // With no extender type, the form opens empty until the user browses for an assembly.
            if (mExtenderType != null)
            {
                LoadAssembly(mExtenderType.Assembly, mExtenderType);
            }

            Icon = ApplicationMainFormIcon;
        }
        
        public ExtenderEditorForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // components is released only on an explicit dispose; the base class always runs.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.cbxType = new System.Windows.Forms.ComboBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.txtAssembly = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.ofdAssembly = new System.Windows.Forms.OpenFileDialog();
            this.lblAssembly = new System.Windows.Forms.Label();
            this.lblType = new System.Windows.Forms.Label();
            this.gbxExtender = new System.Windows.Forms.GroupBox();
            this.gbxMembers = new System.Windows.Forms.GroupBox();
            this.tvwMembers = new System.Windows.Forms.TreeView();
            this.lblWarning = new System.Windows.Forms.Label();
            this.gbxExtender.SuspendLayout();
            this.gbxMembers.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbxType
            // 
            this.cbxType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxType.DisplayMember = "FullName";
            this.cbxType.Location = new System.Drawing.Point(68, 44);
            this.cbxType.Name = "cbxType";
            this.cbxType.Size = new System.Drawing.Size(248, 21);
            this.cbxType.TabIndex = 5;
            this.cbxType.SelectedIndexChanged += new System.EventHandler(this.cbxType_SelectedIndexChanged);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnBrowse.Location = new System.Drawing.Point(292, 16);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(24, 23);
            this.btnBrowse.TabIndex = 3;
            this.btnBrowse.Text = "...";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // txtAssembly
            // 
            this.txtAssembly.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtAssembly.Location = new System.Drawing.Point(68, 16);
            this.txtAssembly.Name = "txtAssembly";
            this.txtAssembly.Size = new System.Drawing.Size(220, 20);
            this.txtAssembly.TabIndex = 2;
            this.txtAssembly.Text = "";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOK.Location = new System.Drawing.Point(84, 330);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Location = new System.Drawing.Point(172, 330);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            // 
            // ofdAssembly
            // 
            this.ofdAssembly.Filter = "Assemblies |*.dll";
            // 
            // lblAssembly
            // 
            this.lblAssembly.Location = new System.Drawing.Point(8, 16);
            this.lblAssembly.Name = "lblAssembly";
            this.lblAssembly.Size = new System.Drawing.Size(60, 23);
            this.lblAssembly.TabIndex = 6;
            this.lblAssembly.Text = "Assembly:";
            this.lblAssembly.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblType
            // 
            this.lblType.Location = new System.Drawing.Point(8, 44);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(60, 23);
            this.lblType.TabIndex = 7;
            this.lblType.Text = "Type:";
            this.lblType.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // gbxExtender
            // 
            this.gbxExtender.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbxExtender.Controls.Add(this.btnBrowse);
            this.gbxExtender.Controls.Add(this.txtAssembly);
            this.gbxExtender.Controls.Add(this.lblAssembly);
            this.gbxExtender.Controls.Add(this.lblType);
            this.gbxExtender.Controls.Add(this.cbxType);
            this.gbxExtender.Location = new System.Drawing.Point(8, 4);
            this.gbxExtender.Name = "gbxExtender";
            this.gbxExtender.Size = new System.Drawing.Size(324, 76);
            this.gbxExtender.TabIndex = 8;
            this.gbxExtender.TabStop = false;
            this.gbxExtender.Text = "Select Type";
            // 
            // gbxMembers
            // 
            this.gbxMembers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbxMembers.Controls.Add(this.tvwMembers);
            this.gbxMembers.Controls.Add(this.lblWarning);
            this.gbxMembers.Location = new System.Drawing.Point(8, 88);
            this.gbxMembers.Name = "gbxMembers";
            this.gbxMembers.Size = new System.Drawing.Size(324, 236);
            this.gbxMembers.TabIndex = 9;
            this.gbxMembers.TabStop = false;
            this.gbxMembers.Text = "Extended Members";
            // 
            // tvwMembers
            // 
            this.tvwMembers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tvwMembers.ImageIndex = -1;
            this.tvwMembers.Location = new System.Drawing.Point(8, 20);
            this.tvwMembers.Name = "tvwMembers";
            this.tvwMembers.SelectedImageIndex = -1;
            this.tvwMembers.Size = new System.Drawing.Size(308, 176);
            this.tvwMembers.Sorted = true;
            this.tvwMembers.TabIndex = 0;
            // 
            // lblWarning
            // 
            this.lblWarning.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblWarning.Location = new System.Drawing.Point(8, 200);
            this.lblWarning.Name = "lblWarning";
            this.lblWarning.Size = new System.Drawing.Size(308, 28);
            this.lblWarning.TabIndex = 1;
            this.lblWarning.Text = "Members in red no longer exist on the extender type and will be removed.";
            // 
            // ExtenderEditorForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(338, 362);
            this.Controls.Add(this.gbxMembers);
            this.Controls.Add(this.gbxExtender);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ExtenderEditorForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = " Edit Extenders";
            this.gbxExtender.ResumeLayout(false);
            this.gbxMembers.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Loads an assembly from a path picked in the open-file dialog. It reports a missing file,
        /// a non-.NET image and any other error separately, tracing, publishing and showing each
        /// one, so a failed load leaves the form as it was.
        /// </summary>
        private void LoadFile(string file)
        {
            try
            {
                Assembly a = Assembly.LoadFrom(file);
                txtAssembly.Text = a.FullName;
                LoadAssembly(a, null);
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                Diagnostic.TraceError("Assembly", "Unable to load assembly.  File not found.");
                Diagnostic.PublishException(fnfe);
                MessageBox.Show(this, "Unable to load assembly. File not found.", "Error");
            }
            catch (BadImageFormatException bife)
            {
                Diagnostic.TraceError("Assembly", "Unable to load assembly.  Assembly is not a valid .NET assembly.");
                Diagnostic.PublishException(bife);
                MessageBox.Show(this, "Unable to load assembly. Assembly is not a valid .NET assembly.", "Error");
            }
            catch (Exception e)
            {
                Diagnostic.TraceError("Assembly", String.Format("Unable to load assembly. {0}", e.Message));
                Diagnostic.PublishException(e);
                MessageBox.Show(this, String.Format("Unable to load assembly. {0}", e.Message), "Error");
            }
        }

        /// <summary>
        /// Fills the combo box with the assembly's matching types. It selects extenderType and
        /// loads its members only if that exact type is among them. Otherwise nothing is selected
        /// and the tree keeps its previous content.
        /// </summary>
        private void LoadAssembly(Assembly assembly, System.Type extenderType)
        {
            txtAssembly.Text = assembly.GetName().FullName;

            cbxType.Items.Clear();
            foreach (System.Type t in assembly.GetTypes())
            {
                // Checks every type the assembly returns, so each implementing class and the
                // interface itself qualify.
                if (mInterfaceType.IsAssignableFrom(t)) cbxType.Items.Add(t);
            }

            if (extenderType != null)
            {
                if (cbxType.Items.Contains(extenderType))
                {
                    // Assigning SelectedItem raises SelectedIndexChanged, which already reloads
                    // the members. LoadMembers clears the tree first, so the explicit call after
                    // it rebuilds the same content.
                    cbxType.SelectedItem = extenderType;
                    LoadMembers();
                }
            }
        }

        /// <summary>
        /// Rebuilds the tree with Properties, Methods and Events groups for the public instance
        /// members of mExtenderType marked with ExtendMemberAttribute. It then appends, in red,
        /// existing members whose names the extender no longer provides. Because the tree is
        /// Sorted, nodes appear alphabetically within each group.
        /// </summary>
        private void LoadMembers()
        {
            tvwMembers.SuspendLayout();
            tvwMembers.Nodes.Clear();

            String memberName;
            ArrayList extenderProperties = new ArrayList();
            ArrayList extenderMethods = new ArrayList();
            ArrayList extenderEvents = new ArrayList();

            TreeNode nodeProperties = tvwMembers.Nodes.Add("Properties");
            TreeNode nodeMethods = tvwMembers.Nodes.Add("Methods");
            TreeNode nodeEvents = tvwMembers.Nodes.Add("Events");

            ExtendMemberAttribute extend;
            
            foreach (PropertyInfo p in mExtenderType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                extend = Attribute.GetCustomAttribute(p, typeof(ExtendMemberAttribute)) as ExtendMemberAttribute;
                if (extend != null)
                {
                    // The attribute's MemberName overrides the reflected name. For example,
                    // property Caption marked with MemberName "Title" is listed and matched as
                    // "Title".
                    memberName = extend.MemberName == null ? p.Name : extend.MemberName;
                    nodeProperties.Nodes.Add(memberName);
                    extenderProperties.Add(memberName);
                }
            }

            foreach (MethodInfo m in mExtenderType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod))
            {
                extend = Attribute.GetCustomAttribute(m, typeof(ExtendMemberAttribute)) as ExtendMemberAttribute;
                if (extend != null)
                {
                    memberName = extend.MemberName == null ? m.Name : extend.MemberName;
                    nodeMethods.Nodes.Add(memberName);
                    extenderMethods.Add(memberName);
                }
            }

            foreach (EventInfo chevent in mExtenderType.GetEvents(BindingFlags.Public | BindingFlags.Instance))
            {
                extend = Attribute.GetCustomAttribute(chevent, typeof(ExtendMemberAttribute)) as ExtendMemberAttribute;
                if (extend != null)
                {
                    memberName = extend.MemberName == null ? chevent.Name : extend.MemberName;
                    nodeEvents.Nodes.Add(memberName);
                    extenderEvents.Add(memberName);
                }
            }

            // now add back members that already exist that 
            // no longer exist on the new extender type
            // leaving them in place will enable removal later on.
            // Check for the existence of entries in the list above (from the extender)
            // If the property exists on the existing members but not in the extender list
            // then add it back
            TreeNode node;
            
            // Matching is by name only, per group. If the extender yields properties "Title" and
            // "Id" and mMembers holds "Title" and "Caption", only "Caption" is added, in red.
            foreach(PropertyInfo p in mMembers.GetProperties())
            {
                if(!extenderProperties.Contains(p.Name))
                {
                    node = nodeProperties.Nodes.Add(p.Name);
                    node.ForeColor = Color.Red;
                }
            }

            foreach (MethodInfo m in mMembers.GetMethods())
            {
                if (!extenderMethods.Contains(m.Name))
                {
                    node = nodeMethods.Nodes.Add(m.Name);
                    node.ForeColor = Color.Red;
                }
            }

            foreach (EventInfo evt in mMembers.GetEvents())
            {
                if (!extenderEvents.Contains(evt.Name))
                {
                    node = nodeEvents.Nodes.Add(evt.Name);
                    node.ForeColor = Color.Red;
                }
            }

            // Expanding all groups shows every member, including the red ones, without user
            // clicks.
            tvwMembers.ExpandAll();
            tvwMembers.ResumeLayout(true);
        }

        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            // Cancelling the file dialog leaves the current assembly and selection untouched.
            DialogResult result = ofdAssembly.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                string file = ofdAssembly.FileName;
                LoadFile(file);
            }
        }

        private void cbxType_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // A non-Type selection becomes null here.
            mExtenderType = cbxType.SelectedItem as System.Type;
            LoadMembers();
        }
    }
}
