using Torrovio.Core.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Collections.Generic;

namespace Torrovio.Core.Services
{
    public interface IRuntimeSettingsProvider
    {
        string UserName { get; set; }
        void Initialize();
    }
}
