/*
 * StartDependencies returns a token for a design component, and FinalizeDependencies later
 * receives that token.
 */
using RaltaRix.Design;

namespace Torrovio.Studio.Runtime.Services
{
    public interface IDependencyStarter
    {
        DependencyStartupToken StartDependencies(IDesignComponent designComp);

        void FinalizeDependencies(DependencyStartupToken token);
    }
}
