using Torrovio.Core.Shared;
using Torrovio.Design.Designers;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Scripting.Design
{
    /// <summary>
    /// Designer of a <see cref="Script"/>: its code is the C# file that depends on the script's design component, named by
    /// the script's id, made from the script template when first asked for (as the script generator makes it); it is saved
    /// and closed with its design component.
    /// </summary>
    public class ScriptDesigner : DependentComponentDesigner
    {
        private const string SCRIPT_EXTENSION = ".cs";
        private const string SCRIPT_TEMPLATE_ID = "6000";

        protected internal override FileInformation GetFileInformation(bool addIfMissing)
        {
            var dependencyService = Component.Site.GetService<IWorkspaceFileDependencyService>(true);
            string parentId = Id.ParentId.ToString(), scriptName = Id.ChildId.ToString();

            string path = dependencyService.GetDependencyById(parentId, scriptName, SCRIPT_EXTENSION);
            if (path == null && addIfMissing)
            {
                path = dependencyService.AddDependencyById(parentId, scriptName, SCRIPT_EXTENSION, SCRIPT_TEMPLATE_ID);
            }

            return path == null ? null : Component.Site.GetService<IWorkspaceIndexService>(true).GetFile(path);
        }
    }
}
