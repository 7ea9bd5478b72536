namespace Torrovio.Core.Environments
{
    using global::RaltaRix.Design;

    /// <summary>
    /// Applies the property overrides of the active environment before a design component is initialized.
    /// </summary>
    public interface IDesignComponentOverrideLoader
    {
        void Load(ComponentIdentity designComponentId);
    }
}
