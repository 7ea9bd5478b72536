namespace RaltaRix.Adapters.Web.Design.TableDesign
{
  partial class TableRowElement
  {
    private System.ComponentModel.IContainer components = null;

    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // TableRowElement
      // 
      this.BackColor = System.Drawing.Color.Transparent;
      this.Name = "TableRowElement";
      this.Size = new System.Drawing.Size(10, 10);
      this.ResumeLayout(false);
    }
  }
}
