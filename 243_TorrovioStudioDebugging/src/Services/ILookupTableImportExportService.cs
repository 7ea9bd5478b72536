using RaltaRix.Controls;

namespace Torrovio.Studio.Debugging.Services
{
    /// <summary>
    /// Imports a lookup table's data from a file and exports it to one.
    /// </summary>
    public interface ILookupTableImportExportService
    {
        bool TryImport(LookupTable lookupTable, string filePath, out string errorMessage);

        bool TryExport(LookupTable lookupTable, string filePath, out string errorMessage);
    }
}
