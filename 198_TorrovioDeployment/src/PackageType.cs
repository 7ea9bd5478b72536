using System.ComponentModel;

namespace Torrovio.Deployment
{
    /// <summary>
    /// Type of package.
    /// </summary>
    public enum PackageType
    {
        /// <summary>
        /// Project packages contains project assets and design components.
        /// </summary>
        Project,
        /// <summary>
        /// Asset packages contain one or more dependent assets.
        /// </summary>
        Asset,
        /// <summary>
        /// Project asset packages contains one or more external assets such as UI assets, rules, activities all of which are 
        /// dependent on a design component and can only be deployed when the design component is also being deployed. i.e Design component and its
        /// associated dependent asset(s) can only be deployed within a Project asset package.
        /// </summary>
        [Description("Project Asset")]
        ProjectAsset,
    }
}
