using System;
using System.Diagnostics.CodeAnalysis;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Core.Services
{
    public interface IStreamProviderFactory
    {
        IStreamProvider CreateFileStreamProvider(string uri);
    }
}
