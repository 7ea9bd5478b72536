using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.SAP.Interfaces
{
    /// <summary>
    /// A virtual grid that comtemplates the behaviour of the SAP "AxGrid". We needed to use this virtual target
    /// because the Sap->RaltaRix marshalling error's were too severe when trying to use the "true" SAP adapter driver.
    /// </summary>
    public interface IVirtualSAPAxGridTarget : IGridTarget
    {
        /// <summary>
        /// Click on a cell's embedded button.
        /// </summary>
        void ClickCellButton(int row, int column);
    }
}
