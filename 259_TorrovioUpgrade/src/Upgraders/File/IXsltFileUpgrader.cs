namespace Torrovio.Upgrade.Upgraders.File
{
    /// <summary>
    /// Upgrades the design files of a project through the xsl transformations.
    /// </summary>
    public interface IXsltFileUpgrader : IFileUpgrader
    {
    }
}
