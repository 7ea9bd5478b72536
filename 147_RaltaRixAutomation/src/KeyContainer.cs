using System;
using System.Collections;
using RaltaRix.Design;

namespace RaltaRix.Automation
{
    /// <summary>
    /// Maintains a mapping between context ids and unique keyGuid instances.
    /// </summary>
    public class KeyContainer : MarshalByRefObject
    {

        #region Fields (3)


        /// <summary>
        /// Maintains the mapping between the context ids and the unique key guid instances.
        /// </summary>
        private readonly Hashtable mKeyFromContextId = new Hashtable();
        /// <summary>
        /// Shared with every clone; it supplies the context id each key is filed under.
        /// </summary>
        private readonly IClonedInstanceBroker mClonedInstanceBroker;

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyContainer"/> class.
        /// </summary>
        /// <param name="clonedInstanceBroker">An instance of <see cref="IClonedInstanceBroker"/> for getting the context id.</param>
        public KeyContainer(IClonedInstanceBroker clonedInstanceBroker)
        {
            if (clonedInstanceBroker == null)
                throw new ArgumentNullException("clonedInstanceBroker");

            mClonedInstanceBroker = clonedInstanceBroker;
        }

        #endregion Extensibility Management Fields

        #region Methods (3)


        /// <summary>
        /// Sets the key for context id.
        /// </summary>
        /// <param name="key">The key.</param>
        public void SetKeyForContextId(Guid key)
        {
            // Filed under the context id the broker reports for the key. A second key from the
            // same context replaces the first.
            var contextId = mClonedInstanceBroker.GetContextId(key);
            mKeyFromContextId[contextId] = key;
        }

        /// <summary>
        /// Gets the unique key guid instance for the specified context id.
        /// </summary>
        /// <param name="cloneContextId">The clone context id.</param>
        /// <returns>
        /// The <see cref="Guid"/> value representing the unique GUID instance for the
        /// specified context id.
        /// </returns>
        public Guid GetKeyForContextId(ComponentIdentity cloneContextId)
        {
            // An unknown context id yields Guid.Empty, never an exception.
            return mKeyFromContextId.ContainsKey(cloneContextId) ? (Guid)mKeyFromContextId[cloneContextId] : Guid.Empty;
        }

        /// <summary>
        /// Returns a clone of the <see cref="KeyContainer"/>
        /// </summary>
        /// <returns>A <see cref="KeyContainer"/>.</returns>
        public KeyContainer Clone()
        {
            // The copy shares the broker but gets its own map, so later changes to one container
            // do not show in the other.
            var clonedContainer = new KeyContainer(mClonedInstanceBroker);
            foreach (ComponentIdentity instance in mKeyFromContextId.Keys)
            {
                object key = mKeyFromContextId[instance];
                clonedContainer.mKeyFromContextId.Add(instance, key);
            }

            return clonedContainer;
        }

        #endregion Methods
    }
}
