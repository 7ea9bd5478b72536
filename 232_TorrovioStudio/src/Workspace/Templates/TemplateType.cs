/*
 * Bit flags: AllProjects = 1 | 2 = 3 and AllFiles = 4 | 8 = 12, so each composite covers both
 * members.
 */
using System;

namespace Torrovio.Studio.Workspace.Templates
{
    /// <summary>
    /// Types
    /// </summary>
    [Flags]
    public enum TemplateType
    {
        AllProjects = Project | ProjectWizard,
        AllFiles = File | CustomFile,
        Project = 1,
        ProjectWizard = 2,
        File = 4,
        CustomFile = 8        
    }
}
