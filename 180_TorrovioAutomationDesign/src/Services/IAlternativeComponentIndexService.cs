/*
 * Extends the component index service with an Initialize step that takes a service provider and a
 * design component identity.
 */
using System;
using RaltaRix.Design;

namespace Torrovio.Automation.Design.Services
{
    /// <summary>
    /// Defines an interface to expose methods on the dummy component index service used in project-less scenario.
    /// </summary>
    public interface IAlternativeComponentIndexService : IComponentIndexService
    {
        void Initialize(IServiceProvider serviceProvider, ComponentIdentity designCompId);
    }
}
