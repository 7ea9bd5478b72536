/*
 * Lookup of components by ComponentIdentity, with a presence check and a TryGet that returns a
 * bool.
 */
using System.ComponentModel;
using RaltaRix.Design;

namespace Torrovio.Core.ComponentServices
{
    public interface IAlternativeDesignComponentProvider
    {
        bool Contains(ComponentIdentity designCompId);

        bool TryGet(ComponentIdentity uniqueId, out IComponent comp);
    }
}
