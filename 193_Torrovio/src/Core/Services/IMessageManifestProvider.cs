using Torrovio.Core.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Runtime.Core.Services;
using System;
using System.Collections.Generic;
using Torrovio.Runtime.Core.MessageManifest;

namespace Torrovio.Core.Services
{
    public interface IMessageManifestProvider
    {
        IEnumerable<MessageDefinition> GetAllMessageDefinitions();
        MessageDefinition GetMessageDefinition(string code);
    }
}
