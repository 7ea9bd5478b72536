/*
 * Supplies a caption and a table control for a table instance. Initialize must run before
 * GetControl, since the control service comes from the DI provider.
 */
using System.Windows;
using System.Windows.Controls;
using RaltaRix.Controls;
using Torrovio.Core.Shared.Services;
using Torrovio.Controls.Design.Services;
using Torrovio.Shared;

namespace Torrovio.Controls.Design.UI.Visualizers
{
    public class TableVisualizer : IUIVisualizer
    {
        private IControlService mControlService;
        public string GetCaption(object instance)
        {
            if (instance is TorrovioTable)
            {
                return "TorrovioTable";
            }

            // Any instance that is not a TorrovioTable gets this caption, because no further type
            // check is made.
            return "DataTable";
        }

        public void Initialize(IDIProvider diProvider)
        {
            mControlService = diProvider.GetInstance<IControlService>();
        }

        public ContentControl GetControl(object instance)
        {
            // Passes the instance on unchanged, and the control service builds the control.
            return mControlService.GetControl<ITableControl>(instance);
        }
    }
}
