using System;
using System.Data;
using RaltaRix.Controls;
using Torrovio.Controls.Design.ViewModels;
using Xunit;

namespace Torrovio.Tests
{
    public class ControlsDesignTests
    {
        [Fact]
        public void TableVisualizer_ShowsTheRowsOfATorrovioTableOrADataTable()
        {
            var rows = new DataTable();
            rows.Columns.Add("Name");
            rows.Rows.Add("first");
            rows.Rows.Add("second");
            var table = new TorrovioTable();
            table.ReplaceTable(rows, true, out _);

            var viewModel = new TableViewModel();
            viewModel.InitializeControl(table);
            Assert.Equal(new object[] { "first", "second" }, new[] { viewModel.Table.Rows[0][0], viewModel.Table.Rows[1][0] });

            viewModel.InitializeControl(rows);
            Assert.Same(rows, viewModel.Table);
        }

        [Fact]
        public void TableVisualizer_RefusesNoValueAndValuesThatAreNoTable()
        {
            var viewModel = new TableViewModel();
            Assert.Throws<ArgumentNullException>(() => viewModel.InitializeControl(null));
            Assert.Throws<ArgumentException>(() => viewModel.InitializeControl("not a table"));
        }
    }
}
