/*
 * Contract for moving message definitions between an in-memory collection and CSV files, with each
 * call reporting success as a bool.
 */
using Torrovio.MessageManifest.Models;
using System.Collections.Generic;

namespace Torrovio.MessageManifest.Services
{
    public interface IMessageManifestDataService
    {
        bool Import(ICollection<MessageDefinitionModel> model);
        bool Export(ICollection<MessageDefinitionModel> model);
        bool Export(ICollection<MessageDefinitionModel> model, bool exportData);
    }
}
