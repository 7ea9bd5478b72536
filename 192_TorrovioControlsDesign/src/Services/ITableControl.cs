namespace Torrovio.Controls.Design.Services
{
    /// <summary>
    /// The control that shows a table (a DataTable or a TorrovioTable) to the table visualizer.
    /// </summary>
    public interface ITableControl
    {
    }
}
