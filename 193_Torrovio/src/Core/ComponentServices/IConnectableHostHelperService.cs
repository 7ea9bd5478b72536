using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using RaltaRix.Automation;
using RaltaRix.Design;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Torrovio.Core.ComponentServices
{
    public interface IConnectableHostHelperService
    {
        bool IsInScope(IComponent component, string automationId);
        KeyInfo GenerateKeyInfo(ConnectableHost connectableHost, ComponentIdentity contextId);
        void SetKeyInfos(ConnectableHost connectableHost, KeyInfo[] keyInfos);
    }
}
