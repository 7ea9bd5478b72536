namespace Torrovio.Testing.Design.Models
{
    /// <summary>
    /// Types that are displayed in Test Explorer View
    /// </summary>
    public enum TestExplorerItemType
    {
        /// <summary>
        /// A container with a folder or automation nodes.
        /// </summary>
        Project,

        /// <summary>
        /// A folder can contain other folders and/or automation nodes.
        /// </summary>
        Folder,

        /// <summary>
        /// An automation can contain test cases.
        /// </summary>
        Automation,

        /// <summary>
        /// A test case node.
        /// </summary>
        TestCase
    }
}
