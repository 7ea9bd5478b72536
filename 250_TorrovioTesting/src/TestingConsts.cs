namespace Torrovio.Testing
{
    /// <summary>
    /// Constants for component business object testing
    /// </summary>
    public static class TestingConsts
    {
        /// <summary>
        /// Entention for Package Tests
        /// </summary>
        public static readonly string PACKAGE_TESTS_FILE_EXTENSION = ".pTests";

        /// <summary>
        /// Resource name for test cases.
        /// </summary>
        public static readonly string TEST_CASE_RESOURCE_NAME = "TestCases";

        /// <summary>
        /// Resource name for parameterized test data.
        /// </summary>
        public static readonly string TEST_DATA_RESOURCE_NAME = "TestData";

        /// <summary>
        /// Resource name for test results.
        /// </summary>
        public static readonly string TEST_RESULT_RESOURCE_NAME = "TestResults";

        /// <summary>
        /// Default file name for test results.
        /// </summary>
        public static readonly string DEFAULT_TEST_RESULT_FILE = "TestResults.json";

        /// <summary>
        /// Duration format "mm:ss:fff"
        /// </summary>
        public static readonly string DURATION_FORMAT = "mm':'ss':'fff";

        /// <summary>
        /// Duration format tooltip "mm:ss:fff"
        /// </summary>
        public static readonly string DURATION_FORMAT_TOOLTIP = "mm:ss:fff";
    }
}
