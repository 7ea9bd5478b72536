using RaltaRix;
using Torrovio.Shared;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Core.Script
{
    public interface IScriptLogger
    {
        void Initialize();
    }
}
