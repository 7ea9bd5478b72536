namespace Torrovio.AI.Design.Services
{
    using Torrovio.AI.Design.Models;

    /// <summary>
    /// Loads the sample questions shown by Buddy.
    /// </summary>
    public interface IBuddyQuestionsLoader
    {
        BuddyQuestionsModel GetModel(out string error);
    }
}
