namespace Torrovio.Studio.Shared.Models
{
    /// <summary>
    /// What the new file dialog is opened with: the template, the proposed name and the directory the file goes
    /// in; <see cref="FileName"/> is the name the user gave.
    /// </summary>
    public class NewFileModel
    {
        public string TemplateId { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public bool Scoped { get; set; }

        public string FileName { get; set; }
    }
}
