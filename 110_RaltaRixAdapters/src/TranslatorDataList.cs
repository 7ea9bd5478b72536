/*
 * A collection of translator descriptions that can be looked up by native type name as well as by
 * position, with each key taken from the item itself.
 */
using System.Collections.ObjectModel;

namespace RaltaRix.Adapters
{
    /// <summary>
    /// Defines a collection of <see cref="ITranslatorData"/> object that is keyed by 
    /// the native type name value.
    /// </summary>
    public class TranslatorDataList : KeyedCollection<string, ITranslatorData>
    {
        #region Protected Methods

        /// <summary>
        /// Extracts the <see cref="ITranslatorData.NativeType"/> value for the specified <see cref="ITranslatorData"/>
        /// instance.
        /// </summary>
        /// <param name="item">The instance that holds the translation data.</param>
        /// <returns>The key for the specified item.</returns>
        protected override string GetKeyForItem(ITranslatorData item)
        {
            // KeyedCollection uses the default string comparer, so keys are case-sensitive, and
            // adding a second item with the same native type throws ArgumentException. Changing an
            // item's NativeType after it is added does not update its key.
            return item.NativeType;
        }

        #endregion
    }
}
