namespace RaltaRix.Office.Excel
{
    using System.ComponentModel;
    using System.Windows.Forms;

    using RaltaRix.Design;

    /// <summary>
    /// A range component of a form, joined to its ExcelConnector by ConnectorId (the connector's
    /// unique id, set by the connector's designer when it adds the range).
    /// </summary>
    [Designer("RaltaRix.Office.Excel.ExcelRangeDesigner, RaltaRix.Office.Excel.Design")]
    [DesignerCategory("Code")]
    public class ExcelRange : Component
    {
        [Browsable(false)]
        public ComponentIdentity ConnectorId { get; set; }

        /// <summary>
        /// The connector of the same container whose unique id is ConnectorId; null if none.
        /// </summary>
        public ExcelConnector GetExcelConnector()
        {
            if (ConnectorId == null || Site?.Container == null)
                return null;

            foreach (var x in Site.Container.Components)
            {
                if (x is ExcelConnector connector && ExtendedProperty.GetUniqueId(connector) == ConnectorId)
                    return connector;
            }
            return null;
        }

        /// <summary>
        /// A range is set up when it belongs to a connector; with showErrors the reason is shown.
        /// </summary>
        public bool IsValidSetup(bool showErrors)
        {
            if (GetExcelConnector() != null)
                return true;

            if (showErrors)
                MessageBox.Show($"Range '{Site?.Name}' is not associated with an Excel connector.");
            return false;
        }
    }
}
