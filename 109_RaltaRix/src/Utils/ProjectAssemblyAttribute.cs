using System;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Marks an assembly generated from a project (see <see cref="RuntimeHelper.IsProjectAssembly"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class ProjectAssemblyAttribute : Attribute
    {
    }
}
