/*
 * Reads a comma-delimited file into a list of rows, each tagged with the line number where it
 * starts.
 */
using Microsoft.VisualBasic.FileIO;
using Torrovio.MessageManifest.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using System;
using System.Collections.Generic;

namespace Torrovio.MessageManifest.Services
{
    [Service(typeof(IMessageManifestReader), RaltaRix.ServiceType.Singleton, SupportedContainers.Studio)]
    public class MessageManifestReader : IMessageManifestReader
    {
        public IEnumerable<ManifestFieldsModel> GetFields(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            var manifestCollection = new List<ManifestFieldsModel>();
            // All rows are read eagerly into a list, so the parser and the file are released
            // before the caller iterates.
            using (var reader = new TextFieldParser(fileName))
            {
                reader.Delimiters = new[] { "," };
                while (true)
                {
                    // The line number is taken before reading, so a quoted field spanning several
                    // lines is reported at its first line.
                    var lineNumber = reader.LineNumber;
                    var data = reader.ReadFields();
                    // ReadFields returns null at end of input, which ends the loop.
                    if (data == null)
                    {
                        break;
                    }
                    var record = new ManifestFieldsModel(lineNumber, data);
                    manifestCollection.Add(record);
                }
            }
            return manifestCollection;
        }
    }
}
