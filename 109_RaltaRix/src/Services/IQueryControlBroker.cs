/*
 * Clones query controls per session. CloneQueryControl returns a clone and its key,
 * GetQueryControlClone looks one up by session, key and identity, and RemoveCloneDictionary drops
 * a session's clones.
 */
using System.ComponentModel;

using RaltaRix.Design;

namespace RaltaRix.Services
{
    public interface IQueryControlBroker
    {
        string ExecuteQueryKey { get; }
        IComponent GetQueryControlClone(string sessionId, string key, ComponentIdentity compId);
        IComponent CloneQueryControl(string sessionId, ComponentIdentity id, out string key);
        void RemoveCloneDictionary(string sessionId);
    }
}
