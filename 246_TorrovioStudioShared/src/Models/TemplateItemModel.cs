using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Studio.Workspace.Templates;

namespace Torrovio.Studio.Shared.Models
{
    /// <summary>
    /// One file of a template: where it comes from (Path), the name it is made under (TargetName) and the
    /// parameters filled in when it is made.
    /// </summary>
    [DebuggerDisplay("{Name,nq}, {Type}")]
    public class TemplateItemModel : ICloneable<TemplateItemModel>
    {
        public string Name { get; set; }
        public TemplateItemType Type { get; set; }
        public TemplateWizardType WizardType { get; set; }
        public bool Main { get; set; }
        // the item is a folder the template creates, not a file
        public bool CreateFolder { get; set; }
        public string Path { get; set; }
        public string TargetName { get; set; }
        public List<TemplateParameter> Parameters { get; private set; } = [];

        public TemplateItemModel Clone()
        {
            var clone = (TemplateItemModel)MemberwiseClone();

            clone.Parameters = [.. Parameters.Select(p => p.Clone())];

            return clone;
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }
    }
}
