using System;
using System.IO;
using System.Linq;
using Moq;
using RaltaRix.Office.Excel;
using RaltaRix.Office.Excel.Hierarchy;
using RaltaRix.Office.Excel.Hierarchy.Models;
using Torrovio.Exceptions;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;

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
        public void AWorkbooksHierarchyIsBuiltAgainOnceTheWorkbookIsSaved()
        {
            string file = Path.GetTempFileName();
            try
            {
                var files = new Mock<Torrovio.Shared.IFileService>();
                files.Setup(f => f.FileExists(file)).Returns(true);
                var builder = new Mock<IExcelHierarchyBuilder>();
                builder.SetupSequence(b => b.BuildHierarchy(file, null))
                    .Returns(new ExcelWorkbookHierarchy { WorkbookName = "old" })
                    .Returns(new ExcelWorkbookHierarchy { WorkbookName = "new" });
                var serializer = new Mock<Torrovio.Shared.ISerializerService>();
                serializer.Setup(z => z.Serialize(It.IsAny<object>(), Torrovio.Shared.SerializationType.None)).Returns((object h, Torrovio.Shared.SerializationType t) => ((ExcelWorkbookHierarchy)h).WorkbookName);
                var service = new ExcelHierarchyService(new Mock<Torrovio.Shared.ILogger>().Object, files.Object, builder.Object, serializer.Object);

                Assert.Equal("old", service.GetHierarchyJson(file));
                Assert.Equal("old", service.GetHierarchyJson(file));
                File.SetLastWriteTimeUtc(file, File.GetLastWriteTimeUtc(file).AddMinutes(1));
                Assert.Equal("new", service.GetHierarchyJson(file));
            }
            finally
            {
                File.Delete(file);
            }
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

        /// <summary>A one-column range of the given cell values, as Excel hands it out.</summary>
        private static XL.Range Column(params string[] values)
        {
            var rows = new Mock<XL.Range>();
            rows.Setup(r => r.Count).Returns(values.Length);
            var columns = new Mock<XL.Range>();
            columns.Setup(r => r.Count).Returns(1);
            var range = new Mock<XL.Range>();
            range.Setup(r => r.Rows).Returns(rows.Object);
            range.Setup(r => r.Columns).Returns(columns.Object);
            range.Setup(r => r[It.IsAny<object>(), It.IsAny<object>()]).Returns((object row, object column) =>
            {
                var cell = new Mock<XL.Range>();
                cell.Setup(c => c.Value2).Returns(values[(int)row - 1]);
                return cell.Object;
            });
            return range.Object;
        }

        private static XL.RangeIndexer Cells(XL.Range range)
        {
            var indexer = new Mock<XL.RangeIndexer>();
            indexer.Setup(i => i["A1", "A2"]).Returns(range);
            return indexer.Object;
        }

        [Fact]
        public void ExportingAWorksheetReadsThatSheetAndNotTheActiveOne()
        {
            var application = new Mock<XL.Application>();
            application.Setup(a => a.Range).Returns(Cells(Column("active", "sheet")));
            var worksheet = new Mock<XL.Worksheet>();
            worksheet.Setup(w => w.Application).Returns(application.Object);
            worksheet.Setup(w => w.Range).Returns(Cells(Column("Apples", "Pears")));

            using (var excel = new global::RaltaRix.Office.MicrosoftExcel())
            {
                var table = excel.ExportData(worksheet.Object, "A1", "A2", false);

                Assert.Equal(new object[] { "Apples", "Pears" }, table.Rows.Cast<System.Data.DataRow>().Select(r => r[0]).ToArray());
            }
        }
    }
}
