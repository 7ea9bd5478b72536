using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.Core.ScopedMembers;
using Torrovio.Core.ScopedMembers.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using RaltaRix.Design;
using Torrovio.Runtime.Core.Services;

namespace Torrovio.Core.ScopedMembers.Services
{
    public interface IScopedMemberService
    {
        IEnumerable<RedirectedPropertyModel> GetRedirectedProperties(ComponentIdentity ownerId);
        IEnumerable<RedirectedEventModel> GetRedirectedEvents(ComponentIdentity ownerId);
        IEnumerable<string> GetFabricatedEventNames(ComponentIdentity ownerId);
    }
}
