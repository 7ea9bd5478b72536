/*
 * Returns the current TargetEnvironment.
 */
using RaltaRix.Design;

namespace RaltaRix.Services
{
    public interface ITargetEnvironmentService
    {
        TargetEnvironment GetTargetEnvironment();
    }
}
