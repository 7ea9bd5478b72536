using System;

namespace Torrovio.Citrix.RemoteServices
{
    // The services a Citrix context reaches on the other side of the channel, through a proxy.

    public interface IRemoteAlternativeDesignComponentProvider : Torrovio.Core.ComponentServices.IAlternativeDesignComponentProvider
    {
    }

    public interface IRemoteContextHelperService : Torrovio.RaltaRix.Services.IContextHelperService, IDisposable
    {
    }

    public interface IRemoteProjectContentService : Torrovio.Core.Services.IProjectContentService, IDisposable
    {
    }

    public interface IRemoteScopedAutomationHelper : Torrovio.RaltaRix.Services.IScopedAutomationHelper
    {
    }

    public interface IRemoteStartupIdResolver : Torrovio.Runtime.Core.Services.IStartupIdResolver, IDisposable
    {
    }
}
