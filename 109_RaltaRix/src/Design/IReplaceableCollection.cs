/*
 * Contract for collections that take their contents from another collection by matching item
 * identity rather than object reference. Such collections can also clone themselves through
 * ICloneable.
 */
using System;
using VeracodeAttributes;

namespace RaltaRix.Design
{
    #region IReplaceableCollection

    /// <summary>
    /// In most scenarios we are looking to add to a collection only those items that
    /// were not there previously, or to remove missing items.  In either of these scens
    /// we first try to compare the identity property for each member (either name or Guid)
    /// in the incomming collection against the identity for the items in the master collection,
    /// in order to determine if the item passed belongs in the list.  Due to remotability we 
    /// can't use the standard pattern of ((object)item) != ((object)originalItem[item]), because
    /// the incomming items will not be the same as the persisting item.  Use
    /// IReplaceableCollection as an interface for your collections.
    /// 
    /// Nothing is assumed about the identity property of the underlying collection, so if the
    /// underlying collection is keyed Item[string name], then you must implement GetHashCode
    /// and Equals in order to return identity tests.
    /// </summary>
    public interface IReplaceableCollection : ICloneable
    {
        /// <summary>
        /// originCollection is typed object, so each implementer must cast it and decide what
        /// happens when it receives a collection of an incompatible type.
        /// </summary>
        void ReplaceItems(object originCollection);
    }

    #endregion
}
