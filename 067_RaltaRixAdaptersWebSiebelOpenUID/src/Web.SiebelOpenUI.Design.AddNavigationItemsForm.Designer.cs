namespace RaltaRix.Adapters.Web.SiebelOpenUI.Design;

partial class AddNavigationItemsForm {
  /// <summary>
  /// Required designer variable.
  /// </summary>
  private System.ComponentModel.IContainer components = null;

  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
  protected override void Dispose(bool disposing) {
    if (disposing && (components != null)) {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  #region Windows Form Designer generated code

  /// <summary>
  /// Required method for Designer support - do not modify
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent() {
    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddNavigationItemsForm));
    this.tvwItems = new System.Windows.Forms.TreeView();
    this.lblInstructions = new System.Windows.Forms.Label();
    this.chkCancelNavigation = new System.Windows.Forms.CheckBox();
    this.SuspendLayout();
    // 
    // tvwItems
    // 
    this.tvwItems.LabelEdit = true;
    this.tvwItems.Location = new System.Drawing.Point(12, 122);
    this.tvwItems.Name = "tvwItems";
    this.tvwItems.ShowLines = false;
    this.tvwItems.ShowPlusMinus = false;
    this.tvwItems.ShowRootLines = false;
    this.tvwItems.Size = new System.Drawing.Size(263, 355);
    this.tvwItems.TabIndex = 0;
    this.tvwItems.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvwItems_AfterLabelEdit);
    // 
    // lblInstructions
    // 
    this.lblInstructions.Location = new System.Drawing.Point(9, 9);
    this.lblInstructions.Name = "lblInstructions";
    this.lblInstructions.Size = new System.Drawing.Size(266, 87);
    this.lblInstructions.TabIndex = 1;
    this.lblInstructions.Text = resources.GetString("lblInstructions.Text");
    // 
    // chkCancelNavigation
    // 
    this.chkCancelNavigation.AutoSize = true;
    this.chkCancelNavigation.Checked = true;
    this.chkCancelNavigation.CheckState = System.Windows.Forms.CheckState.Checked;
    this.chkCancelNavigation.Location = new System.Drawing.Point(12, 99);
    this.chkCancelNavigation.Name = "chkCancelNavigation";
    this.chkCancelNavigation.Size = new System.Drawing.Size(113, 17);
    this.chkCancelNavigation.TabIndex = 2;
    this.chkCancelNavigation.Text = "Cancel Navigation";
    this.chkCancelNavigation.UseVisualStyleBackColor = true;
    this.chkCancelNavigation.CheckedChanged += new System.EventHandler(this.chkCancelNavigation_CheckedChanged);
    // 
    // AddNavigationItemsForm
    // 
    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.ClientSize = new System.Drawing.Size(287, 489);
    this.Controls.Add(this.tvwItems);
    this.Controls.Add(this.chkCancelNavigation);
    this.Controls.Add(this.lblInstructions);
    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
    this.MaximizeBox = false;
    this.Name = "AddNavigationItemsForm";
    this.Text = " Add Navigation Items";
    this.TopMost = true;
    this.ResumeLayout(false);
    this.PerformLayout();

  }

  #endregion

  private System.Windows.Forms.TreeView tvwItems;
  private System.Windows.Forms.Label lblInstructions;
  private System.Windows.Forms.CheckBox chkCancelNavigation;
}
