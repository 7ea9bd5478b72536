/*
 * Contract that turns a delimited file into rows of fields with line numbers.
 */
using Torrovio.MessageManifest.Models;
using System.Collections.Generic;

namespace Torrovio.MessageManifest.Services
{
    public interface IMessageManifestReader
    {
        IEnumerable<ManifestFieldsModel> GetFields(string fileName);
    }
}
