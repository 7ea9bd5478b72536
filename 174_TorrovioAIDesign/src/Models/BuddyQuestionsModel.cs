namespace Torrovio.AI.Design.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// The sample questions offered by the Buddy question view.
    /// </summary>
    public class BuddyQuestionsModel
    {
        public List<string> SampleQuestions { get; set; }
    }
}
