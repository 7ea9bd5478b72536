using RaltaRix.Design;
using Torrovio.Core.Environments;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using System;
using Torrovio.Runtime.Core.Services;

namespace Torrovio.Core.ComponentServices
{
    public interface IDesignComponentProvider
    {
        bool TryGet(ComponentIdentity designCompId, out IDesignComponent designComponent, out bool requiresInitialization);
        void Initialize(IDesignComponent designComponent);
    }
}
