/*
 * Holds the DataTable that a table control shows. It takes the table from a TorrovioTable via
 * GetTable or uses a DataTable passed directly, then notifies bindings once InitializeControl has
 * set it.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.Controls;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;

namespace Torrovio.Controls.Design.ViewModels
{
    [Service(typeof(TableViewModel), ServiceType.Transient, SupportedContainers.Workspace)]
    public class TableViewModel : BindableBase, IControlInitializer
    {
        [ExcludeFromCodeCoverage]
        public TableViewModel()
        {
        }

        public void InitializeControl(object arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");

            // TorrovioTable is tested first, and an argument of neither type fails with
            // ArgumentException.
            TorrovioTable table = arguments as TorrovioTable;
            if (table != null)
                Table = table.GetTable();
            else
            {
                DataTable dt = arguments as DataTable;
                if (dt != null)
                    Table = dt;
                else
                    throw new ArgumentException("Invalid argument arguments");
            }

            // Table is an auto-property that raises no notification itself, so bindings update
            // through this call and not when Table is set directly.
            RaisePropertyChanged("Table");
        }

        public DataTable Table { get; set; }
    }
}
