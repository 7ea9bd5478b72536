/*
 * Contract for reading, setting and expanding environment variables. VariableTarget picks process,
 * user or machine scope, and setting a variable always requires a target.
 */
namespace Torrovio.Shared
{
    public interface IEnvironmentVariableService
    {
        string GetEnvironmentVariable(string variable);
        string GetEnvironmentVariable(string variable, VariableTarget target);
        void SetEnvironmentVariable(string variable, string value, VariableTarget target);
        string ExpandEnvironmentVariables(string name);
    }

    public enum VariableTarget
    {
        Process,
        User,
        Machine
    }
}
