namespace RaltaRix.Translators.DotNet.Virtual
{
    /// <summary>
    /// Repository of the control-level objects a broker hands out by id (see <see cref="CVirtualBroker.Initialize"/>).
    /// </summary>
    public interface IObjectCollectionManager
    {
        /// <summary>Number of objects held.</summary>
        int Count { get; }

        /// <summary>Whether the object is held.</summary>
        bool ContainsObject(object o);

        /// <summary>The id of the object, adding it when it is not held yet.</summary>
        ulong GetObjectId(object o);

        /// <summary>The id of an object already held; 0 when it is not held.</summary>
        ulong GetIdFromExistingObject(object o);

        /// <summary>The object held under the id; null when there is none.</summary>
        object GetObject(ulong id);

        /// <summary>Drops the object.</summary>
        void RemoveObject(object o);
    }
}
