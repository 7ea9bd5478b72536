using System;
using Torrovio.RaltaRix;

namespace Torrovio.Shared.System.Services
{
    /// <summary>
    /// Environment variables of the process, the user or the machine (a name that is not set gives null), and
    /// "%NAME%" references in a text expanded from the process's variables.
    /// </summary>
    [Service(typeof(IEnvironmentVariableService), ServiceType.Singleton, SupportedContainers.All)]
    public class EnvironmentVariableService : IEnvironmentVariableService
    {
        public string GetEnvironmentVariable(string variable)
        {
            return GetEnvironmentVariable(variable, VariableTarget.Process);
        }

        public string GetEnvironmentVariable(string variable, VariableTarget target)
        {
            return Environment.GetEnvironmentVariable(variable, ToTarget(target));
        }

        public void SetEnvironmentVariable(string variable, string value, VariableTarget target)
        {
            Environment.SetEnvironmentVariable(variable, value, ToTarget(target));
        }

        public string ExpandEnvironmentVariables(string name)
        {
            return string.IsNullOrEmpty(name) ? name : Environment.ExpandEnvironmentVariables(name);
        }

        private static EnvironmentVariableTarget ToTarget(VariableTarget target)
        {
            switch (target)
            {
                case VariableTarget.User:
                    return EnvironmentVariableTarget.User;
                case VariableTarget.Machine:
                    return EnvironmentVariableTarget.Machine;
                default:
                    return EnvironmentVariableTarget.Process;
            }
        }
    }
}
