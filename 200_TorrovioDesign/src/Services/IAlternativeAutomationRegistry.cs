namespace Torrovio.Design.Services
{
    /// <summary>
    /// Provides the ability to register alternative ids so that a 'real' automation can be accessed by multiple ids.
    /// </summary>
    public interface IAlternativeAutomationRegistry
    {
        /// <summary>
        /// Registers an alternative id against a real id.
        /// If the alternative id is already registered it will be overwritten.
        /// </summary>
        /// <param name="alternativeId">The id that can be used to access a known 'real' automation.</param>
        /// <param name="realId">The id of the known automation.</param>
        void Register(string alternativeId, string realId);

        /// <summary>
        /// Unregisters an alternative id.
        /// If it doesn't exist, then nothing will happen.
        /// </summary>
        /// <param name="alternativeId">Theid to unregister.</param>
        void Unregister(string alternativeId);

        /// <summary>
        /// Determines whether the provided id has been registered.
        /// </summary>
        /// <param name="id">The id to be checked.</param>
        /// <returns>A value indicating whether the id has been registered.</returns>
        bool IsRegistered(string id);

        /// <summary>
        /// Resolves the real id that has been registered to an alternative id.
        /// If the id provided isn't registered, then it will be returned in the response.
        /// </summary>
        /// <param name="id">The id to be check and resolved if necessary.</param>
        /// <returns>The real id that is registered to an alternative id.</returns>
        string ResolveRealId(string id);
    }
}
