/*
 * Extends the application provider contract with a registry of further providers, looked up by
 * their Type.
 */
using Torrovio.Xray;
using Torrovio.Xray.Common;
using Torrovio.Xray.MessageService;
using System;

namespace RaltaRix.Services
{
    public interface IXrayApplicationsService : IXrayApplicationProvider
    {
        bool ContainsApplicationProvider(Type providerType);
        void AddApplicationProvider(IXrayApplicationProvider applicationProvider);
        IXrayApplicationProvider GetApplicationProvider(Type providerType);
    }
}
