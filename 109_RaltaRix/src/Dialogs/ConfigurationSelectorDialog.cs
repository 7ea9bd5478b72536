/*
 * Shows a modal list of configuration ids and reports which one the user picked. Setting
 * Configurations fills the list box and selects the first entry, which raises the selection
 * handler, so a choice is recorded before the user touches the list. OK, a double-click on the
 * list, or Enter (the accept button) store the current item and close with OK. Escape, or closing
 * any other way, leaves the Cancel result set in the constructor. Callers set Configurations
 * before showing the dialog and read SelectedConfiguration after it closes.
 */
#region Directives

using System;
using System.Windows.Forms;

#endregion

namespace RaltaRix.Dialogs
{
    /// <summary>
    /// A dialog class which will allow the user to
    /// select between various configurations
    /// types.
    /// </summary>
    public class ConfigurationSelectorDialog : System.Windows.Forms.Form
    {
        #region Members

        private System.Windows.Forms.ListBox lbxConfigurations;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label lblPrompt;
        /// <summary>
        /// Backing array for Configurations; list items are added from it only when the property is
        /// set, so later edits to the array do not show in the list.
        /// </summary>
        private string[] mConfigurationIds;
        /// <summary>
        /// Written by both the selection handler and the OK handler; stays null until a list entry
        /// is selected.
        /// </summary>
        private string mSelectedConfiguration;
        private System.Windows.Forms.PictureBox pictIcon;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #endregion

        #region Construction

        /// <summary>
        /// ConfigurationSelectorDialog contructor.
        /// </summary>
        public ConfigurationSelectorDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();

            //Set the reply to a cancel.
            base.DialogResult = DialogResult.Cancel;

            //Set the image to the information icon.
            this.pictIcon.Image = System.Drawing.SystemIcons.Information.ToBitmap();
            
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// The actual configuration id's to display in the
        /// list box.
        /// </summary>
        public string[] Configurations
        {
            //Get.
            get { return this.mConfigurationIds; }

            //Set.
            set 
            {
                // A null array makes the foreach below throw after the list is cleared, and an
                // empty one makes SelectedIndex = 0 throw; with entries, selecting index 0 raises
                // SelectedIndexChanged and stores the first id.
                this.mConfigurationIds = value;

                //Clear the contents of the controls and reset.
                this.lbxConfigurations.Items.Clear();

                //Go over each entry and add to the control
                //list control.
                foreach (string configId in this.mConfigurationIds)
                {
                    //Add.
                    this.lbxConfigurations.Items.Add(configId);
                }

                //Select the first.
                this.lbxConfigurations.SelectedIndex = 0;
            }            
        }

        /// <summary>
        /// The selected configuration.
        /// </summary>
        public string SelectedConfiguration
        {
            // Holds the last selection even when the dialog was cancelled, so callers check
            // DialogResult first.
            get { return this.mSelectedConfiguration; }
        }
        
        #endregion

        #region Events

        /// <summary>
        /// <see cref="System.Windows.Forms.ListBox.SelectedIndexChanged"/>
        /// </summary>
        private void lbxConfigurations_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            //Get the selected value.
            this.mSelectedConfiguration = (string) this.lbxConfigurations.SelectedItem;
        }

        /// <summary>
        /// <see cref="System.Windows.Forms.Control.Click"/>
        /// </summary>
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            //Get the selected value.
            this.mSelectedConfiguration = (string) this.lbxConfigurations.SelectedItem;

            //Close.            
            base.DialogResult = DialogResult.OK;
            // DialogResult is set before Close so that ShowDialog returns OK; the list's
            // DoubleClick also runs this handler.
            this.Close();
        }

        /// <summary>
        /// <see cref="System.Windows.Forms.Control.KeyDown"/>
        /// </summary>
        private void ConfigurationSelectorDialog_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            //If we have a escape..
            if (e.KeyCode == Keys.Escape)
            {
                //Close.
                base.DialogResult = DialogResult.Cancel;
                // KeyPreview on the form lets Escape reach this handler even while the list or
                // button has focus.
                this.Close();   
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The designer container is released only on managed disposal, while base disposal
            // runs in both cases.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        
        #endregion

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbxConfigurations = new System.Windows.Forms.ListBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.lblPrompt = new System.Windows.Forms.Label();
            this.pictIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // lbxConfigurations
            // 
            this.lbxConfigurations.FormattingEnabled = true;
            this.lbxConfigurations.HorizontalExtent = 500;
            this.lbxConfigurations.Location = new System.Drawing.Point( 37, 53 );
            this.lbxConfigurations.Name = "lbxConfigurations";
            this.lbxConfigurations.Size = new System.Drawing.Size( 320, 95 );
            this.lbxConfigurations.TabIndex = 2;
            this.lbxConfigurations.SelectedIndexChanged += new System.EventHandler( this.lbxConfigurations_SelectedIndexChanged );
            this.lbxConfigurations.DoubleClick += new System.EventHandler( this.btnOK_Click );
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point( 160, 154 );
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size( 75, 23 );
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler( this.btnOK_Click );
            // 
            // lblPrompt
            // 
            this.lblPrompt.Location = new System.Drawing.Point( 37, 13 );
            this.lblPrompt.Name = "lblPrompt";
            this.lblPrompt.Size = new System.Drawing.Size( 320, 37 );
            this.lblPrompt.TabIndex = 4;
            this.lblPrompt.Text = "There are multiple configurations available for this user account.  Please select" +
                " one of the configurations below.";
            // 
            // pictIcon
            // 
            this.pictIcon.Location = new System.Drawing.Point( 2, 13 );
            this.pictIcon.Name = "pictIcon";
            this.pictIcon.Size = new System.Drawing.Size( 36, 33 );
            this.pictIcon.TabIndex = 5;
            this.pictIcon.TabStop = false;
            // 
            // ConfigurationSelectorDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 395, 189 );
            this.Controls.Add( this.pictIcon );
            this.Controls.Add( this.lblPrompt );
            this.Controls.Add( this.btnOK );
            this.Controls.Add( this.lbxConfigurations );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigurationSelectorDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Configuration";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler( this.ConfigurationSelectorDialog_KeyDown );
            ((System.ComponentModel.ISupportInitialize)(this.pictIcon)).EndInit();
            this.ResumeLayout( false );

        }
        #endregion
    }
}
