/*
 * Creates file stream providers from the dependency container and binds each one to a URI before
 * handing it out, so callers always receive an initialized provider.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Implementation of <see cref="IStreamProviderFactory"/> for creating a <see cref="IStreamProvider"/>.
    /// </summary>
    [Service(typeof(IStreamProviderFactory), ServiceType.Default, SupportedContainers.Anywhere)]
    public class StreamProviderFactory : IStreamProviderFactory
    {
        #region Fields
        /// <summary><see cref="IDIProvider"/></summary>
        private readonly IDIProvider mDIProvider;
        #endregion

        #region Ctors
        /// <summary>
        /// Initializes a new instance of the <see cref="StreamProviderFactory"/> class.
        /// </summary>
        /// <param name="diProvider"><see cref="IDIProvider"/>.</param>
        public StreamProviderFactory(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }

        #endregion 

        #region IStreamProviderFactory
        /// <inheritdoc/>
        public IStreamProvider CreateFileStreamProvider(string uri)
        {
            // Null, empty and whitespace-only URIs are all rejected with ArgumentNullException.
            if(string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException(nameof(uri));
            }

            var provider = mDIProvider.GetInstance<IFileStreamProvider>();
            // Initialize runs before the provider is returned, so it never leaves the factory
            // without its URI.
            provider.Initialize(uri);
            return provider;
        }
        #endregion
    }
}
