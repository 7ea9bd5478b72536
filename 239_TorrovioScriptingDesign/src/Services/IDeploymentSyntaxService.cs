namespace Torrovio.Scripting.Design.Services
{
    /// <summary>
    /// Service for applying deployment support syntax format onto script code.
    /// </summary>
    public interface IDeploymentSyntaxService
    {
        /// <summary>
        /// Change code into syntax for deployment.
        /// </summary>
        /// <param name="scriptId">The script identifier.</param>
        /// <param name="scriptFile">The script file.</param>
        /// <param name="syntaxTree">The syntax tree of the code.</param>
        /// <returns>The deployment syntax.</returns>
        Microsoft.CodeAnalysis.SyntaxTree ApplyDeploymentSyntax(string scriptId, string scriptFile, Microsoft.CodeAnalysis.SyntaxTree syntaxTree);
    }
}
