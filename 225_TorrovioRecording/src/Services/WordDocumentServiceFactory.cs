/*
 * Creates Word document services through the DI provider and initializes each one with its path
 * before returning it.
 */
using System;
using Torrovio.RaltaRix;
using Torrovio.Recording.Services;
using Torrovio.Shared;
namespace Torrovio.Recording.Services
{
    /// <summary>
    /// Registers this class as the IWordDocumentServiceFactory implementation for all container
    /// types.
    /// </summary>
    [Service(typeof(IWordDocumentServiceFactory), ServiceType.Core, SupportedContainers.All)]
    public class WordDocumentServiceFactory : IWordDocumentServiceFactory
    {
        private readonly IDIProvider mDiProvider;

        public WordDocumentServiceFactory(IDIProvider dIProvider)
        {
            mDiProvider = dIProvider;
        }

        public IWordDocumentService Create(string docPath)
        {
            // Null or empty paths throw before any service is resolved; a whitespace-only path
            // passes this check.
            if (string.IsNullOrEmpty(docPath))
                throw new ArgumentNullException(nameof(docPath));

            // Initialize is called here so callers always receive a service already bound to
            // docPath.
            IWordDocumentService service = mDiProvider.GetInstance<IWordDocumentService>();
            service.Initialize(docPath);

            return service;
        }
    }
}
