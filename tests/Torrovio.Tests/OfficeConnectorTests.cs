using System;
using System.IO;
using RaltaRix.Office.Excel;
using Torrovio.Exceptions;
using Xunit;

namespace Torrovio.Tests
{
    public class OfficeConnectorTests
    {
        [Fact]
        public void OpeningAWorkbookIsRefusedWithoutASpreadsheetLicenceAndReportedAsAnOpenError()
        {
            string file = Path.Combine(Path.GetTempPath(), "office-" + Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(file, "Name,Qty\nApples,3\nPears,5\n");
            try
            {
                var x = Assert.Throws<BaseApplicationException>(() => new ExcelHelper().GetAllSheets(file));
                Assert.StartsWith($"Error opening '{file}' workbook: ", x.Message);
                Assert.NotNull(x.InnerException);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TheExcelConnectorReportsAMissingWorkbookAndTheRefusalOfAWorkbook()
        {
            string file = Path.Combine(Path.GetTempPath(), "connector-" + Guid.NewGuid().ToString("N") + ".csv");
            using (var connector = new ExcelConnector())
            {
                // Named while it does not exist yet: the connector opens it when asked.
                Assert.False(connector.Open(file, out string missing));
                Assert.StartsWith("Invalid Excel workbook file name: ", missing);

                File.WriteAllText(file, "Name,Qty\nApples,3\nPears,5\n");
                try
                {
                    Assert.False(connector.Open(out string refused));
                    Assert.Contains("GemBox.Spreadsheet: the licence key", refused);
                    Assert.Null(connector.GemBoxExcelFile);

                    // Naming an existing workbook reads its sheets at once, and that is refused the same way.
                    var x = Assert.Throws<BaseApplicationException>(() => new ExcelConnector().Open(file, out _));
                    Assert.StartsWith("Error opening '", x.Message);
                    Assert.Contains("GemBox.Spreadsheet: the licence key", x.Message);
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void AMissingWorkbookHasNoSheets()
        {
            Assert.Empty(new ExcelHelper().GetAllSheets(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx")));
            Assert.Empty(new ExcelHelper().GetAllSheets(" "));
        }

        [Fact]
        public void SheetNamesAreCheckedForLengthAndForbiddenCharacters()
        {
            var validator = new ExcelValidator();
            Assert.True(validator.ValidateSheetName("Orders 2026", false));
            Assert.False(validator.ValidateSheetName(new string('a', 32), false));
            Assert.False(validator.ValidateSheetName("a/b", false));
            Assert.Throws<ArgumentNullException>(() => validator.ValidateSheetName("", true));
            Assert.Throws<ArgumentException>(() => validator.ValidateSheetName("a[1]", true));
        }
    }
}
