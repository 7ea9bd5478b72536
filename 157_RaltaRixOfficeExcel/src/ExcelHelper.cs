/*
 * Reads worksheet names from spreadsheet files and creates new single-sheet workbooks, using
 * GemBox.Spreadsheet for loading and saving. GetAllSheets picks load options from the file
 * extension and returns an empty list for missing files or for encrypted files given no password.
 * Other load failures are wrapped in BaseApplicationException. NewWorkbook accepts only .xlsx,
 * checks the sheet name through the validator and then writes the file. The validator is the only
 * instance state.
 */
namespace RaltaRix.Office.Excel
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security;
    using GemBox.Spreadsheet;
    using RaltaRix;
    using RaltaRix.Diagnostics;
    using RaltaRix.Utils.Extensions;
    using Torrovio.Exceptions;
    using Torrovio.RaltaRix;

    public class ExcelHelper : IExcelHelper
    {
        private IExcelValidator mValidator;
        private const string INVALID_FILE_NAME = "Invalid Excel workbook file name: {0}";

        /// <summary>
        /// Runs once for the type before any instance or member is used, so the license is set
        /// before any GemBox load or save.
        /// </summary>
        static ExcelHelper()
        {
            SpreadsheetInfo.SetLicense("YOUR-GEMBOX-SPREADSHEET-LICENSE-KEY");
        }

        public ExcelHelper()
        {
            this.mValidator = new ExcelValidator();
        }

        /// <summary>
        /// Takes the validator from the caller in place of the default ExcelValidator; null is
        /// rejected here, so mValidator is never null.
        /// </summary>
        internal ExcelHelper(IExcelValidator validator)
        {
            if (validator == null)
            {
                throw new ArgumentNullException("validator");
            }
            this.mValidator = validator;
        }

        public List<string> GetAllSheets(string fileName, SensitiveData password = null)
        {
            string methodName = "ExcelHelper.GetAllSheets";

            // Handle null, empty or missing filename by returning empty list
            if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName))
            {
                return new List<string>();
            }

            try
            {
                LoadOptions loadOptions;
                // Lowercasing makes ".XLSX" and ".xlsx" reach the same case.
                var extension = Path.GetExtension(fileName).ToLowerInvariant();
                switch (extension)
                {
                    case ".xlsx":
                    case ".xltx":
                    case ".xlsm":
                    case ".xltm":
                        // An encrypted file with no password returns an empty list instead of
                        // throwing, so callers can't tell it apart from a missing file except by
                        // the trace warning.
                        if (XlsxLoadOptions.IsEncrypted(fileName))
                        {
                            if (password == null || password.Data.IsNullOrEmpty())
                            {
                                Diagnostic.TraceWarning(TraceCategory.OFFICE, $"{methodName} : Excel file is encrypted and password is null or empty. Returning empty list without loading sheet names.");
                                return new List<string>();
                            }
                        }
                        // The password is passed even for unencrypted files; with a null password
                        // the chained null checks leave Password null.
                        loadOptions = new XlsxLoadOptions { Password = password?.Data?.FromSecureString() };
                        break;
                    case ".xls":
                    case ".xlt":
                        loadOptions = LoadOptions.XlsDefault;
                        break;
                    case ".csv":
                    case ".txt":
                        loadOptions = LoadOptions.CsvDefault;
                        break;
                    case ".tsv":
                        loadOptions = new CsvLoadOptions(GemBox.Spreadsheet.CsvType.TabDelimited);
                        break;
                    case ".ods":
                    case ".ots":
                        loadOptions = LoadOptions.OdsDefault;
                        break;
                    case ".xlsb":
                        if (XlsbLoadOptions.IsEncrypted(fileName))
                        {
                            if (password == null || password.Data.IsNullOrEmpty())
                            {
                                Diagnostic.TraceWarning(TraceCategory.OFFICE, $"{methodName} : Excel file is encrypted and password is null or empty. Returning empty list without loading sheet names.");
                                return new List<string>();
                            }
                        }
                        loadOptions = new XlsbLoadOptions { Password = password?.Data?.FromSecureString() };
                        break;
                    default:
                        // Any unlisted extension, for example ".dat", is read as comma-separated
                        // text.
                        loadOptions = LoadOptions.CsvDefault;
                        break;
                }

                var workbook = ExcelFile.Load(fileName, loadOptions);
                var sheets = new List<string>();
                foreach (var worksheet in workbook.Worksheets)
                {
                    sheets.Add(worksheet.Name);
                }

                return sheets;
            }
            catch (Exception ex)
            {
                // Every failure during load, such as a wrong password or a corrupt file, reaches
                // the caller as BaseApplicationException, with the original exception kept as the
                // inner exception.
                throw new BaseApplicationException($"Error opening '{fileName}' workbook: {ex.Message}", ex);
            }
        }

        public void NewWorkbook(string fileName, string sheetName, string password = null)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // A name without an extension, such as "report", gives an empty string here, so it is
            // rejected too.
            var ext = Path.GetExtension(fileName);
            if (!ext.Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                throw new BaseApplicationException($"Excel {ext} workbook extension is not supported. Please save workbook with {".xlsx"} extension.");
            }

            // Validation happens before anything is created, so an invalid sheet name throws and
            // no file is written.
            this.mValidator.ValidateSheetName(sheetName, true, null);

            var workbook = new ExcelFile();
            workbook.Worksheets.Add(sheetName);

            // Null or an empty password both save an unencrypted workbook with the default xlsx
            // options.
            var saveOptions = !string.IsNullOrEmpty(password) ? new XlsxSaveOptions { Password = password } : SaveOptions.XlsxDefault;

            // Saving to an existing path writes the new workbook over that file.
            workbook.Save(fileName, saveOptions);
        }
    }
}
