namespace Torrovio.AI.Design.Services
{
    using System.Threading;

    using Torrovio.AI.Design.Models;

    /// <summary>
    /// Answers a question put to Buddy.
    /// </summary>
    public interface IBuddyResponseGenerationService
    {
        BuddyResponseDataModel GetResponseData(string question, out string error);

        BuddyResponseDataModel GetResponseData(string question, CancellationToken cancellationToken, out string error);
    }
}
