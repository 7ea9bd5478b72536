namespace Torrovio.Core.Shared
{
    /// <summary>
    /// Kind of designer a workspace file opens in.
    /// </summary>
    public enum DesignerType
    {
        Design,
        DesignComponent = Design,
        Automation,
        DesignComponentXml,
        Nested,
        Control,
        Rule,
        IDE,
        Application,
        Component,
        // a C# code file (design components are); the global container's file is a design component's (the design
        // services ask for its kind among them)
        CSharpCode,
        Global = Design,
        // the interaction configuration file (the interaction manager monitor asks for it)
        Interaction,
        // an XML document the index holds as its text (the studio's content serializer saves that text)
        Xml
    }

    /// <summary>
    /// A file of the workspace index: its path, the id of the component it holds, the designer it opens in,
    /// and the data loaded from it while it is open.
    /// </summary>
    public class FileInformation
    {
        public FileInformation(string path, string id, DesignerType type)
        {
            Path = path;
            Id = id;
            Type = type;
        }

        public string Path { get; set; }

        public string Id { get; set; }

        public DesignerType Type { get; set; }

        /// <summary>
        /// The loaded content of the file (an automator, a design component ...), or null while it is not loaded.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// The container of the designer the file is open in (IWorkspaceIndexService.UpdateData hands it with the data), or null.
        /// </summary>
        public Torrovio.Shared.IDIContainer DesignerContainer { get; set; }
    }
}
