/*
 * Builds dictionary entries by asking the DI provider for a new IObjectDictionaryEntry and then
 * calling its Initialize with the ID and instance, so entries can take injected dependencies and
 * still receive per-object data.
 */
namespace Torrovio.Shared.Remoting.Server
{
    /// <summary>
    /// Represents the <see cref="ObjectDictionaryEntryFactory"/> which produces <see cref="IObjectDictionaryEntry"/> instances.
    /// </summary>
    public class ObjectDictionaryEntryFactory : IObjectDictionaryEntryFactory
    {
        private readonly IDIProvider mDiProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectDictionaryEntryFactory"/> class.
        /// </summary>
        /// <param name="diProvider">The DI provider.</param>
        public ObjectDictionaryEntryFactory(IDIProvider diProvider)
        {
            mDiProvider = diProvider;
        }

        /// <summary>
        /// Creates a dictionary entry.
        /// </summary>
        /// <param name="objectId">The object ID.</param>
        /// <param name="objectInstance">The object instance.</param>
        /// <returns>The <see cref="IObjectDictionaryEntry"/>.</returns>
        public IObjectDictionaryEntry CreateEntry(string objectId, object objectInstance)
        {
            if (string.IsNullOrWhiteSpace(objectId))
            {
                throw new global::System.ArgumentNullException("objectId");
            }
            if (objectInstance == null)
            {
                throw new global::System.ArgumentNullException("objectInstance");
            }
            // The server factory registers IObjectDictionaryEntry as transient, so each call
            // yields a new entry. The result must also implement IObjectDictionaryEntryInitialize,
            // or the cast on the next line throws InvalidCastException.
            var entry = mDiProvider.GetInstance<IObjectDictionaryEntry>();
            ((IObjectDictionaryEntryInitialize)entry).Initialize(objectId, objectInstance);
            return entry;
        }
    }
}
