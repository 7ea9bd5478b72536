
/*
 * Identifies the test case and the automation in a unit test session by id and by name.
 */
namespace Torrovio.Testing.Models
{
    public class UnitTestsSessionInfo
    {
        public string TestCaseId { get; set; }
        public string TestCaseName { get; set; }
        public string AutomationId { get; set; }
        public string AutomationName { get; set; }

        /// <summary>
        /// Each access builds a new instance with all four values set to empty strings, so changing
        /// one instance never affects another.
        /// </summary>
        protected internal static UnitTestsSessionInfo Empty => new UnitTestsSessionInfo(string.Empty, string.Empty, string.Empty, string.Empty);

        /// <summary>
        /// Both ids come first and then both names, which differs from the order of the properties.
        /// </summary>
        public UnitTestsSessionInfo(string testCaseId, string automationId, string testCaseName, string automationName)
        {
            TestCaseId = testCaseId;
            AutomationId = automationId;
            TestCaseName = testCaseName;
            AutomationName = automationName;
        }
    }
}
