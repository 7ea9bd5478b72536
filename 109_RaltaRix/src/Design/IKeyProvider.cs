/*
 * Contract for components that resolve a key value, or a Key object, to a component instance.
 * Implementers also expose their clones and choose between using keys and using queries.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix.Utils;

using Torrovio.RaltaRix;

namespace RaltaRix.Design
{
    #region IKeyProvider

    /// <summary>
    /// Keys as well as method and property call parameters can call Query actions.
    /// Queries are very costly in regards to effort as well as machine resources
    /// in general.  Not all components should be able to execute queries since 
    /// queries are synchronous and can really stall systems.
    /// </summary>
    public interface IKeyProvider
    {
        IComponent GetKeyInstance( string keyName, object key );
        IComponent GetKeyInstance(Key key);
        CloneCollection GetClones();
        bool UseKeys
        { get; set; }
        UseKeysOrQuery UseKeysOrQuery
        { get; set; }
        /// <summary>
        /// Read-only gate that tells whether this provider may run a query; callers cannot switch
        /// it on.
        /// </summary>
        bool CanExecuteQuery
        { get; }
    }

    #endregion
}
