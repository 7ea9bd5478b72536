using System;
using System.Data;
using System.IO;
using RaltaRix.Controls;
using Torrovio.Shared;
using Torrovio.Shared.System.Services;
using Torrovio.Studio.Debugging.Services;
using Xunit;

namespace Torrovio.Tests
{
    // The lookup table debug editor's import and export (LookupTableImportExportService).
    public class StudioDebuggingTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "StudioDebuggingTests_" + Guid.NewGuid().ToString("N"));
        private readonly LookupTableImportExportService mService = new LookupTableImportExportService(new FileService(null));

        public StudioDebuggingTests() => Directory.CreateDirectory(mFolder);

        public void Dispose() => Directory.Delete(mFolder, true);

        private static LookupTable MakeTable(string secondColumn)
        {
            var table = new LookupTable();
            var id = new LookupField();
            table.Fields.Add(id);
            id.FieldName = "Id";
            id.Type = typeof(int).FullName;
            var name = new LookupField();
            table.Fields.Add(name);
            name.FieldName = secondColumn;
            return table;
        }

        [Fact]
        public void ALookupTableExportedToXmlImportsBackIntoATableOfTheSameColumns()
        {
            LookupTable source = MakeTable("Name");
            source.GetTable().Rows.Add(1, "Alpha");
            source.GetTable().Rows.Add(2, "Beta");
            string file = Path.Combine(mFolder, "table.xml");

            Assert.True(mService.TryExport(source, file, out string exportError), exportError);
            LookupTable target = MakeTable("Name");
            Assert.True(mService.TryImport(target, file, out string importError), importError);

            DataTable data = target.GetTable();
            Assert.Equal(2, data.Rows.Count);
            Assert.Equal("Beta", data.Rows.Find(2)["Name"]);
        }

        [Fact]
        public void AnImportIsRefusedForAnotherSchemaOrAnUnknownExtension()
        {
            LookupTable source = MakeTable("Name");
            source.GetTable().Rows.Add(1, "Alpha");
            string file = Path.Combine(mFolder, "table.xml");
            Assert.True(mService.TryExport(source, file, out _));

            LookupTable other = MakeTable("Title");
            Assert.False(mService.TryImport(other, file, out string schemaError));
            Assert.StartsWith("Invalid xml schema", schemaError);
            Assert.Equal(0, other.GetTable().Rows.Count);

            Assert.False(mService.TryImport(other, Path.Combine(mFolder, "table.txt"), out string extensionError));
            Assert.Equal("Invalid file extension: .txt", extensionError);
        }
    }
}
