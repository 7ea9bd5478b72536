/*
 * Imports message definitions from a user-chosen CSV file into a caller-owned collection, and
 * exports such a collection, or just a header template, back to CSV. Import reads rows through the
 * manifest reader and validates each one. It replaces any existing definition that has the same
 * code, and bad rows are logged and counted rather than stopping the run. Export builds the header
 * and every row by reflecting over the properties MessageDefinitionModel declares itself, quoting
 * the text fields so commas, quotes and line breaks survive. Both methods return false when the
 * user cancels the file dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Torrovio.Controls.Extensions;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.Utils;
using Torrovio.Design;
using Torrovio.MessageManifest.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;

namespace Torrovio.MessageManifest.Services
{
    [Service(typeof(IMessageManifestDataService), RaltaRix.ServiceType.Singleton, SupportedContainers.Studio)]
    public class MessageManifestDataService : IMessageManifestDataService
    {
        private readonly ISelectionDialogService mSelectionDialogService;
        private readonly ILogger mLogger;
        private readonly IMessageService mMessageService;
        private readonly IFileService mFileService;
        /// <summary>
        /// Properties whose values are written quoted on export. Every other property is written as
        /// its plain ToString text.
        /// </summary>
        private readonly string[] mTextFields = { nameof(MessageDefinitionModel.Message), nameof(MessageDefinitionModel.Code), nameof(MessageDefinitionModel.Caption) };
        private readonly IMessageManifestReader mMessageManifestReader;
        private const string DEFAULT_MESSAGE_MANIFEST_FILE = "MessageManifest.csv";

        public MessageManifestDataService(ILogger logger, ISelectionDialogService selectionDialogService, IMessageService messageService, IFileService fileService, IMessageManifestReader messageManifestReader)
        {
            mLogger = logger;
            mSelectionDialogService = selectionDialogService;
            mMessageService = messageService;
            mFileService = fileService;
            mMessageManifestReader = messageManifestReader;
        }

        public bool Import(ICollection<MessageDefinitionModel> model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            try
            {
                var fileBrowseFilterCollection = new List<FileBrowseFilter>
                {
                    new FileBrowseFilter("CSV Files (*.csv)", @"*.csv")
                };
                var fileName = mSelectionDialogService.GetFileName("Open CSV File", mSelectionDialogService.DefaultPath, fileBrowseFilterCollection);

                if (string.IsNullOrEmpty(fileName))
                {
                    return false;
                }

                mLogger.LogDebug<MessageManifestDataService>(StudioLoggerConsts.MESSAGE_MANIFEST, "Started importing message definitions from file : '" + fileName + "'");

                // The first row is the header line and is skipped, so a file holding only a header
                // counts as empty.
                var manifestCollection = mMessageManifestReader.GetFields(fileName).Skip(1).ToList();

                if (manifestCollection.Count == 0)
                {
                    mMessageService.ShowMessage("No messages are present to import.", StudioLoggerConsts.MESSAGE_MANIFEST);
                    mLogger.LogDebug<MessageManifestDataService>(StudioLoggerConsts.MESSAGE_MANIFEST, "No messages are present to import.");
                    return false;
                }

                // Lazy query over the live collection, so each later duplicate check sees
                // definitions added or removed earlier in this import.
                var codes = model.Select(i => i.Code);
                // Counts only the properties declared on MessageDefinitionModel itself, not
                // inherited ones. With the seven shown there, any row with fewer than seven fields
                // is rejected.
                var requiredFields = TypeDescriptor.GetProperties(typeof(MessageDefinitionModel)).Cast<PropertyDescriptor>().Count(l => l.ComponentType == typeof(MessageDefinitionModel));

                var importCount = 0;
                var failCount = 0;

                foreach (var manifestRecord in manifestCollection)
                {
                    var data = manifestRecord.Fields;

                    // Columns are expected as Code, IncludeCode, Caption, IconName, Button,
                    // DefaultButton, Message. A row fails when the code or message is empty, when
                    // IncludeCode is not boolean text such as True, or when the icon, button or
                    // default-button name does not parse case-insensitively.
                    if (data.Length < requiredFields || string.IsNullOrEmpty(data[0]) ||
                        !bool.TryParse(data[1], out var code) || !Enum.TryParse(data[3], true, out MessageBoxIcon buttonIcon)
                        || !Enum.TryParse(data[4], true, out MessageBoxButtons buttons) ||
                        !Enum.TryParse(data[5], true, out MessageBoxDefaultButton defaultButton) || string.IsNullOrEmpty(data[6]))
                    {
                        mLogger.LogError<MessageManifestDataService>(StudioLoggerConsts.MESSAGE_MANIFEST, $"Error importing Line: {manifestRecord.LineNumber}, Text: {string.Join(",", data)}");
                        failCount++;
                        continue;
                    }

                    // The parsed icon only serves as a check, because AddMessageToModel stores the
                    // raw icon text.
                    importCount = AddMessageToModel(model, data, code, buttons, defaultButton, codes, importCount);
                }

                // Partial success still returns true. For example, 2 good rows and 1 bad row show
                // a warning but still report an import, and only input where every row is bad
                // returns false.
                if (failCount > 0)
                {
                    mMessageService.ShowMessage($"Failed to import {failCount} messages, Please check the log.", StudioLoggerConsts.MESSAGE_MANIFEST);
                    mLogger.LogError<MessageManifestDataService>(StudioLoggerConsts.MESSAGE_MANIFEST, $"csv file - '{fileName}' contains invalid data, Failed to import {failCount} messages.");

                    if (importCount == 0)
                        return false;
                }

                mLogger.LogInformation<MessageManifestDataService>(StudioLoggerConsts.MESSAGE_MANIFEST, $"Completed importing message definition from file :'{fileName}' and number of messages imported : {importCount}");
                return true;

            }
            catch (Exception ex)
            {
                // Any exception from the dialog, the reader or the collection is shown to the user
                // and reported as a failed import.
                mMessageService.ShowError(StudioLoggerConsts.MESSAGE_MANIFEST, ex);
                return false;
            }
        }

        public bool Export(ICollection<MessageDefinitionModel> model)
        {
            return Export(model, true);
        }

        /// <summary>
        /// Unlike Import, exceptions from the dialog or the file write are not caught here and
        /// reach the caller.
        /// </summary>
        public bool Export(ICollection<MessageDefinitionModel> model, bool exportData)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // An empty collection is refused only when data is wanted, so a template export with
            // no definitions still proceeds.
            if(exportData && model.Count == 0)
            {
                mMessageService.ShowMessage("No Message definitions are present to export", "Export message definitions");
                return false;
            }

            var fileName = mSelectionDialogService.GetSaveFileName("Save to a CSV file", DEFAULT_MESSAGE_MANIFEST_FILE, "CSV Files|*.csv");

            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            mLogger.LogDebug<MessageManifestDataService>(StudioLoggerConsts.MESSAGE_MANIFEST, "Started exporting message definitions to a file : '" + fileName + "'");

            // Only properties declared on MessageDefinitionModel become columns, which keeps
            // inherited base-class properties out of the file.
            var properties = typeof(MessageDefinitionModel).GetProperties().Where(p => p.DeclaringType == typeof(MessageDefinitionModel));
            var headers = string.Join(",", properties.Select(p => p.Name));

            if (exportData)
            {
                var dataList = new List<string> { headers };
                // Non-text values are joined by their ToString, so IncludeCode becomes True or
                // False and Button becomes a name such as OK, which Import's parsers accept back.
                var data = model.Select(row => string.Join(",", properties.Select(p => GetDataForExport(row, p))));
                dataList.AddRange(data);

                mFileService.WriteAllText(fileName, string.Join(Environment.NewLine, dataList));

                mLogger.LogInformation<MessageManifestDataService>(StudioLoggerConsts.MESSAGE_MANIFEST, $"Completed exporting message definition to a file :'{fileName}' and number of messages exported : {data.Count()}");
            }
            else
            {
                // Template mode writes only the header line, giving a file with the expected
                // columns and no rows.
                mFileService.WriteAllText(fileName, headers);

                mLogger.LogInformation<MessageManifestDataService>(StudioLoggerConsts.MESSAGE_MANIFEST, "Completed exporting message definition template to a file :'" + fileName + "'");
            }

            return true;
        }


        /// <summary>
        /// Replaces rather than duplicates: an existing entry with the same code is removed before
        /// the new one is added. Single requires exactly one match, so a collection already holding
        /// two entries with that code throws, and Import's catch turns that into a failed result.
        /// Returns count plus one.
        /// </summary>
        private int AddMessageToModel(ICollection<MessageDefinitionModel> model, string[] data, bool code, MessageBoxButtons button, MessageBoxDefaultButton defaultButton, IEnumerable<string> codes, int count)
        {
            var modelData = new MessageDefinitionModel
            {
                Code = data[0],
                IncludeCode = code,
                Caption = data[2],
                IconName = data[3],
                Button = button,
                DefaultButton = defaultButton,
                Message = data[6]
            };

            if (codes.Any(variable => data[0] == variable))
            {
                model.Remove(model.Single(c => c.Code == data[0]));
            }

            count++;
            model.Add(modelData);
            mLogger.LogDebug<MessageManifestDataService>(StudioLoggerConsts.MESSAGE_MANIFEST, $"Added message definition :'{modelData.Code},{modelData.IncludeCode},{modelData.Caption},{modelData.IconName},{modelData.Button},{modelData.DefaultButton},{modelData.Message}'");

            return count;
        }

        /// <summary>
        /// Text fields are CSV-quoted with inner quotes doubled, so Say "hi" is written as "Say
        /// ""hi""". Each blank line inside the text, \r\n\r\n, gets a soft hyphen between the
        /// breaks, so the field holds no empty line.
        /// </summary>
        private object GetDataForExport(MessageDefinitionModel model, System.Reflection.PropertyInfo column)
        {
            var value = column.GetValue(model, null);
            if (!column.Name.IsIn(mTextFields))
            {
                return value;
            }
            var text = Convert.ToString(value) ?? string.Empty;
            var dataForExport = "\"" + text.Replace("\"", "\"\"") + "\"";
            dataForExport = dataForExport.Replace("\r\n\r\n", "\r\n\u00AD\r\n");
            return dataForExport;
        }
    }
}
