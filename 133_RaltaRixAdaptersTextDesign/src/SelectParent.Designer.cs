using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using RaltaRix.Adapters.Text;
using RaltaRix.Adapters.Text.Automation;
using RaltaRix.Adapters.Text.Utilities;

namespace RaltaRix.Adapters.Text.Design {
    public class SelectParent : Form {
        /// <summary>
        ///   Required designer variable.
        /// </summary>
        private Container components;

        private Label label1;
        private ComboBox cbOwnerControls;
        private object mSelectedControl;
        private Button btnOK;
        private Button btnCancel;

        public SelectParent() {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();
        }

        internal void SetControls(ArrayList controls, int index, int length) {
            this.cbOwnerControls.Items.Clear();
            foreach (var ctrl in controls) {
                if (ctrl is BaseScreen)
                {
                    if (Utilities.Utilities.IsValidSelection((BaseScreen) ctrl, index, length))
                        this.cbOwnerControls.Items.Add(new ItemWrapper(ctrl));
                }
                else
                    this.cbOwnerControls.Items.Add(new ItemWrapper(ctrl));
            }
        }

        public static object SelectControl(ITextAdapter adapter, bool listPartialScreensOnly, int index,
            int length) {
            var controls = new ArrayList();
            if (!listPartialScreensOnly)
                controls.Add(adapter);

            foreach (Adapters.IControl ctrl in adapter.Controls) {
                if ((ctrl as BaseScreen) != null)
                    controls.AddRange((ctrl as BaseScreen).GetMatchedChildScreens(listPartialScreensOnly));
            }

            if (controls.Count > 1) {
                var parentSelect = new SelectParent();
                parentSelect.SetControls(controls, index, length);

                if (parentSelect.ShowDialog() == DialogResult.OK)
                    return parentSelect.SelectedControl;
            } else if (controls.Count == 1)
                return controls[0];

            return null;
        }

        public object SelectedControl {
            get { return this.mSelectedControl; }
        }

        /// <summary>
        ///   Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        ///   This method is required for Windows Form Designer support. Do not modify the contents of this method with the
        ///   code editor.
        /// </summary>
        private void InitializeComponent() {
            this.label1 = new Label();
            this.cbOwnerControls = new ComboBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.Location = new System.Drawing.Point(16, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(368, 24);
            this.label1.TabIndex = 0;
            this.label1.Text = "Select the parent for the new control";
            //
            // cbOwnerControls
            //
            this.cbOwnerControls.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbOwnerControls.Location = new System.Drawing.Point(16, 32);
            this.cbOwnerControls.Name = "cbOwnerControls";
            this.cbOwnerControls.Size = new System.Drawing.Size(480, 21);
            this.cbOwnerControls.TabIndex = 1;
            //
            // btnOK
            //
            this.btnOK.Location = new System.Drawing.Point(320, 72);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "&OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // btnCancel
            //
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(408, 72);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "&Cancel";
            //
            // SelectParent
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(506, 112);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.cbOwnerControls);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "SelectParent";
            this.Text = "Select Parent";
            this.ResumeLayout(false);
        }

        private class ItemWrapper {
            private object mControl;

            public ItemWrapper(object o) {
                this.mControl = o;
            }

            public object Control {
                get { return this.mControl; }
            }

            public override string ToString() {
                if (this.mControl is BaseScreen)
                    return (this.mControl as BaseScreen).GetFullDescription();

                return "Adapter";
            }
        }
        #endregion

        private void btnOK_Click(object sender, System.EventArgs e) {
            if (this.cbOwnerControls.SelectedItem == null) {
                MessageBox.Show("Select a control", "Invalid Selection", MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                return;
            }
            this.mSelectedControl = (this.cbOwnerControls.SelectedItem as ItemWrapper).Control;
            this.DialogResult = DialogResult.OK;
        }
    }
}
