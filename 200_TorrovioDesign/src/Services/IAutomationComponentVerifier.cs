namespace Torrovio.Design.Services
{
    /// <summary>
    /// <para>
    /// The Interface for <see cref="IAutomationComponentVerifier"/> that verifies the automation component/service.
    /// </para>
    /// </summary>
    public interface IAutomationComponentVerifier
    {
        /// <summary>
        /// <para>
        /// Checks whether the automation pipeline/service contains any Try or Catch elements based on the <see cref="Torrovio.Core.Shared.FileInformation"/> object.
        /// </para>
        /// </summary>
        /// <param name="fileInfo">An instance of a <see cref="Torrovio.Core.Shared.FileInformation"/> object.</param>
        /// <returns>Returns <see langword="true"/> if a Try/Catch block is defined in the automation component's pipeline or VisualScript service.</returns>
        bool ContainsTryCatchBlocks(Torrovio.Core.Shared.FileInformation fileInfo, bool verifyLinks = true);
    }
}
