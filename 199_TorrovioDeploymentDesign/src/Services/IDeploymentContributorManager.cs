/*
 * Registry where deployment contributors are registered one at a time and later read back as a
 * sequence.
 */
using System.Collections.Generic;

using Torrovio.Deployment.Design.Contributors;

namespace Torrovio.Deployment.Design.Services;

public interface IDeploymentContributorManager
{
    void RegisterContributor(IDeploymentContributor contributor);
    IEnumerable<IDeploymentContributor> GetContributors();
}
