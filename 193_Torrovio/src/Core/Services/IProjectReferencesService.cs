using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrovio.Core.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix.Settings;
using Torrovio.Shared;

namespace Torrovio.Core.Services
{
    public interface IProjectReferencesService
    {
        IEnumerable<ReferenceInformation> GetReferences();
        IEnumerable<ReferenceInformation> GetDefaultReferences();
    }
}
