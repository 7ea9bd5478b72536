using RaltaRix;
using RaltaRix.Services;
using RaltaRix.Utils;
using Torrovio.Core.ScopedMembers.Models;
using System.Reflection;

namespace Torrovio.Core.ScopedMembers.Services
{
    public interface IRedirectedEventListener
    {
        void Dispose();
        void Initialize(RedirectedEventModel redirectedEventModel, object redirectedObject);
    }
}
