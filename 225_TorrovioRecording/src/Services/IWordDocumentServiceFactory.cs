/*
 * Contract that creates a Word document service for a given path.
 */
namespace Torrovio.Recording.Services
{
    public interface IWordDocumentServiceFactory
    {
        IWordDocumentService Create(string docPath);
    }
}
